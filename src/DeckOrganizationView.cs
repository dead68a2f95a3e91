/*
 * Drives a deck-building screen: it lists every owned unit as tiles in rows of five, shows the
 * stats and a battle preview of the selected unit, and keeps a board of party slots in step with
 * the party flag on each in-memory UserUnit. Load rebuilds all of this from UnitManager whenever
 * the view opens or resumes. The tile, slot and leader listeners it installs share one selection
 * routine: set MainUserUnit, swap the full-size portrait, destroy the old PartyUnit preview and
 * create a new one. Tile taps also add a unit to the party or remove it, but nothing goes to
 * UnitManager until the decision button passes the party's unit ids to UpdatePartyUserUnit. Load
 * relies on the tagged objects and slot arrays that Awake caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entity;
using Model;

using UnityEngine;
using UnityEngine.UI;

public class DeckOrganizationView : View {
	/// <summary>
	/// Owned units as returned by FindUserUnitsOrderByLevelDesc; their party flags are edited in
	/// place by tile taps and read by CountPartyUnits and the decision button.
	/// </summary>
	private List<UserUnit> userUnits;

	private int selectedUnitId;

	/// <summary>
	/// Detail panel texts, written by the MainUserUnit setter and shown or hidden through their
	/// parents by ActiveUI.
	/// </summary>
	[SerializeField]
	private Text textTactic;
	[SerializeField]
	private Text textArmTypeName;
	[SerializeField]
	private Text tacticAttackTypeName;
	[SerializeField]
	private Text textAttack;
	[SerializeField]
	private Text textHp;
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
	private Text textCurrentExp;
	[SerializeField]
	private Text textLevelBar;
	[SerializeField]
	private Text textLeaderUnitName;
	[SerializeField]
	private Scrollbar scrollBarUnitExp;
	[SerializeField]
	private GameObject attackArea;
	[SerializeField]
	private Button renameButton;
	[SerializeField]
	private InputField renameField;

	private UserUnit mainUserUnit;
	public UserUnit MainUserUnit {
		get {
            return mainUserUnit;
        }
        set
        {
            mainUserUnit = value;
			// Setting the property repaints the whole detail panel. Fixed attributes come from the
			// Entity.Unit record found by unitId, and attack and hp come from a Model.Unit built
			// on the user unit, floored before display so 123.7 shows as 123.
			Entity.Unit mu = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit((int)mainUserUnit.unitId);
			Model.Unit unit = new Model.Unit(value);

			double attack = Math.Floor(unit.Attack);
			this.textAttack.text = attack.ToString();
			double hp = Math.Floor(unit.Hp);
			this.textHp.text = hp.ToString();
			this.textGrowth.text = mu.growthTypeName.ToString();
			this.textArousal.text = mainUserUnit.arousal.ToString() + "/" + mu.arousalBound.ToString();
			this.textRarity.text = mu.unitRarityName;
			this.textLevelBar.text = "Lv." + mainUserUnit.level.ToString();
			this.textAttribution.text = mu.attributionName.ToString();
			this.textTactic.text = mu.tacticTypeName.ToString();
			this.textLeaderUnitName.text = mainUserUnit.userUnitName.ToString();
			this.textTacticLevel.text = mainUserUnit.tacticLevel.ToString();
			this.tacticAttackTypeName.text = mu.tacticAttackTypeName.ToString(); 
			this.textArmTypeName.text = mu.armTypeName.ToString();
			float requiredExp = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredUnitExpToTheNextLevel ((int)mainUserUnit.level, (int)mu.unitRarityId);
			// The bar size is the share of this level's requirement already earned. For example,
			// exp 30 against a required 120 gives 0.25 and the text "30/120"; the division is done
			// in float because requiredExp is a float.
			this.scrollBarUnitExp.size = (int)mainUserUnit.exp / requiredExp;
			this.textCurrentExp.text = mainUserUnit.exp.ToString() + "/" + requiredExp;
			// The rename field is prefilled with the shown unit's name, and onUnitnameEndEdit
			// later passes this same MainUserUnit.
			this.renameField.text = mainUserUnit.userUnitName;
        }
	}

	/// <summary>
	/// Found by tag in Awake: the full-size portrait object and the scroll view's row container.
	/// </summary>
	private GameObject iconUnit;
	private GameObject contents;

	/**
	 * 「出発」ボタンGameObject
	 */
	public GameObject buttonDecision;
	private GameObject buttonReturn;
	private GameObject buttonHome;
	public GameObject ButtonPartyLeader;

	/// <summary>
	/// Upper limit checked only when a tile tap adds a unit to the party.
	/// </summary>
	private int maxPartyMemberCount = 4;

	public GameObject IconLeaderUnit;
	/// <summary>
	/// Records a screen view under the class's full type name, then builds the screen from the
	/// quest parameters.
	/// </summary>
	protected override void OnOpen(params object[] parameters) {
		GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
		Load (parameters);
	}

	/// <summary>
	/// Resuming rebuilds everything, then shows the panels again that OnSuspend hid.
	/// </summary>
	protected override void OnResume (params object[] parameters) {
		Load (parameters);
		ActiveUI(true);
	}

	protected override void OnSuspend() {
		ActiveUI(false);
	}

	/// <summary>
	/// Only the portrait, grid and preview area are null-checked. For each stat text it toggles the
	/// text's parent object rather than the text itself.
	/// </summary>
	private void ActiveUI(bool active) {
		if (this.iconUnit != null) {
			this.iconUnit.SetActive(active);
		}
		if (contents != null) {
			this.contents.SetActive(active);
		}
		if (attackArea != null) {
			this.attackArea.SetActive(active);
		}
		this.textTactic.transform.parent.gameObject.SetActive(active);
		this.textArmTypeName.transform.parent.gameObject.SetActive(active);
		this.tacticAttackTypeName.transform.parent.gameObject.SetActive(active);
		this.textAttack.transform.parent.gameObject.SetActive(active);
		this.textHp.transform.parent.gameObject.SetActive(active);
		this.textAttribution.transform.parent.gameObject.SetActive(active);
		this.textGrowth.transform.parent.gameObject.SetActive(active);
		this.textTacticLevel.transform.parent.gameObject.SetActive(active);
		this.textArousal.transform.parent.gameObject.SetActive(active);
		this.textRarity.transform.parent.gameObject.SetActive(active);
		this.textCurrentExp.transform.parent.gameObject.SetActive(active);
		this.textLevelBar.transform.parent.gameObject.SetActive(active);
		this.scrollBarUnitExp.transform.parent.gameObject.SetActive(active);
	}

	private int questLevel;
	private int questUnitId;
	private bool isBoost;
	private UserUnit leaderUserUnit;
	private bool resolution43;
	/// <summary>
	/// Expects parameters as quest level (int), quest unit id (int) and boost flag (bool), in that
	/// order; an unboxing cast throws if an entry is missing or of another type. Input is blocked
	/// through the event system for the whole rebuild and released at the end.
	/// </summary>
	private void Load(params object[] parameters) {
		GameUtils.SetActivationOfEventSystem(false);
		this.questLevel = (int)parameters[0];
		this.questUnitId = (int)parameters[1];
		this.isBoost = (bool)parameters[2];
		// Listeners are cleared first because Load runs again on every resume; otherwise each
		// resume would add another handler.
		this.buttonReturn.GetComponent<Button>().onClick.RemoveAllListeners();
		this.buttonReturn.GetComponent<Button>().onClick.AddListener(delegate {
			// Goes back to the party screen with only the quest level and unit id; the boost flag
			// is not passed back.
			ViewLoader.Instance.CleanLoad("PartyOrganizationView", new object[] {questLevel, questUnitId});
			});


		GameObject prefab = null;
		List<GameObject> unitRows = null;
		this.userUnits = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUserUnitsOrderByLevelDesc();
		int k = 0;
		//init scroll view contents
		List<GameObject> records = GameObjectUtility.FindChildren(this.contents);
		// Tiles shown by an earlier load are hidden first; the loop below shows one for each unit
		// held now, so a unit no longer held leaves no tile behind.
		foreach (var record in records) {
			foreach (var tile in GameObjectUtility.FindChildren(record)) {
				tile.SetActive(false);
			}
		}
		//パーティに入っているユニットの順番管理
		int pm = 0;
		//リーダーユニット
		this.leaderUserUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindLeaderUserUnit();
		// After every load the leader is the first unit selected, and the setter fills the detail
		// panel from it.
		this.MainUserUnit = this.leaderUserUnit;
		Model.Unit leaderUnit = new Model.Unit(this.leaderUserUnit);
		this.selectedUnitId = (int)this.leaderUserUnit.unitId;

		// Portrait bundles use the unit_f_ prefix with the full-size bucket for the screen width.
		// Tile icons use unit_ with the tile-size bucket. In both, the asset name inside the
		// bundle equals the bundle name.
		String leaderAbName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + leaderUserUnit.unitId;
		SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(leaderAbName, leaderAbName, this.iconUnit);
		String abName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit((int)this.leaderUserUnit.unitId).unitId;
		SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(abName, abName, this.IconLeaderUnit);

		// Any preview left by an earlier load is found by name and destroyed before a new one is
		// made, so only one PartyUnit stays under attackArea; every selection handler below
		// repeats this step.
		var activePartyUnitFrame = GameObjectUtility.FindChildren(this.attackArea);
		for (var i = 0; i < activePartyUnitFrame.Count; i++) {
			if (activePartyUnitFrame[i].name.Equals("PartyUnit")) {
				GameObjectUtility.Destroy(activePartyUnitFrame[i]);
			}
		}

		GameObject leaderUnitObj = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(this.attackArea, leaderUnit, this.leaderUserUnit.unitId.ToString(), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas",
			100 , true);
		// Previews are shown at 62% in x and y.
		leaderUnitObj.GetComponent<RectTransform>().localScale = new Vector3(0.62f, 0.62f, 0f);
		GameObject leaderUnitBase = GameObjectUtility.FindChild("UnitBase", leaderUnitObj);
		// The tile icon sprite goes on the Unit child under the preview's UnitBase.
		GameObject leaderUnitChild = GameObjectUtility.FindChild("Unit", leaderUnitBase);
		String abname = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + this.leaderUserUnit.unitId;
		SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(abname, abname, leaderUnitChild);

		this.ButtonPartyLeader.GetComponent<Button>().onClick.RemoveAllListeners();
		// The leader button reselects the leader and rebuilds its preview; it leaves the party
		// slots as they are.
		this.ButtonPartyLeader.GetComponent<Button>().onClick.AddListener(delegate {
			this.selectedUnitId = (int)this.leaderUserUnit.unitId;
			SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(leaderAbName, leaderAbName, this.iconUnit);
			this.MainUserUnit = this.leaderUserUnit;
			Model.Unit lu = new Model.Unit(leaderUserUnit);
			var activeUnitFrames = GameObjectUtility.FindChildren(this.attackArea);
			for (var j = 0; j < activeUnitFrames.Count; j++) {
				if (activeUnitFrames[j].name.Equals("PartyUnit")) {
					GameObjectUtility.Destroy(activeUnitFrames[j]);
				}
			}
			GameObject leaderUnitObj1 = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(this.attackArea, lu, this.leaderUserUnit.unitId.ToString(), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas",
				100 , true);
			leaderUnitObj1.GetComponent<RectTransform>().localScale = new Vector3(0.62f, 0.62f, 0f);
			GameObject leaderUnitBase1 = GameObjectUtility.FindChild("UnitBase", leaderUnitObj1);
			GameObject leaderUnit1 = GameObjectUtility.FindChild("Unit", leaderUnitBase1);
			String abname1 = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + leaderUserUnit.unitId;
			SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(abname1, abname1, leaderUnit1);
			GameUtils.SetActivationOfEventSystem(true);
		});

		//キャラページ初期化
		for (int i = 0 ; i < this.userUnits.Count ; i++) {
			// Unit i goes to row i / 5, slot i % 5, so with 12 units rows 0 to 2 are used and the
			// last row shows two tiles. Existing rows in records are reused by index k, and a new
			// UnitsRecord is added only when records runs out or holds null at that index.
			int j = i % 5;
			if (j == 0) {//最初は必ず実行、5の倍数で繰り返し
				if (records.Count <= k || records[k] == null) {
					prefab = GameObjectUtility.AddChild(contents, "Views/PartyOrganization/UnitsRecord");
					prefab.name = "UnitsRecord_" + k;
				} else {
					prefab = records[k];
				}
				k++;
				unitRows = GameObjectUtility.FindChildren(prefab);
			}
			//ユニット詳細ボタン
			String assetBundleName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + this.userUnits[i].unitId;
			String assetName = assetBundleName;
			GameObject icon = GameObjectUtility.FindChild("Icon", unitRows[j]);
			SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetName, icon);

			UserUnit userUnit = this.userUnits[i];
			GameObject frame = GameObjectUtility.FindChild("frame", unitRows[j]);
			// Units already in the party fill the slots in the order of userUnits, so with three
			// members the first of them in the list takes slot 0; pm is the next slot to fill.
			if (userUnit.party == 1 && userUnit.party != null) {
				frame.SetActive(true);
				this.buttonPartyMembers[pm].GetComponent<Button>().interactable = true;
				this.partyFrames[pm].SetActive(true);
				SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetName, this.iconUnits[pm]);
				this.iconUnits[pm].SetActive(true);
				this.buttonPartyMembers[pm].GetComponent<PartyMember>().UserUnit = userUnit;
				// The slot's earlier listeners are cleared before this listener is added.
				this.buttonPartyMembers[pm].GetComponent<Button>().onClick.RemoveAllListeners();
				// A slot tap only selects that unit for display; it never changes party
				// membership.
				this.buttonPartyMembers[pm].GetComponent<Button>().onClick.AddListener(delegate {
					this.selectedUnitId = (int)userUnit.unitId;

					string assetBundleName1 = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + userUnit.unitId;
					string assetName1 = assetBundleName1;

					SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName1, assetName1, this.iconUnit);
					this.MainUserUnit = userUnit;
					Model.Unit un = new Model.Unit(userUnit);
					var activeUnitFrame = GameObjectUtility.FindChildren(this.attackArea);
					for (var l = 0; l < activeUnitFrame.Count; l++) {
						if (activeUnitFrame[l].name.Equals("PartyUnit")) {
							GameObjectUtility.Destroy(activeUnitFrame[l]);
						}
					}
					GameObject unitObj = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(this.attackArea, un, userUnit.unitId.ToString(), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas",
						100 , true);
					unitObj.GetComponent<RectTransform>().localScale = new Vector3(0.62f, 0.62f, 0f);
					GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unitObj);
					GameObject unit = GameObjectUtility.FindChild("Unit", unitBase);
					String asname = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + userUnit.unitId;
					SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(asname, asname, unit);
					GameUtils.SetActivationOfEventSystem(true);
				});
				pm++;
			} else {
				// Non-members have their tile frame hidden, which also clears a frame left on a
				// reused row.
				frame.SetActive(false);
			}

			//ボタン
			unitRows[j].GetComponent<Button>().onClick.RemoveAllListeners();
			// A tile tap first selects the unit the same way a slot tap does, then toggles its
			// membership.
			unitRows[j].GetComponent<Button>().onClick.AddListener(delegate {
				GameUtils.SetActivationOfEventSystem(false);
				String assetBundleName1 = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + userUnit.unitId;
				String assetName1 = assetBundleName1;
				this.selectedUnitId = (int)userUnit.unitId;
				SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName1, assetName1, this.iconUnit);
				this.MainUserUnit = userUnit;
				Model.Unit u = new Model.Unit(userUnit);
				var activeUnitFrame = GameObjectUtility.FindChildren(this.attackArea);
				for (var l = 0; l < activeUnitFrame.Count; l++) {

					if (activeUnitFrame[l].name.Equals("PartyUnit")) {
						GameObjectUtility.Destroy(activeUnitFrame[l]);
					}
				}
				GameObject partyUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(this.attackArea, u, userUnit.unitId.ToString(), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas",
					100 , true);
				partyUnit.GetComponent<RectTransform>().localScale = new Vector3(0.62f, 0.62f, 0f);
				GameObject unitBase = GameObjectUtility.FindChild("UnitBase", partyUnit);
				GameObject unitObj = GameObjectUtility.FindChild("Unit", unitBase);
				String asname = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + userUnit.unitId;
				SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(asname, asname, unitObj);
				GameUtils.SetActivationOfEventSystem(true);

				//今_partyに入ったやつは選べるようにset(解除はとまどい)
				if (userUnit.party == 0 && userUnit.party != null) {
					if (CountPartyUnits() < this.maxPartyMemberCount) {
						frame.SetActive(true);
						this.partyFrames[CountPartyUnits()].SetActive(true);
						SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(asname, asname, this.iconUnits[CountPartyUnits()]);
						this.iconUnits[CountPartyUnits()].GetComponent<Image>().color = Color.white;
						this.iconUnits[CountPartyUnits()].SetActive(true);
						this.buttonPartyMembers[CountPartyUnits()].GetComponent<Button>().interactable = true;
						this.buttonPartyMembers[CountPartyUnits()].GetComponent<PartyMember>().UserUnit = userUnit;
						this.buttonPartyMembers[CountPartyUnits()].GetComponent<Button>().onClick.RemoveAllListeners();
						this.buttonPartyMembers[CountPartyUnits()].GetComponent<Button>().onClick.AddListener(delegate {
							this.selectedUnitId = (int)userUnit.unitId;
							string assetBundleName2 = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + userUnit.unitId;
							string assetName2 = assetBundleName2;
							SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName2, assetName2, this.iconUnit);
							this.MainUserUnit = userUnit;
							Model.Unit us = new Model.Unit(userUnit);
							var activeUnitFrame1 = GameObjectUtility.FindChildren(this.attackArea);
							for(var l = 0; l < activeUnitFrame1.Count; l++){
								if (activeUnitFrame1[l].name.Equals("PartyUnit")) {
									GameObjectUtility.Destroy(activeUnitFrame1[l]);
								}
							}
							GameObject partyUnit1 = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(this.attackArea, us, userUnit.unitId.ToString(), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas",
								100, true);
							partyUnit1.GetComponent<RectTransform>().localScale = new Vector3(0.62f, 0.62f, 0f);
							GameObject unitBase1 = GameObjectUtility.FindChild("UnitBase", partyUnit1);
							GameObject unitObj1 = GameObjectUtility.FindChild("Unit", unitBase1);
							SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(asname, asname, unitObj1);
							GameUtils.SetActivationOfEventSystem(true);
							});
						userUnit.party = 1;//ローカル変数
					}
				} else {
					// Removal covers any party value other than 0, including null. Every slot is
					// emptied, and the members other than this unit are collected in slot order
					// for repacking from slot 0. For example, slots A, B, C with B removed become
					// A, C and an empty third slot.
					userUnit.party = 0;//ローカル変数

					frame.SetActive(false);
					var existUnits = new List<UserUnit>();
					for (var l = 0; l < this.buttonPartyMembers.Count; l++) {
						this.iconUnits[l].GetComponent<Image>().color = new Color(
							Color.white.r,
							Color.white.g,
							Color.white.b,
							0f);
						this.iconUnits[l].SetActive(false);
						this.iconUnits[l].GetComponent<Image>().sprite = null;
						GameObject parent = GameObjectUtility.FindParent(this.iconUnits[l]);
						GameObject PartyFrame = GameObjectUtility.FindChild ("PartyFrame", parent);
						PartyFrame.SetActive ( false );
						this.buttonPartyMembers[l].GetComponent<Button>().onClick.RemoveAllListeners();
						if (this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit != null && this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit.unitId != null && this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit.unitId == userUnit.unitId) {
							this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit = null;
						} else {
							if (this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit != null && userUnit.unitId != null && this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit.unitId != null && this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit.unitId != userUnit.unitId && this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit.unitId != null) {
								existUnits.Add(this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit);
							}
						}
						
					}
					// Slots below existUnits.Count get a collected member back, each with a fresh
					// select listener that captures its own unit and id string. Later slots stay
					// empty and non-interactable.
					for (var l = 0; l < iconUnits.Length; l++) {
						if (existUnits.Count > l && existUnits[l] != null) {
							UserUnit existUnit = existUnits[l];
							string unitId = existUnit.unitId.ToString();
							String abname2 = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + unitId;
							SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(abname2, abname2, this.iconUnits[l]);
							this.partyFrames[l].SetActive(true);
							this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit = existUnits[l];
							this.buttonPartyMembers[l].GetComponent<Button>().interactable = true;
							this.buttonPartyMembers[l].GetComponent<Button>().onClick.RemoveAllListeners();
							string assetbundle = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width) + "_" + unitId;
							this.buttonPartyMembers[l].GetComponent<Button>().onClick.AddListener(delegate {
								this.selectedUnitId = int.Parse(unitId);
								SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetbundle, assetbundle, this.iconUnit);
								this.MainUserUnit = existUnit;
								Model.Unit ut = new Model.Unit(existUnit);
								var activeUnitFrame2 = GameObjectUtility.FindChildren(this.attackArea);
								for (var li = 0; li < activeUnitFrame2.Count; li++) {
									if (activeUnitFrame2[li].name.Equals("PartyUnit")) {
										GameObjectUtility.Destroy(activeUnitFrame2[li]);
									}
								}
								GameObject partyUnit2 = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(this.attackArea, ut, existUnit.unitId.ToString(), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas",
									100, true);
								partyUnit2.GetComponent<RectTransform>().localScale = new Vector3(0.62f, 0.62f, 0f);
								GameObject unitBase2 = GameObjectUtility.FindChild("UnitBase", partyUnit2);
								GameObject unitObj2 = GameObjectUtility.FindChild("Unit", unitBase2);
								String asname1 = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width) + "_" + existUnit.unitId;
								SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(asname1, asname1, unitObj2);
							});
						} else {
							this.iconUnits[l].GetComponent<Image>().sprite = null;
							this.iconUnits[l].GetComponent<Image>().color = new Color(
								Color.white.r,
								Color.white.g,
								Color.white.b,
								0f);
							this.iconUnits[l].SetActive(false);
							this.partyFrames[l].SetActive(false);
							this.buttonPartyMembers[l].GetComponent<PartyMember>().UserUnit = null;
							this.buttonPartyMembers[l].GetComponent<Button>().interactable = false;
							this.buttonPartyMembers[l].GetComponent<Button>().onClick.RemoveAllListeners();
						}
					}
				}
			});

			// The tile is shown last, so a tile hidden at the start of Load reappears only if a
			// unit fills it.
			unitRows[j].SetActive(true);
		}

		this.buttonDecision.GetComponent<Button>().onClick.RemoveAllListeners();
		this.buttonDecision.GetComponent<Button>().onClick.AddListener(delegate {

			GameUtils.SetActivationOfEventSystem(false);

			// The party is read from the in-memory flags, in userUnits order, so it includes every
			// unsaved toggle. With no members the tap is ignored and input is released again.
			var party = this.userUnits.FindAll(u => u.party == 1 && u.party != null);
			if (party == null || party.Count < 1) {
				GameUtils.SetActivationOfEventSystem(true);
				return;
			}

			var unitIds = new List<int>();
			foreach(var uu in party)
				unitIds.Add((int)uu.unitId);
			SingletonMonoBehaviourFast<UnitManager>.Instance.UpdatePartyUserUnit (unitIds);
			// The result view receives the quest level, the quest unit id, true and the boost
			// flag, in that order.
			ViewLoader.Instance.CleanLoad("PartyOrganizationResultView", new object[] {this.questLevel, this.questUnitId, true, isBoost});
		});

		// Shows the DeckFree tutorial only while the PlayerPrefs flag is 0. The flag is set to 1
		// when the tutorial is added, one frame later through CoroutineUtility.
		if(PlayerPrefs.GetInt("SHOW_TUTORIAL_DECK_FREE", 0) == 0) {
			SingletonMonoBehaviourFast<CoroutineUtility>.Instance.WaitOneFrame(() => {
				var go = GameObjectUtility.AddChild(this.gameObject, "UI/Tutorial/TutorialController");
				var controller = go.GetComponent<TutorialController>();
				controller.SetTutorials ( "DeckFree" );
				PlayerPrefs.SetInt("SHOW_TUTORIAL_DECK_FREE", 1);
			});
		}
		GameUtils.SetActivationOfEventSystem(true);
	}

	public int CountPartyUnits() {
		// Counts members by the live party flags, so the result changes as taps toggle them. Tile
		// taps use it both for the member cap and as the next free slot index.
		return this.userUnits.Where(uu => uu.party == 1 && uu.party != null).Count();
	}

	public GameObject DeckBoard;

	private void Awake()
	{
		GameObject[] panel = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");//ScreenSpace includes Return and Home buttons
		foreach(GameObject target in panel) {			
			// Each screen-space canvas is pointed at the main camera.
			target.GetComponent<Canvas>().worldCamera = Camera.main;
		}

		//iPhone5s横幅に調整
		float ScreenRate = (float)Screen.height / (float)Screen.width;
		// A height/width ratio between 1.32 and 1.34 (for example 1136 / 852 ≈ 1.333) switches
		// each scaler's reference to 852×1136; other ratios keep the scene's setting.
		if(ScreenRate > 1.32 && 1.34 > ScreenRate) {
			foreach(GameObject target in panel) {
				target.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852, 1136);
			}
		}

		this.iconUnit = GameObject.FindGameObjectWithTag ("IconUnit");
		this.contents = GameObject.FindGameObjectWithTag ("ScrollViewContents");
		this.buttonReturn = GameObject.FindGameObjectWithTag("ButtonReturn");
		this.buttonHome = GameObject.FindGameObjectWithTag("ButtonHome");
		// Each child of DeckBoard is one party slot. Its PartyFrame and IconUnit children are
		// cached at the same index in partyFrames and iconUnits, so the three collections line up
		// slot by slot.
		this.buttonPartyMembers = GameObjectUtility.FindChildren(DeckBoard);
		this.partyFrames = new GameObject[this.buttonPartyMembers.Count];
		this.iconUnits = new GameObject[this.buttonPartyMembers.Count];
		for (var i = 0; i < this.buttonPartyMembers.Count; i++) {
			this.partyFrames[i] = GameObjectUtility.FindChild ("PartyFrame", this.buttonPartyMembers [i]);
			this.iconUnits[i] = GameObjectUtility.FindChild ("IconUnit", this.buttonPartyMembers [i]);
		}
		// The Home and rename listeners are added here, once per component, rather than in Load.
		this.buttonHome.GetComponent<Button>().onClick.AddListener(delegate {
			ViewLoader.Instance.CleanLoad("HomeView");
		});

		renameField.onEndEdit.AddListener (onUnitnameEndEdit);
		renameButton.onClick.AddListener (() => {
			renameField.Select();
		});

	}
	public void onUnitnameEndEdit(string content)
	{
		// Passes the edited text, the field and the shown unit to UnitManager, so a rename applies
		// to whichever unit is selected when editing ends.
		SingletonMonoBehaviourFast<UnitManager>.Instance.onUnitnameEndEdit (content, renameField, MainUserUnit);
	}

	private GameObject[] partyFrames;
	private GameObject[] iconUnits;

	private List<GameObject> buttonPartyMembers;
	protected override void OnClose() {
	}
}
