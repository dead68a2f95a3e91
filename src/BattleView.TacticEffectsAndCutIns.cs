/*
 * Applies a battle unit's tactic to one side or both and animates the result. The attribute,
 * arm-type and all-arm-type methods pick the caster's own and opposing unit dictionaries from
 * isParty, walk them according to TacticRange and apply a rise or fall multiplier. Each affected
 * target records the caster's BattleUnitId in tacticBattleUnitIds, which is what keeps a repeat
 * call from stacking. GutsUp and GutsUpFromCombo raise the side-wide guts level, capped at 30 and
 * tied to combo totals through requiredComboNum, then refill Hp, fill health bars and hand the
 * result to SetDiffGutsNum. The coroutines play cut-ins, remove defeated units (enemies first,
 * then the party) and show the wave number from digit sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public partial class BattleView : View {

	//属性によるダメージ倍率表示の色を取得する
	private Color GetAttributionColor(int attributionId){
		// Ids 1 to 5 map to the fields a1 to a5; any other id, including 0 or a negative one,
		// falls through to white.
		if(attributionId == 1){
			return a1;
		}else if(attributionId == 2){
			return a2;
		}else if(attributionId == 3){
			return a3;
		}else if(attributionId == 4){
			return a4;
		}else if(attributionId == 5){
			return a5;
		}
		return Color.white;
	}

	//属性戦法による攻守倍率の変化のテキストを表示する
	public void DoAttributionOffset(BattleUnit myBattleUnit, bool isParty = true){
		Dictionary<string, GameObject> myUnits, enemyUnits;

		//影響を受けるユニット一覧の取得
		if(isParty){
			myUnits = this.partyUnits;
			enemyUnits = this.enemyUnits;
		}else{
			myUnits = this.enemyUnits;
			enemyUnits = this.partyUnits;
		}

		// Acts only as a first-time flag shared by both loops: it becomes 1 after the first target
		// that is not skipped, so the rise or fall sound plays at most once per call, and not at
		// all in the second loop if the first loop already affected a unit.
		int count = 0;
		string effectText = string.Empty;
		// A percentage; for example 20 gives a multiplier of 1.2 when raising and 0.8 when
		// lowering.
		int effectNum = GameUtils.CalcTacticEffectNum(myBattleUnit);
		// Range 1 affects own side, 2 the opposing side, and 3 both.
		if(myBattleUnit.Unit.Tactic.TacticRange == 1 ||  myBattleUnit.Unit.Tactic.TacticRange == 3){
			foreach(GameObject unit in myUnits.Values){
				BattleUnit target = unit.GetComponent<BattleUnit>();
				// A target that already lists this caster is skipped, so calling again with the
				// same caster neither re-applies the multiplier nor repeats the floating text.
				if(target.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId)){
					continue;
				}
				// TacticOffsetDirection 1 raises and 2 lowers; because 3 satisfies this first
				// test, direction 3 always raises on the caster's own side and the lowering branch
				// below is reached only with 2.
				if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3){
					effectText = "↑" + myBattleUnit.Unit.AttributionName + effectNum + "%" ;
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, GetAttributionColor(myBattleUnit.Unit.AttributionId), Color.black));
					// Dividing by 100f keeps the fraction; with effectNum 15 the multiplier is
					// 1.15, where integer division would give 1.
					target.UpdateAttributionOffset(myBattleUnit.Unit.AttributionId, 1 + effectNum/100f);
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
					}
				}else if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
					}
					effectText = "↓" + myBattleUnit.Unit.AttributionName + effectNum + "%";
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, GetAttributionColor(myBattleUnit.Unit.AttributionId), Color.black));
					// With effectNum 15 this is 85 / 100f = 0.85.
					target.UpdateAttributionOffset(myBattleUnit.Unit.AttributionId, (100 - effectNum)/100f);
				}
				// Runs whether or not a branch matched, so the caster is recorded for this target
				// either way; effectText keeps whatever value it last held.
				target.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
				target.tacticEffectTexts.Add(effectText);
				if(count == 0){
						count++;
				}
			}
		}
		// Range 2 or 3 reaches the opposing dictionary, which is the party when isParty is false.
		if(myBattleUnit.Unit.Tactic.TacticRange == 2 ||  myBattleUnit.Unit.Tactic.TacticRange == 3){
			foreach(GameObject unit in enemyUnits.Values){

				BattleUnit target = unit.GetComponent<BattleUnit>();
				if(target.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId)){
					continue;
				}
				// On the opposing side only directions 1 and 2 match; with direction 3 neither
				// branch runs, no multiplier is applied, yet the caster's id is still recorded
				// below, so later calls skip the unit.
				if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 ){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
					}
					effectText = "↑" + myBattleUnit.Unit.AttributionName + effectNum + "%";
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, GetAttributionColor(myBattleUnit.Unit.AttributionId), Color.black));
					target.UpdateAttributionOffset(myBattleUnit.Unit.AttributionId, 1 + effectNum/100f);
				}else if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
					}
					effectText = "↓" + myBattleUnit.Unit.AttributionName + effectNum + "%";
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, GetAttributionColor(myBattleUnit.Unit.AttributionId), Color.black));
					target.UpdateAttributionOffset(myBattleUnit.Unit.AttributionId, (100 - effectNum)/100f);
				}
				target.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
				target.tacticEffectTexts.Add(effectText);
				if(count == 0){
					count++;
				}
			}
		}
	}

	//武種戦法による攻守倍率の変化のテキストを表示する
	public void DoArmTypeOffset(BattleUnit myBattleUnit, bool isParty = true){
		Dictionary<string, GameObject> myUnits, enemyUnits;

		//影響を受けるユニット一覧の取得
		if(isParty){
			myUnits = this.partyUnits;
			enemyUnits = this.enemyUnits;
		}else{
			myUnits = this.enemyUnits;
			enemyUnits = this.partyUnits;
		}
		// Same once-only sound flag as in DoAttributionOffset.
		int count = 0;
		string effectText = string.Empty;
		int effectNum = GameUtils.CalcTacticEffectNum(myBattleUnit);
		if(myBattleUnit.Unit.Tactic.TacticRange == 1 ||  myBattleUnit.Unit.Tactic.TacticRange == 3){
			foreach(GameObject unit in myUnits.Values){
				BattleUnit target = unit.GetComponent<BattleUnit>();
				// Only units sharing the caster's ArmTypeId are affected; the caster itself, when
				// in its own dictionary, always matches its own arm type.
				if(myBattleUnit.Unit.ArmTypeId != target.Unit.ArmTypeId || target.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId)){
					continue;
				}
				if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
					}
					effectText = "↑ATK" + effectNum + "%" ;
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, Color.red, Color.black));
					// Attack itself is overwritten and rounded up; for example 105 with effectNum
					// 10 gives 115.5, stored as 116. Because the stat is changed in place, the
					// tacticBattleUnitIds check is the only thing preventing compounding on repeat
					// calls.
					target.Unit.Attack = Mathf.Ceil(target.Unit.Attack * (1 + effectNum/100f));
				}else if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
					}
					effectText = "↓ATK" + effectNum + "%";
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, Color.gray, Color.black));
					// Also rounded up, so a drop loses less; 105 with effectNum 10 gives 94.5,
					// stored as 95.
					target.Unit.Attack = Mathf.Ceil(target.Unit.Attack * ((100 - effectNum)/100f));
				}
				target.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
				target.tacticEffectTexts.Add(effectText);
				if(count == 0){
					count++;
				}
			}
		}
		if(myBattleUnit.Unit.Tactic.TacticRange == 2 ||  myBattleUnit.Unit.Tactic.TacticRange == 3){
			foreach(GameObject unit in enemyUnits.Values){
				BattleUnit target = unit.GetComponent<BattleUnit>();
				// Same arm-type and already-applied filter as on the own side.
				if(myBattleUnit.Unit.ArmTypeId != target.Unit.ArmTypeId || target.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId)){
					continue;
				}
				// As in the attribute version, direction 3 applies nothing to opposing units.
				if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 ){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
					}
					effectText = "↑ATK" + effectNum + "%";
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, Color.red, Color.black));
					target.Unit.Attack = Mathf.Ceil(target.Unit.Attack * (1 + effectNum/100f));
				}else if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
					}
					effectText = "↓ATK" + effectNum + "%";
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, Color.gray, Color.black));
					target.Unit.Attack = Mathf.Ceil(target.Unit.Attack * ((100 - effectNum)/100f));
				}
				target.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
				target.tacticEffectTexts.Add(effectText);
				if(count == 0){
					count++;
				}
			}
		}
	}

	//全武種戦法による攻守倍率の変化のテキストを表示する
	public void DoAllArmTypeOffset(BattleUnit myBattleUnit, bool isParty = true){
		Dictionary<string, GameObject> myUnits, enemyUnits;

		//影響を受けるユニット一覧の取得
		if(isParty){
			myUnits = this.partyUnits;
			enemyUnits = this.enemyUnits;
		}else{
			myUnits = this.enemyUnits;
			enemyUnits = this.partyUnits;
		}
		int count = 0;
		string effectText = string.Empty;
		// The multiplier goes to UpdateAllArmOffset, so it is not tied to the caster's attribute
		// or arm type.
		int effectNum = GameUtils.CalcTacticEffectNum(myBattleUnit);
		if(myBattleUnit.Unit.Tactic.TacticRange == 1 ||  myBattleUnit.Unit.Tactic.TacticRange == 3){
			foreach(GameObject unit in myUnits.Values){
				BattleUnit target = unit.GetComponent<BattleUnit>();
				if(target.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId)){
					continue;
				}
				if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
					}
					effectText = "↑全武種" + effectNum + "%" ;
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, Color.white, Color.black));
					// A raise shows white text with a black outline colour; a fall at 209 swaps
					// them to black on white.
					target.UpdateAllArmOffset(1 + effectNum/100f);
				}else if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
					}
					effectText = "↓全武種" + effectNum + "%";
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, Color.black, Color.white));
					// With effectNum 25 this passes 0.75.
					target.UpdateAllArmOffset((100 - effectNum)/100f);
				}
				target.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
				target.tacticEffectTexts.Add(effectText);
				if(count == 0){
					count++;
				}
			}
		}
		if(myBattleUnit.Unit.Tactic.TacticRange == 2 ||  myBattleUnit.Unit.Tactic.TacticRange == 3){
			foreach(GameObject unit in enemyUnits.Values){
				BattleUnit target = unit.GetComponent<BattleUnit>();
				if(target.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId)){
					continue;
				}
				if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 ){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
					}
					effectText = "↑全武種" + effectNum + "%";
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, Color.white, Color.black));
					target.UpdateAllArmOffset(1 + effectNum/100f);
				}else if(myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2){
					if(count == 0){
						SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
					}
					effectText = "↓全武種" + effectNum + "%";
					StartCoroutine(MoveUpDamage(unit.transform.position, effectText, 1f, Color.black, Color.white));
					target.UpdateAllArmOffset((100 - effectNum)/100f);
				}
				target.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
				target.tacticEffectTexts.Add(effectText);
				if(count == 0){
					count++;
				}
			}
		}
	}

	//味方ユニットが始動ユニットの場合、HP回復
	public void HpUp(BattleUnit myBattleUnit, bool isParty){
		Dictionary<string, GameObject> myUnits;
		string canvasName;
		// isParty picks both the unit dictionary and the name of the status canvas that holds each
		// unit's health bar.
		if(isParty){
			myUnits = this.partyUnits;
			canvasName = "StatusCanvas";
		}else{
			myUnits = this.enemyUnits;
			canvasName = "EnemyStatusCanvas";
		}
		// A null dictionary skips the whole heal, including the sound.
		if(myUnits != null){
			int tacticEffectNumber = GameUtils.CalcTacticEffectNum(myBattleUnit);
			foreach(GameObject unit in myUnits.Values){
				BattleUnit target = unit.GetComponent<BattleUnit>();
				float beforeHp =target.Hp;
				float maxHp = GameUtils.CalcBattleHp(target);
				// Recovery is a percentage of maximum Hp, rounded up: 10 percent of 1234 is 123.4,
				// so 124 is added.
				int recoveryNumber = (int)Math.Ceiling(tacticEffectNumber / 100f * maxHp);
				float nextHp = target.Hp + recoveryNumber;
				// Hp is clamped to the maximum, but the floating number below shows
				// recoveryNumber, not the clamped gain; a unit at 1200 of 1234 gains 34 yet shows
				// 124.
				if(nextHp > maxHp){
					nextHp = maxHp;
				}
				target.Hp = nextHp;
				StartCoroutine(MoveUpDamage(unit.transform.position, recoveryNumber, 1f, colorOfRecovery, Color.black));

				//バーの処理
				GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unit);
				// The bar is found by name along the path UnitBase, then the side's canvas, then
				// HealthBar.
				GameObject StatusCanvas = GameObjectUtility.FindChild(canvasName, unitBase);
				GameObject HealthBar = GameObjectUtility.FindChild("HealthBar", StatusCanvas);
				// The bar fraction is clamped to the range 0 to 1.
				float hpValue = nextHp / maxHp;
				if(hpValue > 1f){
					hpValue = 1f;
				}else if(hpValue < 0){
					hpValue = 0;
				}
				// The Scrollbar size is used as the bar's fill fraction.
				HealthBar.GetComponent<Scrollbar>().size = hpValue;
			}
			//SEを鳴らす
			SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_kaifuku");
		}
	}

	//始動を繰り上げる
	public void GutsUp(BattleUnit myBattleUnit, bool isParty){

		// The tactic's effect number is used directly as the number of guts levels to add.
		int tacticEffectNumber = GameUtils.CalcTacticEffectNum(myBattleUnit);
		// TacticEffectiveNum counts remaining uses; with none left the method returns before
		// changing anything or playing a sound.
		if(myBattleUnit.Unit.Tactic.TacticEffectiveNum < 1)
		{
			return;
		}
		bool isGutsUpSe = false;
		//味方の始動を上げる
		if(isParty){
			int beforeGutsNum = this.PartyGutsNum;
			if(this.partyUnits != null){
				// Capped at 30; from 27 with an effect of 5 the sum 32 becomes 30 and diffGutsNum
				// is 3.
				this.PartyGutsNum += tacticEffectNumber;
				this.PartyGutsNum = Math.Min(this.PartyGutsNum, 30);
				int diffGutsNum = this.PartyGutsNum - beforeGutsNum;
				
				foreach(GameObject unit in this.partyUnits.Values){
					BattleUnit target = unit.GetComponent<BattleUnit>();
					target.Guts = this.PartyGutsNum;
					float beforeHp = target.Hp;
					
					// A side already at 30 only shows the MAX label; its units keep their Hp and
					// bars.
					if(beforeGutsNum == 30)
					{
						StartCoroutine(MoveUpDamage(unit.transform.position,"魂MAX",1f,gutsColor,Color.black));
					}else{
						StartCoroutine(MoveUpDamage(unit.transform.position, "↑" + diffGutsNum + "魂", 1f, gutsColor, Color.black));
						// Hp is set to the full value from CalcBattleHp, so the green number shown
						// is the full value minus the Hp before the raise, and the bar is set to
						// 1.
						target.Hp = GameUtils.CalcBattleHp(target);
						float diffHp = target.Hp - beforeHp;
						StartCoroutine(MoveUpDamage(unit.transform.position, diffHp, 1f, colorOfRecovery, Color.black, true));
						
						//バーの処理
						GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unit);
						GameObject StatusCanvas = GameObjectUtility.FindChild("StatusCanvas", unitBase);
						GameObject HealthBar = GameObjectUtility.FindChild("HealthBar", StatusCanvas);
						HealthBar.GetComponent<Scrollbar>().size = 1f;
						isGutsUpSe = true;
					}
				}
				//始動効果を減らす
				myBattleUnit.Unit.Tactic.TacticEffectiveNum -- ;
				
				//始動ユニットのコンボを表示する
				this.sumComboNumber = requiredComboNum(this.PartyGutsNum);
				// The combo total is reset to the threshold of the new level, for example 10 for
				// level 4, so GutsUpFromCombo starts counting from that level's requirement.
				this.sumComboNum.GetComponent<Text>().text = this.sumComboNumber.ToString();
				
				//始動UIを表示する
				SetDiffGutsNum(this.PartyGutsNum, this.SumComboNumber, true);
			}
		//敵の始動を上げる
		}else{
			// Enemy branch mirrors the party one using EnemyGutsNum, the enemy canvas and the
			// enemy combo total.
			int beforeGutsNum = this.EnemyGutsNum;
			if(this.enemyUnits != null){
				this.EnemyGutsNum += tacticEffectNumber;
				this.EnemyGutsNum = Math.Min(this.EnemyGutsNum, 30);
				int diffGutsNum = this.EnemyGutsNum - beforeGutsNum;
				
				foreach(GameObject unit in this.enemyUnits.Values){
					BattleUnit target = unit.GetComponent<BattleUnit>();
					float beforeHp = target.Hp;
					target.Guts = this.EnemyGutsNum;
					if(beforeGutsNum == 30){
						StartCoroutine(MoveUpDamage(unit.transform.position, "魂MAX", 1f, gutsColor, Color.black));
					}else{
						StartCoroutine(MoveUpDamage(unit.transform.position, "↑" + diffGutsNum + "魂", 1f, gutsColor, Color.black));
						target.Hp = GameUtils.CalcBattleHp(target);
						float diffHp = target.Hp - beforeHp;
						StartCoroutine(MoveUpDamage(unit.transform.position, diffHp, 1f, colorOfRecovery, Color.black, true));
						
						//バーの処理
						GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unit);
						GameObject enemyStatusCanvas = GameObjectUtility.FindChild("EnemyStatusCanvas", unitBase);
						GameObject HealthBar = GameObjectUtility.FindChild("HealthBar", enemyStatusCanvas);
						HealthBar.GetComponent<Scrollbar>().size = 1f;
						isGutsUpSe = true;
					}
				}
				//始動効果を減らす
				myBattleUnit.Unit.Tactic.TacticEffectiveNum -- ;
				
				//始動ユニットのコンボを表示する
				this.sumEnemyComboNumber = requiredComboNum(this.EnemyGutsNum);
				this.sumEnemyComboNum.GetComponent<Text>().text = this.sumEnemyComboNumber.ToString();
				
				//始動UIを表示する
				SetDiffGutsNum(this.EnemyGutsNum, this.SumEnemyComboNumber, false);
			}					
		}
		// Played once for every call that passes the use-count check, whichever side was raised.
		SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_gutsup");
	}

	//必要コンボ数を
	private int requiredComboNum(int gutsNum){
		// Triangular number: level n needs 1 + 2 + ... + n combos, so level 4 needs 10 and level
		// 30 needs 465.
		return gutsNum*(gutsNum + 1)/2;
	}
	
	//コンボ数からユニットの始動を上げる
	public void GutsUpFromCombo(bool isParty){
		bool isGutsUpSe = false;
		if(isParty){
			int beforeGutsNum = this.PartyGutsNum;
			// diffGutsNum starts as the current level and is replaced by the level the loop settles
			// on.
			int diffGutsNum = this.PartyGutsNum;
			// Tries each higher level until the combo total falls short. From level 2 with 12
			// combos, level 3 needs 6 and level 4 needs 10, both met, but level 5 needs 15, so the
			// side settles at 4. Reaching i == 31 caps the level at 30; from 30 the first pass
			// sets 30 again.
			for(int i = beforeGutsNum + 1; i <= 31; i++){
				int requiredCombo = requiredComboNum(i);
				if(this.SumComboNumber < requiredCombo || i == 31){
					this.PartyGutsNum = i - 1;
					if(this.partyUnits != null){
						foreach(GameObject unit in this.partyUnits.Values){
							BattleUnit target = unit.GetComponent<BattleUnit>();
							// This break leaves the whole unit loop, so units after the first one
							// already at or above the new level, in dictionary order, are not
							// updated.
							if(target.Guts >= (i - 1)){
								break;
							}
							float beforeHp = target.Hp;
							target.Guts = i - 1;
							// The unit is refilled to its full Hp from CalcBattleHp, and the gain
							// is shown as a recovery number.
							target.Hp = GameUtils.CalcBattleHp(target);
							float diffHp = target.Hp - beforeHp;
							StartCoroutine(MoveUpDamage(unit.transform.position, diffHp, 1f, colorOfRecovery, Color.black, true));
							
							//バーの処理
							GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unit);
							GameObject statusCanvas = GameObjectUtility.FindChild("StatusCanvas", unitBase);
							GameObject HealthBar = GameObjectUtility.FindChild("HealthBar", statusCanvas);
							HealthBar.GetComponent<Scrollbar>().size = 1f;
							isGutsUpSe = true;
						}
					}
					diffGutsNum = (i - 1);
					break;
				}
			}
			//始動UIを表示する
			SetDiffGutsNum(diffGutsNum, this.SumComboNumber, true);
		}else{
			// Enemy branch mirrors the party one using EnemyGutsNum and SumEnemyComboNumber.
			int beforeGutsNum = this.EnemyGutsNum;
			int diffGutsNum = this.EnemyGutsNum;
			for(int i = beforeGutsNum + 1; i <= 31; i++){
				
				int requiredCombo = requiredComboNum(i);
				if(this.SumEnemyComboNumber < requiredCombo || i == 31){
					this.EnemyGutsNum = i - 1;
					if(this.enemyUnits != null){
						foreach(GameObject unit in this.enemyUnits.Values){
							BattleUnit target = unit.GetComponent<BattleUnit>();
							if(target.Guts >= (i - 1)){
								break;
							}
							float beforeHp = target.Hp;
							target.Guts = i - 1;
							target.Hp = GameUtils.CalcBattleHp(target);
							float diffHp = target.Hp - beforeHp;
							StartCoroutine(MoveUpDamage(unit.transform.position, diffHp, 1f, colorOfRecovery, Color.black, true));
							
							//バーの処理
							GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unit);
							GameObject enemyStatusCanvas = GameObjectUtility.FindChild("EnemyStatusCanvas", unitBase);
							GameObject HealthBar = GameObjectUtility.FindChild("HealthBar", enemyStatusCanvas);
							HealthBar.GetComponent<Scrollbar>().size = 1f;
							isGutsUpSe = true;
						}
					}
					diffGutsNum = (i - 1);
					break;
				}
			}		
			//始動UIを表示する
			SetDiffGutsNum(diffGutsNum, this.SumEnemyComboNumber, false);
		}
		// The heal sound plays only when at least one unit actually had its Guts raised.
		if(isGutsUpSe){
			SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_kaifuku");
		}
	}

	//始動概要をカットイン表示する
	private IEnumerator CutInGutsUpEffect(int currentGutsNum, int beforeGutsNum, int unitId){
		int diffGutsNum = currentGutsNum - beforeGutsNum;
		// No increase means no cut-in at all, and BoxGutsUp is left as it was.
		if(currentGutsNum - beforeGutsNum <= 0 ){
			yield break;
		}
		if(!this.BoxGutsUp.activeSelf){
			BoxGutsUp.SetActive(true);
		}
		GutsUpEffectName = currentGutsNum.ToString() + " 魂";
		GutsUpEffectSubName = diffGutsNum.ToString() + "魂アップ";
		// The sprite name combines a size chosen from the screen width with the unit id, and the
		// same string serves as the asset bundle name.
		string imgNm = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString() + "_" + unitId.ToString();
		string assetBundleNm = imgNm;
		// Waits for the sprite to load so the animation never starts with the previous unit's
		// image.
		yield return StartCoroutine(SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundleCoroutine(assetBundleNm, imgNm, this.gutsUpUnitObj));
		animGutsUp.enabled = true;
		// Restarts the GutsUp state from normalized time 0 even if it was already playing.
		animGutsUp.Play("GutsUp",-1,0f);
		// The sound is delayed ten frames after the animation starts.
		yield return WaitFrame(10);
		SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_gutsup");
		// Polls once per frame; when the clip reaches normalized time 1 the box is hidden and the
		// animator disabled. If the animator leaves the GutsUp state first, the loop ends without
		// hiding the box.
		while (this.animGutsUp.GetCurrentAnimatorStateInfo(0).IsName ("Base Layer.GutsUp")) {   
			yield return null;
			AnimatorStateInfo animeState = this.animGutsUp.GetCurrentAnimatorStateInfo (0);
			if (animeState.normalizedTime >= 1.0) {
				BoxGutsUp.SetActive(false);
				this.animGutsUp.enabled = false;
				break;
			}
		}
		yield return null;
	}

	//タイプによるカットイン
	private IEnumerator CutInByUnitType(GameObject go , BattleUnit.BattleUnitType utype){
		// Waits for CutInCombo to finish, so callers yielding on this also wait for the MoveUp of
		// the given object.
		yield return StartCoroutine(CutInCombo(go, utype));
	}

	private IEnumerator CutInCombo(GameObject go,BattleUnit.BattleUnitType utype){
		// ComboEffect runs immediately; only the MoveUp coroutine is waited on.
		this.ComboEffect(utype);
		yield return StartCoroutine(MoveUp(go));
	}

	//指定フレーム数だけ待つコルーチン
	private IEnumerator WaitFrame(int count){
		// Yields one frame per iteration; a count of zero or less returns at once.
		for(int i=0; i<count;i++){
			yield return null;
		}
	}

	//体力が0以下になったユニットの消去処理
	private IEnumerator RemoveUnits(){
		// The enemy side is cleared completely before the party side starts.
		yield return StartCoroutine(RemoveUnits(this.enemyUnits));
		// With a single enemy left, every object tagged EnemyLinkedMark is destroyed; the party
		// side does the same with its own tag.
		if(this.enemyUnits.Count == 1){
			GameObject[] linkedMark = GameObject.FindGameObjectsWithTag("EnemyLinkedMark");
			for(int i=0; i<linkedMark.Length; i++){
				GameObjectUtility.Destroy(linkedMark[i]);
			}
		}
		yield return StartCoroutine(RemoveUnits(this.partyUnits));
		if(this.partyUnits.Count == 1){
			GameObject[] linkedMark = GameObject.FindGameObjectsWithTag("PartyLinkedMark");
			for(int i=0; i<linkedMark.Length; i++){
				GameObjectUtility.Destroy(linkedMark[i]);
			}
		}
	}

	//体力が0以下になったユニットの消去処理
	private IEnumerator RemoveUnits(Dictionary<string, GameObject> units){

		// Defeated units are collected into a list first, so the removal coroutines run only after
		// enumeration of the dictionary's keys has finished.
		List<BattleUnit> bus = new List<BattleUnit>();
		foreach(string key in units.Keys){
			// Empty dictionary entries are skipped.
			if(units[key] == null){
				continue;
			}
			BattleUnit bu = units[key].GetComponent<BattleUnit>();
			// Hp of exactly 0 counts as defeated.
			if(bu.Hp <= 0){
				bus.Add(bu);
			}
		}
		foreach(BattleUnit b in bus){
			// Units are removed one after another, each waiting for the previous removal to
			// finish.
			yield return StartCoroutine(RemoveUnit(b));
		}
		yield return null;
	}

	//コンボ表示の消去処理
	private IEnumerator RemoveCombo(){
		// After half a second the combo counter resets and its display hides.
		yield return new WaitForSeconds(0.5f);
		comboCount = 0;
		BoxCombo.SetActive(false);
	}

	//ウェーブ表示アニメーション
	private IEnumerator WaveEffect(int waveNum){
		// A wave number of 0 or less hides the wave box and stops its animator.
		if(waveNum > 0){
			string waveCountStr = waveNum.ToString();
			// Three digits fill the left, centre and right images in order, so 123 shows 1, 2, 3;
			// only the first three characters are read, so larger numbers are truncated.
			if(waveNum > 99){
				WaveC_2_0.SetActive(false);
				WaveC_2_1.SetActive(false);
				this.WaveL.GetComponent<Image>().sprite = this.FindSprite(this.spritesRootPath + "/w_" + waveCountStr.Substring(0,1), "w_" + waveCountStr.Substring(0,1));
				this.WaveC.GetComponent<Image>().sprite = this.FindSprite(this.spritesRootPath + "/w_" + waveCountStr.Substring(1,1), "w_" + waveCountStr.Substring(1,1));
				this.WaveR.GetComponent<Image>().sprite = this.FindSprite(this.spritesRootPath + "/w_" + waveCountStr.Substring(2,1), "w_" + waveCountStr.Substring(2,1));
				this.WaveC.SetActive(true);
				this.WaveL.SetActive(true);
				this.WaveR.SetActive(true);
			}else if(waveNum > 9){
				this.WaveC.SetActive(false);
				this.WaveL.SetActive(false);
				this.WaveR.SetActive(false);
				// In the two-digit layout WaveC_2_0 takes the ones digit and WaveC_2_1 the tens
				// digit, so 47 puts 7 on WaveC_2_0 and 4 on WaveC_2_1.
				this.WaveC_2_0.GetComponent<Image>().sprite = this.FindSprite(this.spritesRootPath + "/w_" + waveCountStr.Substring(1,1), "w_" + waveCountStr.Substring(1,1));
				this.WaveC_2_1.GetComponent<Image>().sprite = this.FindSprite(this.spritesRootPath + "/w_" + waveCountStr.Substring(0,1), "w_" + waveCountStr.Substring(0,1));
				this.WaveC_2_0.SetActive(true);
				this.WaveC_2_1.SetActive(true);
			}else{
				this.WaveC_2_0.SetActive(false);
				this.WaveC_2_1.SetActive(false);
				this.WaveL.SetActive(false);
				this.WaveR.SetActive(false);
				// A single digit uses only the centre image, and the other four digit images are
				// hidden.
				this.WaveC.GetComponent<Image>().sprite = this.FindSprite(this.spritesRootPath + "/w_" + waveCountStr, "w_" + waveCountStr);
				this.WaveC.SetActive(true);
			}
			if(!BoxWave.activeSelf){
				BoxWave.SetActive(true);
			}
			animWave.enabled = true;
			// Restarts the Wave animation from its first frame on every call.
			animWave.Play("Wave",-1,0f);
		}else{
			this.BoxWave.SetActive(false);
			this.animWave.enabled = false;
		}
		yield return null;

	}
}
