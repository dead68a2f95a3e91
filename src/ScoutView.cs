/*
 * Drives a scout screen where the player picks a unit from a grid and acquires it by spending S
 * medals or rubies. Awake runs once: it detects a 4:3 screen, finds tagged scene objects and wires
 * every button. OnOpen and OnResume call Load, which fetches the user and quest records, builds or
 * reuses grid rows of unit slots, selects the first unit and draws its detail panel and battle
 * preview. The fields scoutUnit, user and userQuests are shared by the slot click handlers and the
 * two decision handlers. A committed scout creates the user unit, deducts currency, saves, plays
 * DoScoutEffect and calls Load again to rebuild the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Entity;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;

public class ScoutView : View
{
    List<UserUnit> userUnits;
    [SerializeField]
    Text textTactic;
    [SerializeField]
    Text textArmType;
    [SerializeField]
    Text tacticAttackTypeName;
    [SerializeField]
    Text textAttack;
    [SerializeField]
    Text textHp;
    [SerializeField]
    Text textUnitname;
    [SerializeField]
    Text textAttribution;
    [SerializeField]
    Text textGrowth;
    [SerializeField]
    Text textRarity;
    [SerializeField]
    GameObject attackArea;
    [SerializeField]
    Text textModalTitle;
    [SerializeField]
    Text textModalInfo;
    [SerializeField]
    Text textCoin;
    [SerializeField]
    GameObject allGetModal;
    [SerializeField]
    Button buttonModalReturnHome;
    [SerializeField]
    Button infoButton;
    [SerializeField]
    Button infoModalButton;
    [SerializeField]
    Button characterStoryButton;
    [SerializeField]
    GameObject scoutEffect;
    [SerializeField]
    GameObject unitEffect;
    [SerializeField]
    GameObject unitTitle;
    /// <summary>
    /// Animator on scoutEffect, fetched in Awake; enabled only while DoScoutEffect plays and
    /// disabled again when the effect is tapped away.
    /// </summary>
    Animator animScout;

    [SerializeField]
    Text textMyRuby;
    [SerializeField]
    Text textMySmedal;

    [SerializeField]
    ScoutModal modalShortageSmedal;

    [SerializeField]
    Text requiredResource;
    [SerializeField]
    Text hasResource;
    [SerializeField]
    Text requiredResourceNum;
    [SerializeField]
    Text hasResourceNum;

    [SerializeField]
    GameObject resourceImage;

    [SerializeField]
    Button modalClose;


    /// <summary>
    /// Currently selected unit, read by the decision handlers, the story button and DoScoutEffect;
    /// both decision handlers return early while it is null.
    /// </summary>
    private Unit scoutUnit;

    [SerializeField]
    Text textScoutRuby;

    [SerializeField]
    Text textScoutSmedal;

    [SerializeField]
    Text textRewordMedal;

    const string spriteSmedalName = "s_medal";
    const string spriteRubyName = "ruby";
    const string spriteKeyName = "key";

    /// <summary>
    /// Assigning a unit refreshes the whole detail panel, including the ruby and S medal cost
    /// labels, so callers set this after choosing a unit rather than writing the labels themselves.
    /// </summary>
    public Unit ScoutUnit
    {
        get
        {
            return scoutUnit;
        }
        set
        {
            scoutUnit = value;
            // The Model.Unit wrapper supplies the computed Attack and Hp, which are floored for
            // display, so 123.9 shows as 123.
            Model.Unit unit = new Model.Unit(value, 1);

            double attack = Math.Floor(unit.Attack);
            textAttack.text = attack.ToString();

            double hp = Math.Floor(unit.Hp);
            textHp.text = hp.ToString();

            textGrowth.text = scoutUnit.growthTypeName.ToString();
            textAttribution.text = scoutUnit.attributionName.ToString();
            textTactic.text = scoutUnit.tacticTypeName.ToString();
            textUnitname.text = scoutUnit.unitTypeName.ToString();
            tacticAttackTypeName.text = scoutUnit.tacticAttackTypeName.ToString();
            textArmType.text = scoutUnit.armTypeName.ToString();
            textRarity.text = scoutUnit.unitRarityName;

            //スカウトに必要なルビー数、Sメダル数
            this.textScoutRuby.text = GameUtils.GetRequiredScoutSRuby(scoutUnit.unitRarityId.Value).ToString();
            this.textScoutSmedal.text = GameUtils.GetRequiredScoutSmedal(scoutUnit.unitRarityId.Value).ToString();
        }
    }

    /// <summary>
    /// Large unit image found by the "IconUnit" tag in Awake; Load and the slot handlers load a
    /// full-size sprite into it.
    /// </summary>
    private GameObject iconUnit;

    /// <summary>
    /// Scroll view content found by the "ScrollViewContents" tag; its children are the grid rows,
    /// and each row's children are the unit slots.
    /// </summary>
    private GameObject contents;

    public GameObject buttonSmedalScoutDecision;

    public GameObject buttonRubyScoutDecision;

    public GameObject buttonReturn;

    public GameObject buttonHome;

    [SerializeField]
    GameObject CanvasModal;

    [SerializeField]
    Button ButtonModalClose;

    [SerializeField]
    GameObject ButtonModalCommit;

    [SerializeField]
    GameObject goCoin;

    /// <summary>
    /// Units offered for the current scoutType, refetched on every Load; its order decides row and
    /// slot placement.
    /// </summary>
    List<Unit> scoutUnits;
    /// <summary>
    /// Quest records per unit; a unit counts as unlocked for scouting only when some record has its
    /// unitId.
    /// </summary>
    List<UserQuest> userQuests;

    public GameObject IconKeySmedalScoutDecision;

    public GameObject IconKeyRubyScoutDecision;

    /// <summary>
    /// Kept across Loads, so a Load without parameters reuses the type chosen when the view was
    /// opened.
    /// </summary>
    UnitManager.ScoutType scoutType;

    /// <summary>
    /// Set in Awake for screens near 4:3; it makes Load use 7 slots per row and the iPad row prefab
    /// instead of 5 slots.
    /// </summary>
    bool resolution43;

    /// <summary>
    /// Backing field for User; the scout handlers change its balances in place and then assign User
    /// = user so the labels are refreshed.
    /// </summary>
    Entity.User user;

    /// <summary>
    /// The setter rewrites the held ruby and S medal labels; the ruby label uses GetTotalRuby, not
    /// the ruby field alone.
    /// </summary>
    public Entity.User User
    {
        get
        {
            return user;
        }
        set
        {
            user = value;
            textMyRuby.text = user.GetTotalRuby().ToString() + " 所持";
            textMySmedal.text = user.smedal.ToString() + " 所持";
        }
    }

    /// <summary>
    /// The first parameter, if any, is the scout type that Load casts to UnitManager.ScoutType.
    /// </summary>
    protected override void OnOpen(params object[] parameters)
    {
        GoogleAnalytics.Client.SendScreenHit(this.GetType().FullName);
        Load(parameters);
    }

    /// <summary>
    /// Shows the UI that OnSuspend hid before Load rebuilds the screen with the new parameters.
    /// </summary>
    protected override void OnResume(params object[] parameters)
    {
        ActiveUI(true);
        Load(parameters);
    }

    /// <summary>
    /// Hides the unit image, grid and preview while another view sits on top.
    /// </summary>
    protected override void OnSuspend()
    {
        ActiveUI(false);
    }

    /// <summary>
    /// The tagged objects and attackArea may be missing, so they are null-checked; the six text
    /// labels are assumed assigned and their parent rows are toggled so label and background hide
    /// together.
    /// </summary>
    void ActiveUI(bool active)
    {
        if (iconUnit != null)
        {
            iconUnit.SetActive(active);
        }

        if (contents != null)
        {
            contents.SetActive(active);
        }

        if (attackArea != null)
        {
            attackArea.SetActive(active);
        }

        textTactic.transform.parent.gameObject.SetActive(active);
        textArmType.transform.parent.gameObject.SetActive(active);
        textUnitname.transform.parent.gameObject.SetActive(active);
        textAttribution.transform.parent.gameObject.SetActive(active);
        textGrowth.transform.parent.gameObject.SetActive(active);
        textRarity.transform.parent.gameObject.SetActive(active);
    }

    //////////////////////////////////////////////////////////////////
    /// スカウトボタン無効化

    void SetActiveScout(bool active)
    {
        // The two decision buttons share one state: true lets them be pressed, and the key icons
        // take the opposite state so a locked unit shows keys.
        buttonSmedalScoutDecision.GetComponent<Button>().interactable = active;
        buttonRubyScoutDecision.GetComponent<Button>().interactable = active;

        // 鍵の表示/非表示
        IconKeySmedalScoutDecision.SetActive(!active);
        IconKeyRubyScoutDecision.SetActive(!active);
    }

    /// <summary>
    /// Blocks input while the screen is rebuilt and unblocks it on both exits: the early return for
    /// an empty list and the normal end.
    /// </summary>
    void Load(params object[] parameters)
    {
        GameUtils.SetActivationOfEventSystem(false);

        User = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
        this.userQuests = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserQuestsGroupByUnitId();

        GameObject content = null;
        List<GameObject> children = null;

        // Only an open or resume with parameters changes scoutType and restarts the BGM; the
        // Load() calls made after a scout pass none, so music and type carry over.
        if (parameters.Length > 0) {
            scoutType = (UnitManager.ScoutType)parameters [0];

            SingletonMonoBehaviourFast<AudioManager>.Instance.StopIntroAndLoopBGM();
            //スカウトタイプによってBGMも変更する
			if (scoutType == UnitManager.ScoutType.Normal)
			{
				SingletonMonoBehaviourFast<AudioManager>.Instance.PlayBGMLoop("bgm_gold_scout");
			}
			else
			{
				SingletonMonoBehaviourFast<AudioManager>.Instance.PlayBGMLoop("bgm_ruby_scout");
			}
        }

        // Refetched on every Load, so a unit scouted just before a reload no longer appears if
        // FindScoutUnits leaves it out.
        this.scoutUnits = SingletonMonoBehaviourFast<UnitManager>.Instance.FindScoutUnits(scoutType);

        // 子(ユニット情報ユニット)の取得
        var c = 0;
        // Rows left from an earlier Load are reused when possible; the scout handlers clear
        // contents before reloading, so they usually start from an empty list.
        var unitsRecordListGo = GameObjectUtility.FindChildren(contents);

        // Slots per grid row: 5 normally and 7 on 4:3 screens, matching the two row prefabs added
        // below.
        int ipadOffsetPos = 5;

        if (resolution43)
        {
            ipadOffsetPos = 7;
        }
        
        // 余剰分のユニット情報ユニットを整理
        if (unitsRecordListGo.Count > 0)
        {
            // 横の列数を計算
            int columNums = 0;
            int overNum = 0;

            // Needed rows is the ceiling of units over slots per row; 12 units with 5 slots gives
            // 12 / 5 = 2 with remainder 2, so 3 rows.
            columNums = scoutUnits.Count / ipadOffsetPos;

            overNum = scoutUnits.Count % ipadOffsetPos;

            if (overNum != 0)
            {
                columNums += 1;
            }

            // 最低限必要なUnitRecordの数があるかどうか判定
            if (unitsRecordListGo.Count >= columNums)
            {
                // 余剰判定
                int overNo = unitsRecordListGo.Count - columNums;

                // After the loop this holds the smallest destroyed index, so lastIndex - 1 is the
                // last row kept; it stays 0 when nothing was destroyed.
                int lastIndex = 0;

                for (int index = 1; index <= overNo; index++)
                {
                    lastIndex = unitsRecordListGo.Count - index;
                    // Removes surplus rows from the end of the captured list; the later loop only
                    // indexes rows below columNums.
                    GameObjectUtility.Destroy(unitsRecordListGo[lastIndex]);
                }

                // Only when rows were trimmed and the last row is partial are its unused slots
                // hidden; with no rows destroyed this step is skipped.
                if (overNum != 0 && lastIndex > 0)
                {
                    // 最後の要素の内、余剰分を非表示に変更する。
                    var lastChildren = GameObjectUtility.FindChildren(unitsRecordListGo[lastIndex - 1]);

                    // Counts down from the last slot; with 5 slots and 2 units in the last row it
                    // hides children 4, 3 and 2 and stops at index 2.
                    for (int index = ipadOffsetPos; ipadOffsetPos - overNum <= index; index--)
                    {
                        lastChildren[index - 1].SetActive(false);
                    }
                }
            }
        }

        bool unitsExist = false;

        // Each unit fills one slot; a new row is fetched or created every ipadOffsetPos units.
        for (int i = 0; i < scoutUnits.Count; ++i)
        {
            // The first unit becomes the default selection, and its panel, lock state, big image
            // and reward label are set up once here.
            if (i == 0)
            {
                unitsExist = true;

                ScoutUnit = scoutUnits[i];

                //ユーザの獲得済であるかどうか
                if (userQuests.Count == 0)
                {
                    SetActiveScout(false);
                }
                else
                {
                    // Any runs at once, so reading the loop variable i inside this lambda sees the
                    // current unit.
                    bool b = userQuests.Any(u => u.unitId == scoutUnits[i].unitId);

                    if (b)
                    {
                        SetActiveScout(true);
                    }
                    else
                    {
                        SetActiveScout(false);
                    }
                }

                // The full-size image uses "unit_f_" plus a size chosen from the screen width plus
                // the unit id, and the bundle and asset share that name.
                string assetName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString () + "_" + ScoutUnit.unitId.ToString();
                string assetBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString () + "_" + ScoutUnit.unitId.ToString();
                SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetName, iconUnit);

                //部隊編成ユニット
                var partyUnitGoList = GameObjectUtility.FindChildren(attackArea);

                // Removes preview objects named "PartyUnit" left in attackArea by an earlier
                // selection before a new one is created at the end of Load.
                for (int index = 0; index < partyUnitGoList.Count; index++)
                {
                    if (partyUnitGoList[index].name.Equals("PartyUnit"))
                    {
                        GameObjectUtility.Destroy(partyUnitGoList[index]);
                    }
                }
                // The reward label shows 100 medals per rarity step, via CalcRewordMedal.
                this.textRewordMedal.text = CalcRewordMedal(scoutUnits[i].unitRarityId.Value).ToString();
            }

            // Slot within the current row; with 5 slots, unit 7 lands in row 1 (c was advanced to
            // 2 after that row was fetched) at slot 2.
            int contentsIndex = i % ipadOffsetPos;

            if (contentsIndex == 0)
            {
                // A new row prefab is added when no row exists at position c, either because
                // contents was empty or because the grid needs more rows than were kept.
                if (unitsRecordListGo.Count == 0 || unitsRecordListGo.ElementAtOrDefault(c) == null)
                {
                    if (resolution43)
                    {
                        content = GameObjectUtility.AddChild(contents, "Views/PartyOrganization/UnitsRecordForIpad", true);
                    }
                    else
                    {
                        content = GameObjectUtility.AddChild(contents, "Views/PartyOrganization/UnitsRecord", true);
                    }
                    
                    // Row names carry their index c, starting at 0.
                    content.name = "UnitsRecord_" + c.ToString();
                }
                else
                {
                    content = unitsRecordListGo [c];
                }
                
                // c advances once per row, so it is the count of rows used so far.
                c++;
                children = GameObjectUtility.FindChildren(content);
            }

            // 鍵の表示状態
            var go = GameObjectUtility.FindChild("IconKey", children [contentsIndex]);

            // With no quest records at all every slot shows its key; only a matching quest record
            // makes the slot button pressable and hides the key.
            if (userQuests.Count == 0)
            {
                go.SetActive(true);
            }
            else
            {
                bool b = userQuests.Any(u => u.unitId == scoutUnits[i].unitId);

                if (b)
                {
                    children[contentsIndex].GetComponent<Button>().interactable = true;
                    go.SetActive(false);
                }
                else
                {
                    go.SetActive(true);
                }
            }
            // sprite読み込み
            string assetName2 = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString () + "_" + scoutUnits [i].unitId.ToString();
            // Slot icons use the tile-size bundle ("unit_" prefix), unlike the full-size "unit_f_"
            // image of the detail panel.
            string assetBundleName2 = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString () + "_" + scoutUnits [i].unitId.ToString();
            var iconGo = GameObjectUtility.FindChild("Icon", children [contentsIndex]);
            SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName2, assetName2, iconGo);
            // 選択ボタン
            var sUnit = scoutUnits [i];
            // Reused rows keep listeners from earlier Loads, so they are removed before a new one
            // is added to stop one click from firing several handlers.
            var button = children [contentsIndex].GetComponent<Button>();
            button.onClick.RemoveAllListeners();

            // Slot click handler; it uses sUnit, a per-iteration copy, because the shared loop
            // variable i would have moved past this unit by the time the click runs.
            button.onClick.AddListener(delegate()
            {
                GameUtils.SetActivationOfEventSystem(false);

                bool hmm;
                if (userQuests.Count == 0)
                {
                    SetActiveScout(false);
                }
                else
                {
                    hmm = userQuests.Any(u => u.unitId == sUnit.unitId);
                    if (hmm)
                    {
                        SetActiveScout(true);
                    }
                    else
                    {
                        SetActiveScout(false);
                    }
                }

                // Clears the big image and makes it transparent so the previous unit does not show
                // while the new sprite loads.
                this.ResetImage(iconUnit.gameObject);
                // 大きいキャラアイコン
                string assetName3 = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString() + "_" + sUnit.unitId.ToString();
                // The bundle name equals the asset name, as in the initial load during Load.
                string assetBundleName3 = assetName3;
                SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName3, assetName3, iconUnit);
                // 再描画
                ScoutUnit = sUnit;

                // Built separately from the one in the ScoutUnit setter, because CreateBattleUnit
                // needs a Model.Unit instance.
                Model.Unit unit = new Model.Unit(sUnit, 1);

                //部隊編成ユニット
                var partyUnitGoList = GameObjectUtility.FindChildren(attackArea);

                // Removes the previous preview so only the newly selected unit's battle figure
                // remains in attackArea.
                for (int index = 0; index < partyUnitGoList.Count; index++)
                {
                    if (partyUnitGoList[index].name.Equals("PartyUnit"))
                    {
                        GameObjectUtility.Destroy(partyUnitGoList[index]);
                    }
                }
                //ユニット描画
                GameObject battleUnitGo = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(attackArea, unit, sUnit.unitId.ToString(), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas", 94, true);
                // Scale 0.54 here differs from the 0.7 used for the preview built at the end of
                // Load.
                battleUnitGo.GetComponent<RectTransform>().localScale = new Vector3(0.54f, 0.54f, 0f);
                GameObject unitBaseGo = GameObjectUtility.FindChild("UnitBase", battleUnitGo);
                GameObject unitGO = GameObjectUtility.FindChild("Unit", unitBaseGo);
                string assetName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString () + "_" + sUnit.unitId.ToString();
                string assetBundleName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString () + "_" + sUnit.unitId.ToString();
                // Reads rarity from the Model.Unit rather than sUnit.unitRarityId, giving the same
                // reward rule as the first selection.
                this.textRewordMedal.text = CalcRewordMedal(unit.UnitRarityId).ToString();
                SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetName, unitGO);

                GameUtils.SetActivationOfEventSystem(true);
            });

            // Activates the slot, which also re-shows any slot hidden by the partial-row trim
            // earlier in the loop.
            children [contentsIndex].SetActive(true);
        }

        // An empty unit list means nothing is left to scout: the detail UI is hidden and a modal
        // offers the way home instead of building a preview.
        if (!unitsExist)
        {
            ActiveUI(false);
            // The listener is replaced, not added to, so repeated empty Loads leave one handler.
            this.buttonModalReturnHome.onClick.RemoveAllListeners();
            textModalTitle.text = "全て購入済みです";
            textModalInfo.text = "新キャラの登場まで\nしばらくお待ち下さい";
            this.buttonModalReturnHome.onClick.AddListener(() =>
            {
                SingletonMonoBehaviourFast<AudioManager>.Instance.StartIntroAndLoopBGM(3.41f,"op_intro", "op_main");
                ViewLoader.Instance.CleanLoad("HomeView");
                // The modal is hidden one frame after CleanLoad starts the home view rather than
                // right away.
                SingletonMonoBehaviourFast<CoroutineUtility>.Instance.WaitFramesAndExecute(1, delegate ()
                {
                    this.allGetModal.SetActive(false);
                });
            });
            allGetModal.SetActive(true);
            GameUtils.SetActivationOfEventSystem(true);
            return;
        }

        // ScoutUnit here is the first unit in the list, set during the loop's first pass, because
        // no slot click can run while Load has input blocked.
        string assetName4 = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString () + "_" + ScoutUnit.unitId.ToString();
        string assetBundleName4 = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString () + "_" + ScoutUnit.unitId.ToString();

        //ユニット描画
        GameObject battleUnitGo2 = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(attackArea, new Model.Unit(ScoutUnit, 1), ScoutUnit.unitId.ToString(), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas", 96, true);
        // The initial preview is drawn at 0.7 scale; a later slot click redraws it at 0.54.
        battleUnitGo2.GetComponent<RectTransform>().localScale = new Vector3(0.7f, 0.7f, 0f);
        GameObject unitBaseGo2 = GameObjectUtility.FindChild("UnitBase", battleUnitGo2);
        GameObject unitGO2 = GameObjectUtility.FindChild("Unit", unitBaseGo2);
        SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName4, assetName4, unitGO2);


        // Input comes back before the tutorial is added, so the tutorial can be used.
        GameUtils.SetActivationOfEventSystem(true);

        // チュートリアル
        int showTutorialFlg = PlayerPrefs.GetInt("SHOW_TUTORIAL_SCOUT", 0);

        // The tutorial appears only while the saved flag is 0; EndAction writes 1, so it stops
        // showing once a run completes.
        if (showTutorialFlg == 0)
        {
            GameObject tutorial = GameObjectUtility.AddChild(this.gameObject, "UI/Tutorial/TutorialController", true);  
            TutorialController tcs = tutorial.GetComponent<TutorialController>();  
            tcs.SetTutorials("Scout");  
            tcs.EndAction = () =>
            {
                PlayerPrefs.SetInt("SHOW_TUTORIAL_SCOUT", 1);
            };
        }
    }

    /// <summary>
    /// 報酬メダル数を算出する
    /// </summary>
    /// <param name="rarityId">レアリティID.</param>
    int CalcRewordMedal(int rarityId)
    {

        // Linear in rarity id: rarity 3 gives 300 medals; only the ruby scout adds this to
        // user.medal, while the label shows it for every selection.
        return 100 * rarityId;
    }

    /// <summary>
    /// Runs once, so every listener added here is registered a single time; handlers that must
    /// change per click clear and refill their own inner listeners.
    /// </summary>
    void Awake()
    {
        // Screen-space canvases tagged "CanvasScreenSpace" are bound to the main camera.
        foreach (var go in GameObject.FindGameObjectsWithTag("CanvasScreenSpace")) {
            go.GetComponent<Canvas>().worldCamera = Camera.main;
        }

        // Height over width; a 1536 by 2048 portrait screen gives 1.333, which falls inside the
        // 1.32 to 1.34 band treated as 4:3.
        float standard = (float)Screen.height / (float)Screen.width;

        //4;3のリソースだったら変更しておく
        if (standard > 1.32f && standard < 1.34f)
        {
            resolution43 = true;

            foreach (var go in GameObject.FindGameObjectsWithTag("CanvasScreenSpace"))
            {
                // 4:3 screens get a reference resolution of 852 by 1136 in place of the scaler's
                // default one.
                go.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new Vector2(852f, 1136f);
            }
        }


        // The scout effect starts hidden with its animator off; DoScoutEffect turns both on.
        animScout = scoutEffect.GetComponent<Animator>();
        animScout.enabled = false;
        this.scoutEffect.SetActive(false);
        // Tapping the effect hides it and stops its animator; DoScoutEffect blocks this tap until
        // its animation loop ends.
        scoutEffect.GetComponent<Button>().onClick.AddListener(
            delegate() {
                animScout.enabled = false;
                this.scoutEffect.SetActive(false);
            }
        );

        // These lookups run once; ActiveUI and Load null-check the results.
        iconUnit = GameObject.FindGameObjectWithTag("IconUnit");
        contents = GameObject.FindGameObjectWithTag("ScrollViewContents");

        // Both close controls share one handler that hides the confirmation modal with a cancel
        // sound.
        this.ButtonModalClose.onClick.AddListener(OnButtonModalClose);
        modalClose.onClick.AddListener(OnButtonModalClose);

        // Replays the scout tutorial on request without touching the saved tutorial flag.
        infoButton.onClick.AddListener(() =>
        {
            GameObject tutorial = GameObjectUtility.AddChild(this.gameObject, "UI/Tutorial/TutorialController", true);  
            TutorialController tcs = tutorial.GetComponent<TutorialController>();  
            tcs.SetTutorials("Scout");
        });

        // Shows the selected unit's name and description; it reads scoutUnit, which Load sets
        // before input is enabled.
        characterStoryButton.onClick.AddListener(() =>
        {
            SingletonMonoBehaviourFast<TipManager>.Instance.CreateTip(this.gameObject, scoutUnit.unitTypeName, scoutUnit.description);
        });

        // S medal scout: locked units get a message, too few medals opens the shortage modal
        // offering rubies, and enough medals opens the confirmation modal.
        buttonSmedalScoutDecision.GetComponent<Button>().onClick.AddListener(
            delegate()
            {
                //ユニットが選択されていなかったら終了
                if (this.scoutUnit == null)
                {
                    return;
                }

                // Input is blocked while the modal content is rebuilt and unblocked at the end of
                // this handler; each commit listener blocks again on its own.
                GameUtils.SetActivationOfEventSystem(false);

                // Re-registered on every press so the info button carries exactly one listener.
                infoModalButton.onClick.RemoveAllListeners();
                infoModalButton.onClick.AddListener(delegate() {
                    SingletonMonoBehaviourFast<TipManager>.Instance.CreateTip(this.gameObject, 24);
                });

                //モーダルの追加情報をリセット
                ButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();

                // Cost depends only on rarity; the same GetRequiredScoutSmedal value is shown in
                // the panel label set by ScoutUnit.
                var scoutUnitRarityId = scoutUnit.unitRarityId.Value;
                var requiredScoutSmedal = GameUtils.GetRequiredScoutSmedal(scoutUnitRarityId);
                // A null quest record marks the unit as not yet unlocked; SetActiveScout normally
                // keeps this button disabled for such units.
                var userQuest = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserQuest(scoutUnit.unitId.Value);


                // 未勝利キャラ
                if (userQuest == null)
                {
                    // 勝利していないユニットが選択されています
                    textModalInfo.text = "未勝利キャラです";
                    // In this branch the commit button is disabled and the coin icon shows a key;
                    // CanvasModal is activated only in the branch with enough medals.
                    ButtonModalCommit.GetComponent<Button>().interactable = false;
                    GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteKeyName, spriteKeyName);
                }
                else
                {
                    // Sメダル不足
                    if (user.smedal.HasValue && user.smedal.Value < requiredScoutSmedal)
                    {
                        // The shortage path has the coin icon show rubies, since the missing
                        // medals are paid in rubies.
                        GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteRubyName, spriteRubyName);

                        // Only the missing medals are converted: with 30 required and 10 held, 20
                        // medals' worth of rubies is charged.
                        var ruby = GameUtils.ExchangeSmedalToRuby(requiredScoutSmedal - user.smedal.Value);
                        this.modalShortageSmedal.gameObject.SetActive(true);
                        // The count passed here is nullable subtraction, so it renders empty if
                        // smedal has no value.
                        this.modalShortageSmedal.SetShortageMedalText((requiredScoutSmedal - user.smedal).ToString(), scoutUnit.unitTypeName);
                        this.modalShortageSmedal.SetResources(user.smedal.Value, user.GetTotalRuby(), ruby);

                        // The shortage modal is reused, so its OK listener is cleared before
                        // adding one bound to this unit and price.
                        this.modalShortageSmedal.okButton.onClick.RemoveAllListeners();
                        this.modalShortageSmedal.okButton.interactable = true;
                        this.modalShortageSmedal.okButton.onClick.AddListener(
                            delegate()
                            {
                                GameUtils.SetActivationOfEventSystem(false);
                                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");

                                // The ruby check is repeated at click time; too few rubies sends
                                // the player to the store with "ScoutView" as the return target.
                                if (this.User.GetTotalRuby() < ruby)
                                {
                                    this.modalShortageSmedal.gameObject.SetActive(false);
                                    ViewLoader.Instance.CleanLoad("StoreView", new object[] { "ScoutView" });
                                }
                                else
                                {
                                    // CreateUserUnit reports success; balances change and the save
                                    // runs only when it returns true.
                                    bool check = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateUserUnit(scoutUnit.unitId.Value);

                                    if (check)
                                    {
                                        // Every held medal goes toward the scout, and the
                                        // converted remainder is taken from rubies.
                                        user.smedal = 0;

                                        // Free rubies are used first, then purchased ones: a price
                                        // of 50 with 30 free rubies sets ruby to 0 and takes 20
                                        // from purchasedRuby.
                                        if (user.ruby.HasValue && user.ruby.Value < ruby)
                                        {
                                            ruby -= user.ruby.Value;
                                            user.ruby = 0;
                                            user.purchasedRuby -= ruby;
                                        }
                                        else
                                        {
                                            user.ruby -= ruby;
                                        }

                                        // マイナス補正
                                        if (user.ruby.HasValue && user.ruby.Value < 0)
                                        {
                                            // Clamps both ruby counts at zero so a balance below
                                            // the price never saves as negative.
                                            user.ruby = 0;
                                        }

                                        if (user.purchasedRuby.HasValue && user.purchasedRuby.Value < 0)
                                        {
                                            user.purchasedRuby = 0;
                                        }

                                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_ruby_scout");
                                        // Saves the updated balances before User = user refreshes
                                        // the labels.
                                        SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUser(user);
                                        User = user;
                                    }

                                    // From here the modal closes, the screen is cleared, the
                                    // effect plays and the view reloads whether or not
                                    // CreateUserUnit succeeded.
                                    this.modalShortageSmedal.gameObject.SetActive(false);

                                    // Clearing all rows makes the following Load build the grid
                                    // from fresh prefabs.
                                    GameObjectUtility.DestoryChildren(contents);
                                    //ユニット情報更新
                                    this.ResetImage(iconUnit.gameObject);
                                    //部隊編成ユニット
                                    var partyUnitGoList = GameObjectUtility.FindChildren(attackArea);
                                    for (int index = 0; index < partyUnitGoList.Count; index++)
                                    {
                                        if (partyUnitGoList[index].name.Equals("PartyUnit"))
                                        {
                                            GameObjectUtility.Destroy(partyUnitGoList[index]);
                                        }
                                    }
                                    // The effect coroutine starts before Load; Load replaces
                                    // scoutUnit, which the effect reads for its image and name in
                                    // the same call, so the scouted unit is shown.
                                    this.StartCoroutine(DoScoutEffect());

                                    SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Scout", "ruby", 1);

                                    // Called without parameters, so scoutType and the BGM stay as
                                    // they were.
                                    this.Load();
                                }
                                
                                GameUtils.SetActivationOfEventSystem(true);
                            }
                        );
                    }
                    else
                    {
                        // Sメダルで確定/ダイアログ表示
                        textModalInfo.text = "Sメダルを使ってスカウトしますか？";
                        GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteSmedalName, spriteSmedalName);
                        requiredResource.text = "消費Sメダル";
                        // Required and held counts are shown side by side; held medals are read
                        // from user, which Load refreshed.
                        requiredResourceNum.text = GameUtils.GetRequiredScoutSmedal(scoutUnit.unitRarityId.Value) + "個";
                        hasResource.text = "所持Sメダル";
                        hasResourceNum.text = user.smedal + "個";

                        // スカウトボタンの制御
                        ButtonModalCommit.GetComponent<Button>().interactable = true;
                        // Commit for the medal path; this handler cleared the commit listeners
                        // first, so only this one runs.
                        ButtonModalCommit.GetComponent<Button>().onClick.AddListener(
                            () =>
                            {
                                GameUtils.SetActivationOfEventSystem(false);
                                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");

                                // ユーザーユニット、ユーザークエストを作成
                                bool check = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateUserUnit(scoutUnit.unitId.Value);

                                // Medals are deducted only when the unit was created; the modal
                                // still closes and the view reloads either way.
                                if (check)
                                {
                                    // 所持メダルから減らす
                                    user.smedal -= GameUtils.GetRequiredScoutSmedal(scoutUnit.unitRarityId.Value);

                                    // マイナス補正
                                    if (user.smedal.HasValue && user.smedal.Value < 0)
                                    {
                                        // A result below zero is stored as 0.
                                        user.smedal = 0;
                                    }

                                    // Saves before the sound and label refresh so the stored
                                    // balance matches what is shown.
                                    SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUser(user);
                                    SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_gold_scout");
                                    User = user;
                                }

                                //スカウトモーダル消去
                                CanvasModal.SetActive(false);

                                // 内容をアップデート
                                GameObjectUtility.DestoryChildren(contents);
                                // ユニット情報更新
                                ResetImage(iconUnit.gameObject);
                                // 部隊編成ユニット
                                var partyUnitGoList = GameObjectUtility.FindChildren(attackArea);

                                for (int index = 0; index < partyUnitGoList.Count; index++)
                                {
                                    if (partyUnitGoList[index].name.Equals("PartyUnit"))
                                    {
                                        GameObjectUtility.Destroy(partyUnitGoList[index]);
                                    }
                                }

                                // Counts one medal scout for analytics before the effect and
                                // reload.
                                SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Scout", "smedal", 1);
                                StartCoroutine(DoScoutEffect());
                                // The reload rebuilds the grid and resets the selection to the
                                // first unit listed.
                                Load();
                            }
                        );

                        textModalTitle.text = "スカウト";
                        // The modal is shown only after its text and commit listener are ready.
                        CanvasModal.SetActive(true);

                        // The modal canvas goes on the "DynamicUI" sorting layer.
                        CanvasModal.GetComponent<Canvas>().sortingLayerName = "DynamicUI";
                    }
                }

                // Unblocks input after the modal or shortage dialog is set up; the locked branch
                // also ends here.
                GameUtils.SetActivationOfEventSystem(true);
            }
        );

        // Ruby scout: locked units get a message, too few rubies offers the store, and enough
        // rubies opens a confirmation that also grants reward medals.
        buttonRubyScoutDecision.GetComponent<Button>().onClick.AddListener(
            delegate()
            {
                //ユニットが選択されていなかったら終了
                if (this.scoutUnit == null)
                {
                    return;
                }

                GameUtils.SetActivationOfEventSystem(false);

                //モーダルの追加情報をリセット
                ButtonModalCommit.GetComponent<Button>().onClick.RemoveAllListeners();

                infoModalButton.onClick.RemoveAllListeners();
                infoModalButton.onClick.AddListener(delegate() {
                    SingletonMonoBehaviourFast<TipManager>.Instance.CreateTip(this.gameObject, 24);
                });


                // Local cost captured by the commit listener below, which recomputes it before
                // use.
                var consumedRuby = GameUtils.GetRequiredScoutSRuby(scoutUnit.unitRarityId.Value);
                // As in the medal path, a null quest record means the unit is still locked.
                var userQuest = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserQuest(scoutUnit.unitId.Value);

                if (userQuest == null)
                {
                    // 勝利していないユニットが選択されています
                    textModalInfo.text = "未勝利キャラです";
                    // The locked branch disables commit but, unlike the medal path, still opens
                    // CanvasModal at the end of this handler.
                    ButtonModalCommit.GetComponent<Button>().interactable = false;
                }
                else if (User.GetTotalRuby() < consumedRuby)
                {
                    // Compares against the total of free and purchased rubies from GetTotalRuby.
                    GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteRubyName, spriteRubyName);
                    textModalInfo.text = "ルビーが足りません。\n購入しますか？";
                    requiredResource.text = "消費ルビー";
                    hasResource.text = "所持ルビー";
                    requiredResourceNum.text = GameUtils.GetRequiredScoutSRuby(scoutUnit.unitRarityId.Value).ToString() + "個";
                    hasResourceNum.text = User.GetTotalRuby().ToString() + "個";
                    // スカウトボタンの制御

                    ButtonModalCommit.GetComponent<Button>().interactable = true;
                    // Commit here only closes the modal and opens the store, with "ScoutView"
                    // passed so the store can return.
                    ButtonModalCommit.GetComponent<Button>().onClick.AddListener(
                        () =>
                        {
                            GameUtils.SetActivationOfEventSystem(false);
                            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
                            // The modal is hidden before CleanLoad switches views.
                            CanvasModal.SetActive(false);
                            // 購入画面の表示
                            ViewLoader.Instance.CleanLoad("StoreView", new object[] { "ScoutView" });
                        }
                    );
                }
                else
                {
                    // ルビーで確定/ダイアログ表示
                    textModalInfo.text = "ルビーを使ってスカウトしますか？";
                    GameUtils.ChangeSprite(goCoin, "Sprites/" + spriteRubyName, spriteRubyName);
                    requiredResource.text = "消費ルビー";
                    hasResource.text = "所持ルビー";
                    requiredResourceNum.text = GameUtils.GetRequiredScoutSRuby(scoutUnit.unitRarityId.Value) + "個";
                    hasResourceNum.text = User.GetTotalRuby().ToString() + "個";

                    // スカウトボタンの制御
                    ButtonModalCommit.GetComponent<Button>().interactable = true;
                    // Commit for an affordable ruby scout.
                    ButtonModalCommit.GetComponent<Button>().onClick.AddListener(
                        () =>
                        {
                            // Input stays blocked through the save, effect start and reload; Load
                            // unblocks it at its end.
                            GameUtils.SetActivationOfEventSystem(false);
                            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");

                            // ユーザーユニット、ユーザークエストを作成
                            bool check = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateUserUnit(scoutUnit.unitId.Value);

                            // Currency, reward and effect happen only on success; the cleanup and
                            // reload below run either way.
                            if (check)
                            {
                                // Resets the captured cost each run, because the split below
                                // lowers consumedRuby when free rubies fall short.
                                consumedRuby = GameUtils.GetRequiredScoutSRuby(scoutUnit.unitRarityId.Value);

                                // 所持ルビーから減らす
                                if (user.ruby.HasValue && user.ruby.Value < consumedRuby)
                                {
                                    // With a price of 40 and 25 free rubies, free rubies drop to 0
                                    // and the remaining 15 comes from purchasedRuby.
                                    consumedRuby -= user.ruby.Value;
                                    user.ruby = 0;
                                    user.purchasedRuby -= consumedRuby;
                                }
                                else
                                {
                                    user.ruby -= consumedRuby;
                                }

                                // マイナス補正
                                if (user.ruby.HasValue && user.ruby.Value < 0)
                                {
                                    user.ruby = 0;
                                }

                                if (user.purchasedRuby.HasValue && user.purchasedRuby.Value < 0)
                                {
                                    user.purchasedRuby = 0;
                                }

                                // The ruby scout sound plays only after a successful creation.
                                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_ruby_scout");

                                // 報酬メダル獲得
                                this.user.medal = user.medal + CalcRewordMedal(scoutUnit.unitRarityId.Value);
                                // Saves the deducted rubies and the reward medals together.
                                SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUser(user);
                                User = user;

                                // Here the effect starts only on success, unlike the medal and
                                // shortage paths, which start it unconditionally.
                                StartCoroutine(DoScoutEffect());
                            }

                            //スカウトモーダル消去
                            CanvasModal.SetActive(false);

                            // 内容をアップデート
                            GameObjectUtility.DestoryChildren(contents);
                            // ユニット情報更新
                            ResetImage(iconUnit.gameObject);
                            // 部隊編成ユニット
                            var partyUnitGoList = GameObjectUtility.FindChildren(attackArea);
                            for (int index = 0; index < partyUnitGoList.Count; index++)
                            {
                                if (partyUnitGoList[index].name.Equals("PartyUnit"))
                                {
                                    GameObjectUtility.Destroy(partyUnitGoList[index]);
                                }
                            }

                            // Records a ruby scout for analytics; it runs even when creation
                            // failed.
                            SingletonMonoBehaviourFast<GoogleAnalyticsManager>.Instance.SendEvent(this.GetType().FullName, "Scout", "ruby", 1);
                            // Reload without parameters keeps the scout type and music.
                            Load();
                        }
                    );
                }

                // The modal is shown last, after its text and listener are in place.
                textModalTitle.text = "スカウト";
                CanvasModal.SetActive(true);

                CanvasModal.GetComponent<Canvas>().sortingLayerName = "DynamicUI";
                GameUtils.SetActivationOfEventSystem(true);
            }
        );

        // Back goes to the scout type selection and restarts the opening BGM.
        buttonReturn.GetComponent<Button>().onClick.AddListener(
            delegate()
            {
                GameUtils.SetActivationOfEventSystem(false);
                SingletonMonoBehaviourFast<AudioManager>.Instance.StartIntroAndLoopBGM(3.41f, "op_intro", "op_main");
                ViewLoader.Instance.CleanLoad("ScoutTypeView");
            }
        );

        // Home restarts the same opening BGM and clears to HomeView.
        buttonHome.GetComponent<Button>().onClick.AddListener(
            delegate()
            {
                GameUtils.SetActivationOfEventSystem(false);
                SingletonMonoBehaviourFast<AudioManager>.Instance.StartIntroAndLoopBGM(3.41f, "op_intro", "op_main");
                ViewLoader.Instance.CleanLoad("HomeView");
            }
        );

        // Cancel and close both just hide the shortage modal; nothing is charged.
        modalShortageSmedal.cancelButton.onClick.AddListener(() => 
        {
            this.modalShortageSmedal.gameObject.SetActive(false);
        });

        // Same behaviour as cancel, for the modal's close button.
        modalShortageSmedal.closeButton.onClick.AddListener(() => 
        {
            this.modalShortageSmedal.gameObject.SetActive(false);
        });

        // Opens the same tip (24) as the info buttons in the two decision handlers.
        modalShortageSmedal.infoButton.onClick.AddListener(() => 
        {
            SingletonMonoBehaviourFast<TipManager>.Instance.CreateTip(this.gameObject, 24);
        });
    }

    /// <summary>
    /// Public so it can be bound from the scene as well as from Awake.
    /// </summary>
    public void OnButtonModalClose()
    {
        // Input is blocked around the sound and hide.
        GameUtils.SetActivationOfEventSystem(false);
        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_cancel");
        CanvasModal.SetActive(false);
        GameUtils.SetActivationOfEventSystem(true);
    }

    /// <summary>
    /// 透過度を下げて表示画像をクリアする
    /// </summary>
    /// <param name="go">Go.</param>
    void ResetImage(GameObject go, float value = 0f)
    {
        // Objects without an Image are left unchanged.
        Image image = go.GetComponent<Image>();

        // Does nothing when the object has no Image.
        if (image == null)
        {
            return;
        }

        // Drops the sprite and sets alpha to value, 0 by default, so the image is invisible until
        // a new sprite is assigned.
        image.sprite = null;
        Color color = image.color;
        color.a = value;
        image.color = color;
    }


    /// <summary>
    /// ユニットが決定した場合のFxを描画する
    /// </summary>
    void CreateScoutFx()
    {
        // ガチャエフェクトを生成
        SingletonMonoBehaviourFast<FxManager>.Instance.CreateEffect("FxScout", new Vector3(0, 0.5F, 0), transform);

    }

    /// <summary>
    /// スカウトエフェクトを実行する
    /// </summary>
    /// <returns>The scout effect.</returns>
    IEnumerator DoScoutEffect()
    {
        // エフェクト表示中はタッチを無効化
        scoutEffect.GetComponent<Button>().interactable = false;

        //ユニットのタイトル画像設定
        string assetName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString () + "_" + scoutUnit.unitId.ToString();
        // Coroutine that shows scoutUnit's full image and name over the screen, plays the start
        // animation, waits for the ScoutEffect state to finish, then lets a tap on the effect
        // close it through the listener added in Awake.
        string assetBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString () + "_" + scoutUnit.unitId.ToString();
        // The effect image uses the same "unit_f_" full-size naming as the detail panel.
        SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetName, unitEffect);
        //ユニットの名前設定
        unitTitle.GetComponent<Text>().text = scoutUnit.unitTypeName;    

        //エフェクト表示開始
        scoutEffect.SetActive(true);
        // The animator is enabled before playing because Awake and the tap handler leave it
        // disabled.
        this.animScout.enabled = true;
        // Layer -1 with normalized time 0 restarts the start state from its first frame even if it
        // played before.
        this.animScout.Play("ScoutEffectStart", -1, 0f);

        // 演出のわりとはじめくらい
        yield return new WaitForSeconds(0.2f);
        // Waits 0.2 seconds plus 10 frames so the animator can move into the ScoutEffect state
        // before the loop checks for it; if the state name differs then, the loop does not run.
        yield return WaitFrame(10);

        // 演出終了待ちループ (比較名は手動で追記すること！アニメーションレイヤー変更時も同様)
        while (animScout.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.ScoutEffect"))
        {
            // Checks once per frame; the loop ends when the state changes or the ScoutEffect clip
            // reaches normalized time 1.
            yield return null;

            // Normalized time 1 means one full pass of the state, so a looping clip is also cut
            // off after its first pass.
            if (animScout.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0F)
            {
                break;  // ループ終了
            }
        }

        // エフェクト表示中はタッチを無効化を取り消す
        scoutEffect.GetComponent<Button>().interactable = true;

        // The coroutine ends one frame after the button is re-enabled; the effect stays on screen
        // until tapped.
        yield return null;
    }

    /// <summary>
    /// Yields count frames; yielded from DoScoutEffect, Unity runs it to the end before the caller
    /// resumes.
    /// </summary>
    IEnumerator WaitFrame(int count)
    {
        // A count of 0 or less returns at once without waiting a frame.
        for (int index = 0; index < count; index++)
        {
            yield return null;
        }
    }
}
