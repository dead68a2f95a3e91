/*
 * Handles what happens after a press on the training battle field is released, and moves enemies
 * between turns. UnitEvent lets input through according to the current tutorial step. It treats a
 * short tap on a held unit as a quarter-turn of its attack range. After a flick it drops the hold,
 * rescans clashes between party and enemy ranges, runs ControllEvent and advances the tutorial
 * text. MoveEnemy walks an enemy one neighbouring tile at a time, trying its facings at each stop
 * until its range, or a linked unit's range, touches a party unit. Tiles are objects tagged
 * "T_<index>" on a row-major grid, and a move swaps the tags, names and positions of two tile
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleTrainingView : View
{
    // プレスが離された時の処理
    private IEnumerator UnitEvent()
    {
        //各チュートリアルで反応してよいユニットの判定
        if (training == BattleTrainingView.Training.ROTATE1)
        {
            // Each tutorial step lets only some releases through. Any other release ends here with
            // no effect, before the timer or the hold state is touched.
            if (holdUnit != partyUnitList[0] || isOutsideUnit) yield break; //味方Orクッピー限定
        }
        else if (training == BattleTrainingView.Training.ROTATE2)
        {
            if (holdUnit != partyUnitList[1]) yield break; //精博限定
        }
        else if (training == BattleTrainingView.Training.ROTATE3)
        {
            yield break; //どのユニットも反応させない
        }
        else if (training == BattleTrainingView.Training.FLICK)
        {
            if (holdUnit != partyUnitList[0]) yield break; //味方Orクッピー限定
        }

        // In switch mode a release only moves the selection to the next unit-type area; rotation
        // and everything after it are skipped.
        if (onSwitchMode == true)
        {
            SelectNextUnitTypeArea();
            yield break;
        }
        // プレスが離された時に回す
        direction = Direction.None;
        StopPressedTimer();
        // A release counts as a tap-rotate only when a unit is held, it was short (timer under
        // pressedTime and no long press), landed on the same tile it started on, the unit was
        // locked and no flick is in progress; any drag or flick skips rotation, and a tap that a
        // lesson step refused holds no tile.
        if (holdTile != null && pressedTimer < pressedTime && !isLongPressed && prevHoldTile == holdTile && isLock == true && !(isDuringFlick == true))
        {
            // Turns the held unit's attack range a quarter turn about z. Both scans then rebuild
            // clashedPartyUnits and clashedEnemyUnits so that contacts match the new facing.
            RotateAttackRange(0f, 0f, -90f);
            ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6,
                startLineColorOfParty, endLineColorOfParty, 20, 21);
            ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile,
                startLineColorOfEnemy, endLineColorOfEnemy, 21, 23);
            rotated = true;

            //***回転させるたびにカウントを増やす***
            rotatedCount += 1;

            //***チュートリアルモード***
            if (training == Training.ROTATE1)
            {
                // Rotations on this step are counted in rotate. Once it is above 1 the lesson
                // jumps to ROTATE3, removes the blue and red guide squares, shows the explanation,
                // drops the hold and hides every B_ highlight. Each rotation before that only
                // bumps rotate.
                if (rotate > 1)
                {
                    training = Training.ROTATE3;
                    GameObject[] sqs = GameObject.FindGameObjectsWithTag("BlueSq");
                    foreach (GameObject sq in sqs)
                    {
                        GameObjectUtility.Destroy(sq);
                    }
                    sqs = GameObject.FindGameObjectsWithTag("RedSq");
                    foreach (GameObject sq in sqs)
                    {
                        GameObjectUtility.Destroy(sq);
                    }
                    balloonText.GetComponent<Text>().text = "うまく回転できたな。\n\n回転できるのは1ターン中\n1キャラだけじゃ。\n欲張って2キャラ\n回転しようとすると\nターンが進むから注意じゃ";
                    UnSelectTile(holdTile);
                    ClearHoldTile();
                    for (int i = 0; i < (tileNum); i++)
                    {
                        GameObject.FindGameObjectWithTag("B_" + i).GetComponent<Image>().enabled = false;
                    }

                    // Ends here so this release does not also run the snap-back and turn-end steps
                    // below.
                    yield break;
                }
                else
                {
                    rotate++;
                }
            }
        }
        // A flick leaves isLock false, and that lets the code after the three-frame wait end the
        // turn. Otherwise the unit stays locked for more taps.
        isLock = isDuringFlick == true ? false : true;
        if (holdTile == null) yield break;
        // 回転中以外は、ユニットタイルにすぐ帰す(10/26)
        if (rotated == true && isLock == true && prevHoldTile != holdTile)
        {
            // 回転した数が0の場合はまだ回っているので帰さない(16/11/21)
            if (rotatedCount % 4 != 0)
            {
                // A count that is not a multiple of 4 means the range is not back at its starting
                // facing, so ControllEvent(false) runs and rotated is cleared. Example: 5 taps
                // leave 5 % 4 = 1 and it runs; 4 taps leave 0 and it is skipped.
                yield return StartCoroutine(ControllEvent(false));
                rotated = false;
            }
            rotatedCount = 0; //超派手演出用にカウントはリセット
        }
        // Snaps the held tile back to its grid slot, using the number after '_' in its name as the
        // index into tilePositions; a name ending in _7 goes to tilePositions[7].
        holdTile.transform.position = tilePositions[(int.Parse(holdTile.name.Split('_')[1]))];
        // Recording the tile here is what lets the next release compare prevHoldTile with holdTile
        // and recognise a tap on the same tile.
        prevHoldTile = holdTile;
        yield return StartCoroutine(WaitFrame(3));
        // Unless a flick cleared isLock, the release ends here and the turn does not advance.
        if (isLock) yield break;
        Block = true;
        // ユニットを操作した後の処理
        UnSelectTile(holdTile);
        // UnSelectTile must receive holdTile before ClearHoldTile nulls it.
        ClearHoldTile();
        for (int i = 0; i < tileNum; i++)
        {
            GameObject.FindGameObjectWithTag("B_" + i).GetComponent<Image>().enabled = false;
        }

        // Both sides are rescanned with the units at their final tiles and facings, before
        // ControllEvent(true) runs.
        ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6,
            startLineColorOfParty, endLineColorOfParty, 20, 21);
        ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile,
            startLineColorOfEnemy, endLineColorOfEnemy, 21, 23);
        // With exactly one party unit, its attack range is redrawn with the linked sprite.
        if (partyUnits.Count == 1)
        {
            foreach (string key in partyUnits.Keys) SelectAttackRangeSprite(partyUnits[key], "Sprites/" + linkedPartyTile, linkedPartyTile);
        }

        rotated = false;
        yield return StartCoroutine(ControllEvent(true));

        if (TacticNum > 0)
        {
            //ControllEventで作成している1つある空白のオブジェクトが不要なので非表示。
            GameObjectUtility.FindChild("Blank", tacticUnit).SetActive(false);
        }
        // Only inactive lines are destroyed; lines still active after ControllEvent stay on
        // screen.
        RemoveLinesOfUnitGroup(enemyUnits);
        RemoveLinesOfUnitGroup(partyUnits);
        SwitchRange(BattleUnit.BattleUnitType.All);

        // At the END step the guide squares are removed. The balloon text depends on the countdown
        // of the first enemy found by tag: at 0 it warns that the enemy is about to act. Otherwise
        // the swap hint shows once, tracked by comboTextCount, and later releases hide the
        // balloon.
        if (training == Training.END)
        {
            GameObject[] sqs = GameObject.FindGameObjectsWithTag("BlueSq");
            foreach (GameObject sq in sqs)
            {
                GameObjectUtility.Destroy(sq);
            }
            sqs = GameObject.FindGameObjectsWithTag("RedSq");
            foreach (GameObject sq in sqs)
            {
                GameObjectUtility.Destroy(sq);
            }

            if (enemyUnits.Count > 0)
            {
                GameObject unit = GameObject.FindGameObjectWithTag("EnemyUnit");
                int tNum = GetTurn(unit);

                //吹き出しのテキストを決めます
                if (tNum == 0)
                {
                    if (balloon != null)
                    {
                        balloonText.GetComponent<Text>().text = "さて、そろそろ行きますかな";
                        balloon.SetActive(true);
                    }
                }
                else if (balloon != null)
                {
                    if (comboTextCount == 0)
                    {
                        balloon.SetActive(true);
                        balloonText.GetComponent<Text>().text = "ちなみに移動の時に味方の上をスライドすると、位置が入れ替わるんじゃ";
                        comboTextCount += 1;
                    }
                    else
                    {
                        balloon.SetActive(false);
                    }
                }
            }
            // Party units are rescaled only while the battle is still on.
            if (!battleEnd)
            {
                ScalePartyUnits();
            }
        }

        yield return null;
    }

    // remove linerenderer. if isUsed value of that is false
    // isUsedがfalseならlinerendererを消す
    private void RemoveLinesOfUnitGroup(Dictionary<string, GameObject> units)
    {
        // Lines hang under each unit's parent tile, so the search starts from transform.parent.
        // Inactive lines are destroyed and active ones are kept.
        foreach (var key in units.Keys)
        {
            List<GameObject> lines = GameObjectUtility.FindChildrenWithTag("Line", units[key].transform.parent.gameObject);
            for (int i = 0; i < lines.Count; i++)
            {
                if (!lines[i].activeSelf) GameObjectUtility.Destroy(lines[i]);
            }
        }
    }

    /// <summary>
    /// Hides, without destroying, the active lines under each unit's parent whose names begin with
    /// "tactic_". A later RemoveLinesOfUnitGroup call would then destroy them, because they are
    /// inactive.
    /// </summary>
    private void RemoveTacticLinesOfUnitGroup(Dictionary<string, GameObject> units)
    {
        foreach (var key in units.Keys)
        {
            List<GameObject> lines = GameObjectUtility.FindChildrenWithTag("Line", units[key].transform.parent.gameObject);
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].activeSelf)
                    if (lines[i].name.StartsWith("tactic_"))
                        lines[i].SetActive(false);
            }
        }
    }

    private void ChangeLinesLayer(string sortingLayerName)
    {
        // Moves every Line-tagged object in the scene onto the given sorting layer, one
        // LineRenderer at a time.
        GameObject[] lines = GameObject.FindGameObjectsWithTag("Line");
        if (lines == null) { return; }
        for (int i = 0; i < lines.Length; i++)
        {
            LineRenderer line = lines[i].GetComponent<LineRenderer>();
            line.sortingLayerName = sortingLayerName;
        }
    }

    private void ClearHoldTile()
    {
        // Resets the whole hold state after a release. The grid cell under holdTile is hidden
        // before the references are nulled, because it is found through holdTile's name. With
        // nothing held, only the flag and the references are reset.
        isDuringFlick = false;
        if (holdTimeBar != null) holdTimeBar.SetActive(false);
        if (holdTile != null)
        {
            GameObject tile = GameObject.FindGameObjectWithTag(GetGridName(holdTile.name));
            tile.GetComponent<Image>().enabled = false;
            GameObjectUtility.FindChild(tile).GetComponent<Image>().enabled = false;
        }
        holdTimeBar = null;
        holdTimeNum = null;
        holdStatusCanvas = null;
        holdUnitBase = null;
        holdUnit = null;
        holdTile = null;
        holdBattleUnit = null;
        touchTileName = null;
    }

    // タッチしてないユニットのLinkedUnitsにタッチしてたかどうかを判定して返す
    private bool CheckLinkedUnits(GameObject go)
    {
        // Reads clashedEnemyUnits, so the answer reflects the last enemy-side ScanBattleField. It
        // is true when go's own range touches a party unit, or when any unit that
        // GetLinkedUnitsWithClash lists for go does.
        List<GameObject> otherUnits1 = null;
        clashedEnemyUnits.TryGetValue(go, out otherUnits1);

        var linkedDic = GetLinkedUnitsWithClash(clashedEnemyUnits, enemyUnits, false);
        List<GameObject> x = null;
        linkedDic.TryGetValue(go, out x);
        bool linkedUnitsHit = false;
        for (var i = 0; i < x.Count; i++)
        {
            List<GameObject> otherUnits2 = null;
            clashedEnemyUnits.TryGetValue(x[i], out otherUnits2);
            if (otherUnits2 != null && otherUnits2.Count > 0)
            {
                linkedUnitsHit = true;
                break;
            }
        }
        if ((otherUnits1 != null && otherUnits1.Count > 0) || linkedUnitsHit)
        {
            return true;
        }
        return false;
    }

    // aを起点にbの攻撃範囲を調査する
    private void ScanBattleField(Dictionary<string, GameObject> myUnitGroup, Dictionary<string, GameObject> otherUnitGroup,
        ref Dictionary<GameObject, List<GameObject>> clashedUnits, bool exclusionHoldUnit = false, bool targetMarkOn = false)
    {
        // clear list
        // リストをクリアする
        clashedUnits = new Dictionary<GameObject, List<GameObject>>();

        // The dictionary is replaced rather than cleared, so the caller's field points to a fresh
        // map after each scan. Each scanned unit in myUnitGroup gets an entry listing the units of
        // otherUnitGroup its range touches (IsContactWithRangeAndUnit with 42f), even when that
        // list is empty.
        List<string> myUnitKeys = new List<string>(myUnitGroup.Keys);
        List<string> otherUnitKeys = new List<string>(otherUnitGroup.Keys);
        BattleUnit.BattleUnitType batlleUnitType = BattleUnit.BattleUnitType.None;
        for (int i = 0; i < myUnitGroup.Count; i++)
        {
            if (batlleUnitType == BattleUnit.BattleUnitType.None)
            {
                batlleUnitType = myUnitGroup[myUnitKeys[i]].GetComponent<BattleUnit>().UType;
            }

            // When exclusionHoldUnit is set, the held unit is skipped on both sides: it gets no
            // entry in clashedUnits and appears in no unit's list.
            if (exclusionHoldUnit && myUnitGroup[myUnitKeys[i]].Equals(holdUnit)) continue;

            string a = myUnitKeys[i];
            List<GameObject> unitBList = new List<GameObject>();

            for (int j = 0; j < otherUnitGroup.Count; j++)
            {
                string b = otherUnitKeys[j];
                // Every key of otherUnitGroup gets a targetMarks entry that defaults to false,
                // before the hold check, so even the held unit is seeded.
                if (!targetMarks.ContainsKey(b)) targetMarks[b] = false;

                if (exclusionHoldUnit && otherUnitGroup[b].Equals(holdUnit)) continue;
                if (IsContactWithRangeAndUnit(myUnitGroup[a], otherUnitGroup[b], 42f, targetMarkOn))
                {
                    unitBList.Add(otherUnitGroup[b]);
                }
            }
            clashedUnits.Add(myUnitGroup[a], unitBList);
            // Tactic contact is checked for each scanned unit, after its unit clashes are
            // recorded.
            IsContactWithRangeAndTactic(myUnitGroup[myUnitKeys[i]], 42f);
        }
    }

    // 移動可能なタイルを絞り込んで、最もプレイヤーのユニットに近づくタイルへルーチンさせます
    private IEnumerator MoveEnemy(GameObject go)
    {
        // Number of extra quarter turns tried at each stop. Together with the facing checked
        // before them, all four facings are tried.
        const int sampling = 3;
        // Caps the loop at 12 iterations; an iteration that finds no free tile still uses one up.
        const int movments = 12;
        // MonsterのGameObjectからTileのIDを取ってくる
        int tid = int.Parse(go.transform.parent.tag.Split('_')[1]);
        // 消費移動済みの場所になるTileのID
        List<int> tmpTileIds = new List<int>();
        // 味方または戦術防衛種にくっついたら、移動を終了する判定
        bool breakTrigger = false;
        BattleUnit bu = go.GetComponent<BattleUnit>();

        // A fresh scan, so that CheckLinkedUnits sees current clashes before the first step.
        ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, false, false);
        int k = 0;
        while (k < movments)
        {
            if (breakTrigger) break;
            // Already in contact at the current facing: stop without rotating.
            if (CheckLinkedUnits(go))
            {
                breakTrigger = true;
                break;
            }
            for (int i = 0; i < sampling; i++)
            {
                RotateAttackRange(go, 0f, 0f, -90f);
                //check whether it attack and enemy units
                ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, false, false);
                // Each rotation is followed by a scan, so this check sees the new facing. The stop
                // also triggers when tactics are on and this unit's id is listed in
                // tacticBattleEnemyUnitIds.
                if (CheckLinkedUnits(go) || TacticNum > 0 && tacticBattleEnemyUnitIds.Contains(bu.BattleUnitId))
                {
                    breakTrigger = true;
                    break;
                }
            }
            if (breakTrigger) break;


            // next tile
            // moved tileを除いて一番近いpartyunitに近づくtile
            int nextTid = GetNextTileId(tid, tmpTileIds);
            // A result of 0 means no candidate, so the unit stays put for this iteration.
            if (nextTid != 0)
            {
                // Before the move, the old grid cell shows a copy of the unit's sprite, taken from
                // under UnitBase, and both of its images are enabled.
                GameObject parentTile = GameObject.FindGameObjectWithTag(GetGridName(tid));
                GameObject childTile = GameObjectUtility.FindChild(parentTile);
                childTile.GetComponent<Image>().sprite = 
                    GameObjectUtility.FindChild (gameObjUnit, GameObjectUtility.FindChild("UnitBase", go)).GetComponent<Image>().sprite;
                parentTile.GetComponent<Image>().enabled = true;
                childTile.GetComponent<Image>().enabled = true;
                // replace tile
                ReplaceTile(tid, nextTid);
                // After ReplaceTile the tag T_<tid> belongs to the tile object now back at the old
                // position, so DisableShadow acts on the vacated cell.
                StartCoroutine(DisableShadow(("T_" + tid)));
                // Tiles already left are excluded from later choices, so within one call the enemy
                // never returns to a tile it has left.
                tmpTileIds.Add(tid);

                tid = nextTid;

                GameObject unitBase = GameObjectUtility.FindChild("UnitBase", go);
                // UnitBase is put back at its parent's origin after the tile swap.
                unitBase.transform.localPosition = Vector3.zero;

                // This scan skips holdUnit on both sides.
                ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, true, false);
            }
            yield return WaitFrame(5);

            k += 1;
        }
        yield return null;
    }

    // 味方ユニットのについているタイル番号を配列にして返します
    private int[] GetPartyUnitTileIds()
    {
        // The order follows partyUnits.Values. Each id is the number after '_' in the parent
        // tile's tag, so "T_12" gives 12.
        int[] result = new int[partyUnits.Count];
        int i = 0;
        foreach (var partyUnit in partyUnits.Values)
        {
            int tid = int.Parse(partyUnit.transform.parent.tag.Split('_')[1]);
            result[i] = tid;
            i += 1;
        }
        return result;
    }
    private int GetNextTileId(int tid, List<int> tmpTileIds)
    {
        // 移動先の候補conditionalTileIds
        List<int> conditionalTileIds = CheckNextTile(GameObject.FindGameObjectWithTag("T_" + tid));
        // partyUnitsの存在座標
        int[] partyUnitTileIds = GetPartyUnitTileIds();

        // 初期化
        int tmpDistance = 0;
        int tmpTileId = 0;

        // 移動先の候補conditionalTileIdsがどの程度partyUnitsとの距離が近づくか算出して、一番近づく候補を取得して応答
        ShuffleTileId(ref conditionalTileIds);
        foreach (int tileId in conditionalTileIds)
        {
            if (tmpTileIds.Contains(tileId)) continue;
            // Distance is the gap between row-major indices, not grid steps: with party units on
            // tiles 7 and 20, candidate 12 scores min(5, 8) = 5. Min throws if partyUnits is
            // empty.
            int distance = partyUnitTileIds.Select(c => Math.Abs(c - tileId)).Min();
            // A tmpDistance of 0 means no candidate chosen yet. Occupied tiles were already
            // filtered out by CheckNextTile, so no candidate can score 0. A tie keeps the earlier
            // candidate, and the shuffle makes that choice random.
            if (tmpDistance == 0 || tmpDistance > distance)
            {
                tmpDistance = distance;
                tmpTileId = tileId;
            }
        }
        // Returns 0 when there are no candidates or every candidate was already visited.
        return tmpTileId;
    }
    // list random sort
    // リストをシャッフルする
    private void ShuffleTileId(ref List<int> tileIds)
    {
        // Fisher–Yates shuffle: each position i, from the end down, swaps with a random j in 0..i.
        // Every order is equally likely if Rand is uniform.
        for (int i = tileIds.Count - 1; i >= 1; i--)
        {
            int j = GameUtils.Rand.Next(i + 1);
            int temp = tileIds[i];
            tileIds[i] = tileIds[j];
            tileIds[j] = temp;
        }
    }

    // Checking that unit is in tile and disabling tile which has unit
    // タイルの中にユニットいるかどうか(味方or敵ユニット)
    // return false --> unit is in
    // return true --> unit doesn't in
    private bool CheckUnitInTile(GameObject go)
    {
        // Returns false as soon as any child from FindChildren is tagged PartyUnit or EnemyUnit; a
        // tile with no such child counts as free.
        List<GameObject> parentTagGos = GameObjectUtility.FindChildren(go);
        for (int i = 0; i < parentTagGos.Count; i++)
        {
            if (parentTagGos[i].tag == "PartyUnit" || parentTagGos[i].tag == "EnemyUnit")
            {
                return false;
            }
        }
        return true;
    }

    // returns nextTiles
    // 次に動けるタイルの候補を返す
    private List<int> CheckNextTile(GameObject tile)
    {
        // Neighbours are index offsets on a grid tileWidthNum wide: ±1 for left and right,
        // ±tileWidthNum for up and down, and ±(tileWidthNum-1) and ±(tileWidthNum+1) for the
        // diagonals. With width 5, interior tile 12 offers 11, 13, 8, 7, 6, 16, 17 and 18, each
        // only if free.
        int tileId = int.Parse(tile.tag.Split('_')[1]);
        TileSide side = GetTileSide(tile);
        List<int> nextTiles = new List<int>();
        if (side == TileSide.None)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - 1)))) nextTiles.Add(tileId - 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + 1)))) nextTiles.Add(tileId + 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum - 1))))) nextTiles.Add(tileId - (tileWidthNum - 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum))))) nextTiles.Add(tileId - (tileWidthNum));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum + 1))))) nextTiles.Add(tileId - (tileWidthNum + 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum - 1))))) nextTiles.Add(tileId + (tileWidthNum - 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum))))) nextTiles.Add(tileId + (tileWidthNum));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum + 1))))) nextTiles.Add(tileId + (tileWidthNum + 1));
        }
        // Corner and edge cases leave out the offsets that would step off the grid or wrap into
        // another row. A corner keeps three neighbours and an edge keeps five.
        if (side == TileSide.TopLeft)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + 1)))) nextTiles.Add(tileId + 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum))))) nextTiles.Add(tileId + (tileWidthNum));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum + 1))))) nextTiles.Add(tileId + (tileWidthNum + 1));
        }
        if (side == TileSide.TopRight)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - 1)))) nextTiles.Add(tileId - 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum - 1))))) nextTiles.Add(tileId + (tileWidthNum - 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum))))) nextTiles.Add(tileId + (tileWidthNum));
        }
        if (side == TileSide.BottomLeft)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + 1)))) nextTiles.Add(tileId + 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum - 1))))) nextTiles.Add(tileId - (tileWidthNum - 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum))))) nextTiles.Add(tileId - (tileWidthNum));
        }
        if (side == TileSide.BottomRight)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - 1)))) nextTiles.Add(tileId - 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum))))) nextTiles.Add(tileId - (tileWidthNum));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum + 1))))) nextTiles.Add(tileId - (tileWidthNum + 1));
        }
        if (side == TileSide.Left)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + 1)))) nextTiles.Add(tileId + 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum - 1))))) nextTiles.Add(tileId - (tileWidthNum - 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum))))) nextTiles.Add(tileId - (tileWidthNum));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum))))) nextTiles.Add(tileId + (tileWidthNum));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum + 1))))) nextTiles.Add(tileId + (tileWidthNum + 1));
        }
        if (side == TileSide.Right)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - 1)))) nextTiles.Add(tileId - 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum))))) nextTiles.Add(tileId - (tileWidthNum));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum + 1))))) nextTiles.Add(tileId - (tileWidthNum + 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum - 1))))) nextTiles.Add(tileId + (tileWidthNum - 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum))))) nextTiles.Add(tileId + (tileWidthNum));
        }
        if (side == TileSide.Top)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - 1)))) nextTiles.Add(tileId - 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + 1)))) nextTiles.Add(tileId + 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum - 1))))) nextTiles.Add(tileId + (tileWidthNum - 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum))))) nextTiles.Add(tileId + (tileWidthNum));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + (tileWidthNum + 1))))) nextTiles.Add(tileId + (tileWidthNum + 1));
        }
        if (side == TileSide.Bottom)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - 1)))) nextTiles.Add(tileId - 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId + 1)))) nextTiles.Add(tileId + 1);
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum - 1))))) nextTiles.Add(tileId - (tileWidthNum - 1));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum))))) nextTiles.Add(tileId - (tileWidthNum));
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (tileId - (tileWidthNum + 1))))) nextTiles.Add(tileId - (tileWidthNum + 1));
        }
        return nextTiles;
    }

    // returns tileSide that unit is on
    // ユニットが乗っているタイル上の場所を返す
    private TileSide GetTileSide(GameObject unit)
    {
        // Corners are tested before edges, so they take precedence. With tileWidthNum 5 and
        // tileNum 25: 0, 4, 20 and 24 are corners, 1–3 are Top, 21–23 are Bottom, 10 is Left, 14
        // is Right and 12 is None.
        int tid = int.Parse(unit.tag.Split('_')[1]);
        if (tid == 0) return TileSide.TopLeft;
        if (tid == (tileWidthNum - 1)) return TileSide.TopRight;
        if (tid == tileNum - (tileWidthNum)) return TileSide.BottomLeft;
        if (tid == tileNum - 1) return TileSide.BottomRight;
        if (tid > 0 && tid < tileWidthNum - 1) return TileSide.Top;
        if (tid > tileNum - tileWidthNum && tid < tileNum - 1) return TileSide.Bottom;
        else if ((tid % (tileWidthNum)) == 0) return TileSide.Left;
        if ((tid % (tileWidthNum)) == tileWidthNum - 1) return TileSide.Right;
        return TileSide.None;
    }

    // replace tags of tile
    // タイルのtagを入れ替える
    private void ReplaceTile(int prevTileId, int nextTileId)
    {
        // Looks both tiles up by their current "T_" tags, so the ids must be the tiles' present
        // indices.
        ReplaceTile(GameObject.FindGameObjectWithTag("T_" + prevTileId), GameObject.FindGameObjectWithTag("T_" + nextTileId));
    }
    // reset tags to tile
    // タイルタグを置き換えます
    private void ReplaceTile(GameObject prevTile, GameObject nextTile)
    {
        // Swaps position, name and tag between the two tile objects. The object carrying the unit
        // takes the other's index, and its children move with it. Both tiles end at the class's z.
        float	prevTileX = prevTile.transform.position.x;
        float  prevTileY = prevTile.transform.position.y;
        float  nextTileX = nextTile.transform.position.x;
        float  nextTileY = nextTile.transform.position.y;

        string	prevTileName = prevTile.name;
        string		prevTileTag = prevTile.tag;
        string		nextTileName = nextTile.name;
        string		nextTileTag = nextTile.tag;

        nextTile.transform.position = new Vector3(prevTileX, prevTileY, z);
        prevTile.transform.position = new Vector3(nextTileX, nextTileY, z);
        nextTile.name = prevTileName;
        nextTile.tag = prevTileTag;
        prevTile.name = nextTileName;
        prevTile.tag = nextTileTag;
    }

    // the number of turn is decreasing
    // 敵全ユニットのターン状況を減らす処理
    private void SubtractTurn()
    {
        // Counts each enemy down by one. A count that drops below 0 wraps to the unit's default
        // Turn. With a default of 3, 1 becomes 0, and 0 then becomes 3, so 0 is shown for one
        // turn.
        foreach (string k in enemyUnits.Keys)
        {
            int t = GetTurn(enemyUnits[k]);
            int turn = GetUnitTurn(enemyUnits[k]);
            t -= 1;
            if (t < 0) t = turn;
            SetTurn(enemyUnits[k], t);
        }
    }

    // set turn
    private void SetTurn(GameObject unit, int t)
    {
        // Writes the label and BattleUnit.Turn together. GetTurn reads the component and CheckTurn
        // reads the label, so setting only one would make them disagree.
        GameObject unitTurn = GetTurnObj(unit);
        unitTurn.GetComponent<Text>().text = t.ToString();
        BattleUnit bu = unit.GetComponent<BattleUnit>();
        bu.Turn = t;
    }

    // get turn
    private int GetTurn(GameObject unit)
    {
        return unit.GetComponent<BattleUnit>().Turn;
    }

    // get turn default
    private int GetUnitTurn(GameObject unit)
    {
        // The default comes from the unit data, not from the current countdown.
        return unit.GetComponent<BattleUnit>().Unit.Turn;
    }

    // get turn object
    private GameObject GetTurnObj(GameObject unit)
    {
        // Follows the path UnitBase/EnemyStatusCanvas/Turn under the unit, which is why these turn
        // helpers are used on enemy units.
        GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unit);
        GameObject unitCanvas = GameObjectUtility.FindChild("EnemyStatusCanvas", unitBase);
        return GameObjectUtility.FindChild("Turn", unitCanvas);
    }

    // check turn
    private int CheckTurn(GameObject unit)
    {
        GameObject unitCanvas = GameObjectUtility.FindChild("EnemyStatusCanvas", GameObjectUtility.FindChild("UnitBase", unit));
        GameObject unitTurn = GameObjectUtility.FindChild("Turn", unitCanvas);
        Text unitTurnText = unitTurn.GetComponent<Text>();
        // int.Parse throws if the label is not a plain integer.
        int turn = int.Parse(unitTurnText.text);
        return turn;
    }
}
