/*
 * Holds the account data as one object per DATA_MODULE and fills it from JSON. DataManager.init
 * makes all fourteen modules empty. receive takes a reply whose top-level keys are module names
 * and fills the public fields of each named module in place. getModule casts a module to the type
 * the caller asks for. Some modules request a named section from GameServer and feed the answer
 * back through receive, and others open a page of a panel that UiMgr loads. Fields marked
 * JsonIgnore hold scene objects that UI code sets, so a reply cannot overwrite them.
 */
using System;
using System.Collections.Generic;
using BaseLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UI;
using UnityEngine;

namespace DataCenter
{
    public enum DATA_MODULE
    {
        Data_User, Data_Guide, Data_Routine, Data_Building, Data_Guild, Data_Present, Data_Arena,
        Data_Expediton, Data_Battle, Data_Task, Data_Summons, Data_Post, Data_chat, Data_Hero,
    }

    public enum UserStateFlag { PaymentHeroGift, }

    public enum USER_ATTR { USER_ATTR_DIAMOND, USER_ATTR_STATE_FLAG, USER_ATTR_POWER, }

    public enum PromotionStyle { NULL, STRENGTHEN_HEROES, WAKE_UP, UPGRADE_SUMMON, MAKE_PROPS, EQUIPMENT, ADJUST_LINEUP, }

    public enum battleStyle { NORMAL, CHAOS, }

    public static class DataManager
    {
        /// <summary>
        /// Null until init runs, so getModule and receive only work after a login.
        /// </summary>
        static Dictionary<DATA_MODULE, object> modules;

        /// <summary>Makes every module anew, empty, as a login begins.</summary>
        public static void init()
        {
            modules = new Dictionary<DATA_MODULE, object>
            {
                { DATA_MODULE.Data_User, new DataUser() },
                { DATA_MODULE.Data_Guide, new DataGuide() },
                { DATA_MODULE.Data_Routine, new DataRoutine() },
                { DATA_MODULE.Data_Building, new DataBuilding() },
                { DATA_MODULE.Data_Guild, new DataGuild() },
                { DATA_MODULE.Data_Present, new DataPresent() },
                { DATA_MODULE.Data_Arena, new DataArena() },
                { DATA_MODULE.Data_Expediton, new DataExpedition() },
                { DATA_MODULE.Data_Battle, new DataBattle() },
                { DATA_MODULE.Data_Task, new DataTask() },
                { DATA_MODULE.Data_Summons, new DataSummons() },
                { DATA_MODULE.Data_Post, new DataPost() },
                { DATA_MODULE.Data_chat, new DataChat() },
                { DATA_MODULE.Data_Hero, new DataHero() },
            };
        }

        public static T getModule<T>(DATA_MODULE module)
        {
            // T must match the module's real class: getModule<DataUser>(DATA_MODULE.Data_Guide)
            // throws InvalidCastException.
            return (T)modules[module];
        }

        /// <summary>A server reply or push: each module named in it takes the fields it holds.</summary>
        public static void receive(string json)
        {
            // Keys must be DATA_MODULE names spelled exactly.
            // {"Data_User":{"mainUser":{"level":5}}} changes only level, because nested objects
            // are filled in place. An unknown key throws, after the modules before it have already
            // changed and before the ones after it are touched.
            foreach (KeyValuePair<string, JToken> data in JObject.Parse(json))
                JsonConvert.PopulateObject(data.Value.ToString(), modules[Enum.Parse<DATA_MODULE>(data.Key)]);
        }
    }

    public class UserInfo
    {
        /// <summary>
        /// stateFlag is a bit set indexed by UserStateFlag.
        /// </summary>
        public int level, curpower, guildID, totalDiamond, stateFlag;
        /// <summary>Unix time from which the chaos key can be claimed.</summary>
        public long keyTime;

        public bool getStateFlag(UserStateFlag flag)
        {
            // Flag n is bit n: PaymentHeroGift is 0, so a stateFlag of 5 (binary 101) has it set.
            return (stateFlag & (1 << (int)flag)) != 0;
        }

        public bool isCanGetKey()
        {
            // Compared in whole UTC seconds; a keyTime of 0 makes the key claimable at once.
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= keyTime;
        }
    }

    public class DataUser
    {
        public UserInfo mainUser = new UserInfo();
    }

    public class DataGuide
    {
        public int guideStep;
        public bool isForced;

        public bool isGuide()
        {
            // Only a positive step means a guide is running; 0 or a negative step means none.
            return guideStep > 0;
        }
    }

