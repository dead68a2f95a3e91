/*
 * Drives the screen shown between picking a quest and entering battle: it builds the enemy quest
 * units, pays the food cost and assembles the player's party, then hands everything to the battle
 * view. Awake finds the tagged scene objects and wires the buttons once, while Load runs on every
 * open or resume and picks one of two modes from its parameters. In free mode the party comes from
 * the saved deck and food is paid only when the battle button is pressed. Otherwise food is paid
 * at once, a random party is rolled, and a ten-second timer runs while the player may re-roll up
 * to three times. The timer, the decision button and the last re-roll each start the battle load,
 * guarded so that it starts only once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PartyOrganizationResultView : View {

    [SerializeField]
    public GameObject ButtonRefresh;
    [SerializeField]
    public GameObject ButtonDecision;
    [SerializeField]
    public GameObject ButtonGoBattle;

    /// <summary>
    /// Re-rolls left in the current visit; Load resets it to 3 and ControllRefresh counts it down.
    /// </summary>
    private int count = 3;
    private int questLevel;
    private int questUnitId;

    private readonly string pathPrefabUnitsRecord = "Views/PartyOrganization/UnitsRecord";
    private Entity.UserUnit leaderUserUnit;
    /// <summary>
    /// Enemy units built by UnitManager for the quest, passed unchanged to the battle view.
    /// </summary>
    private Dictionary<int, List<Model.Unit>> questUnits;
    private int selectedUnitId;
    private List<Model.Unit> userPartyUnitModels;
    private IEnumerator StartTimerIE;
    private GameObject uiCanvas;
    private Entity.User user;
    private Entity.Unit unit;
    private UnitManager.ScoutType questType;
    private int questNo;
    private int challengeLevelOffset;
    private int rarity;
    private bool isAdvent;
    private int requiredFood;
    private bool isFree;
    private bool isBoost;
    /// <summary>
    /// True while a party is being built; LoadBattleView waits on it so it never hands over a
    /// half-built party.
    /// </summary>
    private bool refreshFlag;
    /// <summary>
    /// Holds the running battle-load coroutine; a non-null value is the guard every caller checks
    /// so the next view is loaded only once.
    /// </summary>
    private IEnumerator LoadBattleViewEnumerator;
    /// <summary>
    /// Set when the countdown must end, either because it ran out or because the player decided
    /// early.
    /// </summary>
    private bool timeFlag;

    private GameObject enemyUnit;
    private GameObject timer;
    private GameObject refreshNum;

    /// <summary>
    /// Replaced by the alternate battle view in Awake on near 4:3 screens.
    /// </summary>
    private string nextViewName = "BattleView01";

    private string loadingText = string.Empty;

    /// <summary>
    /// 開く時に必要な処理
    /// </summary>
    protected override void OnOpen(params object[] parameters) {
        GoogleAnalytics.Client.SendScreenHit(this.GetType().FullName);
        Load(parameters);
    }

    /// <summary>
    /// 再度開いた時に必要な処理
    /// parametersは開く時に渡したパラメータ
    /// </summary>
    protected override void OnResume(params object[] parameters) {
        Load(parameters);
    }

    /// <summary>
    /// Parameters are read by position: quest level, quest unit id, free flag and boost flag; a
    /// missing entry or a wrong type makes the casts throw. Input stays blocked until a button is
    /// re-enabled later in the flow.
    /// </summary>
    private void Load(params object[] parameters) {
        GameUtils.SetActivationOfEventSystem(false);

        uiCanvas.SetActive(true);

        count = 3;
        loadingText = "ローディング中";
        timeFlag = false;
        refreshFlag = true;
        questLevel = (int)parameters[0];
        questUnitId = (int)parameters[1];
        isFree = (bool)parameters[2];
        isBoost = (bool)parameters[3];

        // Free mode shows only the battle button; paid mode shows decision and re-roll instead.
        if (isFree) {
            ButtonGoBattle.SetActive(true);
            ButtonRefresh.SetActive(false);
            ButtonDecision.SetActive(false);
        } else {
            ButtonGoBattle.SetActive(false);
            ButtonDecision.SetActive(true);
            ButtonRefresh.SetActive(true);
        }

        user = UserManager.Instance.FindUser();
        unit = UnitManager.Instance.FindUnit(questUnitId);

        questType = unit.adventSortOrder == 0 ? UnitManager.ScoutType.Normal : UnitManager.ScoutType.Advent;
        questNo = UnitManager.Instance.GetQuestNo((int)unit.unitId, questType);
        challengeLevelOffset = GameUtils.GetChallengeLevelOffset(questNo);

        rarity = (int)unit.unitRarityId;
        // A local variable, derived the same way as questType: any non-zero advent sort order
        // counts as advent.
        bool isAdvent = ((int)unit.adventSortOrder == 0) ? false : true;
        questUnits = UnitManager.Instance.CreateQuestUnits(questUnitId, questLevel, GameUtils.GetTurn(questLevel, isAdvent), GameUtils.GetWave(questLevel, rarity), GameUtils.GetBaseNumber(questLevel, rarity), isAdvent, GameUtils.GetRandomFlag(questLevel));

        string assetFullBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + questUnitId.ToString();
        string assetBundleName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + questUnitId.ToString();
        BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetFullBundleName, assetFullBundleName, enemyUnit);
        BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetBundleName);

        requiredFood = GameUtils.GetRequireFood(questNo, questLevel, isAdvent, rarity);
        if (isBoost) {
            // A boosted quest costs double, so a base cost of 5 food becomes 10.
            requiredFood *= 2;
        }

        if (isFree) {
            CreateUserPartyUnitsFromDeck();
        } else {
            // Food is paid before the timer and the first random roll start, so the cost is
            // charged even if the player only waits out the countdown.
            SubtractUserFood();
            StartTimerIE = StartTimer();
            StartCoroutine(StartTimerIE);
            StartCoroutine(Refresh());
            // The deck tutorial is shown only while this PlayerPrefs key is 0; it runs one frame
            // later, freezes the countdown with a full display and then marks the tutorial as
            // seen.
            if (PlayerPrefs.GetInt("SHOW_TUTORIAL_DECK", 0) == 0) {
                CoroutineUtility.Instance.WaitOneFrame(() => {
                    StopCoroutine(StartTimerIE);
                    timer.GetComponent<UnityEngine.UI.Text>().text = string.Format("{0:00}:{1:00}", 10, 0);

                    GameObject instantiatedGameObject = GameObjectUtility.AddChild(this.gameObject, "UI/Tutorial/TutorialController");
                    TutorialController tutorialController = instantiatedGameObject.GetComponent<TutorialController>();
                    tutorialController.SetTutorials("Deck");

                    PlayerPrefs.SetInt("SHOW_TUTORIAL_DECK", 1);
                });
            }
        }
    }

    /// <summary>
    /// 出撃候補/出撃ユニットを作成
    /// </summary>
    private IEnumerator CreateUserPartyUnits() {
        // Yields once per unit so the sprite loads are spread over frames. The leader always gets
        // the leader slot; other units fill the slots tagged PartyUnit_1 to PartyUnit_4 in list
        // order, and any further units are left out of the party.
        List<Entity.UserUnit> userPartyUnits = UnitManager.Instance.FindRandomPartyUserUnits();
        List<Entity.UserUnit> finalUserPartyUnits = new List<Entity.UserUnit>();
        int playerOrder = 1;
        for (int i = 0; i < userPartyUnits.Count; i++) {
            if (userPartyUnits[i].leader == 1) {
                leaderUserUnit = userPartyUnits[i];
                finalUserPartyUnits.Add(userPartyUnits[i]);
                selectedUnitId = (int)leaderUserUnit.unitId;
                string assetBundleName = "unit_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + leaderUserUnit.unitId.ToString();
                string assetFullBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + leaderUserUnit.unitId.ToString();
                GameObject partyLeaderUnit = GameObject.FindGameObjectWithTag("PartyLeaderUnit");
                BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetFullBundleName, assetFullBundleName, partyLeaderUnit);
                BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetBundleName);
            } else {
                if (playerOrder < 5) {
                    GameObject partyUnit = GameObject.FindGameObjectWithTag("PartyUnit_" + playerOrder);
                    string assetBundleName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + userPartyUnits[i].unitId.ToString();
                    string assetFullBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + userPartyUnits[i].unitId.ToString();
                    GameObject icon = GameObjectUtility.FindChild("Icon", partyUnit);
                    BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetBundleName, icon);
                    BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetFullBundleName, assetFullBundleName);
                    finalUserPartyUnits.Add(userPartyUnits[i]);
                    playerOrder += 1;
                }
            }
            yield return null;
        }
        this.userPartyUnitModels = null;
        // The model list handed to battle is built only from the units that got a slot.
        this.userPartyUnitModels = UnitManager.Instance.CreateModelPartyUserUnits(finalUserPartyUnits);
        yield return null;
    }

    /// <summary>
    /// Same slot filling as CreateUserPartyUnits but from the saved deck and in one frame, which is
    /// why free mode never has to wait on refreshFlag.
    /// </summary>
    private void CreateUserPartyUnitsFromDeck() {
        List<Entity.UserUnit> userPartyUnits = UnitManager.Instance.FindPartyUserUnits();
        List<Entity.UserUnit> finalUserPartyUnits = new List<Entity.UserUnit>();
        int playerOrder = 1;
        for (int i = 0; i < userPartyUnits.Count; i++) {
            if (userPartyUnits[i].leader == 1) {
                leaderUserUnit = userPartyUnits[i];
                finalUserPartyUnits.Add(userPartyUnits[i]);
                selectedUnitId = (int)leaderUserUnit.unitId;
                string assetBundleName = "unit_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + leaderUserUnit.unitId.ToString();
                string assetFullBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + leaderUserUnit.unitId.ToString();
                GameObject partyLeaderUnit = GameObject.FindGameObjectWithTag("PartyLeaderUnit");
                BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetFullBundleName, assetFullBundleName, partyLeaderUnit);
                BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetBundleName);
            } else {
                if (playerOrder < 5) {
                    GameObject partyUnit = GameObject.FindGameObjectWithTag("PartyUnit_" + playerOrder);
                    string assetBundleName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + userPartyUnits[i].unitId.ToString();
                    string assetFullBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + userPartyUnits[i].unitId.ToString();
                    GameObject icon = GameObjectUtility.FindChild("Icon", partyUnit);
                    BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetBundleName, icon);
                    BaseLoader.Instance.ChangeSpriteFromAssetBundle(assetFullBundleName, assetFullBundleName);
                    finalUserPartyUnits.Add(userPartyUnits[i]);
                    playerOrder += 1;
                }
            }
        }
        this.userPartyUnitModels = null;
        this.userPartyUnitModels = UnitManager.Instance.CreateModelPartyUserUnits(finalUserPartyUnits);
    }


    /// <summary>
    /// パーティユニットのリフレッシュ
    /// </summary>
    private IEnumerator Refresh() {
        refreshFlag = true;
        // Buttons stay off for the whole roll and come back only if re-rolls remain.
        ActivateButton(false);
        yield return StartCoroutine(CreateUserPartyUnits());
        if (count > 0) {
            ActivateButton(true);
        }
        refreshFlag = false;
    }

    /// <summary>
    /// Counts down from 10 seconds by frame time. The display shows whole seconds and hundredths:
    /// 7.456 seconds left reads "07:45".
    /// </summary>
    private IEnumerator StartTimer() {
        float fadeTime = 10f;

        timer.GetComponent<UnityEngine.UI.Text>().text = fadeTime.ToString();

        float currentRemainTime = fadeTime;

        // Also stops early once timeFlag is set, even if time is left.
        while (currentRemainTime > 0 && !timeFlag) {
            currentRemainTime -= Time.deltaTime;
            if (currentRemainTime >= 0) {
                timer.GetComponent<UnityEngine.UI.Text>().text = string.Format("{0:00}:{1:00}", Mathf.Floor(currentRemainTime) % 60, Mathf.Floor(currentRemainTime * 100) % 100);
            }
            yield return null;
        }

        ActivateButton(false);
        timer.GetComponent<UnityEngine.UI.Text>().text = "0:00";
        timeFlag = true;

        // On expiry the battle load starts unless the decision button or the last re-roll already
        // started it.
        if(LoadBattleViewEnumerator == null) {
            LoadBattleViewEnumerator = LoadBattleView();
            StartCoroutine(LoadBattleViewEnumerator);
        }
    }

    /// <summary>
    /// Raises the image's alpha from 0 to 1 over one second.
    /// </summary>
    private IEnumerator FadeOut(GameObject go) {
        float fadeTime = 1f;
        float currentRemainTime = 0f;
        UnityEngine.UI.Image img = go.GetComponent<UnityEngine.UI.Image>();
        while (currentRemainTime < fadeTime) {
            currentRemainTime += Time.deltaTime;
            float alpha = currentRemainTime / fadeTime;
            Color lastColor = img.color;
            lastColor.a = alpha;
            img.color = lastColor;
            yield return null;
        }
    }

    /// <summary>
    /// Lowers the image's alpha from 1 to 0 over two seconds.
    /// </summary>
    private IEnumerator FadeIn(GameObject go) {
        float fadeTime = 2f;
        float currentRemainTime = fadeTime;
        UnityEngine.UI.Image img = go.GetComponent<UnityEngine.UI.Image>();
        while (currentRemainTime > 0) {
            currentRemainTime -= Time.deltaTime;
            float alpha = currentRemainTime / fadeTime;
            Color lastColor = img.color;
            lastColor.a = alpha;
            img.color = lastColor;
            yield return null;
        }
    }

    private IEnumerator LoadBattleView() {

        ActivateButton(false);

        // Waits for any roll still in progress so userPartyUnitModels and leaderUserUnit are
        // complete before being handed over.
        while (refreshFlag) {
            yield return null;
        }

        // leaderUserUnit must have been set by a party build, since its unit id is read here.
        ViewLoader.Instance.CleanLoad(nextViewName, questLevel, questUnitId, userPartyUnitModels, questUnits, leaderUserUnit.unitId, false, isFree, isBoost);
    }

    /// <summary>
    /// When stock is short, the shortfall is bought with ruby and added to food capped at the party
    /// level's maximum, then the full cost is subtracted. Free ruby is used first and purchased
    /// ruby covers the rest: with 3 free ruby and a price of 5, purchased ruby drops by 2 and free
    /// ruby becomes 0.
    /// </summary>
    private void SubtractUserFood() {
        // A null food value skips the top-up entirely; only the final subtraction runs.
        if (user.food != null && user.food < requiredFood) {
            int blankFood = requiredFood - (int)user.food;
            int requireRuby = GameUtils.ExchangeFoodToRuby(blankFood);
            if (user.ruby != null && user.ruby < requireRuby) {
                user.purchasedRuby -= requireRuby - (int)user.ruby;
                user.ruby = 0;
            } else {
                user.ruby -= requireRuby;
            }
            // Both ruby counts are floored at zero after paying.
            if (user.ruby != null && user.ruby < 0) {
                user.ruby = 0;
            }
            if (user.purchasedRuby != null && user.purchasedRuby < 0) {
                user.purchasedRuby = 0;
            }
            int maxFood = UserManager.Instance.GetMaxFood((int)user.partyLevel);
            user.food += GameUtils.ExchangeRubyToFood(requireRuby);
            user.food = Mathf.Min(maxFood, (int)user.food);
        }
        UserManager.Instance.SubtractUserFood(requiredFood);
    }


    /// <summary>
    /// ViewContollerのAwakeよりも先、 Viewが生成された直後に呼ばれる
    /// </summary>
    void Awake() {
        // Every canvas tagged CanvasScreenSpace is bound to the main camera; the one named
        // UICanvas is kept so Load can show it.
        GameObject[] cameras = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
        foreach (GameObject item in cameras) {
            item.GetComponent<Canvas>().worldCamera = Camera.main;
            if (item.name.Equals("UICanvas")) {
                uiCanvas = item;
            }
        }

        // スクリーンサイズを変えた判定用
        float adjustValue = (float)Screen.height / (float)Screen.width;
        // A height-to-width ratio strictly between 1.32 and 1.34, such as 1024 by 768 in portrait,
        // switches all canvases to an 852 by 1136 reference size and routes to the alternate
        // battle view.
        if (adjustValue > 1.32f && 1.34f > adjustValue) {
            foreach (GameObject item in cameras) {
                item.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new Vector2(852f, 1136f);
            }
            nextViewName = "BattleView02";
        }

        enemyUnit = GameObject.FindGameObjectWithTag("EnemyUnit");
        timer = GameObject.FindGameObjectWithTag("Timer");
        refreshNum = GameObject.FindGameObjectWithTag("RefreshNum");

        ButtonRefresh.SetActive(false);
        // Listeners are added here and not in Load, so reopening the view does not stack duplicate
        // handlers.
        ButtonRefresh.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClickButtonRefresh);

        ButtonRefresh.SetActive(false);
        // Deciding early ends the countdown and loads battle with the current party; it relies on
        // StartTimerIE, which Load creates only in paid mode.
        ButtonDecision.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
            ActivateButton(false);
            timeFlag = true;
            StopCoroutine(StartTimerIE);
            if (LoadBattleViewEnumerator == null) {
                LoadBattleViewEnumerator = LoadBattleView();
                StartCoroutine(LoadBattleViewEnumerator);
            }
        });

        // Free mode pays food only here, at confirmation. refreshFlag is cleared because Load left
        // it true and no roll will run to clear it, so LoadBattleView would otherwise wait
        // forever.
        ButtonGoBattle.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
            ActivateButton(false);
            SubtractUserFood();
            if (LoadBattleViewEnumerator == null) {
                refreshFlag = false;
                LoadBattleViewEnumerator = LoadBattleView();
                StartCoroutine(LoadBattleViewEnumerator);
            }
        });
    }

    /// <summary>
    /// Toggles the global event system as well as each button, so all input on screen is locked
    /// together.
    /// </summary>
    private void ActivateButton(bool active) {
        GameUtils.SetActivationOfEventSystem(active);
        ButtonRefresh.GetComponent<UnityEngine.UI.Button>().interactable = active;
        ButtonDecision.GetComponent<UnityEngine.UI.Button>().interactable = active;
        ButtonGoBattle.GetComponent<UnityEngine.UI.Button>().interactable = active;
    }

    private void OnClickButtonRefresh() {
        ActivateButton(false);
        StartCoroutine(ControllRefresh());
    }

    /// <summary>
    /// With count starting at 3: the first press shows 2 left, the second 1 left, and the third
    /// shows the loading text, rolls once more and then goes straight to battle.
    /// </summary>
    private IEnumerator ControllRefresh() {
        --count;
        if (count > 0) {
            refreshNum.GetComponent<UnityEngine.UI.Text>().text = "あと" + count.ToString() + "回まで";
        } else {
            refreshNum.GetComponent<UnityEngine.UI.Text>().text = loadingText;
        }
        // Waits for the new party to be fully built before deciding whether to end or re-enable
        // the buttons.
        yield return StartCoroutine(Refresh());
        if (count <= 0) {
            timeFlag = true;
            StopCoroutine(StartTimerIE);
            if (LoadBattleViewEnumerator == null) {
                LoadBattleViewEnumerator = LoadBattleView();
                StartCoroutine(LoadBattleViewEnumerator);
            }
        } else {
            ActivateButton(true);
        }
    }

    protected override void OnClose() {
    }
}
