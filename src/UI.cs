/*
 * Builds and drives the UI. Panels are instantiated from Resources under the UiMgr object and
 * found again by path, and a page inside a panel is shown by making it the only active child.
 * Dialogs, fades and notices hang off singleton components. MainController starts everything: its
 * Init logs in through Login, which rebuilds DataManager's modules, then makes the MainBody prefab
 * under UiMgr while it is inactive and attaches the hub's components before activating it. Data
 * modules and the hub call back into UiMgr to load panels and into PanelTools to switch pages.
 */
using System;
using System.Collections.Generic;
using BaseLib;
using DataCenter;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI
{
    /// <summary>The UI root: panels are loaded under it, the scaled ones under its ScaleObject.</summary>
    public class UiMgr : SingletonMonoBehaviorNoDestroy<UiMgr>
    {
        public GameObject panelArena_;
        /// <summary>
        /// Every panel made by LoadPanel, kept so ClearAllPanel can destroy them; entries that were
        /// destroyed elsewhere compare equal to null and are skipped.
        /// </summary>
        readonly List<GameObject> panels = new List<GameObject>();

        /// <summary>Loads the named panel's prefab once; a panel already loaded is returned as it is.</summary>
        public GameObject LoadPanel(string name, bool scaled = false)
        {
            // Matches the instance name, which is the prefab name plus "(Clone)". A destroyed
            // panel compares equal to null and is passed over, so it is loaded again.
            GameObject panel = panels.Find(p => p != null && p.name == name + "(Clone)");
            if (panel == null)
            {
                // Scaled panels go under the ScaleObject child, all others directly under UiMgr.
                panel = Instantiate(Resources.Load<GameObject>(name), scaled ? transform.FindChild("ScaleObject") : transform);
                panels.Add(panel);
            }
            return panel;
        }

        public void LoadPanelStageMgr()
        {
            LoadPanel("PanelStageMgr");
        }

        public GameObject LoadPanelVillage()
        {
            return LoadPanel("NewVillage");
        }

        public void LoadPanelArena()
        {
            panelArena_ = LoadPanel("PanelArena");
            DataManager.getModule<DataArena>(DATA_MODULE.Data_Arena).arenaMain = panelArena_;
        }

        public void LoadPanelGuild()
        {
            // ShowGuildPage needs this reference, so this method must run before it.
            DataManager.getModule<DataGuild>(DATA_MODULE.Data_Guild).panelGuild = LoadPanel("PanelGuild");
        }

        public void LoadPanelExpedition()
        {
            // The resource name already ends in "(Clone)", so the instance is named
            // "Expedition(Clone)(Clone)", and a later call with the same name finds it.
            LoadPanel("Expedition(Clone)", true);
        }

        public void LoadPanelRoutine()
        {
            LoadPanel("PanelRoutine");
        }

        public void LoadPanelFirstPay()
        {
            LoadPanel("PanelFirstPay");
        }

        public GameObject LoadPanelPost()
        {
            return LoadPanel("PanelPost");
        }

        public void LoadPanelMenu()
        {
            LoadPanel("PanelMenu", true);
        }

        public void LoadPanelExpeditionBattle()
        {
            LoadPanel("PanelExpeditionBattle");
        }

        public GameObject LoadPanelSummons()
        {
            return LoadPanel("PanelSummons");
        }

        public void ClearAllPanel()
        {
            foreach (GameObject panel in panels)
                if (panel != null)
                    DestroyImmediate(panel);
            // After the list is emptied, the next LoadPanel for any name makes a fresh instance.
            panels.Clear();
        }

        public void DestroyPanelShop(bool immediate)
        {
            GameObject shop = PanelFinder.instance.FindPanel("PanelShop(Clone)");
            if (shop != null)
                DestroyImmediate(shop);
        }
    }

    public class PanelFinder : Singleton<PanelFinder>
    {
        /// <summary>
        /// The object at that path under the UI root, or null. A panel's name ends in "(Clone)"; what
        /// the path names inside a loaded panel is what its prefab holds.
        /// </summary>
        public GameObject FindPanel(string path)
        {
            // end points just past the last "(Clone)": for "PanelGuild(Clone)/GuildMain", end is
            // 17 and the panel part is "PanelGuild(Clone)".
            int end = path.LastIndexOf("(Clone)") + "(Clone)".Length;
            Transform panel = UiMgr.instance.transform.Find(path.Substring(0, end));
            // end + 1 skips the slash after the panel name, and FindChild then walks the rest of
            // the path inside the panel.
            if (panel != null && end < path.Length)
                panel = panel.FindChild(path.Substring(end + 1));
            return panel == null ? null : panel.gameObject;
        }
    }

    public class PanelStack : Singleton<PanelStack>
    {
        readonly Stack<GameObject> stack = new Stack<GameObject>();

        public void clear()
        {
            stack.Clear();
        }

        public void goNext(string path, object param)
        {
            GameObject panel = PanelFinder.instance.FindPanel(path);
            panel.SetActive(true);
            // The panel is activated and then pushed; nothing here hides the panel that was on
            // top.
            stack.Push(panel);
        }
    }

    public static class PanelTools
    {
        public static void setBtnFunc(Transform parent, string path, UIEventListener.VoidDelegate func)
        {
            // Replaces any earlier onClick handler instead of adding to it.
            UIEventListener.Get(parent.FindChild(path).gameObject).onClick = func;
        }

        public static T findChild<T>(GameObject parent, string path) where T : Component, new()
        {
            return parent.transform.FindChild(path).GetComponent<T>();
        }

        /// <summary>Shows the named page of a panel and hides the panel's other pages.</summary>
        public static void showPage(GameObject panel, string page)
        {
            panel.transform.FindChild(page);
            // Each direct child is set active exactly when its name equals page.
            foreach (Transform child in panel.transform)
                child.gameObject.SetActive(child.name == page);
        }
    }

    /// <summary>A screen cover whose alpha goes to 1 (FadeIn) or 0 (FadeOut) over the given seconds.</summary>
    public class FadeController : SingletonMonoBehaviorNoDestroy<FadeController>
    {
        public float alpha;
        float target, speed;

        public void FadeIn(float time)
        {
            target = 1;
            // speed is alpha per second: FadeIn(0.5f) gives 2, so alpha climbs from 0 to 1 in half
            // a second. A time of 0 gives infinity, and the next Update jumps straight to the
            // target.
            speed = 1 / time;
        }

        public void FadeOut(float time)
        {
            target = 0;
            speed = 1 / time;
        }

        void Update()
        {
            float step = speed * Time.deltaTime;
            // Clamping the target into [alpha - step, alpha + step] moves alpha at most one step
            // toward it and stops exactly on it: alpha 0.2, target 1 and step 0.1 give 0.3.
            alpha = Math.Clamp(target, alpha - step, alpha + step);
        }
    }

    public class ComfirmWindow : SingletonMonoBehaviorNoDestroy<ComfirmWindow>
    {
        public void ShowFloatingTip(string msg)
        {
            show("FloatingTip", msg);
        }

        public void ShowWaitConnect(string msg)
        {
            show("WaitConnect", msg);
        }

        public void HideWindow()
        {
            foreach (Transform page in transform)
                page.gameObject.SetActive(false);
        }

        internal Transform show(string page, string text)
        {
            PanelTools.findChild<UILabel>(gameObject, page + "/Text").text = text;
            PanelTools.showPage(gameObject, page);
            // Returns the page so that callers such as showSelMsg can fill in more of it.
            return transform.Find(page);
        }
    }

    public static class NetException
    {
        /// <summary>A question box; its OK button calls onOk.</summary>
        public static void showSelMsg(string titleId, string textId, UIEventListener.VoidDelegate onOk)
        {
            Transform box = ComfirmWindow.instance.show("SelMsg", LanguageMgr.getString(textId));
            PanelTools.findChild<UILabel>(box.gameObject, "Title").text = LanguageMgr.getString(titleId);
            PanelTools.setBtnFunc(box, "OK", onOk);
        }
    }

    public static class panelMain
    {
        public static bool _toBody;

        /// <summary>Back to the hub's main page: no section shown.</summary>
        public static void showMain()
        {
            MainBody.instance.setCurObj(null);
        }
    }

    public class BodyMove : SingletonMonoBehavior<BodyMove>
    {
        public bool DisableByChat;
    }

    public class NoticeHandler : SingletonMonoBehaviorNoDestroy<NoticeHandler>
    {
        public string NoticeContent;
        public event Action<string> GetNewNotice;

        /// <summary>A notice from the server.</summary>
        public void receiveNotice(string notice)
        {
            // Stored before the subscribers run, so a handler that reads NoticeContent sees the
            // new notice.
            NoticeContent = notice;
            GetNewNotice?.Invoke(notice);
        }
    }

    public class Login
    {
        public bool isLoginProcess;

        public void requestLogin()
        {
            // init first discards all module data from any earlier login; the login section then
            // fills the new modules, and only then is isLoginProcess set.
            DataManager.init();
            DataManager.receive(GameServer.request("login"));
            isLoginProcess = true;
        }
    }

    /// <summary>The start: logs in, then builds the hub as its prefab holds it and sets it going.</summary>
    public class MainController : SingletonMonoBehavior<MainController>
    {
        protected override void Init()
        {
            Singleton<Login>.instance.requestLogin();
            GameObject hub = Instantiate(Resources.Load<GameObject>("MainBody"), UiMgr.instance.transform);
            // Kept inactive so that no Awake or OnEnable reaches the added components until their
            // fields below are set.
            hub.SetActive(false);
            MainBody body = hub.AddComponent<MainBody>();
            body.NoticeContent = PanelTools.findChild<UILabel>(hub, "NoticeContent");
            body._firstLoginDecider = hub.AddComponent<FirstLoginDecider>();
            // Disabled before activation, so it will wake but get no OnEnable.
            body._firstLoginDecider.enabled = false;
            hub.transform.FindChild("bodyMove").gameObject.AddComponent<BodyMove>();
            // Activation sends Awake to each behaviour under the hub, including BodyMove on its
            // child, and OnEnable to the enabled ones.
            hub.SetActive(true);
        }
    }

    public class FirstLoginDecider : MonoBehaviour
    {
    }

    public class DungeonMgr : MonoBehaviour
    {
        public int battleId;

        public void init(int battleId)
        {
            this.battleId = battleId;
        }
    }

    public class StageMgr : MonoBehaviour
    {
        public int areaId;

        public void initStageMgr(int areaId)
        {
            this.areaId = areaId;
        }
    }

    public class NewVillageController : MonoBehaviour
    {
        public void ShowMakeProps()
        {
            PanelTools.showPage(gameObject, "MakeProps");
        }

        public void ShowMakeDrug()
        {
            PanelTools.showPage(gameObject, "MakeDrug");
        }
    }

    public enum ACHIEVE_TYPE { ACHIEVEMENT_CLASSIFY_BATTLE, }

    public static class AchievementController
    {
        public static ACHIEVE_TYPE classType;
    }

    public static class BattleUtility
    {
        public static WaitForSeconds GetWaitForSecond(float time)
        {
            return new WaitForSeconds(time);
        }
    }
}
