/*
 * Shows the player's units as a grid of tappable tiles next to a detail panel for one unit, and
 * lets the player make a different unit the nurtured one. Load rebuilds the grid from
 * UnitManager's user units, shows the unit flagged nurture == 1 in the panel and places one
 * battle-unit preview in attackArea. Tapping a tile moves that unit into the panel and preview and
 * records its unitId in selectedUnitId; the leader-decision button sends that id to UnitManager
 * and returns to HomeView. Awake must run first, since it finds the tagged objects and sets
 * resolution43, which Load reads.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class NurtureOrganizationView : View
{
		/// ユーザーのユニットを格納するリスト
		List<Entity.UserUnit> userUnits;
		/// 現在選択しているユニットのIDを格納する
		int selectedUnitId;
		/// 級技エリアのテキスト
		[SerializeField]
		Text textTactic;
		/// 強化効果実行エリアのテキスト
		[SerializeField]
		Text textEffect;
		/// 級技攻撃タイプエリアのテキスト
		[SerializeField]
		Text tacticAttackTypeName;
		/// 攻撃力表示エリアのテキスト
		[SerializeField]
		Text textAttack;
		/// HP表示エリアのテキスト
		[SerializeField]
		Text textHp;
		/// 属性表示エリアのテキスト
		[SerializeField]
		Text textAttribution;
		/// 成長タイプ表示エリアのテキスト
		[SerializeField]
		Text textGrowth;
		/// 級技レベルエリアのテキスト
		[SerializeField]
		Text textTacticLevel;
		/// 覚醒段階示エリアのテキスト
		[SerializeField]
		Text textArousal;
		/// レアリティ表示エリアのテキスト
		[SerializeField]
		Text textRarity;
		/// 経験値表示エリアのテキスト
		[SerializeField]
		Text textCurrentExp;
		/// レベル表示エリアのテキスト
		[SerializeField]
		Text textLevelBar;
		/// 名前表示エリアのテキスト
		[SerializeField]
		Text nameText;
		/// 経験値の進捗バー
		[SerializeField]
		Scrollbar scrollBarUnitExp;
		/// 攻撃確認バトル
		[SerializeField]
		GameObject attackArea;
		/// ユニットのストーリー表示ボタン
		[SerializeField]
		Button characterStoryButton;
		/// ユニットの名前編集欄
		[SerializeField]
		InputField renameField;
		/// unit名前編集ボタン
		[SerializeField]
		Button renameButton;
		Entity.UserUnit nurtureUserUnit;
		GameObject iconUnit;
		GameObject contents;
		GameObject buttonLeaderDecision;
		GameObject buttonReturn;
		bool resolution43;

		/// <summary>
		/// The setter fills every stat label at once: attack and HP come from a Model.Unit built
		/// from the user unit and are floored, while names and bounds come from the master unit
		/// found by unitId.
		/// </summary>
		public Entity.UserUnit NurtureUserUnit {
				get {
						return nurtureUserUnit;
				}
				set {
						nurtureUserUnit = value;

            Entity.Unit unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit ((int)nurtureUserUnit.unitId);
            
						Model.Unit modelUnit = new Model.Unit (value);
						double attack = Math.Floor(modelUnit.Attack);
						textAttack.text = attack.ToString ();
						double hp = Math.Floor(modelUnit.Hp);
						textHp.text = hp.ToString ();

						textGrowth.text = unit.growthTypeName.ToString ();
						textArousal.text = nurtureUserUnit.arousal.ToString () + "/" + unit.arousalBound.ToString ();
						textRarity.text = unit.unitRarityName;
						textLevelBar.text = "Lv." + nurtureUserUnit.level.ToString ();
						textAttribution.text = unit.attributionName.ToString ();
						textTactic.text = unit.tacticTypeName.ToString ();
						textTacticLevel.text = nurtureUserUnit.tacticLevel.ToString ();
						tacticAttackTypeName.text = unit.tacticAttackTypeName.ToString ();
						textEffect.text = unit.armTypeName.ToString ();

						float nextLevelRequiredExp = SingletonMonoBehaviourFast<UnitManager>.Instance.GetRequiredUnitExpToTheNextLevel ((int)nurtureUserUnit.level, (int)unit.unitRarityId);
						// The bar fills in proportion to progress toward the next level, e.g. exp
						// 30 with 120 required gives size 0.25 and the text "30/120".
						scrollBarUnitExp.size = (float)nurtureUserUnit.exp / nextLevelRequiredExp;
						textCurrentExp.text = nurtureUserUnit.exp.ToString () + "/" + nextLevelRequiredExp;

						nameText.text = nurtureUserUnit.userUnitName;
						// The rename field starts with the current name, so an edit begins from
						// it.
						renameField.text = nurtureUserUnit.userUnitName;
				}
		}

		protected override void OnOpen (params object[] parameters)
		{
				// A screen hit is sent only on first open, not when the view resumes.
				GoogleAnalytics.Client.SendScreenHit(this.GetType().FullName);
				Load(parameters);
		}

		protected override void OnResume (params object[] parameters)
		{
				// Resume reloads before showing the UI again, so the grid and panel reflect any
				// change made while the view was suspended.
				Load(parameters);
				ActiveUI (true);
		}

		protected override void OnSuspend ()
		{
				ActiveUI (false);
		}

		/// <summary>
		/// Toggles the parent of each stat label, hiding the whole area around the text rather than
		/// only the text.
		/// </summary>
		void ActiveUI(bool active)
		{
				if (iconUnit != null)
						iconUnit.SetActive (active);
				if (contents != null)
						contents.SetActive (active);
				if (attackArea != null)
						attackArea.SetActive (active);
				textTactic.transform.parent.gameObject.SetActive (active);
				textEffect.transform.parent.gameObject.SetActive (active);
				tacticAttackTypeName.transform.parent.gameObject.SetActive (active);
				textAttack.transform.parent.gameObject.SetActive (active);
				textHp.transform.parent.gameObject.SetActive (active);
				textAttribution.transform.parent.gameObject.SetActive (active);
				textGrowth.transform.parent.gameObject.SetActive (active);
				textTacticLevel.transform.parent.gameObject.SetActive (active);
				textArousal.transform.parent.gameObject.SetActive (active);
				textRarity.transform.parent.gameObject.SetActive (active);
				textCurrentExp.transform.parent.gameObject.SetActive (active);
				textLevelBar.transform.parent.gameObject.SetActive (active);
				scrollBarUnitExp.transform.parent.gameObject.SetActive (active);
		}

		void Load(params object[] parameters)
		{
				// Input is switched off while the grid and preview are rebuilt and switched back
				// on at the end of Load.
				GameUtils.SetActivationOfEventSystem (false);
				GameObject unitRecord = null;
				List<GameObject> unitsRecord = null;
				userUnits = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUserUnits ();
				int j = 0;
				// Each child of contents is one row record whose children are the unit tiles.
				List<GameObject> children = GameObjectUtility.FindChildren (contents);
				// Tiles shown by an earlier load are hidden first; the loop below shows one for each unit
				// held now, so a unit no longer held leaves no tile behind.
				foreach (var record in children) {
					foreach (var tile in GameObjectUtility.FindChildren(record)) {
						tile.SetActive(false);
					}
				}
				
				for (int i = 0; i < userUnits.Count; i++) {
						if (userUnits [i].nurture == 1 && userUnits[i].nurture != null) {
								// Setting the property also refreshes every label, and
								// selectedUnitId starts as this unit so confirming without a tap
								// keeps it.
								NurtureUserUnit = userUnits [i];
								selectedUnitId = (int)NurtureUserUnit.unitId;
								
								string _assetBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString() + "_" + SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit ((int)nurtureUserUnit.unitId).unitId.ToString ();
								string assetBundleName = _assetBundleName;

								SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle (assetBundleName, _assetBundleName, iconUnit);

		
                // Removing earlier PartyUnit previews leaves attackArea empty for the single
                // preview created after the loop.
                List<GameObject> battleUnits = GameObjectUtility.FindChildren(attackArea);
                
						    for (int k = 0; k < battleUnits.Count; k++) {
							      if (battleUnits[k].name.Equals ("PartyUnit"))
								    GameObjectUtility.Destroy (battleUnits[k]);
						        }
                
				        }

				        // Tiles go five to a row, or seven on a 4:3 screen. With five per row,
				        // unit 0 opens row 0, unit 5 opens row 1 and unit 12 lands in row 2 at
				        // slot 2.
				        int idx = i % 5;
				        if (resolution43)
					        idx = i % 7;

						if (idx == 0) {
								// An existing row j is reused when there is one; otherwise a row
								// prefab for the current screen type is added and named by its
								// index. j counts the rows used so far.
								if (children.Count <= j || children [j] == null) {
										if (resolution43)
												unitRecord = GameObjectUtility.AddChild (contents, "Views/PartyOrganization/UnitsRecordForIpad");
										else
												unitRecord = GameObjectUtility.AddChild (contents, "Views/PartyOrganization/UnitsRecord");
										unitRecord.name = "UnitsRecord_" + j.ToString ();
								} else
										unitRecord = children [j];
								j++;
								unitsRecord = GameObjectUtility.FindChildren (unitRecord);
						}
            Entity.Unit unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit ((int)userUnits [i].unitId);
						// Tiles use the tile-size sprite bundle, "unit_" plus size plus id, while
						// the large icon uses the "unit_f_" full-size bundle.
						string _iconUnitName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString() + "_" + unit.unitId.ToString ();
						string iconUnitName = _iconUnitName;

						var icon = GameObjectUtility.FindChild ("Icon", unitsRecord [idx]);
						SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle (iconUnitName, _iconUnitName, icon);

						// Copying the unit into a local gives each tile's click handler its own
						// unit rather than the loop variable.
						var self = userUnits [i];

						// Rows are reused across loads, so old listeners are cleared; without this
						// a tap would also run handlers from earlier loads for whatever unit once
						// sat in that slot.
						unitsRecord [idx].GetComponent<Button> ().onClick.RemoveAllListeners ();
                unitsRecord[idx].GetComponent<Button>().onClick.AddListener(() =>{
                    // A tap changes only the panel, preview and selectedUnitId; UnitManager is not
                    // told until the leader-decision button is pressed.
                    GameUtils.SetActivationOfEventSystem(false);
                    var unit2 = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit ((int)self.unitId);
                    string _assetBundleName = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString() + "_" + unit2.unitId.ToString ();
				        string assetBundleName = _assetBundleName;

						selectedUnitId = (int)unit2.unitId;
                
						SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle (assetBundleName, _assetBundleName, iconUnit);

						NurtureUserUnit = self;
						    Model.Unit unit3 = new Model.Unit (self);

                        // The previous preview is destroyed before the new one is created, so at
                        // most one PartyUnit stays in attackArea.
                        List<GameObject> battleUnits = GameObjectUtility.FindChildren(attackArea);

						    for (int k = 0; k < battleUnits.Count; k++) {
							      if (battleUnits[k].name.Equals ("PartyUnit"))
								     GameObjectUtility.Destroy (battleUnits[k]);
						        }

                GameObject battleUnitCharacter = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit (attackArea, unit3, self.unitId.ToString (), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas", 106f, false);
						// Previews are created at 0.62 scale; the one built at the end of Load
						// uses the same value.
						battleUnitCharacter.GetComponent<RectTransform> ().localScale = new Vector3 (0.62f, 0.62f, 0);
						   GameObject battleUnitBase = GameObjectUtility.FindChild ("UnitBase", battleUnitCharacter);
						   GameObject battleCharacterSprite = GameObjectUtility.FindChild ("Unit", battleUnitBase);
						string _iconUnit = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString() + "_" + unit2.unitId.ToString ();
						var characterIconName = _iconUnit;

						SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle (characterIconName, _iconUnit, battleCharacterSprite);

						GameUtils.SetActivationOfEventSystem(true);
						return;
				});

						
                // Only slots given a unit are shown again, since every tile was hidden at the
                // start of Load.
                unitsRecord[idx].SetActive(true);
		}

        // After the loop, the preview shows nurtureUserUnit as set by the loop or left from an
        // earlier assignment, using its tile-size sprite.
        string _assetBundleName2 = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString() + "_" + SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit((int)nurtureUserUnit.unitId).unitId.ToString();
        string assetBundleName2 = _assetBundleName2;

        GameObject battleUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit (attackArea, new Model.Unit (NurtureUserUnit), NurtureUserUnit.unitId.ToString (), BattleUnit.BattleUnitType.Party, "Views/Battle/PartyUnit", "StatusCanvas", 106f, false);
		battleUnit.GetComponent<RectTransform> ().localScale = new Vector3 (0.62f, 0.62f, 0);

		   GameObject unitBase = GameObjectUtility.FindChild ("UnitBase", battleUnit);
		   GameObject characterSprite = GameObjectUtility.FindChild("Unit", unitBase);
		
        SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle (assetBundleName2, _assetBundleName2, characterSprite);

		GameUtils.SetActivationOfEventSystem(true);
		}

		void Awake(){
				// Every screen-space canvas renders through the main camera.
				GameObject[] canvasList = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
				foreach (GameObject canvas in canvasList) {
						canvas.GetComponent<Canvas>().worldCamera = Camera.main;
				}
				// A height-to-width ratio between 1.32 and 1.34 counts as a 4:3 screen, e.g. 2048
				// / 1536 ≈ 1.333. Such screens get the 852×1136 reference resolution and
				// seven-tile rows.
				float screen = ((float) Screen.height / (float) Screen.width);
				if ((screen > 1.32f) && (screen < 1.34f)) {
						resolution43 = true;
						foreach (GameObject canvas in canvasList) {
								canvas.GetComponent <CanvasScaler> ().referenceResolution = new Vector2 (852, 1136);
						}
				}

				iconUnit = GameObject.FindGameObjectWithTag ("IconUnit");
				contents = GameObject.FindGameObjectWithTag("ScrollViewContents");

				buttonLeaderDecision = GameObject.FindGameObjectWithTag ("ButtonLeaderDecision");
				buttonReturn = GameObject.FindGameObjectWithTag ("ButtonReturn");
                buttonLeaderDecision.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Commits the last tapped unit, passed as its master unitId, and leaves for
                    // HomeView. The return button leaves without committing.
                    SingletonMonoBehaviourFast<UnitManager>.Instance.ChangeNurtureUserUnit(selectedUnitId);
                    ViewLoader.Instance.CleanLoad("HomeView");
                });
                    buttonReturn.GetComponent<Button>().onClick.AddListener(()=>{
                        ViewLoader.Instance.CleanLoad("HomeView");
		});

				characterStoryButton.onClick.AddListener (() => {
                    // The tip shows the current unit's own name with the description from its
                    // master unit.
                    Entity.Unit unit2 = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit((int)nurtureUserUnit.unitId);
                    SingletonMonoBehaviourFast<TipManager>.Instance.CreateTip (gameObject, nurtureUserUnit.userUnitName, unit2.description);
				});

				// A rename is committed when editing ends, not on each keystroke; the rename
				// button only gives the field focus.
				renameField.onEndEdit.AddListener (onUnitnameEndEdit);
				renameButton.onClick.AddListener (() => {
						renameField.Select ();
				});
		}

		public void onUnitnameEndEdit(string content){
				// Passes the new text together with the field and the current unit to UnitManager,
				// which handles the rename.
				SingletonMonoBehaviourFast<UnitManager>.Instance.onUnitnameEndEdit(content, renameField ,nurtureUserUnit);	
			}
}
