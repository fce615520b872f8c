/*
 * Runs the main hub screen. When enabled, it reads several data modules to turn badges and effects
 * on or off, registers event handlers, and after a fresh login may open the announcement panel
 * before the first-login logic. Buttons bound in Init start coroutines that fade the screen, load
 * a panel through UiMgr, make it the single visible panel through setCurObj, and clear
 * panelMain._toBody while the change is in progress. Update polls the data modules cached by
 * ShowPresentCount on every frame and opens arena, expedition, promotion or stage pages when they
 * report pending work. OnEnable calls ShowPresentCount before anything else, so those modules are
 * cached before the first Update.
 */
using System;
using System.Collections;
using UnityEngine;
using BaseLib;
using UI;
using DataCenter;
using JALVEDOR.Sop;

public class MainBody : SingletonMonoBehavior<MainBody>
{
    /// <summary>
    /// Selects which sub page _onVillage opens after the village loads. MAIN adds no step after
    /// loading.
    /// </summary>
    public enum VILLAGE_SUBPAGE { MAIN, DRUG_LIST, ACHIEVEMENT, };

    /// <summary>
    /// Filled from NoticeHandler on enable, then replaced by GetNewNotice whenever a new notice is
    /// raised.
    /// </summary>
    public UILabel NoticeContent;
    /// <summary>
    /// Enabled in OnEnable only when no announcement was opened on that enable.
    /// </summary>
    public FirstLoginDecider _firstLoginDecider;

    /// <summary>
    /// The one panel currently shown by navigation. setCurObj hides it before the next panel takes
    /// its place.
    /// </summary>
    private GameObject cur;

    /// <summary>
    /// These four module references are null until ShowPresentCount assigns them, and Update reads
    /// them on every frame.
    /// </summary>
    DataArena ArenaData;
    DataGuild GuildData;
    DataExpedition ExpeditionData;
    DataBattle BattleData;

    void OnEnable()
    {
        // This call must stay first, because ShowPresentCount also caches the modules that Update
        // reads without null checks.
        ShowPresentCount();
        showRoutineStatus();
        showChaosKey();
        showFirstPayStatus();
        showGuildEff();
        showVillageLevy();
        showTaskSign();

        // Each registration is matched by an unregEvent in OnDisable, so handlers never run while
        // the hub is disabled. Both the quit and close callbacks go to the same exit prompt.
        EventSystem.register(
            (int)VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_MSGBOX_CLOSE,
            onBoxClose);
        EventSystem.register(
            (int)VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_QUIT,
            onBackClick);
        EventSystem.register(
            (int)VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_CLOSE,
            onBackClick);
        EventSystem.register((int)MAIN_EVENT.MAIN_EVENT_CONTROLLER_STATUS,
            onChangeStatus);
        EventSystem.register((int)GLOBLE_EVENT.GLOBLE_EVENT_PRESENT_COUNT, onShowPresentCount);
        EventSystem.register((int)GLOBLE_EVENT.GLOBLE_EVENT_USER_UPDATE, onUserUpdate);

        // The login branch runs only on the first enable after a login process, because the flag
        // is cleared straight away. Later enables skip the announcement check.
        if (Singleton<Login>.instance.isLoginProcess)
        {
            SopManager.instance.ViewUserBehaviour("1033");
            Singleton<Login>.instance.isLoginProcess = false;
            DataGuide guide = DataCenter.DataManager.getModule<DataGuide>(DATA_MODULE.Data_Guide);
            // The announcement opens when no guide is running, or when a guide is running but is
            // not forced. Passing true delays the click sound until after the fade.
            if (!guide.isGuide() || !guide.isForced)
            {
                if (Singleton<SopGameProperty>.instance.IsShowNotice)
                {
                    _isShowAnnounce = true;
                    onAnnounce(gameObject, true);
                }
            }
        }
        // Nothing in this class sets _isShowAnnounce back to false, so once an announcement has
        // opened, later enables leave the decider alone.
        if (!_isShowAnnounce)
        {
            _firstLoginDecider.enabled = true;
        }
        NoticeContent.text = SingletonMonoBehaviorNoDestroy<NoticeHandler>.instance.NoticeContent;
        // The += here is undone by the -= in OnDisable, so a disabled hub doesn't receive notices.
        SingletonMonoBehaviorNoDestroy<NoticeHandler>.instance.GetNewNotice += GetNewNotice;
    }

