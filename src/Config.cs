/*
 * Holds the game's shared settings: server base addresses for editor and device runs, frame rate
 * and vsync, scene names, tags, sorting layers, GameObject names, Resources prefab paths and layer
 * values. The strings and numbers are const, so their values are copied into each caller at
 * compile time. The layer entries are static readonly and are computed when the class is first
 * used. Every name string must match the spelling set in the Unity project exactly, because
 * lookups compare the whole text.
 */
using System;
using UnityEngine;

/*
	constクラス

	@static : Config
	@class : Config

	@Field:
	Const : 定数
*/
public static class Config
{
    //REST URL
    public const string REST_URL = "http://api.game-server.example/" ;//本番環境

    /// <summary>
    /// Editor counterpart of REST_URL; like it, the value ends in a slash, so a path appended
    /// directly yields a full address.
    /// </summary>
    public const string REST_URL_FOR_EDITOR = "http://api-test.game-server.example/";//テスト環境

    //Resource URL
    public const string RESOURCE_URL = "http://rs.game-server.example/" ;//本番環境

    /// <summary>
    /// Editor counterpart of RESOURCE_URL; it holds the same value, so editor and device runs fetch
    /// resources from one host.
    /// </summary>
    public const string RESOURCE_URL_FOR_EDITOR = "http://rs.game-server.example/" ;

	//FPS
	public const int SYSTEM_FRAMERATE 	= 30	; //システム用FPS
	/// <summary>
	/// With VSYNC_COUNT at 0, a rate set through Application.targetFrameRate is honoured; a nonzero
	/// vSyncCount overrides targetFrameRate on most platforms.
	/// </summary>
	public const int GAME_FRAMERATE 	= 60	;	//ゲーム用FPS

	//垂直同期
	public const int VSYNC_COUNT 	= 0	;

	// AssetBundleを0時保存するかどうか
	public const System.Boolean ASSETBUNDLE_AUTO_SAVE = true;

	//UnityのVersion
	public const string UNITY_VERSION = "5.2.2f1";

	//SceneName
	public const string SCENE_COMMON 	= "common_scene";
	/// <summary>
	/// Scene names are loaded by name, so each must match a scene added to the build settings, or
	/// the load fails.
	/// </summary>
	public const string SCENE_MAIN 	= "main_scene";

