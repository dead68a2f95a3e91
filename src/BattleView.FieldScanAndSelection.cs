/*
 * Scans the battle stage and redraws what it finds. For each unit of one side it tests whether
 * that unit's attack range reaches each unit of the other side, records those contacts in a
 * dictionary keyed by unit, and shows or hides the named line objects between them. Pairs on the
 * same side whose ranges touch are marked linked, which recolors their unit bases and swaps their
 * attack-range sprites. Contact with the tactic unit swaps a unit image's material. Each pass
 * works from key lists copied off the shared unit dictionaries, reads holdUnit and isDuringFlick,
 * clears linkedMarks and targetMarks, then has SetTargetNum recount from the new contacts. Smaller
 * helpers validate a tap on the held tile, rotate attack ranges and put a selected unit and its
 * reachable tiles into the highlighted drawing state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleView : View
{
    //==================================================================
    // Battle Field(BattleStage)の走査

    /// <summary>
    /// 自キャラのリンク状態の変更
    /// </summary>
    /// <param name="exclusionHoldUnit">保持状態のユニットを除外するか</param>
    private void ScanBattleField(bool exclusionHoldUnit = false)
    {
        // Party-versus-enemy scan. It rebuilds clashedPartyUnits from scratch, so entries for
        // units that moved away or were skipped disappear. Besides the party-to-enemy contacts, it
        // counts the enemies that reach each party unit, updates that unit's target mark and
        // number, and checks enemies against the tactic unit.
        clashedPartyUnits = new Dictionary<GameObject, List<GameObject>>();
        // One flag per party unit, indexed like partyKeys. A flag set true by any pair test stays
        // true for the rest of this scan.
        var linkedUnits = new bool[partyUnits.Count];

        // The keys are copied into lists so that the same index i, j or k names one unit both in
        // the dictionary lookups and in linkedUnits.
        var partyKeys = new List<string>(partyUnits.Keys);
        var enemyKeys = new List<string>(enemyUnits.Keys);
        var battleUnitType = BattleUnit.BattleUnitType.None;

        for (int i = 0; i < partyUnits.Count; i++)
        {
            int contactedEnemies = 0;
            if (battleUnitType == BattleUnit.BattleUnitType.None)
            {
                battleUnitType = partyUnits[partyKeys[i]].GetComponent<BattleUnit>().UType;
            }
            // With exclusionHoldUnit set, the held unit gets no contacts, lines or pair tests of
            // its own and no entry in clashedPartyUnits. It is also skipped as an enemy and as a
            // pair partner below.
            if (exclusionHoldUnit && partyUnits[partyKeys[i]].Equals(holdUnit))
            {
                continue;
            }
            var partyKey = partyKeys[i];
            var contactedUnits = new List<GameObject>();

            // パーティユニットと敵ユニットとの比較
            for (int j = 0; j < enemyUnits.Count; j++)
            {
                var enemyKey = enemyKeys[j];
                // Gives every enemy key a targetMarks entry, false by default, before anything
                // reads it.
                if(!targetMarks.ContainsKey(enemyKey))
                {
                    targetMarks[enemyKey] = false;
                }
                if (exclusionHoldUnit && enemyUnits[enemyKey].Equals(holdUnit))
                {
                    continue;
                }
                // パーティユニット -> 敵ユニット
                if (IsContactWithRangeAndUnit(partyUnits[partyKey], enemyUnits[enemyKey], 42f, true))
                {
                    // Only the party unit's range reaching the enemy puts the enemy in the contact
                    // list. The reverse direction is counted separately below.
                    contactedUnits.Add(enemyUnits[enemyKey]);
                    Line(partyUnits[partyKey], enemyUnits[enemyKey], !isDuringFlick, startLineColorOfParty, endLineColorOfParty, true, 20, 21);
                }
                else
                {
                    // Out of range: lines are found by the "Line" tag under the party unit's
                    // parent and matched by the two BattleUnitIds joined with an underscore in
                    // either order. For example, ids 3 and 8 match both "3_8" and "8_3". The
                    // enemy-to-party check runs after this.
                    var battleFieldInPartyUnit = GameObjectUtility.FindChildrenWithTag("Line", partyUnits[partyKey].transform.parent.gameObject);
                    if (battleFieldInPartyUnit != null)
                    {
                        foreach (var st in battleFieldInPartyUnit)
                        {
                            if (st.name.Equals(partyUnits[partyKey].GetComponent<BattleUnit>().BattleUnitId + "_" + enemyUnits[enemyKey].GetComponent<BattleUnit>().BattleUnitId) ||
                                st.name.Equals(enemyUnits[enemyKey].GetComponent<BattleUnit>().BattleUnitId + "_" + partyUnits[partyKey].GetComponent<BattleUnit>().BattleUnitId))
                            {
                                st.SetActive(false);
                            }
                        }
                    }
                }

                // 敵ユニット -> パーティユニット
                if (IsContactWithRangeAndUnit(enemyUnits[enemyKey], partyUnits[partyKey], 42f, true))
                {
                    // Counts the enemies whose range reaches this party unit. This count, not the
                    // length of contactedUnits, becomes TargetNum.
                    ++contactedEnemies;
                    Line(enemyUnits[enemyKey], partyUnits[partyKey], !isDuringFlick, startLineColorOfEnemy, endLineColorOfEnemy, true, 21, 23);
                }
                else
                {
                    // Same either-order name match as above, searched under the enemy's parent.
                    var battleFieldInEnemyUnit = GameObjectUtility.FindChildrenWithTag("Line", enemyUnits[enemyKey].transform.parent.gameObject);
                    if (battleFieldInEnemyUnit != null)
                    {
                        foreach (var st in battleFieldInEnemyUnit)
                        {
                            if (st.name.Equals(partyUnits[partyKey].GetComponent<BattleUnit>().BattleUnitId + "_" + enemyUnits[enemyKey].GetComponent<BattleUnit>().BattleUnitId) ||
                                st.name.Equals(enemyUnits[enemyKey].GetComponent<BattleUnit>().BattleUnitId + "_" + partyUnits[partyKey].GetComponent<BattleUnit>().BattleUnitId))
                            {
                                st.SetActive(false);
                            }
                        }
                    }
                }
                // 接触している敵の数をセット
                partyUnits[partyKey].GetComponent<BattleUnit>().TargetNum = contactedEnemies;
                // TargetNum and the label are rewritten on every enemy pass. Because
                // contactedEnemies keeps counting, after the last enemy they hold the total: with
                // three enemies where the first and third reach the unit, they read 1, 1, 2 and
                // end at 2. With no enemies the loop never runs and both keep their earlier
                // values.
                partyUnitsTargetMarkNum[partyKey].GetComponent<Text>().text = contactedEnemies.ToString();

                // 戦術を使用しているか
                if(holdTacticTileName != prevTacticTileName)
                if (IsContactWithRangeAndTactic(enemyUnits[enemyKey], 42f))
                {
                    // Reached only when holdTacticTileName differs from prevTacticTileName and the
                    // enemy's range touches the tactic unit. The enemy's image then gets
                    // linkedMaterial if the enemy has an entry in unitObjects.
                    Line(enemyUnits[enemyKey], tacticUnit, !isDuringFlick, startLineColorOfEnemy, endLineColorOfEnemy, false, 19, 20);
                    if (unitObjects.ContainsKey(enemyKey))
                    {
                        unitObjects[enemyKey].GetComponent<Image>().material = linkedMaterial;
                    }
                }
                else
                {
                    // This else belongs to the tactic contact test, so it runs only when the two
                    // tile names differ. When the names are equal, neither branch runs and the
                    // enemy's material and tactic line stay as they were.
                    if (unitObjects.ContainsKey(enemyKey))
                    {
                        unitObjects[enemyKey].GetComponent<Image>().material = null;
                    }
                    // Tactic lines are named "tactic_" plus the unit's BattleUnitId, for example
                    // "tactic_5" for id 5.
                    var lineName = "tactic_" + enemyUnits[enemyKey].GetComponent<BattleUnit>().BattleUnitId;
                    var battleFieldInNoHoldTile = GameObjectUtility.FindChildrenWithTag("Line", enemyUnits[enemyKey].transform.parent.gameObject);
                    if (battleFieldInNoHoldTile != null)
                    {
                        foreach (var st in battleFieldInNoHoldTile)
                        {
                            if (st.name.Equals(lineName))
                            {
                                st.SetActive(false);
                            }
                        }
                    }
                }
            }

            // ターゲットマーク表示
            if (partyUnits[partyKey].GetComponent<BattleUnit>().TargetNum <= 0 && partyUnitsTargetMark.ContainsKey(partyKey))
            {
                // The mark shows exactly when at least one enemy reaches this unit. Units without
                // a mark entry are left alone.
                partyUnitsTargetMark[partyKey].SetActive(false);
            }
            else if(partyUnits[partyKey].GetComponent<BattleUnit>().TargetNum > 0 && partyUnitsTargetMark.ContainsKey(partyKey))
            {
                partyUnitsTargetMark[partyKey].SetActive(true);
            }

            // 接触している敵のリストをセット
            clashedPartyUnits[partyUnits[partyKey]] = contactedUnits;

            // Starting at i + 1 tests each unordered pair of party units once. With four units,
            // the pairs are (0,1), (0,2), (0,3), (1,2), (1,3) and (2,3).
            for (int k = i + 1; k < partyUnits.Count; k++)
            {
                if (exclusionHoldUnit && partyUnits[partyKeys[k]].Equals(holdUnit))
                {
                    continue;
                }
                // Stops one GameObject stored under two keys from being linked with itself.
                if (partyUnits[partyKeys[i]].Equals(partyUnits[partyKeys[k]]))
                {
                    continue;
                }
                // パーティユニット <--> パーティユニット
                if (IsContactWithRangeAndRange(partyUnits[partyKeys[i]], partyUnits[partyKeys[k]], 42f, true))
                {
                    // 線を引く
                    Line(partyUnits[partyKeys[i]], partyUnits[partyKeys[k]], !isDuringFlick, startLineColorOfParty, endLineColorOfParty, false, 19, 20);
                    // Both partners are marked so that a later failed pair test cannot undo this
                    // link.
                    linkedUnits[i] = true;
                    linkedUnits[k] = true;
                    if (unitBases.ContainsKey(partyKeys[i]))
                    {
                        // The party scan always uses partyLinkedUnitBaseColor here, not a color
                        // chosen by unit type.
                        unitBases[partyKeys[i]].GetComponent<Image>().color = partyLinkedUnitBaseColor;
                    }
                    if (unitBases.ContainsKey(partyKeys[k]))
                    {
                        unitBases[partyKeys[k]].GetComponent<Image>().color = partyLinkedUnitBaseColor;
                    }

                    // 攻撃範囲(絨毯繋がり)のタグとスプライトの変更
                    if (partyUnits.ContainsKey(partyKeys[i]) && !IsHoldUnit(partyUnits[partyKeys[i]]))
                    {
                        // A held unit's sprite is not changed here; it gets spriteTile6 after the
                        // pair loop.
                        SelectAttackRangeSprite(partyUnits[partyKeys[i]], "Sprites/" + linkedPartyTile, linkedPartyTile);
                    }
                    if (partyUnits.ContainsKey(partyKeys[k]) && !IsHoldUnit(partyUnits[partyKeys[k]]))
                    {
                        SelectAttackRangeSprite(partyUnits[partyKeys[k]], "Sprites/" + linkedPartyTile, linkedPartyTile);
                    }
                }
                else
                {
                    // 線を非表示
                    var battleFieldInEnemyUnit = GameObjectUtility.FindChildrenWithTag("Line", partyUnits[partyKeys[i]].transform.parent.gameObject);
                    // Hides the pair line in either name order, searching under unit i's parent.
                    if (battleFieldInEnemyUnit != null)
                    {
                        foreach (var st in battleFieldInEnemyUnit)
                        {
                            if (st.name.Equals(partyUnits[partyKeys[i]].GetComponent<BattleUnit>().BattleUnitId + "_" + partyUnits[partyKeys[k]].GetComponent<BattleUnit>().BattleUnitId) ||
                                st.name.Equals(partyUnits[partyKeys[k]].GetComponent<BattleUnit>().BattleUnitId + "_" + partyUnits[partyKeys[i]].GetComponent<BattleUnit>().BattleUnitId))
                            {
                                st.SetActive(false);
                            }
                        }
                    }

                    // 攻撃範囲(絨毯繋がり)のタグとスプライトの変更
                    if (!linkedUnits[i] && unitBases.ContainsKey(partyKeys[i]))
                    {
                        // Resets only units not yet linked in this scan, so a unit ends with the
                        // linked color and sprite if any of its pair tests succeeded, whatever the
                        // order. With units A, B and C where A-B touch and A-C don't, A stays
                        // linked and C turns white; if B-C then touch at i = 1, C becomes linked
                        // again. A unit with no pair tests at all, such as a lone party unit,
                        // keeps whatever it had.
                        unitBases[partyKeys[i]].GetComponent<Image>().color = Color.white;
                    }
                    if (!linkedUnits[k] && unitBases.ContainsKey(partyKeys[k]))
                    {
                        unitBases[partyKeys[k]].GetComponent<Image>().color = Color.white;
                    }
                    if (!linkedUnits[i] && partyUnits.ContainsKey(partyKeys[i]) && !IsHoldUnit(partyUnits[partyKeys[i]]))
                    {
                        SelectAttackRangeSprite(partyUnits[partyKeys[i]], "Sprites/" + noLinkedPartyTile, noLinkedPartyTile);
                    }
                    if (!linkedUnits[k] && partyUnits.ContainsKey(partyKeys[k]) && !IsHoldUnit(partyUnits[partyKeys[k]]))
                    {
                        SelectAttackRangeSprite(partyUnits[partyKeys[k]], "Sprites/" + noLinkedPartyTile, noLinkedPartyTile);
                    }
                }
            }

            // 戦術を使用しているか
            if (IsContactWithRangeAndTactic(partyUnits[partyKeys[i]], 42f))
            {
                // The party unit's own tactic contact is checked on every scan, with no tile-name
                // condition, unlike the enemy check above.
                Line(partyUnits[partyKeys[i]], tacticUnit, !isDuringFlick, startLineColorOfParty, endLineColorOfParty, false, 19, 20);
                if (unitObjects.ContainsKey(partyKeys[i]))
                {
                    unitObjects[partyKeys[i]].GetComponent<Image>().material = linkedMaterial;
                }
            }
            else
            {
                if (unitObjects.ContainsKey(partyKeys[i]))
                {
                    unitObjects[partyKeys[i]].GetComponent<Image>().material = null;
                }
                // Same "tactic_" naming as for enemies, searched under the party unit's parent.
                var lineName = "tactic_" + partyUnits[partyKeys[i]].GetComponent<BattleUnit>().BattleUnitId;
                var battleFieldInNoHoldTile = GameObjectUtility.FindChildrenWithTag("Line", partyUnits[partyKeys[i]].transform.parent.gameObject);
                if (battleFieldInNoHoldTile != null)
                {
                    foreach (var st in battleFieldInNoHoldTile)
                    {
                        if (st.name.Equals(lineName))
                        {
                            st.SetActive(false);
                        }
                    }
                }
            }

            // 保持中の攻撃範囲をリンクと反映させる
            if (IsHoldUnit(partyUnits[partyKeys[i]]))
            {
                // Runs after the pair tests, so the held unit ends this pass with spriteTile6.
                // When exclusionHoldUnit is set, the held unit never gets this far.
                SelectAttackRangeSprite(partyUnits[partyKeys[i]], "Sprites/" + spriteTile6, spriteTile6);
            }
        }



        // リンク不使用
        SetLinkedMarks(false);
        // Marks are cleared once all lines are settled. SetTargetNum then works from the fresh
        // contacts and from what GetLinkedUnitsWithClash returns for them.
        SetTargetMarks(false);
        SetTargetNum(clashedPartyUnits, GetLinkedUnitsWithClash(clashedPartyUnits, partyUnits, true));
    }

    /// <summary>
    /// リンクシステムの反応
    /// </summary>
    /// <param name="myUnitGroup">比較側</param>
    /// <param name="otherUnitGroup">比較対象</param>
    /// <param name="clashedUnits">切り替わったクラッシュしているユニットたち(-->)</param>
    /// <param name="linkedTile">リンク確定タイル</param>
    /// <param name="normalTile">リンクなしタイル</param>
    /// <param name="selectedTile">選択中タイル</param>
    /// <param name="startColor">進行線の始点の色</param>
    /// <param name="endColor">進行線の終点の色</param>
    /// <param name="mySortingOrder">攻撃線(-->)のZ，順序</param>
    /// <param name="otherSortingOrder">攻撃線(<--)のZ，順序</param>
    /// <param name="exclusionHoldUnit">保持中のユニットを除外するかどうか</param>
    private void ScanBattleField(Dictionary<string, GameObject> myUnitGroup, Dictionary<string, GameObject> otherUnitGroup, ref Dictionary<GameObject, List<GameObject>> clashedUnits, string linkedTile, string normalTile, string selectedTile, Color startColor, Color endColor, int mySortingOrder = 20, int otherSortingOrder = 22, bool exclusionHoldUnit = false)
    {
        // General scan for either side. Unlike the party version, it checks only the my-to-other
        // direction, leaves TargetNum and target marks untouched, skips the tactic check on the
        // other group, and picks base colors by unit type. Assigning through ref replaces the
        // caller's dictionary, so nothing from an earlier scan survives.
        clashedUnits = new Dictionary<GameObject, List<GameObject>>();
        var linkedUnits = new bool[myUnitGroup.Count];
        var myKeys = new List<string>(myUnitGroup.Keys);
        var otherKeys = new List<string>(otherUnitGroup.Keys);
        var battleUnitType = BattleUnit.BattleUnitType.None;
        for (int i = 0; i < myUnitGroup.Count; i++)
        {
            if (battleUnitType == BattleUnit.BattleUnitType.None)
            {
                battleUnitType = myUnitGroup[myKeys[i]].GetComponent<BattleUnit>().UType;
            }
            if (exclusionHoldUnit && myUnitGroup[myKeys[i]].Equals(holdUnit))
            {
                continue;
            }
            var myKey = myKeys[i];
            var contactedUnits = new List<GameObject>();

            //------------------------------
            // バトルフィールドをスキャン
            //------------------------------

            // Unit(myUnitGroup) <-- Unit(otherUnitGroup)
            for (int j = 0; j < otherUnitGroup.Count; j++)
            {
                var otherKey = otherKeys[j];
                if (!targetMarks.ContainsKey(otherKey))
                {
                    targetMarks[otherKey] = false;
                }
                if (exclusionHoldUnit && otherUnitGroup[otherKey].Equals(holdUnit))
                {
                    continue;
                }
                // マジックナンバー
                if (IsContactWithRangeAndUnit(myUnitGroup[myKey], otherUnitGroup[otherKey], 42f, true))
                {
                    // Contacts and their lines use the caller's colors and sorting orders, 20 and
                    // 22 by default.
                    contactedUnits.Add(otherUnitGroup[otherKey]);
                    Line(myUnitGroup[myKey], otherUnitGroup[otherKey], !isDuringFlick, startColor, endColor, true, mySortingOrder, otherSortingOrder);
                }
                else
                {
                    // Same either-order name match as in the party scan, searched under the unit's
                    // parent.
                    var battleFieldInMyUnit = GameObjectUtility.FindChildrenWithTag("Line", myUnitGroup[myKey].transform.parent.gameObject);
                    if (battleFieldInMyUnit != null)
                    {
                        foreach (var st in battleFieldInMyUnit)
                        {
                            if (st.name.Equals(myUnitGroup[myKey].GetComponent<BattleUnit>().BattleUnitId + "_" + otherUnitGroup[otherKey].GetComponent<BattleUnit>().BattleUnitId) ||
                                st.name.Equals(otherUnitGroup[otherKey].GetComponent<BattleUnit>().BattleUnitId + "_" + myUnitGroup[myKey].GetComponent<BattleUnit>().BattleUnitId))
                            {
                                st.SetActive(false);
                            }
                        }
                    }
                }
            }

            // バトルフィールドをスキャン(結果をclashedUnits:Dictionaryに格納)
            clashedUnits[myUnitGroup[myKey]] = contactedUnits;

            // Unit(myUnitGroup) <--> Unit(myUnitGroup)
            for (int j = i + 1; j < myUnitGroup.Count; j++)
            {
                if (exclusionHoldUnit && myUnitGroup[myKeys[j]].Equals(holdUnit))
                {
                    continue;
                }
                if (myUnitGroup[myKeys[i]].Equals(myUnitGroup[myKeys[j]]))
                {
                    continue;
                }
                // The type of unit i sets the base colors of both partners.
                BattleUnit.BattleUnitType battleUnitType2 = myUnitGroup[myKeys[i]].GetComponent<BattleUnit>().UType;
                if (IsContactWithRangeAndRange(myUnitGroup[myKeys[i]], myUnitGroup[myKeys[j]], 42f, true))
                {
                    // 線を引く
                    Line(myUnitGroup[myKeys[i]], myUnitGroup[myKeys[j]], !isDuringFlick, startColor, endColor, false, mySortingOrder - 1, otherSortingOrder - 1);
                    // Pair and tactic lines sit one sorting step below the contact lines, for
                    // example 19 and 21 for the defaults 20 and 22.
                    linkedUnits[i] = true;
                    linkedUnits[j] = true;
                    if (unitBases.ContainsKey(myKeys[i]))
                    {
                        // Linked colors: partyLinkedUnitBaseColor for Party,
                        // enemyLinkedUnitBaseColor for Enemy, white for anything else.
                        unitBases[myKeys[i]].GetComponent<Image>().color = GetUnitBaseColor(battleUnitType2);
                    }
                    if (unitBases.ContainsKey(myKeys[j]))
                    {
                        unitBases[myKeys[j]].GetComponent<Image>().color = GetUnitBaseColor(battleUnitType2);
                    }
                    // 攻撃判定(絨毯)のタグとスプライトの変更
                    if (myUnitGroup.ContainsKey(myKeys[i]) && !IsHoldUnit(myUnitGroup[myKeys[i]]))
                    {
                        SelectAttackRangeSprite(myUnitGroup[myKeys[i]], "Sprites/" + linkedTile, linkedTile);
                    }
                    if (myUnitGroup.ContainsKey(myKeys[j]) && !IsHoldUnit(myUnitGroup[myKeys[j]]))
                    {
                        SelectAttackRangeSprite(myUnitGroup[myKeys[j]], "Sprites/" + linkedTile, linkedTile);
                    }
                }
                else
                {
                    var battleFieldInMyUnit = GameObjectUtility.FindChildrenWithTag("Line", myUnitGroup[myKeys[i]].transform.parent.gameObject);
                    if (battleFieldInMyUnit != null)
                    {
                        foreach (var st in battleFieldInMyUnit)
                        {
                            if (st.name.Equals(myUnitGroup[myKeys[i]].GetComponent<BattleUnit>().BattleUnitId + "_" + myUnitGroup[myKeys[j]].GetComponent<BattleUnit>().BattleUnitId) ||
                                st.name.Equals(myUnitGroup[myKeys[j]].GetComponent<BattleUnit>().BattleUnitId + "_" + myUnitGroup[myKeys[i]].GetComponent<BattleUnit>().BattleUnitId))
                            {
                                st.SetActive(false);
                            }
                        }
                    }
                    // 攻撃判定(絨毯)のタグとスプライトの変更
                    if (unitBases.ContainsKey(myKeys[i]) && !linkedUnits[i])
                    {
                        // Unlinked colors: white for Party, enemyUnitBaseColor for Enemy. The
                        // linkedUnits rule from the party scan applies here too, so a unit linked
                        // by any pair stays linked.
                        unitBases[myKeys[i]].GetComponent<Image>().color = GetUnitBaseColor(battleUnitType2, false);
                    }
                    if (unitBases.ContainsKey(myKeys[j]) && !linkedUnits[j])
                    {
                        unitBases[myKeys[j]].GetComponent<Image>().color = GetUnitBaseColor(battleUnitType2, false);
                    }
                    if (!linkedUnits[i] && myUnitGroup.ContainsKey(myKeys[i]) && !IsHoldUnit(myUnitGroup[myKeys[i]]))
                    {
                        SelectAttackRangeSprite(myUnitGroup[myKeys[i]], "Sprites/" + normalTile, normalTile);
                    }
                    if (!linkedUnits[j] && myUnitGroup.ContainsKey(myKeys[j]) && !IsHoldUnit(myUnitGroup[myKeys[j]]))
                    {
                        SelectAttackRangeSprite(myUnitGroup[myKeys[j]], "Sprites/" + normalTile, normalTile);
                    }
                }
            }

            // 戦術を使用しているか
            if (IsContactWithRangeAndTactic(myUnitGroup[myKeys[i]], 42f))
            {
                Line(myUnitGroup[myKeys[i]], tacticUnit, !isDuringFlick, startColor, endColor, false, mySortingOrder - 1, otherSortingOrder - 1);
                if (unitObjects.ContainsKey(myKeys[i]))
                {
                    unitObjects[myKeys[i]].GetComponent<Image>().material = linkedMaterial;
                }
            }
            else
            {
                if (unitObjects.ContainsKey(myKeys[i]))
                {
                    unitObjects[myKeys[i]].GetComponent<Image>().material = null;
                }
                // Tactic lines are matched by the name "tactic_" plus the BattleUnitId.
                var lineName = "tactic_" + myUnitGroup[myKeys[i]].GetComponent<BattleUnit>().BattleUnitId;
                var battleFieldInNoHoldTile = GameObjectUtility.FindChildrenWithTag("Line", myUnitGroup[myKeys[i]].transform.parent.gameObject);
                if (battleFieldInNoHoldTile != null)
                {
                    foreach (var st in battleFieldInNoHoldTile)
                    {
                        if (st.name.Equals(lineName))
                        {
                            st.SetActive(false);
                        }
                    }
                }
            }

            // 保持中の攻撃範囲をリンクと反映させる
            if (IsHoldUnit(myUnitGroup[myKeys[i]]))
            {
                // selectedTile is the caller's sprite for the held unit. It is applied after the
                // pair tests, as spriteTile6 is in the party scan.
                SelectAttackRangeSprite(myUnitGroup[myKeys[i]], "Sprites/" + selectedTile, selectedTile);
            }
        }

        // Same closing steps as the party scan, fed with this group's contacts.
        SetLinkedMarks(false);
        SetTargetMarks(false);
        SetTargetNum(clashedUnits, GetLinkedUnitsWithClash(clashedUnits, myUnitGroup, true));
    }

    /// <summary>
    /// Maps a side and a link state to a base color. Any type other than Party or Enemy, such as
    /// None, gets white either way.
    /// </summary>
    private Color GetUnitBaseColor(BattleUnit.BattleUnitType battleUnitType, bool on = true)
    {
        if (battleUnitType == BattleUnit.BattleUnitType.Party)
        {
            if (on)
            {
                return partyLinkedUnitBaseColor;
            }
            else
            {
                return Color.white;
            }
        }
        else if (battleUnitType == BattleUnit.BattleUnitType.Enemy)
        {
            if (on)
            {
                return enemyLinkedUnitBaseColor;
            }
            else
            {
                return enemyUnitBaseColor;
            }
        }
        return Color.white;
    }

    /// <summary>
    /// Party and Enemy both give yellow; any other type gives white.
    /// </summary>
    private Color GetTacticLineColor(BattleUnit.BattleUnitType battleUnitType)
    {
        if (battleUnitType == BattleUnit.BattleUnitType.Party)
        {
            return Color.yellow;
        }
        else if (battleUnitType == BattleUnit.BattleUnitType.Enemy)
        {
            return Color.yellow;
        }
        return Color.white;
    }

    /// <summary>
    /// Sets every entry of every bool array in linkedMarks to flag. The keys and array lengths stay
    /// as they are.
    /// </summary>
    private void SetLinkedMarks(bool flag)
    {
        foreach(var key in linkedMarks.Keys)
        {
            for(int i = 0; i < linkedMarks[key].Length; i++)
            {
                linkedMarks[key][i] = flag;
            }
        }
    }

    /// <summary>
    /// Existing entries for party and enemy keys take flag, while keys with no entry are added as
    /// false even when flag is true. Entries for keys in neither dictionary are left unchanged.
    /// </summary>
    private void SetTargetMarks(bool flag)
    {
        foreach (var key in partyUnits.Keys)
        {
            if (targetMarks.ContainsKey(key))
            {
                targetMarks[key] = flag;
            }
            else
            {
                targetMarks[key] = false;
            }
        }
        foreach (var key in enemyUnits.Keys)
        {
            if (targetMarks.ContainsKey(key))
            {
                targetMarks[key] = flag;
            }
            else
            {
                targetMarks[key] = false;
            }
        }
    }

    /// <summary>
    /// Party-colored shorthand for the general scan, with sorting orders 20 and 22 and no hold
    /// exclusion.
    /// </summary>
    private void ScanBattleField(Dictionary<string, GameObject> myUnitGroup, Dictionary<string, GameObject> otherUnitGroup, ref Dictionary<GameObject, List<GameObject>> clashedUnits, string linkedTile, string normalTile, string selectedTile)
    {
        ScanBattleField(myUnitGroup, otherUnitGroup, ref clashedUnits, linkedTile, normalTile, selectedTile, startLineColorOfParty, endLineColorOfParty, 20, 22);
    }

    /// <summary>
    /// Accepts a release as a tap on the held tile only when all of these hold: a tile was touched,
    /// a tile is held, no flick is in progress, the tap lies within 50 world units of touchPoint on
    /// both x and y, and the touched tile's name equals the held tile's name.
    /// </summary>
    private bool ValidateHoldUnit(Vector3 tapPoint)
    {
        bool isSamePos = IsSamePosition(tapPoint, touchPoint, 50.0f);
        if (touchTileName == null)
        {
            return false;
        }
        if (touchTileName == null || holdTile == null || isDuringFlick == true || !isSamePos || !touchTileName.Equals(holdTile.name))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Turns the held unit's attack-range child by (x, y, z) and each of its children by (x, y,
    /// -z), all in local space. For a turn about z alone the two turns cancel, so the children are
    /// carried round the unit while keeping their on-screen orientation: a 90 degree turn moves a
    /// child to the side without tilting it.
    /// </summary>
    private void RotateAttackRange(float x, float y, float z)
    {
        var attackRange = GameObjectUtility.FindChild(gameObjAttackRange, holdUnit);
        var childs = GameObjectUtility.FindChildren(attackRange);
        if (attackRange != null)
        {
            attackRange.transform.Rotate(x, y, z);
            foreach (var ch in childs)
            {
                ch.transform.Rotate(x, y, -z);
            }
        }
    }

    /// <summary>
    /// Same rotation as above, applied to the given unit instead of holdUnit.
    /// </summary>
    private void RotateAttackRange(GameObject go, float x, float y, float z)
    {
        var attackRange = GameObjectUtility.FindChild(gameObjAttackRange, go);
        var childs = GameObjectUtility.FindChildren(attackRange);
        if (attackRange != null)
        {
            attackRange.transform.Rotate(x, y, z);
            foreach (var ch in childs)
            {
                ch.transform.Rotate(x, y, -z);
            }
        }
    }

    /// <summary>
    /// Both screen points go through Camera.main.ScreenToWorldPoint and only x and y are compared,
    /// so offset is in world units and z is ignored.
    /// </summary>
    private bool IsSamePosition(Vector3 firstPos, Vector3 secondPos, float offset)
    {
        Vector3 releaseV = Camera.main.ScreenToWorldPoint(firstPos);
        Vector3 touchV = Camera.main.ScreenToWorldPoint(secondPos);
        if (IsSamePosition(releaseV.x, touchV.x, offset) && IsSamePosition(releaseV.y, touchV.y, offset))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the two values differ by at most offset, in either order. For example, with offset
    /// 50 the values 10 and 45 count as the same, but 10 and 61 do not.
    /// </summary>
    private bool IsSamePosition(float releasePos, float touchPos, float offset)
    {
        if (releasePos == touchPos) return true;
        if (releasePos > touchPos && releasePos - touchPos <= offset) return true;
        if (releasePos < touchPos && touchPos - releasePos <= offset) return true;
        return false;
    }

    /// <summary>
    /// Moves the unit's base and target mark to the "DynamicUnit" sorting layer, and its
    /// attack-range children to "DynamicRange" with the tag "HoldRange". It then dims BaseTiles to
    /// alpha 100/255. It enables a tile's image only for indices returned by CheckNextTile for
    /// holdTile, plus holdTile's own index, read from the part of its tag after the first
    /// underscore (7 from "B_7").
    /// </summary>
    private void SelectPartyUnit(GameObject partyUnit)
    {
        var unitBase = GameObjectUtility.FindChild("UnitBase", partyUnit);
        var targetMark = GameObjectUtility.FindChild(gameObjTargetMark, partyUnit);
        var attackRange = GameObjectUtility.FindChild(gameObjAttackRange, partyUnit);
        var childs = GameObjectUtility.FindChildren(attackRange);
        unitBase.GetComponent<Canvas>().sortingLayerName = "DynamicUnit";
        targetMark.GetComponent<Canvas>().sortingLayerName = "DynamicUnit";
        foreach (var ch in childs)
        {
            ch.GetComponent<Canvas>().sortingLayerName = "DynamicRange";
            ch.tag = "HoldRange";
        }
        var nextCoords = CheckNextTile(holdTile);
        BaseTiles.GetComponent<Image>().color = new Color(Color.white.r, Color.white.g, Color.white.b, 100 / 255f);
        for (int i = 0; i < tileNum; i++)
        {
            bool isEnable = false;
            if (nextCoords.Contains(i) || int.Parse(holdTile.tag.Split('_')[1]) == i)
            {
                isEnable = true;
            }
            // Every index from 0 to tileNum - 1 is visited, so tiles outside the reachable set are
            // switched off rather than left as they were.
            GameObject.FindGameObjectWithTag("B_" + i).GetComponent<Image>().enabled = isEnable;
        }
    }

    /// <summary>
    /// A null tile does nothing. Otherwise the party unit under the tile is selected, its attack
    /// range gets spriteTile6, and the value SelectAttackRangeSprite returns is passed to
    /// RestartFadeInOut.
    /// </summary>
    private void SelectTile(GameObject go)
    {
        if (go == null) return;
        // Unitにアクセス
        var partyUnit = GameObjectUtility.FindChild(gameObjPartyUnit, go);

        SelectPartyUnit(partyUnit);

        var su = SelectAttackRangeSprite(partyUnit, "Sprites/" + spriteTile6, spriteTile6);
        RestartFadeInOut(su);
    }
}