    void OnDisable()
    {
        EventSystem.unregEvent((int)GLOBLE_EVENT.GLOBLE_EVENT_USER_UPDATE, onUserUpdate);
        EventSystem.unregEvent((int)GLOBLE_EVENT.GLOBLE_EVENT_PRESENT_COUNT, onShowPresentCount);
        EventSystem.unregEvent((int)VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_MSGBOX_CLOSE, onBoxClose);
        EventSystem.unregEvent(
            (int)VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_QUIT,
            onBackClick);
        EventSystem.unregEvent(
            (int)VIEW_CONTROLLER_CALLBACK.CONTROLLER_CALLBACK_CLOSE,
            onBackClick);
        EventSystem.unregEvent((int)MAIN_EVENT.MAIN_EVENT_CONTROLLER_STATUS, onChangeStatus);
        SingletonMonoBehaviorNoDestroy<NoticeHandler>.instance.GetNewNotice -= GetNewNotice;
    }

    /// <summary>
    /// Binds buttons by child path relative to this transform. Announcement needs a lambda because
    /// onAnnounce has a second optional parameter, and a method group with that signature can't
    /// convert to the single-argument button delegate.
    /// </summary>
    protected override void Init()
    {
        AudioCenter.playAudio("ElegyofMemory");

        PanelTools.setBtnFunc(transform, "Menu", this.onMenu);
        PanelTools.setBtnFunc(transform, "Gifts", this.onGift);
        PanelTools.setBtnFunc(transform, "chatBtn", this.onChat);
        PanelTools.setBtnFunc(transform, "Announcement", go => this.onAnnounce(go));

        PanelTools.setBtnFunc(transform, "Routine", this.onRoutine);
        PanelTools.setBtnFunc(transform, "FirstPay", this.onFirstPay);

        PanelTools.setBtnFunc(transform, "bodyMove/MainPage/MainPage_Task/Task", this.onTask);

        PanelTools.setBtnFunc(transform, "bodyMove/MainPage/MainPage_SummonsYard/SummonsYard", this.onSummonsYard);
        PanelTools.setBtnFunc(transform, "bodyMove/MainPage/MainPage_Village/Village", this.onVillage);
        PanelTools.setBtnFunc(transform, "bodyMove/MainPage/MainPage_Arena/Arena", this.onArena);

        PanelTools.setBtnFunc(transform, "bodyMove/MainPage/MainPage_SummonBattle/SummoningMonsterBattle", this.onSummoningMonsterBattle);
        PanelTools.setBtnFunc(transform, "bodyMove/MainPage/MainPage_Chaos/ChaosGate", this.onChaosGate);
        PanelTools.setBtnFunc(transform, "bodyMove/MainPage/MainPage_Guild/FaceLess", this.onFaceLess);
        PanelTools.setBtnFunc(transform, "bodyMove/MainPage/Endless/EndLess", this.onEndLess);
    }

    void Start()
    {
	 // Sent once, when the object first starts, so language-dependent labels refresh.
	 EventSystem.sendEvent((int)GLOBLE_EVENT.GLOBLE_EVENT_LANGUAGE_UPDATE);
    }

    void GetNewNotice(string notice)
    {
        NoticeContent.text = notice;
    }

    #region APPEAR_CONTROLLER

    /// <summary>
    /// Kept out of Unity serialization, so every run starts with false no matter what a scene or
    /// prefab held.
    /// </summary>
    [System.NonSerialized]
    public bool _isShowAnnounce = false;

    #endregion

    /// <summary>
    /// The task effect shows only when current power is at least 10: power 9 hides it and power 10
    /// shows it. The activeSelf checks skip SetActive calls that would change nothing.
    /// </summary>
    void showTaskSign()
    {
        DataCenter.UserInfo uInfo = DataCenter.DataManager.getModule<DataUser>(DATA_MODULE.Data_User).mainUser;
        GameObject taskSignObj = transform.FindChild("bodyMove/MainPage/MainPage_Task/FX_MainPage_Task").gameObject;
        if (uInfo.curpower < 10)
        {
            if (taskSignObj.activeSelf)
                taskSignObj.SetActive(false);
        }
        else
        {
            if (taskSignObj.activeSelf == false)
                taskSignObj.SetActive(true);
        }
    }