	//Tag名
	public const string TAG_COMMON = "CommonScene";
	/// <summary>
	/// This is Unity's built-in tag, and Camera.main finds its camera by it, so the value must stay
	/// exactly "MainCamera".
	/// </summary>
	public const string TAG_MAIN_CAMERA 	= "MainCamera";
	/// <summary>
	/// Each tag value here must be defined in the project's Tag Manager; GameObject.FindWithTag or
	/// FindGameObjectsWithTag given an undefined tag throws a UnityException.
	/// </summary>
	public const string TAG_TILE 	= "Tile";
	public const string TAG_PARTY_UNIT	= "PartyUnit";
	public const string TAG_ENEMY_UNIT 	= "EnemyUnit";
	public const string TAG_PARTY_RANGE 	= "PartyRange";
	public const string TAG_ENEMY_RANGE 	= "EnemyRange";
	public const string TAG_HOLD_RANGE 	= "HoldRange";
	public const string TAG_PARTY_RANGE_ATK_MARK 	= "PartyRangeAtkMark";
	public const string TAG_ENEMY_RANGE_ATK_MARK	= "EnemyRangeAtkMark";
	public const string TAG_PARTY_POINT 		= "PartyPoint";
	public const string TAG_BTN_GUTS_UNIT_TMB 	= "BtnGutsUnitTmb";
	public const string TAG_BTN_TACTIC_TMB 		= "BtnTacticTmb";
	public const string TAG_BTN_BATTLE_STOP 		= "BtnBattleStop";
	public const string TAG_BTN_BATTLE_END_HOME 		= "BtnBattleEndHome";
	public const string TAG_BTN_STOP_CLOSE 		= "BtnStopClose";
	public const string TAG_BTN_RETURN_HOME 		= "BtnReturnHome";
	public const string TAG_BOX_BATTLE_STOP 		= "BoxBattleStop";
	public const string TAG_LINE	 	= "Line";
	public const string TAG_ENEMY_TURN_NUM	 	= "EnemyTurnNum";
	public const string TAG_TURN_NUM 	= "TurnNum";
	public const string TAG_GUTS_NUM	= "GutsNum";
	public const string TAG_HEALTH_BAR	= "HealthBar";
	public const string TAG_POINT_MAX	= "PointMax";
	public const string TAG_POINT_LV_LOGO	= "PointLvLogo";
	public const string TAG_POINT_LV_NUM	= "PointLvNum";
	public const string TAG_POINT_SP 	= "PointSp";
	public const string TAG_POINT_SCALE_SP 	= "PointScaleSp";
	public const string TAG_GUTS_SP		= "GutsSp";
	public const string TAG_GUTS_MAX	= "GutsMax";
	public const string TAG_TACTIC_SP	= "TacticSp";
	public const string TAG_FORMATION_SP	= "FormationSp";
	public const string TAG_DROP_SP 	= "DropSp";
	public const string TAG_DROP_TIMBER	= "DropTimber";
	public const string TAG_DROP_GOLD	= "DropGold";
	public const string TAG_DROP_MEDAL	= "DropMedal";
	public const string TAG_DROP_S_MEDAL	= "DropSmedal";
	public const string TAG_DROP_RUBY	= "DropRuby";
	public const string TAG_DROP_FOOD = "DropFood";
	public const string TAG_ITEM	= "Item";
	public const string TAG_BATTLE_RESULT	= "BattleResult";
	public const string TAG_BOX_RESULT	= "BoxResult";
	public const string TAG_BOX_GUTS_UP	= "BoxGutsUp";
	public const string TAG_BOX_TACTIC	= "BoxTactic";
	public const string TAG_GLOBAL_TACTIC_NUM = "GlobalTacticNum";
	public const string TAG_GUTS_UP_EFFECT_NAME	= "GutsUpEffectName";
	public const string TAG_GUTS_UP_EFFECT_SUB_NAME	= "GutsUpEffectSubName";
	public const string TAG_GUTS_UP_UNIT = "GutsUpUnit";
	public const string TAG_COMBO 	= "Combo";
	public const string TAG_COMBO_TEXT	= "ComboText";
	public const string TAG_DAMAGE	= "Damage";
	public const string TAG_PARTY_LINKED_MARK	= "PartyLinkedMark";
	public const string TAG_ENEMY_LINKED_MARK	= "EnemyLinkedMark";
	public const string TAG_CUTIN	= "CutIn";
	public const string TAG_GAME_CANVAS = "GameCanvas";
	public const string TAG_FRONT_CANVAS = "FrontCanvas";
	public const string TAG_CANVAS_SCREEN_SPACE = "CanvasScreenSpace";
	public const string TAG_GUTS_INFO	= "GutsInfo";
	public const string TAG_BTN_POINT	= "BtnPoint";
	public const string TAG_BTN_GUTS	= "BtnGuts";
	public const string TAG_BTN_TACTIC	= "BtnTactic";
	public const string TAG_BTN_FORMATION	= "BtnFormation";
	public const string TAG_UNIT	= "Unit";
	/// <summary>
	/// Unity's built-in default tag for objects that carry no tag of their own.
	/// </summary>
	public const string TAG_UNTAGGED	= "Untagged";
	public const string TAG_TILES	= "Tiles";
	public const string TAG_BASE	= "Base";
	public const string TAG_BASE_TILES	= "BaseTiles";
	public const string TAG_BOX_CUT	= "BoxCut";
	public const string TAG_BG_BLACK	= "BgBlack";
	public const string TAG_BATTLE_STATUS	= "BattleStatus";
	public const string TAG_GRID	= "Grid";
	public const string TAG_COST_LOGO	= "CostLogo";
	public const string TAG_TARGET_MARK	= "TargetMark";
	public const string TAG_UICAMERA  = "UICamera";
	public const string TAG_REMAINING_TURN_NUM  = "RemainingTurnNum";
	public const string TAG_SUM_COMBO_NUM = "SumComboNum";
	public const string TAG_MAX_COMBO_NUM = "MaxComboNum";
	public const string TAG_DIFF_COMBO_NUM = "DiffComboNum";
	public const string TAG_GLOBAL_GUTS_NUM = "GlobalGutsNum";
	public const string TAG_TACTIC_GAUGE_VALUE	= "TacticGaugeValue";
	public const string TAG_TACTIC_GAUGE_VALUE_ENEMY	= "TacticGaugeValueEnemy";
	public const string TAG_TACTIC_UNIT	= "TacticUnit";
	public const string TAG_TACTIC_PARTY_UNIT	= "TacticPartyUnit";
	public const string TAG_TACTIC_ENEMY_UNIT	= "TacticEnemyUnit";
	public const string TAG_BATTLE_VIEW = "BattleView";
	public const string TAG_SCROLLVIEW_CONTENTS = "ScrollViewContents";
	public const string TAG_BUTTON_LEADER_DECISION = "ButtonLeaderDecision";
	public const string TAG_PARTY_LEADER_UNIT = "PartyLeaderUnit";
	/// <summary>
	/// The four numbered slots are separate tags, so a fifth slot would need both a new constant
	/// and a new Tag Manager entry.
	/// </summary>
	public const string TAG_PARTY_UNIT_1 = "PartyUnit_1";
	public const string TAG_PARTY_UNIT_2 = "PartyUnit_2";
	public const string TAG_PARTY_UNIT_3 = "PartyUnit_3";
	public const string TAG_PARTY_UNIT_4 = "PartyUnit_4";
	public const string TAG_TIMER = "Timer";
	public const string TAG_BUTTON_REFRESH = "ButtonRefresh";
	public const string TAG_BUTTON_DECISION = "ButtonDecision";
	public const string TAG_FADE_BG = "FadeBg";
	public const string TAG_REFRESH_NUM = "RefreshNum";
	public const string TAG_BUTTON_RETURN = "ButtonReturn";
	public const string TAG_BUTTON_HOME = "ButtonHome";
	public const string TAG_EVENT_SYSTEM = "EventSystem";
	public const string TAG_SCROLLVIEW_QUESTS = "ScrollViewQuests";	
	public const string TAG_ICON_UNIT	= "IconUnit";
	public const string TAG_ENEMY_LEADER_ICON = "EnemyLeaderIcon";
	public const string TAG_PARTY_LEADER_ICON = "PartyLeaderIcon";
	public const string TAG_SUM_ENEMY_COMBO_NUM = "SumEnemyComboNum";
	public const string TAG_GLOBAL_ENEMY_GUTS_NUM = "GlobalEnemyGutsNum";
	public const string TAG_DIFF_ENEMY_COMBO_NUM = "DiffEnemyComboNum";
	public const string TAG_WAVE_NUM = "WaveNum";
	public const string TAG_TACTIC_EFFECT_UNIT	= "TacticEffectUnit";
	public const string TAG_TACTIC_TYPE_NAME	= "TacticTypeName";
	public const string TAG_TACTIC_ATTACK_TYPE_NAME	= "TacticAttackTypeName";
	public const string TAG_FX_LV_UP	= "FxLvUp";
	public const string TAG_FX_PLASMA	= "FxPlasma";
	public const string TAG_FX_TRAINING	= "FxTraning";
	public const string TAG_FX_STAR	= "FxStar";
	
