/*
 * Applies tactic effects and combo results to the party or enemy units and drives the matching
 * battle UI: floating numbers, digit sprites for combo, wave and turn, cut-in animations and
 * removal of defeated units. Each effect method takes isParty or a unit type, picks partyUnits or
 * enemyUnits, changes each BattleUnit and starts MoveUpDamage coroutines for the on-screen text.
 * The guts level is shared team state in PartyGutsNum and EnemyGutsNum. Level n needs
 * requiredComboNum(n) = n(n+1)/2 combos, and GutsUp resets the combo sum to that threshold so the
 * combo totals stay on the same scale that GutsUpFromCombo reads. The combo counters comboCount,
 * SumComboNumber and the maximums are advanced only in ComboEffect, and RemoveCombo resets
 * comboCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public partial class BattleTrainingView : View
{
    #region 武器タイプ変更
    /// <summary>
    /// Raises or lowers the all-weapon offset of every unit the caster's TacticRange reaches, by
    /// studyNum percent. The up factor is 1 + studyNum/100 and the down factor is (100 -
    /// studyNum)/100, so studyNum 20 gives 1.2 or 0.8. Each target records the caster's
    /// BattleUnitId in tacticBattleUnitIds, so calling this again with the same caster skips
    /// targets it has already reached.
    /// </summary>
    public void DoAllArmTypeOffset(BattleUnit myBattleUnit, bool isParty = true)
    {
        // isParty picks which dictionary counts as the caster's own team, so the same code serves
        // enemy casters.
        Dictionary<string, GameObject> myTeamObjects;
        Dictionary<string, GameObject> opponentTeamObjects;
        if (isParty)
        {
            myTeamObjects = partyUnits;
            opponentTeamObjects = enemyUnits;
        }
        else
        {
            myTeamObjects = enemyUnits;
            opponentTeamObjects = partyUnits;
        }
        // Used as a flag across both loops, so the up or down sound plays at most once per call,
        // on the first target not skipped.
        var isFirst = 0;
        // 上昇率の文字
        var upDownText = string.Empty;
        // 発動率
        var studyNum = GameUtils.CalcTacticEffectNum(myBattleUnit);
        // Range 1 reaches the own team, range 2 the opponent team, and range 3 both teams.
        if (myBattleUnit.Unit.Tactic.TacticRange == 1 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            // On the own team, direction 1 or 3 takes the raise branch and direction 2 takes the
            // lower branch.
            foreach (var myBattleUnitObj in myTeamObjects.Values)
            {
                var targetBattleUnit = myBattleUnitObj.GetComponent<BattleUnit>();
                //既に発動しているかをチェック
                if (targetBattleUnit.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                // スキル：↑
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (isFirst == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                    upDownText = "↑全武種" + studyNum + "%";
                    StartCoroutine(MoveUpDamage(myBattleUnitObj.transform.position
                        , upDownText
                        , 1f
                        , UnityEngine.Color.white
                        , UnityEngine.Color.black, false));
                    targetBattleUnit.UpdateAllArmOffset(1 + studyNum / 100f);

                }
                // スキル：↓
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2 || myBattleUnit.Unit.Tactic.TacticOffsetDirection == 3)
                {
                    if (isFirst == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    upDownText = "↓全武種" + studyNum + "%";
                    StartCoroutine(MoveUpDamage(myBattleUnitObj.transform.position
                        , upDownText
                        , 1f
                        , UnityEngine.Color.black
                        , UnityEngine.Color.white, false));
                    targetBattleUnit.UpdateAllArmOffset((100 - studyNum) / 100f);
                }
                // Add
                targetBattleUnit.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                targetBattleUnit.tacticEffectTexts.Add(upDownText);
                if (isFirst == 0)
                {
                    isFirst++;
                }
            }

        }
        if (myBattleUnit.Unit.Tactic.TacticRange == 2 || myBattleUnit.Unit.Tactic.TacticRange == 3)
        {
            // On the opponent side only direction 1 raises and only direction 2 lowers.
            foreach (var enemyObj in opponentTeamObjects.Values)
            {
                var targetBattleUnit  = enemyObj.GetComponent<BattleUnit>();
                //既に発動しているかをチェック
                if (targetBattleUnit.tacticBattleUnitIds.Contains(myBattleUnit.BattleUnitId))
                {
                    continue;
                }
                // スキル：↑
                if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 1)
                {
                    if (isFirst == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_up");
                    }
                    upDownText = "↑全武種" + studyNum + "%";
                    StartCoroutine(MoveUpDamage(enemyObj.transform.position
                        , upDownText
                        , 1f
                        , UnityEngine.Color.white
                        , UnityEngine.Color.black, false));
                    targetBattleUnit.UpdateAllArmOffset(1 + studyNum / 100f);

                }
                // スキル：↓
                else if (myBattleUnit.Unit.Tactic.TacticOffsetDirection == 2)
                {
                    if (isFirst == 0)
                    {
                        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_status_down");
                    }
                    upDownText = "↓全武種" + studyNum + "%";
                    StartCoroutine(MoveUpDamage(enemyObj.transform.position
                        , upDownText
                        , 1f
                        , UnityEngine.Color.black
                        , UnityEngine.Color.white, false));
                    targetBattleUnit.UpdateAllArmOffset((100 - studyNum) / 100f);
                }
                // Add
                targetBattleUnit.tacticBattleUnitIds.Add(myBattleUnit.BattleUnitId);
                targetBattleUnit.tacticEffectTexts.Add(upDownText);
                if (isFirst == 0)
                {
                    isFirst++;
                }
            }
        }
    }
    #endregion

    #region HP回復
    // HP回復
    public void HpUp(BattleUnit myBattleUnit, bool isParty)
    {
        // Heals every unit of one side by studyNum percent of its own battle max HP and sets its
        // health bar to match. A null dictionary does nothing, including no sound.
        Dictionary<string, GameObject> myUnits;
        string statusCanvasPath;
        if (isParty)
        {
            myUnits = partyUnits;
            statusCanvasPath = "StatusCanvas";
        }
        else
        {
            myUnits = enemyUnits;
            statusCanvasPath = "EnemyStatusCanvas";
        }
        if (myUnits != null)
        {
            var studyNum = GameUtils.CalcTacticEffectNum(myBattleUnit);
            foreach (var myUnit in myUnits.Values)
            {
                var battleUnit = myUnit.GetComponent<BattleUnit>();
                float unitMaxHp = GameUtils.CalcBattleHp(battleUnit);
                // Rounded up, so 15 percent of 1000 gives 150, and 15 percent of 1010 gives 151.5,
                // which becomes 152.
                var up = (int)Math.Ceiling(studyNum / 100f * unitMaxHp);
                // The healed HP is capped at max HP, and the bar shows the capped value.
                float upHp = battleUnit.Hp + up;
                // With Hp 900, max 1000 and up 150, the sum 1050 is cut to 1000.
                if (upHp > unitMaxHp)
                {
                    upHp = unitMaxHp;
                }
                battleUnit.Hp = upHp;
                // The floating number is the full heal amount up, even when the cap made the real
                // gain smaller.
                StartCoroutine(MoveUpDamage(myUnit.transform.position, up
                    , 1f
                    , colorOfRecovery
                    , UnityEngine.Color.black, false));
                // The bar sits at UnitBase, then StatusCanvas or EnemyStatusCanvas, then
                // HealthBar, and the Scrollbar size serves as the fill ratio from 0 to 1.
                var unitBase = GameObjectUtility.FindChild("UnitBase", myUnit);
                var statusCanvas = GameObjectUtility.FindChild(statusCanvasPath, unitBase);
                var healthBar = GameObjectUtility.FindChild("HealthBar", statusCanvas);
                var bar = upHp / unitMaxHp;
                if (bar > 1f)
                {
                    bar = 1f;
                }
                else if (bar < 0f)
                {
                    bar = 0f;
                }
                healthBar.GetComponent<Scrollbar>().size = bar;
            }
            // Plays once after the loop, also when the dictionary is empty but not null.
            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_kaifuku");

        }
    }
    #endregion

    #region ソウル回復
    // ソウル回復
    public void GutsUp(BattleUnit myBattleUnit, bool isParty)
    {
        // 発動率（魂）
        var studyNum = GameUtils.CalcTacticEffectNum(myBattleUnit);
        // TacticEffectiveNum acts as the remaining number of uses. With none left the call returns
        // before changing anything, but studyNum has already been computed.
        if (myBattleUnit.Unit.Tactic.TacticEffectiveNum < 1)
        {
            return;
        }
        var isSound = false;
        if (isParty)
        {
            var beforeGuts = PartyGutsNum;
            if (partyUnits != null)
            {
                // The += adds studyNum into PartyGutsNum and Min then caps the sum at 30. From 28
                // with studyNum 5 the level becomes 30, and sumUpGuts is 2.
                PartyGutsNum = Math.Min(PartyGutsNum += studyNum, 30);
                var sumUpGuts = PartyGutsNum - beforeGuts;
                foreach (var partyBattleUnitObj in partyUnits.Values)
                {
                    var battleUnit = partyBattleUnitObj.GetComponent<BattleUnit>();
                    // Every unit on the team takes the team guts level.
                    battleUnit.Guts = PartyGutsNum;
                    var Hp = battleUnit.Hp;
                    // A team already at 30 only shows the max text, and its HP and bar stay
                    // unchanged.
                    if (beforeGuts == 30)
                    {
                        StartCoroutine(MoveUpDamage(partyBattleUnitObj.transform.position
                        , "魂MAX"
                        , 1f
                        , gutsColor
                        , UnityEngine.Color.black, false));
                    }
                    else
                    {
                        StartCoroutine(MoveUpDamage(partyBattleUnitObj.transform.position
                        , "↑" + sumUpGuts + "魂"
                        , 1f
                        , gutsColor
                        , UnityEngine.Color.black, false));
                        // Called after Guts is set, so the computation sees the new guts value.
                        // The unit's HP is set to the result, the difference floats up at a random
                        // offset and the bar is set full.
                        battleUnit.Hp = GameUtils.CalcBattleHp(battleUnit);
                        var afterHp = (battleUnit.Hp - Hp);
                        StartCoroutine(MoveUpDamage(partyBattleUnitObj.transform.position
                            , afterHp
                            , 1f
                            , colorOfRecovery
                            , UnityEngine.Color.black, true));
                        var unitBase = GameObjectUtility.FindChild("UnitBase", partyBattleUnitObj);
                        var statusCanvas = GameObjectUtility.FindChild("StatusCanvas", unitBase);
                        var healthBar = GameObjectUtility.FindChild("HealthBar", statusCanvas);
                        healthBar.GetComponent<Scrollbar>().size = 1f;
                        isSound = true;
                    }
                }
                // One use is spent per call, but only when the dictionary exists.
                myBattleUnit.Unit.Tactic.TacticEffectiveNum--;
                // Resets the combo sum to the threshold of the reached level, so level 5 gives 15
                // and level 30 gives 465.
                SumComboNumber = requiredComboNum(PartyGutsNum);
            }
        }
        else
        {
            var beforeGuts = EnemyGutsNum;
            if (enemyUnits != null)
            {
                EnemyGutsNum = Math.Min(EnemyGutsNum += studyNum, 30);
                var sumUpGuts = EnemyGutsNum - beforeGuts;
                foreach (var enemyBattleUnitObj in enemyUnits.Values)
                {
                    var battleUnit = enemyBattleUnitObj.GetComponent<BattleUnit>();
                    var Hp = battleUnit.Hp;
                    // Here Hp is read before Guts is set. Both happen before CalcBattleHp, so the
                    // difference is measured the same way as for the party.
                    battleUnit.Guts = EnemyGutsNum;
                    if (beforeGuts == 30)
                    {
                        StartCoroutine(MoveUpDamage(enemyBattleUnitObj.transform.position
                        , "魂MAX"
                        , 1f
                        , gutsColor
                        , UnityEngine.Color.black, false));
                    }
                    else
                    {
                        StartCoroutine(MoveUpDamage(enemyBattleUnitObj.transform.position
                        , "↑" + sumUpGuts + "魂"
                        , 1f
                        , gutsColor
                        , UnityEngine.Color.black, false));
                        battleUnit.Hp = GameUtils.CalcBattleHp(battleUnit);
                        var afterHp = (battleUnit.Hp - Hp);

                        StartCoroutine(MoveUpDamage(enemyBattleUnitObj.transform.position
                            , afterHp
                            , 1f
                            , colorOfRecovery
                            , UnityEngine.Color.black, true));
                        var unitBase = GameObjectUtility.FindChild("UnitBase", enemyBattleUnitObj);
                        var statusCanvas = GameObjectUtility.FindChild("EnemyStatusCanvas", unitBase);
                        var healthBar = GameObjectUtility.FindChild("HealthBar", statusCanvas);
                        healthBar.GetComponent<Scrollbar>().size = 1f;
                        isSound = true;
                    }
                }
                myBattleUnit.Unit.Tactic.TacticEffectiveNum--;
                SumEnemyComboNumber = requiredComboNum(EnemyGutsNum);
            }
        }
        // Plays whenever the use check passed, even if the team dictionary was null.
        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_gutsup");
    }
    /// <summary>
    /// Triangular numbers: level 1 needs 1, level 2 needs 3, level 3 needs 6, level 4 needs 10 and
    /// level 30 needs 465.
    /// </summary>
    private int requiredComboNum(int gutsNum)
    {
        return (gutsNum * (gutsNum + 1)) / 2;
    }


    /// <summary>
    /// Turns a combo sum into a guts level for one side and refreshes the HP of units that gain
    /// guts. It raises the level only. A sum below the next threshold stops the loop at i =
    /// beforeGuts + 1 and keeps the old level, and a side already at 30 enters at i = 31 and stays
    /// at 30.
    /// </summary>
    public void GutsUpFromCombo(int sumcombo, bool isParty)
    {
        var isSound = false;
        if (isParty)
        {
            var beforeGuts = PartyGutsNum;
            var afterGuts = PartyGutsNum;
            // This walks up from the next level and stops at the first level whose threshold is
            // above sumcombo; the level below it is reached. With 10 combos from level 2, level 4
            // needs 10, level 5 needs 15, so the level becomes 4. If even level 30's threshold is
            // met, the level becomes 30.
            for (int i = beforeGuts + 1; i <= 31; i++)
            {
                var required = requiredComboNum(i);
                if (sumcombo < required || i == 31)
                {
                    PartyGutsNum = i - 1;
                    if (partyUnits != null)
                    {
                        foreach (var partyBattleUnitObj in partyUnits.Values)
                        {
                            var battleUnit = partyBattleUnitObj.GetComponent<BattleUnit>();
                            var Hp = battleUnit.Hp;
                            // Units are expected to share the team level. The first unit already
                            // at or above the new level ends the update for the whole team,
                            // because break leaves the unit loop.
                            if (battleUnit.Guts >= i - 1)
                            {
                                break;
                            }
                            battleUnit.Guts = i - 1;
                            // Recomputed after Guts changes, so the unit ends at the new battle
                            // HP, and the gain is shown at a random offset.
                            battleUnit.Hp = GameUtils.CalcBattleHp(battleUnit);
                            var afterHp = (battleUnit.Hp - Hp);
                            StartCoroutine(MoveUpDamage(partyBattleUnitObj.transform.position
                                , afterHp
                                , 1f
                                , colorOfRecovery
                                , UnityEngine.Color.black, true));
                            var unitBase = GameObjectUtility.FindChild("UnitBase", partyBattleUnitObj);
                            var statusCanvas = GameObjectUtility.FindChild("StatusCanvas", unitBase);
                            var healthBar = GameObjectUtility.FindChild("HealthBar", statusCanvas);
                            healthBar.GetComponent<Scrollbar>().size = 1f;
                            isSound = true;
                        }
                    }
                    afterGuts = i - 1;
                    break;
                }
            }
            // afterGuts is the level the loop reached, or the old level when the for loop is never
            // entered.
            SetDiffGutsNum(afterGuts, sumcombo, true);
        }
        else
        {
            var beforeGuts = EnemyGutsNum;
            var afterGuts = EnemyGutsNum;
            for (int i = beforeGuts + 1; i <= 31; i++)
            {
                var required = requiredComboNum(i);
                if (sumcombo < required || i == 31)
                {
                    EnemyGutsNum = i - 1;
                    if (enemyUnits != null)
                    {
                        foreach (var enemyBattleUnitObj in enemyUnits.Values)
                        {
                            var battleUnit = enemyBattleUnitObj.GetComponent<BattleUnit>();
                            var Hp = battleUnit.Hp;
                            if (battleUnit.Guts >= i - 1)
                            {
                                break;
                            }
                            battleUnit.Guts = i - 1;
                            battleUnit.Hp = GameUtils.CalcBattleHp(battleUnit);
                            var afterHp = (battleUnit.Hp - Hp);
                            StartCoroutine(MoveUpDamage(enemyBattleUnitObj.transform.position
                                , afterHp
                                , 1f
                                , colorOfRecovery
                                , UnityEngine.Color.black, true));
                            var unitBase = GameObjectUtility.FindChild("UnitBase", enemyBattleUnitObj);
                            var statusCanvas = GameObjectUtility.FindChild("EnemyStatusCanvas", unitBase);
                            var healthBar = GameObjectUtility.FindChild("HealthBar", statusCanvas);
                            healthBar.GetComponent<Scrollbar>().size = 1f;
                            isSound = true;
                        }
                    }
                    afterGuts = i - 1;
                    break;
                }
            }
            SetDiffGutsNum(afterGuts, sumcombo, false);
        }
        if (isSound)
        {
            // The recovery sound plays only if at least one unit was updated.
            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_kaifuku");
        }
    }
    #endregion

    #region 魂上昇時カットインエヘクト
    /// <summary>
    /// 魂上昇時カットインエヘクト
    /// </summary>
    /// <param name="currentGutsNum">現在魂数</param>
    /// <param name="beforeGutsNum">上昇前魂数</param>
    /// <param name="unitId">カットイン対象ユニットID</param>
    private IEnumerator CutInGutsUpEffect(int currentGutsNum, int beforeGutsNum, int unitId)
    {
        // A zero or negative difference exits before any UI changes.
        var diffGutsNum = currentGutsNum - beforeGutsNum;
        //魂数が減っていたら何もしない
        if (currentGutsNum - beforeGutsNum <= 0) { yield break;}
        if (!BoxGutsUp.activeSelf)
        {
            BoxGutsUp.SetActive(true);
        }
        // These strings hold the level reached and the gain, so going from 3 to 5 sets "5 魂" and
        // "2魂アップ".
        GutsUpEffectName = currentGutsNum.ToString() + " 魂";
        GutsUpEffectSubName = diffGutsNum.ToString() + "魂アップ";
        // The asset bundle name and the sprite name are the same string, built from a size value
        // derived from the screen width and from the unit id.
        var imgNm = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString() + "_" + unitId.ToString();
        var assetBundleNm = imgNm;
        // ユニット画像変更
        yield return StartCoroutine(SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundleCoroutine(assetBundleNm, imgNm, gutsUpUnitObj));
        // Animation開始
        animGutsUp.enabled = true;
        // The layer -1 and time 0 arguments restart the clip from its first frame even if it
        // already played.
        animGutsUp.Play("GutsUp", -1, 0f);
        // 10フレーム数秒待ってから音を流す
        yield return WaitFrame(10);
        SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_gutsup");
        // Animationを検知し次第消す
        while (animGutsUp.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.GutsUp"))
        {
            yield return null;
            var state = animGutsUp.GetCurrentAnimatorStateInfo(0);
            var time = state.normalizedTime;
            if (time >= 1f)
            {
                BoxGutsUp.SetActive(false);
                animGutsUp.enabled = false;
                break;
            }
        }
        yield return null;
    }
    #endregion


    #region カットイン時のコンボエフェクト処理
    /// <summary>
    /// カットイン時のコンボエフェクト処理
    /// </summary>
    /// <param name="go">Goo.</param>
    /// <param name="utype">Utype.</param>
    private IEnumerator CutInByUnitType(GameObject go, BattleUnit.BattleUnitType utype)
    {
        // Only forwards to CutInCombo and waits for it to finish.
        yield return StartCoroutine (CutInCombo (go, utype));
    }

    private IEnumerator CutInCombo(GameObject go, BattleUnit.BattleUnitType utype)
    {
        // add combo count
        ComboEffect (utype);

        // The combo counters change at once in ComboEffect, and only the fade and destroy of go
        // run over time.
        yield return StartCoroutine (MoveUp (go));
    }
    #endregion

    // 指定したフレーム分遅らせる
    private IEnumerator WaitFrame(int count)
    {
        // Each null yield waits one frame, and a count of zero or less returns at once.
        for (var i = 0; i < count; i++)
        {
            yield return null;
        }
    }

    #region Unitを消す
    /// <summary>
    /// Unitを消す
    /// </summary>
    private IEnumerator RemoveUnits()
    {
        // 敵がいなくなった
        yield return StartCoroutine(RemoveUnits(enemyUnits));
        // Once a single enemy remains, every object tagged EnemyLinkedMark is destroyed. The party
        // check below does the same with PartyLinkedMark.
        if (enemyUnits.Count == 1)
        {
            var linkedMark = GameObject.FindGameObjectsWithTag("EnemyLinkedMark");
            for (var i = 0; i < linkedMark.Length; i++)
            {
                GameObjectUtility.Destroy(linkedMark[i]);
            }
        }
        yield return StartCoroutine(RemoveUnits(partyUnits));
        if (partyUnits.Count == 1)
        {
            var linkedMark = GameObject.FindGameObjectsWithTag("PartyLinkedMark");
            for (var i = 0; i < linkedMark.Length; i++)
            {
                GameObjectUtility.Destroy(linkedMark[i]);
            }
        }
    }

    /// <summary>
    /// Removes units of one dictionary whose Hp is 0 or less, one at a time, and waits for each
    /// RemoveUnit coroutine to finish.
    /// </summary>
    private IEnumerator RemoveUnits(Dictionary<string, GameObject> units)
    {
        // Defeated units are collected before any removal starts, so the dictionary is not being
        // enumerated while RemoveUnit runs.
        var bus = new List<BattleUnit>();
        // リストに格納
        foreach (var key in units.Keys) {
            // リストに登録
            if (units [key] == null) {
                // Null entries are skipped, so they are never counted as defeated.
                continue;
            }
            var bu = units [key].GetComponent<BattleUnit> ();
            if (bu.Hp <= 0) {
            bus.Add (bu);
            }
        }
        // 消す
        foreach (var b in bus)
        {
            yield return StartCoroutine(RemoveUnit(b));
        }

        yield return null;
    }
    #endregion

    #region コンボを消す
    private IEnumerator RemoveCombo()
    {
        // After half a second, comboCount returns to 0, so the next ComboEffect shows 1.
        yield return new WaitForSeconds(0.5f);
        comboCount = 0;
        BoxCombo.SetActive(false);
    }
    #endregion

    #region Wave/ターン数
    /// <summary>
    /// Shows a wave number with the w_ digit sprites and replays the Wave animation. A number of 0
    /// or less hides the box instead. Three digits use L, C and R. Two digits use C_2_1 for tens
    /// and C_2_0 for ones, so 42 puts w_4 on C_2_1 and w_2 on C_2_0. One digit uses C alone. The
    /// digits not in use are deactivated.
    /// </summary>
    private IEnumerator WaveEffect(int waveNum)
    {
        if (waveNum > 0)
        {
            var waveCountStr = waveNum.ToString();
            if (waveNum > 99)
            {
                WaveC_2_0.SetActive(false);
                WaveC_2_1.SetActive(false);

                WaveL.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(0, 1),
                    "w_" + waveCountStr.Substring(0, 1));
                WaveC.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(1, 1),
                    "w_" + waveCountStr.Substring(1, 1));
                WaveR.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(2, 1),
                    "w_" + waveCountStr.Substring(2, 1));
                WaveC.SetActive(true);
                WaveL.SetActive(true);
                WaveR.SetActive(true);
            }
            else if (waveNum > 9)
            {
                WaveC.SetActive(false);
                WaveL.SetActive(false);
                WaveR.SetActive(false);

                WaveC_2_0.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(1, 1),
                    "w_" + waveCountStr.Substring(1, 1));
                WaveC_2_1.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(0, 1),
                    "w_" + waveCountStr.Substring(0, 1));
                WaveC_2_0.SetActive(true);
                WaveC_2_1.SetActive(true);
            }
            else
            {
                WaveC_2_0.SetActive(false);
                WaveC_2_1.SetActive(false);
                WaveL.SetActive(false);
                WaveR.SetActive(false);

                WaveC.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr,
                    "w_" + waveCountStr);
                WaveC.SetActive(true);
            }
            if (!BoxWave.activeSelf)
            {
                BoxWave.SetActive(true);
            }
            animWave.enabled = true;
            // Restarting from time 0 replays the banner even if it is still running.
            animWave.Play("Wave", -1, 0f);
        }
        else
        {
            BoxWave.SetActive(false);
            animWave.enabled = false;
        }
        yield return null;
    }
    /// <summary>
    /// Same digit layout as WaveEffect with the Turn objects and the Turn clip, and it reads the
    /// same w_ digit sprites.
    /// </summary>
    private IEnumerator TurnEffect(int turnNum)
    {
        if (turnNum > 0)
        {
            var waveCountStr = turnNum.ToString();
            if (turnNum > 99)
            {
                TurnC_2_0.SetActive(false);
                TurnC_2_1.SetActive(false);

                TurnL.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(0, 1),
                    "w_" + waveCountStr.Substring(0, 1));
                TurnC.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(1, 1),
                    "w_" + waveCountStr.Substring(1, 1));
                TurnR.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(2, 1),
                    "w_" + waveCountStr.Substring(2, 1));
                TurnC.SetActive(true);
                TurnL.SetActive(true);
                TurnR.SetActive(true);
            }
            else if (turnNum > 9)
            {
                TurnC.SetActive(false);
                TurnL.SetActive(false);
                TurnR.SetActive(false);

                TurnC_2_0.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(1, 1),
                    "w_" + waveCountStr.Substring(1, 1));
                TurnC_2_1.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr.Substring(0, 1),
                    "w_" + waveCountStr.Substring(0, 1));
                TurnC_2_0.SetActive(true);
                TurnC_2_1.SetActive(true);
            }
            else
            {
                TurnC_2_0.SetActive(false);
                TurnC_2_1.SetActive(false);
                TurnL.SetActive(false);
                TurnR.SetActive(false);

                TurnC.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/w_" + waveCountStr,
                    "w_" + waveCountStr);
                TurnC.SetActive(true);
            }
            if (!BoxTurn.activeSelf)
            {
                BoxTurn.SetActive(true);
            }
            animTurn.enabled = true;
            animTurn.Play("Turn", -1, 0f);
        }
        else
        {
            BoxTurn.SetActive(false);
            animTurn.enabled = false;
        }
        yield return null;
    }
    #endregion

    #region コンボ
    /// <summary>
    /// コンボスプライト制御
    /// </summary>
    private GameObject ComboEffect(BattleUnit.BattleUnitType utype)
    {
        // The increment comes first, so the first hit after RemoveCombo shows 1 and takes the
        // visible branch.
        comboCount++;
        if (comboCount > 0)
        {
            var comboCountStr = comboCount.ToString();
            if (comboCount > 99)
            {
                ComboC_2_0.SetActive(false);
                ComboC_2_1.SetActive(false);

                ComboL.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/" + comboCountStr.Substring(0, 1),
                    comboCountStr.Substring(0, 1));
                ComboC.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/" + comboCountStr.Substring(1, 1),
                    comboCountStr.Substring(1, 1));
                ComboR.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/" + comboCountStr.Substring(2, 1),
                    comboCountStr.Substring(2, 1));
                ComboC.SetActive(true);
                ComboL.SetActive(true);
                ComboR.SetActive(true);
            }
            else if (comboCount > 9)
            {
                ComboC.SetActive(false);
                ComboL.SetActive(false);
                ComboR.SetActive(false);

                ComboC_2_0.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/" + comboCountStr.Substring(1, 1),
                    comboCountStr.Substring(1, 1));
                ComboC_2_1.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/" + comboCountStr.Substring(0, 1),
                    comboCountStr.Substring(0, 1));
                ComboC_2_0.SetActive(true);
                ComboC_2_1.SetActive(true);
            }
            else
            {
                ComboC_2_0.SetActive(false);
                ComboC_2_1.SetActive(false);
                ComboL.SetActive(false);
                ComboR.SetActive(false);

                ComboC.GetComponent<Image>().sprite = FindSprite(spritesRootPath + "/" + comboCountStr,
                    comboCountStr);
                ComboC.SetActive(true);
            }
            if (!BoxCombo.activeSelf)
            {
                BoxCombo.SetActive(true);
            }

            // A higher comboTotalNum plays the animation faster, in steps of 0.1 for each 5 combos
            // above 5. With 12 the speed is 1.5, and up to 5 it is 1.3.
            if (comboTotalNum > 35)
            {
                animCombo.speed = 2f;
            }
            else if (comboTotalNum > 30)
            {
                animCombo.speed = 1.9f;
            }
            else if (comboTotalNum > 25)
            {
                animCombo.speed = 1.8f;
            }
            else if (comboTotalNum > 20)
            {
                animCombo.speed = 1.7f;
            }
            else if (comboTotalNum > 15)
            {
                animCombo.speed = 1.6f;
            }
            else if (comboTotalNum > 10)
            {
                animCombo.speed = 1.5f;
            }
            else if (comboTotalNum > 5)
            {
                animCombo.speed = 1.4f;
            }
            else
            {
                animCombo.speed = 1.3f;
            }
            animCombo.enabled = true;
            animCombo.Play("Combo", -1, 0f);

            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_combo");
        }
        else
        {
            BoxCombo.SetActive(false);
            animCombo.enabled = false;
        }

        if (utype == BattleUnit.BattleUnitType.Party)
        {
            // The sum grows by one per hit, and the maximum keeps the highest streak reached
            // before a reset.
            SumComboNumber = SumComboNumber + 1;
            if (comboCount > MaxComboNumber)
            {
                MaxComboNumber = comboCount;
            }
        }
        else
        {
            SumEnemyComboNumber = SumEnemyComboNumber + 1;
            if (comboCount > MaxEnemyComboNumber)
            {
                MaxEnemyComboNumber = comboCount;
            }
        }
        return BoxCombo;
    }
    #endregion

    #region オブジェクトを移動させる
    /// <summary>
    /// オブジェクトを移動させる
    /// </summary>
    /// <param name="go">移動させるオブジェクト</param>
    private IEnumerator MoveUp(GameObject go)
    {
        // Uses the same steps as the combo animation speed, so the fade is as short as the
        // animation is fast. With comboTotalNum 12 it is 0.6 / 1.5 = 0.4 seconds, and up to 5 it
        // stays 0.6. In MoveUp the base fadeTime is divided by the step value. Up to 5 there is no
        // division, so 0.6 stays.
        var fadeTime = 0.6f;
        if (comboTotalNum > 35)
        {
            fadeTime = fadeTime / 2;
        }
        else if (comboTotalNum > 30)
        {
            fadeTime = fadeTime / 1.9f;
        }
        else if (comboTotalNum > 25)
        {
            fadeTime = fadeTime / 1.8f;
        }
        else if (comboTotalNum > 20)
        {
            fadeTime = fadeTime / 1.7f;
        }
        else if (comboTotalNum > 15)
        {
            fadeTime = fadeTime / 1.6f;
        }
        else if (comboTotalNum > 10)
        {
            fadeTime = fadeTime / 1.5f;
        }
        else if (comboTotalNum > 5)
        {
            fadeTime = fadeTime / 1.4f;
        }
        var currentRemainTime = fadeTime;
        // 消えてく
        var rect = go.GetComponent<RectTransform>();
        var image = go.GetComponent<Image>();

        while (currentRemainTime > 0f)
        {
            currentRemainTime -= Time.deltaTime;
            // alpha runs from 1 down to about 0 over the fade. The object rises 20 local units,
            // and the image alpha goes from 1.5 down to about 0.5, so it is still half visible
            // when destroyed.
            var alpha = (currentRemainTime / fadeTime);
            var posY = (1f - alpha) * 20f;
            rect.localPosition = new Vector3(rect.localPosition.x, posY, rect.localPosition.z);
            var color = image.color;
            color.a = alpha + 0.5f;
            image.color = color;
            yield return null;
        }
        GameObjectUtility.Destroy(go);
    }
    #endregion

    #region ダメージ表示
    /// <summary>
    /// Creates a floating text from the damage prefab under frontCanvas, moves it up 50 units over
    /// fadeTime, then hides and destroys it. With isRand the start point moves by Next(-30, 30) on
    /// each axis, which is -30 to 29.
    /// </summary>
    private IEnumerator MoveUpDamage(Vector3 pos, string attack, float fadeTime
        , UnityEngine.Color textColor, UnityEngine.Color outLineColor, bool isRand = true)
    {
        var damage = GameObjectUtility.AddChild(frontCanvas, pathPrefabDamage, true);
        var position = pos;
        if (isRand)
        {
            position = new Vector3(pos.x + GameUtils.Rand.Next(-30, 30),
                pos.y + GameUtils.Rand.Next(-30, 30),
                damage.transform.position.z);
        }
        damage.transform.position = new Vector3(position.x, position.y, damage.transform.position.z);


        var uiText = damage.GetComponent<Text>();
        damage.GetComponent<Outline>().effectColor = outLineColor;
        uiText.color = textColor;
        uiText.text = attack;

        var currentRemainTime = fadeTime;

        while (currentRemainTime > 0f)
        {

            currentRemainTime -= Time.deltaTime;
            var y = (1f - currentRemainTime / fadeTime) * 50f;
            // The text can be destroyed elsewhere while it rises. The null check then ends the
            // coroutine instead of touching a destroyed object.
            if (damage == null)
            {
                yield break;
            }
            damage.transform.position = new Vector3(position.x, position.y + y, damage.transform.position.z);
            yield return null;
        }
        if (damage == null)
        {
            yield break;
        }
        damage.SetActive(false);
        GameObjectUtility.Destroy(damage);
    }
    /// <summary>
    /// Number form of the above: the value is rounded up before display, so 12.1 shows as 13.
    /// </summary>
    private IEnumerator MoveUpDamage(Vector3 pos, float attack, float fadeTime
        , UnityEngine.Color textColor, UnityEngine.Color outLineColor, bool isRand = true)
    {
        yield return StartCoroutine(MoveUpDamage(pos, Math.Ceiling(attack).ToString(), fadeTime, textColor, outLineColor, isRand));
    }
    #endregion

    /// <summary>
    /// Destroys the object and then waits one frame, so a caller can wait on it with yield return.
    /// </summary>
    private IEnumerator DestroyGameObject(GameObject go)
    {
        GameObjectUtility.Destroy(go);
        yield return null;
    }
}