    /// <summary>
    /// Two separate markers: the done mark follows isReward, and the button effect stays lit until
    /// isFinishAll reports that every routine is finished.
    /// </summary>
    void showRoutineStatus()
    {
        bool isReward = DataCenter.DataManager.getModule<DataRoutine>(DATA_MODULE.Data_Routine).isReward();
        GameObject doneObj = transform.FindChild("Routine/done").gameObject;
        if (isReward == false)
        {
            if (doneObj.activeSelf)
                doneObj.SetActive(false);
        }
        else
        {
            if (doneObj.activeSelf == false)
                doneObj.SetActive(true);
        }

        bool isAll = DataCenter.DataManager.getModule<DataRoutine>(DATA_MODULE.Data_Routine).isFinishAll();
        GameObject FX_Obj = transform.FindChild("Routine/FX_Button").gameObject;
        if (isAll)
        {
            if (FX_Obj.activeSelf)
                FX_Obj.SetActive(false);
        }
        else
        {
            if (FX_Obj.activeSelf == false)
                FX_Obj.SetActive(true);
        }
    }

    void showVillageLevy()
    {
        GameObject levyObj = transform.FindChild("bodyMove/MainPage/MainPage_Village/MainPage_Village/FX_Village").gameObject;
        DataCenter.UserInfo uInfo = DataCenter.DataManager.getModule<DataUser>(DATA_MODULE.Data_User).mainUser;
        // Both conditions must pass for the effect to show. A level 4 player never sees it, even
        // when the buildings can be levied.
        if (uInfo.level < 5
            || !DataCenter.DataManager.getModule<DataCenter.DataBuilding>(DataCenter.DATA_MODULE.Data_Building).Levyable())
        {
            levyObj.SetActive(false);
        }
        else
        {
            levyObj.SetActive(true);
        }
    }

    /// <summary>
    /// Both guild effects share one flag, so they always appear and disappear together. Example:
    /// level 20 with guildID 0 gives hide false, so both show.
    /// </summary>
    void showGuildEff()
    {
        DataCenter.UserInfo uInfo = DataCenter.DataManager.getModule<DataUser>(DATA_MODULE.Data_User).mainUser;
        // && binds tighter than ||. The guild effects are hidden below level 15, or when the
        // player is in a guild and has already collected guild power; otherwise they are shown.
        bool hide = uInfo.level < 15 || uInfo.guildID != 0 && DataManager.getModule<DataGuild>(DATA_MODULE.Data_Guild).IsHaveGetGuildPower();
        transform.FindChild("bodyMove/MainPage/MainPage_Guild/FX_MainPage_Guild").gameObject.SetActive(!hide);
        transform.FindChild("bodyMove/MainPage/MainPage_Guild/FX_FirePlane").gameObject.SetActive(!hide);
    }

    /// <summary>
    /// The parameter is always cast to USER_ATTR. Attributes other than diamond, state flag and
    /// power cause no refresh here.
    /// </summary>
    private void onUserUpdate(int nEvent, object param)
    {
        USER_ATTR type = (USER_ATTR)param;
        // A diamond or state-flag change can alter totalDiamond, the gift flag or isCanGetKey,
        // which are the inputs of the first-pay button and the chaos key.
        if (type == USER_ATTR.USER_ATTR_DIAMOND
            || type == USER_ATTR.USER_ATTR_STATE_FLAG)
        {
            showFirstPayStatus();
            showChaosKey();
        }

        // A power change refreshes the task sign, which tests curpower, and the village levy
        // effect too.
        if (type == USER_ATTR.USER_ATTR_POWER)
        {
            showTaskSign();
            showVillageLevy();
        }
    }

    /// <summary>
    /// The parameter is ignored. Any controller status change only refreshes the routine markers.
    /// </summary>
    private void onChangeStatus(int nEvent, object param)
    {
        showRoutineStatus();
    }

    void showChaosKey()
    {
        DataCenter.UserInfo uInfo = DataCenter.DataManager.getModule<DataUser>(DATA_MODULE.Data_User).mainUser;
        GameObject keyObj = transform.FindChild("bodyMove/MainPage/MainPage_Chaos/FX_Key").gameObject;

        // Example: a level 9 user with a key available still has the key effect hidden. Level 10
        // shows it only while isCanGetKey returns true.
        if (uInfo.level >= 10 && uInfo.isCanGetKey())
        {
            if (keyObj.activeSelf == false)
                keyObj.SetActive(true);
        }
        else
        {
            if (keyObj.activeSelf)
                keyObj.SetActive(false);
        }
    }

