/*
 * Manages each battle unit's range tiles and the marks and lines attached to them, and tears the
 * battle down when returning home. InitRanges caches every unit's range objects per side, and the
 * contact checks read only that cache, so they return false for a unit until InitRanges has stored
 * its entry. Contact is an axis-aligned square test on x and y. The tactic check also keeps the
 * tacticBattlePartyUnitIds and tacticBattleEnemyUnitIds lists in step with the result. Visibility
 * is switched by tag across the whole scene, and LoadHomeView clears the view's state before
 * loading HomeView.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public partial class BattleView : View
{
    enum Direction
    {
        /// <summary>
        /// None is the first member, so default(Direction) is None.
        /// </summary>
        None,
        Top,
        Bottom,
        Right,
        Left,
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    };

    enum TileSide
    {
        Left,
        Right,
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        /// <summary>
        /// None is the last member here, so default(TileSide) is Left, not None.
        /// </summary>
        None
    }

    private void RemoveLinkedMarks(Dictionary<string, GameObject> units)
    {
        // An empty dictionary destroys nothing.
        foreach (var key in units.Keys)
        {
            // Range objects are fetched fresh through GetRangesByUnit, not from the cached range
            // lists, so this works even before InitRanges.
            List<GameObject> riches = GetRangesByUnit(units[key]);
            BattleUnit unit = units[key].GetComponent<BattleUnit>();
            for (int i = 0; i < riches.Count; i++)
            {
                // The tag comes from the unit's side, so only marks of that side under each range
                // object are destroyed.
                List<GameObject> findObjects = GameObjectUtility.FindChildrenWithTag(GetLinkedMarkTag(unit.battleUnitType), riches[i]);
                for (int j = 0; j < findObjects.Count; j++)
                {
                    GameObjectUtility.Destroy(findObjects[j]);
                }
            }
        }
    }

    /// <summary>
    /// Single-unit form of RemoveLinkedMarks, with the same side-specific tag lookup.
    /// </summary>
    private void RemoveLinkedMark(GameObject unit)
    {
        List<GameObject> riches = GetRangesByUnit(unit);
        BattleUnit battleUnit = unit.GetComponent<BattleUnit>();
        for (int i = 0; i < riches.Count; i++)
        {
            List<GameObject> findObjects = GameObjectUtility.FindChildrenWithTag(GetLinkedMarkTag(battleUnit.battleUnitType), riches[i]);
            for (int j = 0; j < findObjects.Count; j++)
            {
                GameObjectUtility.Destroy(findObjects[j]);
            }
        }
    }

    private void RemoveUnnecessaryLines()
    {
        GameObject[] lines = GameObject.FindGameObjectsWithTag("Line");
        // A line is destroyed when either of the first two underscore-separated parts of its name
        // is missing from both partyUnits and enemyUnits.
        for (int i = 0; i < lines.Length; i++)
        {
            // line の name には 片方側の BattleUnitId が含まれる
            string[] names = lines[i].name.Split('_');
            // 片方のIdが partyUnits にも enemyUnits にも含まれていない → 削除
            if (!enemyUnits.ContainsKey(names[0]) && !partyUnits.ContainsKey(names[0]))
            {
                GameObjectUtility.Destroy(lines[i]);
            }

            // もう片方のIdが partyUnits にも enemyUnits にも含まれていない → 削除
            if (!enemyUnits.ContainsKey(names[1]) && !partyUnits.ContainsKey(names[1]))
            {
                GameObjectUtility.Destroy(lines[i]);
            }
        }
    }

    /// <summary>
    /// Uses the indexer, so running this again overwrites each unit's entry, but entries for units
    /// no longer in the dictionaries are kept.
    /// </summary>
    private void InitRanges()
    {
        foreach (var item in partyUnits)
        {
            partyUnitsRanges[item.Key] = GetRangesByUnit(item.Value);
        }
        foreach (var item in enemyUnits)
        {
            enemyUnitsRanges[item.Key] = GetRangesByUnit(item.Value);
        }
    }

    private bool IsContactWithRangeAndUnit(GameObject unit, GameObject otherUnit, float rangeOffset, bool targetMarkOn = true)
    {
        List<GameObject> riches = null;
        string unitId = unit.GetComponent<BattleUnit>().BattleUnitId;
        string otherUnitId = otherUnit.GetComponent<BattleUnit>().BattleUnitId;
        // The party cache is checked first, so an id present in both caches uses its party ranges.
        if (partyUnitsRanges.ContainsKey(unitId))
        {
            riches = partyUnitsRanges[unitId];
        }
        else if (enemyUnitsRanges.ContainsKey(unitId))
        {
            riches = enemyUnitsRanges[unitId];
        }
        if (riches == null)
        {
            return false;
        }
        // Returns on the first range object within rangeOffset of the other unit. For example, a
        // tile at (2,3) and a unit at (2.4,2.7) with offset 0.5 differ by 0.4 and 0.3, so the
        // result is true.
        foreach (GameObject rich in riches)
        {
            if (IsContactWithPosAndPos(rich.transform.position, otherUnit.transform.position, rangeOffset))
            {
                return true;
            }
        }
        return false;
    }

    private bool IsContactWithRangeAndTactic(GameObject unit, float rangeOffset)
    {
        // With no tactic active, this returns before the tactic id lists are touched.
        if (TacticNum < 1)
        {
            return false;
        }
        List<GameObject> riches = null;
        string unitId = unit.GetComponent<BattleUnit>().BattleUnitId;
        if (partyUnitsRanges.ContainsKey(unitId))
        {
            riches = partyUnitsRanges[unitId];
        }
        else if (enemyUnitsRanges.ContainsKey(unitId))
        {
            riches = enemyUnitsRanges[unitId];
        }
        // A unit with no cached ranges also returns here, leaving any id it already has in the
        // tactic lists unchanged.
        if (riches == null)
        {
            return false;
        }
        Vector3 tacticPos = Vector3.zero;
        {
            tacticPos = tacticUnit.transform.position;
        }

        BattleUnit battleUnit = unit.GetComponent<BattleUnit>();
        string unitIdd = battleUnit.BattleUnitId;
        foreach (GameObject rich in riches)
        {
            // On contact, the unit's id is added to its side's list once, since Contains guards
            // against duplicates.
            if (IsContactWithPosAndPos(rich.transform.position, tacticPos, rangeOffset))
            {
                if (battleUnit.battleUnitType == BattleUnit.BattleUnitType.Party && !tacticBattlePartyUnitIds.Contains(unitIdd))
                {
                    tacticBattlePartyUnitIds.Add(unitIdd);
                }
                if (battleUnit.battleUnitType == BattleUnit.BattleUnitType.Enemy && !tacticBattleEnemyUnitIds.Contains(unitIdd))
                {
                    tacticBattleEnemyUnitIds.Add(unitIdd);
                }
                return true;
            }
        }
        // No range object reached the tactic unit, so the id is dropped from both lists and the
        // unit leaves the tactic battle.
        if (tacticBattlePartyUnitIds.Contains(unitIdd))
        {
            tacticBattlePartyUnitIds.Remove(unitIdd);
        }
        if (tacticBattleEnemyUnitIds.Contains(unitIdd))
        {
            tacticBattleEnemyUnitIds.Remove(unitIdd);
        }
        return false;
    }

    /// <summary>
    /// Tests whether pos2 lies inside an inclusive square of half-width rangeOffset around pos1,
    /// ignoring z. With offset 1 and pos1 at (0,0), (1,-1) counts and (1.01,0) does not. An offset
    /// of 0 needs equal x and y, and a negative offset never matches.
    /// </summary>
    private bool IsContactWithPosAndPos(Vector3 pos1, Vector3 pos2, float rangeOffset)
    {
        // 正円の場合、マスだとわかりにくいので縦横で判定
        if (pos1.y + rangeOffset >= pos2.y && pos1.y - rangeOffset <= pos2.y && pos1.x + rangeOffset >= pos2.x && pos1.x - rangeOffset <= pos2.x)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stores the selected side and shows only that side's ranges, attack marks and linked marks. A
    /// value outside these four cases changes nothing.
    /// </summary>
    void SwitchRange(BattleUnit.BattleUnitType type)
    {
        switch (type)
        {
            case BattleUnit.BattleUnitType.Party:
                selectedUnitType = BattleUnit.BattleUnitType.Party;
                ActiveEnemyRange(false);
                ActivePartyRange(true);
                break;
            case BattleUnit.BattleUnitType.Enemy:
                selectedUnitType = BattleUnit.BattleUnitType.Enemy;
                ActiveEnemyRange(true);
                ActivePartyRange(false);
                break;
            case BattleUnit.BattleUnitType.All:
                selectedUnitType = BattleUnit.BattleUnitType.All;
                ActiveEnemyRange(true);
                ActivePartyRange(true);
                break;
            case BattleUnit.BattleUnitType.None:
                selectedUnitType = BattleUnit.BattleUnitType.None;
                ActiveEnemyRange(false);
                ActivePartyRange(false);
                break;
        }
    }

    void ActiveEnemyRange(bool on)
    {
        // FindGameObjectsWithTag returns only active GameObjects, so this reaches only range
        // objects that are still active.
        GameObject[] enemyRanges = GameObject.FindGameObjectsWithTag("EnemyRange");
        GameObject[] enemyRangeMarks = GameObject.FindGameObjectsWithTag("EnemyRangeAtkMark");
        GameObject[] enemyLinkedMarks = GameObject.FindGameObjectsWithTag("EnemyLinkedMark");
        GameObjectUtility.ActiveSprite(enemyRanges, on);
        GameObjectUtility.ActiveSprite(enemyRangeMarks, on);
        GameObjectUtility.ActiveSprite(enemyLinkedMarks, on);
    }

    void ActivePartyRange(bool on)
    {
        GameObject[] partyRanges = GameObject.FindGameObjectsWithTag("PartyRange");
        GameObject[] partyRangeMarks = GameObject.FindGameObjectsWithTag("PartyRangeAtkMark");
        GameObject[] partyLinkedMarks = GameObject.FindGameObjectsWithTag("PartyLinkedMark");
        GameObjectUtility.ActiveSprite(partyRanges, on);
        GameObjectUtility.ActiveSprite(partyRangeMarks, on);
        GameObjectUtility.ActiveSprite(partyLinkedMarks, on);
    }

    public void LoadHomeView()
    {
        // event無効化
        GameUtils.SetActivationOfEventSystem(false);

        // 結果・停止も非表示
        Block = true;
        this.btnBattleEndHome.SetActive(false);
        this.boxBattleStop.SetActive(false);
        this.boxResult.SetActive(false);
        this.battleResult.SetActive(false);
        this.BoxGutsUp.SetActive(false);
        this.BoxTactic.SetActive(false);
        this.BoxCombo.SetActive(false);
        this.BoxWave.SetActive(false);
        this.animTactic.enabled = false;
        this.animGutsUp.enabled = false;
        this.animCombo.enabled = false;
        this.animWave.enabled = false;

        btnBattleEndHome.SetActive(false);
        this.boxBattleStop.SetActive(false);

        // カットインは全て非表示として処理する
        var cutIns = GameObject.FindGameObjectsWithTag("CutIn");
        if (cutIns != null && cutIns.Length > 0)
        {
            for (var i = 0; i < cutIns.Length; i++)
            {
                cutIns[i].SetActive(false);
            }
        }

        // Tiles and all per-unit dictionaries, range caches and target-mark data are cleared
        // before the next view loads.
        ClearTiles();
        partyUnits.Clear();
        enemyUnits.Clear();
        partyUnitsRanges.Clear();
        enemyUnitsRanges.Clear();
        partyUnitsTargetMark.Clear();
        enemyUnitsTargetMark.Clear();
        partyUnitsTargetMarkNum.Clear();
        enemyUnitsTargetMarkNum.Clear();
        unitObjects.Clear();
        unitBases.Clear();
        btnBattleEndHome.SetActive(false);
        boxBattleStop.SetActive(false);
        // 機能として今は存在しないので非表示処理
        boxResult.SetActive(false);
        BoxGutsUp.SetActive(false);
        BoxTactic.SetActive(false);

        // The battle music is stopped before the home loop starts, then HomeView is loaded.
        SingletonMonoBehaviourFast<AudioManager>.Instance.StopIntroAndLoopBGM();
        SingletonMonoBehaviourFast<AudioManager>.Instance.PlayBGMLoop("op_main");
        ViewLoader.Instance.CleanLoad("HomeView");
    }
}
