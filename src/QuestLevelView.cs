/*
 * Builds the level-select screen for one quest unit. Load runs on every open and resume: it reads
 * the unit id from parameters[0], fills the unit's labels through the QuestUnit setter, loads its
 * full portrait and spawns a scaled enemy unit in the attack area. It then walks the scroll-view
 * rows to number each level button, set its food cost, and lock or unlock it from the user's
 * recorded quests. Touch input is off while Load runs, and ActiveUI hides the same panels on
 * suspend. Awake wires the buttons that don't depend on the loaded unit; the return button is
 * rewired in each Load.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using Entity;

public class QuestLevelView : View {

	int questUnitId;

	[SerializeField]
	Text textTactic;
	[SerializeField]
	Text textTacticEffect;
	[SerializeField]
	Text textArmTypeName;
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
	GameObject ButtonModalCommit;
	[SerializeField]
	Button ButtonModalClose;
	[SerializeField]
	Button ButtonCancel;
	[SerializeField]
	GameObject CanvasModal;
	[SerializeField]
	Text resourceText;
	[SerializeField]
	GameObject requireResources;
	[SerializeField]
	Button ModalInfoButton;
	[SerializeField]
	Button characterStoryButton;
	[SerializeField]
	Text foodResources;

	Entity.User user;
	Unit questUnit;
	GameObject iconUnit;
	GameObject contents;
	string returnView;

	string spriteFoodName = "food";
	string spriteRubyName = "ruby";
	bool resolution43;

	GameObject buttonReturn;

	/// <summary>
	/// The setter copies seven display names into the labels, so assigning null throws a
	/// NullReferenceException when growthTypeName is read.
	/// </summary>
	public Unit QuestUnit {
		get { return questUnit; }
		set { 
			questUnit = value;
	        textGrowth.text = questUnit.growthTypeName;
			textAttribution.text = questUnit.attributionName;
			textTactic.text = questUnit.tacticTypeName;
			textTacticEffect.text = questUnit.tacticAttackTypeEffect;
			textUnitname.text = questUnit.unitTypeName;
			textArmTypeName.text = questUnit.armTypeName;
			textRarity.text = questUnit.unitRarityName;
		}
	}

	/// <summary>
	/// Plays the decision sound and hands off to the button's party-organization step.
	/// </summary>
	public void OpenModal (int userFood, int requireFood, ButtonLevel button) {
		SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_decision");
		button.GoToPartyOrganization ();
	}
	
	protected override void OnOpen (params object[] parameters) {
		GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
		Load (parameters);
	}

	protected override void OnResume (params object[] parameters) {
		Load (parameters);
	}

	protected override void OnSuspend () {
		ActiveUI (false);
	}

	/// <summary>
	/// iconUnit and contents are only looked up by tag in Load, so they are null-checked for a
	/// suspend that comes before the first Load; each label is toggled through its parent object
	/// rather than the Text itself.
	/// </summary>
	void ActiveUI(bool active) {
		if (iconUnit != null) iconUnit.SetActive(active);
		if (contents != null) contents.SetActive(active);
		if (attackArea != null) attackArea.SetActive(active);
		textTactic.transform.parent.gameObject.SetActive(active);
		textArmTypeName.transform.parent.gameObject.SetActive(active);
		textUnitname.transform.parent.gameObject.SetActive(active);
		textAttribution.transform.parent.gameObject.SetActive(active);
		textGrowth.transform.parent.gameObject.SetActive(active);
	}

	void Load(params object[] parameters) {
		// ボタン以外のタッチを非アクティブにする
		GameUtils.SetActivationOfEventSystem(false);
		user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
		// クエストLv取得
		int questMaxLevel = SingletonMonoBehaviourFast<UnitManager>.Instance.FindQuestMaxLevel();
		// unitImage生成開始
		if(iconUnit == null) iconUnit = GameObject.FindGameObjectWithTag("IconUnit");
		// parameters[0] must be a boxed int; an empty array or another type throws here before
		// anything is drawn.
		questUnitId = (int) parameters[0];
		QuestUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(questUnitId);
		// Load runs on every open and resume, so earlier handlers are removed before the
		// return button gets its handler for the current parameters.
		buttonReturn.GetComponent<Button>().onClick.RemoveAllListeners();
		// Quests with adventSortOrder 0 return to QuestView, which also gets "Gacha" when a second
		// parameter is present and unboxes to true; every other quest returns to QuestTypeView.
		buttonReturn.GetComponent<Button>().onClick.AddListener(() => {
			UnitManager.ScoutType scoutType = UnitManager.ScoutType.Normal;
			if(QuestUnit.adventSortOrder == 0) scoutType = UnitManager.ScoutType.Normal;
			else scoutType = UnitManager.ScoutType.Advent;
			if (scoutType == UnitManager.ScoutType.Normal) {
				if(parameters.Length > 1 && (bool) parameters[1]) {
					ViewLoader.Instance.CleanLoad("QuestView", "Gacha");
				}else {
					ViewLoader.Instance.CleanLoad("QuestView");
				}
			}
			else ViewLoader.Instance.CleanLoad("QuestTypeView");
		});
		// The asset name joins "unit_f_", a size bucket chosen from the screen width and the unit
		// id; the same string is used as both resource and sprite name.
		string unitName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + questUnitId;
		string resourceName = unitName;
		SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(resourceName, unitName, iconUnit);
		// unitImage生成終了
		// CustomScrollViewContents取得
		if(contents == null) contents = GameObject.FindGameObjectWithTag("ScrollViewContents");
		// CustomScrollViewContents取得
		// アタックエリア作成
		System.Collections.Generic.List<GameObject> childs = GameObjectUtility.FindChildren(attackArea);
		// Destroys every child of the attack area named EnemyUnit before the new enemy is created.
		for(int count = 0; count < childs.Count;count++) {
			if(childs[count].name.Equals("EnemyUnit")) GameObjectUtility.Destroy(childs[count]);
		}
		// The enemy model is built from the quest unit with 1 as its second argument, placed under
		// the attack area, then scaled to 0.62 on x and y with z scale 0.
		GameObject enemy = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(attackArea, new Model.Unit(questUnit, 1), questUnitId.ToString(), BattleUnit.BattleUnitType.Enemy, "Views/Battle/EnemyUnit", "EnemyStatusCanvas", 100f, true, null);
		enemy.GetComponent<RectTransform>().localScale = new Vector3(0.62f, 0.62f, 0);
		// The tile-size sprite goes on the "Unit" child inside the enemy's "UnitBase" child.
		unitName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + questUnitId;
		SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(unitName, unitName, GameObjectUtility.FindChild("Unit", GameObjectUtility.FindChild("UnitBase", enemy)));
		// アタックエリア作成
		// 数値表示処理scrollviewのContentsに依存
		System.Collections.Generic.List<GameObject> children = GameObjectUtility.FindChildren(contents);
		int j;
		// j counts down from questMaxLevel / 5 to 1, so the row index questMaxLevel / 5 - j rises
		// 0, 1, 2… With a max level of 23 there are 4 rows; integer division drops the 3 leftover
		// levels.
		for (j = questMaxLevel / 5; j > 0; j--) {
			const string path = "Views/QuestLevel/LevelRecord";
			GameObject levelRecord;
			// Rows are created only when contents has no children at all; otherwise existing
			// children are reused by row index, which needs at least as many children as rows.
			if (children.Count == 0){
				levelRecord = GameObjectUtility.AddChild(contents, path, true);
				levelRecord.name = "levelRecord_" + (questMaxLevel / 5 - j);
			}else{
				levelRecord = children[questMaxLevel / 5 - j];
			}
			System.Collections.Generic.List<GameObject> levelRecordChildren = GameObjectUtility.FindChildren(levelRecord);
			for (int levelRecordCount = 0; levelRecordCount < levelRecordChildren.Count; levelRecordCount++) {
				System.Collections.Generic.List<GameObject> level = GameObjectUtility.FindChildren(levelRecordChildren[levelRecordCount]);
				// levelはレコード行によりindex順にカウントされるため、questMaxLevelは切り捨てて使う
				int levelValue = CalcLevel(questMaxLevel / 5 - j, levelRecordCount, levelRecordChildren.Count);
				// The button setup below runs once per grandchild with the same values; only the
				// name checks further down do per-child work.
				foreach(GameObject child in level) {
					
					ButtonLevel buttonLevel = levelRecordChildren[levelRecordCount].GetComponent<ButtonLevel>();
					buttonLevel.Level = levelValue;
					buttonLevel.UnitId = questUnitId;
					buttonLevel.UserFood = (int)user.food;
					// アドベントクエストの判定
					if(QuestUnit.adventSortOrder == 0) buttonLevel.isAdventQuest = false;
					else buttonLevel.isAdventQuest = true;

					UnitManager.ScoutType scoutType = (questUnit.adventSortOrder == 0) ? UnitManager.ScoutType.Normal
						: UnitManager.ScoutType.Advent;
					// The quest number comes from the unit id and scout type; the food cost then
					// depends on it, the level, the advent flag and the rarity.
					int questNo = SingletonMonoBehaviourFast<UnitManager>.Instance.GetQuestNo((int)questUnit.unitId, scoutType);
					buttonLevel.RequireFood = GameUtils.GetRequireFood(questNo, buttonLevel.Level, buttonLevel.isAdventQuest, (int)QuestUnit.unitRarityId);
					// lvの0番目が1行1列になる
					if(j == (questMaxLevel / 5) && levelRecordCount == 0) {
						levelRecordChildren[levelRecordCount].GetComponent<Button>().interactable = true;
						buttonLevel.Enable = true;
					}
					if(child.name.Equals("LabelLevel")) child.GetComponent<Text>().text = levelValue.ToString();
					else if(child.name.Equals("ImageKey")) {
						// levelRecord列の最初以外の場合キー表示可否判定
						if(j == (questMaxLevel / 5) && levelRecordCount == 0) {
							child.SetActive(false);
						}else {
							// Any other level unlocks only when a UserQuest exists for the level
							// before it, e.g. level 7 needs a record for level 6; otherwise the
							// button is disabled and the key shown.
							UserQuest userQuest = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserQuest(questUnitId, levelValue - 1);
							if(userQuest == null) {
								levelRecordChildren[levelRecordCount].GetComponent<Button>().interactable = false;
								buttonLevel.Enable = false;
								child.SetActive(true);
							}else {
								child.SetActive(false);
								levelRecordChildren[levelRecordCount].GetComponent<Button>().interactable = true;
								buttonLevel.Enable = true;
							}
						}
					}
					else if(child.name.Equals("ImageReward")) {
						// The reward marker shows on an unlocked level that has no UserQuest of
						// its own yet. It reads the interactable state set in the key branch, so
						// the key child must come before the reward child in the row for this
						// Load's value to be used.
						UserQuest userQuest = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserQuest(questUnitId, levelValue);
						if(userQuest == null) {
							if(levelRecordChildren[levelRecordCount].GetComponent<Button>().interactable) {
								child.SetActive(true);
							}else {
								child.SetActive(false);
							}
						}else {
							child.SetActive(false);
						}
					}
				}
			}
		}
		// 数値表示処理終了
		ActiveUI (true);
		// Touches come back only after every row has been built.
		GameUtils.SetActivationOfEventSystem(true);
	}

	/// <summary>
	/// Levels count from 1 across rows: record * count + index + 1.
	/// </summary>
	int CalcLevel(int record, int index, int count) {
		return record * count + index + 1;
	}

	/// <summary>
	/// Gives each screen-space canvas the main camera. A height/width ratio between 1.32 and 1.34
	/// (e.g. 1024 / 768 ≈ 1.333) switches the reference resolution to 852x1136 and sets
	/// resolution43.
	/// </summary>
	void Awake() {
		// Canvasカメラセット
		GameObject[] canvasObjs = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
		foreach(GameObject canvasObj in canvasObjs) {
			canvasObj.GetComponent<Canvas>().worldCamera = Camera.main;
		}
		// iPhone4対応
		float resolution = (float) Screen.height / (float) Screen.width;
		if(1.32f < resolution && resolution < 1.34f) {
			resolution43 = true;
			foreach(GameObject canvasObj in canvasObjs) {
				canvasObj.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852, 1136);
			}
		}
		// The return button is only found here; Load sets its listener.
		buttonReturn = GameObject.FindGameObjectWithTag("ButtonReturn");
		// ホーム遷移
		GameObject buttonHome = GameObject.FindGameObjectWithTag("ButtonHome");
		buttonHome.GetComponent<Button>().onClick.AddListener(() => {
			ViewLoader.Instance.CleanLoad ("HomeView");
		});
		characterStoryButton.onClick.AddListener (() => {
			// The unit is looked up at click time, so the tip uses the id from the latest Load.
			Unit unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit (questUnitId);
			SingletonMonoBehaviourFast<TipManager>.Instance.CreateTip (this.gameObject, unit.unitTypeName, unit.description);
		});
		// The close and cancel buttons both play the cancel sound and hide the modal.
		this.ButtonModalClose.onClick.AddListener (() => {
			SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_cancel");
			CanvasModal.SetActive(false);
		});
		ButtonCancel.onClick.AddListener (() => {
			SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_btn_cancel");
			CanvasModal.SetActive(false);
		});
	}
	protected override void OnClose () {}
}