    /// <summary>
    /// Three states: no diamonds ever bought shows the button without the done mark; paid and gift
    /// already taken shows both; paid but gift not yet taken hides both.
    /// </summary>
    void showFirstPayStatus()
    {
        DataCenter.UserInfo uInfo = DataCenter.DataManager.getModule<DataUser>(DATA_MODULE.Data_User).mainUser;

        bool hasNotPay = uInfo.totalDiamond <= 0;
        bool hadGetGift = uInfo.getStateFlag(UserStateFlag.PaymentHeroGift);

        GameObject firstPayObj = transform.FindChild("FirstPay").gameObject;
        GameObject firstPayDoneObj = transform.FindChild("FirstPay/done").gameObject;
        if (firstPayObj != null && firstPayDoneObj != null)
        {
            if (hasNotPay)
            {
                firstPayObj.SetActive(true);
                firstPayDoneObj.SetActive(false);
            }
            else
            {
                if (hadGetGift)
                {
                    firstPayObj.SetActive(true);
                    firstPayDoneObj.SetActive(true);
                }
                else
                {
                    firstPayObj.SetActive(false);
                    firstPayDoneObj.SetActive(false);
                }
            }
        }
    }

    private void onShowPresentCount(int nEvent, object param)
    {
        ShowPresentCount();
    }

    /// <summary>
    /// Refreshes the gift counter and plays the gift sound only when count is above zero. It also
    /// assigns the four data modules that Update depends on, so it must run before the first
    /// Update.
    /// </summary>
    private void ShowPresentCount()
    {
        int count = DataCenter.DataManager.getModule<DataPresent>(DATA_MODULE.Data_Present).GetPresentListCount();
        UILabel countLabel = PanelTools.findChild<UILabel>(this.gameObject, "Gifts/countLabel");
        if (count > 0)
        {
            AudioCenter.playAudio("Gift");

            countLabel.gameObject.SetActive(true);
            countLabel.text = count.ToString();
        }
        else
            countLabel.gameObject.SetActive(false);
        // Warns once, at 50 or more presents. bPresentWarn is never cleared in this class, so the
        // tip appears at most once for each hub instance.
        if (count >= 50 && !bPresentWarn)
        {
            string msg = LanguageMgr.getString("80401202");
            ComfirmWindow.instance.ShowFloatingTip(msg);
            bPresentWarn = true;
        }

        ArenaData = DataManager.getModule<DataArena>(DATA_MODULE.Data_Arena);
        GuildData = DataManager.getModule<DataGuild>(DATA_MODULE.Data_Guild);
        ExpeditionData = DataManager.getModule<DataExpedition>(DATA_MODULE.Data_Expediton);
        BattleData = DataManager.getModule<DataBattle>(DATA_MODULE.Data_Battle);
    }

    /// <summary>
    /// Clears the panel stack, hides the previous panel and shows the new one. Passing null only
    /// hides the current panel, which is how panelBackFunc returns to the bare hub.
    /// </summary>
    public void setCurObj(GameObject obj)
    {
        PanelStack.instance.clear();
        if (cur != null)
            cur.SetActive(false);
        cur = obj;
        if (cur != null)
            cur.SetActive(true);
    }

