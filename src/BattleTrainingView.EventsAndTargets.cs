/*
 * Runs one battle-training round as chained coroutines and decides when the battle ends.
 * ControllEvent is the entry point. A party round goes through PartyEvent, which runs the party's
 * tactics and attacks and then always runs EnemyEvent. An enemy-only round runs EnemyEvent and
 * then clears combo drawing. Afterwards the turn counter drops and JudgesBattle picks win, loss or
 * neither; an empty enemy side with a further wave queued spawns that wave and shows the rotation
 * tutorial prompts. TacticNum is a single counter shared by both sides: CalcTacticNum adds
 * charges, TacticAttack spends one per call, and both tactic coroutines clear the queued tactic
 * ids once it is zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Entity;
using Model;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// InGameViewのコピー
/// </summary>
public partial class BattleTrainingView : View
{
	/// <summary>
	/// 敵味方の攻撃判定
	/// </summary>
	/// <returns>The event.</returns>
	/// <param name="isParty">If set to <c>true</c> is party.</param>
	private IEnumerator ControllEvent(bool isParty)
	{						
		// Block stays true for the whole round and is set to battleEnd at the end, so it finishes
		// false only when the battle goes on.
		Block = true;
        if (isParty)
        {
            // PartyEvent also runs EnemyEvent and RemoveCombo, so a party round covers both sides.
            yield return StartCoroutine(PartyEvent());
        }
        else
        {
            // Enemy-only round: the enemy acts, then combo drawing is cleared.
            yield return StartCoroutine(EnemyEvent());
            yield return StartCoroutine(RemoveCombo());
		}

		// The guard keeps the counter at zero or above. JudgesBattle reads it right after, so
		// going from 1 to 0 here is a loss if enemies remain.
		if (this.RemainingTurnNumber > 0) {
			this.RemainingTurnNumber -= 1;
		}
		this.battleEnd = this.JudgesBattle();
		// TurnEffect is started without waiting, so it plays alongside the steps below. Example:
		// 11 turns left before the round becomes 10 and shows the effect; 12 becomes 11 and shows
		// nothing.
		if (!this.battleEnd && this.RemainingTurnNumber <= 10) {
			StartCoroutine (TurnEffect (this.RemainingTurnNumber));
		}
		//誰もいない 敵エリアのみ
		if (!this.battleEnd && this.enemyUnits.Count <= 0) {
			// JudgesBattle returns false with no enemies only when questUnits has the key
			// currentSortOrder + 1, so the increment below always lands on an existing wave.
			yield return null;
			//ウエーブの表示増やす
			this.currentSortOrder++;
			//次のエネミー作る
			yield return StartCoroutine (this.CreateBattleEnemyUnitIE (this.questUnits [this.currentSortOrder]));
			//指示出す
			yield return new WaitForSeconds (0.3f);
			// WaveEffect is not waited on; the balloon setup runs while it plays.
			StartCoroutine(WaveEffect (this.currentSortOrder));
			// The balloon is made only while this.balloon is null; later waves keep the existing
			// balloon and only change its text.
			GameObject unit = GameObject.FindGameObjectWithTag ("EnemyUnit");
			if (this.balloon == null) {
				GameObject go = CreateBalloon (unit);
				go.GetComponent<RectTransform> ().localPosition = new Vector3 (50, 205, 0);
				go.transform.FindChild ("arrow").transform.localScale = Vector3.one;
			}
			if (this.balloonText == null) {
				// The text object is looked up once under this.balloon and then reused.
				this.balloonText = GameObjectUtility.FindChild ("BalloonText", this.balloon);
			}
			this.balloonText.GetComponent<Text> ().text = "うまく攻撃できたな！\n次は攻撃範囲の回転じゃ！\n\nこのキャラをタップしてくれ";
			//スキャン
			this.ScanBattleField (this.partyUnits, this.enemyUnits, ref this.clashedPartyUnits, this.linkedPartyTile, this.noLinkedPartyTile, this.spriteTile6, this.startLineColorOfParty, this.endLineColorOfParty, 20, 21, false);
			// Both sides are rescanned so the clash maps and range drawing include the units of
			// the new wave.
			this.ScanBattleField (this.enemyUnits, this.partyUnits, ref this.clashedEnemyUnits, this.linkedEnemyTile, this.noLinkedEnemyTile, this.linkedEnemyTile, this.startLineColorOfEnemy, this.endLineColorOfEnemy, 21, 23, false);
			// The callback runs on a later frame, after this coroutine has already set Block from
			// battleEnd below, so this assignment comes last.
			SingletonMonoBehaviourFast<CoroutineUtility>.Instance.WaitOneFrame (() => {
				this.block = true;
			});			
			// Both enabled and interactable are cleared, so the menu button neither reacts nor
			// looks pressable during the tutorial step.
			this.btnBattleMenu.GetComponent<Button> ().enabled = false;
			this.btnBattleMenu.GetComponent<Button> ().interactable = false;
			// Every listener on the movie OK button is dropped before the rotation prompt is set
			// up.
			this.movieOKButton.onClick.RemoveAllListeners ();
			SingletonMonoBehaviourFast<CoroutineUtility>.Instance.WaitAndExecute (0.3f, () => {
				// This runs 0.3 seconds later, after the wave effect and balloon are in place.
				this.CheckPosition (-1);
				this.SetButtonTutorialURL (this.urlTutorialRotate, () => {});
				this.movieInfo.text = "回転方法のチュートリアル動画を見ますか？";
				this.movieModal.SetActive (true); 
			} );

		} 
		// Counts the waves still ahead. Example: questUnits.Count 3 and currentSortOrder 1 give 2.
		this.Wave = this.questUnits.Count - currentSortOrder;
		// Block ends false only while the battle goes on.
		this.Block = this.battleEnd;

		yield return null;
	}

	/// <summary>
	/// 戦闘終了判断
	/// </summary>
	/// <returns><c>true</c>, if battle was judgesed, <c>false</c> otherwise.</returns>
	private bool JudgesBattle()
	{		
		// A win needs no enemies and no next wave key. With no enemies and a further wave queued,
		// the method returns false even if no turns remain, because the turn limit is only checked
		// in the else branch.
		if (this.enemyUnits.Count <= 0) {
			if (!this.questUnits.ContainsKey(this.currentSortOrder + 1)) {
				this.Block = true;
				// The skill movie prompt opens 0.2 seconds later, after the result screen below is
				// set up.
				SingletonMonoBehaviourFast<CoroutineUtility>.Instance.WaitAndExecute (0.2f, () => {					
					this.SetButtonTutorialURL(this.urlTutorialSkill, () => {});
					this.movieInfo.text = "キャラクタースキルの\nチュートリアル動画を見ますか？";
					this.movieModal.SetActive (true); 
				} );
				this.btnBattleMenu.GetComponent<Button> ().enabled = false;
				this.btnBattleMenu.GetComponent<Button> ().interactable = false;
				btnBattleEndHome.SetActive (true);
				// Progress and rewards are saved only outside the tutorial. The reward list is
				// saved only when it is non-empty, and the drops are saved in every case.
				if (!isTutorial) {
					List<UserReward> lst = SingletonMonoBehaviourFast<UserManager>.Instance.GetBattleReward (this.questLevel, this.questUnitId, this.MaxComboNumber);
					SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUserQuest (this.questUnitId, this.questLevel);
					if ((lst != null) && (lst.Count > 0)) {
						SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUserRewards (lst);
					}
					SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUser (this.DropGold, this.DropFood, this.DropMedal, this.DropSmedal, this.DropRuby);
				}
				// Play with layer -1 and time 0 restarts the result animation from its first
				// frame.
				battleResult.GetComponent<Image> ().sprite = FindSprite(spritesRootPath + "/win", "win");
				battleResult.GetComponent<Image> ().SetNativeSize ();
				if (!battleResult.activeSelf)
					battleResult.SetActive (true);
				if (!boxResult.activeSelf)
					boxResult.SetActive (true);
				animBattleResult.enabled = true;
				animBattleResult.Play ("BattleResult", -1, 0f);
				SingletonMonoBehaviourFast<AudioManager>.Instance.StopIntroAndLoopBGM ();
				SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE ("se_win", 1f);
				this.ActivateMenuButton (true);
				return true;
			}
		} else if (this.partyUnits.Count <= 0 || this.RemainingTurnNumber <= 0) {
			//ターン切れか味方のユニットがいない
			this.Block = true;
			// A loss is reached only while enemies remain. Nothing is saved here.
			this.btnBattleMenu.GetComponent<Button> ().enabled = false;
			btnBattleEndHome.SetActive (true);
			battleResult.GetComponent<Image> ().sprite = FindSprite(spritesRootPath + "/lose", "lose");
			battleResult.GetComponent<Image> ().SetNativeSize ();
			battleResult.SetActive (true);
			if (!boxResult.activeSelf)
				boxResult.SetActive (true);
			animBattleResult.enabled = true;
			animBattleResult.Play ("BattleResult", -1, 0f);
			SingletonMonoBehaviourFast<AudioManager>.Instance.StopIntroAndLoopBGM ();
			// Unlike se_win, no volume is passed for se_lose.
			SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE ("se_lose");
			this.ActivateMenuButton (true);
			return true;
		}
		// False means the battle continues.
		return false;
	}

	/// <summary>
	/// 戦法発動回数を求める
	/// </summary>
	private void CalcTacticNum() {
		// comboCount / 7 is at least 1 once comboCount reaches 7, and each call then adds just one
		// charge. Example: comboCount 20 still adds 1. Charges are capped at 5.
		int _turn = comboCount / 7;
		if (_turn >= 1 && TacticNum < 5) {
			this.TacticNum += 1;
		}
	}


	/// <summary>
	/// エネミーの戦闘を制御
	/// </summary>
	/// <returns>The event.</returns>
	private IEnumerator EnemyEvent()
	{
		//まず一回スキャンする
		this.ScanBattleField (partyUnits, enemyUnits, ref this.clashedPartyUnits, this.linkedPartyTile, this.noLinkedPartyTile, this.spriteTile6, this.startLineColorOfParty, this.endLineColorOfParty, 20, 21, false);
		// The first scan makes the clash maps match the current positions before anything moves.
		this.ScanBattleField (enemyUnits, partyUnits, ref this.clashedEnemyUnits, this.linkedEnemyTile, this.noLinkedEnemyTile, this.linkedEnemyTile, this.startLineColorOfEnemy, this.endLineColorOfEnemy, 21, 23, false);

		// The guts count is saved so the cut-in at the end can compare it with the value after the
		// attacks.
		int beforeGutsNum = this.EnemyGutsNum;
		Dictionary<GameObject, string> tileIds = new Dictionary<GameObject, string>();
		var clashedEnemyKeys = new List<GameObject>(clashedEnemyUnits.Keys);
		if (clashedEnemyKeys != null) {
			for (int i = 0; i < clashedEnemyKeys.Count; i++) {
				if (clashedEnemyKeys [i] != null) {
					tileIds.Add (clashedEnemyKeys [i], clashedEnemyKeys [i].transform.parent.tag);
				}
			}
		}
		//移動処理
		int ecount = 0;
		// Linked units are computed once, before any enemy moves.
		Dictionary<GameObject, List<GameObject>> linkedUnitsWithClash = this.GetLinkedUnitsWithClash (this.clashedEnemyUnits, this.enemyUnits, true);
		// Enemies only move in the Training.END stage.
		if (training == Training.END) {
			foreach (string key in enemyUnits.Keys) {
				// Only enemies whose GetTurn is 0 act in this loop.
				var turn = GetTurn (enemyUnits [key]);
				if (turn == 0) {
					// The rescan runs before each enemy, because an earlier enemy may have moved.
					this.ScanBattleField (enemyUnits, partyUnits, ref this.clashedEnemyUnits, false, false);
					List<GameObject> clashPartyToEnemy = null;
					List<GameObject> linkedUnits = null;
					linkedUnitsWithClash.TryGetValue (enemyUnits [key], out linkedUnits);
					bool existsAttackTargetForLinkedUnit = false;
					// An enemy moves only when neither it nor any of its linked units has a
					// target.
					for (int i = 0; i < linkedUnits.Count; i++) {
						List<GameObject> lst = null;
						clashedEnemyUnits.TryGetValue (linkedUnits [i], out lst);
						if (lst != null && lst.Count > 0) {
							existsAttackTargetForLinkedUnit = true;
							break;
						}
					}
					clashedEnemyUnits.TryGetValue (enemyUnits [key], out clashPartyToEnemy);
					if (clashPartyToEnemy == null || clashPartyToEnemy.Count == 0) {
						if (existsAttackTargetForLinkedUnit == false) {

							//全てのタイルを非活性にする
							this.ActiveEnemyRange (false);
							//全てのラインを非活性
							GameObject[] lines = GameObject.FindGameObjectsWithTag ("Line");
							// Each Line name is split on '_'. A line is hidden when either of its
							// first two parts is an enemy id, so every Line name needs at least
							// two parts.
							for (int k = 0; k < lines.Length; k++) {
								string[] li = lines [k].name.Split ('_');
								if (enemyUnits.ContainsKey (li [0]) || enemyUnits.ContainsKey (li [1])) {
									lines [k].SetActive (false);
								}
							}
							// Each move is awaited before the next enemy is checked.
							yield return StartCoroutine (this.MoveEnemy (enemyUnits [key]));

						}
					}
					ecount++;
				}
			}
		}
		// The rescan picks up the positions after the moves.
		this.ScanBattleField (partyUnits, enemyUnits, ref this.clashedPartyUnits, this.linkedPartyTile, this.noLinkedPartyTile, this.spriteTile6, this.startLineColorOfParty, this.endLineColorOfParty, 20, 21, false);
		this.ScanBattleField (enemyUnits, partyUnits, ref this.clashedEnemyUnits, this.linkedEnemyTile, this.noLinkedEnemyTile, this.linkedEnemyTile, this.startLineColorOfEnemy, this.endLineColorOfEnemy, 21, 23, false);
		//攻撃対象数を表示
		yield return this.StartCoroutine (this.SetTargetNumIE (this.clashedPartyUnits, this.GetLinkedUnitsWithClash (this.clashedPartyUnits, this.partyUnits, true)));
		Dictionary<GameObject, List<GameObject>> linkedEnemyUnits = this.GetLinkedUnitsWithClash (this.clashedEnemyUnits, this.enemyUnits, true);
		yield return this.StartCoroutine (this.SetTargetNumIE (this.clashedEnemyUnits, linkedEnemyUnits));
		//ターゲットラインを非アクティブにする
		this.SwitchRange (BattleUnit.BattleUnitType.All);
		//戦法処理
		if (training == Training.END) {
			// The enemy's tactic announcement runs first, then its tactic attack, then its normal
			// attack, and only in Training.END.
			yield return StartCoroutine (this.TacticEvent (BattleUnit.BattleUnitType.Enemy));
			yield return StartCoroutine (this.TacticAttack (BattleUnit.BattleUnitType.Enemy));

			yield return this.StartCoroutine (this.Attack (this.clashedEnemyUnits, this.GetLinkedUnitsWithClash (this.clashedEnemyUnits, this.enemyUnits, true), true));
		}
		// The rescan runs after the attacks, because they may have removed units.
		this.ScanBattleField (partyUnits, enemyUnits, ref this.clashedPartyUnits, this.linkedPartyTile, this.noLinkedPartyTile, this.spriteTile6, this.startLineColorOfParty, this.endLineColorOfParty, 20, 21, false);
		this.ScanBattleField (enemyUnits, partyUnits, ref this.clashedEnemyUnits, this.linkedEnemyTile, this.noLinkedEnemyTile, this.linkedEnemyTile, this.startLineColorOfEnemy, this.endLineColorOfEnemy, 21, 23, false);
		//演出
		yield return this.StartCoroutine (this.CutInGutsUpEffect (this.EnemyGutsNum, beforeGutsNum, this.questUnitId));
		// This may add a tactic charge a second time in one party round, since PartyEvent also
		// calls it.
		this.CalcTacticNum ();
		//ターンを減らす
		this.SubtractTurn ();
		yield return null;
	}

	/// <summary>
	/// 戦法発動
	/// </summary>
	/// <returns>What kind of content.</returns>
	/// <param name="unitType">Unit type.</param>
	private IEnumerator TacticEvent (BattleUnit.BattleUnitType unitType) {
		// Blank shows on tacticUnit only when no charges remain. In that case every queued tactic
		// id and tactic line is cleared and nothing plays.
		if (TacticNum > 0) {
			GameObjectUtility.FindChild ("Blank", tacticUnit).SetActive (false);
		} else {
			GameObjectUtility.FindChild ("Blank", tacticUnit).SetActive (true);
			this.tacticBattlePartyUnitIds.Clear ();
			this.tacticBattleEnemyUnitIds.Clear ();
			this.RemoveTacticLinesOfUnitGroup (partyUnits);
			this.RemoveTacticLinesOfUnitGroup (enemyUnits);
			yield break;
		}
		// A side with no queued tactic ids does nothing.
		if (unitType == BattleUnit.BattleUnitType.Party && this.tacticBattlePartyUnitIds.Count <= 0) {
            yield break;
		}
			
		if (unitType == BattleUnit.BattleUnitType.Enemy && this.tacticBattleEnemyUnitIds.Count <= 0) {
			yield break;
		}
		List<string> tacticBattleUnitIds = null;
		Dictionary<string, GameObject> myUnits = null;
		Dictionary<string, GameObject> otherUnits = null;
		bool isParty = true;
		// isParty becomes false only for Enemy; it is passed on to DoTacticEffect.
		if (unitType == BattleUnit.BattleUnitType.Party) {
			tacticBattleUnitIds = this.tacticBattlePartyUnitIds;
			myUnits = this.partyUnits;
			otherUnits = this.enemyUnits;
		} else if (unitType == BattleUnit.BattleUnitType.Enemy) {
			tacticBattleUnitIds = this.tacticBattleEnemyUnitIds;
			myUnits = this.enemyUnits;
			otherUnits = this.partyUnits;
			isParty = false;
		}
		if (tacticBattleUnitIds == null) {
			yield break;
		}
		List<BattleUnit> tacticBus = new List<BattleUnit> ();
		foreach (string battleUnitId in tacticBattleUnitIds) {
			var tacticTypeId = 0;
			// Ids that are missing, point to a null object or have tactic type 0 are skipped.
			if (myUnits.ContainsKey (battleUnitId) && myUnits [battleUnitId] != null) {
				tacticTypeId = myUnits [battleUnitId].GetComponent<BattleUnit> ().Unit.Tactic.TacticTypeId;
			}
			if (tacticTypeId == 0) {
				continue;
			}
			var bu = myUnits [battleUnitId].GetComponent<BattleUnit> ();
			tacticBus.Add (bu);
			// The asset bundle and the sprite share the name built from the screen-width size and
			// the unit id.
			string imgNm = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle (Screen.width).ToString () + "_" + bu.Unit.UnitId;
			string assetBundleNm = imgNm;
			yield return this.StartCoroutine (SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundleCoroutine (assetBundleNm, imgNm, this.tacticEffectUnitObj));
			if (this.BoxTactic.activeSelf == false)
				this.BoxTactic.SetActive (true);
			this.btnBattleMenu.SetActive (false);
			//戦法ユニットのアクティブの時はメニューボタン非表示
			this.TacticTypeName = bu.Unit.Tactic.TacticTypeName;
			int tacticEffectNum = GameUtils.CalcTacticEffectNum (bu);

			// For attack type id 6 the label also shows the remaining uses.
			if (bu.Unit.Tactic.TacticAttackTypeId == 6) {
				this.TacticAttackTypeName = tacticEffectNum + bu.Unit.Tactic.TacticBasePoint + " " + bu.Unit.Tactic.TacticAttackTypeName + " 残り" + bu.Unit.Tactic.TacticEffectiveNum + "回";
			} else {
				this.TacticAttackTypeName = tacticEffectNum + bu.Unit.Tactic.TacticBasePoint + " " + bu.Unit.Tactic.TacticAttackTypeName;
			}				
			this.animTactic.enabled = true;				
			this.animTactic.Play ("Tactic", -1, 0f);
			SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE ("se_skill");
			// The ten-frame wait lets the animator enter the Tactic state before it is polled;
			// otherwise the loop below could exit at once.
			yield return WaitFrame (10);
			// The tactic box is hidden and the animator disabled once the state's normalized time
			// reaches 1.
			while (this.animTactic.GetCurrentAnimatorStateInfo (0).IsName ("Base Layer.Tactic")) {
				yield return null;
				AnimatorStateInfo stateInfo = this.animTactic.GetCurrentAnimatorStateInfo (0);
				if (stateInfo.normalizedTime >= 1.0f) {
					this.BoxTactic.SetActive (false);
					this.animTactic.enabled = false;
					break;
				}
			}
		}
		// The effects are applied only after every announcement has played, 0.4 seconds apart.
		for (int i = 0; i < tacticBus.Count; i++) {
			yield return StartCoroutine (DoTacticEffect (tacticBus[i], isParty));
			yield return new WaitForSeconds (0.4f);
		}
		// The menu button, hidden during the announcements, is shown again.
		this.btnBattleMenu.SetActive (true);
		yield return null;
	}

	/// <summary>
	/// 戦法攻撃
	/// </summary>
	/// <returns>What kind of content.</returns>
	/// <param name="unitType">Unit type.</param>
	public IEnumerator TacticAttack(BattleUnit.BattleUnitType unitType) {
		if (TacticNum > 0) {
			GameObjectUtility.FindChild ("Blank", tacticUnit).SetActive (false);
		} else {
			GameObjectUtility.FindChild ("Blank", tacticUnit).SetActive (true);
			this.tacticBattlePartyUnitIds.Clear ();
			this.tacticBattleEnemyUnitIds.Clear ();
			this.RemoveTacticLinesOfUnitGroup (partyUnits);
			this.RemoveTacticLinesOfUnitGroup (enemyUnits);			
			yield break;
		}
		if (unitType == BattleUnit.BattleUnitType.Party && this.tacticBattlePartyUnitIds.Count <= 0) {
			yield break;
		}
		if (unitType == BattleUnit.BattleUnitType.Enemy && this.tacticBattleEnemyUnitIds.Count <= 0) {
			yield break;
		}
		List<string> tacticBattleUnitIds = null;
		Dictionary<string, GameObject> myUnits = null;
		Dictionary<string, GameObject> otherUnits = null;
		bool isParty = true;
		if (unitType == BattleUnit.BattleUnitType.Party) {
			tacticBattleUnitIds = this.tacticBattlePartyUnitIds;
			myUnits = this.partyUnits;
			otherUnits = this.enemyUnits;
		} else if (unitType == BattleUnit.BattleUnitType.Enemy) {
			tacticBattleUnitIds = this.tacticBattleEnemyUnitIds;
			myUnits = this.enemyUnits;
			otherUnits = this.partyUnits;
			isParty = false;
		}
		if (tacticBattleUnitIds == null) {
			yield break;
		}

		List<BattleUnit> tacticBus = new List<BattleUnit>();
		foreach (string battleUnitId in tacticBattleUnitIds) {
			var tacticTypeId = 0;
            if (myUnits.ContainsKey(battleUnitId) && myUnits[battleUnitId] != null) {
				tacticTypeId = myUnits [battleUnitId].GetComponent<BattleUnit> ().Unit.Tactic.TacticTypeId;
			} 
			if (tacticTypeId == 0) {
				continue;
			}
			var bu = myUnits [battleUnitId].GetComponent<BattleUnit> ();
			// Damage is computed from the unit's attack, its tactic level and the number of
			// opposing units.
			int attack = GameUtils.CalcTacticDamage (bu.Unit.Attack, bu.Unit.TacticLevel, otherUnits.Count);

			//乱数を加える
			attack += GameUtils.Rand.Next (0, 30);

			// The quake is awaited before any hit starts.
			yield return this.StartCoroutine (this.Quake (otherUnits));
			//攻撃アニメーション
			foreach (GameObject otherUnit in otherUnits.Values) {
				// The attacks and damage popups are started without waiting, so every target is
				// hit at once. Only the 0.2 second pause separates the acting units.
				this.StartCoroutine (this.Attack (myUnits [battleUnitId], otherUnit, (float)attack));

				StartCoroutine (this.MoveUpDamage (otherUnit.transform.position, attack, 0.6f, Color.yellow, Color.black, true));
			}
			yield return new WaitForSeconds (0.2f);
		}

		// One charge is spent per call, however many units acted.
		if (TacticNum != 0) {
			TacticNum -= 1;
		}

		// The Blank state and the queues are rechecked after spending, so the last charge clears
		// the queued tactics at once.
		if (TacticNum > 0) {
			GameObjectUtility.FindChild ("Blank", tacticUnit).SetActive (false);
		} else {
			GameObjectUtility.FindChild ("Blank", tacticUnit).SetActive (true);
			this.tacticBattlePartyUnitIds.Clear ();
			this.tacticBattleEnemyUnitIds.Clear ();
			this.RemoveTacticLinesOfUnitGroup (partyUnits);
			this.RemoveTacticLinesOfUnitGroup (enemyUnits);	
		}

		this.btnBattleMenu.SetActive (true);
		yield return null;
	}

	/// <summary>
	/// パーティの攻撃処理
	/// </summary>
	/// <returns>The event.</returns>
	private IEnumerator PartyEvent()
	{
		//味方ユニットアクションの形成がされている
		if (this.clashedPartyUnits != null) {
			// The guts count is saved to compare after the attacks.
			int currentGutsNum = this.PartyGutsNum;
			yield return StartCoroutine (this.TacticEvent (BattleUnit.BattleUnitType.Party));
			yield return StartCoroutine (this.TacticAttack (BattleUnit.BattleUnitType.Party));
			// Tactics run before the normal attack, which uses the clash map and the linked units.
			yield return this.StartCoroutine (this.Attack (this.clashedPartyUnits, this.GetLinkedUnitsWithClash(this.clashedPartyUnits, this.partyUnits, true), true));
			//攻撃するユニットのタイル情報を収集する
			this.ScanBattleField (partyUnits, enemyUnits, ref this.clashedPartyUnits, this.linkedPartyTile, this.noLinkedPartyTile, this.spriteTile6, this.startLineColorOfParty, this.endLineColorOfParty, 20, 21, false);
			this.ScanBattleField (enemyUnits, partyUnits, ref this.clashedEnemyUnits, this.linkedEnemyTile, this.noLinkedEnemyTile, this.linkedEnemyTile, this.startLineColorOfEnemy, this.endLineColorOfEnemy, 21, 23, false);
			//演出
			yield return this.StartCoroutine (this.CutInGutsUpEffect (this.PartyGutsNum, currentGutsNum, this.leaderUnitId));
			//戦法発動回数
			this.CalcTacticNum ();
			//全ての描画を消す
			yield return StartCoroutine (this.RemoveCombo ());
		}
		// EnemyEvent runs even when the party has no clash map.
		yield return this.StartCoroutine (this.EnemyEvent ());
		// Combo drawing is cleared a second time after the enemy phase.
		yield return StartCoroutine (this.RemoveCombo ());
	}

	/// <summary>
	/// 拡大したら戻す
	/// </summary>
	/// <returns>The object.</returns>
	/// <param name="go">Go.</param>
	/// <param name="animationTime">Animation time.</param>
	private IEnumerator ScaleObject(GameObject go, float animationTime)
	{
		if (go != null) {
			// The scale falls from just under 1.5 to 1. Example: animationTime 0.4 and a first
			// frame of 0.1 give 1 + 0.3 / 0.4 / 2 = 1.375. A time of zero or less skips the loop.
			float currentRemainTime = animationTime;
			while (currentRemainTime > 0)
			{							
				currentRemainTime -= Time.deltaTime;
				float scale = 1 + (currentRemainTime / animationTime / 2);
				if (scale < 1f) scale = 1f;
				// The loop stops if the object is destroyed mid-animation.
				if (go == null) break;
				go.transform.localScale = new Vector3(scale, scale, 1);
				yield return null;
			}
		}
		yield return null;
	}

	/// <summary>
	/// ターゲット数
	/// </summary>
	/// <returns>The target number.</returns>
	/// <param name="clashUnits">Clash units.</param>
	/// <param name="linkedUnitsWithClash">Linked units with clash.</param>
	private IEnumerator SetTargetNumIE(Dictionary<GameObject, List<GameObject>> clashUnits, Dictionary<GameObject ,List<GameObject>> linkedUnitsWithClash)
	{
		// Wraps SetTargetNum so callers can yield on it; it takes one frame.
		this.SetTargetNum (clashUnits, linkedUnitsWithClash);
		yield return null;
	}

	/// <summary>
	/// ターゲット数を求める
	/// </summary>
	/// <param name="clashUnits">Clash units.</param>
	private void SetTargetNum(Dictionary<GameObject, List<GameObject>> clashUnits, Dictionary<GameObject ,List<GameObject>> linkedUnitsWithClash)
	{
		if (clashUnits == null) {
			return;
		}
		// The counts are keyed by the target's BattleUnitId.
		Dictionary<string, int> targets = new Dictionary<string, int> ();
		BattleUnit.BattleUnitType unitType = BattleUnit.BattleUnitType.None;
		foreach (var attacker in clashUnits) {
			List<GameObject> linkedUnits = null;
			linkedUnitsWithClash.TryGetValue (attacker.Key, out linkedUnits);
			// The side is taken from the first attacker, which assumes every key belongs to the
			// same side.
			if (unitType == BattleUnit.BattleUnitType.None) {
				unitType = attacker.Key.GetComponent<BattleUnit> ().battleUnitType;
			}
			var atkUnits = attacker.Value;
			foreach (var atkUnit in atkUnits) {
				var unit = atkUnit.GetComponent<BattleUnit> ();
				// The first hit on a target resets TargetNum to 1, which drops the count from
				// earlier scans.
				if (!targets.ContainsKey (unit.BattleUnitId)) {
					targets [unit.BattleUnitId] = 1;
					unit.TargetNum = 1;
				} else {
					targets [unit.BattleUnitId] += 1;
					unit.TargetNum += 1;
				}
				// Each attacker adds 1, plus 1 per linked unit. Example: attacker A with two
				// linked units gives target X 3; attacker B with none, also hitting X, raises it
				// to 4.
				foreach (var u in linkedUnits) {
					targets [unit.BattleUnitId] += 1;
					unit.TargetNum += 1;
				}
			}
		}
		// An empty clash map returns here and leaves the marks unchanged.
		if (unitType == BattleUnit.BattleUnitType.None)
			return;
		Dictionary<string, GameObject> unitsTargetMarkNum = null;
		Dictionary<string, GameObject> unitsTargetMark = null;
		Dictionary<string, GameObject> units = null;
		// Party attackers update the enemy marks, and enemy attackers update the party marks.
		if (unitType == BattleUnit.BattleUnitType.Party) {
			unitsTargetMarkNum = this.enemyUnitsTargetMarkNum;
			unitsTargetMark = this.enemyUnitsTargetMark;
			units = this.enemyUnits;
		} else if(unitType == BattleUnit.BattleUnitType.Enemy) {
			unitsTargetMarkNum = this.partyUnitsTargetMarkNum;
			unitsTargetMark = this.partyUnitsTargetMark;
			units = this.partyUnits;
		}
		// Each mark shows its count or is reset to 0 and hidden.
		foreach (var mark in unitsTargetMark) {
			if (targets.ContainsKey (mark.Key)) {
				if (targets [mark.Key] > 0) {
					unitsTargetMarkNum [mark.Key].GetComponent<Text> ().text = targets [mark.Key].ToString ();
					unitsTargetMark [mark.Key].SetActive (true);
				} else {
					units [mark.Key].GetComponent<BattleUnit> ().TargetNum = 0;
					unitsTargetMarkNum [mark.Key].GetComponent<Text> ().text = "0";
					mark.Value.SetActive (false);
				}
				continue;
			} else {
				units [mark.Key].GetComponent<BattleUnit> ().TargetNum = 0;
				unitsTargetMarkNum [mark.Key].GetComponent<Text> ().text = "0";
				mark.Value.SetActive (false);
			}
		}
	}
}
