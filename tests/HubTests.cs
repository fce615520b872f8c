/*
 * Runs the hub screen end to end under xunit. Each test destroys every scene root, sends console
 * output into a log, loads a fake server state and spawns MainController, then steps frames before
 * asserting. Helpers push data modules, send events through EventSystem, re-enable the hub so it
 * re-reads its state, and simulate taps by calling UIEventListener click delegates. Visibility is
 * checked with GameObject.Find, which returns only active objects. Exact lines counted in the
 * captured log stand for side effects such as server requests, sounds and quitting.
 */
using System;
using System.IO;
using System.Linq;
using BaseLib;
using DataCenter;
using UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each test starts the hub afresh through MainController with an account of its own and lets the
/// login's announcement play out, then changes data only by server pushes, and acts as the user or
/// the game's other panels do.
/// </summary>
public class HubTests
{
    /// <summary>
    /// Hub is the instantiated hub's path under the UI root, and Page extends it to the main page
    /// container, so a button path reads Page + "MainPage_X/Button".
    /// </summary>
    const string Hub = "UiMgr/MainBody(Clone)/", Page = Hub + "bodyMove/MainPage/";
    /// <summary>
    /// xunit builds a new instance for each test, so each test starts with an empty log, but a test
    /// that calls start twice keeps appending to the same one.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// login becomes the body of the login section, and sections is appended raw, so it must start
    /// with a comma: start("a:1", ",b:{}") loads "{login:{a:1},b:{}}".
    /// </summary>
    void start(string login, string sections = "")
    {
        // Copying the roots to a list first keeps the loop from enumerating a sequence that the
        // destruction changes.
        foreach (Transform root in Transform.roots.ToList())
            Object.DestroyImmediate(root.gameObject);
        // SetOut redirects the whole process, so every later Console write lands in log, where
        // logged reads it.
        Console.SetOut(log);
        GameServer.load("{login:{" + login + "}" + sections + "}");
        new GameObject("MainController").AddComponent<MainController>();
        // Ten frames let the login flow, including the announcement, settle before the test
        // asserts anything.
        frames();
    }

    int logged(string line)
    {
        // Only whole lines match, after trailing whitespace such as a '\r' is trimmed, so a longer
        // line that merely contains the text is not counted.
        return log.ToString().Split('\n').Count(l => l.TrimEnd() == line);
    }

    static void push(string json)
    {
        // The caller passes comma-separated "Module:{...}" entries, and this wraps them into a
        // single object.
        DataManager.receive("{" + json + "}");
    }

    static void toggle()
    {
        // Deactivating and reactivating fires the hub's disable and enable, which is the only
        // refresh path for pushes that send no event.
        MainBody.instance.gameObject.SetActive(false);
        MainBody.instance.gameObject.SetActive(true);
    }

    static void send(Enum nEvent, object param = null)
    {
        // Convert.ToInt32 takes any enum, so ids from the different event enums all reach
        // EventSystem as their underlying integers.
        EventSystem.sendEvent(Convert.ToInt32(nEvent), param);
    }

    static void frames()
    {
        // Ten steps of 0.1 seconds give one second of game time.
        for (int i = 0; i < 10; i++)
            Time.RunFrame(0.1f);
    }

    static void tap(string path)
    {
        // onClick is invoked directly without input routing, so a button with no bound handler
        // throws a NullReferenceException.
        GameObject button = GameObject.Find(path);
        UIEventListener.Get(button).onClick(button);
    }

    /// <summary>Whether the object at that path under the UI root is shown.</summary>
    static bool on(string path)
    {
        // The "UiMgr/" prefix means callers pass paths relative to the UI root, whereas tap and
        // text take full paths such as Hub + "Gifts".
        return GameObject.Find("UiMgr/" + path) != null;
    }

    static string text(string path)
    {
        // An absent or inactive label makes Find return null, so the GetComponent call throws.
        return GameObject.Find(path).GetComponent<UILabel>().text;
    }