    public class RoutineInfo
    {
        public bool finished, rewarded;
    }

    public class DataRoutine
    {
        public RoutineInfo[] routines = { };

        public bool isReward()
        {
            // True when any routine is finished but not yet rewarded; an empty list gives false.
            return Array.Exists(routines, r => r.finished && !r.rewarded);
        }

        public bool isFinishAll()
        {
            // An empty list counts as all finished.
            return Array.TrueForAll(routines, r => r.finished);
        }

        public void requestLst()
        {
            // The routine section must be keyed by module like any push; the status event is sent
            // after the data is in, so listeners read the new values.
            DataManager.receive(GameServer.request("routine"));
            EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_CONTROLLER_STATUS);
        }
    }

    public class DataBuilding
    {
        /// <summary>Output each building holds for levy.</summary>
        public int[] output = { };

        public bool Levyable()
        {
            return Array.Exists(output, n => n > 0);
        }
    }

    public class DataGuild
    {
        public bool guildPowerGot, isGuildBattleEnd;
        [JsonIgnore]
        public GameObject panelGuild;

        public bool IsHaveGetGuildPower()
        {
            return guildPowerGot;
        }

        public void SendGuildBattleQuery()
        {
            DataManager.receive(GameServer.request("guildBattle"));
            // Set after the reply is applied, so the flag ends false whatever the reply held.
            isGuildBattleEnd = false;
        }

        public void ShowGuildPage()
        {
            ComfirmWindow.instance.HideWindow();
            // A guildID of 0 means no guild, so the player sees the guild list instead of the
            // guild's main page.
            bool member = DataManager.getModule<DataUser>(DATA_MODULE.Data_User).mainUser.guildID != 0;
            // panelGuild is set by UiMgr.LoadPanelGuild, which must have run before this.
            PanelTools.showPage(panelGuild, member ? "GuildMain" : "GuildList");
        }
    }

    public class DataPresent
    {
        public JObject[] presentList = { };

        public int GetPresentListCount()
        {
            return presentList.Length;
        }
    }

    public class ArenaResult
    {
        public JToken reward;
    }

    public class DataArena
    {
        public ArenaResult result;
        [JsonIgnore]
        public GameObject arenaMain;
    }

    public class DataExpedition
    {
        public bool isFinish;
    }

    public class DataBattle
    {
        public JObject[] friendList = { };
        public PromotionStyle m_promotion;
        public bool noRebirth;

        public void getFriendHelp()
        {
            DataManager.receive(GameServer.request("friendHelp"));
        }
    }

    public class TaskField
    {
        public int fieldID, areaID, battleID;
    }

    public class DataTask
    {
        public TaskField[] fields = { };
        public int currAreaID, currBattleID;
        public battleStyle curStyle;

        public void SetAllDataByFieldID(int fieldId)
        {
            // fieldId must be present: with no match, field is null and the next line throws.
            TaskField field = Array.Find(fields, f => f.fieldID == fieldId);
            currAreaID = field.areaID;
            currBattleID = field.battleID;
        }

        public battleStyle getCurStyle()
        {
            return curStyle;
        }
    }

    public class DataSummons
    {
        public void ShowChallengePage()
        {
            // LoadPanelSummons reuses a panel that is already loaded, so each call only switches
            // its page.
            PanelTools.showPage(UiMgr.instance.LoadPanelSummons(), "ChallengePage");
        }

        public void ShowStrengthenMenu()
        {
            PanelTools.showPage(UiMgr.instance.LoadPanelSummons(), "StrengthenMenu");
        }
    }

    public class DataPost
    {
        public void ShowPlacard()
        {
            PanelTools.showPage(UiMgr.instance.LoadPanelPost(), "Placard");
        }

        public void ShowPost()
        {
            PanelTools.showPage(UiMgr.instance.LoadPanelPost(), "Post");
        }
    }

    public class DataChat
    {
        public void ShowChatPage()
        {
            PanelTools.showPage(UiMgr.instance.LoadPanel("PanelChat"), "ChatPage");
        }
    }

    public class DataHero
    {
        public void ShowStrengthenHero()
        {
            PanelTools.showPage(UiMgr.instance.LoadPanel("PanelHero"), "StrengthenHero");
        }

        public void ShowSummonPartner()
        {
            PanelTools.showPage(UiMgr.instance.LoadPanel("PanelHero"), "SummonPartner");
        }

        public void ShowTeamEdit()
        {
            PanelTools.showPage(UiMgr.instance.LoadPanel("PanelHero"), "TeamEdit");
        }
    }
}