	public const string TAG_FX_GOLD	= "FxGold";
	public const string TAG_FX_FOOD	= "FxFood";
	public const string TAG_FX_MOVESTAR	= "FxMoveStar";
	public const string TAG_BLUE_SQ	= "BlueSq";
	public const string TAG_RED_SQ	= "RedSq";
	public const string TAG_CANVAS_MODAL_SHOP	= "CanvasModalShop";
	public const string TAG_BUTTON_PARTY_MENBER	= "ButtonPartyMember";

	public const string TAG_GACHA_LIST_ITEM	= "GachaListItem";

	//Sortinglayer名
	public const string SORTING_LAYER_DEFAULT 	= "Default";
	/// <summary>
	/// Sorting layer names must match the project's Tags and Layers settings; draw order comes from
	/// the order of that settings list, not from the order here.
	/// </summary>
	public const string SORTING_LAYER_RANGE 	= "Range";
	public const string SORTING_LAYER_DYNAMIC_RANGE = "DynamicRange";
	public const string SORTING_LAYER_DYNAMIC_LINE = "DynamicLine";
	public const string SORTING_LAYER_LINE 		= "Line";
	public const string SORTING_LAYER_LinkedMark = "LinkedMark";
	public const string SORTING_LAYER_UNIT	 	= "Unit";
	public const string SORTING_LAYER_UI 		= "UI";
	public const string SORTING_LAYER_DYNAMIC_UNIT = "DynamicUnit";
	public const string SORTING_LAYER_DYNAMIC_UI = "DynamicUI";
	public const string SORTING_LAYER_TILE		= "Tile";
	public const string SORTING_LAYER_COMMON_UI		= "CommonUI";