    [Fact]
    public void EnableRefreshesEveryMarker()
    {
        start("");
        // The hub is disabled before the pushes and the notice, so the later enable alone must
        // pick all of them up.
        MainBody.instance.gameObject.SetActive(false);
        // The values meet every threshold at once: level 15 covers the level-gated markers,
        // curpower 10 the task marker and stateFlag 1 with diamonds the first-pay done mark.
        push("Data_User:{mainUser:{level:15,curpower:10,totalDiamond:6,stateFlag:1}},Data_Building:{output:[3]},"
            + "Data_Present:{presentList:[{},{}]},Data_Routine:{routines:[{finished:true},{}]}");
        NoticeHandler.instance.receiveNotice("maintenance");
        MainBody.instance.gameObject.SetActive(true);

        Assert.Equal("maintenance", MainBody.instance.NoticeContent.text);
        // Two present entries give a count of "2".
        Assert.Equal("2", text(Hub + "Gifts/countLabel"));
        foreach (string marker in new[] { "Routine/done", "Routine/FX_Button", "FirstPay/done", "bodyMove/MainPage/MainPage_Chaos/FX_Key",
            "bodyMove/MainPage/MainPage_Guild/FX_MainPage_Guild", "bodyMove/MainPage/MainPage_Guild/FX_FirePlane",
            "bodyMove/MainPage/MainPage_Village/MainPage_Village/FX_Village", "bodyMove/MainPage/MainPage_Task/FX_MainPage_Task" })
            Assert.True(on("MainBody(Clone)/" + marker), marker);
    }

    /// <summary>Each row hides the marker at login, then shows it after a push and an enable.</summary>
    [Theory]
    [InlineData("Data_User:{mainUser:{curpower:9}}", "Data_User:{mainUser:{curpower:10}}", "bodyMove/MainPage/MainPage_Task/FX_MainPage_Task")]
    [InlineData("Data_User:{mainUser:{level:4}},Data_Building:{output:[1]}", "Data_User:{mainUser:{level:5}}", "bodyMove/MainPage/MainPage_Village/MainPage_Village/FX_Village")]
    [InlineData("Data_User:{mainUser:{level:5}},Data_Building:{output:[0]}", "Data_Building:{output:[0,1]}", "bodyMove/MainPage/MainPage_Village/MainPage_Village/FX_Village")]
    [InlineData("Data_User:{mainUser:{level:9}}", "Data_User:{mainUser:{level:10}}", "bodyMove/MainPage/MainPage_Chaos/FX_Key")]
    [InlineData("Data_User:{mainUser:{level:10,keyTime:9999999999}}", "Data_User:{mainUser:{keyTime:0}}", "bodyMove/MainPage/MainPage_Chaos/FX_Key")]
    [InlineData("Data_User:{mainUser:{level:14}}", "Data_User:{mainUser:{level:15}}", "bodyMove/MainPage/MainPage_Guild/FX_FirePlane")]
    [InlineData("Data_User:{mainUser:{level:15,guildID:3}},Data_Guild:{guildPowerGot:true}", "Data_Guild:{guildPowerGot:false}", "bodyMove/MainPage/MainPage_Guild/FX_MainPage_Guild")]
    [InlineData("Data_User:{mainUser:{totalDiamond:6}}", "Data_User:{mainUser:{totalDiamond:0}}", "FirstPay")]
    [InlineData("Data_User:{mainUser:{totalDiamond:0,stateFlag:1}}", "Data_User:{mainUser:{totalDiamond:6}}", "FirstPay/done")]
    [InlineData("Data_Routine:{routines:[{finished:true,rewarded:true}]}", "Data_Routine:{routines:[{finished:true}]}", "Routine/done")]
    [InlineData("Data_Routine:{routines:[{finished:true}]}", "Data_Routine:{routines:[{finished:true},{}]}", "Routine/FX_Button")]
    [InlineData("Data_Present:{presentList:[]}", "Data_Present:{presentList:[{}]}", "Gifts/countLabel")]
    public void MarkersFollowTheirThresholds(string hidden, string shown, string marker)
    {
        // Each row logs in below a threshold and pushes the value that crosses it, for example
        // level 14 to 15 for FX_FirePlane. Pushes here send no event, so only the toggle can show
        // the marker.
        start(hidden);
        Assert.False(on("MainBody(Clone)/" + marker));
        push(shown);
        toggle();
        Assert.True(on("MainBody(Clone)/" + marker));
    }

