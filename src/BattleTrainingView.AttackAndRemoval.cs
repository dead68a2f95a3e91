/*
 * Combat resolution and cleanup for the training battle view. Attack lowers a target's Hp and
 * resizes its health bar. RemoveUnit drops a defeated unit's id from every party or enemy lookup
 * and destroys the lines attached to it. It then fades the unit's descendants and the unit, and
 * destroys the unit. ScanBattleField rebuilds the contact state between party units, enemy units
 * and the tactic unit each time it runs: lines, link colours and sprites, target counts and
 * clashedPartyUnits. It ends by passing those clashes and their linked chains to SetTargetNum.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Model;

public partial class BattleTrainingView : View
{
    IEnumerator Attack(GameObject unit, GameObject targetUnit, float atk)
    {
        // Looked up before the null check below, so a null targetUnit reaches FindChild here.
        GameObject unitBase = GameObjectUtility.FindChild("UnitBase", targetUnit);

        if (unit != null && targetUnit != null)
        {
            BattleUnit bu = unit.GetComponent<BattleUnit>();
            BattleUnit targetBu = targetUnit.GetComponent<BattleUnit>();
            // The attacker is checked against its current Hp, but the target is checked against
            // CalcBattleHp, the same value used below as the health bar's full size.
            if (bu.Hp > 0 && GameUtils.CalcBattleHp(targetBu) > 0)
            {
                string battleUnitId = bu.BattleUnitId;
                string targetBattleUnitId = targetBu.BattleUnitId;
                Model.Unit u = unit.GetComponent<BattleUnit>().Unit;
                int unitId = u.UnitId;

                GameObject go = null;
                // The status canvas is chosen by the target's side. For any other type go stays
                // null, and no damage is applied at all.
                if (targetBu.battleUnitType == BattleUnit.BattleUnitType.Enemy)
                {
                    go = GameObjectUtility.FindChild("EnemyStatusCanvas", unitBase);
                }
                if (targetBu.battleUnitType == BattleUnit.BattleUnitType.Party)
                {
                    go = GameObjectUtility.FindChild("StatusCanvas", unitBase);
                }
                if (go != null)
                {
                    GameObject HealthBar = GameObjectUtility.FindChild("HealthBar", go);
                    // Hp is clamped at zero, so the bar never gets a negative size. Reaching zero
                    // only empties the bar; removing the unit is left to RemoveUnit.
                    targetBu.Hp -= atk;
                    if(targetBu.Hp < 0) targetBu.Hp = 0;
                    if(targetBu.Hp == 0)
                        HealthBar.GetComponent<Scrollbar>().size = 0;
                    else{
                        // The bar is filled to the ratio of remaining Hp to CalcBattleHp. If
                        // CalcBattleHp returns 200 and Hp falls from 120 to 50 after atk 70, size
                        // becomes 0.25.
                        float size = targetBu.Hp / GameUtils.CalcBattleHp(targetBu);
                        print("hp:  " + size);
                        HealthBar.GetComponent<Scrollbar>().size = size;
                    }
                }
                print("MyBattleUnitID: " + battleUnitId + ",  MyUnitID: " + unitId
                    + ",  TargetBattleUnitID: " + targetBattleUnitId + ",  TargetUnitID: " + targetBattleUnitId);
            }
        }
        // All work happens synchronously before this single yield, so the damage is visible in the
        // same frame the coroutine is started.
        yield return null;
    }

    IEnumerator RemoveUnit(GameObject go)
    {
        // Starts a separate coroutine for the BattleUnit overload, so this one finishes without
        // waiting for the removal.
        StartCoroutine(RemoveUnit(go.GetComponent<BattleUnit>()));
        yield return null;
    }

    IEnumerator RemoveUnit(BattleUnit targetBu)
    {
        // Stays null when the id is not in the matching side's dictionary. The line cleanup below
        // still runs, and the null-safe RemoveChildren and RemoveUnitCoroutine then do nothing.
        GameObject uni = null;
        string id = targetBu.BattleUnitId;

        if (targetBu.battleUnitType.Equals(BattleUnit.BattleUnitType.Enemy))
        {
            if (enemyUnits.ContainsKey(targetBu.BattleUnitId))
            {
                uni = enemyUnits[targetBu.BattleUnitId];
                // Gold and medals accumulate only for enemies, and only outside the tutorial. The
                // reward is drawn from questLevel and the unit's rarity when it is removed.
                if (!isTutorial)
                {
                    var v = GameUtils.GetRandomBattleReward(questLevel, targetBu.Unit.UnitRarityId, false, false);
                    DropGold += v.Gold;
                    DropMedal += v.Medal;
                }
                // Every per-id lookup for this side is cleared, so later scans no longer see the
                // unit. linkedMarks and targetMarks are shared by both sides, so they are guarded
                // by ContainsKey.
                enemyUnits.Remove(targetBu.BattleUnitId);
                enemyUnitsRanges.Remove(targetBu.BattleUnitId);
                enemyUnitsTargetMark.Remove(targetBu.BattleUnitId);
                enemyUnitsTargetMarkNum.Remove(targetBu.BattleUnitId);
                unitObjects.Remove(targetBu.BattleUnitId);
                unitBases.Remove(targetBu.BattleUnitId);
                if(linkedMarks.ContainsKey(targetBu.BattleUnitId)) linkedMarks.Remove(targetBu.BattleUnitId);
                if(targetMarks.ContainsKey(targetBu.BattleUnitId)) targetMarks.Remove(targetBu.BattleUnitId);
                if (tacticBattleEnemyUnitIds.Contains(targetBu.BattleUnitId))
                {
                    tacticBattleEnemyUnitIds.Remove(targetBu.BattleUnitId);
                }
            }
        }
        else if (targetBu.battleUnitType.Equals(BattleUnit.BattleUnitType.Party))
        {
            if (partyUnits.ContainsKey(targetBu.BattleUnitId))
            {
                uni = partyUnits[targetBu.BattleUnitId];
                partyUnits.Remove(targetBu.BattleUnitId);
                partyUnitsRanges.Remove(targetBu.BattleUnitId);
                partyUnitsTargetMark.Remove(targetBu.BattleUnitId);
                partyUnitsTargetMarkNum.Remove(targetBu.BattleUnitId);
                unitObjects.Remove(targetBu.BattleUnitId);
                unitBases.Remove(targetBu.BattleUnitId);
                if (linkedMarks.ContainsKey(targetBu.BattleUnitId)) linkedMarks.Remove(targetBu.BattleUnitId);
                if (targetMarks.ContainsKey(targetBu.BattleUnitId)) targetMarks.Remove(targetBu.BattleUnitId);
                if (tacticBattlePartyUnitIds.Contains(targetBu.BattleUnitId))
                {
                    tacticBattlePartyUnitIds.Remove(targetBu.BattleUnitId);
                }
            }
        }
        // Line objects are named "idA_idB". A line is destroyed when either part equals the
        // removed id. Tactic lines are named "tactic_id", so their second part also matches. For
        // example, removing "E3" destroys "P1_E3", "E3_P2" and "tactic_E3".
        GameObject[] lines = GameObject.FindGameObjectsWithTag("Line");
        for (int i = 0; i < lines.Length; i++)
        {
            var li = lines[i].name.Split('_');
            if (li[0].Equals(id))
                GameObjectUtility.Destroy(lines[i]);
            if (li[1].Equals(id))
                GameObjectUtility.Destroy(lines[i]);
        }
        // Fading of the descendants starts first, then one frame passes before the unit's own
        // fade. Both fades last one second, so they run almost together, and the children go away
        // when the parent is destroyed.
        RemoveChildren(uni);
        yield return null;
        StartCoroutine(RemoveUnitCoroutine(uni));
        yield return null;
    }

    /// <summary>
    /// Walks the hierarchy depth first and starts a fade on every descendant at every level. It
    /// only fades them and never destroys them.
    /// </summary>
    private void RemoveChildren(GameObject go)
    {
        if (go == null) return;
        List<GameObject> children = GameObjectUtility.FindChildren(go);
        for(int i=0; i<children.Count; i++)
        {
            RemoveChildren(children[i]);
            StartCoroutine(RemoveChildUnitCoroutine(children[i]));
        }
    }

    /// <summary>
    /// Alpha is set directly from the time left, not scaled by the original alpha. At a steady 60
    /// frames per second it is about 0.5 after 30 frames. The last step can go slightly below zero
    /// before the loop ends.
    /// </summary>
    IEnumerator RemoveChildUnitCoroutine(GameObject go)
    {
        float fadeTime = 1f;
        float currentRemainTime = fadeTime;
        Text text = go.GetComponent<Text>();
        Image image = go.GetComponent<Image>();
        Outline outline = null;
        if (text != null)
        {
            // The Outline is looked up only when a Text exists, so an outline on an image-only
            // object keeps its alpha.
            outline = go.GetComponent<Outline>();
        }
        while (currentRemainTime>0)
        {
            currentRemainTime -= Time.deltaTime;
            float alpha = currentRemainTime / fadeTime;
            if (image != null)
            {
                Color color = image.color;
                color.a = alpha;
                image.color = color;
            }
            if (text != null)
            {
                Color color = text.color;
                color.a = alpha;
                text.color = color;
            }
            if (outline != null)
            {
                Color color = outline.effectColor;
                color.a = alpha;
                outline.effectColor = color;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Fades the unit's own Image over one second and then destroys it. Without an Image the loop
    /// is skipped and the object is destroyed in the same frame.
    /// </summary>
    IEnumerator RemoveUnitCoroutine(GameObject go){
        if (go != null)
        {
            float fadeTime = 1f;
            float currentRemainTime = fadeTime;
            Image image = go.GetComponent<Image>();
            while (currentRemainTime > 0 && image != null)
            {
                currentRemainTime -= Time.deltaTime;
                float alpha = currentRemainTime / fadeTime;
                Color color = image.color;
                color.a = alpha;
                image.color = color;
                yield return null;
            }
            GameObjectUtility.Destroy(go);
        }
    }

    /// <summary>
    /// For each clashing party unit, collects every unit in unitGroup that can be reached from it
    /// through chained range contacts. The result keeps the same keys as clashUnits.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> GetLinkedUnitsWithClash(Dictionary<GameObject, List<GameObject>> clashUnits, Dictionary<string, GameObject> unitGroup, bool onLinkedMark = true)
    {
        Dictionary<GameObject, List<GameObject>> linkedUnitGroup = new Dictionary<GameObject, List<GameObject>>();
        foreach (KeyValuePair<GameObject, List<GameObject>> pair in clashUnits)
        {
            linkedUnitGroup.Add(pair.Key, CheckLinkedUnits(pair.Key, pair.Key, unitGroup, new List<GameObject>(), onLinkedMark));
        }
        return linkedUnitGroup;
    }

    /// <summary>
    /// Depth-first flood fill. linkedUnits serves as the visited list and the result, and it is
    /// shared across the recursion. Example: if B touches origin A and C touches only B, the first
    /// call adds B, the call from B adds C, and [B, C] is returned.
    /// </summary>
    private List<GameObject> CheckLinkedUnits(GameObject unit, GameObject origin, Dictionary<string, GameObject> unitGroup, List<GameObject> linkedUnits, bool onLinkedMark = true)
    {
        List<GameObject> linkedUnitsDiff = new List<GameObject>();
        foreach (string id in unitGroup.Keys)
        {
            // The current unit and the origin are excluded, so the origin never appears in its own
            // chain. Units already collected are skipped, which prevents cycles.
            if (!linkedUnits.Contains(unitGroup[id]) &&
                !unitGroup[id].Equals(unit) &&
                !unitGroup[id].Equals(origin) &&
                IsContactWithRangeAndRange(unitGroup[id], unit, 42f, onLinkedMark))
            {
                linkedUnitsDiff.Add(unitGroup[id]);
            }
        }
        // The new units are added before recursing, so siblings found at this level are not added
        // again by deeper calls.
        linkedUnits.AddRange(linkedUnitsDiff);

        if (linkedUnitsDiff.Count > 0)
        {
            foreach (GameObject ally in linkedUnitsDiff)
            {
                linkedUnits = CheckLinkedUnits(ally, origin, unitGroup, linkedUnits, onLinkedMark);
            }
        }
        return linkedUnits;
    }

    /// <summary>
    /// Clears every press flag and the timer before stopping the coroutine. The
    /// PressedTimerCoroutine field itself is left set.
    /// </summary>
    private void StopPressedTimer()
    {
        isPressed = false;
        isLongPressed = false;
        pressedTimer = 0;
        if (PressedTimerCoroutine != null)
        {
            StopCoroutine(PressedTimerCoroutine);
        }
    }

    /**
     * 現在ドラッグしているパーティーユニットのBattleUnitであるか
     */
    private bool IsHoldUnit(GameObject partyUnit)
    {
        if (partyUnit.Equals(holdUnit))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A flick in progress counts as not released, even when no tile is held.
    /// </summary>
    private bool IsReleased()
    {
        //フリック中でなく、ドラッグすらしていない場合は、リリースされた場合と同じ扱いにる
        if (!isDuringFlick && holdTile == null) return true;
        return false;
    }

    /**
     * 指定したタイプからみた、敵となるユニットグループの取得
     */
    private Dictionary<string, GameObject> GetOtherUnitGroup(BattleUnit.BattleUnitType type)
    {
        // Returns the field dictionary itself, not a copy. For any other type, including None, it
        // returns null.
        if (type == BattleUnit.BattleUnitType.Party) return enemyUnits;
        if (type == BattleUnit.BattleUnitType.Enemy) return partyUnits;
        return null;
    }

    /// <summary>
    /// Rebuilds all contact visuals for the current positions. With exclusionHoldUnit, the held
    /// unit is skipped as a party unit, so it gets no clashedPartyUnits entry, and it is skipped as
    /// an enemy target.
    /// </summary>
    private void ScanBattleField(bool exclusionHoldUnit = false)
    {
        clashedPartyUnits = new Dictionary<GameObject, List<GameObject>>();

        // Indexed by position in partyIds. It records whether a unit has been linked by any pair
        // checked so far in this scan.
        bool[] linked = new bool[partyUnits.Count];

        List<string> partyIds = new List<string>(partyUnits.Keys);
        List<string> enemyIds = new List<string>(enemyUnits.Keys);

        BattleUnit.BattleUnitType otherType = BattleUnit.BattleUnitType.None;
        for (int myIndex = 0; myIndex < partyUnits.Count; myIndex++)
        {
            int num = 0;
            if (otherType == BattleUnit.BattleUnitType.None)
            {
                otherType = partyUnits[partyIds[myIndex]].GetComponent<BattleUnit>().UType;
            }
            if (exclusionHoldUnit)
            {
                if (partyUnits[partyIds[myIndex]].Equals(holdUnit))
                {
                    continue;
                }
            }
            string id0 = partyIds[myIndex];
            List<GameObject> clashedOpUnits = new List<GameObject>();
            for (int otherIndex = 0; otherIndex < enemyUnits.Count; otherIndex++)
            {
                string id1 = enemyIds[otherIndex];
                // Each enemy id gets a false targetMarks entry if it has none, before
                // SetTargetMarks runs at the end.
                if (!targetMarks.ContainsKey(id1)) targetMarks[id1] = false;
                if (exclusionHoldUnit)
                {
                    if (enemyUnits[id1].Equals(holdUnit))
                    {
                        continue;
                    }
                }
                // Contact is tested in both directions. The party-to-enemy test decides membership
                // in clashedOpUnits. The enemy-to-party test below decides the count shown on the
                // party unit.
                if (IsContactWithRangeAndUnit(partyUnits[id0], enemyUnits[id1], 42f, true))
                {
                    clashedOpUnits.Add(enemyUnits[id1]);

                    Line(partyUnits[id0], enemyUnits[id1], !isDuringFlick, startLineColorOfParty, endLineColorOfParty, true, 20, 21);
                }
                else
                {
                    // Lines that are out of contact are deactivated, not destroyed. Either name
                    // order is matched, because the two directions name the same pair differently.
                    List<GameObject> lines = GameObjectUtility.FindChildrenWithTag("Line", partyUnits[id0].transform.parent.gameObject);
                    if (lines != null)
                    {
                        foreach (GameObject line in lines)
                        {
                            if (line.name.Equals(partyUnits[id0].GetComponent<BattleUnit>().BattleUnitId + "_" + enemyUnits[id1].GetComponent<BattleUnit>().BattleUnitId)
                            || line.name.Equals(enemyUnits[id1].GetComponent<BattleUnit>().BattleUnitId + "_" + partyUnits[id0].GetComponent<BattleUnit>().BattleUnitId))
                            {
                                line.SetActive(false);
                            }
                        }
                    }
                }
                if (IsContactWithRangeAndUnit(enemyUnits[id1], partyUnits[id0], 42f, true))
                {
                    num++;
                    Line(enemyUnits[id1], partyUnits[id0], !isDuringFlick, startLineColorOfEnemy, endLineColorOfEnemy, true, 21, 23);
                }
                else
                {
                    List<GameObject> lines = GameObjectUtility.FindChildrenWithTag("Line", enemyUnits[id1].transform.parent.gameObject);
                    if (lines != null)
                    {
                        foreach (GameObject line in lines)
                        {
                            if (line.name.Equals(partyUnits[id0].GetComponent<BattleUnit>().BattleUnitId + "_" + enemyUnits[id1].GetComponent<BattleUnit>().BattleUnitId)
                            || line.name.Equals(enemyUnits[id1].GetComponent<BattleUnit>().BattleUnitId + "_" + partyUnits[id0].GetComponent<BattleUnit>().BattleUnitId))
                            {
                                line.SetActive(false);
                            }
                        }
                    }
                }
                // Written on every enemy iteration, so the last write holds the full count. When
                // there are no enemies, TargetNum and its text keep their previous values.
                partyUnits[id0].GetComponent<BattleUnit>().TargetNum = num;
                partyUnitsTargetMarkNum[id0].GetComponent<Text>().text = num.ToString();

                // Enemy-to-tactic links are refreshed only when holdTacticTileName differs from
                // prevTacticTileName. Otherwise enemy materials and tactic lines keep their
                // previous state.
                if (holdTacticTileName != prevTacticTileName)
                {
                    if (IsContactWithRangeAndTactic(enemyUnits[id1], 42f))
                    {
                        Line(enemyUnits[id1], tacticUnit, !isDuringFlick, startLineColorOfEnemy, endLineColorOfEnemy, false, 19, 20);
                        if (unitObjects.ContainsKey(id1))
                        {
                            unitObjects[id1].GetComponent<Image>().material = linkedMaterial;
                        }
                    }
                    else
                    {
                        if (unitObjects.ContainsKey(id1))
                        {
                            unitObjects[id1].GetComponent<Image>().material = null;
                        }
                        string lineName = "tactic_" + enemyUnits[id1].GetComponent<BattleUnit>().BattleUnitId;
                        List<GameObject> lines = GameObjectUtility.FindChildrenWithTag("Line", enemyUnits[id1].transform.parent.gameObject);
                        if (lines != null)
                        {
                            foreach (GameObject line in lines)
                            {
                                if (line.name.Equals(lineName))
                                {
                                    line.SetActive(false);
                                }
                            }
                        }
                    }
                }
            }
            // The target mark is shown only when at least one enemy's range reaches this party
            // unit. Units without a mark entry are left alone.
            if (partyUnits[id0].GetComponent<BattleUnit>().TargetNum <= 0 && partyUnitsTargetMark.ContainsKey(id0))
            {
                partyUnitsTargetMark[id0].SetActive(false);
            }
            else if (partyUnits[id0].GetComponent<BattleUnit>().TargetNum > 0 && partyUnitsTargetMark.ContainsKey(id0))
            {
                partyUnitsTargetMark[id0].SetActive(true);
            }
            clashedPartyUnits[partyUnits[id0]] = clashedOpUnits;
            // Each unordered pair of party units is checked once, because the inner index starts
            // after myIndex.
            for (int innerMyIndex = myIndex + 1; innerMyIndex < partyUnits.Count; innerMyIndex++)
            {
                if (exclusionHoldUnit)
                {
                    if (partyUnits[partyIds[innerMyIndex]].Equals(holdUnit))
                    {
                        continue;
                    }
                }
                if (partyUnits[partyIds[myIndex]].Equals(partyUnits[partyIds[innerMyIndex]])) continue;
                if (IsContactWithRangeAndRange(partyUnits[partyIds[myIndex]], partyUnits[partyIds[innerMyIndex]], 42f, true))
                {
                    Line(partyUnits[partyIds[myIndex]], partyUnits[partyIds[innerMyIndex]], !isDuringFlick, startLineColorOfParty, endLineColorOfParty, false, 19, 20);
                    // Once linked, a unit keeps linked[] true for the rest of the scan. A later
                    // unlinked pair therefore cannot reset its colour or sprite.
                    linked[myIndex] = true;
                    linked[innerMyIndex] = true;
                    if(unitBases.ContainsKey(partyIds[myIndex]))
                        unitBases[partyIds[myIndex]].GetComponent<Image>().color = partyLinkedUnitBaseColor;
                    if(unitBases.ContainsKey(partyIds[innerMyIndex]))
                        unitBases[partyIds[innerMyIndex]].GetComponent<Image>().color = partyLinkedUnitBaseColor;
                    if (partyUnits.ContainsKey(partyIds[myIndex])
                    && !IsHoldUnit(partyUnits[partyIds[myIndex]]))
                    {
                        SelectAttackRangeSprite(partyUnits[partyIds[myIndex]], "Sprites/" + linkedPartyTile, linkedPartyTile);
                    }
                    if (partyUnits.ContainsKey(partyIds[innerMyIndex])
                    && !IsHoldUnit(partyUnits[partyIds[innerMyIndex]]))
                    {
                        SelectAttackRangeSprite(partyUnits[partyIds[innerMyIndex]], "Sprites/" + linkedPartyTile, linkedPartyTile);
                    }
                }
                else
                {
                    List<GameObject> lines = GameObjectUtility.FindChildrenWithTag("Line", partyUnits[partyIds[myIndex]].transform.parent.gameObject);
                    if (lines != null)
                    {
                        foreach (GameObject line in lines)
                        {
                            if (line.name.Equals(partyUnits[partyIds[myIndex]].GetComponent<BattleUnit>().BattleUnitId + "_" + partyUnits[partyIds[innerMyIndex]].GetComponent<BattleUnit>().BattleUnitId)
                            || line.name.Equals(partyUnits[partyIds[innerMyIndex]].GetComponent<BattleUnit>().BattleUnitId + "_" + partyUnits[partyIds[myIndex]].GetComponent<BattleUnit>().BattleUnitId))
                            {
                                line.SetActive(false);
                            }
                        }
                    }
                    // Example with A–B linked and C linked to no one: pair (A,B) colours both
                    // units. Pair (A,C) whitens only C. Pair (B,C) again whitens only C, and B
                    // keeps its linked colour.
                    if (unitBases.ContainsKey(partyIds[myIndex]) && !linked[myIndex])
                        unitBases[partyIds[myIndex]].GetComponent<Image>().color = Color.white;
                    if (unitBases.ContainsKey(partyIds[innerMyIndex]) && !linked[innerMyIndex])
                        unitBases[partyIds[innerMyIndex]].GetComponent<Image>().color = Color.white;
                    // The held unit is excluded here and at the linked branch, because its sprite
                    // is set separately after the pair checks.
                    if (!linked[myIndex] && partyUnits.ContainsKey(partyIds[myIndex])
                    && !IsHoldUnit(partyUnits[partyIds[myIndex]]))
                    {
                        SelectAttackRangeSprite(partyUnits[partyIds[myIndex]], "Sprites/" + noLinkedPartyTile, noLinkedPartyTile);
                    }
                    if (!linked[innerMyIndex] && partyUnits.ContainsKey(partyIds[innerMyIndex])
                    && !IsHoldUnit(partyUnits[partyIds[innerMyIndex]]))
                    {
                        SelectAttackRangeSprite(partyUnits[partyIds[innerMyIndex]], "Sprites/" + noLinkedPartyTile, noLinkedPartyTile);
                    }
                }
            }
            // Runs for every party unit on every scan, unlike the enemy tactic check, which
            // depends on the tile-name comparison.
            if (IsContactWithRangeAndTactic(partyUnits[partyIds[myIndex]], 42f))
            {
                Line(partyUnits[partyIds[myIndex]], tacticUnit, !isDuringFlick, startLineColorOfParty, endLineColorOfParty, false, 19, 20);
                if (unitObjects.ContainsKey(partyIds[myIndex]))
                {
                    unitObjects[partyIds[myIndex]].GetComponent<Image>().material = linkedMaterial;
                }
            }
            else
            {
                if (unitObjects.ContainsKey(partyIds[myIndex]))
                {
                    unitObjects[partyIds[myIndex]].GetComponent<Image>().material = null;
                }
                string lineName = "tactic_" + partyUnits[partyIds[myIndex]].GetComponent<BattleUnit>().BattleUnitId;
                List<GameObject> lines = GameObjectUtility.FindChildrenWithTag("Line", partyUnits[partyIds[myIndex]].transform.parent.gameObject);
                if (lines != null)
                {
                    foreach (GameObject line in lines)
                    {
                        if (line.name.Equals(lineName))
                        {
                            line.SetActive(false);
                        }
                    }
                }
            }
            // Applied after all link checks, so the held unit always ends with spriteTile6,
            // whatever its link state.
            if (IsHoldUnit(partyUnits[partyIds[myIndex]]))
            {
                SelectAttackRangeSprite(partyUnits[partyIds[myIndex]], "Sprites/" + spriteTile6, spriteTile6);
            }
        }
        // Marks are refreshed only after clashedPartyUnits is fully rebuilt. SetTargetNum then
        // receives each clash together with the linked chain from that clashing party unit.
        SetLinkedMarks(false);
        SetTargetMarks(false);
        SetTargetNum(clashedPartyUnits, GetLinkedUnitsWithClash(clashedPartyUnits, partyUnits, true));
    }
}