	//Path
	public const string PATH_PREFAB_PARTY_UNIT = "Views/Battle/PartyUnit";
	/// <summary>
	/// These are Resources.Load paths: relative to any Resources folder, with forward slashes and
	/// no file extension.
	/// </summary>
	public const string PATH_PREFAB_ENEMY_UNIT = "Views/Battle/EnemyUnit";
	public const string PATH_PREFAB_ENEMY_RANGE = "Views/Battle/EnemyRange";
	public const string PATH_PREFAB_RANGE = "Views/Battle/Range";
	public const string PATH_PREFAB_ENEMY_RANGE_LINK = "Views/Battle/EnemyRangeLink";
	public const string PATH_PREFAB_RANGE_LINK = "Views/Battle/RangeLink";
	public const string PATH_PREFAB_BLUE_SQ = "UI/BlueSq";
	public const string PATH_PREFAB_RED_SQ = "UI/RedSq";
	public const string PATH_PREFAB_BALLOON = "UI/Balloon";
	/// <summary>
	/// Ends in a slash so a sprite name can be appended directly: PATH_PREFAB_SPRITE + "icon" gives
	/// "Sprites/icon".
	/// </summary>
	public const string PATH_PREFAB_SPRITE = "Sprites/";

	//prefabHannsho
	public const string PATH_PREFAB_UNITS_RECORD = "Views/PartyOrganization/UnitsRecord";
	/// <summary>
	/// iPad variant of the record prefab above; the two paths name separate prefabs, so a layout
	/// change made in one does not carry over to the other.
	/// </summary>
	public const string PATH_PREFAB_UNITS_RECORD_FOR_IPAD = "Views/PartyOrganization/UnitsRecordForIpad";  // 追加 20150715
	public const string PATH_PREFAB_LEVEL_RECORD = "Views/QuestLevel/LevelRecord";
	public const string PATH_PREFAB_LEVEL_RECORD_FOR_IPAD = "Views/QuestLevel/LevelRecordForIpad";
	public const string PATH_PREFAB_SCOUT_UNITS_RECORD = "Views/Scout/ScoutUnitsRecord";

	//GameObject
	public const string GAMEOBJ_STATUS_CANVAS = "StatusCanvas";
	/// <summary>
	/// These are object names for GameObject.Find, which matches the whole name and finds only
	/// active objects.
	/// </summary>
	public const string GAMEOBJ_ENEMY_STATUS_CANVAS = "EnemyStatusCanvas";
	public const string GAMEOBJ_UNIT_BASE = "UnitBase";
	public const string GAMEOBJ_TURN = "Turn";
	/// <summary>
	/// Same text as TAG_UNIT, but used as an object name; tags and names are matched separately, so
	/// the two can find different objects.
	/// </summary>
	public const string GAMEOBJ_UNIT = "Unit";

	//Layer名
	public static readonly int LAYER_EVERYTHING 	= ~0;	// マスク値（全レイヤー）
	/// <summary>
	/// A mask with no bits set matches no layer, while LAYER_EVERYTHING above sets all 32 bits.
	/// </summary>
	public static readonly int LAYER_NOTHING 		= 0;	// マスク値（レイヤーなし）
	/// <summary>
	/// Unlike the two masks above, NameToLayer returns a layer index from 0 to 31, or -1 for an
	/// undefined name; 1 &lt;&lt; index turns the index into a mask.
	/// </summary>
	public static readonly int LAYER_DEFAULT 		= LayerMask.NameToLayer("Default");
	/// <summary>
	/// "UI" is a built-in Unity layer, so this resolves to index 5.
	/// </summary>
	public static readonly int LAYER_UI 			= LayerMask.NameToLayer("UI");
	/// <summary>
	/// "Enemy" is a user layer that must exist in the project settings; if it is missing this is
	/// -1, and 1 &lt;&lt; -1 evaluates to 1 &lt;&lt; 31, which is layer 31's bit.
	/// </summary>
	public static readonly int LAYER_ENEMY 			= LayerMask.NameToLayer("Enemy");
	

}