    [Fact]
    public void GiftWarningShowsOnceAtFifty()
    {
        // Forty-nine presents are one short of the warning, so no tip appears at login.
        start("Data_Present:{presentList:[" + string.Join(",", Enumerable.Repeat("{}", 49)) + "]}");
        Assert.Null(GameObject.Find("ComfirmWindow/FloatingTip"));
        // Fifty presents reach the limit, but the tip only appears once the count event is sent.
        push("Data_Present:{presentList:[" + string.Join(",", Enumerable.Repeat("{}", 50)) + "]}");
        send(GLOBLE_EVENT.GLOBLE_EVENT_PRESENT_COUNT);
        Assert.Equal("Your gift box is nearly full. Claim your gifts soon.", text("ComfirmWindow/FloatingTip/Text"));
        // After the box is closed, another count event with fifty presents still open must not
        // bring it back.
        send(VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_MSGBOX_CLOSE);
        send(GLOBLE_EVENT.GLOBLE_EVENT_PRESENT_COUNT);
        Assert.Null(GameObject.Find("ComfirmWindow/FloatingTip"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LoginOpensTheAnnouncementOnceUnlessAGuideIsForced(bool forced)
    {
        // A forced guide suppresses the announcement and leaves _firstLoginDecider enabled, while
        // an unforced one opens the Placard page.
        start("Data_Guide:{guideStep:1,isForced:" + forced.ToString().ToLower() + "}");
        Assert.Equal(!forced, on("PanelPost(Clone)/Placard"));
        Assert.Equal(forced, MainBody.instance._firstLoginDecider.enabled);
        // Re-enabling and running more frames must not log the 1033 behaviour line a second time.
        toggle();
        frames();
        Assert.Equal(1, logged("SOP user behaviour 1033"));
    }

    /// <summary>Also the first mended fault: user updates still arrive after the hub is enabled again.</summary>
    [Fact]
    public void EventsRefreshTheMarkersLive()
    {
        start("Data_User:{mainUser:{level:10}}");
        toggle();
        // Diamonds without stateFlag hide FirstPay entirely, and a far-future keyTime hides the
        // key even at level 10.
        push("Data_User:{mainUser:{totalDiamond:6,keyTime:9999999999}}");
        send(GLOBLE_EVENT.GLOBLE_EVENT_USER_UPDATE, USER_ATTR.USER_ATTR_DIAMOND);
        Assert.False(on("MainBody(Clone)/FirstPay"));
        Assert.False(on("MainBody(Clone)/bodyMove/MainPage/MainPage_Chaos/FX_Key"));
        // Setting stateFlag 1 then shows FirstPay with its done mark.
        push("Data_User:{mainUser:{stateFlag:1}}");
        send(GLOBLE_EVENT.GLOBLE_EVENT_USER_UPDATE, USER_ATTR.USER_ATTR_STATE_FLAG);
        Assert.True(on("MainBody(Clone)/FirstPay/done"));

        // One power event refreshes both the task marker (curpower 10) and the village marker
        // (level 10 with output [1]).
        push("Data_User:{mainUser:{curpower:10}},Data_Building:{output:[1]}");
        send(GLOBLE_EVENT.GLOBLE_EVENT_USER_UPDATE, USER_ATTR.USER_ATTR_POWER);
        Assert.True(on("MainBody(Clone)/bodyMove/MainPage/MainPage_Task/FX_MainPage_Task"));
        Assert.True(on("MainBody(Clone)/bodyMove/MainPage/MainPage_Village/MainPage_Village/FX_Village"));

        push("Data_Routine:{routines:[{finished:true}]},Data_Present:{presentList:[{}]}");
        // The controller status event refreshes the routine marker, while the gift count needs its
        // own present count event.
        send(MAIN_EVENT.MAIN_EVENT_CONTROLLER_STATUS);
        Assert.True(on("MainBody(Clone)/Routine/done"));
        send(GLOBLE_EVENT.GLOBLE_EVENT_PRESENT_COUNT);
        Assert.Equal("1", text(Hub + "Gifts/countLabel"));
        NoticeHandler.instance.receiveNotice("new event");
        Assert.Equal("new event", MainBody.instance.NoticeContent.text);
    }

    [Fact]
    public void TaskOpensTheStageManagerAndTheDungeonOfAField()
    {
        // The extra section supplies the friendHelp reply next to the login data.
        start("Data_Task:{fields:[{fieldID:2,areaID:5,battleID:77}]}", ",friendHelp:{Data_Battle:{friendList:[{}]}}");
        // The village is opened first so the test can check that the task tap replaces it.
        tap(Page + "MainPage_Village/Village");
        frames();
        tap(Page + "MainPage_Task/Task");
        frames();
        Assert.True(on("PanelStageMgr(Clone)/PanelAreaMap"));
        Assert.False(on("NewVillage(Clone)"));

        // _onTask(true, 2) asks for field 2, whose record carries battleID 77, and this path must
        // make exactly one friendHelp request.
        MainBody.instance.StartCoroutine(MainBody.instance._onTask(true, 2));
        frames();
        Assert.True(on("PanelStageMgr(Clone)/PanelDungeon"));
        Assert.Equal(77, GameObject.Find("UiMgr/PanelStageMgr(Clone)/PanelDungeon").GetComponent<DungeonMgr>().battleId);
        Assert.Equal(1, logged("server request friendHelp"));
    }

    [Theory]
    [InlineData(MainBody.VILLAGE_SUBPAGE.MAIN, "NewVillage(Clone)")]
    [InlineData(MainBody.VILLAGE_SUBPAGE.DRUG_LIST, "NewVillage(Clone)/PanelDrugList")]
    [InlineData(MainBody.VILLAGE_SUBPAGE.ACHIEVEMENT, "NewVillage(Clone)/CollectionHouse/PaneAchievement/PanelCollect")]
    public void VillageOpensOnItsSubpage(MainBody.VILLAGE_SUBPAGE page, string shown)
    {
        start("");
        // The routine panel is opened first. Only the main village tap leaves it open, and the
        // subpage paths close it.
        tap(Hub + "Routine");
        frames();
        if (page == MainBody.VILLAGE_SUBPAGE.MAIN)
            tap(Page + "MainPage_Village/Village");
        else
            MainBody.instance.StartCoroutine(MainBody.instance._onVillage(page));
        frames();
        Assert.True(on(shown));
        // The village background stays hidden in every case.
        Assert.False(on("NewVillage(Clone)/villagebg"));
        Assert.Equal(page == MainBody.VILLAGE_SUBPAGE.MAIN, on("PanelRoutine(Clone)"));
    }

    /// <summary>Also the second mended fault: the stage manager is the section, in place of the last one.</summary>
    [Fact]
    public void ChaosGateBecomesTheSection()
    {
        start("");
        tap(Page + "MainPage_Village/Village");
        frames();
        tap(Page + "MainPage_Chaos/ChaosGate");
        frames();
        Assert.True(on("PanelStageMgr(Clone)/PanelChaos"));
        Assert.False(on("NewVillage(Clone)"));
        // Clearing the current object removes the stage manager, which shows that it was held as
        // the current section.
        MainBody.instance.setCurObj(null);
        Assert.False(on("PanelStageMgr(Clone)"));
    }

    [Theory]
    [InlineData("level:14", null)]
    [InlineData("level:15", "GuildList")]
    [InlineData("level:15,guildID:3", "GuildMain")]
    public void GuildOpensFromLevelFifteen(string user, string page)
    {
        // Level 14 opens no guild page, and level 15 opens the list or, with a guildID, the main
        // page. No wait window may be left behind.
        start("Data_User:{mainUser:{" + user + "}}");
        tap(Page + "MainPage_Guild/FaceLess");
        frames();
        Assert.Equal(page != null, on("PanelGuild(Clone)/" + page));
        Assert.Null(GameObject.Find("ComfirmWindow/WaitConnect"));
    }

    [Fact]
    public void EndlessOpensTheExpedition()
    {
        start("");
        tap(Page + "MainPage_Village/Village");
        frames();
        tap(Page + "Endless/EndLess");
        frames();
        Assert.True(on("ScaleObject/Expedition(Clone)(Clone)"));
        Assert.False(on("NewVillage(Clone)"));
    }

    [Fact]
    public void ArenaOpensByTapAndForAPendingRewardWithoutAFade()
    {
        start("");
        tap(Page + "MainPage_Arena/Arena");
        frames();
        Assert.True(on("PanelArena(Clone)"));

        // The second start resets the scene. A pending arena reward opens the panel within one
        // frame, with no fade to wait for.
        start("");
        push("Data_Arena:{result:{reward:{gold:5}}}");
        Time.RunFrame(0.1f);
        Assert.True(on("PanelArena(Clone)"));
    }

    [Fact]
    public void SummonsYardShowsItsChallengeAndMonsterBattleGoesBackToTheMainPage()
    {
        start("");
        tap(Page + "MainPage_Village/Village");
        frames();
        tap(Page + "MainPage_SummonsYard/SummonsYard");
        // The summons yard is asserted without stepping frames, so it must open on the tap itself.
        Assert.True(on("PanelSummons(Clone)/ChallengePage"));
        Assert.False(on("NewVillage(Clone)"));

        tap(Page + "MainPage_Arena/Arena");
        frames();
        // Monster battle closes the arena panel and logs "play Cancel" exactly once.
        tap(Page + "MainPage_SummonBattle/SummoningMonsterBattle");
        Assert.False(on("PanelArena(Clone)"));
        Assert.Equal(1, logged("play Cancel"));
    }

    [Fact]
    public void RoutineAndFirstPayOpenTheirPanels()
    {
        // The routine section loaded here supplies a finished routine, which keeps the done marker
        // shown after the tap.
        start("", ",routine:{Data_Routine:{routines:[{finished:true}]}}");
        tap(Hub + "Routine");
        Assert.True(on("MainBody(Clone)/Routine/done"));
        tap(Hub + "FirstPay");
        frames();
        Assert.True(on("PanelRoutine(Clone)"));
        Assert.True(on("PanelFirstPay(Clone)"));
    }

    [Fact]
    public void GiftsAndAnnouncementOpenTheirPostPages()
    {
        start("");
        tap(Hub + "Gifts");
        frames();
        Assert.True(on("PanelPost(Clone)/Post"));
        Assert.False(on("PanelPost(Clone)/Placard"));
        tap(Hub + "Announcement");
        frames();
        Assert.True(on("PanelPost(Clone)/Placard"));
    }

    [Fact]
    public void MenuOpensByTapByOnMenu2AndOnThePlayerInfoPage()
    {
        start("");
        tap(Hub + "Menu");
        frames();
        Assert.True(on("ScaleObject/PanelMenu(Clone)"));

        start("");
        // onMenu2 is called while the hub is disabled and still opens the menu.
        MainBody.instance.gameObject.SetActive(false);
        MainBody.instance.onMenu2(null);
        frames();
        Assert.True(on("ScaleObject/PanelMenu(Clone)"));

        UiMgr.instance.transform.FindChild("PanelBattle/WinResult(Clone)");
        // The player info page opens without the menu background, and no battle win result may be
        // left under the UI root.
        MainBody.instance.onMenuPlayerInfo();
        frames();
        Assert.True(on("ScaleObject/PanelMenu(Clone)/PanelplayerInfo"));
        Assert.False(on("ScaleObject/PanelMenu(Clone)/Bg"));
        Assert.Null(UiMgr.instance.transform.Find("PanelBattle/WinResult(Clone)"));
    }

    [Fact]
    public void ChatOpensTheChatPage()
    {
        start("");
        tap(Hub + "chatBtn");
        Assert.True(on("PanelChat(Clone)/ChatPage"));
        // Opening chat also sets DisableByChat on BodyMove.
        Assert.True(BodyMove.instance.DisableByChat);
    }

    [Fact]
    public void UpdateQueriesAnEndedGuildBattleAndLoadsAFinishedExpedition()
    {
        // Only expedition battle events raised while the handler is registered, across one update
        // frame, are counted.
        int battles = 0;
        EventSystem.Handler count = (nEvent, param) => battles++;
        start("");
        EventSystem.register((int)GLOBLE_EVENT.GLOBLE_EVENT_EXPEDITION_BATTLE, count);
        push("Data_Guild:{isGuildBattleEnd:true},Data_Expediton:{isFinish:true}");
        // A single frame lets the update see both flags. The handler is removed before the
        // remaining frames so later events go uncounted.
        Time.RunFrame(0.1f);
        EventSystem.unregEvent((int)GLOBLE_EVENT.GLOBLE_EVENT_EXPEDITION_BATTLE, count);
        frames();
        Assert.Equal(1, battles);
        Assert.True(on("PanelExpeditionBattle(Clone)"));
        Assert.Equal(1, logged("server request guildBattle"));
    }

    [Theory]
    [InlineData("STRENGTHEN_HEROES", "NORMAL", "PanelHero(Clone)/StrengthenHero")]
    [InlineData("WAKE_UP", "NORMAL", "PanelHero(Clone)/SummonPartner")]
    [InlineData("UPGRADE_SUMMON", "NORMAL", "PanelSummons(Clone)/StrengthenMenu")]
    [InlineData("MAKE_PROPS", "NORMAL", "NewVillage(Clone)/MakeProps")]
    [InlineData("EQUIPMENT", "NORMAL", "NewVillage(Clone)/MakeDrug")]
    [InlineData("ADJUST_LINEUP", "NORMAL", "PanelHero(Clone)/TeamEdit")]
    [InlineData("NULL", "NORMAL", "PanelStageMgr(Clone)/PanelStageMap")]
    [InlineData("NULL", "CHAOS", "PanelStageMgr(Clone)/PanelChaos")]
    public void UpdateOpensAPromotionOrTheStageAfterNoRebirthOnce(string promotion, string style, string shown)
    {
        // Area 4 with NORMAL style must open the stage map at area 4, and CHAOS style opens the
        // chaos panel instead.
        start("Data_Task:{currAreaID:4,curStyle:'" + style + "'}");
        push("Data_Battle:{noRebirth:true,m_promotion:'" + promotion + "'}");
        Time.RunFrame(0.1f);
        Assert.True(on(shown));
        Assert.Equal(promotion == "NULL", on("PanelStageMgr(Clone)"));
        DataBattle battle = DataManager.getModule<DataBattle>(DATA_MODULE.Data_Battle);
        // The flags are consumed: the promotion resets to NULL and noRebirth clears, so the action
        // happens once.
        Assert.Equal(PromotionStyle.NULL, battle.m_promotion);
        Assert.False(battle.noRebirth);
        if (style == "NORMAL" && promotion == "NULL")
            Assert.Equal(4, GameObject.Find("UiMgr/" + shown).GetComponent<StageMgr>().areaId);
    }

    [Theory]
    [InlineData(VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_QUIT)]
    [InlineData(VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_CLOSE)]
    public void BackAndCloseAskTheQuitQuestion(VIEW_CONTROLLER_CALLBACK callback)
    {
        start("");
        // Both callbacks open the Quit question. Closing the box must not quit, and OK must log
        // Application.Quit exactly once.
        send(callback);
        Assert.Equal("Quit", text("ComfirmWindow/SelMsg/Title"));
        send(VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_MSGBOX_CLOSE);
        Assert.Null(GameObject.Find("ComfirmWindow/SelMsg"));
        Assert.Equal(0, logged("Application.Quit"));

        send(callback);
        tap("ComfirmWindow/SelMsg/OK");
        Assert.Equal(1, logged("Application.Quit"));
    }

    [Fact]
    public void InitBindsEveryButtonAndStartSendsTheLanguageUpdateOnce()
    {
        int updates = 0;
        EventSystem.Handler count = (nEvent, param) => updates++;
        // The handler is registered before start so the update sent during startup is caught.
        EventSystem.register((int)GLOBLE_EVENT.GLOBLE_EVENT_LANGUAGE_UPDATE, count);
        start("");
        EventSystem.unregEvent((int)GLOBLE_EVENT.GLOBLE_EVENT_LANGUAGE_UPDATE, count);
        Assert.Equal(1, updates);
        Assert.Equal(1, logged("play ElegyofMemory"));
        // Fourteen listeners in the hub must have a click handler bound.
        Assert.Equal(14, MainBody.instance.gameObject.GetComponentsInChildren<UIEventListener>().Count(l => l.onClick != null));
    }
}
