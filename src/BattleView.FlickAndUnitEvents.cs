/*
 * Handles dragging ("flicking") a held board tile across the battle grid, swapping it with the
 * tiles it touches, and the follow-up when the finger is released. Flick runs during the drag: it
 * moves the held tile toward the pointer, stops it short of enemies, and trades slot names and
 * tags with a touched tile, while holdPosX/holdPosY keep the grid slot the held tile currently
 * owns. Release starts UnitEventWrapper, which runs UnitEvent one at a time: a short tap on the
 * same tile rotates attack ranges, while the end of a drag snaps the tile home, rescans clashes
 * and awaits ControllEvent. AlignTiles then re-centres units and repairs duplicate or missing slot
 * tags. MoveEnemy walks an enemy tile, step by step, toward party tiles until it clashes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleView : View
{
    private void Flick()
    {
        if (Block || onSwitchMode || holdTile == null || isDoubleTap || CheckEventActivation() || isOutside) return;

        Vector3 vecMousePosition = Input.mousePosition;
        Vector3 vecScreenPoint;
        // The pointer is converted to world space at the board depth z so it can be compared with
        // tile transforms.
        vecScreenPoint = Camera.main.ScreenToWorldPoint(new Vector3(vecMousePosition.x, vecMousePosition.y, z));

        // Clamps the pointer to the grid's bounding box plus a 10-unit margin; the code takes
        // tilePositions[0] as the top-left corner and the last entry as the bottom-right. Example:
        // if tilePositions[0].y is 400, a pointer at y 450 is pulled back to 410.
        if (vecScreenPoint.y > tilePositions[0].y + 10f) vecScreenPoint.y = tilePositions[0].y + 10f;
        if (vecScreenPoint.y < tilePositions[tilePositions.Length - 1].y - 10f) vecScreenPoint.y = tilePositions[tilePositions.Length - 1].y - 10f;
        if (vecScreenPoint.x < tilePositions[0].x - 10f) vecScreenPoint.x = tilePositions[0].x - 10f;
        if (vecScreenPoint.x > tilePositions[tilePositions.Length - 1].x + 10f) vecScreenPoint.x = tilePositions[tilePositions.Length - 1].x + 10f;

        Vector2 p1 = new Vector2(holdTile.transform.position.x, holdTile.transform.position.y);
        Vector2 p2 = new Vector2(vecScreenPoint.x, vecScreenPoint.y);
        float d = Vector2.Distance(p2, p1);

        // The ray is cast from the tile toward the pointer over exactly distance d, so only
        // enemies lying between the two are hit.
        var direction = (p2 - p1).normalized;

        // After a release, the next drag first needs the pointer back within 30 units of the tile;
        // otherwise the drag is cut short, the time bar hidden and UnLockDoubleTap started instead
        // of moving the tile.
        if (isFlagAfterDoubleTap)
        {
            if (IsSamePosition(holdTile.transform.position, vecScreenPoint, 30f))//同じ位置
            {
                isFlagAfterDoubleTap = false;
            }
            else
            {
                isDuringFlick = true;
                HideTimeBar();
                if (!CheckEventActivation()) StartCoroutine(UnLockDoubleTap());
                return;
            }
        }

        // The shifted bit builds a layer mask, so only colliders on the enemy layer can be hit.
        RaycastHit2D hit = Physics2D.Raycast(p1, direction, d, 1 << Config.LAYER_ENEMY);

        if (isDuringFlick)
        {
            if (!isChangedSort)
            {
                isChangedSort = true;
            }

            // With an enemy in the way, the tile approaches on each axis only to 1.8
            // half-distances from the enemy's parent tile, and never past the pointer. Example:
            // tileHalfDistance 50, enemy at y 300, tile at y 100: 250 > 100, so y becomes 300 − 90
            // = 210; with the pointer at y 180, y drops to 180.
            if (hit)
            {

                Vector3 enemypos = hit.collider.gameObject.transform.parent.gameObject.transform.position;
                float y = holdTile.transform.position.y;
                float x = holdTile.transform.position.x;
                if (enemypos.y - tileHalfDistance > holdTile.transform.position.y)
                {
                    y = enemypos.y - tileHalfDistance * 1.8f;
                    if (y > vecScreenPoint.y)
                    {
                        y = vecScreenPoint.y;
                    }
                }
                if (enemypos.y + tileHalfDistance < holdTile.transform.position.y)
                {
                    y = enemypos.y + tileHalfDistance * 1.8f;
                    if (y < vecScreenPoint.y)
                    {
                        y = vecScreenPoint.y;
                    }
                }
                if (enemypos.x - tileHalfDistance > holdTile.transform.position.x)
                {
                    x = enemypos.x - tileHalfDistance * 1.8f;
                    if (x > vecScreenPoint.x)
                    {
                        x = vecScreenPoint.x;
                    }
                }
                if (enemypos.x + tileHalfDistance < holdTile.transform.position.x)
                {
                    x = enemypos.x + tileHalfDistance * 1.8f;
                    if (x < vecScreenPoint.x)
                    {
                        x = vecScreenPoint.x;
                    }
                }
                holdTile.transform.position = new Vector3(x, y, holdTile.transform.position.z);
            }

        }




        // Compares raw screen positions, not world ones, against touchPoint with a 15-pixel
        // tolerance; staying inside it past pressedTime counts as a long press.
        isSamePos = IsSamePosition(vecMousePosition, touchPoint, 15f);
        if (isSamePos && pressedTimer > pressedTime)
        {
            StopPressedTimer();//タイマー停止
            isLongPressed = true;
            Debug.Log("Long Pressed");
        }

        if (!isSamePos)
        {
            StopPressedTimer();//フリック継続時は長押しカウントは停止しておく
        }

        // Any movement beyond the tolerance starts a flick, which clears isLock so UnitEvent later
        // treats the release as a drag rather than a tap.
        if (!isSamePos)
        {
            isDuringFlick = true;
            isLock = !isDuringFlick;
            DisplayTimeBar();
        }

        // Without an enemy in the way the tile follows the pointer exactly; with one, the clamped
        // position set above is kept.
        if (!isSamePos && isDuringFlick)
        {
            if (hit) return;
            holdTile.transform.position = vecScreenPoint;
        }

        if (!isDuringFlick) return;

        bool isSwapedGridPosition = false;
        // The grid cell whose number matches the held tile's current slot shows the held unit's
        // sprite as a marker of that slot.
        GameObject holdGrid = GameObject.FindGameObjectWithTag(GetGridName(holdTile.name));
        GameObject gridImg = GameObjectUtility.FindChild(holdGrid);
        gridImg.GetComponent<Image>().sprite = GameObjectUtility.FindChild(gameObjUnit, holdUnitBase).GetComponent<Image>().sprite;
        holdGrid.GetComponent<Image>().enabled = true;
        gridImg.GetComponent<Image>().enabled = true;

        // B_ highlights are on only for the neighbours CheckNextTile returns and for the held
        // tile's own slot.
        List<int> nextTids = CheckNextTile(holdTile);//スワップ可能なタイル取得
        for (int i = 0; i < tileNum; i++)
        {
            bool okFlag = false;
            if (nextTids.Contains(i) || int.Parse(holdTile.tag.Split('_')[1]) == i) okFlag = true;
            GameObject t = GameObject.FindGameObjectWithTag("B_" + i);
            t.GetComponent<Image>().enabled = okFlag;

            GameObject next_tile = GameObject.FindGameObjectWithTag("T_" + i);
            if (next_tile == null) continue;
            if (holdTile.Equals(next_tile)) continue;//自分自信はスワップ出来ない
            // A swap is considered when either the held tile or the pointer is within 42 units of
            // another tile; the loop breaks at the first such tile, so at most one swap happens
            // per call, and an enemy tile blocks it outright.
            if (IsContactWithPosAndPos(holdTile.transform.position, next_tile.transform.position, 42f) || IsContactWithPosAndPos(vecScreenPoint, next_tile.transform.position, 42f))//マスに接していたら
            {
                if (IsEnemyInTile(next_tile))
                {
                    break;
                }

                // An occupied tile (party or tactic) gets a direct swap when it neighbours the
                // held tile by number, and a three-way rotation otherwise.
                if (IsPartyInTile(next_tile) || IsTacticInTile(next_tile))
                {
                    //ポジション入れ替え
                    if (IsAdjacentTile(holdTile, next_tile))
                    {
                        // Direct swap: the touched tile moves into the slot the held tile owns,
                        // the held slot becomes the touched tile's coordinates, and names and
                        // tags, which carry the slot number, are exchanged so "T_n" keeps meaning
                        // slot n.
                        float carryx = holdPosX;
                        float carryy = holdPosY;

                        holdPosX = next_tile.transform.position.x;
                        holdPosY = next_tile.transform.position.y;

                        string carryname = next_tile.name;
                        string carrytag = next_tile.tag;
                        next_tile.transform.position = new Vector3(carryx, carryy, z);
                        next_tile.name = holdTile.name;
                        next_tile.tag = holdTile.tag;
                        StartCoroutine(DisableShadow(next_tile.name));
                        holdTile.name = carryname;
                        holdTile.tag = carrytag;
                        isSwapedGridPosition = true;
                    }
                    else
                    {
                        // tmp is picked by where the held slot lies relative to the touched tile,
                        // with 10 units tolerance per axis. Example: held slot directly above it
                        // (x within 10) gives T_(i − tileWidthNum); held slot to its right on the
                        // same row gives T_(i + 1).
                        Vector3 pos = next_tile.transform.position;
                        float nextTileX = pos.x;
                        float nextTileY = pos.y;
                        GameObject tmp = null;
                        if (holdPosY > nextTileY + 10f && holdPosX < nextTileX + 10f && holdPosX > nextTileX - 10f)
                        {
                            tmp = GameObject.FindGameObjectWithTag("T_" + (i - tileWidthNum));
                        }
                        else if (holdPosY < nextTileY - 10f && holdPosX < nextTileX + 10f && holdPosX > nextTileX - 10f)
                        {
                            tmp = GameObject.FindGameObjectWithTag("T_" + (i + tileWidthNum));
                        }
                        else if (holdPosX > nextTileX + 10f && holdPosY > nextTileY + 10f)
                        {
                            tmp = GameObject.FindGameObjectWithTag("T_" + (i - (tileWidthNum - 1)));
                        }
                        else if (holdPosX > nextTileX + 10f && holdPosY < nextTileY - 10f)
                        {
                            tmp = GameObject.FindGameObjectWithTag("T_" + (i + (tileWidthNum + 1)));
                        }
                        else if (holdPosX > nextTileX + 10f && holdPosY < nextTileY + 10f && holdPosY > nextTileY - 10f)
                        {
                            tmp = GameObject.FindGameObjectWithTag("T_" + (i + 1));
                        }
                        else if (holdPosX < nextTileX - 10f && holdPosY > nextTileY + 10f)
                        {
                            tmp = GameObject.FindGameObjectWithTag("T_" + (i - (tileWidthNum + 1)));
                        }
                        else if (holdPosX < nextTileX - 10f && holdPosY < nextTileY - 10f)
                        {
                            tmp = GameObject.FindGameObjectWithTag("T_" + (i + (tileWidthNum - 1)));
                        }
                        else if (holdPosX < nextTileX - 10f && holdPosY < nextTileY + 10f && holdPosY > nextTileY - 10f)
                        {
                            tmp = GameObject.FindGameObjectWithTag("T_" + (i - 1));
                        }

                        // No rotation when tmp is missing or holds an enemy, or when the held slot
                        // already sits on the touched tile or on tmp (within 2 units), which keeps
                        // later calls from swapping the same tiles again.
                        if (tmp == null)
                        {
                            break;
                        }

                        if (IsEnemyInTile(tmp))
                        {
                            break;
                        }

                        if (IsContactWithPosAndPos(new Vector3(holdPosX, holdPosY, z), next_tile.transform.position, 2f))
                        {
                            break;
                        }

                        if (IsContactWithPosAndPos(new Vector3(holdPosX, holdPosY, z), new Vector3(tmp.transform.position.x, tmp.transform.position.y, z), 2f))
                        {
                            break;
                        }

                        // Three-way rotation: the held tile claims the touched slot, the touched
                        // tile moves to tmp's place and takes tmp's name and tag, tmp moves to the
                        // old held slot with the held tile's name and tag, and the held tile takes
                        // the touched tile's name and tag.
                        float tmpHoldPosX = holdPosX;
                        float tmpHoldPosY = holdPosY;
                        holdPosX = nextTileX;
                        holdPosY = nextTileY;
                        next_tile.transform.position = new Vector3(tmp.transform.position.x, tmp.transform.position.y, z);
                        string carryname = next_tile.name;
                        string carrytag = next_tile.tag;

                        tmp.transform.position = new Vector3(tmpHoldPosX, tmpHoldPosY, z);
                        next_tile.name = tmp.name;
                        next_tile.tag = tmp.tag;
                        tmp.name = holdTile.name;
                        tmp.tag = holdTile.tag;
                        StartCoroutine(DisableShadow(tmp.name));
                        holdTile.name = carryname;
                        holdTile.tag = carrytag;
                        isSwapedGridPosition = true;
                    }

                }
                else
                {
                    // Empty tile: the same direct swap as for a neighbour, unless the held slot
                    // already sits on this tile.
                    if (IsContactWithPosAndPos(new Vector3(holdPosX, holdPosY, z), next_tile.transform.position, 2f))
                    {
                        break;
                    }
                    float carryx = holdPosX;
                    float carryy = holdPosY;

                    holdPosX = next_tile.transform.position.x;
                    holdPosY = next_tile.transform.position.y;

                    string carryname = next_tile.name;
                    string carrytag = next_tile.tag;

                    next_tile.transform.position = new Vector3(carryx, carryy, z);
                    next_tile.name = holdTile.name;
                    next_tile.tag = holdTile.tag;
                    StartCoroutine(DisableShadow(next_tile.name));
                    holdTile.name = carryname;
                    holdTile.tag = carrytag;
                    isSwapedGridPosition = true;
                }

                break;
            }
        }

        // After any swap, units are snapped back to the centre of their possibly renamed parent
        // tiles.
        AlignTacticUnit();
        AlignPartyUnit();
        AlignEnemyUnit();

        // ScanBattleField(false) runs with holdTacticTileName already updated while
        // prevTacticTileName still holds the value from the previous call.
        holdTacticTileName = GameObjectUtility.FindParent(tacticUnit).name;
        ScanBattleField(false);
        prevTacticTileName = holdTacticTileName;
    }

    /// <summary>
    /// True only when the tile's party-unit child is the held unit itself; an empty tile or another
    /// party unit gives false.
    /// </summary>
    private bool IsHoldUnitInTile(GameObject tile)
    {
        var unitObj = GameObjectUtility.FindChild(gameObjPartyUnit, tile);
        if (unitObj == null || !unitObj.Equals(holdUnit))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True when a party unit is found under the tile via gameObjPartyUnit; Flick uses this
    /// together with IsTacticInTile to choose between swapping and moving into an empty tile.
    /// </summary>
    private bool IsPartyInTile(GameObject tile)
    {
        if (GameObjectUtility.FindChild(gameObjPartyUnit, tile) != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same occupancy test for the tactic unit, looked up by tacticUnit's name.
    /// </summary>
    private bool IsTacticInTile(GameObject tile)
    {
        if (GameObjectUtility.FindChild(tacticUnit.name, tile) != null)
        {
            return true;
        }

        return false;

    }

    /// <summary>
    /// Enemy occupancy; in Flick an enemy tile ends the swap loop with no swap.
    /// </summary>
    private bool IsEnemyInTile(GameObject tile)
    {
        if (GameObjectUtility.FindChild(gameObjEnemyUnit, tile) != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adjacency is judged only by tile numbers, through GetDirectionOfAdjacentTile.
    /// </summary>
    private bool IsAdjacentTile(GameObject tile1, GameObject tile2)
    {
        if (GetDirectionOfAdjacentTile(tile1, tile2) == Direction.None) return false;

        return true;
    }

    /// <summary>
    /// Maps the difference of tile numbers to a Direction, checked in order so the first match
    /// wins. Example with tileWidthNum 5: tiles 7 and 12 give Top, 7 and 11 TopRight, 7 and 13
    /// TopLeft, 7 and 8 Right. Only numbers are compared, not rows or positions.
    /// </summary>
    private Direction GetDirectionOfAdjacentTile(GameObject tile1, GameObject tile2)
    {
        int tileId1 = GetTileNumber(tile1.name);
        int tileId2 = GetTileNumber(tile2.name);

        if (tileId1 + 1 == tileId2) return Direction.Right;
        if (tileId1 - 1 == tileId2) return Direction.Left;

        if (tileId1 + tileWidthNum == tileId2) return Direction.Top;
        if (tileId1 - tileWidthNum == tileId2) return Direction.Bottom;

        if (tileId1 + (tileWidthNum - 1) == tileId2) return Direction.TopRight;
        if (tileId1 - (tileWidthNum - 1) == tileId2) return Direction.BottomLeft;

        if (tileId1 + (tileWidthNum + 1) == tileId2) return Direction.TopLeft;
        if (tileId1 - (tileWidthNum + 1) == tileId2) return Direction.BottomRight;

        return Direction.None;
    }

    /// <summary>
    /// Takes the number after the first underscore, so "T_12" gives 12; a name with no underscore
    /// throws IndexOutOfRangeException and a non-numeric part throws FormatException.
    /// </summary>
    private int GetTileNumber(string tilename)
    {
        return int.Parse(tilename.Split('_')[1]);
    }

    /// <summary>
    /// "T_7" gives "G_7": tile and grid objects share slot numbers.
    /// </summary>
    private string GetGridName(string tilename)
    {
        return string.Concat("G_", tilename.Split('_')[1]);
    }

    private string GetGridName(int tileId)
    {
        return string.Concat("G_", tileId);
    }

    /// <summary>
    /// Cycles the displayed range Party → Enemy → All → None → Party; any other value leaves it
    /// unchanged.
    /// </summary>
    private void SelectNextUnitTypeArea()
    {
        switch (selectedUnitType)
        {
            case BattleUnit.BattleUnitType.Party:
                SwitchRange(BattleUnit.BattleUnitType.Enemy);
                break;
            case BattleUnit.BattleUnitType.Enemy:
                SwitchRange(BattleUnit.BattleUnitType.All);
                break;
            case BattleUnit.BattleUnitType.All:
                SwitchRange(BattleUnit.BattleUnitType.None);
                break;
            case BattleUnit.BattleUnitType.None:
                SwitchRange(BattleUnit.BattleUnitType.Party);
                break;
        }
    }

    /// <summary>
    /// Even when Block is set, the flick counter, time bar and sort flag are reset; only an
    /// unblocked release arms the double-tap check in Flick and starts the unit event.
    /// </summary>
    private void Release()
    {
        if (CheckEventActivation() || isOutside) return;
        flickCount = 0;
        HideTimeBar();//時間ゲージを消す
        isChangedSort = false;

        if (Block)
        {
            return;
        }

        isFlagAfterDoubleTap = true;

        StartCoroutine(UnitEventWrapper());

    }


    /// <summary>
    /// Setting the local position to zero last centres the unit on its parent tile.
    /// </summary>
    private void AlignTacticUnit()
    {
        tacticUnit.transform.position = Vector3.zero;
        tacticUnit.GetComponent<RectTransform>().localPosition = Vector3.zero;
    }

    private void AlignPartyUnit()
    {
        foreach (GameObject partyUnit in partyUnits.Values)
        {
            partyUnit.transform.position = Vector3.zero;
            partyUnit.GetComponent<RectTransform>().localPosition = Vector3.zero;
        }
    }

    private void AlignEnemyUnit()
    {
        foreach (GameObject enemyUnit in enemyUnits.Values)
        {
            enemyUnit.transform.position = Vector3.zero;
            enemyUnit.GetComponent<RectTransform>().localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// For each slot number, the first object tagged T_i is snapped to tilePositions[i]; extra
    /// objects with the same tag are moved, in order, into slots that have no tile and renamed and
    /// retagged. Example: two T_3 tiles and no T_5 make the second T_3 tile become T_5 at
    /// tilePositions[5]. Any surplus in either list stays as it is.
    /// </summary>
    private void AlignTiles()
    {
        AlignPartyUnit();
        AlignEnemyUnit();
        AlignTacticUnit();

        List<int> vacantTileIds = new List<int>();
        List<GameObject> tmp = new List<GameObject>();
        for (int i = 0; i < tileNum; i++)
        {
            GameObject[] tiles = GameObject.FindGameObjectsWithTag("T_" + i);
            if (tiles != null && tiles.Length > 0)
            {
                for (int j = 0; j < tiles.Length; j++)
                {
                    if (j == 0)
                    {
                        tiles[j].transform.position = tilePositions[i];
                    }
                    else
                    {
                        tmp.Add(tiles[j]);
                    }
                }
            }
            else
            {
                vacantTileIds.Add(i);
            }
        }

        for (int i = 0; i < vacantTileIds.Count && i < tmp.Count; i++)
        {
            if (tmp[i] != null)
            {
                var tagString = $"T_{vacantTileIds[i]}";
                tmp[i].tag = tagString;
                tmp[i].name = tagString;
                tmp[i].transform.position = tilePositions[vacantTileIds[i]];
            }
        }
    }

    /// <summary>
    /// Enables or disables both the event system and the battle menu button together.
    /// </summary>
    private void ActivateMenuButton(bool active)
    {
        GameUtils.SetActivationOfEventSystem(active);
        btnBattleMenu.GetComponent<Button>().interactable = active;
    }

    /// <summary>
    /// Input is off for the whole run; UnitEventEnumerator keeps a single UnitEvent running, and a
    /// call made while one runs skips straight to AlignTiles and re-enabling input.
    /// </summary>
    private IEnumerator UnitEventWrapper()
    {
        ActivateMenuButton(false);
        if (UnitEventEnumerator == null)
        {
            UnitEventEnumerator = UnitEvent();
            yield return StartCoroutine(UnitEventEnumerator);
            UnitEventEnumerator = null;
        }
        AlignTiles();
        ActivateMenuButton(true);
    }


    /// <summary>
    /// Starts, for each party unit, the scale coroutine on its UnitBase child and floating "We Go!"
    /// text above it; neither is awaited.
    /// </summary>
    private void ScalePartyUnits()
    {
        foreach (var partyUnit in partyUnits.Values)
        {
            var tobj = GameObjectUtility.FindChild("UnitBase", partyUnit);
            StartCoroutine(
                ScaleObject(tobj, 0.3f));
            StartCoroutine(
                MoveUpDamage(partyUnit.transform.position, "We Go!", 0.8f, Color.yellow, Color.black, false));
        }
    }

    /// <summary>
    /// Two outcomes after a release: a tap (isLock stays true) may rotate ranges, snaps the tile
    /// home and stops after three frames; a drag sets Block, clears highlights and the hold,
    /// rescans clashes, awaits ControllEvent(true) and cleans up lines.
    /// </summary>
    private IEnumerator UnitEvent()
    {
        // In switch mode a release only cycles the displayed range.
        if (onSwitchMode)
        {
            SelectNextUnitTypeArea();
            yield break;
        }

        direction = Direction.None;

        StopPressedTimer();

        // A short tap on the same tile as before, with no long press and no flick, rotates the
        // attack ranges by −90° about z and rescans both sides; rotatedCount counts these
        // rotations.
        if (pressedTimer < pressedTime && !isLongPressed && prevHoldTile == holdTile && isLock && !isDuringFlick)
        {
            RotateAttackRange(0f, 0f, -90f);
            ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
            ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
            rotated = true;
            rotatedCount++;
        }

        isLock = !isDuringFlick;

        if (holdTile == null) yield break;

        // When a later tap lands on a different tile, ControllEvent(false) runs only if the count
        // is not a multiple of 4, since four −90° turns add up to 360° and leave the orientation
        // unchanged.
        if (rotated && isLock && prevHoldTile != holdTile)
        {
            if (rotatedCount % 4 != 0)
            {
                yield return StartCoroutine(ControllEvent(false));
                rotated = false;
            }
            rotatedCount = 0;
        }

        // The held tile snaps to the slot position named by its current name, which Flick may have
        // changed through swaps.
        holdTile.transform.position = tilePositions[int.Parse(holdTile.name.Split('_')[1])];
        prevHoldTile = holdTile;

        // Waits three frames before deciding; a tap ends here.
        yield return StartCoroutine(WaitFrame(3));

        if (isLock) yield break;

        // From here Flick ignores input and Release starts no new event.
        Block = true;

        UnSelectTile(holdTile);
        ClearHoldTile();

        // Turns off all B_ neighbour highlights shown during the drag.
        for (int i = 0; i < tileNum; i++)
        {
            GameObject.FindGameObjectWithTag("B_" + i).GetComponent<Image>().enabled = false;
        }

        ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
        // With exactly one party unit, its range gets the linked sprite.
        if (partyUnits.Count == 1)
        {
            foreach (var key in partyUnits.Keys)
            {
                SelectAttackRangeSprite(partyUnits[key], "Sprites/" + linkedPartyTile, linkedPartyTile);
            }
        }
        rotated = false;
        yield return StartCoroutine(ControllEvent(true));

        if (TacticNum > 0)
        {

            GameObjectUtility.FindChild("Blank", tacticUnit).SetActive(false);
        }

        // Only inactive Line children are destroyed; active ones stay.
        RemoveLinesOfUnitGroup(enemyUnits);
        RemoveLinesOfUnitGroup(partyUnits);

        SwitchRange(BattleUnit.BattleUnitType.All);

        if (!battleEnd)
        {
            ScalePartyUnits();
        }

        yield return null;

    }

    /// <summary>
    /// Looks in each unit's parent tile for Line-tagged children and destroys those that are
    /// inactive.
    /// </summary>
    private void RemoveLinesOfUnitGroup(Dictionary<string, GameObject> units)
    {
        foreach (var uid in units.Keys)
        {
            List<GameObject> tmps = GameObjectUtility.FindChildrenWithTag("Line", units[uid].transform.parent.gameObject);
            for (int i = 0; i < tmps.Count; i++)
            {
                if (!tmps[i].activeSelf) GameObjectUtility.Destroy(tmps[i]);
            }
        }
    }

    /// <summary>
    /// Hides, without destroying, active lines whose names start with "tactic_" in the tiles of the
    /// given units.
    /// </summary>
    private void RemoveTacticLinesOfUnitGroup(Dictionary<string, GameObject> units)
    {
        foreach (var uid in units.Keys)
        {
            List<GameObject> tmps = GameObjectUtility.FindChildrenWithTag("Line", units[uid].transform.parent.gameObject);
            for (int i = 0; i < tmps.Count; i++)
            {
                if (tmps[i].activeSelf && tmps[i].name.StartsWith("tactic_")) tmps[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sets the sorting layer on every Line-tagged object; each must carry a LineRenderer, since
    /// the component is used without a check.
    /// </summary>
    private void ChangeLinesLayer(string sortingLayerName)
    {
        GameObject[] lines = GameObject.FindGameObjectsWithTag("Line");

        if (lines == null) return;

        for (int i = 0; i < lines.Length; i++)
        {
            var lineRenderer = lines[i].GetComponent<LineRenderer>();
            lineRenderer.sortingLayerName = sortingLayerName;
        }
    }

    /// <summary>
    /// The grid marker is turned off before holdTile is cleared, because the grid is found from the
    /// tile's name.
    /// </summary>
    private void ClearHoldTile()
    {
        isDuringFlick = false;

        if (holdTimeBar != null)
        {
            holdTimeBar.SetActive(false);
        }

        if (holdTile != null)
        {
            GameObject holdGrid = GameObject.FindGameObjectWithTag(GetGridName(holdTile.name));
            holdGrid.GetComponent<Image>().enabled = false;

            GameObject gridImg = GameObjectUtility.FindChild(holdGrid);
            gridImg.GetComponent<Image>().enabled = false;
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

    /// <summary>
    /// True when go clashes, or when any enemy linked to it by GetLinkedUnitsWithClash clashes (a
    /// double clash); it reads clashedEnemyUnits, so a scan must run first.
    /// </summary>
    private bool CheckLinkedUnits(GameObject go)
    {
        // ダブルクラッシュに対応
        clashedEnemyUnits.TryGetValue(go, out var clashes);

        var pn2em = GetLinkedUnitsWithClash(clashedEnemyUnits, enemyUnits, false);

        pn2em.TryGetValue(go, out var linkedEnemyUnits);
        bool hasDoubleClash = false;
        for (int i = 0; i < linkedEnemyUnits.Count; i++)
        {
            clashedEnemyUnits.TryGetValue(linkedEnemyUnits[i], out var cls);
            if (cls != null && cls.Count > 0)
            {
                hasDoubleClash = true;
                break;
            }
        }

        if ((clashes != null && clashes.Count > 0) || hasDoubleClash) return true;

        return false;
    }

    /// <summary>
    /// Replaces the caller's dictionary with a fresh one mapping each unit of myUnitGroup to the
    /// otherUnitGroup units within 42 units of its range. With exclusionHoldUnit, holdUnit is
    /// skipped on both sides and gets no key. Each other-side key gets a false targetMarks entry if
    /// it has none, even when skipped.
    /// </summary>
    private void ScanBattleField(Dictionary<string, GameObject> myUnitGroup, Dictionary<string, GameObject> otherUnitGroup, ref Dictionary<GameObject, List<GameObject>> clashedUnits, bool exclusionHoldUnit = false, bool targetMarkOn = false)
    {
        clashedUnits = new Dictionary<GameObject, List<GameObject>>();

        List<string> primaryList = new List<string>(myUnitGroup.Keys);
        List<string> secondaryList = new List<string>(otherUnitGroup.Keys);

        var btype = BattleUnit.BattleUnitType.None;

        for (int n = 0; n < myUnitGroup.Count; n++)
        {
            if (btype == BattleUnit.BattleUnitType.None)
            {
                btype = myUnitGroup[primaryList[n]].GetComponent<BattleUnit>().UType;
            }
            if (exclusionHoldUnit && myUnitGroup[primaryList[n]].Equals(holdUnit))
            {
                continue;
            }

            string key = primaryList[n];

            List<GameObject> clashedUnitList = new List<GameObject>();

            for (int m = 0; m < otherUnitGroup.Count; m++)
            {

                string targetKey = secondaryList[m];

                if (!targetMarks.ContainsKey(targetKey)) targetMarks[targetKey] = false;

                if (exclusionHoldUnit && otherUnitGroup[targetKey].Equals(holdUnit))
                {
                    continue;
                }

                if (IsContactWithRangeAndUnit(myUnitGroup[key], otherUnitGroup[targetKey], 42f, targetMarkOn))
                {
                    clashedUnitList.Add(otherUnitGroup[targetKey]);
                }

            }
            clashedUnits.Add(myUnitGroup[key], clashedUnitList);

            // Tactic contact is checked for each scanned unit with the same 42-unit tolerance.
            IsContactWithRangeAndTactic(myUnitGroup[primaryList[n]], 42f);
        }
    }

    /// <summary>
    /// Moves an enemy tile at most 12 steps. Each step stops on a clash; otherwise it tries up to
    /// three −90° turns, rescanning after each and stopping on a clash or when the unit is in a
    /// tactic battle, then steps to a neighbour. Visited tiles are recorded so it does not step
    /// back, and each step waits five frames.
    /// </summary>
    private IEnumerator MoveEnemy(GameObject go)
    {
        int tid = int.Parse(go.transform.parent.tag.Split('_')[1]);
        List<int> tmpTileIds = new List<int>();

        bool linkFlag = false;

        BattleUnit bu = go.GetComponent<BattleUnit>();

        // 移動前の敵味方の位置での交戦状態を確認しておく
        ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, false, false);

        for (int pc = 0; pc < 12; pc++)
        {
            if (linkFlag) break;

            if (CheckLinkedUnits(go))
            {
                linkFlag = true;
                break;
            }

            for (int rc = 0; rc < 3; rc++)
            {
                RotateAttackRange(go, 0f, 0f, -90f);
                ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, false, false);
                //敵が攻撃範囲に入ったらストップ

                if (CheckLinkedUnits(go) || (TacticNum > 0 && tacticBattleEnemyUnitIds.Contains(bu.BattleUnitId)))
                {
                    linkFlag = true;
                    break;
                }

            }

            if (linkFlag) break;

            // 次のマスを窺う
            int nextTid = GetNextTileId(tid, tmpTileIds);

            // A result of 0 is taken as "no unvisited neighbour"; the enemy stays put and only
            // turns on the next step.
            if (nextTid != 0)
            {
                // Leaves the enemy's sprite on the grid cell of the tile it leaves, as Flick does
                // for the held tile.
                var holdGrid = GameObject.FindGameObjectWithTag(GetGridName(tid));
                var gridImg = GameObjectUtility.FindChild(holdGrid);
                gridImg.GetComponent<Image>().sprite = GameObjectUtility.FindChild(gameObjUnit, GameObjectUtility.FindChild("UnitBase", go)).GetComponent<Image>().sprite;
                holdGrid.GetComponent<Image>().enabled = true;
                gridImg.GetComponent<Image>().enabled = true;

                ReplaceTile(tid, nextTid);

                StartCoroutine(DisableShadow($"T_{tid}"));

                tmpTileIds.Add(tid);

                tid = nextTid;


                // UnitBase is re-centred after ReplaceTile, and the rescan excludes holdUnit.
                GameObject unitBase = GameObjectUtility.FindChild("UnitBase", go);
                unitBase.transform.localPosition = Vector3.zero;
                ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, true, false);

            }

            yield return WaitFrame(5);
        }
        yield return null;
    }

    /// <summary>
    /// Slot numbers of party units, read from their parent tiles' tags in dictionary order.
    /// </summary>
    private int[] GetPartyUnitTileIds()
    {
        int[] tids = new int[partyUnits.Count];
        int i = 0;
        foreach (GameObject partyUnit in partyUnits.Values)
        {
            int tid = int.Parse(partyUnit.transform.parent.tag.Split('_')[1]);
            tids[i] = tid;
            i++;
        }
        return tids;
    }

    /// <summary>
    /// Picks the unvisited neighbour whose slot number is nearest to any party unit's slot number.
    /// Only a strictly smaller difference replaces the choice, so shuffling first breaks ties at
    /// random. Example: party slots {3, 10} and candidates {6, 8} give differences 3 and 2, so 8 is
    /// picked. Returns 0 when no candidate is left. At least one party unit is needed, because Min
    /// on an empty array throws.
    /// </summary>
    private int GetNextTileId(int tid, List<int> tmpTileIds)
    {
        List<int> nextTileIds = CheckNextTile(GameObject.FindGameObjectWithTag($"T_{tid}"));
        int[] partyUnitTileIds = GetPartyUnitTileIds();

        int minDiff = 0;
        int nextTileId = 0;

        ShuffleTileId(ref nextTileIds);

        foreach (var tileId in nextTileIds)
        {
            if (tmpTileIds.Contains(tileId)) continue;
            int tmpMinDiff = partyUnitTileIds.Min(c => Math.Abs(c - tileId));
            if (minDiff == 0 || minDiff > tmpMinDiff)
            {
                minDiff = tmpMinDiff;
                nextTileId = tileId;
            }
        }

        return nextTileId;
    }



}
