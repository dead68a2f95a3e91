/*
 * Handles touch input on the battle grid and what happens to the touched unit afterwards. Touch
 * converts the pointer to world space. It rejects points outside the tile area and colliders that
 * CheckOverlapPointCollider2D turns away, then caches the touched tile's unit hierarchy through
 * InitHoldTile, highlights the tile, starts the press timer and rescans both sides of the field.
 * When StartTimeBar's five-second countdown runs out, or UnLockDoubleTap runs, UnLockHoldUnit
 * takes over: it blocks input, runs the unit event, realigns the tiles and re-enables the menu.
 * The hold* fields are shared state: InitHoldTile writes them, and the time bar and line cleanup
 * read them. The enumerator fields stop the same sequence from starting twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleView : View
{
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
    /// <summary>
    /// Tile currently held by the player, set by InitHoldTile and cleared by Touch or
    /// CheckOverlapPointCollider2D when a touch is rejected.
    /// </summary>
    private GameObject holdTile;
    /// <summary>
    /// Touch passes this to UnSelectTile before highlighting holdTile.
    /// </summary>
    private GameObject prevHoldTile;
    private string holdTacticTileName;
    private string prevTacticTileName;
    /// <summary>
    /// World position of holdTile, recorded by Touch right after InitHoldTile succeeds.
    /// </summary>
    private float holdPosX;
    private float holdPosY;
    /// <summary>
    /// ボタンを入力した位置座標
    /// </summary>
    private Vector3 touchPoint;
    /// <summary>
    /// 長押し判定用Timer
    /// </summary>
    private float pressedTimer;
    /// <summary>
    /// true:長押し判定中
    /// </summary>
    private bool isPressed;
    /// <summary>
    /// true:長押し判定完了
    /// </summary>
    private bool isLongPressed;
    /// <summary>
    /// Name-keyed dictionaries below hold per-unit objects for each side; the line cleanup code
    /// does not use them.
    /// </summary>
    private string pressedTimerMethodName;
    private Dictionary<TileSide, bool> nextTileInfo = new Dictionary<TileSide, bool>();
    private Dictionary<string, GameObject> partyUnits = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> enemyUnits = new Dictionary<string, GameObject>();
    private Dictionary<string, List<GameObject>> partyUnitsRanges = new Dictionary<string, List<GameObject>>();
    private Dictionary<string, List<GameObject>> enemyUnitsRanges = new Dictionary<string, List<GameObject>>();
    private Dictionary<string, GameObject> partyUnitsTargetMark = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> enemyUnitsTargetMark = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> partyUnitsTargetMarkNum = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> enemyUnitsTargetMarkNum = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> unitObjects = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> unitBases = new Dictionary<string, GameObject>();
    private Dictionary<string, bool[]> linkedMarks = new Dictionary<string, bool[]>();
    private Dictionary<string, bool> targetMarks = new Dictionary<string, bool>();
    /// <summary>
    /// Starts at 1.
    /// </summary>
    private int currentSortOrder = 1;
    /// <summary>
    /// Handles kept so that a running coroutine can be stopped later: Touch stops the fade, and
    /// StopAllBattleCoroutine and HideTimeBar stop the timers.
    /// </summary>
    private IEnumerator FadeInOutCoroutine;
    private IEnumerator PressedTimerCoroutine;
    private IEnumerator StartTimeBarCoroutine;
    private IEnumerator ComboCoroutine;
    private Collider2D[] colSet;
    public bool block = true;
    private Color a1 = Color.red;
    private Color a2 = new Color(0, 0.627451f, 1);
    private Color a3 = new Color(0.49019608f, 1, 0f);
    private Color a4 = new Color(1f, 0.972549f, 0f);
    private Color a5 = new Color(0.49019608f, 0f, 1);
    private readonly Color colorOfParty = new Color(1f, 1.0282258f, 0f, 1f);
    private readonly Color colorOfRecovery = new Color(0.53333336f, 1f, 0.11764706f, 1f);
    private readonly Color startLineColorOfParty = new Color(0f, 1f, 0.4627451f, 1f);
    private readonly Color endLineColorOfParty = new Color(0f, 0.8352941f, 1f, 1f);
    private readonly Color colorOfEnemy = new Color(0.5294118f, 0f, 1f, 1f);
    private readonly Color startLineColorOfEnemy = new Color(1f, 0f, 0f, 1f);
    private readonly Color endLineColorOfEnemy = new Color(0.9490196f, 0f, 0.90588236f, 1f);
    private readonly Color tacticColor = Color.red;
    private Color gutsColor = new Color(0.12941177f, 1f, 0.8156863f);
    private Color enemyLinkedUnitBaseColor = new Color(1f, 0f, 0.30980393f);
    /// <summary>
    /// Equals tileWidthNum times tileHeightNum (6 x 9 = 54); UnLockHoldUnit walks tags B_0 through
    /// B_53 with it.
    /// </summary>
    private int tileNum = 54;
    private int tileWidthNum = 6;
    private int tileHeightNum = 9;
    private float tileStartX = -265f;
    private float tileStartY = 423f;
    private Color linkedPartyUnitBaseColor = new Color(0.30980393f, 0.85882354f, 1f, 1f);
    private Color linkedEnemyUnitBaseColor = new Color(1f, 0.15686275f, 0.15686275f, 1f);
    private Color enemyUnitBaseColor = new Color(0.21960784f, 0.21960784f, 0.21960784f, 1f);
    private Color partyLinkedUnitBaseColor = new Color(0f, 1f, 0.7529412f);
    private readonly Color transparency = new Color(1f, 1f, 1f, 0f);
    /// <summary>
    /// One-second threshold.
    /// </summary>
    private readonly float pressedTime = 1f;
    /// <summary>
    /// Depth passed with the mouse position to Camera.ScreenToWorldPoint in Touch.
    /// </summary>
    private readonly float z = 100f;
    private readonly string spritesRootPath = "Sprites";
    private readonly string spritesUnitPath = "Sprites/ab";
    private readonly string noLinkedPartyTile = "tile_range_3";
    private readonly string noLinkedEnemyTile = "tile_range_4";
    private readonly string spriteTile6 = "tile_range_6";
    private readonly string spriteTile5 = "tile_range_5";
    private readonly string linkedPartyTile = "tile_range_8";
    private readonly string linkedEnemyTile = "tile_range_7";
    private readonly string spriteTile2 = "tile_range_2";
    private readonly string spriteTile1 = "tile_range_1";
    /// <summary>
    /// CheckOverlapPointCollider2D accepts a collider only when its tag starts with this prefix.
    /// </summary>
    private readonly string tilePrefix = "T_";
    private readonly string gridPrefix = "G_";

    private readonly string gameObjPartyUnit = "PartyUnit";
    private readonly string gameObjEnemyUnit = "EnemyUnit";
    private readonly string gameObjAttackRange = "AttackRange";
    private readonly string gameObjAtrMark = "AtrMark";
    private readonly string gameObjUnit = "Unit";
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
    /// <summary>
    /// タイトルコール
    /// </summary>
    public GameObject BoxGutsUp;
    public GameObject BoxTactic;
    public GameObject BoxTurn;
    public GameObject BoxCombo;
    private GameObject comboText;

    /// <summary>
    /// 最終的な総コンボ数
    /// </summary>
    private int comboCount;
    /// <summary>
    /// 総コンボ数初期値
    /// </summary>
    public GameObject MaxComboNum;
    public GameObject MaxEnemyComboNum;
    /// <summary>
    /// 加算される総コンボ最終値
    /// </summary>
    private int maxComboNumber;
    private int maxEnemyComboNumber;
    /// <summary>
    /// キーor孤立ユニットから始まる戦闘起動単位の中の重複しない戦闘に参加しているUnitsの保存先
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> clashedPartyUnits;
    private Dictionary<GameObject, List<GameObject>> clashedEnemyUnits;
    private int remainingTurnNumber;
    /// <summary>
    /// 加算される総コンボ数初期値
    /// 数値
    /// </summary>
    private int sumComboNumber;
    private int sumEnemyComboNumber;
    private bool onSwitchMode;
    private Direction direction;
    private BattleUnit.BattleUnitType selectedUnitType;
    private bool isLock;
    private bool isSamePos;
    private bool isDuringFlick;
    private string touchTileName;
    private bool isContactWithPartyUnit;
    private int turnCount;
    private GameObject frontCanvas;
    private GameObject BoxCut;
    private GameObject bFormation;
    private GameObject bTactic;
    private GameObject gutsUnitTmb;
    private GameObject tacticUnitTmb;
    private Dictionary<int, List<Model.Unit>> questUnits;
    private bool rotated;
    
    private GameObject holdUnit;
    private GameObject holdUnitBase;
    private GameObject holdStatusCanvas;
    private GameObject holdTimeBar;
    private GameObject holdTimeNum;
    private GameObject holdAttackRange;
    private BattleUnit holdBattleUnit;
    private bool isFree;
    private bool isBoost;
    private bool isOutside;
    /// <summary>
    /// Non-null while UnLockHoldUnit runs, so StartTimeBar and UnLockDoubleTap do not start it a
    /// second time; reset to null when it completes.
    /// </summary>
    private IEnumerator UnLockHoldUnitEnumerator;
    private int flickCount;
    private bool isChangedSort;
    private bool isFlagAfterDoubleTap;
    /// <summary>
    /// Same guard for UnitEvent inside UnLockHoldUnit.
    /// </summary>
    private IEnumerator UnitEventEnumerator;
    private int rotatedCount;
    private bool battleEnd;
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
    private Animator animCircle;
    /// <summary>
    /// 戦法 タイル
    /// </summary>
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
    /// <summary>
    /// ガッツ名、エフェクトタイトル
    /// </summary>
    public GameObject gutsUpEffectNameObj;
    private string gutsUpEffectName;
    /// <summary>
    /// ガッツ解説文、エフェクトタイトルサブ
    /// </summary>
    public GameObject gutsUpEffectSubNameObj;
    private string gutsUpEffectSubName;
    /// <summary>
    /// ユニット画像 火力UPタイトルコール
    /// </summary>
    public GameObject gutsUpUnitObj;
    public GameObject tacticEffectUnitObj;
    public GameObject tacticTypeNameObj;
    public GameObject tacticAttackTypeNameObj;
    private string tacticTypeName;
    private string tacticAttackTypeName;
    private int questLevel;
    private int questUnitId;
    private int leaderUnitId;
    private int tacticNum;
    private bool isTutorial;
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
    private int maxDropMedal;
    /// <summary>
    /// Touch treats the first and last entries as opposite corners of the grid when deciding
    /// whether a touch is outside.
    /// </summary>
    private Vector3[] tilePositions;
    /// <summary>
    /// タイルの縦、横の間隔
    /// </summary>
    private float tileDistance;
    private float tileHalfDistance;
    /// <summary>
    /// 戦法タイルユニット
    /// </summary>
    private GameObject tacticUnit;
    private GameObject tacticEnemyUnit;
    private bool isDoubleTap;
    private List<string> tacticBattlePartyUnitIds = new List<string>();
    private List<string> tacticBattleEnemyUnitIds = new List<string>();

    /// <summary>
    /// Resolves the touched tile's unit parts by walking down the hierarchy. The chain runs tile,
    /// PartyUnit, then UnitBase, StatusCanvas, TimeBar and TimeNum, each found inside the previous
    /// result. It stores each part in a hold* field, remembers the tile name in touchTileName and
    /// switches the unit's attack range to the tile_range_6 sprite from the Sprites folder. A null
    /// tile leaves every hold* field unchanged.
    /// </summary>
    void InitHoldTile(GameObject go)
    {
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
        // The BattleUnit component is read only when a PartyUnit child exists; otherwise
        // holdBattleUnit keeps its previous value.
        if (holdUnit != null)
        {
            holdBattleUnit = holdUnit.GetComponent<BattleUnit>();
        }

        if (go != null) {
            touchTileName = go.name;
        }
        SelectAttackRangeSprite(holdUnit, spritesRootPath + "/" + spriteTile6, spriteTile6);
    }

    /// <summary>
    /// Decides whether a collider under the pointer can start a hold. The result is true only for a
    /// collider tagged with the T_ prefix that has at least one child. Button tags clear holdTile
    /// and leave switch mode. An EnemyUnit tag enters switch mode with Party as the selected type.
    /// Any other non-tile tag is ignored. An empty tile enters switch mode and returns false.
    /// </summary>
    bool CheckOverlapPointCollider2D(Collider2D col)
    {
        if (col == null)
        {
            return false;
        }

        if (col.gameObject.tag.StartsWith("Btn"))
        {
            holdTile = null;
            onSwitchMode = false;
            return false;
        }
        else if (col.gameObject.tag.Equals(gameObjEnemyUnit))
        {
            onSwitchMode = true;
            selectedUnitType = BattleUnit.BattleUnitType.Party;
            return false;
        }

        else if (!col.gameObject.tag.Equals(gameObjEnemyUnit) && !col.gameObject.tag.StartsWith(tilePrefix))
        {
            return false;
        }
        else if (col.gameObject.transform.childCount <= 0)
        {
            onSwitchMode = true;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Entry point for a press on the battlefield. It does nothing while an event is active;
    /// otherwise it hides the combo box and destroys Damage objects. It also stops early when Block
    /// is set or a double tap is pending, so a locked board never picks up a new hold.
    /// </summary>
    void Touch()
    {
        if (CheckEventActivation())
        {
            return;
        }

        BoxCombo.SetActive(false);
        GameObjectUtility.Destroy("Damage");
        if (Block || isDoubleTap)
        {
            return;
        }

        touchPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, z);
        Vector3 touch = Camera.main.ScreenToWorldPoint(touchPoint);
        Collider2D col = Physics2D.OverlapPoint(touch);
        // Bounds test with a 10-unit margin around the first and last tile positions. For example,
        // with the first tile at y = 423, a touch at y = 434 is above 433 and is flagged outside.
        if ((touch.y > tilePositions[0].y + 10) || (touch.y < tilePositions[tilePositions.Length - 1].y - 10)
            || (touch.x < tilePositions[0].x - 10) || (touch.x > tilePositions[tilePositions.Length - 1].x + 10))
        {
            isOutside = true;
            return;
        }
        else
        {
            isOutside = false;
        }
        if (!CheckOverlapPointCollider2D(col))
        {
            return;
        }

        onSwitchMode = false;

        // Only tiles that IsPartyInTile accepts become the hold tile; any other tile clears
        // holdTile.
        if (!IsPartyInTile(col.gameObject))
        {
            holdTile = null;
            return;
        }
        // The menu button is disabled while a unit is held; UnLockHoldUnit turns the menu back on.
        btnBattleMenu.GetComponent<Button>().interactable = false;
        InitHoldTile(col.gameObject);

        holdPosX = holdTile.transform.position.x;
        holdPosY = holdTile.transform.position.y;
        SwitchRange(BattleUnit.BattleUnitType.All);
        if (FadeInOutCoroutine != null)
        {
            StopCoroutine(FadeInOutCoroutine);
        }

        // Unselecting the previous tile before selecting the new one keeps only one tile
        // highlighted.
        UnSelectTile(prevHoldTile);
        SelectTile(holdTile);

        // isPressed marks the start of the long-press check run by PressedTimer on the held tile.
        isPressed = true;
        PressedTimerCoroutine = PressedTimer(holdTile);
        StartCoroutine(PressedTimerCoroutine);

        // Both names start as the tile that currently holds the tactic unit, so later comparisons
        // start from the same baseline.
        holdTacticTileName = GameObjectUtility.FindParent(tacticUnit).name;
        prevTacticTileName = holdTacticTileName;
        // update
        ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits,
            linkedPartyTile, noLinkedPartyTile, spriteTile6,
            startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        // Enemy side is scanned the same way with the argument roles swapped and enemy sprites and
        // colours, so both sides' link state is fresh after every touch.
        ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits,
            linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile,
            startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
    }

    /// <summary>
    /// Stops the press timer and time bar coroutines but leaves their fields set, so a later
    /// StopCoroutine call on the same handles is harmless.
    /// </summary>
    void StopAllBattleCoroutine()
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
    /// Deletes every object tagged Line whose name, split on underscores, has the held unit's
    /// BattleUnitId as its first or second part. For example, with id A, a line named A_B and one
    /// named B_A are both removed. It relies on holdBattleUnit having been set by InitHoldTile.
    /// </summary>
    void RemoveHoldUnitLineInfo()
    {
        foreach (GameObject unitLine in GameObject.FindGameObjectsWithTag("Line"))
        {
            string[] splitedUnitLine = unitLine.name.Split('_');
            if (splitedUnitLine[0].Equals(holdBattleUnit.BattleUnitId) || splitedUnitLine[1].Equals(holdBattleUnit.BattleUnitId))
            {
                GameObjectUtility.Destroy(unitLine);
            }
        }
    }

    /// <summary>
    /// Shows the held unit's time bar and starts its countdown only when the bar is hidden, so
    /// repeated calls while it is visible do not start overlapping countdowns.
    /// </summary>
    void DisplayTimeBar()
    {
        if (holdTimeBar != null && !holdTimeBar.activeSelf)
        {
            holdTimeBar.SetActive(true);
            StartTimeBarCoroutine = StartTimeBar(); 
            StartCoroutine(StartTimeBarCoroutine);
        }
    }

    /// <summary>
    /// Hides the bar and stops the countdown before it can reach UnLockHoldUnit.
    /// </summary>
    void HideTimeBar()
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
    /// Counts down five seconds, each frame setting the Scrollbar size to the remaining fraction
    /// and the label to the seconds rounded up. For example, with 3.2 s left the size is 0.64 and
    /// the text reads 4. The loop also ends if holdTimeBar becomes null.
    /// </summary>
    IEnumerator StartTimeBar()
    {
        float fadeTime = 5.0f;
        float currentRemainTime = fadeTime;
        while (currentRemainTime > 0 && holdTimeBar != null)
        {
            currentRemainTime -= Time.deltaTime;
            int second = (int)Math.Ceiling(currentRemainTime);
            float size = currentRemainTime / fadeTime;
            if (holdTimeBar != null)
            {
                holdTimeBar.GetComponent<Scrollbar>().size = size;
                holdTimeNum.GetComponent<Text>().text = second.ToString();
            }
            yield return null;
        }

        // Leaves without unlocking when the loop ended early because the bar disappeared, or when
        // an event is active.
        if (currentRemainTime > 0 || CheckEventActivation())
        {
            yield break;
        }

        // Unlocks only if no unlock is already in progress; the field is cleared once the unlock
        // coroutine finishes.
        if (UnLockHoldUnitEnumerator == null)
        {
            UnLockHoldUnitEnumerator = UnLockHoldUnit();
            yield return StartCoroutine(UnLockHoldUnitEnumerator);
            UnLockHoldUnitEnumerator = null;
        }
    }

    /// <summary>
    /// Sets the TargetMark child of every unit in the given dictionary to the requested state and
    /// mirrors it into targetMarks. A key already present there takes the new state; a key seen for
    /// the first time is recorded as false.
    /// </summary>
    void SetActiveOfTargetMark(Dictionary<string, GameObject> units, bool active)
    {
        foreach (string key in units.Keys)
        {
            GameObjectUtility.FindChild(gameObjTargetMark, units[key]).SetActive(active);
            // 切れ目情報にコピー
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

    /// <summary>
    /// Fades the grid cell for the given tile, and its first child, to transparent over 0.25 s.
    /// </summary>
    IEnumerator DisableShadow(string holdTileName)
    {
        GameObject parent = GameObject.FindGameObjectWithTag(GetGridName(holdTileName));
        GameObject child = GameObjectUtility.FindChild(parent);
        float fadeTime = 0.25f;
        float currentRemainTime = fadeTime;
        Color parentColor = parent.GetComponent<Image>().color;
        Color childColor = child.GetComponent<Image>().color;
        while (currentRemainTime > 0)
        {
            currentRemainTime -= Time.deltaTime;
            float alpha = currentRemainTime / fadeTime;
            // Alpha is only lowered, never raised, so an image that is already fainter than the
            // fade curve is not brightened.
            if (parentColor.a > alpha)
            {
                parentColor.a = alpha;
                parent.GetComponent<Image>().color = parentColor;
            }

            if (childColor.a > alpha)
            {
                childColor.a = alpha;
                child.GetComponent<Image>().color = childColor;
            }

            yield return null;
        }

        // After the fade, both images are disabled and their colours are reset: parent alpha 0.46,
        // child white. This way they show their normal look the next time they are enabled.
        parent.GetComponent<Image>().enabled = false;
        child.GetComponent<Image>().enabled = false;
        parentColor.a = 0.46f;
        parent.GetComponent<Image>().color = parentColor;
        child.GetComponent<Image>().color = Color.white;
    }

    /// <summary>
    /// Ends a hold. It exits at once if Block is already set; otherwise it sets Block so that Touch
    /// ignores input for the whole sequence. It then hides all B_ tile images, turns off the event
    /// system and the menu button, and runs UnitEvent. After that it realigns tiles, re-enables the
    /// menu, clears the double-tap flag and finally releases Block.
    /// </summary>
    IEnumerator UnLockHoldUnit()
    {
        if (Block)
        {
            yield break;
        }

        Block = true;
        isOutside = false;
        for (int i = 0; i < tileNum; i++)
        {
            GameObject.FindGameObjectWithTag("B_" + i).GetComponent<Image>().enabled = false;
        }
        GameUtils.SetActivationOfEventSystem(false);
        btnBattleMenu.GetComponent<Button>().interactable = false;

        //イベント
        if (UnitEventEnumerator == null)
        {
            UnitEventEnumerator = UnitEvent();
            yield return StartCoroutine(UnitEventEnumerator);
            UnitEventEnumerator = null;
        }
        AlignTiles();
        ActivateMenuButton(true);
        isFlagAfterDoubleTap = false;
        Block = false;
        yield return null;
    }

    /// <summary>
    /// Double-tap route to the same unlock as the time bar's timeout, skipped while an event is
    /// active and guarded by the same enumerator field.
    /// </summary>
    IEnumerator UnLockDoubleTap()
    {
        if (CheckEventActivation())
        {
            yield break;
        }

        if (UnLockHoldUnitEnumerator == null)
        {
            UnLockHoldUnitEnumerator = UnLockHoldUnit();
            yield return StartCoroutine(UnLockHoldUnitEnumerator);
            UnLockHoldUnitEnumerator = null;
        }
    }
}
