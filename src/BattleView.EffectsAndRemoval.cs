/*
 * Draws battle feedback and removes defeated units. Turn and combo counters are shown as one, two
 * or three digit sprites, and combo boxes, damage numbers and dying units are animated frame by
 * frame in coroutines. Attack lowers a target's HP and resizes its health bar. RemoveUnit takes a
 * unit out of every per-unit lookup table, destroys its connecting lines, then fades and destroys
 * its object. comboCount and comboTotalNum are shared between calls: ComboEffect increments
 * comboCount, and both ComboEffect and MoveUp scale their timing by comboTotalNum.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Model;
using UnityEngine.UI;

public partial class BattleView : View
{
  /// <summary>
  /// Positive turns use one of three digit layouts, and zero or negative hides the turn box. In the
  /// two-digit layout TurnC_2_1 holds the tens digit and TurnC_2_0 the ones, so turn 42 sets
  /// TurnC_2_1 to "w_4" and TurnC_2_0 to "w_2". Each branch first hides the objects of the other
  /// layouts so digits from an earlier turn do not stay visible.
  /// </summary>
  IEnumerator TurnEffect(int turnNum)
  {
    if (0 < turnNum) {
      string waveCountStr = turnNum.ToString();
      if (99 < turnNum) {
        TurnC_2_0.SetActive (false);
        TurnC_2_1.SetActive (false);
        TurnL.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/w_" + waveCountStr.Substring (0, 1), "w_" + waveCountStr.Substring (0, 1));
        TurnC.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/w_" + waveCountStr.Substring (1, 1), "w_" + waveCountStr.Substring (1, 1));
        TurnR.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/w_" + waveCountStr.Substring (2, 1), "w_" + waveCountStr.Substring (2, 1));
        TurnC.SetActive (true);
        TurnL.SetActive (true);
        TurnR.SetActive (true);
      } else if (9 < turnNum) {
        TurnC.SetActive (false);
        TurnL.SetActive (false);
        TurnR.SetActive (false);
        TurnC_2_0.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/w_" + waveCountStr.Substring (1, 1), "w_" + waveCountStr.Substring (1, 1));
        TurnC_2_1.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/w_" + waveCountStr.Substring (0, 1), "w_" + waveCountStr.Substring (0, 1));
        TurnC_2_0.SetActive (true);
        TurnC_2_1.SetActive (true);
      } else {
        TurnC_2_0.SetActive (false);
        TurnC_2_1.SetActive (false);
        TurnL.SetActive (false);
        TurnR.SetActive (false);
        TurnC.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/w_" + waveCountStr, "w_" + waveCountStr);
        TurnC.SetActive (true);
      }
      if (!BoxTurn.activeSelf) {
        BoxTurn.SetActive(true);
      }
      // Playing at normalized time 0 restarts the "Turn" clip from its first frame, even when it
      // is already playing.
      animTurn.enabled = true;
      animTurn.Play("Turn", -1, 0);
    } else {
      BoxTurn.SetActive(false);
      animTurn.enabled = false;
    }
    // All the work happens before this single yield, so the method takes effect as soon as the
    // coroutine starts.
    yield return null;
  }

  /// <summary>
  /// comboCount is incremented before the check, so the box is shown unless the count was negative
  /// beforehand. Digit sprites use the bare digit as their name, with no "w_" prefix. The per-side
  /// combo tallies are updated on every call, and BoxCombo is returned in every case.
  /// </summary>
  GameObject ComboEffect(BattleUnit.BattleUnitType utype)
  {
    comboCount++;

    if (0 < comboCount)
    {
      string comboCountStr = comboCount.ToString();
      if (99 < comboCount) {
        ComboC_2_0.SetActive (false);
        ComboC_2_1.SetActive (false);
        ComboL.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/" + comboCountStr.Substring (0, 1), comboCountStr.Substring (0, 1));
        ComboC.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/" + comboCountStr.Substring (1, 1), comboCountStr.Substring (1, 1));
        ComboR.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/" + comboCountStr.Substring (2, 1), comboCountStr.Substring (2, 1));
        ComboC.SetActive (true);
        ComboL.SetActive (true);
        ComboR.SetActive (true);
      } else if (9 < comboCount) {
        ComboC.SetActive (false);
        ComboL.SetActive (false);
        ComboR.SetActive (false);
        ComboC_2_0.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/" + comboCountStr.Substring (1, 1), comboCountStr.Substring (1, 1));
        ComboC_2_1.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/" + comboCountStr.Substring (0, 1), comboCountStr.Substring (0, 1));
        ComboC_2_0.SetActive (true);
        ComboC_2_1.SetActive (true);
      } else {
        ComboC_2_0.SetActive (false);
        ComboC_2_1.SetActive (false);
        ComboL.SetActive (false);
        ComboR.SetActive (false);
        ComboC.GetComponent<Image> ().sprite = FindSprite (spritesRootPath + "/" + comboCountStr, comboCountStr);
        ComboC.SetActive (true);
      }
      if (!BoxCombo.activeSelf) {
        BoxCombo.SetActive (true);
      }
      // The more combos there are in total, the faster the animation plays. For example,
      // comboTotalNum 12 passes the "10 <" test and gives speed 1.5, any value above 35 gives 2.0,
      // and 5 or below gives 1.3.
      if (35 < comboTotalNum) {
        animCombo.speed = 2.0f;
      } else if (30 < comboTotalNum) {
        animCombo.speed = 1.9f;
      } else if (25 < comboTotalNum) {
        animCombo.speed = 1.8f;
      } else if (20 < comboTotalNum) {
        animCombo.speed = 1.7f;
      } else if (15 < comboTotalNum) {
        animCombo.speed = 1.6f;
      } else if (10 < comboTotalNum) {
        animCombo.speed = 1.5f;
      } else if (5 < comboTotalNum) {
        animCombo.speed = 1.4f;
      } else {
        animCombo.speed = 1.3f;
      }
      animCombo.enabled = true;
      animCombo.Play ("Combo", -1, 0);
      SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE ("se_combo");
    } else {
      BoxCombo.SetActive (false);
      animCombo.enabled = false;
    }

    // Every type other than Party is counted on the enemy side.
    if (utype == BattleUnit.BattleUnitType.Party) {
      SumComboNumber = SumComboNumber + 1;
      if (comboCount > MaxComboNumber) {
        MaxComboNumber = comboCount;
      }
    } else {
      SumEnemyComboNumber = SumEnemyComboNumber + 1;
      if (comboCount > MaxEnemyComboNumber) {
        MaxEnemyComboNumber = comboCount;
      }
    }

    return this.BoxCombo;
  }

  /// <summary>
  /// The base fade time of 0.6 seconds is divided by the same factors that ComboEffect uses for
  /// animation speed, so comboTotalNum 12 gives 0.6 / 1.5 = 0.4 seconds. At 5 or below the full 0.6
  /// seconds is used.
  /// </summary>
  IEnumerator MoveUp(GameObject go)
  {
    float fadeTime = 0.6f;
    if (35 < comboTotalNum) {
      fadeTime = fadeTime / 2.0f;
    } else if (30 < comboTotalNum) {
      fadeTime = fadeTime / 1.9f;
    } else if (25 < comboTotalNum) {
      fadeTime = fadeTime / 1.8f;
    } else if (20 < comboTotalNum) {
      fadeTime = fadeTime / 1.7f;
    } else if (15 < comboTotalNum) {
      fadeTime = fadeTime / 1.6f;
    } else if (10 < comboTotalNum) {
      fadeTime = fadeTime / 1.5f;
    } else if (5 < comboTotalNum) {
      fadeTime = fadeTime / 1.4f;
    }
    float currentRemainTime = fadeTime;
    var rect = go.GetComponent<RectTransform>();
    var image = go.GetComponent<Image>();

    while (0 < currentRemainTime)
    {
      currentRemainTime -= Time.deltaTime;
      var alpha = currentRemainTime / fadeTime;
      // As alpha drops from 1 to 0, the object rises from y 0 to y 20. On the last frame alpha can
      // be slightly negative, so y can end a little above 20.
      float posY = (1 - alpha) * 20;
      rect.localPosition = new Vector3(rect.localPosition.x, posY, rect.localPosition.z);
      var color = image.color;
      // Adding 0.5 means the stored alpha goes from about 1.5 down to about 0.5, so the image is
      // still partly visible when it is destroyed.
      color.a = alpha + 0.5f;
      image.color = color;
      yield return null;
    }
    GameObjectUtility.Destroy(go); 
  }

  /// <summary>
  /// Spawns a damage text under frontCanvas and moves it up by 50 units over fadeTime. It then
  /// hides and destroys the text. When isRand is true, x and y are each shifted by
  /// GameUtils.Rand.Next(-30, 30).
  /// </summary>
  IEnumerator MoveUpDamage(Vector3 pos, string attack, float fadeTime, Color textColor,  Color outLineColor, bool isRand = true)
  {

    var damage = GameObjectUtility.AddChild(frontCanvas, pathPrefabDamage, true);
    Vector3 position = pos;
    if (isRand) {
      position = new Vector3 (pos.x +  GameUtils.Rand.Next(-30, 30), pos.y + GameUtils.Rand.Next(-30, 30), damage.transform.position.z);
    }
    damage.transform.position = new Vector3 (position.x, position.y, damage.transform.position.z);
    var uiText = damage.GetComponent<Text> ();
    damage.GetComponent<Outline> ().effectColor = outLineColor;
    uiText.color = textColor;
    uiText.text = attack;
    float currentRemainTime = fadeTime;
    while (0 < currentRemainTime) {
      currentRemainTime -= Time.deltaTime;
      float y = (1 - currentRemainTime / fadeTime) * 50;
      // A destroyed Unity object compares equal to null, so the coroutine stops quietly if the
      // text is removed by other code while it is rising.
      if (damage == null) {
        yield break;
      }
      damage.transform.position = new Vector3 (position.x, position.y + y, damage.transform.position.z);
      yield return null;
    }
    if (damage == null) {
      yield break;
    }
    damage.SetActive (false);
    GameObjectUtility.Destroy (damage);
  }

  /// <summary>
  /// Rounds the value up before display, so 12.1 is shown as "13". This overload waits until the
  /// string overload has finished.
  /// </summary>
  IEnumerator MoveUpDamage(Vector3 pos, float attack, float fadeTime, Color textColor, Color outLineColor, bool isRand = true)
  {
    yield return StartCoroutine (MoveUpDamage (pos, Math.Ceiling (attack).ToString (), fadeTime, textColor, outLineColor, isRand));
  }

  IEnumerator DestroyGameObject (GameObject go)
  {
    GameObjectUtility.Destroy (go);
    yield return null;
  }

  /// <summary>
  /// The target's UnitBase is looked up before the null checks. The hit applies only when the
  /// attacker has HP left and the target's CalcBattleHp is positive. CalcBattleHp is also the
  /// denominator of the bar size, so that check prevents a division by zero.
  /// </summary>
  IEnumerator Attack (GameObject unit, GameObject targetUnit, float atk)
  {
    var unitBase = GameObjectUtility.FindChild ("UnitBase", targetUnit);

    if (unit != null && targetUnit != null) {
      BattleUnit bu = unit.GetComponent<BattleUnit>();
      BattleUnit targetBu = targetUnit.GetComponent<BattleUnit>();

      if (0 < bu.Hp && 0 < GameUtils.CalcBattleHp(targetBu)) {
        var battleUnitId = bu.BattleUnitId;
        var targetBattleUnitId = targetBu.BattleUnitId;
        var u = unit.GetComponent<BattleUnit> ().Unit;
        var unitId = u.UnitId;
        GameObject go = null;

        if (targetBu.battleUnitType == BattleUnit.BattleUnitType.Enemy) {
          go = GameObjectUtility.FindChild ("EnemyStatusCanvas", unitBase);
        } else if (targetBu.battleUnitType == BattleUnit.BattleUnitType.Party) {
          go = GameObjectUtility.FindChild ("StatusCanvas", unitBase);
        }

        // HP is lowered only when the side's status canvas is found under UnitBase. Without that
        // canvas the attack changes nothing but the log.
        if (go != null) {
          GameObject HealthBar = GameObjectUtility.FindChild ("HealthBar", go);
          targetBu.Hp -= atk;
          // HP is clamped at 0. Otherwise the bar size is the ratio to CalcBattleHp, so 30 HP out
          // of 120 gives a size of 0.25.
          if (targetBu.Hp < 0) {
            targetBu.Hp = 0;
          }
          if (targetBu.Hp == 0) {
            HealthBar.GetComponent<Scrollbar> ().size = 0f;
          } else {
            float size = targetBu.Hp / GameUtils.CalcBattleHp (targetBu);
            Debug.Log ("hp:  " + size);
            HealthBar.GetComponent<Scrollbar> ().size = size;
          }
        }
        Debug.Log ("MyBattleUnitID: " + battleUnitId + ",  MyUnitID: " + unitId + ",  TargetBattleUnitID: " + targetBattleUnitId + ",  TargetUnitID: " + targetBattleUnitId);
      }
    }
    yield return null;
  }

  /// <summary>
  /// Starts the removal without waiting for it, so this coroutine ends after one frame while the
  /// fade is still running.
  /// </summary>
  IEnumerator RemoveUnit(GameObject go)
  {
    StartCoroutine (RemoveUnit (go.GetComponent<BattleUnit> ()));
    yield return null;
  }

  /// <summary>
  /// Enemy and party units are each removed from their own side's tables, plus the shared
  /// unitObjects, unitBases, linkedMarks and targetMarks. If the id is in neither side's
  /// dictionary, uni stays null: nothing is faded or destroyed, but lines that name the id are
  /// still removed.
  /// </summary>
  IEnumerator RemoveUnit (BattleUnit targetBu)
  {
    GameObject uni = null;
    var id = targetBu.BattleUnitId;

    if (targetBu.battleUnitType.Equals (BattleUnit.BattleUnitType.Enemy)) {
      if (enemyUnits.ContainsKey (targetBu.BattleUnitId)) {
        uni = enemyUnits [targetBu.BattleUnitId];
        // Outside the tutorial, every defeated enemy adds a random gold and medal reward. The
        // reward depends on questLevel and the enemy's rarity, and the medal total is capped at
        // maxDropMedal.
        if (!isTutorial) {
          BattleReward reward = GameUtils.GetRandomBattleReward (questLevel, targetBu.Unit.UnitRarityId, isFree, isBoost);
          DropGold = DropGold + reward.Gold;
          DropMedal = DropMedal + reward.Medal;
          DropMedal = Mathf.Min (DropMedal, maxDropMedal);
        }
        enemyUnits.Remove (targetBu.BattleUnitId);
        enemyUnitsRanges.Remove (targetBu.BattleUnitId);
        enemyUnitsTargetMark.Remove (targetBu.BattleUnitId);
        enemyUnitsTargetMarkNum.Remove (targetBu.BattleUnitId);
        unitObjects.Remove (targetBu.BattleUnitId);
        unitBases.Remove (targetBu.BattleUnitId);
        if (linkedMarks.ContainsKey (targetBu.BattleUnitId)) {
          linkedMarks.Remove (targetBu.BattleUnitId);
        }
        if (targetMarks.ContainsKey (targetBu.BattleUnitId)) {
          targetMarks.Remove (targetBu.BattleUnitId);
        }
        if (tacticBattleEnemyUnitIds.Contains (targetBu.BattleUnitId)) {
          tacticBattleEnemyUnitIds.Remove (targetBu.BattleUnitId);
        }
      }
    } else if (targetBu.battleUnitType.Equals (BattleUnit.BattleUnitType.Party)) {
      if (partyUnits.ContainsKey (targetBu.BattleUnitId)) {
        uni = partyUnits [targetBu.BattleUnitId];
        partyUnits.Remove (targetBu.BattleUnitId);
        partyUnitsRanges.Remove (targetBu.BattleUnitId);
        partyUnitsTargetMark.Remove (targetBu.BattleUnitId);
        partyUnitsTargetMarkNum.Remove (targetBu.BattleUnitId);
        unitObjects.Remove (targetBu.BattleUnitId);
        unitBases.Remove (targetBu.BattleUnitId);
        if (linkedMarks.ContainsKey (targetBu.BattleUnitId)) {
          linkedMarks.Remove (targetBu.BattleUnitId);
        }
        if (targetMarks.ContainsKey (targetBu.BattleUnitId)) {
          targetMarks.Remove (targetBu.BattleUnitId);
        }
        if (tacticBattlePartyUnitIds.Contains (targetBu.BattleUnitId)) {
          tacticBattlePartyUnitIds.Remove (targetBu.BattleUnitId);
        }
      }
    }

    // Objects tagged "Line" are named with two ids separated by underscores. A line is destroyed
    // when either its first or second segment equals the removed unit's id.
    List<GameObject> lines = new List<GameObject> (GameObject.FindGameObjectsWithTag("Line"));
    for (int i = 0; i < lines.Count; i++) {
      string[] li = lines[i].name.Split ('_');
      if (li [0].Equals (id)) {
        GameObjectUtility.Destroy (lines[i]);
      }
      if (li [1].Equals (id)) {
        GameObjectUtility.Destroy (lines[i]);
      }
    }

    // The children's fades start first. After one frame the unit's own image starts fading and is
    // destroyed once its fade ends.
    RemoveChildren (uni);
    yield return null;
    StartCoroutine(RemoveUnitCoroutine (uni));
    yield return null;
  }

  /// <summary>
  /// Walks the hierarchy depth first. Each child returned by FindChildren, and its own children in
  /// turn, gets a separate fade coroutine. These coroutines only change alpha; the objects are left
  /// for the parent's destruction.
  /// </summary>
  void RemoveChildren (GameObject go)
  {
    if (go == null) {
      return;
    }
    var children =  GameObjectUtility.FindChildren (go);
    for (int i = 0; i < children.Count; i++) {
      RemoveChildren (children [i]);
      StartCoroutine (RemoveChildUnitCoroutine (children [i]));
    }
  }

  /// <summary>
  /// Fades any Image, Text and Outline on the object to transparent over one second. An Outline is
  /// looked up only when the object has a Text.
  /// </summary>
  IEnumerator RemoveChildUnitCoroutine(GameObject go)
  {
    float fadeTime = 1.0f;
    float currentRemainTime = fadeTime;
    var text = go.GetComponent<Text> ();
    var image = go.GetComponent<Image> ();
    Outline outline = null;

    if (text != null){
      outline = go.GetComponent<Outline> ();
    }

    while (0 < currentRemainTime) {
      currentRemainTime -= Time.deltaTime;
      var alpha = currentRemainTime / fadeTime;

      if (image != null) {
        var color = image.color;
        color.a = alpha;
        image.color = color;
      }
      if (text != null) {
        var color = text.color;
        color.a = alpha;
        text.color = color;
      }
      if (outline != null) {
        var color = outline.effectColor;
        color.a = alpha;
        outline.effectColor = color;
      }
      yield return null;
    }
  }

  /// <summary>
  /// Fades the Image over one second, then destroys the object. When there is no Image, the loop is
  /// skipped and the object is destroyed at once.
  /// </summary>
  IEnumerator RemoveUnitCoroutine(GameObject go)
  {
    if (go != null) {
      float fadeTime = 1.0f;
      float currentRemainTime = fadeTime;
      var image = go.GetComponent<Image> ();

      while ((0 < currentRemainTime) && (image != null)) {
        currentRemainTime -= Time.deltaTime;
        var alpha = currentRemainTime / fadeTime;
        var color = image.color;
        color.a = alpha;
        image.color = color;
        yield return null;
      }

      GameObjectUtility.Destroy (go);
    }
  }

  /// <summary>
  /// Maps each clash unit to every unit in unitGroup that is joined to it through a chain of
  /// contacts. Each key starts its search with its own empty list.
  /// </summary>
  Dictionary<GameObject, List<GameObject>> GetLinkedUnitsWithClash (Dictionary<GameObject, List<GameObject>> clashUnits, Dictionary<string, GameObject> unitGroup, bool onLinkedMark = true)
  {
    Dictionary<GameObject, List<GameObject>> linkedUnits = new Dictionary<GameObject, List<GameObject>> ();

    foreach (var clashUnit in clashUnits) {
      linkedUnits.Add (clashUnit.Key, CheckLinkedUnits (clashUnit.Key, clashUnit.Key, unitGroup, new List<GameObject> (), onLinkedMark));
    }
    return linkedUnits;
  }

  /// <summary>
  /// Recursive flood fill. Units already collected, the current unit and the origin are skipped, so
  /// each unit is added at most once and the recursion ends. For example, if A touches B and B
  /// touches C, the result for A is [B, C]. The same list is extended and returned, and 42 is the
  /// contact value passed to IsContactWithRangeAndRange.
  /// </summary>
  List<GameObject> CheckLinkedUnits (GameObject unit, GameObject origin, Dictionary<string, GameObject> unitGroup, List<GameObject> linkedUnits, bool onLinkedMark = true)
  {
    List<GameObject> contUnits = new List<GameObject> ();

    foreach(var id in unitGroup.Keys) {
      if (!linkedUnits.Contains(unitGroup[id]) && !unitGroup[id].Equals(unit) && !unitGroup[id].Equals(origin) && IsContactWithRangeAndRange(unitGroup[id], unit, 42f, onLinkedMark)){
        contUnits.Add (unitGroup[id]);
      }
    }

    linkedUnits.AddRange (contUnits);
    if (contUnits.Count > 0) {
      foreach (var contUnit in contUnits) {
        linkedUnits = CheckLinkedUnits (contUnit, origin, unitGroup, linkedUnits, onLinkedMark);
      }
    }
    return linkedUnits;
  }

  /// <summary>
  /// Resets the press flags and the timer, and stops the stored timer coroutine if there is one.
  /// The stored reference itself is not cleared.
  /// </summary>
  void StopPressedTimer()
  {
    isPressed = false;
    isLongPressed = false;
    pressedTimer = 0;
    if(this.PressedTimerCoroutine != null) {
      StopCoroutine(this.PressedTimerCoroutine);
    }
  }

  bool IsHoldUnit (GameObject partyUnit)
  {
    if (partyUnit.Equals(holdUnit)) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// A press counts as released only when no flick is in progress and no tile is held.
  /// </summary>
  bool IsReleased ()
  {
    if (!isDuringFlick && (holdTile == null)) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Returns the opposing side's live dictionary, not a copy. Any type other than Party or Enemy
  /// gives null.
  /// </summary>
  Dictionary<string, GameObject> GetOtherUnitGroup (BattleUnit.BattleUnitType type)
  {
    if (type == BattleUnit.BattleUnitType.Party) {
      return enemyUnits;
    } else if (type == BattleUnit.BattleUnitType.Enemy) {
      return partyUnits;
    }
    return null;
  }
}
