/*
 * Runs the home screen. Load reads the user and the nurtured unit from the manager singletons and
 * assigns them to the User and NurtureUserUnit properties, whose setters rewrite the labels, bars
 * and button tints; User must be assigned first because the unit setter reads the party level from
 * it. Started coroutines fetch reward and notice counts and the server time for the daily ad
 * limit, and a five-second loop re-runs InitHervestAndFoodStatus so the gold, food and training
 * accrual follows the time since the stored timestamps. Button handlers either apply a gain at
 * once or fill one of two shared modals and rebind its commit listener. They then write back
 * through SaveUser and SaveNurtureUserUnit, which mark the record unsynced, re-run the setters and
 * hand the record to the managers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Entity;
using Model;
using LitJson;

/// <summary>
/// Screen view whose serialized fields are wired in the scene; the public buttons get their click
/// handlers in Awake.
/// </summary>
public class HomeView : View
{
    [SerializeField]
    private Text textTactic;
    [SerializeField]
    private Text textEffect;
    [SerializeField]
    private Text tacticAttackTypeName;
    [SerializeField]
    private Text textAttack;
    [SerializeField]
    private Text textHp;
    [SerializeField]
    private Text textUnitname;
    [SerializeField]
    private Text textPopupUnitname;
    [SerializeField]
    private Text textLevel;
    [SerializeField]
    private Text textAttribution;
    [SerializeField]
    private Text textGrowth;
    [SerializeField]
    private Text textTacticLevel;
    [SerializeField]
    private Text textArousal;
    [SerializeField]
    private Text textRarity;
    [SerializeField]
    private Text textClassName;
    [SerializeField]
    private Text textBerserkPoint;
    [SerializeField]
    private Text textUnitNum;
    [SerializeField]
    private Text textPartyName;
    [SerializeField]
    private Text textGold;
    [SerializeField]
    private Text textFood;
    [SerializeField]
    private Text textRuby;
    [SerializeField]
    private Text textMedal;
    [SerializeField]
    private Text textSmedal;
    [SerializeField]
    private Text textFoodMax;
    [SerializeField]
    private Text textGoldMax;
    [SerializeField]
    private Text textCurrentFoodStatus;
    [SerializeField]
    private Text textCurrentGoldStatus;
    [SerializeField]
    private Text textPartyLevel;
    [SerializeField]
    private Text textPartyOffset;
    /// <summary>
    /// Holds the nurtured unit's full-size image; Load swaps its sprite from an asset bundle and
    /// ActiveUI null-checks it before toggling.
    /// </summary>
    [SerializeField]
    private GameObject nurtureUnit;
    /// <summary>
    /// Rank plaque image whose sprite the User setter picks from the user manager's plaque file
    /// name.
    /// </summary>
    [SerializeField]
    private GameObject goLeagueRank;
    [SerializeField]
    private Scrollbar scrollBarMaxPartyLevel;
    [SerializeField]
    private Scrollbar scrollBarPartyLevel;
    [SerializeField]
    private Scrollbar scrollBarUnitExp;
    [SerializeField]
    private Scrollbar scrollBarFood;
    [SerializeField]
    private Scrollbar scrollBarGold;
    /// <summary>
    /// Progress bars for the gold and food accrual, filled by InitHervestAndFoodStatus as elapsed
    /// seconds over the three-hour window.
    /// </summary>
    [SerializeField]
    private Scrollbar scrollBarCollecting;
    [SerializeField]
    private Scrollbar scrollBarHervest;
    [SerializeField]
    private Text textCurrentExp;
    [SerializeField]
    private Text textLevelBar;
    [SerializeField]
    private Text textLevelUpGold;
    [SerializeField]
    private Text textTacticLevelUpMedal;
    [SerializeField]
    private Text textArousalMedal;
    [SerializeField]
    private Text textPartyGold;
    /// <summary>
    /// Reward badge count and its background, shown only when GetReward finds at least one reward.
    /// </summary>
    [SerializeField]
    private Text textUserRewardNum;
    [SerializeField]
    private GameObject bgUserReward;
    [SerializeField]
    private Text textUserNoticeNum;
    [SerializeField]
    private GameObject bgUserNotice;
    [SerializeField]
    private GameObject attackArea;
    [SerializeField]
    private Text textMaxPartyLevel;
    /// <summary>
    /// Title, body, amount and owned-amount labels of the shared two-button modal; each handler
    /// that opens it rewrites all of them first.
    /// </summary>
    [SerializeField]
    private Text textModalTitle;
    [SerializeField]
    private Text textModalInfo;
    [SerializeField]
    private Text textCoin;
    [SerializeField]
    private Text textParam; 
    [SerializeField]
    private Text textHasParam;
    /// <summary>
    /// Labels of the shared one-button modal used for limit and error messages.
    /// </summary>
    [SerializeField]
    private Text textOneButtonModalTitle;
    [SerializeField]
    private Text textOneButtonModalInfo;
    [SerializeField]
    private Text textOneButtonCoin;
    /// <summary>
    /// Icon objects on the two modals; their sprite is switched to gold, ruby, medal, food or ok to
    /// match the cost or message shown.
    /// </summary>
    [SerializeField]
    private GameObject goCoin;
    [SerializeField]
    private GameObject goOneButtonCoin;
    /// <summary>
    /// Two-button confirm modal shared by collecting, harvest, unit level-up, party level-up,
    /// arousal and tactic; its commit listener is cleared and rebound on each use so an older
    /// action cannot fire.
    /// </summary>
    [SerializeField]
    private GameObject CanvasModal;
    /// <summary>
    /// One-button modal for notices such as caps, shortages, the review prompt and the ad flow.
    /// </summary>
    [SerializeField]
    private GameObject CanvasOneButtonModal;
    [SerializeField]
    private Canvas canvasButtonCenter;
    /// <summary>
    /// Unit detail panel, drawn through the modal camera (set in Awake) and toggled by
    /// OnButtonUnitDetail.
    /// </summary>
    [SerializeField]
    private GameObject unitDetail;
    /// <summary>
    /// Badge objects shown when something is ready: gold to collect, food to harvest, training exp,
    /// ads left today, and gacha.
    /// </summary>
    [SerializeField]
    private GameObject collectNotice;
    [SerializeField]
    private GameObject foodNotice;
    [SerializeField]
    private GameObject trainingNotice;
    [SerializeField]
    private GameObject adsNotice;
    [SerializeField]
    private GameObject gachaNotice;

    /// <summary>
    /// Buttons bound in Awake; several share a handler, for example ButtonAtensionGold with
    /// ButtonCollecting, and ButtonUnit with ButtonAtensionTraning.
    /// </summary>
    public Button ButtonScout;
    public Button ButtonReward;
    public Button ButtonQuest;
    public Button ButtonShop;
    public Button ButtonCollecting;
    public Button ButtonFall;
    public Button ButtonSettingAndHelp;
    public Button ButtonHarvest;
    public Button ButtonEvent;
    public Button ButtonTraining;
    public Button ButtonArousal;
    public Button ButtonParty;
    public Button ButtonNews;
    public Button ButtonUnit;
    public Button ButtonChangeUnit;
    public Button ButtonUnitDetail;
    public Button ButtonTactic;
    public Button ButtonModalClose;
    public Button ButtonOneButtonModalClose;
    public Button ButtonModalCancel;
    public Button ButtonInfo;
    public Button ButtonModalInfo;
    public Button ButtonOneButtonModalInfo;
    public Button ButtonCharacterStory;
    public Button ButtonInputPartyname;
    public Button ButtonInputUnitname;
    public Button ButtonAtensionTraning;
    public Button ButtonAtensionGold;
    public Button ButtonAtensionFood;
    public Button ButtonAds;
    /// <summary>
    /// The commit controls are GameObjects so their sprite can be changed; handlers fetch the
    /// Button component each time they rebind.
    /// </summary>
    public GameObject ButtonModalCommit;
    public GameObject ButtonOneButtonModalCommit;
    public InputField InputFieldPartyname;
    public InputField InputFieldUnitname;

    /// <summary>
    /// Current nurtured unit; only set through the NurtureUserUnit property, whose setter also
    /// refreshes the unit panel.
    /// </summary>
    private UserUnit nurtureUserUnit;
    /// <summary>
    /// Current user record; assigned through the User property, and also changed in place by the
    /// level-up helpers that take it by ref.
    /// </summary>
    private User user;
    /// <summary>
    /// Sprite names joined with "Sprites/" to form the resource path when switching the modal's
    /// cost icon.
    /// </summary>
    private string spriteGoldName = "gold";
    private string spriteRubyName = "ruby";
    private string spriteMedalName = "medal";
    /// <summary>
    /// Server time parsed from the response in GetCurrentTime.
    /// </summary>
    private long currentTime;
    private GameObject traningEffect;

    public UserUnit NurtureUserUnit
    {
        get
        {
            return nurtureUserUnit;
        }
        set
        {
            // Stores the unit, then refreshes every unit-panel label and the three upgrade
            // buttons; it reads user.partyLevel, so User has to be assigned before this runs.
            nurtureUserUnit = value;

            // Entity.Unit is the unit's master data (caps, type names, rarity); Model.Unit is
            // built from the owned unit to compute the current attack and hp.
            Entity.Unit unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(nurtureUserUnit.unitId.Value);
            Model.Unit currentUnit = new Model.Unit(value);
            // Stats are floored so fractional values show as whole numbers.
            double attack = Math.Floor(currentUnit.Attack);
            textAttack.text = attack.ToString();
            double hp = Math.Floor(currentUnit.Hp);
            textHp.text = hp.ToString();

            textGrowth.text = unit.growthTypeName.ToString();
            textArousal.text = nurtureUserUnit.arousal.ToString() + "/" + unit.arousalBound.ToString();

            // The level cap rises five per arousal step: a levelBound of 50 with arousal 2 gives
            // 60. If either operand is null the cap is null and the comparison at the training
            // check is false.
            int? maxLevel = unit.levelBound + nurtureUserUnit.arousal * 5;
            textLevel.text = nurtureUserUnit.level.ToString() + "/" + maxLevel.ToString();
            textLevelBar.text = "Lv." + nurtureUserUnit.level.ToString();
            textAttribution.text = unit.attributionName.ToString();
            textTactic.text = unit.tacticTypeName.ToString();
            textUnitname.text = nurtureUserUnit.userUnitName.ToString();
            textPopupUnitname.text = nurtureUserUnit.userUnitName.ToString();
            InputFieldUnitname.text = nurtureUserUnit.userUnitName.ToString();
            int maxTacticLevel = SingletonMonoBehaviourFast<UnitManager>.Instance.GetMaxTacticLevel(nurtureUserUnit);
            textTacticLevel.text = nurtureUserUnit.tacticLevel.ToString() + "/" + maxTacticLevel.ToString();
            tacticAttackTypeName.text = unit.tacticAttackTypeName.ToString();
            textEffect.text = unit.armTypeName.ToString();
            textRarity.text = unit.unitRarityName;
            //UpdateUserUnit
            float expToNextLevel = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredUnitExpToTheNextLevel(nurtureUserUnit.level.Value, unit.unitRarityId.Value);
            scrollBarUnitExp.size = nurtureUserUnit.exp.Value / expToNextLevel;
            textCurrentExp.text = nurtureUserUnit.exp.ToString() + "/" + expToNextLevel;
            // Remaining exp is also the gold cost of a level-up; OnButtonTraining treats one gold
            // per missing exp point.
            float? requireExp = expToNextLevel - nurtureUserUnit.exp;
            int maxGold = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxGold(user.partyLevel.Value);            
            // Training is disabled when the cost exceeds the gold cap for the party level, since
            // it could never be paid in gold, or at the level cap. Example: a cost of 500 against
            // a cap of 400 disables it.
            if (requireExp > maxGold || (nurtureUserUnit.level >= maxLevel))
            {
                ButtonTraining.interactable = false;
            }
            else
            {
                ButtonTraining.interactable = true;
            }
            // OnButtonTraining copies this text as the gold amount in its confirm modal.
            textLevelUpGold.text = requireExp.ToString();
            
            //UpdateUseTactic
            int requireMedalToTheNextTacticLevel = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredMedalToTheNextTacticLevel(nurtureUserUnit.tacticLevel.Value);
            textTacticLevelUpMedal.text = requireMedalToTheNextTacticLevel.ToString();
            // Short medals or a reached tactic cap only grey the button; it stays interactable so
            // OnButtonTactic can show why in a modal.
            if (user.medal < requireMedalToTheNextTacticLevel || (nurtureUserUnit.tacticLevel >= maxTacticLevel))
            {
                SetButtonColor(ButtonTactic, Color.gray);
            }
            else
            {
                SetButtonColor(ButtonTactic, Color.white);
            }            
            ButtonTactic.interactable = true;

            //UpdateArousal
            int reqireMedalToArousal = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredMedalToArousal(unit.unitRarityId.Value);
            textArousalMedal.text = reqireMedalToArousal.ToString();
            if (user.medal < reqireMedalToArousal || unit.arousalBound <= nurtureUserUnit.arousal)
            {
                SetButtonColor(ButtonArousal, Color.gray);
            }
            else
            {
                SetButtonColor(ButtonArousal, Color.white);
            }
            ButtonArousal.interactable = true;
        }
    }
    /// <summary>
    /// ColorBlock is a struct, so a copy is edited and assigned back; normal, pressed and
    /// highlighted get the same color so the tint stays on touch.
    /// </summary>
    private void SetButtonColor(Button button, Color color)
    {
        ColorBlock cb = button.colors;
        cb.normalColor = color;
        cb.pressedColor = color;
        cb.highlightedColor = color;
        button.colors = cb;
    }

    public User User
    {
        get
        {
            return user;
        }
        set
        {
            // Stores the user, then refreshes the currencies, caps, bars, accrual state, party
            // level, badge counts and the rank plaque.
            user = value;
            textPartyName.text = user.partyName;
            InputFieldPartyname.text = user.partyName;
            textGold.text = user.gold.ToString();
            // Reads through the property getter, which returns the field just set.
            textFood.text = User.food.ToString();
            textRuby.text = user.GetTotalRuby().ToString();
            textMedal.text = user.medal.ToString();
            textSmedal.text = user.smedal.ToString();
            // Food and gold caps both depend on the party level, as does the gold cap the unit
            // setter uses.
            int maxFood = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxFood(user.partyLevel.Value);
            int maxGold = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxGold(user.partyLevel.Value);
            textFoodMax.text = "MAX " + maxFood;
            textGoldMax.text = "MAX " + maxGold;
            int maxPartyLevel = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxPartyLevel();
            scrollBarMaxPartyLevel.size = SingletonMonoBehaviourFast<UserManager>.Instance.GetPartyLevelSize();

            textMaxPartyLevel.text = maxPartyLevel.ToString();
            // The float casts avoid integer division: food 250 of a 1000 cap fills a quarter
            // instead of rounding to zero.
            scrollBarFood.size = (float)User.food.Value / (float)maxFood;
            scrollBarGold.size = (float)user.gold.Value / (float)maxGold;

            // Recomputes the accrual bars from the stored timestamps, so each SaveUser also
            // refreshes them.
            InitHervestAndFoodStatus();

            textPartyLevel.text = user.partyLevel.ToString();
            textPartyOffset.text = "+" + SingletonMonoBehaviourFast<UserManager>.Instance.CalcPartyLevelOffset(user.partyLevel.Value).ToString() + "%";
            textBerserkPoint.text = SingletonMonoBehaviourFast<UserManager>.Instance.GetBerserkPoint().ToString();
            textUnitNum.text = SingletonMonoBehaviourFast<UnitManager>.Instance.CountUserUnit().ToString();
            int requireToTheNextPartyLevel = SingletonMonoBehaviourFast<UserManager>.Instance.GetRequiredPartyExpToTheNextLevel(user.partyLevel.Value);
            // The party button is only greyed at max party level; OnButtonParty explains the cap
            // in a modal.
            if (SingletonMonoBehaviourFast<UserManager>.Instance.IsMaxLevel(user.partyLevel.Value))
            {
                SetButtonColor(ButtonParty,Color.gray);
            }
            else
            {
                SetButtonColor(ButtonParty,Color.white);
            }
            // OnButtonParty copies this text as the gold cost in its confirm modal.
            textPartyGold.text = requireToTheNextPartyLevel.ToString();

            scrollBarPartyLevel.size = (float)user.partyLevel.Value / (float)maxPartyLevel;
            // The plaque file name serves as both the sprite path suffix and the sprite name.
            var prefix = SingletonMonoBehaviourFast<UserManager>.Instance.GetPlaqueFileName();
            GameUtils.ChangeSprite(goLeagueRank, "Sprites/" + prefix, prefix);
            goLeagueRank.SetActive(true);            
            goLeagueRank.GetComponent<Image>().enabled = true;
        }
    }

    /// <summary>
    /// Runs the app-data time request to completion, reads the request from the finished
    /// coroutine's Current, and uses it to reset the daily ad counter on a new day and set the ad
    /// badge.
    /// </summary>
    private IEnumerator GetCurrentTime()
    {
        IEnumerator coroutine = SingletonMonoBehaviourFast<AppDataManager>.Instance.GetCurrentTime();
        // Yielding the started coroutine waits until the request has finished before its result is
        // read.
        yield return StartCoroutine(coroutine);
        HTTP.Request httpRequest = null;
        bool isSuccess = false;
        try
        {
            httpRequest = (HTTP.Request)coroutine.Current;
            // Other status codes skip parsing, leaving currentTime and the ad badge unchanged.
            if (httpRequest.response.status == 200)
            {
                string responseJson = httpRequest.response.Text;
                // A null body or one starting with an html tag is not the expected JSON, so the
                // coroutine ends here.
                if (responseJson == null || responseJson.StartsWith("<html>"))
                {
                    yield break;
                }
                Debug.Log(responseJson);
                ResponseItem<long> responseItem = JsonMapper.ToObject<ResponseItem<long>>(responseJson);
                currentTime = responseItem.item;
                isSuccess = true;
                // The day of GameUtils.Now is compared with the day of the stored adDate; when
                // they differ, the counter is reset to zero and the new date saved.
                long time = GameUtils.Now();
                string serverDate = CheckDate(time);
                string saveDate = CheckDate((long)(user.adDate));
                if (!saveDate.Equals(serverDate))
                {
                    user.adDate       = time;
                    user.adCount      = 0;
                    SaveUser(user);
                }
                // Five ads a day is the limit used here and in onButtonAds; the badge shows only
                // while fewer have been watched.
                if (user.adCount >= 5)
                {
                    adsNotice.SetActive(false);
                }
                else
                {
                    adsNotice.SetActive(true);
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        yield return httpRequest;
    }

    /// <summary>
    /// Converts a Unix time to a DateTime and keeps the text before the first space, the date part
    /// of the culture's default format; it is only compared with another result of this method, so
    /// only day equality matters.
    /// </summary>
    private string CheckDate(long time)
    {
        DateTime jTime = GameUtils.FromUnixTime(time);
        string[] date = jTime.ToString().Split(' ');
        return date[0];
    }

    /// <summary>
    /// Set by InitHervestAndFoodStatus and read by the collecting, harvest and training handlers,
    /// so those handlers use the values from the last refresh, which the five-second timer keeps at
    /// most a few seconds old.
    /// </summary>
    private long currentUnixTimeStamp;
    private long diffCollectingTime;
    private long diffHarvestTime;
    private long diffTraningTime;

    /// <summary>
    /// Derives accrual from elapsed seconds since each stored timestamp: gold and food fill over
    /// three hours (10800 seconds), and training exp counts from one minute.
    /// </summary>
    private void InitHervestAndFoodStatus()
    {
        currentUnixTimeStamp = GameUtils.Now();
        diffCollectingTime = currentUnixTimeStamp - (long)User.collectingTime;
        diffHarvestTime = currentUnixTimeStamp - (long)user.harvestTime;
        diffTraningTime = currentUnixTimeStamp - (long)user.traningTime;
        int maxFood = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxFood(user.partyLevel.Value);
        int maxGold = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxGold(user.partyLevel.Value);
        // A full three-hour batch is a fifth of the gold cap and a quarter of the food cap: a gold
        // cap of 1000 gives 200.
        int defaultCollect = maxGold / 5;
        int defaultHarvest = maxFood / 4;

        // Past three hours the bar is full and the label shows a full batch; the button is enabled
        // only while gold is below the cap.
        if (10800 < diffCollectingTime)
        {
            scrollBarCollecting.size = 1;
            if (user.gold < maxGold)
            {
                ButtonCollecting.interactable = true;
            }
            textCurrentGoldStatus.text = defaultCollect + "/" + defaultCollect;
        }
        else
        {
            // Inside the window the batch scales with time: 5400 seconds is 0.5, so 100 of 200
            // gold and the label reads "100/200".
            double size = (diffCollectingTime / 10800.0);
            scrollBarCollecting.size = (float)size;
            double collectgold = size * defaultCollect;
            // At least one whole gold enables collecting and shows the badge.
            if (collectgold >= 1)
            {
                ButtonCollecting.interactable = true;
                collectNotice.SetActive(true);
            }
            else
            {
                ButtonCollecting.interactable = false;
                collectNotice.SetActive(false);
            }
            textCurrentGoldStatus.text = ((int)collectgold).ToString() + "/" + defaultCollect;
        }
        // At the gold cap the badge is hidden whatever has accrued; OnButtonCollecting then shows
        // the full notice.
        if (user.gold >= maxGold)
        {
            collectNotice.SetActive(false);
        }

        // Food follows the gold rules with a quarter of the food cap per batch.
        if (10800 < diffHarvestTime) //3時間=10800秒
        {
            scrollBarHervest.size = 1;
            if (User.food < maxFood)
            {
                ButtonHarvest.interactable = true;
            }

            textCurrentFoodStatus.text = defaultHarvest + "/" + defaultHarvest;
        }
        else
        {
            double size = diffHarvestTime / 10800.0;
            scrollBarHervest.size = (float)size;
            double harvestfood = size * defaultHarvest;
            if (harvestfood >= 1)
            {
                ButtonHarvest.interactable = true;
                foodNotice.SetActive(true);
            }
            else
            {
                ButtonHarvest.interactable = false;
                foodNotice.SetActive(false);
            }
            textCurrentFoodStatus.text = ((int)harvestfood).ToString() + "/" + defaultHarvest;
        }
        if (User.food >= maxFood)
        {
            foodNotice.SetActive(false);
        }

        //育成1分で1
        var trainingMinute = (float)(diffTraningTime / 60.0);
        if (trainingMinute >= 1)
        {
            // reset is false so the refresh every five seconds does not restart an effect that is
            // already playing.
            DoFx("FxTraning", new Vector3(-0.3f, -0.4f, 0f), false);
            trainingNotice.SetActive(true);
        }
        else
        {
            StopFx("FxTraning");
            trainingNotice.SetActive(false);
        }
    }

    /// <summary>
    /// Sets up cameras and layout, then binds every button and input handler.
    /// </summary>
    void Awake()
    {
        // Screen-space canvases found by tag are pointed at the main camera.
        GameObject[] cs = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
        foreach (GameObject c in cs)
        {
            c.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        // Screens with a height-to-width ratio close to 4:3 (1.32 to 1.34) get an 852x1136
        // reference resolution, which has the same ratio; the gold and food effect positions check
        // the same range.
        float screenRatio = (float)Screen.height / (float)Screen.width;
        if (screenRatio > 1.32f && screenRatio < 1.34f)
        {
            foreach (GameObject c in cs)
            {
                c.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852f, 1136f);
            }
        }
        // The detail panel renders through the camera tagged ModalCamera.
        unitDetail.GetComponent<Canvas>().worldCamera = GameObject.FindWithTag("ModalCamera").GetComponent<Camera>();
        canvasButtonCenter.sortingLayerName = "UI";
        ButtonScout.onClick.AddListener(OnButtonScout);
        ButtonReward.onClick.AddListener(OnButtonReward);
        ButtonQuest.onClick.AddListener(OnButtonQuest);
        ButtonShop.onClick.AddListener(OnButtonShop);
        ButtonCollecting.onClick.AddListener(OnButtonCollecting);
        ButtonAtensionGold.onClick.AddListener(OnButtonCollecting);
        ButtonFall.onClick.AddListener(OnButtonFall);
        ButtonSettingAndHelp.onClick.AddListener(OnButtonSettingAndHelp);
        ButtonHarvest.onClick.AddListener(OnButtonHarvest);
        ButtonAtensionFood.onClick.AddListener(OnButtonHarvest);
        ButtonEvent.onClick.AddListener(OnButtonEvent);
        // ButtonTraining opens the gold or ruby level-up, while ButtonUnit and
        // ButtonAtensionTraning go through CollectTraining, which turns elapsed training time into
        // exp.
        ButtonTraining.onClick.AddListener(OnButtonTraining);
        ButtonArousal.onClick.AddListener(OnButtonArousal);
        ButtonParty.onClick.AddListener(OnButtonParty);
        ButtonNews.onClick.AddListener(OnButtonNews);
        ButtonUnit.onClick.AddListener(CollectTraining);
        ButtonAtensionTraning.onClick.AddListener(CollectTraining);
        ButtonChangeUnit.onClick.AddListener(OnButtonUnitChange);
        ButtonUnitDetail.onClick.AddListener(OnButtonUnitDetail);
        ButtonTactic.onClick.AddListener(OnButtonTactic);
        ButtonModalClose.onClick.AddListener(OnButtonModalClose);
        ButtonModalCancel.onClick.AddListener(OnButtonModalClose);
        ButtonInfo.onClick.AddListener(OnButtonInfo);
        ButtonCharacterStory.onClick.AddListener(ShowCharacterStory);
        // onEndEdit fires when editing ends, so a name is saved once per edit rather than per
        // keystroke.
        InputFieldPartyname.onEndEdit.AddListener(onPartynameEndEdit);
        InputFieldUnitname.onEndEdit.AddListener(onUnitnameEndEdit);
        ButtonInputPartyname.onClick.AddListener(openInputPartyname);
        ButtonInputUnitname.onClick.AddListener(openInputUnitname);
        ButtonAds.onClick.AddListener(onButtonAds);
        ButtonOneButtonModalClose.onClick.AddListener(OnOneButtonModalClose);
    }

    /// <summary>
    /// Focusing the field lets the player type at once; the end-edit handler does the saving.
    /// </summary>
    private void openInputPartyname()
    {
        InputFieldPartyname.Select();
    }

    private void openInputUnitname()
    {
        InputFieldUnitname.Select();
    }

    /// <summary>
    /// An empty entry restores the stored party name; a different one has newlines, tabs and both
    /// quote marks removed before it is shown and saved, so `a"b'c` becomes `abc`. An unchanged
    /// name does nothing.
    /// </summary>
    public void onPartynameEndEdit(string content)
    {
        // Compared with the user record returned by the manager rather than the view's user field.
        string oldPartyname = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser().partyName;
        if (String.IsNullOrEmpty(content))
        {
            onEndEditInputFeild(InputFieldPartyname, oldPartyname);
        }else if(!oldPartyname.Equals(content))
        {
            content = GameUtils.RemoveNewLineAndTab(content);
            content = content.Replace("\'","").Replace("\"","");
            onEndEditInputFeild(InputFieldPartyname,content);
            // Checked again after cleaning, since removing characters can make the entry equal to
            // the current name, in which case nothing is saved.
            if (!user.partyName.Equals(content))
            {
                user.partyName = content;
                SaveUser(user);
            }
        }
    }
    /// <summary>
    /// Marks the unit unsynced (sync 0), reassigns it so the panel refreshes, then passes it to the
    /// unit manager and starts a sync.
    /// </summary>
    private void SaveNurtureUserUnit(UserUnit nurtureUserUnit)
    {
        nurtureUserUnit.sync = 0;
        NurtureUserUnit = nurtureUserUnit;
        SingletonMonoBehaviourFast<UnitManager>.Instance.UpdateNurtureUserUnit(nurtureUserUnit);
        SingletonMonoBehaviourFast<UnitManager>.Instance.SyncUserUnits();
    }
    /// <summary>
    /// Same pattern for the user: mark unsynced, re-run the User setter to refresh the labels and
    /// accrual state, then save and sync through the user manager.
    /// </summary>
    private void SaveUser(User user)
    {
        user.sync = 0;
        User = user;
        SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUser(user);
    }

    /// <summary>
    /// Unit renaming is handled by the unit manager, which gets the field and the current unit.
    /// </summary>
    public void onUnitnameEndEdit(string content)
    {
        SingletonMonoBehaviourFast<UnitManager>.Instance.onUnitnameEndEdit(content, InputFieldUnitname, nurtureUserUnit);
    }

    /// <summary>
    /// Sets both the field's text and its text component so the displayed label updates right away.
    /// </summary>
    public void onEndEditInputFeild(InputField input, String content)
    {
        input.text = content;
        input.textComponent.text = content;
    }

    /// <summary>
    /// Records a screen hit under this type's full name, then loads.
    /// </summary>
    protected override void OnOpen(params object[] parameters)
    {
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        Load(parameters);
    }

    /// <summary>
    /// Resume reloads the data and shows the unit panel that OnSuspend hid.
    /// </summary>
    protected override void OnResume(params object[] parameters)
    {
        Load(parameters);
        ActiveUI(true);
    }

    /// <summary>
    /// Hiding the panel and stopping the level-up and plasma effects keeps them from showing over
    /// the next view.
    /// </summary>
    protected override void OnSuspend()
    {
        ActiveUI(false);
        StopFx("FxLvUp");
        StopFx("FxPlasma");
    }

    /// <summary>
    /// Toggles the parent object of each unit label and bar, so the whole group is shown or hidden.
    /// </summary>
    private void ActiveUI(bool active)
    {
        if(nurtureUnit != null)
        {
            nurtureUnit.SetActive(active);
        }
        textTactic.transform.parent.gameObject.SetActive(active);
        textEffect.transform.parent.gameObject.SetActive(active);
        tacticAttackTypeName.transform.parent.gameObject.SetActive(active);
        textAttack.transform.parent.gameObject.SetActive(active);
        textHp.transform.parent.gameObject.SetActive(active);
        textLevel.transform.parent.gameObject.SetActive(active);
        textAttribution.transform.parent.gameObject.SetActive(active);
        textGrowth.transform.parent.gameObject.SetActive(active);
        textTacticLevel.transform.parent.gameObject.SetActive(active);
        textArousal.transform.parent.gameObject.SetActive(active);
        textRarity.transform.parent.gameObject.SetActive(active);
        textCurrentExp.transform.parent.gameObject.SetActive(active);
        textLevelBar.transform.parent.gameObject.SetActive(active);
        scrollBarUnitExp.transform.parent.gameObject.SetActive(active);
        textCurrentExp.transform.parent.gameObject.SetActive(active);
        textLevelBar.transform.parent.gameObject.SetActive(active);
        textLevelUpGold.transform.parent.gameObject.SetActive(active);
        textTacticLevelUpMedal.transform.parent.gameObject.SetActive(active);
        textArousalMedal.transform.parent.gameObject.SetActive(active);
    }

    /// <summary>
    /// Refreshes the accrual state every five seconds; the loop has no exit and runs while the
    /// coroutine is running.
    /// </summary>
    private IEnumerator HarvestAndCollectingTimer()
    {
        while (true)
        {
            InitHervestAndFoodStatus();
            yield return new WaitForSeconds(5);
        }
    }
    /// <summary>
    /// Fetches common then personal rewards in order, then sets the reward button, badge and count
    /// from the stored total.
    /// </summary>
    private IEnumerator GetReward()
    {
        yield return StartCoroutine(SingletonMonoBehaviourFast<AppDataManager>.Instance.GetCommonRewards());
        yield return StartCoroutine(SingletonMonoBehaviourFast<AppDataManager>.Instance.GetPersonalRewards());
        List<UserReward> userRewards = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserRewards();
        int rewardCount = SingletonMonoBehaviourFast<UserManager>.Instance.CountUserReward();
        if (rewardCount<=0)
        {
            ButtonReward.interactable = false;
            bgUserReward.SetActive(false);
        }
        else
        {
            ButtonReward.interactable = true;
            bgUserReward.SetActive(true);
        }
        textUserRewardNum.text = rewardCount.ToString();
    }
    /// <summary>
    /// Fetches notices, then shows the notice badge only for a count above zero.
    /// </summary>
    private IEnumerator GetNotice()
    {
        yield return StartCoroutine(SingletonMonoBehaviourFast<AppDataManager>.Instance.GetNotices());
        int noticeCount = SingletonMonoBehaviourFast<UserManager>.Instance.CountUserNotice();
        if (noticeCount <= 0)
        {
            bgUserNotice.SetActive(false);
        }
        else
        {
            bgUserNotice.SetActive(true);
        }
        textUserNoticeNum.text = noticeCount.ToString();
    }

    /// <summary>
    /// Reloads the screen: the event system is off while data, sprites and coroutines are set up
    /// and back on at the end. The started coroutines keep running after it returns.
    /// </summary>
    private void Load(params object[] parameters)
    {
        GameUtils.SetActivationOfEventSystem(false);
        StartCoroutine(GetReward());
        StartCoroutine(GetNotice());
        Application.targetFrameRate = Config.SYSTEM_FRAMERATE;
        // User goes first because the NurtureUserUnit setter reads the party level from it.
        User = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
        currentUnixTimeStamp = GameUtils.Now();
        bool flg = false;
        // A zero timestamp is set to now so the first accrual starts at zero rather than counting
        // from the Unix epoch; the user is saved once if either timestamp changed.
        if (user.harvestTime == 0)
        {
            user.harvestTime = currentUnixTimeStamp;
            flg = true;
        }
        DateTime now = System.DateTime.Now;
        int nowMinute = now.Minute;
        if (User.collectingTime == 0)
        {
            User.collectingTime = currentUnixTimeStamp;
            flg = true;
        }
        if (flg)
        {
            SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUser(user);
        }

        NurtureUserUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindNurtureUserUnit();
        // Asset name is "unit_f_", a size bucket from the screen width, "_" and the unit's master
        // id.
        string name = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(NurtureUserUnit.unitId.Value).unitId.ToString();
        string assetName = name;
        SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetName, name, nurtureUnit);
        var currentUnit = new Model.Unit(NurtureUserUnit);
        // Starts the five-second accrual refresh.
        StartCoroutine(HarvestAndCollectingTimer());
        // Unit sprite loading is deferred a little so the screen comes up first.
        StartCoroutine(LoadUnitSprites());
        // Both flags at 0 shows the first-run tutorial and sets no flag here; if only
        // SHOW_TUTORIAL_HOME is 0 the home tutorial plays and sets it to 1 when it ends. Otherwise
        // a DEMAND_REVIEW of 1 shows the review prompt once and becomes 2.
        if(PlayerPrefs.GetInt("SHOW_TUTORIAL_HOME_FIRST", 0) == 0 && PlayerPrefs.GetInt("SHOW_TUTORIAL_HOME", 0) == 0)
        {
            var obj = GameObjectUtility.AddChild(gameObject, "UI/Tutorial/TutorialController", true);
            var tutorialController = obj.GetComponent<TutorialController>();
            tutorialController.SetTutorials("HomeFirst");
        }
        else if (PlayerPrefs.GetInt("SHOW_TUTORIAL_HOME", 0) == 0)
        {
            var obj = GameObjectUtility.AddChild(gameObject, "UI/Tutorial/TutorialController", true);
            var tutorialController = obj.GetComponent<TutorialController>();
            tutorialController.SetTutorials("Home");
            tutorialController.EndAction = delegate () {
                PlayerPrefs.SetInt("SHOW_TUTORIAL_HOME", 1);
            };
        }
        else if (PlayerPrefs.GetInt("DEMAND_REVIEW", 0) == 1)
        {
            ShowDemandReview();
            PlayerPrefs.SetInt("DEMAND_REVIEW", 2);
        }

        // The ad button is shown only when the ads manager reports it is enabled.
        if (SingletonMonoBehaviourFast<UnityAdsManager>.Instance.IsEnabled())
        {
            ButtonAds.gameObject.SetActive(true);
        }
        else
        {
            ButtonAds.gameObject.SetActive(false);
        }
        // Fetches server time for the daily ad reset and the badge.
        StartCoroutine(GetCurrentTime());
        GameUtils.SetActivationOfEventSystem(true);
    }

    /// <summary>
    /// Waits 0.2 seconds, then has the loader fetch sprites for the normal quest units at the
    /// current screen width.
    /// </summary>
    private IEnumerator LoadUnitSprites()
    {
        yield return new WaitForSeconds(0.2f);
        SingletonMonoBehaviourFast<BaseLoader>.Instance.LoadUnitSprites(SingletonMonoBehaviourFast<UnitManager>.Instance.FindNormalQuestUnitIds(), Screen.width);
    }

    /// <summary>
    /// Navigation buttons replace this view through CleanLoad; the shop passes "HomeView" as its
    /// parameter.
    /// </summary>
    public void OnButtonScout()
    {
        ViewLoader.Instance.CleanLoad("ScoutTypeView");
    }
    public void OnButtonReward()
    {
        ViewLoader.Instance.CleanLoad("RewardView");
    }

    public void OnButtonQuest()
    {
        ViewLoader.Instance.CleanLoad("QuestTypeView");
    }

    public void OnButtonShop()
    {
        ViewLoader.Instance.CleanLoad("StoreTypeView",new string[]{ "HomeView" });
    }

    /// <summary>
    /// Turns the accrued gold into owned gold, at most one full batch, clamped to the gold cap. The
    /// button is disabled first so a second tap cannot collect twice, and the User setter enables
    /// it again once gold has accrued.
    /// </summary>
    public void OnButtonCollecting()
    {
        //最大量以上なら、獲得できる最大量まで回収
        ButtonCollecting.interactable = false;
        int maxGold = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxGold((int)user.partyLevel);
        int defaultValue = maxGold / 5;
        // Uses the elapsed time from the last refresh. With a cap of 1000 the batch is 200; 16200
        // seconds gives 1.5 × 200 = 300, which is capped at 200.
        double size = (diffCollectingTime / 10800.0);
        int collectgold = Mathf.Min(((int)(size * defaultValue)), defaultValue);
        int? gold = user.gold;

        // At the cap nothing is collected; a one-button notice asks for a higher party level.
        if (user.gold >= maxGold)
        {
            CanvasOneButtonModal.SetActive(true);
            textOneButtonModalTitle.text = "ゴールド回収";
            textOneButtonModalInfo.text = "ゴールドがいっぱいです。\n拠点レベルを上げましょう";
            textOneButtonCoin.text = "OK";

            SetTipInfo(13);

            GameUtils.ChangeSprite(ButtonOneButtonModalCommit, "Sprites/btn_d_2", "btn_d_2");
            GameUtils.ChangeSprite(goOneButtonCoin, "Sprites/ok", "ok");

            // Listeners from earlier uses of the shared modal are removed so only the close action
            // remains.
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
            {
                CanvasOneButtonModal.SetActive(false);
            });
            GameUtils.SetActivationOfEventSystem(true);
         }
        else
        {
            float screenRatio = (float)Screen.height / (float)Screen.width;
            // If collecting would overflow the cap, a confirm modal shows the amount and
            // collecting clamps to the cap: gold 900 plus 200 with a cap of 1000 ends at 1000.
            if (gold + collectgold > maxGold)
            {
                CanvasModal.SetActive(true);
                textParam.text = "獲得";
                textModalTitle.text = "ゴールド回収";

                textModalInfo.text = "ゴールドの所持量を\n超えます\nそれでも回収しますか？";
                textCoin.text = collectgold.ToString();
                textHasParam.text = user.gold.ToString();
                GameUtils.ChangeSprite(goCoin, "Sprites/gold", "gold");

                SetTipInfo(13);

                ButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
                ButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // The lambda uses gold and the amount captured when the modal opened, not
                    // values recomputed at the tap.
                    int? currentGold = gold;
                    currentGold = currentGold + collectgold;

                    if (currentGold > maxGold)
                    {
                        user.gold = maxGold;
                    }
                    else
                    {
                        user.gold = currentGold;
                    }

                    SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "Collect", "gold", 1);
                    // Resetting collectingTime restarts accrual; SaveUser then re-runs the setter,
                    // so the bar drops to near zero.
                    User.collectingTime = GameUtils.Now();
                    SaveUser(user);
                    SaveNurtureUserUnit(nurtureUserUnit);

                    PopupText("+" + collectgold, ButtonCollecting.transform.position, (uint)0xFFCD2E);
                    
                    // The effect is placed further right on the near-4:3 screens that Awake
                    // re-laid out.
                    if (screenRatio > 1.32f && screenRatio < 1.34f)
                    {
                        DoFx("FxGold", new Vector3(1.5f, 1f, 0f), true);
                    }
                    else
                    {
                        DoFx("FxGold", new Vector3(1.3f, 1f, 0f), true);
                    }
                    SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_collect_gold");
                    CanvasModal.SetActive(false);
                });
                GameUtils.SetActivationOfEventSystem(true);
            }
            else
            {
                // No overflow: the gold is added at once with the same effect, popup, save and
                // sound as the confirmed path.
                gold = gold + collectgold;
                if (gold > maxGold)
                {
                    user.gold = maxGold;
                }
                else
                {
                    user.gold = gold;
                }

                if (screenRatio > 1.32f && screenRatio < 1.34f)
                {
                    DoFx("FxGold", new Vector3(1.5f, 1f, 0f), true);
                }
                else
                {
                    DoFx("FxGold", new Vector3(1.3f, 1f, 0f), true);
                }

                PopupText("+" + collectgold, ButtonCollecting.transform.position, (uint)0xFFCD2E);
                User.collectingTime = GameUtils.Now();
                SaveUser(user);
                SaveNurtureUserUnit(nurtureUserUnit);
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_collect_gold");
                SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "Collect", "gold", 1);
                GameUtils.SetActivationOfEventSystem(true);
            }
        }
    }
    /// <summary>
    /// Turns elapsed training time into exp for the nurtured unit: one point per minute plus half a
    /// point per party level above 1, capped at 180 plus 90 per level above 1.
    /// </summary>
    public void OnButtonTraning()
    {
        GameUtils.SetActivationOfEventSystem(false);
        Entity.Unit unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(nurtureUserUnit.unitId.Value);
        int nextExpPoint = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredUnitExpToTheNextLevel((int)nurtureUserUnit.level, (int)unit.unitRarityId) - (int)nurtureUserUnit.exp;
        int partyLevel = (int)user.partyLevel;
        // Example: 120 minutes at party level 3 gives 120 + 1.0 = 121 points, under the cap of 180
        // + 180 = 360.
        float point = (float)(diffTraningTime / 60.0) + (partyLevel - 1) * 0.5f;
        point = Mathf.Min(point, 180 + 90 * (partyLevel - 1));//max

        // A unit at both level and arousal caps cannot gain, so the player is told to switch units
        // and the timer is reset, which drops the accrued time.
        if (SingletonMonoBehaviourFast<UnitManager>.Instance.IsMaxLevel(nurtureUserUnit) && SingletonMonoBehaviourFast<UnitManager>.Instance.IsMaxArousal(nurtureUserUnit))
        {
            CanvasOneButtonModal.SetActive(true);
            textOneButtonModalTitle.text = "ユニット最大レベルです";
            textOneButtonModalInfo.text = "別のユニットに切り替えて\n育てましょう";
            textOneButtonCoin.text = "OK";

            GameUtils.ChangeSprite(goOneButtonCoin, "Sprites/ok", "ok");

            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(()=>
            {
                CanvasOneButtonModal.SetActive(false);
            });

            user.traningTime = GameUtils.Now();
            SaveUser(user);

            
        }
        else if (point >= 1)
        {
            // The popup shows whole points; the exp gain is truncated the same way.
            PopupText("+" + (int)point, ButtonUnit.transform.position, (uint)0x3EFFC0);
            nurtureUserUnit.exp = nurtureUserUnit.exp + (int)point;
            // When exp reaches the requirement the unit manager tries a level-up; if it fails, exp
            // is held at the requirement.
            if (SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredUnitExpToTheNextLevel((int)nurtureUserUnit.level, (int)unit.unitRarityId) - (int)nurtureUserUnit.exp <= 0)
            {
                bool flg = SingletonMonoBehaviourFast<UnitManager>.Instance.LevelUpUnit(ref user, ref nurtureUserUnit);
                if (flg)
                {
                    SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_levelup");

                }
                else
                {
                    nurtureUserUnit.exp = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredUnitExpToTheNextLevel((int)nurtureUserUnit.level, (int)unit.unitRarityId);
                }

            }
            SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "Training", "exp", 1);
            // Resetting traningTime restarts accrual before both records are saved.
            user.traningTime = GameUtils.Now();
            SaveUser(user);
            SaveNurtureUserUnit(nurtureUserUnit);
            
            DoFx("FxPlasma", new Vector3(-0.586f, -1f, 0f), true);
        }
        GameUtils.SetActivationOfEventSystem(true);
    }
    public void OnButtonFall()
    {
    }
    public void OnButtonSettingAndHelp()
    {
        ViewLoader.Instance.CleanLoad("MenuView");
    }
    public void OnButtonHarvest()
    {
        GameUtils.SetActivationOfEventSystem(false);
        int maxFood = SingletonMonoBehaviourFast<UserManager>.Instance.GetMaxFood(user.partyLevel.Value);

        //最大量以上なら、獲得できる最大量まで回収
        if (User.food >= maxFood)
        {
            CanvasOneButtonModal.SetActive(true);
            textOneButtonModalTitle.text = "フード回収";
            textOneButtonModalInfo.text = "フードがいっぱいです。\n拠点レベルを上げましょう";
            textOneButtonCoin.text = "OK";

            SetTipInfo(13);

            GameUtils.ChangeSprite(goOneButtonCoin, "Sprites/ok", "ok");

            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
            {
                CanvasOneButtonModal.SetActive(false);
            });
            GameUtils.SetActivationOfEventSystem(true);
        }
        else
        {
            int defaultValue = maxFood / 4;
            int? food = User.food;
            double size = (diffHarvestTime / 10800.0);
            int harvest = (int)Math.Min(((int)(size * defaultValue)), defaultValue);

            float screenRatio = (float)Screen.height / (float)Screen.width;
            if (food + harvest > maxFood)
            {
                CanvasModal.SetActive(true);
                textParam.text = "獲得";
                textModalTitle.text = "フード回収";

                textModalInfo.text = "フードの所持量を超えます\nそれでも回収しますか？";
                textCoin.text = harvest.ToString();
                textHasParam.text = user.food.ToString();
                GameUtils.ChangeSprite(goCoin, "Sprites/food", "food");

                SetTipInfo(13);

                ButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
                ButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
                {
                    int? currentFood = food;
                    currentFood = currentFood + harvest;
                    
                    if (currentFood > maxFood)
                    {
                        user.food = maxFood;
                    }
                    else
                    {
                        user.food = currentFood;
                    }

                    User.harvestTime = GameUtils.Now();
                    SaveUser(user);
                    SaveNurtureUserUnit(nurtureUserUnit);
                    CanvasModal.SetActive(false);
                   
                    if (screenRatio > 1.32f && screenRatio < 1.34f)
                    {
                        DoFx("FxFood", new Vector3(1.5f, 0.7f, 0f), true);
                    }
                    else
                    {
                        DoFx("FxFood", new Vector3(1.3f, 0.7f, 0f), true);
                    }
                    
                    SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "Harvest", "food", 1);
                    SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_harvest_food");
                    PopupText("+"+ harvest, ButtonHarvest.transform.position, (uint)0xFF9642);
                });
                GameUtils.SetActivationOfEventSystem(true);
            }
            else
            {
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_harvest_food");
                food = food + harvest;
                if (food > maxFood)
                {
                    User.food = maxFood;
                }
                else
                {
                    User.food = food;
                }
                if (screenRatio > 1.32f && screenRatio < 1.34f)
                {
                    DoFx("FxFood", new Vector3(1.5f, 0.7f, 0f), true);
                }
                else
                {
                    DoFx("FxFood", new Vector3(1.3f, 0.7f, 0f), true);
                }
                user.harvestTime = GameUtils.Now();
                SaveUser(user);
                SaveNurtureUserUnit(nurtureUserUnit);

                SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "Harvest", "food", 1);
                PopupText("+"+ harvest,ButtonHarvest.transform.position,(uint)0xFF9642);
                GameUtils.SetActivationOfEventSystem(true);
            }
        }
    }

    /// <summary>
    /// Spawns a floating text prefab as a child of this view at a world position, colored from a
    /// 0xRRGGBB value.
    /// </summary>
    public void PopupText(string num, Vector3 position, uint color)
    {
        CollectUIText collectUIText = GameObjectUtility.AddChild(gameObject, "UI/CollectText", true).GetComponent<CollectUIText>();
        collectUIText.transform.position = position;
        collectUIText.SetText(num, ToRGB(color));
    }

    /// <summary>
    /// Reads a 0xRRGGBB value into a color: 0x336699 gives r 0.2, g 0.4, b 0.6. Alpha is set to 1
    /// and bits above the low 24 are ignored.
    /// </summary>
    public UnityEngine.Color ToRGB(uint val)
    {
        float inv = 1.0f / 255.0f;
        UnityEngine.Color c = UnityEngine.Color.black;
        c.r = inv * (float)((val >> 16) & 0xFF);
        c.g = inv * (float)((val >> 8) & 0xFF);
        c.b = inv * (float)((val >> 0) & 0xFF);
        c.a = 1.0f;
        return c;
    }

    public void OnButtonEvent()
    {
    }
    /// <summary>
    /// Offers a level-up paid in gold, one gold per missing exp point, or in ruby for the
    /// shortfall. The confirm modal is filled here and the level-up runs only on commit.
    /// </summary>
    public void OnButtonTraining()
    {
        GameUtils.SetActivationOfEventSystem(false);
        ButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
        textParam.text = "消費";

        Entity.Unit unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(nurtureUserUnit.unitId.Value);
        // Missing exp is the requirement minus current exp: 500 needed with 120 held costs 380
        // gold.
        int nextExpPoint = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredUnitExpToTheNextLevel((int)nurtureUserUnit.level, (int)unit.unitRarityId) - (int)nurtureUserUnit.exp;
        int? requireGold = nextExpPoint;

        SetTipInfo(5);

        // Short on gold: only the shortfall is converted to ruby. 380 needed with 300 held
        // converts 80 gold through ExchangeGoldToRuby.
        if (user.gold < requireGold)
        {
            GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteRubyName, spriteRubyName);
            textModalInfo.text = "ゴールドが足りません。\n不足分はルビー使って\nレベルアップしますか？";
            // The difference is taken only when both values are non-null; otherwise the shortfall
            // stays 0.
            int? requireVal = 0;
            if (requireGold != null)
            {
                if (user.gold != null)
                {
                    requireVal = (int)((int)requireGold - user.gold);
                }
            }
            int ruby = GameUtils.ExchangeGoldToRuby((int)requireVal);

            textCoin.text = ruby.ToString();
            textHasParam.text = user.GetTotalRuby().ToString();
            ButtonModalCommit.GetComponent<Button>().onClick.AddListener(() => {
                GameUtils.SetActivationOfEventSystem(false);
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
                // Ruby is checked again at tap time; if it is short the modal closes and the store
                // opens with "HomeView" as its parameter.
                if (User.GetTotalRuby() < ruby)
                {
                    CanvasModal.SetActive(false);
                    ViewLoader.Instance.CleanLoad("StoreView",new string[]{ "HomeView"});

                }
                else
                {
                    // The unit manager takes both records by ref and may change either; they are
                    // saved whether or not the level-up succeeded.
                    bool flg = SingletonMonoBehaviourFast<UnitManager>.Instance.LevelUpUnit(ref user, ref nurtureUserUnit);
                    if (flg)
                    {
                        DoFx("FxLvUp",true);
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_levelup");
                        SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "LevelUp(Unit)", "ruby", 1);
                        PopupText("Lv "+ nurtureUserUnit.level.ToString(),ButtonTraining.transform.position, (uint)0x3EFFC0);
                    }
                    SaveUser(user);
                    SaveNurtureUserUnit(nurtureUserUnit);
                    CanvasModal.SetActive(false);
                }
                GameUtils.SetActivationOfEventSystem(true);
            });
        }
        else
        {
            textModalInfo.text = "ゴールドを使って\nレベルアップしますか？";
            GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteGoldName, spriteGoldName);
            // Uses the cost the NurtureUserUnit setter wrote, rather than recomputing it.
            textCoin.text = textLevelUpGold.text;
            textHasParam.text = user.gold.ToString();
            ButtonModalCommit.GetComponent<Button>().onClick.AddListener(()=>
            {
                GameUtils.SetActivationOfEventSystem(false);
                bool flg = SingletonMonoBehaviourFast<UnitManager>.Instance.LevelUpUnit(ref user, ref nurtureUserUnit);
                if (flg)
                {
                    DoFx("FxLvUp", true);
                    SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_levelup");
                    SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "LevelUp(Unit)", "gold", 1);
                    PopupText("Lv "+ nurtureUserUnit.level.ToString(),ButtonTraining.transform.position, (uint)0x3EFFC0);
                }
                SaveUser(user);
                SaveNurtureUserUnit(nurtureUserUnit);
                CanvasModal.SetActive(false);
                GameUtils.SetActivationOfEventSystem(true);
            });
        }

        // Shared ending for both paths: title, show, and the DynamicUI sorting layer so the modal
        // draws above the screen.
        textModalTitle.text = "ユニットLvアップ";
        CanvasModal.SetActive(true);
        textParam.text = "消費";
        CanvasModal.GetComponent<Canvas>().sortingLayerName = "DynamicUI";
        GameUtils.SetActivationOfEventSystem(true);
    }

    /// <summary>
    /// Starts the star effect at one point, looks it up by tag and tweens it to another; the tween
    /// destroys it afterwards, so the next call creates a new one.
    /// </summary>
    private void CreateMoveStar(Vector3 from, Vector3 to, float time = 1.5f)
    {
        DoFx("FxMoveStar", from, true);
        var go = GameObject.FindGameObjectWithTag("FxMoveStar");
        MoveObject(go, to, time, 1f);
    }

    /// <summary>
    /// Tweens the object over the given time, then destroys it after DestroyTime seconds through
    /// the coroutine utility.
    /// </summary>
    private void MoveObject(GameObject go, Vector3 pos, float time, float DestroyTime = 1f)
    {
        LeanTween.move(go, pos, time).setOnComplete(delegate ()
        {
            SingletonMonoBehaviourFast<CoroutineUtility>.Instance.WaitAndExecute(DestroyTime, () =>
            {
                Destroy(go);
            });
        });
    }

    /// <summary>
    /// Overloads that default the position to zero and the parent to this view's transform.
    /// </summary>
    private void DoFx(string fxName, bool reset = true)
    {
        DoFx(fxName, Vector3.zero, transform, reset);
    }

    private void DoFx(string fxName, Transform transform, bool reset = true)
    {
        DoFx(fxName, Vector3.zero, transform, reset);
    }

    private void DoFx(string fxName, Vector3 pos, bool reset = true)
    {
        DoFx(fxName, pos, transform, reset);
    }

    /// <summary>
    /// Effects are found by tag: if none exists, the effect manager creates one at pos under the
    /// transform. An existing one is restarted by toggling it off and on when reset is set, or only
    /// re-activated if inactive; pos and transform are not used then.
    /// </summary>
    private void DoFx(string fxName,Vector3 pos, Transform transform, bool reset = true)
    {
        var go = GameObject.FindGameObjectWithTag(fxName);
        if (go == null)
        {
            SingletonMonoBehaviourFast<FxManager>.Instance.CreateEffect(fxName, pos, transform);
            return;
        }
        else if (reset)
        {
            go.SetActive(false);
            go.SetActive(true);
        }
        else if (!go.activeSelf)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Only deactivates the tagged effect, so DoFx can re-activate it instead of creating another.
    /// </summary>
    private void StopFx(string fxName)
    {
        var go = GameObject.FindGameObjectWithTag(fxName);
        if (go != null)
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Arousal checks in order: cap reached, then too few medals, each ending at a one-button
    /// notice; otherwise a confirm modal spends the medals through the unit manager.
    /// </summary>
    public void OnButtonArousal()
    {
        GameUtils.SetActivationOfEventSystem(false);
        
        SetTipInfo(17);

        ButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
        var unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(nurtureUserUnit.unitId.Value);
        int reqireMedalToArousal = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredMedalToArousal(unit.unitRarityId.Value);
        textParam.text = "消費";

        if (unit.arousalBound <= nurtureUserUnit.arousal)
        {
            GameUtils.ChangeSprite(goOneButtonCoin, "Sprites/ok", "ok");
            CanvasOneButtonModal.SetActive(true);
            textOneButtonModalTitle.text = "覚醒";
            textOneButtonModalInfo.text = "覚醒Lvの成長上限です";
            textOneButtonCoin.text = "OK";

            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameUtils.SetActivationOfEventSystem(false);
                CanvasOneButtonModal.SetActive(false);
                GameUtils.SetActivationOfEventSystem(true);
            });
            GameUtils.SetActivationOfEventSystem(true);
            return;
        }

        if (user.medal < reqireMedalToArousal)
        {
            GameUtils.ChangeSprite(goOneButtonCoin, "Sprites/ok", "ok");
            textOneButtonModalTitle.text = "覚醒";
            textOneButtonModalInfo.text = "覚醒メダルが足りません\nバトルで集めましょう！";
            textOneButtonCoin.text = "OK";
            CanvasOneButtonModal.SetActive(true);

            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameUtils.SetActivationOfEventSystem(false);
                CanvasOneButtonModal.SetActive(false);
                GameUtils.SetActivationOfEventSystem(true);
            });
            GameUtils.SetActivationOfEventSystem(true);
            return;
        }
        else
        {
            GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteMedalName, spriteMedalName);
            // Uses the medal cost the NurtureUserUnit setter wrote.
            textCoin.text = textArousalMedal.text;
            textHasParam.text = user.medal.ToString();
            textModalTitle.text = "覚醒";
            textModalInfo.text = "メダルを使って覚醒しますか";
            CanvasModal.SetActive(true);
            CanvasModal.GetComponent<Canvas>().sortingLayerName = "DynamicUI";
            ButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameUtils.SetActivationOfEventSystem(false);
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
                // The unit manager changes both records by ref before they are saved; the popup
                // then reads the new arousal.
                SingletonMonoBehaviourFast<UnitManager>.Instance.DoArousal(ref user, ref nurtureUserUnit, true);
                SaveUser(user);
                SaveNurtureUserUnit(nurtureUserUnit);
                
                CanvasModal.SetActive(false);
                PopupText(("覚醒 "+ nurtureUserUnit.arousal.ToString()), ButtonArousal.transform.position, (uint)0xA047EB);
                GameUtils.SetActivationOfEventSystem(true);
                SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "Arousal", "medal", 1);
            });
            
        }
        GameUtils.SetActivationOfEventSystem(true);
    }
    public void OnButtonNews()
    {
        ViewLoader.Instance.CleanLoad("NoticeView");
    }
    /// <summary>
    /// Pending training exp is applied to the current unit before the unit selection view replaces
    /// this one.
    /// </summary>
    public void OnButtonUnitChange()
    {
        CollectTraining();
        GameUtils.SetActivationOfEventSystem(false);
        ViewLoader.Instance.CleanLoad("NurtureOrganizationView");
        GameUtils.SetActivationOfEventSystem(true);
    }
    /// <summary>
    /// Collects training exp only when more than one minute has passed, judged from the last
    /// refresh.
    /// </summary>
    public void CollectTraining()
    {
        GameUtils.SetActivationOfEventSystem(false);
        if ((diffTraningTime/60.0) > 1)
        {
            OnButtonTraning();
            GameUtils.SetActivationOfEventSystem(true);
        }
        else
        {
            GameUtils.SetActivationOfEventSystem(true);
        }
    }
    /// <summary>
    /// Toggles the detail panel based on whether it is currently active in the hierarchy.
    /// </summary>
    public void OnButtonUnitDetail()
    {
        GameUtils.SetActivationOfEventSystem(false);
        if (unitDetail.activeInHierarchy)
        {
            unitDetail.SetActive(false);
        }
        else
        {
            unitDetail.SetActive(true);
        }
        GameUtils.SetActivationOfEventSystem(true);
    }
    /// <summary>
    /// Party level-up: the gold cost equals the party exp still needed. The max-level case shows a
    /// notice, otherwise a confirm modal pays in gold or in ruby for the shortfall.
    /// </summary>
    public void OnButtonParty()
    {
        GameUtils.SetActivationOfEventSystem(false);
        // The one-button commit is cleared before the max-level branch adds its close action.
        ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
        int expToNextLevel = SingletonMonoBehaviourFast<UserManager>.Instance.GetRequiredPartyExpToTheNextLevel((int)user.partyLevel);
        int? requireGold = expToNextLevel;

        SetTipInfo(8);

        textParam.text = "消費";

        if (SingletonMonoBehaviourFast<UserManager>.Instance.IsMaxLevel((int)user.partyLevel))
        {
            CanvasOneButtonModal.SetActive(true);
            GameUtils.ChangeSprite(goOneButtonCoin, "Sprites/ok", "ok");
            textOneButtonModalTitle.text = "拠点レベルアップ";
            textOneButtonModalInfo.text = "拠点の成長上限です\nキャラのレベルアップをして\n上限を解放しましょう！";
            textOneButtonCoin.text = "OK";

            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameUtils.SetActivationOfEventSystem(false);
                CanvasOneButtonModal.SetActive(false);
                GameUtils.SetActivationOfEventSystem(true);
            });
            GameUtils.SetActivationOfEventSystem(true);
            return;
        }
        ButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
        // The shortfall is converted to ruby and the commit checks ruby again at tap time, as in
        // OnButtonTraining.
        if (user.gold < requireGold)
        {
            GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteRubyName, spriteRubyName);
            textModalInfo.text = "ゴールドが足りません。\n不足分はルビーを使って\nレベルアップしますか？";
            int? requireVal = 0;
            if (requireGold != null)
            {
                if (user.gold != null)
                {
                    requireVal = (int)((int)requireGold - user.gold);
                }
            }
            int ruby = GameUtils.ExchangeGoldToRuby((int)requireVal);

            textCoin.text = ruby.ToString();
            textHasParam.text = user.GetTotalRuby().ToString();
            ButtonModalCommit.GetComponent<Button>().onClick.AddListener(() => {
                GameUtils.SetActivationOfEventSystem(false);
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
                if (User.GetTotalRuby() < ruby)
                {
                    CanvasModal.SetActive(false);
                    ViewLoader.Instance.CleanLoad("StoreView",new string[]{ "HomeView"});

                }
                else
                {
                    // The user manager changes the user by ref; on success a level-up effect and a
                    // star moving between two points play.
                    bool flg = SingletonMonoBehaviourFast<UserManager>.Instance.LevelUpParty(ref user);
                    if (flg)
                    {
                        DoFx("FxLvUp", true);
                        CreateMoveStar(new Vector3(0, 2), new Vector3(0.5f, 2.3f), 2);

                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_levelup");
                        SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "LevelUp(Party)", "ruby", 1);
                        PopupText("Lv" + user.partyLevel.ToString(), ButtonParty.transform.position, (uint)0x4165FF);
                    }
                    SaveUser(user);
                    SaveNurtureUserUnit(nurtureUserUnit);
                    CanvasModal.SetActive(false);
                }
                GameUtils.SetActivationOfEventSystem(true);
            });
        }
        else
        {
            textModalInfo.text = "ゴールドを使って\nレベルアップしますか？";
            GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteGoldName, spriteGoldName);
            // Uses the party cost the User setter wrote.
            textCoin.text = textPartyGold.text;
            textHasParam.text = user.gold.ToString();
            ButtonModalCommit.GetComponent<Button>().onClick.AddListener(() => {
                GameUtils.SetActivationOfEventSystem(false);
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
                bool flg = SingletonMonoBehaviourFast<UserManager>.Instance.LevelUpParty(ref user);
                if (flg)
                {
                    DoFx("FxLvUp", true);
                    CreateMoveStar(new Vector3(0, 2), new Vector3(0.5f, 2.3f), 2);

                    SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_levelup");
                    SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "LevelUp(Party)", "gold", 1);
                    PopupText("Lv" + user.partyLevel.ToString(), ButtonParty.transform.position, (uint)0x4165FF);
                }
                SaveUser(user);
                SaveNurtureUserUnit(nurtureUserUnit);
                CanvasModal.SetActive(false);
                GameUtils.SetActivationOfEventSystem(true);

            });
        }

        textModalTitle.text = "拠点Lvアップ";
        CanvasModal.SetActive(true);
        CanvasModal.GetComponent<Canvas>().sortingLayerName = "DynamicUI";
       
        GameUtils.SetActivationOfEventSystem(true);
    }
    /// <summary>
    /// Tactic level-up: cap check, then medal check, then a confirm modal that spends the medals
    /// through the unit manager.
    /// </summary>
    public void OnButtonTactic()
    {
        GameUtils.SetActivationOfEventSystem(false);

        SetTipInfo(20);

        ButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
        int criteriaVal = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredMedalToTheNextTacticLevel((int)nurtureUserUnit.tacticLevel.Value);
        int tacticLevelBound = SingletonMonoBehaviourFast<UnitManager>.Instance.GetMaxTacticLevel(nurtureUserUnit);

        if (nurtureUserUnit.tacticLevel >= tacticLevelBound)
        {
            GameUtils.ChangeSprite(goOneButtonCoin, "Sprites/ok", "ok");
            CanvasOneButtonModal.SetActive(true);
            textOneButtonModalTitle.text = "スキルLvアップ";
            textOneButtonModalInfo.text = "スキルLvの成長上限です";
            textOneButtonCoin.text = "OK";

            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameUtils.SetActivationOfEventSystem(false);
                CanvasOneButtonModal.SetActive(false);
                GameUtils.SetActivationOfEventSystem(true);
            });
            GameUtils.SetActivationOfEventSystem(true);
            return;
        }

        if (user.medal < criteriaVal)
        {
            GameUtils.ChangeSprite(goOneButtonCoin, "Sprites/ok", "ok");
            CanvasOneButtonModal.SetActive(true);
            textOneButtonModalTitle.text = "スキルLvアップ";
            textOneButtonModalInfo.text = "覚醒メダルが足りません\nバトルで集めましょう！";
            textOneButtonCoin.text = "OK";

            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameUtils.SetActivationOfEventSystem(false);
                CanvasOneButtonModal.SetActive(false);
                GameUtils.SetActivationOfEventSystem(true);
            });
            GameUtils.SetActivationOfEventSystem(true);
            return;
        }

        GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteMedalName, spriteMedalName);
        textCoin.text = textTacticLevelUpMedal.text;
        textHasParam.text = user.medal.ToString();
        textModalTitle.text = "スキルLvアップ";
        textModalInfo.text = "メダルを使って\nレベルアップしますか？";
        CanvasModal.SetActive(true);
        CanvasModal.GetComponent<Canvas>().sortingLayerName = "DynamicUI";
        ButtonModalCommit.GetComponent<Button>().onClick.AddListener(() =>
        {
            GameUtils.SetActivationOfEventSystem(false);
            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
            // The popup after saving shows the tactic level set by the unit manager.
            SingletonMonoBehaviourFast<UnitManager>.Instance.LeveUpTactic(ref user, ref nurtureUserUnit);

            SaveUser(user);
            SaveNurtureUserUnit(nurtureUserUnit);
            CanvasModal.SetActive(false);
            SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(GetType().FullName, "LevelUp(Skill)", "medal", 1);
            PopupText("Lv" + nurtureUserUnit.tacticLevel.ToString(), ButtonTactic.transform.position, (uint)0xA047EB);
            GameUtils.SetActivationOfEventSystem(true);
            
        });
        GameUtils.SetActivationOfEventSystem(true);
    }
    /// <summary>
    /// Close and cancel on the confirm modal only hide it; nothing is spent.
    /// </summary>
    public void OnButtonModalClose()
    {
        GameUtils.SetActivationOfEventSystem(false);
        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_cancel");
        CanvasModal.SetActive(false);
        GameUtils.SetActivationOfEventSystem(true);
    }
    public void OnOneButtonModalClose()
    {
        GameUtils.SetActivationOfEventSystem(false);
        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_cancel");
        CanvasOneButtonModal.SetActive(false);
        GameUtils.SetActivationOfEventSystem(true);
    }
    /// <summary>
    /// Replays the home tutorial without touching the tutorial flags.
    /// </summary>
    public void OnButtonInfo()
    {
        var obj = GameObjectUtility.AddChild(gameObject, "UI/Tutorial/TutorialController", true);
        var tutorialController = obj.GetComponent<TutorialController>();
        tutorialController.SetTutorials("Home");
    }

    /// <summary>
    /// Review prompt shown once from Load; its info button is hidden and the commit opens an
    /// external page through Application.OpenURL before closing.
    /// </summary>
    private void ShowDemandReview()
    {
        CanvasOneButtonModal.SetActive(true);
        ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
        textOneButtonModalTitle.text = "遊んでいただきありがとうございます";
        textOneButtonModalInfo.text = "よろしければレビューを\nお願いいたします。";
        textOneButtonCoin.text = "OK";
        ButtonOneButtonModalInfo.gameObject.SetActive(false);
        ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(()=> {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.berserkparty");
            CanvasOneButtonModal.SetActive(false);
        });
    }

    /// <summary>
    /// Shows a tip with the unit's given name as the title and the master data description as the
    /// body.
    /// </summary>
    private void ShowCharacterStory()
    {
        var unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit((int)nurtureUserUnit.unitId);
        SingletonMonoBehaviourFast<TipManager>.Instance.CreateTip(gameObject, nurtureUserUnit.userUnitName, unit.description);
    }

    /// <summary>
    /// Points both modals' info buttons at the given tip number and shows them, since the ad flow
    /// and the review prompt hide the one-button info.
    /// </summary>
    private void SetTipInfo(int tipNo)
    {
        ButtonModalInfo.gameObject.SetActive(true);
        ButtonModalInfo.onClick.RemoveAllListeners();
        ButtonModalInfo.onClick.AddListener(delegate () {
            SingletonMonoBehaviourFast<TipManager>.Instance.CreateTip(gameObject, tipNo);
        });
        ButtonOneButtonModalInfo.gameObject.SetActive(true);
        ButtonOneButtonModalInfo.onClick.RemoveAllListeners();
        ButtonOneButtonModalInfo.onClick.AddListener(delegate () {
            SingletonMonoBehaviourFast<TipManager>.Instance.CreateTip(gameObject, tipNo);
        });
    }

    /// <summary>
    /// Rewarded ad flow: resets the daily counter on a new day, refuses at five views, and
    /// otherwise lets the commit play an ad. Success adds the reward gem to ruby and counts the
    /// view; failure shows a load error.
    /// </summary>
    public void onButtonAds()
    {
        GameUtils.SetActivationOfEventSystem(false);
        CanvasOneButtonModal.SetActive(true);
        ButtonOneButtonModalInfo.gameObject.SetActive(false);

        // Same day comparison as GetCurrentTime, using CheckDate on the saved and current times.
        string saveDate = CheckDate((long)(user.adDate));
        long   time     = GameUtils.Now();
        string serverDate = CheckDate(time);

        if (!saveDate.Equals(serverDate))
        {
            user.adCount = 0;
            user.adDate = time;
            SaveUser(user);
        }

        textOneButtonCoin.text = "OK";

        if (user.adCount < 5)
        {
            textOneButtonModalTitle.text = "無料でルビーゲット";
            textOneButtonModalInfo.text  = "動画を再生して\nルビーをゲットしますか？";
        }
        else
        {
            textOneButtonModalTitle.text = "獲得は1日5回までです";
            textOneButtonModalInfo.text = "また明日\nお願いいたします";
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
            ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(()=>
            {
                CanvasOneButtonModal.SetActive(false);
            });
            GameUtils.SetActivationOfEventSystem(true);
            return;
        }

        ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
        ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(()=>
        {
            // The ads manager gets a success callback and a failure callback; each rewrites the
            // modal and rebinds the commit to a close action.
            SingletonMonoBehaviourFast<UnityAdsManager>.Instance.Show(delegate ()
            {
                user.ruby = user.ruby + GameUtils.GetMovieRewardGem();
                textOneButtonModalTitle.text = "獲得成功！";
                textOneButtonModalInfo.text = GameUtils.GetMovieRewardGem() + "ルビーをゲットしました";
                // A null count is left as is rather than incremented.
                if (user.adCount != null)
                {
                    user.adCount = user.adCount + 1;
                }
                // The fifth view greys the ad button, adds the daily limit to the message and
                // hides the ad badge.
                if(user.adCount >= 5)
                {
                    SetButtonColor(ButtonAds, Color.gray);
                    textOneButtonModalInfo.text = GameUtils.GetMovieRewardGem() + "ルビーをゲットしました\n獲得は1日5回までです";
                    adsNotice.SetActive(false);
                }
                SaveUser(user);
                ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
                ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(()=>
                {
                    CanvasOneButtonModal.SetActive(false);
                });
            }, delegate ()
            {
                textOneButtonModalTitle.text = "動画読み込みエラー";
                textOneButtonModalInfo.text = "通信環境の良いところでお試しください";
                ButtonOneButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();
                ButtonOneButtonModalCommit.GetComponent<Button>().onClick.AddListener(()=>
                {
                    CanvasOneButtonModal.SetActive(false);
                });
            });
        });
        GameUtils.SetActivationOfEventSystem(true);
    }
}
