/*
 * Handles touch input and per-unit state for a scripted training battle on a 6 by 9 tile board;
 * this part of the partial class holds the fields and the touch, hold and time-bar logic. Touch
 * turns the pointer into a world point and ignores taps outside the board. It then lets the
 * current tutorial step (training) accept only its chosen unit, and some steps move training on to
 * the next step. A tap on a party tile makes it the held tile: InitHoldTile caches its child
 * objects in the hold* fields, which the time-bar and line helpers read later. StartTimeBar counts
 * down five seconds and then runs UnLockHoldUnit; HideTimeBar and StopAllBattleCoroutine cancel
 * the countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class BattleTrainingView : View
{
    /* 画面要素 */

    private Dictionary<BattleTrainingView.TileSide, bool> nextTileInfo = new Dictionary<BattleTrainingView.TileSide, bool>();
    /// <summary>
    /// Of these, only btnBattleMenu is used here: Touch makes its Button non-interactable as soon
    /// as a party unit is grabbed.
    /// </summary>
    public GameObject btnBattleMenu;
    public GameObject btnMenuClose;
    public GameObject btnBattleEndHome;
    public GameObject btnStopClose;
    public GameObject btnReturnHome;
    public GameObject boxBattleStop;
    public GameObject btnBattleStop;
    public GameObject btnBattleTips;
    public GameObject btnBattleSkillTips;
    public GameObject battleResult;
    public GameObject boxResult;
    public GameObject BoxWave;
    public GameObject boxMenu;

    // 味方ユニット
    private Dictionary<string, GameObject> partyUnits = new Dictionary<string, GameObject>();
    // 敵ユニット
    private Dictionary<string, GameObject> enemyUnits = new Dictionary<string, GameObject>();

    // 味方の攻撃範囲のマス
    private Dictionary<string, List<GameObject>> partyUnitsRanges = new Dictionary<string, List<GameObject>>();
    // 敵の攻撃範囲のマス
    private Dictionary<string, List<GameObject>> enemyUnitsRanges = new Dictionary<string, List<GameObject>>();

    // 味方キャラタップ後のターゲット（敵）
    private Dictionary<string, GameObject> partyUnitsTargetMark = new Dictionary<string, GameObject>();
    // 敵キャラタップ後のターゲット（味方）
    private Dictionary<string, GameObject> enemyUnitsTargetMark = new Dictionary<string, GameObject>();
    // 味方キャラタップ後の攻撃数
    private Dictionary<string, GameObject> partyUnitsTargetMarkNum = new Dictionary<string, GameObject>();
    // 敵キャラタップ後の攻撃数
    private Dictionary<string, GameObject> enemyUnitsTargetMarkNum = new Dictionary<string, GameObject>();

    // 味方キャラのユニット
    private Dictionary<string, GameObject> unitObjects = new Dictionary<string, GameObject>();
    // 味方キャラのユニットの基礎
    private Dictionary<string, GameObject> unitBases = new Dictionary<string, GameObject>();

    /* 定数 */
    public bool block = true;

    private readonly Color colorOfParty = new Color(255f / 255f, 255f / 248f, 0f, 255f / 255f);
    private readonly Color colorOfRecovery = new Color(136f / 255f, 255f / 255f, 30f / 255f, 255f / 255f);
    private readonly Color startLineColorOfParty = new Color(0f, 255f / 255f, 118f / 255f, 255f / 255f);
    private readonly Color endLineColorOfParty = new Color(0f, 213f / 255f, 1f, 255f / 255f);
    private readonly Color colorOfEnemy = new Color(135f / 255f, 0f, 1f, 255f / 255f);
    private readonly Color startLineColorOfEnemy = new Color(1f, 0f, 0f, 255f / 255f);
    private readonly Color endLineColorOfEnemy = new Color(242f / 255f, 0f, 231f / 255f, 255f / 255f);

    private readonly Color tacticColor = Color.red;
    private readonly Color transparency = new Color(255f / 255f, 255f / 255f, 255f / 255f, 0f);

    private readonly float pressedTime = 1.0f;
    /// <summary>
    /// Distance in front of the camera that Touch passes as the z of the screen point, so
    /// ScreenToWorldPoint unprojects onto a plane at that depth.
    /// </summary>
    private readonly float z = 100f;
    private readonly string spritesRootPath = "Sprites";
    private readonly string spritesUnitPath = "Sprites/ab";
    private readonly string noLinkedPartyTile = "tile_range_3";
    private readonly string noLinkedEnemyTile = "tile_range_4";
    /// <summary>
    /// InitHoldTile loads this sprite as "Sprites/" plus this name and puts it on the grabbed
    /// unit's attack range.
    /// </summary>
    private readonly string spriteTile6 = "tile_range_6";
    private readonly string spriteTile5 = "tile_range_5";
    private readonly string linkedPartyTile = "tile_range_8";
    private readonly string linkedEnemyTile = "tile_range_7";
    private readonly string spriteTile2 = "tile_range_2";
    private readonly string spriteTile1 = "tile_range_1";
    /// <summary>
    /// Tile colliders are tagged with names that begin with this prefix, and
    /// CheckOverlapPointCollider2D accepts only colliders whose tag starts with it.
    /// </summary>
    private readonly string tilePrefix = "T_";
    private readonly string gridPrefix = "G_";
    /// <summary>
    /// Name of the child under a tile that holds a party unit; Touch and InitHoldTile find the unit
    /// on a tile by this name.
    /// </summary>
    private readonly string gameObjPartyUnit = "PartyUnit";
    private readonly string gameObjEnemyUnit = "EnemyUnit";
    private readonly string gameObjAttackRange = "AttackRange";
    private readonly string gameObjAtrMark = "AtrMark";
    private readonly string gameObjUnit = "Unit";
    /// <summary>
    /// The time bar lives at PartyUnit/UnitBase/StatusCanvas/TimeBar, with TimeNum under it;
    /// InitHoldTile follows that chain.
    /// </summary>
    private readonly string gameObjTimeBar = "TimeBar";
    private readonly string gameObjTimeNum = "TimeNum";
    private readonly string gameObjTargetMark = "TargetMark";
    private readonly string gameObjTargetNum = "TargetNum";
    private readonly int maxTurnNumber = 99;
    private readonly string materialSpritesDefault = "Sprites-Default.mat";
    private readonly string shaderAdditive = "Mobile/Particles/Additive";
    private readonly string pathPrefabLine = "Views/Battle/Line";
    private readonly string pathPrefablinkedMark = "Views/Battle/LinkedMark";
    private readonly string pathPrefabDamage = "Views/Battle/Damage";
    private readonly string pathPrefabCutIn = "Views/Battle/CutIn";
    private readonly string pathPrefabThunder = "Views/Battle/Thunder";
    private readonly string pathPrefabTacticUnit = "Views/Battle/TacticUnit";
    private readonly string pathPrefabT_ = "Views/Battle/T_";
    private readonly string pathPrefabB_ = "Views/Battle/B_";
    private readonly string pathPrefabG_ = "Views/Battle/G_";
    private readonly string pathFxPrefab = "Fx/";

    /* データ */

    /* ユニットドラッグ中の位置と状態 */
    // マスを押下中のもの
    private GameObject holdTile;
    /// <summary>
    /// Touch calls UnSelectTile on this before it selects the new holdTile.
    /// </summary>
    private GameObject prevHoldTile;

    // マス名
    private string holdTacticTileName;
    /// <summary>
    /// Touch sets this to the same tile name as holdTacticTileName each time a unit is grabbed.
    /// </summary>
    private string prevTacticTileName;
    // X座標
    private float holdPosX;
    // Y座標
    private float holdPosY;
    /// <summary>
    /// Holds the raw mouse x and y, with z as the depth for unprojecting.
    /// </summary>
    private Vector3 touchPoint;
    // 押下開始からlongPressedのMethod名を調べるまでの時間
    private float pressedTimer = 0;
    // マスをタップした瞬間を真とする
    private bool isPressed = false;
    // ロングプレスと判定されたかどうか
    private bool isLongPressed = false;
    // ロングプレスのMethod名
    private string pressedTimerMethodName;

    // コルーチン
    private IEnumerator FadeInOutCoroutine;
    /// <summary>
    /// Kept so the running coroutines can be stopped later; StopAllBattleCoroutine and HideTimeBar
    /// stop them through these references.
    /// </summary>
    private IEnumerator PressedTimerCoroutine;
    private IEnumerator StartTimeBarCoroutine;
    private IEnumerator ComboCoroutine;

    // Startイベント全体に影響のあるフラグ
    private Collider2D[] colSet;
    private bool isLock = false;
    private bool isSamePos = false;
    private bool isDuringFlick = false;
    /// <summary>
    /// Set by InitHoldTile to the name of the tile that was grabbed.
    /// </summary>
    private string touchTileName;
    private bool isContactWithPartyUnit = false;


    private Dictionary<string, bool[]> linkedMarks = new Dictionary<string, bool[]>();
    /// <summary>
    /// Keyed like the unit dictionaries; SetActiveOfTargetMark writes the visible state of each
    /// unit's target mark here.
    /// </summary>
    private Dictionary<string, bool> targetMarks = new Dictionary<string, bool>();

    // 現在のマスのソートオーダー
    private int currentSortOrder = 1;
    private int turnCount = 0; // ターン経過数
    public GameObject BoxGutsUp;
    public GameObject BoxTactic;
    public GameObject BoxTurn;
    /// <summary>
    /// Touch hides this at the start of every tap that gets past the event check.
    /// </summary>
    public GameObject BoxCombo;

    private GameObject comboText; //加算テキスト
    private int comboCount = 0; //加算される前のコンボ

    private int maxComboNumber = 0; //現在までの自身のコンボ総数
    private int maxEnemyComboNumber = 0; //現在までの敵のコンボ総数

    public GameObject MaxComboNum;
    public GameObject MaxEnemyComboNum;

    /// <summary>
    /// Null at first; ScanBattleField fills both dictionaries through ref parameters.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> clashedPartyUnits = null;
    private Dictionary<GameObject, List<GameObject>> clashedEnemyUnits = null;

    private readonly string urlTutorialMove = "JOA8O80hLsY";
    private readonly string urlTutorialRotate = "H_NLcbb815I";
    private readonly string urlTutorialSkill = "A-zxjSsf7bo";

    private int remainingTurnNumber = 0; // 敵（残り）ターン数

    private int sumComboNumber;
    private int sumEnemyComboNumber;

    /// <summary>
    /// CheckOverlapPointCollider2D sets this true when an empty tile is tapped, and false on a
    /// button tap; Touch clears it once a unit tile is accepted.
    /// </summary>
    private bool onSwitchMode = false;
    // 両タップのモード切替え
    private Direction direction;
    // 味方キャラか敵キャラどちらを表示させるか判別
    private BattleUnit.BattleUnitType selectedUnitType;

    // 設定や環境
    // Canvas
    private GameObject frontCanvas;
    private GameObject BoxCut;
    private GameObject gameCanvas;
    private GameObject bFormation;
    private GameObject bTactic;
    private GameObject gutsUnitTmb;
    private GameObject tacticUnitTmb;


    private Dictionary<int, List<Model.Unit>> questUnits;

    // 画面が回転したかどうか
    private bool rotated = false;

    // 味方マスを押下中のもの
    private GameObject holdUnit;
    /// <summary>
    /// InitHoldTile fills all of these from the held tile's child chain; holdBattleUnit changes
    /// only when a PartyUnit child is found, so otherwise it keeps the previous unit.
    /// </summary>
    private GameObject holdUnitBase;
    private GameObject holdStatusCanvas;
    private GameObject holdTimeBar;
    private GameObject holdTimeNum;
    private GameObject holdAttackRange;
    private BattleUnit holdBattleUnit;
    /// <summary>
    /// Created under FrontCanvas when the ROTATE3 step moves on to CHAIN.
    /// </summary>
    private GameObject tutorialMoveArrow;
    // push button
    public GameObject movieModal;
    public Text movieInfo;
    public Text movieTitle;
    public Button movieOKButton;
    public Button movieCancelButton;

    /// <summary>
    /// True when the last tap fell more than 10 units outside the board bounds.
    /// </summary>
    private bool isOutside = false;
    /// <summary>
    /// Set true when a ROTATE1 tap hits a party unit other than partyUnitList[0], and false when
    /// the right unit is tapped.
    /// </summary>
    private bool isOutsideUnit = false;

    private int rotate = 1;

    private Color a1 = Color.red;
    private Color a2 = new Color(0, 160f / 255f, 1f, 1);
    private Color a3 = new Color(125f / 255f, 1f, 0, 1);
    private Color a4 = new Color(1f, 248f / 255f, 0, 1);
    private Color a5 = new Color(125f / 255f, 0, 1f, 1);
    private Color gutsColor = new Color(33f / 255f, 255f / 255f, 208f / 255f);
    private Color enemyLinkedUnitBaseColor = new Color(1f, 0f, 79f / 255f);
    private Color linkedPartyUnitBaseColor = new Color(79f / 255f, 219f / 255f, 1f, 1f);
    private Color linkedEnemyUnitBaseColor = new Color(1f, 40f / 255f, 40f / 255f, 1f);
    private Color enemyUnitBaseColor = new Color(56f / 255f, 56f / 255f, 56f / 255f, 1f);
    private Color partyLinkedUnitBaseColor = new Color(0f, 1f, 192f / 255f);

    // マスの総数
    private int tileNum = 54;
    // マスの横の数
    private int tileWidthNum = 6;
    // マスの縦
    private int tileHeightNum = 9;
    // 最初の配置座標
    private float tileStartX = -265;
    private float tileStartY = 423f;

    // 味方はこのマスにしか配置できないっていうマス
    private string[] partyTiles = new string[] { "T_7", "T_10", "T_49", "T_46" };
    // 合体攻撃で起こるかもしれないマス
    private string flickTile = "T_33";
    /// <summary>
    /// flickTile and flickTile2 are looked up with FindGameObjectWithTag, so the target tiles must
    /// carry tags equal to these names.
    /// </summary>
    private string flickTile2 = "T_38";

    private string tacticTile = "T_0";
    private string gerarubaTile = "T_32";
    private string gerarubaTile2 = "T_27";
    private string gerarubaTile3 = "T_7";

    private bool turnZeroFirstFlag = false;
    /// <summary>
    /// Set in the MOVE and CHAIN steps to the world position of the unit the player must move next.
    /// </summary>
    private Vector3 startPos;
    private GameObject startTile;

    /// <summary>
    /// Non-null only while UnLockHoldUnit is running, so StartTimeBar does not start a second
    /// unlock.
    /// </summary>
    private IEnumerator UnLockHoldUnitEnumerator;

    private int flickCount = 0;

    private bool isChangedSort = false;

    /// <summary>
    /// Current tutorial step; Touch gates taps on it and moves it along ROTATE3 to CHAIN, MOVE to
    /// FLICK, and CHAIN to FLICK2.
    /// </summary>
    private Training training = BattleTrainingView.Training.MOVE;

    private bool isFlagAfterDoubleTap = false;

    private IEnumerator UnitEventEnumerator;

    private int comboTextCount = 0;

    private int endCount = 0;

    private int rotatedCount = 0;

    private bool battleEnd = false;


    private int comboTotalNum;

    private GameObject partyGutsNumObj;
    private GameObject tacticNumObj;
    private GameObject enemyGutsNumObj;

    private int partyGutsNum;
    private int enemyGutsNum;

    private Animator animBattleResult;
    private Animator animTactic;
    private Animator animGutsUp;
    private Animator animCombo;
    private Animator animWave;
    private Animator animTurn;

    private GameObject tacticTmb;

    public GameObject sumComboNum;

    private GameObject remainingTurnNumObj;


    private Material linkedMaterial;

    private GameObject Bases;
    private GameObject BaseTiles;

    private GameObject ComboL;
    private GameObject ComboC;
    private GameObject ComboR;
    private GameObject ComboC_2_0;
    private GameObject ComboC_2_1;
    private GameObject WaveL;
    private GameObject WaveC;
    private GameObject WaveR;
    private GameObject WaveC_2_0;
    private GameObject WaveC_2_1;
    private GameObject TurnL;
    private GameObject TurnC;
    private GameObject TurnR;
    private GameObject TurnC_2_0;
    private GameObject TurnC_2_1;

    public GameObject gutsUpEffectNameObj;
    private string gutsUpEffectName;
    public GameObject gutsUpEffectSubNameObj;
    private string gutsUpEffectSubName;
    public GameObject gutsUpUnitObj;
    public GameObject tacticEffectUnitObj;
    public GameObject tacticTypeNameObj;
    public GameObject tacticAttackTypeNameObj;
    private string tacticTypeName;
    private string tacticAttackTypeName;

    /// <summary>
    /// When true, Touch loads the tutorial arrow prefab with the "iPad" suffix.
    /// </summary>
    private bool resolution43;
    private YoutubeVideo youtube;
    private int questLevel;
    private int questUnitId;
    private int leaderUnitId;
    private int tacticNum;
    private bool isTutorial;
    private string leaderUnitAssetBundle;

    public GameObject balloonCloseButton;

    /// <summary>
    /// The tutorial steps pick units by index 0 and 2, so the list must hold at least three party
    /// units.
    /// </summary>
    private List<GameObject> partyUnitList;
    private List<GameObject> enemyUnitList;

    private GameObject balloon;
    private GameObject balloonText;

    private int diffComboNumber;
    private int diffEnemyComboNumber;

    private GameObject enemyLeaderIcon;
    private GameObject partyLeaderIcon;

    public GameObject sumEnemyComboNum;
    private GameObject globalEnemyGutsNum;
    private GameObject diffEnemyComboNum;
    private GameObject waveNumObj;

    private GameObject diffComboNum;

    private GameObject circle;

    public GameObject dropRubyObj;
    public GameObject dropGoldObj;
    public GameObject dropMedalObj;
    public GameObject dropSmedalObj;
    public GameObject dropFoodObj;

    private int dropGold;
    private int dropRuby;
    private int dropMedal;
    private int dropSmedal;
    private int dropFood;

    private int wave;

    /// <summary>
    /// Eight messages, numbered 0 to 7 in the inline comments; any index used must stay inside that
    /// range.
    /// </summary>
    private string[] endText = new string[]
    {
        /*0*/ "攻撃範囲が味方キャラ、\nまたは味方キャラの攻撃範囲、\nまたは敵キャラにつながるとラインができるぞ。\n\n敵キャラにつながるとそのターンは攻撃になるのじゃ。\n\nスワイプして敵と味方に攻撃範囲を重ねるのじゃ。",
        /*1*/ "敵キャラにつながったキャラに味方キャラがつながった状態、\n\nまたは味方キャラが複数の敵につながった場合に連続コンボ攻撃になるのじゃ。\n\n別のキャラをスワイプして敵と味方に重ねるのじゃ。",
        /*2*/ "コンボ数は敵キャラにつながった味方キャラとそれにつながるユニットの総数じゃ。\n\n敵キャラ上で攻撃範囲が重なってもリンク状態にはならないから気をつけるのじゃぞ。\n\n敵キャラ上でも味方の攻撃範囲を重ねてみるのじゃ。",
        /*3*/ "スキルに攻撃範囲がつながるとスキル発動じゃ。\n\nしかしスキルが0の場合は発動できん\n\nスキルブロックにもつなげてみるのじゃ!",
        /*4*/ "スキルはキャラ間でつなげることができんのじゃ。\n\nだから直接スキルブロックにつないでくれるかの\n\nすまんの..。\n\nそういう決まりなんじゃ..。",
        /*5*/ "攻撃を受けるとHPが減り0になるとキャラが消滅するので気をつけるのじゃ\n\n逆に相手に与えれば相手に同じことが起きるのじゃ\n\n回転！スワイプ！重ねる！",
        /*6*/ "わしのターンが0になったら攻撃するからな(･o･)。\n\n回転してからのスワイプ！",
        /*7*/ "回転♪スワイプ\n\n♪重ねて♪つなげる♪\n\n回転♪スワイプ\n\n♪重ねて♪つながる♪\n\nつながりやすさNO.1♪"
    };

    /// <summary>
    /// Six messages, numbered 0 to 5.
    /// </summary>
    private string[] comboTexts = new string[]
    {
        /*0*/ "今のコンボで魂もアップしたな",
        /*1*/ "コンボ数が一定数に達すると\n「魂」がアップするんじゃ！",
        /*2*/ "魂がアップすると\nパラメータがUPしたり、\nHPが回復するから、\n\nうまく魂をアップさせて敵を倒すんじゃ",
        /*3*/ "これでもうバトルはばっちりじゃな",
        /*4*/ "あとは自由にプレイをして\nわしを倒してみるんじゃ",
        /*5*/ "敵のコマに書いてある\n数字が0になると\n攻撃してくるから気をつけるのじゃぞ"
    };

    private float tileDistance;
    private float tileHalfDistance;

    private GameObject tacticUnit;
    private GameObject tacticEnemyUnit;

    /// <summary>
    /// Touch takes element 0 as the top-left corner of the board and the last element as the
    /// bottom-right corner, so the order of this array matters.
    /// </summary>
    private Vector3[] tilePositions;

    // ダブルタップ
    private bool isDoubleTap = false;

    // チュートリアルモード
    private List<string> tacticBattlePartyUnitIds = new List<string>();
    private List<string> tacticBattleEnemyUnitIds = new List<string>();

    /// <summary>
    /// Makes the given tile the held tile and caches its unit, attack range, base, status canvas,
    /// time bar and time number, which later helpers read without searching again.
    /// </summary>
    private void InitHoldTile(GameObject go)
    {
        // A null tile leaves the current hold state as it is.
        if (go == null)
        {
            return;
        }
        holdTile = go;
        holdUnit = GameObjectUtility.FindChild(gameObjPartyUnit, holdTile);
        holdAttackRange = GameObjectUtility.FindChild(gameObjAttackRange, holdUnit);
        holdUnitBase = GameObjectUtility.FindChild("UnitBase", holdUnit);
        holdStatusCanvas = GameObjectUtility.FindChild("StatusCanvas", holdUnitBase);
        holdTimeBar = GameObjectUtility.FindChild(gameObjTimeBar, holdStatusCanvas);
        holdTimeNum = GameObjectUtility.FindChild(gameObjTimeNum, holdTimeBar);
        if (holdUnit != null)
        {
            holdBattleUnit = holdUnit.GetComponent<BattleUnit>();
        }
        touchTileName = go.name;
        // Shows the grabbed unit's attack range with the selected-state sprite.
        SelectAttackRangeSprite(holdUnit, "Sprites/" + spriteTile6, spriteTile6);
    }

    /// <summary>
    /// Decides whether a tapped collider is a tile with something on it; its side effects also
    /// reset or set the hold and switch state.
    /// </summary>
    private bool CheckOverlapPointCollider2D(Collider2D col)
    {
        if (col == null)
        {
            return false;
        }
        // A button tap cancels any held tile and leaves switch mode.
        if (col.gameObject.tag.StartsWith("Btn"))
        {
            holdTile = null;
            onSwitchMode = false;
            return false;
        }
        if (!col.gameObject.tag.StartsWith(tilePrefix))
        {
            return false;
        }
        // A tile with no children holds no unit, so the tap counts as a switch-mode tap, not a
        // selection.
        if (col.gameObject.transform.childCount <= 0)
        {
            onSwitchMode = true;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Entry point for a tap: it filters the tap, applies the tutorial step's rules, then either
    /// shows enemy ranges or grabs a party unit and starts the press timer and battlefield scans.
    /// </summary>
    private void Touch()
    {
        // While an event is active, taps are ignored completely, and even the combo box and damage
        // objects are left alone.
        if (CheckEventActivation())
        {
            return;
        }
        BoxCombo.SetActive(false);
        // Old damage popups are cleared on every tap that gets past the event check.
        GameObjectUtility.Destroy("Damage");
        // A blocked view or a double tap ends here, after the combo box and damage objects are
        // cleared.
        if (Block || isDoubleTap)
        {
            return;
        }

        touchPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, z);
        Vector3 worldPoint = Camera.main.ScreenToWorldPoint(touchPoint);
        Collider2D touchedCollider = Physics2D.OverlapPoint(worldPoint);

        // Bounds check with a 10-unit margin, e.g. a point 11 units above tilePositions[0].y
        // counts as outside, while one 9 units above is still handled.
        if (worldPoint.y > tilePositions[0].y + 10f
            || worldPoint.y < tilePositions[tilePositions.Length - 1].y - 10f
            || worldPoint.x < tilePositions[0].x - 10f
            || worldPoint.x > tilePositions[tilePositions.Length - 1].x + 10f)
        {
            isOutside = true;
            return;
        }
        isOutside = false;

        // Each tutorial step accepts only one specific unit; a tap on any other unit, or between
        // tiles where no collider is touched, returns early so the player cannot leave the
        // scripted step.
        if (touchedCollider == null && (training == BattleTrainingView.Training.ROTATE1 || training == BattleTrainingView.Training.MOVE
            || training == BattleTrainingView.Training.CHAIN || training == BattleTrainingView.Training.FLICK || training == BattleTrainingView.Training.FLICK2))
        {
            return;
        }
        if (training == BattleTrainingView.Training.ROTATE1)
        {
            if (!IsPartyInTile(touchedCollider.gameObject))
            {
                return;
            }
            GameObject rotateUnit = GameObjectUtility.FindChild(gameObjPartyUnit, touchedCollider.gameObject);
            if (rotateUnit != partyUnitList[0])
            {
                isOutsideUnit = true;
                return;
            }
            // Right unit in ROTATE1: the balloon now asks for two taps to rotate; the tap then
            // goes on to select the unit.
            balloonText.GetComponent<Text>().text = "攻撃範囲の色が\n変わったじゃろ？\n\nこの状態でタップすると回転できるぞ！\nでは2回タップしてくれ";
            isOutsideUnit = false;
        }
        else if (training == BattleTrainingView.Training.ROTATE3)
        {
            // ROTATE3 sets up the chain lesson: a blue marker on the third unit, a red marker on
            // flickTile2's tile, an arrow, and then it returns without selecting anything.
            GameObjectUtility.AddChild(partyUnitList[2], "UI/BlueSq", true);
            GameObject chainTarget = GameObjectUtility.AddChild(GameObject.FindGameObjectWithTag(flickTile2), "UI/RedSq", true);
            // Moving the marker under this view keeps it in place even when the tile's children
            // change.
            chainTarget.transform.SetParent(transform);
            training = BattleTrainingView.Training.CHAIN;
            balloonText.GetComponent<Text>().text = "では最後に一番重要なコンボを教えるぞ。\n\nキャラをこの場所に移動して\n味方と攻撃範囲を重ねてみてくれみてくれ。";
            string arrowPath = "UI/Tutorial/TrainingHandArrow2";
            if (resolution43)
            {
                arrowPath += "iPad";
            }
            tutorialMoveArrow = GameObjectUtility.AddChild(GameObject.Find("FrontCanvas"), arrowPath, true);
            balloon.SetActive(true);
            return;
        }
        else if (training == BattleTrainingView.Training.MOVE)
        {
            // Only the first party unit can start the move lesson; once it is tapped, old markers
            // are cleared, flickTile is marked, and the step becomes FLICK.
            if (!IsPartyInTile(touchedCollider.gameObject))
            {
                return;
            }
            GameObject moveUnit = GameObjectUtility.FindChild(gameObjPartyUnit, touchedCollider.gameObject);
            if (moveUnit != partyUnitList[0])
            {
                return;
            }
            // Markers are found by tag, so any BlueSq or RedSq in the scene is removed, not just
            // the ones on this unit.
            foreach (GameObject blueSq in GameObject.FindGameObjectsWithTag("BlueSq"))
            {
                GameObjectUtility.Destroy(blueSq);
            }
            foreach (GameObject redSq in GameObject.FindGameObjectsWithTag("RedSq"))
            {
                GameObjectUtility.Destroy(redSq);
            }
            GameObject flickTarget = GameObjectUtility.AddChild(GameObject.FindGameObjectWithTag(flickTile), "UI/RedSq", true);
            flickTarget.transform.SetParent(transform);
            startPos = moveUnit.transform.position;
            training = BattleTrainingView.Training.FLICK;
            balloon.SetActive(false);
        }
        else if (training == BattleTrainingView.Training.CHAIN)
        {
            // This lookup runs without the IsPartyInTile check, so a tile without the third unit
            // simply fails the comparison and returns.
            GameObject chainUnit = GameObjectUtility.FindChild(gameObjPartyUnit, touchedCollider.gameObject);
            if (chainUnit != partyUnitList[2])
            {
                return;
            }
            foreach (GameObject blueSq in GameObject.FindGameObjectsWithTag("BlueSq"))
            {
                GameObjectUtility.Destroy(blueSq);
            }
            foreach (GameObject redSq in GameObject.FindGameObjectsWithTag("RedSq"))
            {
                GameObjectUtility.Destroy(redSq);
            }
            // Same pattern as MOVE, but for partyUnitList[2] and flickTile2, moving on to FLICK2.
            GameObject flickTarget = GameObjectUtility.AddChild(GameObject.FindGameObjectWithTag(flickTile2), "UI/RedSq", true);
            flickTarget.transform.SetParent(transform);
            startPos = chainUnit.transform.position;
            training = BattleTrainingView.Training.FLICK2;
        }
        else if (training == BattleTrainingView.Training.FLICK)
        {
            // During FLICK and FLICK2 only the unit being taught may be picked up again; any other
            // tap is dropped.
            GameObject flickUnit = GameObjectUtility.FindChild(gameObjPartyUnit, touchedCollider.gameObject);
            if (flickUnit != partyUnitList[0])
            {
                return;
            }
        }
        else if (training == BattleTrainingView.Training.FLICK2)
        {
            GameObject flickUnit = GameObjectUtility.FindChild(gameObjPartyUnit, touchedCollider.gameObject);
            if (flickUnit != partyUnitList[2])
            {
                return;
            }
        }
        else
        {
            // TALK ignores all taps; any other step hides the balloon and goes on to normal
            // selection.
            if (training == BattleTrainingView.Training.TALK)
            {
                return;
            }
            if (balloon != null)
            {
                balloon.SetActive(false);
            }
        }

        // The collider must be a tile with children; a null collider also stops here, which
        // matters for steps not in the null check above.
        if (!CheckOverlapPointCollider2D(touchedCollider))
        {
            return;
        }
        onSwitchMode = false;

        // A tile with no party unit is never held; if it has an enemy, only the enemy ranges are
        // shown.
        if (!IsPartyInTile(touchedCollider.gameObject))
        {
            GameObject enemyUnit = GameObjectUtility.FindChild(gameObjEnemyUnit, touchedCollider.gameObject);
            if (enemyUnit != null)
            {
                SwitchRange(BattleUnit.BattleUnitType.Enemy);
            }
            holdTile = null;
            return;
        }

        // The menu button is disabled while a unit is held, so the menu cannot open during a drag.
        btnBattleMenu.GetComponent<Button>().interactable = false;
        InitHoldTile(touchedCollider.gameObject);
        // The grab position is recorded before any movement.
        holdPosX = holdTile.transform.position.x;
        holdPosY = holdTile.transform.position.y;
        SwitchRange(BattleUnit.BattleUnitType.All);
        // A running fade is stopped so it does not fight the new selection.
        if (FadeInOutCoroutine != null)
        {
            StopCoroutine(FadeInOutCoroutine);
        }
        UnSelectTile(prevHoldTile);
        SelectTile(holdTile);
        isPressed = true;
        // The press timer runs from the moment of grabbing; the reference is kept so
        // StopAllBattleCoroutine can cancel it.
        PressedTimerCoroutine = PressedTimer(holdTile);
        StartCoroutine(PressedTimerCoroutine);
        // Records the tile holding tacticUnit, which must therefore have a parent at this point.
        holdTacticTileName = GameObjectUtility.FindParent(tacticUnit).name;
        prevTacticTileName = holdTacticTileName;
        // Mirror-image scans: party against enemy into clashedPartyUnits, then enemy against party
        // into clashedEnemyUnits, each with its own tile sprites and line colours.
        ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
    }

    /// <summary>
    /// Stops the press timer and time-bar coroutines if they were ever started; the fields keep
    /// their references.
    /// </summary>
    private void StopAllBattleCoroutine()
    {
        if (PressedTimerCoroutine != null)
        {
            StopCoroutine(PressedTimerCoroutine);
        }
        if (StartTimeBarCoroutine != null)
        {
            StopCoroutine(StartTimeBarCoroutine);
        }
    }

    /// <summary>
    /// Destroys every line that touches the held unit; needs holdBattleUnit to be set.
    /// </summary>
    private void RemoveHoldUnitLineInfo()
    {
        GameObject[] lines = GameObject.FindGameObjectsWithTag("Line");
        for (int i = 0; i < lines.Length; i++)
        {
            // Line names are two unit ids joined by '_', and every name must contain a '_' for
            // index 1 to exist; for example "3_7" removes the line when the held id is 3 or 7.
            string[] unitIds = lines[i].name.Split(new char[] { '_' });
            if (unitIds[0].Equals(holdBattleUnit.BattleUnitId) || unitIds[1].Equals(holdBattleUnit.BattleUnitId))
            {
                GameObjectUtility.Destroy(lines[i]);
            }
        }
    }

    /// <summary>
    /// Starts the countdown only when the bar is hidden, so repeated calls do not start overlapping
    /// timers.
    /// </summary>
    private void DisplayTimeBar()
    {
        if (holdTimeBar != null && !holdTimeBar.activeSelf)
        {
            holdTimeBar.SetActive(true);
            StartTimeBarCoroutine = StartTimeBar();
            StartCoroutine(StartTimeBarCoroutine);
        }
    }

    /// <summary>
    /// Hides the bar and cancels its countdown; calling it with nothing held does nothing.
    /// </summary>
    private void HideTimeBar()
    {
        if (holdTimeBar != null)
        {
            holdTimeBar.SetActive(false);
            if (StartTimeBarCoroutine != null)
            {
                StopCoroutine(StartTimeBarCoroutine);
            }
        }
    }

    /// <summary>
    /// Counts five seconds down on the held time bar each frame, then unlocks the held unit unless
    /// it was stopped or an event took over.
    /// </summary>
    private IEnumerator StartTimeBar()
    {
        float fadeTime = 5f;
        float currentRemainTime = fadeTime;
        // The loop stops early if the held time bar goes away, and then ends without unlocking.
        while (currentRemainTime > 0f && holdTimeBar != null)
        {
            currentRemainTime -= Time.deltaTime;
            // The label rounds up, e.g. 3.2 seconds left shows "4" and the bar size is 3.2 / 5 =
            // 0.64.
            int second = (int)Math.Ceiling((double)currentRemainTime);
            float size = currentRemainTime / fadeTime;
            if (holdTimeBar != null)
            {
                holdTimeBar.GetComponent<Scrollbar>().size = size;
                holdTimeNum.GetComponent<Text>().text = second.ToString();
            }
            yield return null;
        }
        // Time left over means the bar went away, so the countdown ends without unlocking; an
        // active event also blocks the unlock.
        if (currentRemainTime > 0f || CheckEventActivation())
        {
            yield break;
        }
        // The guard lets only one unlock run; the field is cleared after it finishes so a later
        // countdown can unlock again.
        if (UnLockHoldUnitEnumerator == null)
        {
            UnLockHoldUnitEnumerator = UnLockHoldUnit();
            yield return StartCoroutine(UnLockHoldUnitEnumerator);
            UnLockHoldUnitEnumerator = null;
        }
    }

    /// <summary>
    /// Shows or hides the target mark on every unit in the given dictionary and records the state
    /// in targetMarks.
    /// </summary>
    private void SetActiveOfTargetMark(Dictionary<string, GameObject> units, bool active)
    {
        foreach (string key in units.Keys)
        {
            GameObjectUtility.FindChild(gameObjTargetMark, units[key]).SetActive(active);
            // Only keys already in targetMarks take the new state; a new key is stored as false
            // even when active is true, so it needs a second call to be recorded as shown.
            if (targetMarks.ContainsKey(key))
            {
                targetMarks[key] = active;
            }
            else
            {
                targetMarks[key] = false;
            }
        }
    }
}
