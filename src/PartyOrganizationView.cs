/*
 * Shows the player's units as tiles and lets one be picked as leader before a quest, then confirms
 * the food cost and loads the next view. Load reads the quest level and quest unit id from the
 * view parameters and works out the food the quest needs. It then fills five-tile rows under the
 * scroll contents and shows the leader's stats, portrait and battle figure. Tapping a tile changes
 * only what is shown and selectedUnitId. The leader is saved through UnitManager when the food
 * modal is filled in or confirmed, and button closures read the quest ids, user and boost flag
 * from fields when tapped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PartyOrganizationView : View
{
	//ユニットタイル表示用ユーザーユニット
	List<Entity.UserUnit> userUnits;

	/// <summary>
	/// 選択したユニットのID
	/// </summary>
	private int selectedUnitId;

	/// <summary>
	/// 戦術ルールを表示するテキスト
	/// </summary>
	[SerializeField] Text textTactic;

	/// <summary>
	/// 装備を表示するテキスト
	/// </summary>
	[SerializeField] Text textArmTypeName;

	/// <summary>
	/// 属性を表示するテキスト
	/// </summary>
	[SerializeField] Text tacticAttackTypeName;

	/// <summary>
	/// パワーを表示するテキスト
	/// </summary>
	[SerializeField] Text textAttack;

	/// <summary>
	/// HPを表示するテキスト
	/// </summary>
	[SerializeField] Text textHp;

	/// <summary>
	/// 属性を表示するテキスト
	/// </summary>
	[SerializeField] Text textAttribution;

	/// <summary>
	/// 成長タイプを表示するテキスト
	/// </summary>
	[SerializeField] Text textGrowth;

	/// <summary>
	/// LVを表示するテキスト
	/// </summary>
	[SerializeField] Text textTacticLevel;

	/// <summary>
	/// 覚醒段階を表示するテキスト
	/// </summary>
	[SerializeField] Text textArousal;

	/// <summary>
	/// レア度を表示するテキスト
	/// </summary>
	[SerializeField] Text textRarity;

	/// <summary>
	/// 現在のユニットの経験値を表示するテキスト
	/// </summary>
	[SerializeField] Text textCurrentExp;

	/// <summary>
	/// ステータス欄にあるリーダーユニットのレベル表示用テキスト
	/// </summary>
	[SerializeField] Text textLevelBar;

	/// <summary>
	/// ステータス欄にあるリーダーユニット名表示用テキスト
	/// </summary>
	[SerializeField] Text textLeaderUnitName;

	/// <summary>
	/// ユニットの経験値表示用ゲージ
	/// </summary>
	[SerializeField] Scrollbar scrollBarUnitExp;

	/// <summary>
	/// 射出位置的なもの
	/// </summary>
	[SerializeField] GameObject attackArea;

	/// <summary>
	/// 名前変更ボタン
	/// </summary>
	[SerializeField] Button renameButton;

	/// <summary>
	/// 名前変更フィールド
	/// </summary>
	[SerializeField] InputField renameField;

	//モーダル
	[SerializeField] GameObject CanvasModal;
	/// <summary>
	/// Close, Random and Free sit in the mode choice modal opened by the leader decision button;
	/// Random and Free open the food modal with the free flag false and true.
	/// </summary>
	[SerializeField] GameObject ButtonModalClose;
	[SerializeField] GameObject ButtonRandom;
	[SerializeField] GameObject ButtonFree;

	//食料
	[SerializeField] GameObject CanvasModalFood;
	/// <summary>
	/// In the food modal, requireResources shows a food or ruby sprite, and ButtonNormal gets its
	/// confirm listener from SetRequiredResourceText each time the cost is redrawn.
	/// </summary>
	[SerializeField] GameObject ButtonFoodModalClose;
	[SerializeField] GameObject requireResources;
	[SerializeField] GameObject ButtonCancel;

	[SerializeField] GameObject ButtonBoost;
	[SerializeField] GameObject ButtonNormal;
	[SerializeField] Text textModalTitle;
	[SerializeField] Text textModalInfo;
	[SerializeField] Text resourceText;
	[SerializeField] Text foodResources;
	[SerializeField] Text boostText;
	[SerializeField] Toggle Toggleboost;

	/// <summary>
	/// Set by the toggle listeners that Free and Random install; it doubles the cost and is passed
	/// on to the next view. Load never resets it, so it carries over between openings of the modal.
	/// </summary>
	bool isBoost = false;

	/// <summary>
	/// Base food cost from Load; SetRequiredResourceText doubles only a local copy for boost, so
	/// this field always holds the unboosted value.
	/// </summary>
	private int requiredFood;
	
    /// <summary>
    /// Reports the screen by the class's full name, then builds it from the parameters: quest
    /// level, then quest unit id.
    /// </summary>
    protected override void OnOpen(params object[] parameters )
	{
		GoogleAnalytics.Client.SendScreenHit(this.GetType().FullName);
		Load(parameters);
	}
	
	/// <summary>
	/// Rebuilds everything from the passed parameters, so they must hold the same two ints as on
	/// open, then shows again what OnSuspend hid.
	/// </summary>
	protected override void OnResume (params object[] parameters)
	{
		Load (parameters);
		ActiveUI (true);
	}
	
	protected override void OnSuspend ()
	{
		ActiveUI (false);
	}
	
	/// <summary>
	/// リーダーユニットを設定する
	/// </summary>
	public Entity.UserUnit LeaderUserUnit {
		get {
			return leaderUserUnit;
		}
		// Assigning a unit redraws the whole status panel, so Load and every tile tap go through
		// this setter rather than the field. Attack and HP come from Model.Unit and are floored,
		// so 123.9 shows as 123. The setter saves nothing.
		set {
			leaderUserUnit = value;
			var unit = SingletonMonoBehaviourFast<UnitManager> .Instance.FindUnit (leaderUserUnit.unitId.Value);
			var unitModel = new Model.Unit (value);
			var attack = Math.Floor ((double)unitModel.Attack);
			this.textAttack.text = attack.ToString ();
			var hp = Math.Floor ((double)unitModel.Hp);
			this.textHp.text = hp.ToString ();
			this.textGrowth.text = unit.growthTypeName.ToString();
			this.textArousal.text = this.leaderUserUnit.arousal.ToString () + "/" + unit.arousalBound.ToString ();
			this.textRarity.text = unit.unitRarityName;
			this.textLevelBar.text = "Lv." + this.leaderUserUnit.level.ToString();
			this.textAttribution.text = unit.attributionName.ToString ();
			this.textTactic.text = unit.tacticTypeName.ToString ();
			this.textLeaderUnitName.text = leaderUserUnit.userUnitName.ToString ();
			this.textTacticLevel.text = this.leaderUserUnit.tacticLevel.ToString ();
			this.tacticAttackTypeName.text = unit.tacticAttackTypeName.ToString ();
			this.textArmTypeName.text = unit.armTypeName.ToString ();
			float requiredUnitExpToTheNextLevel = SingletonMonoBehaviourFast<UnitManager> .Instance
				.GetRequiredUnitExpToTheNextLevel (this.leaderUserUnit.level.Value, unit.unitRarityId.Value);
			// The gauge is the fraction of exp toward the next level, for example 30 of 120 gives
			// 0.25, as in HomeView.
			this.scrollBarUnitExp.size = this.leaderUserUnit.exp.Value / requiredUnitExpToTheNextLevel;
			this.textCurrentExp.text = this.leaderUserUnit.exp.ToString () + "/" + requiredUnitExpToTheNextLevel;
			// The rename field starts from the current name, so an edit begins with it.
			this.renameField.text = leaderUserUnit.userUnitName;
		}
	}
	
	/// <summary>
	/// UIのアクティブを切り替える
	/// </summary>
	/// <param name="active">If set to <c>true</c> active.</param>
	private void ActiveUI(bool active) {
		// These three objects are found by tag in Awake and are checked for null; the serialized
		// stat texts are used without checks.
		if (iconUnit != null) {
			iconUnit.SetActive (active);
		}
		if(contents != null) {
			contents.SetActive(active);
		}
		if(attackArea != null) {
			attackArea.SetActive (active);
		}
		// Each stat text is hidden through its parent, so the frame around it goes with it.
		textTactic.transform.parent.gameObject.SetActive (active);
		textArmTypeName.transform.parent.gameObject.SetActive (active);
		tacticAttackTypeName.transform.parent.gameObject.SetActive (active);
		textAttack.transform.parent.gameObject.SetActive (active);
		textHp.transform.parent.gameObject.SetActive (active);
		textAttribution.transform.parent.gameObject.SetActive (active);
		textGrowth.transform.parent.gameObject.SetActive (active);
		textTacticLevel.transform.parent.gameObject.SetActive (active);
		textArousal.transform.parent.gameObject.SetActive (active);
		textRarity.transform.parent.gameObject.SetActive(active);
		textCurrentExp.transform.parent.gameObject.SetActive(active);
		textLevelBar.transform.parent.gameObject.SetActive(active);
		scrollBarUnitExp.transform.parent.gameObject.SetActive(active);
	}
	
	/// <summary>
	/// Redraws the food modal for the chosen mode and rebinds the confirm button; old listeners are
	/// cleared first so only the current mode's action runs. With boost a base cost of 10 becomes
	/// 20.
	/// </summary>
	private void SetRequiredResourceText(bool isFree)
	{
        var requiredFood = this.requiredFood;
        if (isBoost)
            requiredFood *= 2;

		resourceText.text = requiredFood.ToString ();
		foodResources.text = user.food.ToString();

		var button = ButtonNormal.GetComponent<UnityEngine.UI.Button>();
		button.onClick.RemoveAllListeners();
		// A null food count skips this branch and is treated as enough food. With a cost of 20 and
		// 15 food, surplusFood is 5, and the labels switch to the ruby price for those 5 and the
		// player's total rubies.
		if (user.food != null && user.food < requiredFood) {
			var surplusFood = requiredFood - user.food.Value;
			var requiredRuby = GameUtils.ExchangeFoodToRuby (surplusFood);
			GameUtils.ChangeSprite (requireResources, "Sprites/ruby", "ruby");
			textModalInfo.text = "フードが" + surplusFood + "足りません。\n不足分はルビーを使いますか？";
			resourceText.text = requiredRuby.ToString ();
			foodResources.text = user.GetTotalRuby ().ToString ();

			button.onClick.AddListener (() => {
				// Input is blocked while the choice runs and is turned back on only in the branch
				// that saves the leader.
				GameUtils.SetActivationOfEventSystem(false);
				SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
				// Too few rubies closes the modal and opens the store, passing QuestTypeView,
				// without saving the chosen leader.
				if (user.GetTotalRuby () < requiredRuby) {
					CanvasModal.SetActive (false);
					ViewLoader.Instance.CleanLoad ("StoreView", "QuestTypeView");
				} else {
					GameUtils.SetActivationOfEventSystem(true);
					// The leader is saved by the unit id of the picked tile and synced before the
					// next view loads.
					SingletonMonoBehaviourFast<UnitManager>.Instance.UpdateLeaderUserUnit(selectedUnitId);
					SingletonMonoBehaviourFast<UnitManager>.Instance.SyncUserUnits();
					if (isFree) {
						// Free goes to deck organization with quest level, quest unit and boost;
						// the other mode also passes the free flag to the result view.
						ViewLoader.Instance.CleanLoad ("DeckOrganizationView", questLevel, questUnitId, isBoost);
					} else {
						ViewLoader.Instance.CleanLoad ("PartyOrganizationResultView", questLevel, questUnitId, isFree, isBoost);
					}
				}
			});
		} else {
			GameUtils.ChangeSprite(requireResources, "Sprites/food", "food");
			// Free mode adds a warning about a lower item drop rate to the prompt.
			if(isFree) {
				textModalInfo.text = "フードを使って\nダンジョンに行きますか？\nフリー選択は\nアイテムのドロップ率が\n下がります";
			} else {
				textModalInfo.text = "フードを使って\nダンジョンに行きますか？";
			}
			// The chosen unit is saved as leader and synced here when food suffices; the ruby path
			// saves it when it goes on to the quest, not when it sends the player to the store.
			SingletonMonoBehaviourFast<UnitManager>.Instance.UpdateLeaderUserUnit(selectedUnitId);
			SingletonMonoBehaviourFast<UnitManager>.Instance.SyncUserUnits();
			// With enough food, confirming only loads the next view, since the leader was saved
			// above.
			button.onClick.AddListener (() => {
				if(isFree) {	
					ViewLoader.Instance.CleanLoad("DeckOrganizationView", questLevel, questUnitId, isBoost);
				}
				else {
					ViewLoader.Instance.CleanLoad ("PartyOrganizationResultView", questLevel, questUnitId, isFree, isBoost);
				}
			});
		}
	}
	
	/// <summary>
	/// Input stays off from here to the last line, so taps can't reach half-built tiles.
	/// parameters[0] and [1] must be boxed ints; any other type throws on the cast.
	/// </summary>
	private void Load(params object [] parameters)
	{
		GameUtils.SetActivationOfEventSystem(false);
		questLevel = (int)parameters [0];
		questUnitId = (int)parameters [1];
		
		// Return goes back to the quest level list for the same quest unit; listeners are cleared
		// first because Load runs again on resume.
		var buttonReturionButton = buttonReturn.GetComponent<UnityEngine.UI.Button>();
		buttonReturionButton.onClick.RemoveAllListeners();
		buttonReturionButton.onClick.AddListener (() => {
				ViewLoader.Instance.CleanLoad ("QuestLevelView", questUnitId);
		});
		
		user = SingletonMonoBehaviourFast<UserManager> .Instance.FindUser ();
		questUnit = SingletonMonoBehaviourFast<UnitManager> .Instance.FindUnit (questUnitId);
		var questType = questUnit.adventSortOrder != 0 ? UnitManager.ScoutType.Advent : UnitManager.ScoutType.Normal;
		var questNo = SingletonMonoBehaviourFast<UnitManager> .Instance.GetQuestNo (questUnit.unitId.Value, questType);
		var challengeLevelOffset = GameUtils.GetChallengeLevelOffset (questNo);
		var unitId = questUnit.unitRarityId.Value;
		var isRare = questUnit.adventSortOrder.Value == 0 ? false : true;
		// Kept for SetRequiredResourceText, which runs later from the Free and Random buttons.
		requiredFood = GameUtils.GetRequireFood (questNo, questLevel, isRare, unitId);
		
		//ゲーム画面上にあるユニット表示領域表示用オブジェクト
		GameObject unitsRecord = null;
		
		//ゲーム画面上にあるユニット表示領域表示用オブジェクトの子オブジェクト
		List<GameObject> unitsRecords = null;
		
		userUnits = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUserUnits();
		
		//生成したUnitsRecordの数
		int unitsRecordCount = 0;
		
		//ゲーム画面上にあるスクロール可能エリアの子オブジェクト
		var childrenOfScrollViewContents = GameObjectUtility.FindChildren(contents);
		// Tiles shown by an earlier load are hidden first; the loop below shows one for each unit
		// held now, so a unit no longer held leaves no tile behind.
		foreach (var record in childrenOfScrollViewContents) {
			foreach (var tile in GameObjectUtility.FindChildren(record)) {
				tile.SetActive(false);
			}
		}
		
		//ユニットタイル表示
		for(var i = 0; i < userUnits.Count; i ++)
		{
			// The unit with leader == 1 becomes the shown leader. Its stats fill through the
			// setter, and selectedUnitId is seeded so confirming without a tap keeps it. Its
			// full-size art goes to iconUnit, and any battle figure left from before is destroyed
			// so the one built after the loop is the only one.
			if (userUnits [i].leader != null && userUnits [i].leader == 1) {
					LeaderUserUnit = userUnits [i];
					selectedUnitId = LeaderUserUnit.unitId.Value;
					var imagePath = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString() + "_" + LeaderUserUnit.unitId.ToString();
					var bundleName = imagePath;
					SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(bundleName, imagePath, iconUnit);

					var PartyUnits = GameObjectUtility.FindChildren (attackArea);
					for (var index = 0; index < PartyUnits.Count; index++) {
						if (PartyUnits [index].name.Equals("PartyUnit")) {
							GameObjectUtility.Destroy (PartyUnits [index]);
						}
					}
			}
			
			//ユーザーユニットが5の倍数の時 = UnitsRecordオブジェクトの表示エリアに表示する個数を満たしたとき
			if(i % 5 == 0)
			{
				// Rows already under contents are reused by position and only missing ones are
				// instantiated, so reopening does not duplicate rows. Rows beyond the current unit
				// count keep their tiles hidden.
				if ( ( 0 == childrenOfScrollViewContents.Count ) || ( childrenOfScrollViewContents.Count <= unitsRecordCount ) || ( null == childrenOfScrollViewContents [ unitsRecordCount ] ) )
				{
					//表示エリアオブジェクトを生成
					unitsRecord = GameObjectUtility.AddChild(contents, "Views/PartyOrganization/UnitsRecord", true);
					unitsRecord.name = "UnitsRecord_" + unitsRecordCount.ToString();
				}
				else
				{ 
						unitsRecord = childrenOfScrollViewContents[unitsRecordCount];
				}
				
				// With 12 units, rows start at i = 0, 5 and 10, so three rows are used.
				unitsRecordCount ++;
				
				//表示エリアオブジェクトのの子オブジェクトを取得
				unitsRecords = GameObjectUtility.FindChildren(unitsRecord);
			}
			
			//生成したユニットタイルを5で割ったときの余りで、表示エリアオブジェクトの子オブジェクトを呼び出す
			var n = i % 5;
			// The slot is i % 5 within the current row: unit 7 lands in the second row, slot 2.
			// The bundle and asset names are the same string, built from a screen-width size and
			// the unit id.
			var imagePath_ = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString() + "_" + userUnits[i].unitId.ToString();
			var bundleName_ = imagePath_;
			var iconUnit_ = GameObjectUtility.FindChild("Icon", unitsRecords[n]);
			
			SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(bundleName_, imagePath_, iconUnit_);
			// Declared inside the loop, so each tile's closure keeps its own unit rather than the
			// shared index.
			var userUnit = userUnits[i];
			var unitsRecordsButton = unitsRecords [n].GetComponent<UnityEngine.UI.Button>();
			// Clearing first keeps a reused row from also running the handler of the unit it
			// showed before.
			unitsRecordsButton.onClick.RemoveAllListeners();
			unitsRecordsButton.onClick.AddListener(() =>
				{
					// A tap shows the unit as leader and builds its battle figure in the attack
					// area but saves nothing; the food modal later saves selectedUnitId.
					GameUtils.SetActivationOfEventSystem(false);
					var imagePath = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString() + "_" + userUnit.unitId.ToString();
					var bundleName = imagePath;
					selectedUnitId = userUnit.unitId.Value;

					SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(bundleName, imagePath, iconUnit);
					LeaderUserUnit = userUnit;
					var unitModel = new Model.Unit(userUnit);
					//前回分のUnitを消す
					var PartyUnits = GameObjectUtility.FindChildren (attackArea);
					for (var index = 0; index < PartyUnits.Count; index++) {
						if (PartyUnits [index].name.Equals("PartyUnit")) {
							GameObjectUtility.Destroy (PartyUnits [index]);
						}
					}
					var PartyUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit (attackArea, unitModel, userUnit.unitId.ToString (), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas", 100f, true);
					// Scaled to 0.62 on x and y to fit the attack area, the same as the leader
					// figure built after the loop.
					PartyUnit.GetComponent<RectTransform> ().localScale = new Vector3 (0.62f, 0.62f, 0f);
					var unitBase = GameObjectUtility.FindChild ("UnitBase", PartyUnit);
					var unitImage = GameObjectUtility.FindChild ("Unit", unitBase);
					var tileImagePath = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString() + "_" + userUnit.unitId.ToString();
					// The figure's Unit image gets the tile-size art, not the full-size art used
					// for iconUnit.
					SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(tileImagePath, tileImagePath, unitImage);
					GameUtils.SetActivationOfEventSystem(true);
				}
			);
			// Showing the slot undoes the hiding done at the start of Load.
			unitsRecords[n].SetActive(true);
		}
		
		//リーダーユニットを表示
		var bundleNameOfTileUnit = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString() + "_"
		                           + SingletonMonoBehaviourFast<UnitManager> .Instance.FindUnit (this.leaderUserUnit.unitId.Value).unitId.ToString ();
		// Needs leaderUserUnit set, either by a unit with leader == 1 in the loop or by an earlier
		// load.
		var LeaderUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit (attackArea, new Model.Unit(LeaderUserUnit), LeaderUserUnit.unitId.ToString (), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas", 100f, true);
		LeaderUnit.GetComponent<RectTransform> ().localScale = new Vector3 (0.62f, 0.62f, 0f);
		var unitImage_ = GameObjectUtility.FindChild ("Unit", GameObjectUtility.FindChild ("UnitBase", LeaderUnit));
		SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle (bundleNameOfTileUnit, bundleNameOfTileUnit, unitImage_);
		
		//出発ボタン
		var buttonLeaderDecisionButton = buttonLeaderDecision.GetComponent<UnityEngine.UI.Button>();
		buttonLeaderDecisionButton.onClick.RemoveAllListeners();
		buttonLeaderDecisionButton.onClick.AddListener(() =>
		{
			// Only opens the mode choice modal; nothing is saved or paid here.
			CanvasModal.SetActive(true);
		});
		
		//食料モーダル
		ButtonFoodModalClose.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
		{
			CanvasModalFood.SetActive(false);
		});
		
		ButtonCancel.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
			CanvasModalFood.SetActive(false);
		});
		
		// ButtonNormal gets its listener back when SetRequiredResourceText runs.
		var normalButton = ButtonNormal.GetComponent<UnityEngine.UI.Button>();
		normalButton.onClick.RemoveAllListeners();
		
		var boostButton = ButtonBoost.GetComponent<UnityEngine.UI.Button>();
		boostButton.onClick.RemoveAllListeners();
	
		// Passes the toggle state as the free flag; opening Free or Random replaces this listener
		// with one that sets isBoost and keeps that mode.
		Toggleboost.onValueChanged.AddListener((bool isOn) => {
			SetRequiredResourceText(isOn);
		});
		
		//free
		ButtonFree.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
			{
				CanvasModalFood.SetActive(true);
				// The cost is drawn before the toggle is rebound, so it uses isBoost as left by
				// the last toggle.
				SetRequiredResourceText(true);
				Toggleboost.onValueChanged.RemoveAllListeners();
				Toggleboost.onValueChanged.AddListener((bool isOn) => {
					isBoost = isOn;
					SetRequiredResourceText(true);
				});
			}
		);
		
		//random
		ButtonRandom.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
			{
				CanvasModalFood.SetActive(true);
				SetRequiredResourceText(false);
				Toggleboost.onValueChanged.RemoveAllListeners();
				Toggleboost.onValueChanged.AddListener((bool isOn) => {
					isBoost = isOn;
					SetRequiredResourceText(false);
				});
			}
		);
		// Input comes back only after all tiles and listeners are in place.
		GameUtils.SetActivationOfEventSystem(true);
	}
    #region UI Callbacks
	/// <summary>
	/// Screen-space canvases get the main camera. A height-to-width ratio between 1.32 and 1.34,
	/// such as 1024 by 768 giving about 1.333, switches their scaler to an 852 by 1136 reference.
	/// </summary>
	void Awake() {
		var gameObjects = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
		foreach(GameObject gameObject in gameObjects) {
			gameObject.GetComponent<Canvas>().worldCamera = Camera.main;
		}
		var resolution = (float)Screen.height / (float)Screen.width;
		if((resolution < 1.34f) && (1.32f < resolution )) {
			foreach(GameObject gameObject in gameObjects) {
				gameObject.GetComponent<CanvasScaler>().referenceResolution = new Vector2 (852f, 1136f);
			}
		}
		// Load, ActiveUI and the tile handlers use these tagged objects; with no object for a tag
		// the field is null.
		iconUnit = GameObject.FindGameObjectWithTag ("IconUnit");
		contents = GameObject.FindGameObjectWithTag("ScrollViewContents");
		buttonLeaderDecision = GameObject.FindGameObjectWithTag ("ButtonLeaderDecision");
		buttonReturn = GameObject.FindGameObjectWithTag ("ButtonReturn");
		buttonHome = GameObject.FindGameObjectWithTag ("ButtonHome");
		buttonHome.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
		{
				ViewLoader.Instance.CleanLoad("HomeView");
		});
		
		// Ending an edit hands the new name to UnitManager; the rename button only focuses the
		// field.
		renameField.onEndEdit.AddListener (onUnitnameEndEdit);
		renameButton.onClick.AddListener (()=>{
			renameField.Select();
		});
		this.ButtonModalClose.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
		    {
				CanvasModal.SetActive(false);
			}
		);
	}
	#endregion
	
	
	#region UI Event Handler
	
	/// <summary>
	/// Passes the text, the field and the unit currently shown as leader, which may be a tapped
	/// unit not yet saved.
	/// </summary>
	public void onUnitnameEndEdit(string content)
	{
		SingletonMonoBehaviourFast<UnitManager>.Instance.onUnitnameEndEdit (content, renameField, LeaderUserUnit);
	}
	
	#endregion
	
	protected override void OnClose()
	{
	}
    #region private parameters
    /// <summary>
    /// Set by Load and read by button closures when tapped, so a later Load changes what they pass.
    /// </summary>
    private int questLevel;
	private int questUnitId;
	private Entity.Unit questUnit;
	private Entity.User user;
	/// <summary>
	/// Backing field of LeaderUserUnit; renaming and the figure built after the tile loop read it.
	/// </summary>
	private Entity.UserUnit leaderUserUnit;
	private GameObject iconUnit;
	private GameObject contents;
	private GameObject buttonLeaderDecision;
	private GameObject buttonReturn;
	private GameObject buttonHome;
    #endregion
    #region hoge
    private bool resolution43;
    #endregion
}