    /// <summary>
    /// Turns all four side and input areas back on before hiding the current panel, so the hub's
    /// own controls reappear.
    /// </summary>
    private void panelBackFunc(object param)
    {
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_RIGHT_STATUS, true);
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_LEFT_STATUS, true);
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_TOP_INPUT, true);
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_BOTTOM_INPUT, true);
        setCurObj(null);
    }

    /// <summary>
    /// Destroys the routine panel clone at once if one exists. Navigation coroutines call this at
    /// their end so the routine panel doesn't stay over the page they just opened.
    /// </summary>
    public void CloseRoutine()
    {
        GameObject daily = PanelFinder.instance.FindPanel("PanelRoutine(Clone)");
        if (daily != null)
            DestroyImmediate(daily);
    }

    #region MAIN_PAGE

    #region BIND_BTN_EVENT

    /// <summary>
    /// The click sound plays right away, while loading waits inside the coroutine.
    /// </summary>
    private void onTask(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        StartCoroutine(_onTask());
    }

    /// <summary>
    /// Fades in for 0.3 s and waits just as long, so the stage manager loads behind a covered
    /// screen. panelMain._toBody stays false until the new panel is current.
    /// </summary>
    public IEnumerator _onTask(bool showFieldPage = false, int fieldId = 0)
    {
        //防止热云等系统未初始化，且当前数据中没有好友数据时，战斗要捕获null数据异常。
        if (DataManager.getModule<DataBattle>(DATA_MODULE.Data_Battle).friendList.Length <= 0)
        {
            DataManager.getModule<DataBattle>(DATA_MODULE.Data_Battle).getFriendHelp();
        }

        panelMain._toBody = false;

        FadeController.instance.FadeIn(0.3f);
        yield return BattleUtility.GetWaitForSecond(.3f);

        UiMgr.instance.LoadPanelStageMgr();

        FadeController.instance.FadeOut(0.2f);

        GameObject task = PanelFinder.instance.FindPanel("PanelStageMgr(Clone)");
        setCurObj(task);
        // With a field page requested, the area map is not pushed; the dungeon panel for fieldId
        // opens in its place.
        if (!showFieldPage)
            PanelStack.instance.goNext("PanelStageMgr(Clone)/PanelAreaMap", null);
        panelMain._toBody = true;

        if (showFieldPage)
        {
            showPanelFiled(fieldId, task);
        }
        
        CloseRoutine();
    }

    /// <summary>
    /// SetAllDataByFieldID must run first, because currBattleID is read from the task data that
    /// call fills in. The dungeon is then set up with that battle before it is shown.
    /// </summary>
    public void showPanelFiled(int fieldId, GameObject task)
    {
        DataCenter.DataManager.getModule<DataCenter.DataTask>(DATA_MODULE.Data_Task).SetAllDataByFieldID(fieldId);
        int battleId = DataCenter.DataManager.getModule<DataCenter.DataTask>(DATA_MODULE.Data_Task).currBattleID;

        GameObject PanelDungeon = task.transform.FindChild("PanelDungeon").gameObject;
        DungeonMgr dg = PanelDungeon.GetComponent<DungeonMgr>();
        dg.init(battleId);
        PanelDungeon.SetActive(true);
    }


    private void onVillage(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        StartCoroutine(_onVillage());
    }

    /// <summary>
    /// Uses the same fade, load, setCurObj order as _onTask. Only DRUG_LIST and ACHIEVEMENT open an
    /// extra sub page.
    /// </summary>
    public IEnumerator _onVillage(VILLAGE_SUBPAGE page = VILLAGE_SUBPAGE.MAIN)
    {
        panelMain._toBody = false;

        FadeController.instance.FadeIn(0.3f);
        yield return BattleUtility.GetWaitForSecond(.3f);

        UiMgr.instance.LoadPanelVillage();

        FadeController.instance.FadeOut(0.2f);

        GameObject village = PanelFinder.instance.FindPanel("NewVillage(Clone)");
        setCurObj(village);
        panelMain._toBody = true;

        if (page == VILLAGE_SUBPAGE.DRUG_LIST)
            showPanleDrug(village);
        else if (page == VILLAGE_SUBPAGE.ACHIEVEMENT)
            showAchieve(village);
    }

    /// <summary>
    /// Swaps the village background for the drug list, then re-enables the left bar and bottom
    /// input for that page.
    /// </summary>
    public void showPanleDrug(GameObject village)
    {
        GameObject villagebg = village.transform.FindChild("villagebg").gameObject;
        GameObject drugList = village.transform.FindChild("PanelDrugList").gameObject;
        villagebg.SetActive(false);
        drugList.SetActive(true);

        CloseRoutine();
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_LEFT_STATUS, true);
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_BOTTOM_INPUT, true);
    }

    /// <summary>
    /// Opens the collection house straight at its achievement collection view by hiding the
    /// background layers of both the house and the achievement pane.
    /// </summary>
    public void showAchieve(GameObject village)
    {
        GameObject villagebg = village.transform.FindChild("villagebg").gameObject;
        GameObject collect = village.transform.FindChild("CollectionHouse").gameObject;
        villagebg.SetActive(false);
        collect.SetActive(true);
        collect.transform.FindChild("Bg").gameObject.SetActive(false);

        GameObject pane = collect.transform.FindChild("PaneAchievement").gameObject;
        pane.SetActive(true);
        // classType is static, so this choice of the battle category holds for any
        // AchievementController that reads it later.
        AchievementController.classType = ACHIEVE_TYPE.ACHIEVEMENT_CLASSIFY_BATTLE;
        pane.transform.FindChild("Bg").gameObject.SetActive(false);
        pane.transform.FindChild("PanelCollect").gameObject.SetActive(true);

        CloseRoutine();
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_LEFT_STATUS, true);
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_BOTTOM_INPUT, true);
    }

    private void onChaosGate(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        StartCoroutine(_onChaosGate());
    }

    /// <summary>
    /// Loads the same stage manager as _onTask but pushes the chaos page rather than the area map,
    /// and has no field-page option.
    /// </summary>
    public IEnumerator _onChaosGate()
    {
        //防止热云等系统未初始化，且当前数据中没有好友数据时，战斗要捕获null数据异常。
        if (DataManager.getModule<DataBattle>(DATA_MODULE.Data_Battle).friendList.Length <= 0)
        {
            DataManager.getModule<DataBattle>(DATA_MODULE.Data_Battle).getFriendHelp();
        }

		panelMain._toBody = false;

        FadeController.instance.FadeIn(0.3f);
        yield return BattleUtility.GetWaitForSecond(.3f);

        UiMgr.instance.LoadPanelStageMgr();

        FadeController.instance.FadeOut(0.2f);
        setCurObj(PanelFinder.instance.FindPanel("PanelStageMgr(Clone)"));
        PanelStack.instance.goNext("PanelStageMgr(Clone)/PanelChaos", null);

        panelMain._toBody = true;

        CloseRoutine();
    }

    private void onFaceLess(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        StartCoroutine(_onFaceLess());
    }

    /// <summary>
    /// Below level 15 the coroutine ends without doing anything and leaves the hub as it was. Above
    /// that it shows a wait-connect box and pauses 0.1 s before loading the guild panel.
    /// </summary>
    IEnumerator _onFaceLess()
    {
        // just lvl-15 can show guild panel
		if (DataCenter.DataManager.getModule<DataUser>(DATA_MODULE.Data_User).mainUser.level > 14) 
		{
			panelMain._toBody = false;

            ComfirmWindow.instance.ShowWaitConnect(null);
            yield return new WaitForSeconds(0.1f);

			UiMgr.instance.LoadPanelGuild();

            GameObject go = DataManager.getModule<DataGuild>(DATA_MODULE.Data_Guild).panelGuild.gameObject;
            setCurObj(go);

            DataManager.getModule<DataGuild>(DATA_MODULE.Data_Guild).ShowGuildPage();
            panelMain._toBody = true;
        
		}
    }

    private void onEndLess(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        StartCoroutine(_onEndLess());
    }

    /// <summary>
    /// Waits one frame and then loads the expedition panel with no fade. The panel is looked up by
    /// its doubly cloned name.
    /// </summary>
    IEnumerator _onEndLess()
    {
        yield return null;
        panelMain._toBody = false;

        UiMgr.instance.LoadPanelExpedition();

        GameObject expedition = PanelFinder.instance.FindPanel("ScaleObject/Expedition(Clone)(Clone)");
        setCurObj(expedition);

        panelMain._toBody = true;
    }

    /// <summary>
    /// No coroutine and no fade: the main view is shown and the summons module opens its challenge
    /// page straight away.
    /// </summary>
    private void onSummonsYard(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        panelMain.showMain();
        DataManager.getModule<DataSummons>(DATA_MODULE.Data_Summons).ShowChallengePage();
    }

    /// <summary>
    /// Plays the cancel sound rather than the action sound, and only returns to the main view.
    /// </summary>
    private void onSummoningMonsterBattle(GameObject obj)
    {
        AudioCenter.instance.PlayCancel();
        panelMain.showMain();
    }

    private void onArena(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        StartCoroutine(_onArena());
    }

    /// <summary>
    /// Update passes false to reopen the arena without fading when a reward result is waiting.
    /// Button clicks keep the fade.
    /// </summary>
    public IEnumerator _onArena(bool doFadeInOut = true)
    {
        panelMain._toBody = false;

        if (doFadeInOut)
        {
            FadeController.instance.FadeIn(0.3f);
            yield return BattleUtility.GetWaitForSecond(.3f);
        }

        UiMgr.instance.LoadPanelArena();

        if (doFadeInOut)
        {
            FadeController.instance.FadeOut(0.2f);
        }

        GameObject go = DataManager.getModule<DataArena>(DATA_MODULE.Data_Arena).arenaMain.gameObject;
        setCurObj(go);

        panelMain._toBody = true;

        CloseRoutine();
    }
    #endregion

    #region AUX_BTN_EVENT

    /// <summary>
    /// The routine list is requested before the fade starts, so the request is already sent when
    /// the panel loads 0.3 s later.
    /// </summary>
    private void onRoutine(GameObject obj)
    {
        DataManager.getModule<DataRoutine>(DATA_MODULE.Data_Routine).requestLst();

        AudioCenter.instance.PlayAction();
        StartCoroutine(_onRoutine());
    }

    private void onFirstPay(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        StartCoroutine(_onFirstPay());
    }

    IEnumerator _onRoutine()
    {
        FadeController.instance.FadeIn(0.3f);
        yield return BattleUtility.GetWaitForSecond(.3f);

        panelMain.showMain();
        UiMgr.instance.LoadPanelRoutine();

        FadeController.instance.FadeOut(0.2f);
    }

    IEnumerator _onFirstPay()
    {
        FadeController.instance.FadeIn(0.3f);
        yield return BattleUtility.GetWaitForSecond(.3f);

        UiMgr.instance.LoadPanelFirstPay();

        FadeController.instance.FadeOut(0.2f);
    }

    /// <summary>
    /// delayPlayAudio only decides whether the click sound plays before the fade or after it. The
    /// login path in OnEnable passes true.
    /// </summary>
    public void onAnnounce(GameObject obj, bool delayPlayAudio = false)
    {
        StartCoroutine(_onAnnounce(delayPlayAudio));
    }

    IEnumerator _onAnnounce(bool delayPlayAudio)
    {
        if (!delayPlayAudio)
            AudioCenter.instance.PlayAction();

        FadeController.instance.FadeIn(0.3f);
        yield return BattleUtility.GetWaitForSecond(.3f);

        if (delayPlayAudio)
            AudioCenter.instance.PlayAction();

        panelMain.showMain();

        UiMgr.instance.LoadPanelPost();
        FadeController.instance.FadeOut(0.2f);
        DataManager.getModule<DataPost>(DATA_MODULE.Data_Post).ShowPlacard();
    }

    /// <summary>
    /// Set once the 50-present warning has been shown, so ShowPresentCount doesn't repeat it.
    /// </summary>
    bool bPresentWarn;
    private void onGift(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        StartCoroutine(_onGift());
    }

    /// <summary>
    /// Loads the same post panel as the announcement but opens its post list through ShowPost
    /// instead of the placard, and clears _toBody for the transition.
    /// </summary>
    IEnumerator _onGift()
    {
        panelMain._toBody = false;

        FadeController.instance.FadeIn(0.3f);
        yield return BattleUtility.GetWaitForSecond(.3f);
        
        panelMain.showMain();

        UiMgr.instance.LoadPanelPost();
        FadeController.instance.FadeOut(0.2f);
        DataManager.getModule<DataPost>(DATA_MODULE.Data_Post).ShowPost();

        panelMain._toBody = true;
    }

    private void onMenu(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        StartCoroutine(_onMenu());
    }

    /// <summary>
    /// The coroutine runs on MainController rather than on this object, so its lifetime follows
    /// MainController's GameObject instead of the hub's.
    /// </summary>
    public void onMenu2(GameObject obj)
    {
        AudioCenter.instance.PlayAction();
        MainController.instance.StartCoroutine(_onMenu());
    }

    /// <summary>
    /// Clears every panel and destroys the shop before the menu loads. Unlike the other pages it
    /// turns top input off. With isShowPlayerInfo set it opens the player info page after the menu
    /// becomes current.
    /// </summary>
    IEnumerator _onMenu(bool isShowPlayerInfo = false)
    {
        panelMain._toBody = false;

        FadeController.instance.FadeIn(0.3f);
        yield return BattleUtility.GetWaitForSecond(.3f);

        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_LEFT_STATUS, true);
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_TOP_INPUT, false);
        EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_BOTTOM_INPUT, true);

        UiMgr.instance.ClearAllPanel();
        UiMgr.instance.DestroyPanelShop(true);
        UiMgr.instance.LoadPanelMenu();

        FadeController.instance.FadeOut(0.2f);

        GameObject menu = PanelFinder.instance.FindPanel("ScaleObject/PanelMenu(Clone)");
        setCurObj(menu);

        panelMain._toBody = true;
        
        if (isShowPlayerInfo)
        {
            showPlayerInfo(menu);     
        }
    }

    /// <summary>
    /// Shows player info in place of the menu background page.
    /// </summary>
    public void showPlayerInfo(GameObject menu)
    {
        GameObject PanelMenu = menu.transform.FindChild("Bg").gameObject;
        GameObject PanelplayerInfo = menu.transform.FindChild("PanelplayerInfo").gameObject;
        PanelplayerInfo.SetActive(true);
        PanelMenu.SetActive(false);
    }
    /// <summary>
    /// Activates this object first, because Unity can't start a coroutine on an inactive
    /// GameObject. Then it removes any leftover battle win result panel.
    /// </summary>
    public void onMenuPlayerInfo()
    {
        this.gameObject.SetActive(true);
        StartCoroutine(_onMenu(true));

        GameObject winResult = PanelFinder.instance.FindPanel("PanelBattle/WinResult(Clone)");
        if (winResult != null) {
            DestroyImmediate(winResult);
        }
    }

    /// <summary>
    /// Opens chat through the chat module and sets DisableByChat on BodyMove.
    /// </summary>
    private void onChat(GameObject obj)
    {
        AudioCenter.instance.PlayAction();

        DataManager.getModule<DataChat>(DATA_MODULE.Data_chat).ShowChatPage();

        BodyMove.instance.DisableByChat = true;
    }

    #endregion
        #endregion

    /// <summary>
    /// Polls the cached modules every frame. A pending arena reward while no arena panel exists
    /// opens the arena and returns at once, so the other checks wait until a later frame.
    /// </summary>
    void Update()
    {
        if (ArenaData.result != null && ArenaData.result.reward != null && UiMgr.instance.panelArena_ == null)
        {
            StartCoroutine(_onArena(false));
            return;
        }

        // The query is sent on every frame while isGuildBattleEnd is true, because this method
        // never clears that flag.
        if (GuildData.isGuildBattleEnd)
            GuildData.SendGuildBattleQuery();

        // isFinish is not cleared here either, so the expedition battle panel loads and the event
        // is sent on every frame while it stays true.
        if (ExpeditionData.isFinish)
        {
            UiMgr.instance.LoadPanelExpeditionBattle();
            EventSystem.sendEvent((int)GLOBLE_EVENT.GLOBLE_EVENT_EXPEDITION_BATTLE);
        }

        // Each promotion redirect runs once: after the switch the style goes back to NULL and
        // noRebirth is cleared, so the no-rebirth branch doesn't also fire. Example:
        // STRENGTHEN_HEROES opens the hero strengthen page a single time.
        if (BattleData.m_promotion != PromotionStyle.NULL)
        {
            switch (BattleData.m_promotion)
            {
                case PromotionStyle.STRENGTHEN_HEROES:
                    DataManager.getModule<DataHero>(DATA_MODULE.Data_Hero).ShowStrengthenHero();
                    break;
                case PromotionStyle.WAKE_UP:
                    DataManager.getModule<DataHero>(DATA_MODULE.Data_Hero).ShowSummonPartner();
                    break;
                case PromotionStyle.UPGRADE_SUMMON:
                    {
                        UiMgr.instance.LoadPanelSummons();
                        DataManager.getModule<DataSummons>(DATA_MODULE.Data_Summons).ShowStrengthenMenu();
                    }
                    break;
                case PromotionStyle.MAKE_PROPS:
                    {
                        GameObject goVillage = UiMgr.instance.LoadPanelVillage();
                        NewVillageController villageControl = goVillage.GetComponent<NewVillageController>();
                        villageControl.ShowMakeProps();
                    }
                    break;
                case PromotionStyle.EQUIPMENT:
                    {
                        GameObject goVillage = UiMgr.instance.LoadPanelVillage();
                        NewVillageController villageControl = goVillage.GetComponent<NewVillageController>();
                        villageControl.ShowMakeDrug();
                    }
                    break;
                case PromotionStyle.ADJUST_LINEUP:
                    DataManager.getModule<DataHero>(DATA_MODULE.Data_Hero).ShowTeamEdit();
                    break;
            }

            BattleData.m_promotion = PromotionStyle.NULL;
            BattleData.noRebirth = false;
        }
        else if (BattleData.noRebirth)
        {
            BattleData.noRebirth = false;

            battleStyle style = DataManager.getModule<DataTask>(DATA_MODULE.Data_Task).getCurStyle();
            UiMgr.instance.LoadPanelStageMgr();
            AudioCenter.instance.PlayAction();
            if (style == battleStyle.NORMAL)
            {
                // The stage map for a normal battle opens with the left bar, top input and bottom
                // input turned off.
                EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_LEFT_STATUS, false);
                EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_TOP_INPUT, false);
                EventSystem.sendEvent((int)MAIN_EVENT.MAIN_EVENT_BOTTOM_INPUT, false);

                GameObject task = PanelFinder.instance.FindPanel("PanelStageMgr(Clone)/PanelStageMap");
                task.GetComponent<StageMgr>().initStageMgr(DataCenter.DataManager.getModule<DataCenter.DataTask>(DATA_MODULE.Data_Task).currAreaID);
            }
            else if (style == battleStyle.CHAOS)
            {
                GameObject s = PanelFinder.instance.FindPanel("PanelStageMgr(Clone)/PanelChaos");
                s.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The quit and close callbacks both open a two-choice message box. Only confirming it reaches
    /// onQuit.
    /// </summary>
    void onBackClick(int nEvent, object param)
    {
        NetException.showSelMsg("80000132", "89701052", this.onQuit);
    }

    /// <summary>
    /// Closing a message box hides the shared confirm window.
    /// </summary>
    void onBoxClose(int nEvent, object param)
    {
        ComfirmWindow.instance.HideWindow();
    }

    /// <summary>
    /// Runs only as the confirm action of the exit prompt.
    /// </summary>
    void onQuit(GameObject go)
    {
        Application.Quit();
    }

}
