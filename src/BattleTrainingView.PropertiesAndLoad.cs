/*
 * Runs the training battle screen: it shows the counters, builds both sides' units when the view
 * opens, and drives the tutorial video prompt. Each counter property stores its value and writes
 * it straight into a UI Text. Some find their Text object by tag on first use, and the two
 * sum-combo setters also pass the new total to GutsUpFromCombo. Awake runs once to wire the
 * buttons and cache animators and child objects. OnOpen and OnResume both call Load, which reads
 * the positional parameters, creates the units, resets every counter through its setter, scans the
 * field and hands control to the tutorial. The menu, tip and surrender handlers first ask
 * CheckEventActivation and do nothing while it reports the screen busy.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Model;

/// <summary>
/// Implements the battle training view.
/// </summary>
public partial class BattleTrainingView : View {

    #region 値の確認
    /// <summary>
    /// Gets or sets the remaining turn number.
    /// </summary>
    /// <value>The remaining turn number.</value>
    public int RemainingTurnNumber {
        get {
            return this.remainingTurnNumber;
        }
        set {
            this.remainingTurnNumber = value;
            // The tag search runs only while the cached reference is null, so only the first
            // assignment pays for the scene lookup. The scene must hold an object tagged
            // RemainingTurnNum that has a Text component.
            if (this.remainingTurnNumObj == null) {
                this.remainingTurnNumObj = GameObject.FindGameObjectWithTag("RemainingTurnNum");
            }
            this.remainingTurnNumObj.GetComponent<Text>().text = value.ToString();
        }
    }

    /// <summary>
    /// Gets or sets the max combo number.
    /// </summary>
    /// <value>The max combo number.</value>
    public int MaxComboNumber {
        get {
            return this.maxComboNumber;
        }
        set {
            this.maxComboNumber = value;
            // Unlike the turn counter, there is no lazy lookup here, so MaxComboNum must already
            // refer to an object with a Text before Load assigns 0 to this property.
            this.MaxComboNum.GetComponent<Text>().text = value.ToString();
        }
    }

    /// <summary>
    /// Gets or sets the max enemy combo number.
    /// </summary>
    /// <value>The max enemy combo number.</value>
    public int MaxEnemyComboNumber {
        get {
            return this.maxEnemyComboNumber;
        }
        set {
            this.maxEnemyComboNumber = value;
            this.MaxEnemyComboNum.GetComponent<Text>().text = value.ToString();
        }
    }

    /// <summary>
    /// Gets or sets the sum combo number.
    /// </summary>
    /// <value>The sum combo number.</value>
    public int SumComboNumber {
        get {
            return this.sumComboNumber;
        }
        set {
            this.sumComboNumber = value;
            this.sumComboNum.GetComponent<Text>().text = value.ToString();
            // Every assignment runs the party-side guts update, including the zero resets in Awake
            // and Load, because the setter passes the new running total together with true.
            this.GutsUpFromCombo(this.sumComboNumber, true);
        }
    }

    /// <summary>
    /// Gets or sets the sum enemy combo number.
    /// </summary>
    /// <value>The sum enemy combo number.</value>
    public int SumEnemyComboNumber {
        get {
            return this.sumEnemyComboNumber;
        }
        set {
            this.sumEnemyComboNumber = value;
            this.sumEnemyComboNum.GetComponent<Text>().text = value.ToString();
            // This mirrors the party setter but passes false, so GutsUpFromCombo works on the
            // enemy side.
            this.GutsUpFromCombo(this.sumEnemyComboNumber, false);
        }
    }

    /// <summary>
    /// Gets or sets the diff combo number.
    /// </summary>
    /// <value>The diff combo number.</value>
    public int DiffComboNumber {
        get {
            return this.diffComboNumber;
        }
        set {
            this.diffComboNumber = value;
            if (this.diffComboNum == null) {
                this.diffComboNum = GameObject.FindGameObjectWithTag("DiffComboNum");
            }
            this.diffComboNum.GetComponent<Text>().text = value.ToString();
        }
    }

    /// <summary>
    /// Gets or sets the diff enemy combo number.
    /// </summary>
    /// <value>The diff enemy combo number.</value>
    public int DiffEnemyComboNumber {
        get {
            return this.diffEnemyComboNumber;
        }
        set {
            this.diffEnemyComboNumber = value;
            if (this.diffEnemyComboNum == null) {
                this.diffEnemyComboNum = GameObject.FindGameObjectWithTag("DiffEnemyComboNum");
            }
            this.diffEnemyComboNum.GetComponent<Text>().text = value.ToString();
        }
    }

    /// <summary>
    /// Sets the diff guts number.
    /// </summary>
    /// <param name="globalGutsNum">Global guts number.</param>
    /// <param name="sumcombo">Sumcombo.</param>
    /// <param name="isParty">If set to <c>true</c> is party.</param>
    private void SetDiffGutsNum(int globalGutsNum, int sumcombo, bool isParty) {
        // The combo total needed for the next guts level is the triangular number (g+1)(g+2)/2.
        // For g = 1 that is 2*3/2 = 3, and for g = 2 it is 3*4/2 = 6.
        int nextTotalGuts = (((globalGutsNum + 1) * (globalGutsNum + 2)) / 2);

        // This is how much combo is still missing. For example, guts 2 with a sum of 4 gives 6 - 4
        // = 2.
        int nextGuts = nextTotalGuts - sumcombo;

        // If the total is already past the threshold, the difference is negative and the displayed
        // value is left unchanged. A difference of exactly zero is still shown.
        if (nextGuts >= 0) {
            if (isParty) {
                this.DiffComboNumber = nextGuts;
            }
            else {
                this.DiffEnemyComboNumber = nextGuts;
            }
        }
    }

    /// <summary>
    /// Gets or sets the name of the Guts up effect.
    /// </summary>
    /// <value>The name of the Guts up effect.</value>
    private string GutsUpEffectName {
        get {
            return gutsUpEffectName;
        }
        set {
            gutsUpEffectName = value;
            // There is no lazy lookup, so gutsUpEffectNameObj must be assigned before the first
            // set. The same holds for the other effect and tactic label setters below.
            gutsUpEffectNameObj.GetComponent<Text>().text = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the guts up effect sub.
    /// </summary>
    /// <value>The name of the guts up effect sub.</value>
    private string GutsUpEffectSubName {
        get {
            return gutsUpEffectSubName;
        }
        set {
            gutsUpEffectSubName = value;
            gutsUpEffectSubNameObj.GetComponent<Text>().text = value;
        }
    }


    /// <summary>
    /// Gets or sets the name of the tactic type.
    /// </summary>
    /// <value>The name of the tactic type.</value>
    private string TacticTypeName {
        get {
            return tacticTypeName;
        }
        set {
            tacticTypeName = value;
            tacticTypeNameObj.GetComponent<Text>().text = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the tactic attack type.
    /// </summary>
    /// <value>The name of the tactic attack type.</value>
    private string TacticAttackTypeName {
        get {
            return tacticAttackTypeName;
        }
        set {
            tacticAttackTypeName = value;
            tacticAttackTypeNameObj.GetComponent<Text>().text = value;
        }
    }
    #endregion

    /// <summary>
    /// Checks the event activation.
    /// </summary>
    /// <returns><c>true</c>, if event activation was checked, <c>false</c> otherwise.</returns>
    private bool CheckEventActivation() {
        // A true result means the screen is busy and the caller should ignore the press. That
        // happens while either unit-event enumerator is running, when either side has no units, or
        // when no turns remain. Before Load fills the unit dictionaries, every guarded button is
        // therefore ignored.
        if (UnitEventEnumerator != null ||
            UnLockHoldUnitEnumerator != null ||
            this.enemyUnits.Count <= 0 ||
            this.partyUnits.Count <= 0 ||
            RemainingTurnNumber <= 0) {
            // UIイベント実施中
            return true;
        }

        return false;
    }


    // Use this for initialization
    void Awake() {
        // The ratio is height divided by width. A 2048x1536 portrait screen gives about 1.333,
        // which falls inside the 4:3 window checked below.
        float aspectRatio = (float)Screen.height / (float)Screen.width;
        GameObject tiles = GameObject.FindGameObjectWithTag("Tiles");
        GameObject grid = GameObject.FindGameObjectWithTag("Grid");
        Bases = GameObject.FindGameObjectWithTag("Base");
        BaseTiles = GameObject.FindGameObjectWithTag("BaseTiles");
        BoxCut = GameObject.FindGameObjectWithTag("BoxCut");

        // Every screen-space canvas is bound to the main camera. The two named ones are also
        // cached for later use, for example as the parent of the tutorial arrow.
        GameObject[] canvases = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
        foreach (GameObject c in canvases) {
            c.GetComponent<Canvas>().worldCamera = Camera.main;

            if (c.name.Equals("FrontCanvas")) {
                frontCanvas = c;
            }
            else if (c.name.Equals("GameCanvas")) {
                gameCanvas = c;
            }
        }

        // 4:3の画面
        if (aspectRatio > 1.32f && aspectRatio < 1.34f) {
            // Only a ratio strictly between 1.32 and 1.34 switches to this layout; any other ratio
            // keeps the field defaults. Here 72 tiles in rows of 8 give 9 rows, and the tile tags
            // run from T_0 to T_71.
            tileNum = 72;
            tileWidthNum = 8;
            tileStartX = -371f;
            // Load places party unit N on partyTiles[N], so this list must have at least as many
            // entries as there are party units; this one has four.
            partyTiles = new string[] { "T_9", "T_14", "T_57", "T_62" };
            flickTile = "T_44";
            flickTile2 = "T_51";
            gerarubaTile = "T_43";
            gerarubaTile2 = "T_36";
            gerarubaTile3 = "T_9";
            resolution43 = true;
        }

        // The array is sized after the layout branch so its length matches the tileNum chosen.
        // Load fills it.
        tilePositions = new Vector3[tileNum];

        // 戦術ボタン
        btnBattleMenu.GetComponent<Button>().onClick.AddListener(() => {
            if (this.CheckEventActivation()) {
                return;
            }

            Block = true;
            GameUtils.SetActivationOfEventSystem(false);

            boxMenu.SetActive(true);

            GameUtils.SetActivationOfEventSystem(true);
        });

        // 降参閉じる
        btnStopClose.GetComponent<Button>().onClick.AddListener(() => {
            if (this.CheckEventActivation()) {
                return;
            }

            GameUtils.SetActivationOfEventSystem(false);

            boxBattleStop.SetActive(false);
            GameUtils.SetActivationOfEventSystem(true);
        });

        // メニュー閉じる
        btnMenuClose.GetComponent<Button>().onClick.AddListener(() => {
            if (this.CheckEventActivation()) {
                return;
            }

            GameUtils.SetActivationOfEventSystem(false);

            boxMenu.SetActive(false);
            GameUtils.SetActivationOfEventSystem(true);

            // Block is cleared only after the menu is hidden, which releases the lock taken when
            // the menu was opened.
            Block = false;
        });

        // 備考ボタン
        btnBattleTips.GetComponent<Button>().onClick.AddListener(() => {
            if (this.CheckEventActivation()) {
                return;
            }


            Block = true;
            GameUtils.SetActivationOfEventSystem(false);

            // Block stays true after this returns. The callback hides boxMenu when the tip modal
            // invokes it.
            SingletonMonoBehaviourFast<TipManager>.Instance.CreateTipModal(gameObject, 4, false, "Battle", () => {
                boxMenu.SetActive(false);
            });

            GameUtils.SetActivationOfEventSystem(true);
        });

        // 備考ボタン（戦技）
        btnBattleSkillTips.GetComponent<Button>().onClick.AddListener(() => {
            if (this.CheckEventActivation()) {
                return;
            }

            Block = true;
            GameUtils.SetActivationOfEventSystem(false);

            // Unlike the general tips handler, this modal gets no callback, so nothing is hidden
            // when it closes.
            SingletonMonoBehaviourFast<TipManager>.Instance.CreateTipModal(gameObject, 5, false, string.Empty, null);

            GameUtils.SetActivationOfEventSystem(true);
        });

        // 降参ボタン
        btnBattleStop.GetComponent<Button>().onClick.AddListener(() => {
            if (this.CheckEventActivation()) {
                return;
            }

            Block = true;
            GameUtils.SetActivationOfEventSystem(false);

            boxBattleStop.SetActive(true);

            GameUtils.SetActivationOfEventSystem(true);
        });

        // Both home buttons skip CheckEventActivation, so they respond even while unit events run
        // or no turns remain.
        btnBattleEndHome.GetComponent<Button>().onClick.AddListener(LoadHomeView);
        btnReturnHome.GetComponent<Button>().onClick.AddListener(LoadHomeView);

        btnBattleEndHome.SetActive(false);
        boxBattleStop.SetActive(false);

        animBattleResult = boxResult.GetComponent<Animator>();
        animTactic = BoxTactic.GetComponent<Animator>();
        animGutsUp = BoxGutsUp.GetComponent<Animator>();

        // GetComponent also works on an inactive object, so the combo Animator can be fetched
        // after the box is hidden.
        BoxCombo.SetActive(false);
        animCombo = BoxCombo.GetComponent<Animator>();

        // Children are matched by exact name. A missing child leaves its field unassigned, and any
        // other child name is ignored. The wave and turn loops below follow the same rule.
        foreach (var comboChild in GameObjectUtility.FindChildren(BoxCombo)) {
            if (comboChild.name == "ComboL") {
                ComboL = comboChild;
            }
            else if (comboChild.name == "ComboC") {
                ComboC = comboChild;
            }
            else if (comboChild.name == "ComboR") {
                ComboR = comboChild;
            }
            else if (comboChild.name == "ComboC_2_0") {
                ComboC_2_0 = comboChild;
            }
            else if (comboChild.name == "ComboC_2_1") {
                ComboC_2_1 = comboChild;
            }
        }

        animWave = BoxWave.GetComponent<Animator>();

        foreach (var waveChild in GameObjectUtility.FindChildren(BoxWave)) {
            if (waveChild.name == "WaveL") {
                WaveL = waveChild;
            }
            else if (waveChild.name == "WaveC") {
                WaveC = waveChild;
            }
            else if (waveChild.name == "WaveR") {
                WaveR = waveChild;
            }
            else if (waveChild.name == "WaveC_2_0") {
                WaveC_2_0 = waveChild;
            }
            else if (waveChild.name == "WaveC_2_1") {
                WaveC_2_1 = waveChild;
            }
        }

        animTurn = BoxTurn.GetComponent<Animator>();
        foreach (var turnChild in GameObjectUtility.FindChildren(BoxTurn)) {
            if (turnChild.name == "TurnL") {
                TurnL = turnChild;
            }
            else if (turnChild.name == "TurnC") {
                TurnC = turnChild;
            }
            else if (turnChild.name == "TurnR") {
                TurnR = turnChild;
            }
            else if (turnChild.name == "TurnC_2_0") {
                TurnC_2_0 = turnChild;
            }
            else if (turnChild.name == "TurnC_2_1") {
                TurnC_2_1 = turnChild;
            }
        }

        partyLeaderIcon = GameObject.FindGameObjectWithTag("PartyLeaderIcon");
        enemyLeaderIcon = GameObject.FindGameObjectWithTag("EnemyLeaderIcon");

        // These go through the setters so the labels read 0 and the guts update runs once before
        // the first Load.
        SumComboNumber = 0;
        SumEnemyComboNumber = 0;

        youtube = new YoutubeVideo();
    }

    // ビュー表示時
    protected override void OnOpen(params object[] parameters) {
        // The screen hit is sent only on first open; OnResume goes straight to Load.
        GoogleAnalytics.Client.SendScreenHit( this.GetType().FullName );

        Load(parameters);
    }

    // ビュー再表示時
    protected override void OnResume(params object[] parameters) {
        Load(parameters);
    }

    // ビュー非表示時
    protected override void OnSuspend() {
    }

    /// <summary>
    /// Loads the specified parameters.
    /// パラメータ
    /// </summary>
    /// <param name="parameters">Parameters.</param>
    private void Load(params object[] parameters) {

        // Input stays off for the whole of Load and is switched back on only at its last line. An
        // exception in between leaves the event system disabled.
        GameUtils.SetActivationOfEventSystem(false);
        // questUnits is keyed by this sort order, so 1 selects the first wave and Load creates the
        // enemies from that entry.
        this.currentSortOrder = 1;
        this.RemainingTurnNumber = this.maxTurnNumber;
        Application.targetFrameRate = Config.GAME_FRAMERATE;

        // Layout of the parameters: [0] quest level, [1] enemy quest unit id, [2] party
        // List<Unit>, [3] waves Dictionary<int, List<Unit>>, [4] leader unit id and an optional
        // [5] tutorial flag. A wrong type throws InvalidCastException, and fewer than five entries
        // throws IndexOutOfRangeException.
        this.questLevel = (int)parameters[0];
        this.questUnitId = (int)parameters[1];
        List<Unit> partyModelUnits = (List<Unit>)parameters[2];
        this.questUnits = (Dictionary<int, List<Unit>>)parameters[3];
        this.leaderUnitId = (int)parameters[4];

        if (parameters.Count() > 5) {
            this.isTutorial = (bool)parameters[5];
        }
        // The bundle name is built as "unit_" plus the size key for the screen width plus "_" plus
        // the id, so leader 12 gives "unit_<size>_12". The same string is later used as both the
        // bundle and asset name.
        leaderUnitAssetBundle = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + this.leaderUnitId.ToString();

        var enemyUnitAssetBundle = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + this.questUnitId.ToString();

        // 敵のUnit情報を取得
        CreateBattleEnemyUnit(this.questUnits[this.currentSortOrder]);
        // The counter shows one less than the number of waves, so three waves display 2.
        this.Wave = this.questUnits.Count() - 1;

        int partyUnitCount = 0;

        // パーティのUnit情報を取得
        foreach (var modelUnit in partyModelUnits) {
            // A fresh GUID is the shared key for this unit in every per-unit dictionary filled
            // below. The Add calls throw on a duplicate key, and fresh GUIDs keep keys distinct.
            string battleUnitId = Guid.NewGuid().ToString();

            Debug.Log(modelUnit.UnitTypeName);

            // The tile is chosen by the party unit's position in the list, not by any field of the
            // unit.
            GameObject unitTile = GameObject.FindGameObjectWithTag(partyTiles[partyUnitCount]);

            GameObject unit = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(unitTile,
                modelUnit,
                battleUnitId,
                BattleUnit.BattleUnitType.Party,
                "Views/Battle/PartyUnit",
                "StatusCanvas"
                );

            partyUnitCount++;

            this.partyUnits.Add(battleUnitId, unit);
            this.partyUnitsRanges.Add(battleUnitId, this.GetRangesByUnit(unit));

            // ターゲットマーカーの取得
            GameObject targetMark = GameObjectUtility.FindChild(this.gameObjTargetMark, unit);
            GameObject targetNum = GameObjectUtility.FindChild(this.gameObjTargetNum, targetMark);

            this.partyUnitsTargetMark.Add(battleUnitId, targetMark);
            this.partyUnitsTargetMarkNum.Add(battleUnitId, targetNum);

            // リーダーのみ枠を設定する
            GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unit);

            // Only leader units get the boss frame sprite; other units keep their default frame.
            if (modelUnit.Leader) {
                GameObject frame = GameObjectUtility.FindChild("Frame", unitBase);

                frame.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/party_boss_frame");
            }

            this.unitBases.Add(battleUnitId, unitBase);
            this.unitObjects.Add(battleUnitId, GameObjectUtility.FindChild(this.gameObjUnit, unitBase));

            // 各ユニットのスプライト変更
            GameObject unitObject = GameObjectUtility.FindChild(this.gameObjUnit, unitBase);

            // The sprite bundle comes from the unit id read back from the created BattleUnit
            // component.
            var unitAssetBundle = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + unit.GetComponent<BattleUnit>().Unit.UnitId.ToString();

            SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(unitAssetBundle, unitAssetBundle, unitObject);
        }

        // The leader icon is loaded by a coroutine that retries frame by frame, while Load
        // continues immediately.
        StartCoroutine(this.LoadLeaderUnit());

        //　敵リーダーのスプライト変更      
        SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(enemyUnitAssetBundle, enemyUnitAssetBundle, enemyLeaderIcon);

        // Enemy sprites are loaded in a coroutine, so Load does not wait for them.
        StartCoroutine(this.ChangeUnitSpriteFromAssetBundle(this.enemyUnits));

        Block = false;

        // gutsNumをリセットしてゲージ表示を変更
        GameObject[] gutsNumObjects = GameObject.FindGameObjectsWithTag("GutsNum");

        foreach (GameObject g in gutsNumObjects) {
            // This "1" matches the EnemyGutsNum and PartyGutsNum values of 1 set a few lines
            // below.
            g.GetComponent<Text>().text = "1";
        }

        this.DropRuby = 0;
        this.DropGold = 0;
        this.DropMedal = 0;
        this.DropFood = 0;
        this.DropSmedal = 0;
        // Every reset goes through its setter, so the labels refresh. The two sum resets also run
        // GutsUpFromCombo for each side.
        this.TacticNum = 1;
        this.EnemyGutsNum = 1;
        this.PartyGutsNum = 1;
        this.SumComboNumber = 0;
        this.SumEnemyComboNumber = 0;
        this.MaxComboNumber = 0;
        this.MaxEnemyComboNumber = 0;

        // その他ステータス
        linkedMaterial = Resources.Load("Materials/Water_02") as Material;

        // 戦術GameObjectの生成
        tacticUnit = GameObjectUtility.AddChild(GameObject.FindGameObjectWithTag(tacticTile), pathPrefabTacticUnit);

        // The tactic unit is parked far outside the field until it is needed; circle is cached
        // from its children.
        tacticUnit.transform.position = new Vector3(9999, 0f, 0f);
        circle = GameObjectUtility.FindChild("circle", tacticUnit);

        // A value of 3 equals SetDiffGutsNum's result for guts level 1 with zero combo: (2*3)/2 -
        // 0 = 3.
        this.DiffComboNumber = 3;
        this.DiffEnemyComboNumber = 3;

        // バフデバフスキャン
        this.ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        this.ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);

        StartCoroutine(this.SetTargetNumIE(clashedPartyUnits, GetLinkedUnitsWithClash(clashedPartyUnits, partyUnits, true)));
        StartCoroutine(this.SetTargetNumIE(clashedEnemyUnits, GetLinkedUnitsWithClash(clashedEnemyUnits, enemyUnits, true)));

        // ひとつのタイルの距離を取得
        GameObject tileRight = GameObject.FindGameObjectWithTag("T_5");
        GameObject tileLeft = GameObject.FindGameObjectWithTag("T_4");
        tileDistance = tileRight.transform.position.x - tileLeft.transform.position.x;
        tileHalfDistance = tileDistance / 2;

        // タイル座標保存
        for (int i = 0; i < tileNum; i++) {
            GameObject tile = GameObject.FindGameObjectWithTag("T_" + i);
            tilePositions[i] = tile.transform.position;
        }

        SwitchRange(BattleUnit.BattleUnitType.All);

        SingletonMonoBehaviourFast<AudioManager>.Instance.StartIntroAndLoopBGM(11.3f, "bgm_battle_01_intro", "bgm_battle_01_main");

        // Both assignments go through the Block setter, and Block ends Load as true. The tutorial
        // end action releases it.
        Block = false;
        Block = true;

        // チュートリアル
        GameObject tutorialControllerObj = GameObjectUtility.AddChild(gameObject, "UI/Tutorial/TutorialController");
        // These lists are built from the dictionary values. The framework does not specify
        // Dictionary enumeration order, and the indexing below needs at least four party units and
        // one enemy.
        this.partyUnitList = this.partyUnits.Values.ToList();
        this.enemyUnitList = this.enemyUnits.Values.ToList();

        TutorialController tutorialController = tutorialControllerObj.GetComponent<TutorialController>();

        // The end action locks input and disables the battle menu button. It adds a second
        // tutorial controller and clears Block, then after 0.3 s wires and shows the move-tutorial
        // video modal. The modal's buttons are wired before it is shown.
        tutorialController.EndAction = () => {
            // This writes the backing field directly, bypassing the Block property.
            block = true;
            btnBattleMenu.GetComponent<Button>().enabled = false;
            btnBattleMenu.GetComponent<Button>().interactable = false;

            GameObjectUtility.AddChild(gameObject, "UI/Tutorial/TutorialController");

            Block = false;

            SingletonMonoBehaviourFast<CoroutineUtility>.Instance.WaitAndExecute(0.3f, () => {
                CheckPosition(-1);
                // The markers, balloon and hand arrow are created only from the cancel button's
                // end action, after the player declines the video.
                SetButtonTutorialURL(urlTutorialMove, () => {
                    GameObjectUtility.AddChild(partyUnitList[0], "UI/BlueSq");
                    GameObject tutorialBalloon = CreateBalloon(enemyUnitList[0]);

                    string arrowPath = "UI/Tutorial/TrainingHandArrow";
                    // The 4:3 layout uses the prefab variant whose path carries the iPad suffix.
                    if (resolution43) {
                        arrowPath += "iPad";
                    }
                    tutorialMoveArrow = GameObjectUtility.AddChild(GameObject.Find("FrontCanvas"), arrowPath);
                    GameObjectUtility.AddChild(GameObject.FindGameObjectWithTag(flickTile), "UI/RedSq");

                    // The balloon arrow is mirrored vertically and moved so that it points in the
                    // other direction.
                    tutorialBalloon.transform.FindChild("arrow").transform.localScale = new Vector3(1f, -1f, 1f);
                    tutorialBalloon.transform.FindChild("arrow").transform.localPosition = new Vector3(-150f, 150f, 0f);
                });
                movieModal.SetActive(true);
            });
        };

        tutorialController.SetTutorials("BattleScene");

        // Two party units get their attack ranges rotated and the first enemy's Hp is set. The
        // field is then scanned again so link and clash state reflects these changes.
        RotateAttackRange(partyUnitList[0], 0f, 0f, 180f);
        RotateAttackRange(partyUnitList[3], 0f, 0f, 90f);

        enemyUnitList[0].GetComponent<BattleUnit>().Hp = 10f;
        this.ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        this.ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);

        GameUtils.SetActivationOfEventSystem(true);
    }

    #region ロードイベント
    /// <summary>
    /// Sets the button tutorial URL.
    /// </summary>
    /// <param name="URL">URL.</param>
    private void SetButtonTutorialURL(string URL, UnityEngine.Events.UnityAction EndAction = null) {
        // This only wires the modal buttons; callers show movieModal themselves.
        // RemoveAllListeners keeps handlers from piling up when the method is called again.
        // EndAction is called only from the cancel handler.
        movieTitle.text = "動画を見ますか？";
        block = true;

        movieOKButton.onClick.RemoveAllListeners();
        movieOKButton.onClick.AddListener(() => {
        StartCoroutine(WaitMovieEnd(URL, EndAction));
        });

        movieCancelButton.onClick.RemoveAllListeners();
        movieCancelButton.onClick.AddListener(() => {
            movieModal.SetActive(false);
            block = false;
            btnBattleMenu.GetComponent<Button>().enabled = true;
            btnBattleMenu.GetComponent<Button>().interactable = true;

            if (EndAction != null) {
                EndAction();
            }
        });
    }

    /// <summary>
    /// Waits the end of the movie.
    /// </summary>
    /// <returns>The movie end.</returns>
    /// <param name="URL">URL.</param>
    private IEnumerator WaitMovieEnd(string URL, UnityEngine.Events.UnityAction EndAction = null) {
        // Both buttons stay disabled until the load finishes. The info text is saved so it can be
        // put back after a successful load.
        movieTitle.text = "ロード中";

        string defaultText = movieInfo.text;
        movieOKButton.interactable = false;
        movieCancelButton.interactable = false;

        yield return StartCoroutine(youtube.LoadVideo(URL));

        // This waits one more frame after the load before the result is checked.
        yield return 0;
        // A null error counts as success. Any error replaces the info text with a connection
        // message.
        if (youtube.error == null) {
            movieTitle.text = "もう一度見ますか？";
            movieInfo.text = defaultText;
        }
        else {
            movieTitle.text = "通信エラー";
            movieInfo.text = "通信環境の良いところで\nお試しください";
        }
        movieOKButton.interactable = true;
        movieCancelButton.interactable = true;

    }

    private IEnumerator LoadLeaderUnit() {
        // The sprite change is retried once per frame until the Image has a sprite. Only then is
        // the icon enabled and shown.
        while (partyLeaderIcon.GetComponent<Image>().sprite == null) {
            SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(this.leaderUnitAssetBundle, this.leaderUnitAssetBundle, partyLeaderIcon);
            yield return null;
        }
        // ローディング完了時に表示する
        partyLeaderIcon.GetComponent<Image>().enabled = true;
        partyLeaderIcon.SetActive(true);
    }

    /// <summary>
    /// Creates the battle enemy units.
    /// </summary>
    /// <returns>The battle enemy units.</returns>
    /// <param name="enemyQuestUnits">Enemy quest units.</param>
    private IEnumerator CreateBattleEnemyUnitIE(List<Unit> enemyQuestUnits) {
        // count is used only to put the first enemy on gerarubaTile2; every later enemy goes to
        // gerarubaTile3.
        int count = 0;

        foreach (Unit enemyModelUnit in enemyQuestUnits) {
            string battleUnitId = Guid.NewGuid().ToString();

            GetRandTileNoChildInTile();

            // 1体目のみ別のタイルに配置する
            string tile = count == 0 ? gerarubaTile2 : gerarubaTile3;
            count++;

            // トレーニング用に弱体化
            enemyModelUnit.Hp /= 2f;
            enemyModelUnit.Attack /= 2f;

            GameObject enemyUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(GameObject.FindGameObjectWithTag(tile),
                enemyModelUnit,
                battleUnitId,
                BattleUnit.BattleUnitType.Enemy,
                "Views/Battle/EnemyUnit",
                "EnemyStatusCanvas"
                );

            this.enemyUnits.Add(battleUnitId, enemyUnit);
            this.enemyUnitsRanges.Add(battleUnitId, this.GetRangesByUnit(enemyUnit));

            // ターゲットマーカーの取得
            GameObject targetMark = GameObjectUtility.FindChild(this.gameObjTargetMark, enemyUnit);
            GameObject targetNum = GameObjectUtility.FindChild(this.gameObjTargetNum, targetMark);

            this.enemyUnitsTargetMark.Add(battleUnitId, targetMark);
            this.enemyUnitsTargetMarkNum.Add(battleUnitId, targetNum);

            // リーダーのみ枠を設定する
            GameObject unitBase = GameObjectUtility.FindChild("UnitBase", enemyUnit);

            if (enemyModelUnit.Leader) {
                GameObject frame = GameObjectUtility.FindChild("Frame", unitBase);

                frame.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/enemy_boss_frame");
            }

            this.unitBases.Add(battleUnitId, unitBase);
            this.unitObjects.Add(battleUnitId, GameObjectUtility.FindChild(this.gameObjUnit, unitBase));
        }

        // The coroutine ends only after the sprites of every enemy unit have been loaded.
        yield return StartCoroutine(this.ChangeUnitSpriteFromAssetBundle(this.enemyUnits));
    }

    /// <summary>
    /// Waves the and turn effect.
    /// </summary>
    /// <returns>The and turn effect.</returns>
    /// <param name="currentSortOrder">Current sort order.</param>
    /// <param name="turn">Turn.</param>
    private IEnumerator WaveAndTurnEffect(int currentSortOrder, int turn) {
        // wave
        StartCoroutine(WaveEffect(currentSortOrder));

        // The turn effect starts one second after the wave effect. Neither one is awaited, so this
        // coroutine finishes right after starting the turn effect.
        yield return new WaitForSeconds(1.0F);

        // turn
        StartCoroutine(TurnEffect(turn));
    }

    /// <summary>
    /// Gets or sets the number of the wave.
    /// </summary>
    /// <value>The number of the wave.</value>
    public int Wave {
        get {
            return wave;
        }
        set {
            wave = value;
            if (this.waveNumObj == null) {
                this.waveNumObj = GameObject.FindGameObjectWithTag("WaveNum");
            }
            this.waveNumObj.GetComponent<Text>().text = value.ToString();
        }
    }


    /// <summary>
    /// Gets or sets the drop ruby.
    /// </summary>
    /// <value>The drop ruby.</value>
    public int DropRuby {
        get {
            return dropRuby;
        }
        set {
            dropRuby = value;
            if (this.dropRubyObj == null) {
                this.dropRubyObj = GameObject.FindGameObjectWithTag("DropRuby");
            }
            // This shows the stored field, which at this point equals value. The other drop
            // setters follow the same pattern.
            this.dropRubyObj.GetComponent<Text>().text = dropRuby.ToString();
        }
    }

    /// <summary>
    /// Gets or sets the drop gold.
    /// </summary>
    /// <value>The drop gold.</value>
    public int DropGold {
        get {
            return dropGold;
        }
        set {
            dropGold = value;
            if (this.dropGoldObj == null) {
                this.dropGoldObj = GameObject.FindGameObjectWithTag("DropGold");
            }
            this.dropGoldObj.GetComponent<Text>().text = dropGold.ToString();
        }
    }

    /// <summary>
    /// Gets or sets the drop medal.
    /// </summary>
    /// <value>The drop medal.</value>
    public int DropMedal {
        get {
            return dropMedal;
        }
        set {
            dropMedal = value;
            if (this.dropMedalObj == null) {
                this.dropMedalObj = GameObject.FindGameObjectWithTag("DropMedal");
            }
            this.dropMedalObj.GetComponent<Text>().text = dropMedal.ToString();
        }
    }
    #endregion

    /// <summary>
    /// Clears the tiles.
    /// </summary>
    private void ClearTiles() {
        for (int i = 0; i < tileNum; i++) {
            // タイルを取得
            GameObject tile = GameObject.FindGameObjectWithTag("T_" + i);

            // The child list is collected first and then destroyed, so the loop runs over a fixed
            // list.
            List<GameObject> tiles = GameObjectUtility.FindChildren(tile);

            for (int j = 0; j < tiles.Count; j++) {
                GameObjectUtility.Destroy(tiles[j]);
            }
        }
    }

    /// <summary>
    /// Gets or sets the tactic number.
    /// </summary>
    /// <value>The tactic number.</value>
    private int TacticNum {
        get {
            return this.tacticNum;
        }
        set {
            this.tacticNum = value;
            if (this.tacticNumObj == null) {
                this.tacticNumObj = GameObject.FindGameObjectWithTag("GlobalTacticNum");
            }

            Text component = this.tacticNumObj.GetComponent<Text>();

            component.text = value.ToString();
        }
    }

    /// <summary>
    /// Creates the balloon.
    /// </summary>
    /// <returns>The balloon.</returns>
    /// <param name="go">Parent game object.</param>
    private GameObject CreateBalloon(GameObject go) {
        // The balloon is stored in a field, and the close handler reads that field when clicked.
        // It hides whichever balloon was created last. The text object is found by a scene-wide
        // tag rather than under this balloon.
        balloon = GameObjectUtility.AddChild(go, "UI/Balloon");
        balloon.GetComponent<RectTransform>().localPosition = new Vector3(150f, -220f, 0f);
        balloonText = GameObject.FindGameObjectWithTag("BalloonText");

        balloonText.GetComponent<Text>().text =
            "では早速実戦じゃ。\n\nキャラを移動させて赤い枠内に移動し\n攻撃範囲を敵に合わせるのじゃ";
        balloonCloseButton = GameObjectUtility.FindChild("BalloonCloseButton", balloon);
        balloonCloseButton.GetComponent<Button>().onClick.AddListener(() => {
            balloon.SetActive(false);
        });

        return balloon;
    }
}
