/*
 * Lets the player drag a held tile across the tutorial battle grid, pushes other tiles out of its
 * way, and then checks each tutorial stage's goal when the finger lifts. Tiles are found by the
 * tags "T_n", their landing shadows by "G_n" and their borders by "B_n". A swap exchanges
 * positions, names and tags, so each tag number keeps matching a grid slot. holdPosX/holdPosY
 * record the slot the held tile will settle into, while the tile itself follows the pointer.
 * Release either advances the Training stage or swaps a wrongly placed tile back. Block,
 * isDuringFlick, isFlagAfterDoubleTap and the stored enumerators decide which work may start, and
 * AlignTiles snaps every tile back to tilePositions afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class BattleTrainingView : View
{
    #region チュートリアルシャドウ表示機能
    /// <summary>
    /// Fades the shadow grid for the tile number in holdTileName, together with the child that
    /// GameObjectUtility.FindChild returns for it, over 0.25 seconds. It then hides both and resets
    /// their colours, so the next time Flick enables them they start at 0.46 alpha and white.
    /// </summary>
    IEnumerator DisableShadow(string holdTileName)
    {

        // GetGridName keeps the text after the first '_' of the name, so a tile named "T_5"
        // selects the grid tagged "G_5".
        GameObject parent = GameObject.FindGameObjectWithTag(GetGridName(holdTileName));

        GameObject child = GameObjectUtility.FindChild(parent);

        float fadeTime = 0.25f;

        float currentRemainTime = fadeTime;

        // 色を取得
        Color parentColor = parent.GetComponent<Image>().color;
        Color childColor = child.GetComponent<Image>().color;
        // The loop ends once the remaining time reaches zero or below; the ratio alpha = remaining
        // / 0.25 falls from 1 toward 0 as frames pass.
        while (currentRemainTime > 0)
        {
            currentRemainTime -= Time.deltaTime;

            float alpha = currentRemainTime / fadeTime;

            // Alpha is only ever lowered. A parent at 0.46 keeps that value until the ratio drops
            // below it, which happens after about 0.135 seconds (remaining under 0.115).
            if (parentColor.a > alpha)
            {
                parentColor.a = alpha;

                parent.GetComponent<Image>().color = parentColor;
            }

            if (childColor.a > alpha)
            {
                childColor.a = alpha;

                child.GetComponent<Image>().color = childColor;
            }

            // Yields once per frame, so the fade is spread over frames by Time.deltaTime.
            yield return null;
        }

        // The images are disabled before their colours are restored, so the reset values never
        // show until Flick enables the grid again.
        parent.GetComponent<Image>().enabled = false;
        child.GetComponent<Image>().enabled = false;

        parentColor.a = 0.46f;

        parent.GetComponent<Image>().color = parentColor;
        child.GetComponent<Image>().color = Color.white;

        yield break;
    }
    #endregion

    /* ---------------
     * フリック処理
     * ---------------
     */
    #region フリック処理
    IEnumerator UnLockHoldUnit()
    {

        // Block is the re-entry guard. While one unlock is running, a second call ends at once,
        // and Flick and Release also return early.
        if (Block)
        {
            yield break;
        }

        Block = true;

        // 表示しない
        isOutside = false;

        // グリッドの枠を無効化
        for (int id = 0; id < tileNum; id++)
        {
            // Hides every border "B_0" to "B_(tileNum-1)", including the ones Flick switched on
            // around the candidate tiles.
            GameObject.FindGameObjectWithTag("B_" + id).GetComponent<Image>().enabled = false;
        }

        // 操作を制限
        GameUtils.SetActivationOfEventSystem(false);
        // The event system and the menu button stay disabled until ActivateMenuButton(true) below,
        // so no new touch can start while UnitEvent runs.
        btnBattleMenu.GetComponent<Button>().interactable = false;

        // The stored enumerator stops a second UnitEvent from starting. If one is already running,
        // this call skips waiting for it and goes straight to realigning.
        if (UnitEventEnumerator == null)
        {
            // イベントを確認してメソッドを実行する
            UnitEventEnumerator = UnitEvent();

            yield return StartCoroutine(UnitEventEnumerator);

            // Cleared after completion, so the next unlock or release can start UnitEvent again.
            UnitEventEnumerator = null;
        }

        // グリッドを揃え直す
        AlignTiles();

        // Turns back on the input that was disabled above, after AlignTiles has put the tiles back
        // on their slots.
        ActivateMenuButton(true);

        // ダブルタップ後のタッチ関連処理が完了
        isFlagAfterDoubleTap = false;

        // Block is released last, so Flick and Release stay ignored until the grid has been
        // realigned.
        Block = false;

        yield return null;
    }
    IEnumerator UnLockDoubleTap()
    {
        // Does nothing while CheckEventActivation() reports true.
        if (CheckEventActivation())
        {
            yield break;
        }

        // The stored enumerator keeps at most one UnLockHoldUnit started from this path at a time;
        // it is cleared once that run finishes.
        if (UnLockHoldUnitEnumerator == null)
        {
            UnLockHoldUnitEnumerator = UnLockHoldUnit();

            yield return StartCoroutine(UnLockHoldUnitEnumerator);

            UnLockHoldUnitEnumerator = null;
        }
    }
    void Flick()
    {
        // During a double tap outside the END and TALK stages, CheckPosition(-1) checks all four
        // party slots, since no index equals -1, and swaps back any unit that is out of place. The
        // guard below then returns, because isDoubleTap is still set.
        if (isDoubleTap && training != Training.END && training != Training.TALK)
        {
            CheckPosition(-1);
        }

        if (Block || onSwitchMode || holdTile == null || isDoubleTap || CheckEventActivation() || isOutside || training == Training.NONE || training == Training.ROTATE2 || training == Training.ROTATE3 || training == Training.TALK)
        {
            return;
        }

        //変換処理
        Vector3 screenPoint = Input.mousePosition;
        // z is used as the depth for ScreenToWorldPoint and for every tile position rebuilt below.
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, z));

        // Keeps the pointer inside the grid plus a 10-unit margin. tilePositions[0] is read as the
        // top-left slot and the last entry as the bottom-right slot. For example, with
        // tilePositions[0].y = 300, a pointer at y = 500 becomes 310.
        if (mousePos.y > tilePositions[0].y + 10f)
        {
            mousePos.y = tilePositions[0].y + 10f;
        }
        if (mousePos.y < tilePositions[tilePositions.Length - 1].y - 10f)
        {
            mousePos.y = tilePositions[tilePositions.Length - 1].y - 10f;
        }
        if (mousePos.x < tilePositions[0].x - 10f)
        {
            mousePos.x = tilePositions[0].x - 10f;
        }
        if (mousePos.x > tilePositions[tilePositions.Length - 1].x + 10f)
        {
            mousePos.x = tilePositions[tilePositions.Length - 1].x + 10f;
        }

        //ベクトルを算出
        Vector2 point1 = new Vector2(holdTile.transform.position.x, holdTile.transform.position.y);
        Vector2 point2 = new Vector2(mousePos.x, mousePos.y);
        // The distance and direction from the held tile's centre to the clamped pointer set the
        // length and heading of the enemy raycast below.
        float distance = Vector2.Distance(point2, point1);
        Vector2 vector = (point2 - point1).normalized;

        // After a double tap, a pointer still within 30 units of the held tile just clears the
        // flag and lets the flick continue. Any farther move ends the hold instead: the flick flag
        // is set, the time bar is hidden, the unlock coroutine starts, and this frame stops.
        if (isFlagAfterDoubleTap)
        {
            // ダブルタップした場所に元の位置を戻す
            if (IsSamePosition(holdTile.transform.position, mousePos, 30))
            {
                isFlagAfterDoubleTap = false;
            }
            else
            {
                isDuringFlick = true;
                HideTimeBar();

                if (!CheckEventActivation())
                {
                    StartCoroutine(UnLockDoubleTap());
                }

                return;
            }
        }

        /* --------------
         * (基)敵の検出
         * -------------- 
         */
        RaycastHit2D hit2d = Physics2D.Raycast(point1, vector, distance, 1 << Config.LAYER_ENEMY);

        /* ---------------------------------------------------------------------------------------------------
         * (基)敵に重ならないように、ホールドしているタイルの位置を補正する
         * ---------------------------------------------------------------------------------------------------
         */
        if (isDuringFlick)
        {
            // isChangedSort is set on the first flicking frame and cleared again in Release.
            if (!isChangedSort)
            {
                isChangedSort = true;
            }
            
            // The raycast only tests the Config.LAYER_ENEMY layer, so a hit means an enemy lies
            // between the held tile and the pointer. On each axis where the held tile sits more
            // than tileHalfDistance from the enemy, it is placed 1.8 × tileHalfDistance away on
            // its own side, but never beyond the pointer. Example: enemy y = 100, tileHalfDistance
            // = 40, tile below gives posY = 28; with the pointer at y = 10, posY becomes 10.
            if (hit2d)
            {
                /* ヒットした敵が持つUIタイルの位置 */
                Transform enemyTileTransform = hit2d.collider.gameObject.transform.parent.gameObject.transform;
                Vector3 enemyTilePos = enemyTileTransform.gameObject.transform.position;

                /* ホールドしているUIタイルの位置 */
                float posY = holdTile.transform.position.y;
                float posX = holdTile.transform.position.x;

                if (enemyTilePos.y - tileHalfDistance > holdTile.transform.position.y)
                {
                    posY = enemyTilePos.y - tileHalfDistance * 1.8f;

                    if (posY > mousePos.y)
                        posY = mousePos.y;
                }

                if (enemyTilePos.y + tileHalfDistance < holdTile.transform.position.y)
                {
                    posY = enemyTilePos.y + tileHalfDistance * 1.8f;

                    if (posY < mousePos.y)
                        posY = mousePos.y;
                }

                if (enemyTilePos.x - tileHalfDistance > holdTile.transform.position.x)
                {
                    posX = enemyTilePos.x - tileHalfDistance * 1.8f;

                    if (posX > mousePos.x)
                        posX = mousePos.x;
                }

                if (enemyTilePos.x + tileHalfDistance < holdTile.transform.position.x)
                {
                    posX = enemyTilePos.x + tileHalfDistance * 1.8f;

                    if (posX < mousePos.x)
                        posX = mousePos.x;
                }

                holdTile.transform.position = new Vector3(posX, posY, holdTile.transform.position.z);
            }
        }

        // 押しっぱなしでないことを判定

        // 初期のタッチ判定
        isSamePos = IsSamePosition(screenPoint, touchPoint, 15f);

        // Compares the screen pointer with touchPoint within 15 pixels. A press that has not moved
        // and has lasted longer than pressedTime is flagged as a long press, and its timer is
        // stopped.
        if (isSamePos && pressedTimer > pressedTime)
        {
            StopPressedTimer();

            isLongPressed = true;

            Debug.Log("Long Pressed");
        }

        // Any movement stops the press timer, so a long press can only be detected before the
        // first move.
        if (isSamePos == false)
        {
            StopPressedTimer();
        }


        // 初期のタッチ判定から得た結果の利用
        if (isSamePos == false)		//動いてる時
        {
            isDuringFlick = true;        //フリック中フラグをONにする
            // isLock always ends up false here, because isDuringFlick was just set to true.
            isLock = !isDuringFlick;
                        
            // The time bar stays hidden during the FLICK and FLICK2 tutorial stages.
            if( training != Training.FLICK && training != Training.FLICK2 )
            {
                DisplayTimeBar();
            }
        }

        // ホールドしているタイルの移動処理
        if (isSamePos == false && isDuringFlick)
        {
            /* -----------
             * (基)敵の検出
             * -----------
             */
            if( hit2d)
            {
                // When an enemy is in the way, the frame ends with the stand-off position set
                // above. Swap detection and unit alignment are skipped until the path is clear.
                return;
            }

            // The held tile follows the clamped pointer directly, not its settle slot, which is
            // tracked separately in holdPosX/holdPosY.
            holdTile.transform.position = mousePos;
        }

        // Until the pointer has moved since the touch, nothing below runs.
        if (isDuringFlick == false)
        {
            return;
        }

        GameObject grid = GameObject.FindGameObjectWithTag(GetGridName(holdTile.name));
        GameObject gridChild = GameObjectUtility.FindChild(grid);

        // The shadow grid for the held tile's current number shows the held unit's sprite, marking
        // where the tile will land. DisableShadow fades it out once a swap changes that number.
        gridChild.GetComponent<Image>().sprite = GameObjectUtility.FindChild(gameObjUnit, holdUnitBase).GetComponent<Image>().sprite;

        grid.GetComponent<Image>().enabled = true;
        gridChild.GetComponent<Image>().enabled = true;

        // 次のタイルの枠を表示する
        List<int> nextTileNumberList = CheckNextTile(holdTile);
        
        // One pass over every tile number does two jobs. It shows a border for numbers returned by
        // CheckNextTile and for the held tile's own tag number, and hides the rest. It also looks
        // for the first other tile that the held tile or the pointer touches within 42 units.
        // Every path that reaches such a tile ends with break, so at most one swap happens per
        // call.
        for (int nextTileNumber = 0; nextTileNumber < tileNum; ++nextTileNumber)
        {
            bool isShoutSquare = false;

            if (nextTileNumberList.Contains(nextTileNumber) 
                || GetTileNumber(holdTile.tag) == nextTileNumber)
            {
                isShoutSquare = true;
            }

            GameObject.FindGameObjectWithTag("B_" + nextTileNumber).GetComponent<Image>().enabled = isShoutSquare;

            /* -------------
             * 次タイル判定
             * -------------
             */
            GameObject nextTile = GameObject.FindGameObjectWithTag("T_" + nextTileNumber.ToString());

            // Numbers with no tile carrying the tag "T_n" are skipped.
            if (nextTile == null)
            {
                continue;
            }

            if (holdTile.Equals(nextTile))
            {
                continue;
            }

            // ホールドしているタイルの位置、またはタッチしている位置が次のタイルに接しているか
            if (IsContactWithPosAndPos(holdTile.transform.position, nextTile.transform.position, 42f)
                || IsContactWithPosAndPos(mousePos, nextTile.transform.position, 42f))
            {
                // 次のタイルに敵ユニットが居る場合は入れ替えない
                if (IsEnemyInTile(nextTile))
                {
                    // A touched tile that holds an enemy stops the whole scan, not just this
                    // candidate, so no swap happens this frame.
                    break;
                }

                // A touched tile that holds a party unit or the tactic unit is swapped directly
                // when the tile numbers are adjacent, and through a third tile otherwise. A
                // touched tile with neither goes to the plain swap further below.
                if (IsPartyInTile(nextTile) || IsTacticInTile(nextTile))
                {
                    // 隣同士はただ入れ替える処理を実行する
                    // holdTileとnextTileの位置情報と名前とタグを交換する

                    if (IsAdjacentTile(holdTile, nextTile))
                    {
                        // Direct swap. The touched tile moves into the held tile's settle slot,
                        // and holdPosX/holdPosY take the touched tile's old position. Names and
                        // tags are exchanged. Example: held T_5 settling at (100,0) and touched
                        // T_6 at (200,0) → T_6's object moves to (100,0) and becomes T_5, and the
                        // held tile becomes T_6 settling at (200,0).
                        float x = holdPosX;
                        float y = holdPosY;

                        holdPosX = nextTile.transform.position.x;
                        holdPosY = nextTile.transform.position.y;

                        string name = nextTile.name;
                        string tag = nextTile.tag;

                        nextTile.transform.position = new Vector3(x, y, z);

                        nextTile.name = holdTile.name;
                        nextTile.tag = holdTile.tag;

                        // 影を消す
                        StartCoroutine(DisableShadow(nextTile.name));

                        // Before this line the touched tile already carries the held tile's old
                        // name, so the shadow fade above targets the grid the held tile just left.
                        holdTile.name = name;
                        holdTile.tag = tag;
                    }
                    else
                    {
                        // 斜めを挟んで交換する場合は隣接したタイルを探して一時的に変数に格納する

                        Vector3 nextTilePos = nextTile.transform.position;

                        // Picks a block tile between the two by comparing the settle slot with the
                        // touched tile's position, with a 10-unit tolerance. The branches are
                        // tested in order. With tileWidthNum = 5 and a touched tile numbered 12,
                        // they yield 7, 17, 8, 18, 13, 6, 16 and 11 in turn.
                        float nextTilePosX = nextTilePos.x;
                        float nextTilePosY = nextTilePos.y;
                        GameObject blockTile = null;

                        if (holdPosY > nextTilePosY + 10f
                            &&
                            holdPosX < nextTilePosX + 10f && holdPosX > nextTilePosX - 10f
                            )
                        {
                            blockTile = GameObject.FindGameObjectWithTag("T_" + (nextTileNumber - tileWidthNum).ToString());
                        }
                        else if (holdPosY < nextTilePosY - 10f
                            &&
                            holdPosX < nextTilePosX + 10f && holdPosX > nextTilePosX - 10f
                            )
                        {
                            blockTile = GameObject.FindGameObjectWithTag("T_" + (nextTileNumber + tileWidthNum).ToString());
                        }
                        else if (holdPosX > nextTilePosX + 10f
                            &&
                            holdPosY > nextTilePosY + 10f
                            )
                        {
                            blockTile = GameObject.FindGameObjectWithTag("T_" + (nextTileNumber - (tileWidthNum - 1)).ToString());
                        }
                        else if (holdPosX > nextTilePosX + 10f
                            &&
                            holdPosY < nextTilePosY - 10f
                            )
                        {
                            blockTile = GameObject.FindGameObjectWithTag("T_" + (nextTileNumber + (tileWidthNum + 1)).ToString());
                        }
                        else if (holdPosX > nextTilePosX + 10f
                            &&
                            holdPosY < nextTilePosY + 10f && holdPosY > nextTilePosY - 10f
                        )
                        {
                            blockTile = GameObject.FindGameObjectWithTag("T_" + (nextTileNumber + 1).ToString());
                        }
                        else if (holdPosX < nextTilePosX - 10f
                            &&
                            holdPosY > nextTilePosY + 10f
                        )
                        {
                            blockTile = GameObject.FindGameObjectWithTag("T_" + (nextTileNumber - (tileWidthNum + 1)).ToString());
                        }
                        else if (holdPosX < nextTilePosX - 10f
                            &&
                            holdPosY < nextTilePosY - 10f
                        )
                        {
                            blockTile = GameObject.FindGameObjectWithTag("T_" + (nextTileNumber + (tileWidthNum - 1)).ToString());
                        }
                        else if (holdPosX < nextTilePosX - 10f
                            &&
                            holdPosY < nextTilePosY + 10f && holdPosY > nextTilePosY - 10f
                        )
                        {
                            blockTile = GameObject.FindGameObjectWithTag("T_" + (nextTileNumber - 1).ToString());
                        }

                        // If no branch matched or no tile carries the computed tag, the scan stops
                        // without swapping.
                        if (blockTile == null)
                        {
                            break;
                        }

                        // A block tile occupied by an enemy prevents the three-way swap.
                        if (IsEnemyInTile(blockTile))
                        {
                            break;
                        }

                        // A settle slot already within 2 units of the touched tile or of the block
                        // tile means the move has already been made, so the same swap is not
                        // repeated on later frames.
                        if (IsContactWithPosAndPos(new Vector3(holdPosX, holdPosY, z), nextTile.transform.position, 2f))
                        {
                            break;
                        }

                        if (IsContactWithPosAndPos(new Vector3(holdPosX, holdPosY, z), new Vector3(blockTile.transform.position.x, blockTile.transform.position.y, z), 2f))
                        {
                            break;
                        }     

                        /* -------- 
                        * (斜め)
                        * --------
                        */
                        // 隣接したタイルを斜めブロック座標に移動させる
                        float holdTilePosX = holdPosX;
                        float holdTilePosY = holdPosY;

                        // Three-way rotation. The held tile's slot becomes the touched tile's
                        // position, the touched tile moves to the block's position, and the block
                        // moves to the old settle slot. Example: held T_7, touched T_12, block
                        // T_11 → the touched tile becomes T_11, the block becomes T_7, and the
                        // held tile becomes T_12.
                        holdPosX = nextTilePosX;
                        holdPosY = nextTilePosY;

                        nextTile.transform.position = new Vector3(blockTile.transform.position.x, blockTile.transform.position.y, z);

                        string nextTileName = nextTile.name;
                        string nextTileTag = nextTile.tag;


                        // ブロックタイルをホールドしていた位置に移動させる
                        blockTile.transform.position = new Vector3(holdTilePosX, holdTilePosY, z);

                        nextTile.name = blockTile.name;
                        nextTile.tag = blockTile.tag;

                        blockTile.name = holdTile.name;
                        blockTile.tag = holdTile.tag;

                        // 影を消す
                        StartCoroutine(DisableShadow(blockTile.name));

                        // The held tile is renamed after the block took its old name, so the
                        // shadow fade above targets the held tile's previous grid.
                        holdTile.name = nextTileName;
                        holdTile.tag = nextTileTag;
                    }
                }
                else
                {
                    // 次のタイルに味方ユニットが居ないなら入れ替える

                    // holdTileと位置情報と名前とタグを交換する

                    if (IsContactWithPosAndPos(new Vector3(holdPosX, holdPosY, z), nextTile.transform.position, 2f))
                    {
                        // For an empty touched tile, a settle slot already on that tile means the
                        // swap was done earlier, so the scan stops.
                        break;
                    }

                    // capture
                    float capturePosX = holdPosX;
                    float capturePosY = holdPosY;

                    // The same position, name and tag exchange as the direct swap, but with no
                    // adjacency check. Any touched tile without a unit is taken over.
                    holdPosX = nextTile.transform.position.x;
                    holdPosY = nextTile.transform.position.y;

                    string captureTileName = nextTile.name;
                    string captureTileTag = nextTile.tag;

                    nextTile.transform.position = new Vector3(capturePosX, capturePosY, z);
                    nextTile.name = holdTile.name;
                    nextTile.tag = holdTile.tag;

                    // 影を消す
                    StartCoroutine(DisableShadow(nextTile.name));

                    holdTile.name = captureTileName;
                    holdTile.tag = captureTileTag;
                }

                // Any touched tile that got this far ends the scan, whether or not it was swapped.
                break;
            }
        }

        // ユニットの位置を揃える
        AlignPartyUnit();
        // These calls zero each unit's world position and then its local position, which leaves it
        // at the origin of its parent tile, so units follow the tiles that just moved.
        AlignEnemyUnit();
        AlignTacticUnit();
        
        // The tactic unit's parent is its current tile. prevTacticTileName is updated only after
        // ScanBattleField(false), so during the scan it still holds the value from the previous
        // call.
        holdTacticTileName = GameObjectUtility.FindParent(tacticUnit).name;

        ScanBattleField(false);

        prevTacticTileName = holdTacticTileName;
    }
    #endregion

    /* ---------------
     * 座標計算処理
     * ---------------
     */
    #region 座標計算処理

    #region グリッドの指定状態
    /* ------------------------
     * (基)グリッド指定状態判定
     * ------------------------
     */
    bool IsHoldUnitInTile(GameObject tile)
    {
        // True only when a party unit is found in the tile and that unit is holdUnit; an empty
        // tile gives false.
        GameObject partyUnitInTile = GameObjectUtility.FindChild(gameObjPartyUnit, tile);

        if (partyUnitInTile == null || !partyUnitInTile.Equals(holdUnit))
        {
            return false;
        }

        return true;
    }
    bool IsPartyInTile(GameObject tile)
    {
        if (GameObjectUtility.FindChild(gameObjPartyUnit, tile) != null)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Looks for the tactic unit by its name under the tile, not by object reference.
    /// </summary>
    bool IsTacticInTile(GameObject tile)
    {
        if (GameObjectUtility.FindChild(tacticUnit.name, tile) != null)
        {
            return true;
        }

        return false;
    }
    bool IsEnemyInTile(GameObject tile)
    {
        if (GameObjectUtility.FindChild(gameObjEnemyUnit, tile) != null)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Adjacency is decided from the numbers in the two tile names, not from their positions.
    /// </summary>
    bool IsAdjacentTile(GameObject tile1, GameObject tile2)
    {
        if (GetDirectionOfAdjacentTile(tile1, tile2) == Direction.None)
        {
            return false;
        }

        return true;
    }
    #endregion

    #region グリッドの番号から案内する状態を精査
    /// <summary>
    /// Returns the first matching offset, tested in this order: ±1, ±tileWidthNum,
    /// ±(tileWidthNum-1), ±(tileWidthNum+1). Example with width 5: tiles 7 and 12 differ by +5, so
    /// the result is Top. The same tile, or any other difference, gives None.
    /// </summary>
    Direction GetDirectionOfAdjacentTile(GameObject tile1, GameObject tile2)
    {
        int tileNumber1 = GetTileNumber(tile1.name);
        int tileNumber2 = GetTileNumber(tile2.name);

        if (tileNumber1 + 1 == tileNumber2)
        {
            return Direction.Right;
        }
        if (tileNumber1 - 1 == tileNumber2)
        {
            return Direction.Left;
        }
        if (tileNumber1 + tileWidthNum == tileNumber2)
        {
            return Direction.Top;
        }
        if (tileNumber1 - tileWidthNum == tileNumber2)
        {
            return Direction.Bottom;
        }
        if (tileNumber1 + (tileWidthNum - 1) == tileNumber2)
        {
            return Direction.TopRight;
        }
        if (tileNumber1 - (tileWidthNum - 1) == tileNumber2)
        {
            return Direction.BottomLeft;
        }
        if (tileNumber1 + (tileWidthNum + 1) == tileNumber2)
        {
            return Direction.TopLeft;
        }
        if (tileNumber1 - (tileWidthNum + 1) == tileNumber2)
        {
            return Direction.BottomRight;
        }

        return Direction.None;
    }
    #endregion

    #region グリッドの数値割り当て見直し
    /// <summary>
    /// Parses the segment after the first '_' as an integer, so "T_12" gives 12. A name with no '_'
    /// or with a non-numeric segment throws. It is called with both names and tags.
    /// </summary>
    int GetTileNumber(string tilename)
    {
        return int.Parse(tilename.Split('_')[1]);
    }

    string GetGridName(string tilename)
    {
        return "G_" + tilename.Split('_')[1];
    }
    string GetGridName(int tileId)
    {
        return "G_" + tileId.ToString();
    }
    #endregion

    #region ボタンのハイライト方法見直し(対象選択)
    /// <summary>
    /// Cycles the selected range Party → Enemy → All → None → Party. Any other value leaves the
    /// range unchanged.
    /// </summary>
    void SelectNextUnitTypeArea()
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
    #endregion

    #region フリックが終了した後の処理
    /* ------------------------
     * (基)フリック終了処理
     * ------------------------
     */
    void Release()
    {
        /* --------------------
         * (基)操作可能状態を制約
         * -------------------- 
         */
        if (CheckEventActivation() || isOutside)
        {
            // While an event is active or the pointer is outside, the release is ignored entirely,
            // so flickCount and isChangedSort keep their values.
            return;
        }

        /* ---------------------------------------
         * (基)フリック終了後に表示されているものを削除
         * ---------------------------------------
         */
        flickCount = 0;       //フリック回数を0に戻す
        // The flick counters and the time bar are reset before any stage-specific handling.
        HideTimeBar();        //タイムのゲージ削除
        isChangedSort = false;

        // In the FLICK stage, CheckPosition(0) swaps party units 1–3 back to their recorded slots.
        // The goal is met only if all of them were already in place and party unit 0 is inside the
        // tile tagged flickTile.
        if (training == Training.FLICK)
        {
            bool result = CheckPosition(0);

            GameObject gameObjectByTag = GameObject.FindGameObjectWithTag(flickTile);
            GameObject gameObjectInTile = GameObjectUtility.FindChild(gameObjPartyUnit, gameObjectByTag);

            // On failure, the held tile is swapped with the tile tagged partyTiles[0], unit 0's
            // recorded slot.
            if (gameObjectInTile != partyUnitList[0] || !result)
            {
                startTile = GameObject.FindGameObjectWithTag(partyTiles[0]);

                //何かオブジェクトが持たれたけど、開始ポイントでない場所に置いたとき
                if (holdTile != null)
                {
                    // The held tile moves to the start tile's position, the start tile moves to
                    // the held tile's old settle slot, and their names and tags are exchanged.
                    float x = holdPosX;
                    float y = holdPosY;
                    holdPosX = startTile.transform.position.x;
                    holdPosY = startTile.transform.position.y;

                    String name = startTile.name;
                    String tag = startTile.tag;

                    holdTile.transform.position = new Vector3(holdPosX, holdPosY, z);

                    startTile.transform.position = new Vector3(x, y, z);

                    startTile.name = holdTile.name;
                    startTile.tag = holdTile.tag;

                    // 影を消す
                    StartCoroutine(DisableShadow(startTile.name));

                    holdTile.name = name;
                    holdTile.tag = tag;

                    #region タッチ中のタイル処理移管
                    // The selection passes from prevHoldTile to the held tile before the hold is
                    // cleared; afterwards the party and enemy ranges are redrawn.
                    block = false;
                    UnSelectTile(prevHoldTile);
                    SelectTile(holdTile);
                    ClearHoldTile();
                    #endregion

                    //描画処理
                    ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21);

                    //敵の攻撃範囲の描画処理
                    ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23);
                }

                // This return covers every failure, with or without a held tile, so the stage
                // stays FLICK and no UnitEvent starts.
                return;
            }
            else
            {
                // BlueSqタグとRedSqタグの四角形オブジェクトを破棄
                GameObject[] blueTileSprites = GameObject.FindGameObjectsWithTag("BlueSq");
                // On success, the tutorial markers and the move arrow are removed and a blue
                // square is added under unit 0. flickTile becomes unit 0's recorded slot and the
                // stage becomes ROTATE1, and execution then continues to the UnitEventWrapper
                // start below.
                foreach (var blueTileSprite in blueTileSprites)
                {
                    GameObjectUtility.Destroy(blueTileSprite);
                }

                GameObject[] redTileSprites = GameObject.FindGameObjectsWithTag("RedSq");
                foreach (var redTileSprite in redTileSprites)
                {
                    GameObjectUtility.Destroy(redTileSprite);
                }

                // 移動矢印を破棄
                Destroy(tutorialMoveArrow);

                // BlueSqを表示する処理
                GameObjectUtility.AddChild(partyUnitList[0], "UI/BlueSq");

                // 場所を更新する
                partyTiles[0] = flickTile;

                training = Training.ROTATE1;
            }
        }
        else if (training == Training.FLICK2)
        {
            // FLICK2 follows the same check and restore logic for party unit 2 and flickTile2. On
            // success it shows the balloon message and moves to TALK, and also continues to
            // UnitEventWrapper.
            bool result = CheckPosition(2);

            GameObject gameObjectByTag = GameObject.FindGameObjectWithTag(flickTile2);
            GameObject gameObjectInTile = GameObjectUtility.FindChild(gameObjPartyUnit, gameObjectByTag);

            if (gameObjectInTile != partyUnitList[2] || !result)
            {
                startTile = GameObject.FindGameObjectWithTag(partyTiles[2]);

                //何かオブジェクトが持たれたけど、開始ポイントでない場所に置いたとき
                if (holdTile != null)
                {
                    float x = holdPosX;
                    float y = holdPosY;
                    holdPosX = startTile.transform.position.x;
                    holdPosY = startTile.transform.position.y;

                    String name = startTile.name;
                    String tag = startTile.tag;

                    holdTile.transform.position = new Vector3(holdPosX, holdPosY, z);

                    startTile.transform.position = new Vector3(x, y, z);

                    startTile.name = holdTile.name;
                    startTile.tag = holdTile.tag;

                    // 影を消す
                    StartCoroutine(DisableShadow(startTile.name));

                    holdTile.name = name;
                    holdTile.tag = tag;

                    #region タッチ中のタイル処理移管
                    block = false;
                    UnSelectTile(prevHoldTile);
                    SelectTile(holdTile);
                    ClearHoldTile();
                    #endregion

                    //描画処理
                    ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21);

                    //敵の攻撃範囲の描画処理
                    ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23);
                }

                return;
            }
            else
            {
                balloonText.GetComponent<UnityEngine.UI.Text>().text = "味方同士の攻撃範囲が重なっているのがわかるかな？\n味方同士の攻撃範囲を重ねて\n攻撃するとコンボが発生するのじゃ";

                // BlueSqタグとRedSqタグの四角形オブジェクトを破棄
                GameObject[] blueTileSprites = GameObject.FindGameObjectsWithTag("BlueSq");
                foreach (var blueTileSprite in blueTileSprites)
                {
                    GameObjectUtility.Destroy(blueTileSprite);
                }

                GameObject[] redTileSprites = GameObject.FindGameObjectsWithTag("RedSq");
                foreach (var redTileSprite in redTileSprites)
                {
                    GameObjectUtility.Destroy(redTileSprite);
                }

                balloon.SetActive(true);

                training = Training.TALK;

                // 移動矢印を破棄
                Destroy(tutorialMoveArrow);
            }
        }
        else if (training == Training.TALK)
        {
            // 吹き出しを一旦非表示にする
            if (balloon != null)
            {
                balloon.SetActive(false);
            }

            // The turn is read from the first object tagged "EnemyUnit".
            int turn = GetTurn(GameObject.FindGameObjectWithTag("EnemyUnit"));

            // On the first TALK release at turn 0, the balloon is rebuilt once, centred on the
            // canvas and without its arrow. turnZeroFirstFlag prevents a second rebuild.
            if ((turn == 0) && !turnZeroFirstFlag)
            {
                // 吹き出しを作り直す
                GameObjectUtility.Destroy(balloon);

                // 吹き出しを生成する
                balloon = GameObjectUtility.AddChild(gameCanvas, "UI/Balloon");
                balloon.SetActive(false);

                // 位置を中央にする
                balloon.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);

                // 吹き出し内のテキスト
                balloonText = GameObjectUtility.FindChild("BalloonText", balloon);

                // 吹き出しの矢印オブジェクトを非表示
                GameObject balloonArrow = GameObjectUtility.FindChild("arrow", balloon);
                balloonArrow.SetActive(false);

                turnZeroFirstFlag = true;
            }

            if ((balloon != null))
            {
                // 吹き出しのテキスト指定
                balloonText.GetComponent<UnityEngine.UI.Text>().text = comboTexts[comboTextCount];

                // 赤色の四角形オブジェクトを破棄
                GameObject[] redTileSprites = GameObject.FindGameObjectsWithTag("RedSq");
                foreach (var redTileSprite in redTileSprites)
                {
                    GameObjectUtility.Destroy(redTileSprite);
                }
                // 赤色の四角形の生成処理
                if (comboTextCount == 0)
                {
                    // ソウルのフレーム
                    GameObject soulFrameGameObject = GameObject.Find("FrameBoxSoul");
                    GameObject sq = GameObjectUtility.AddChild(soulFrameGameObject, "UI/RedSq");

                    sq.GetComponent<RectTransform>().sizeDelta = new Vector2(80.0f, 80.0f);
                }
                else if (comboTextCount == 1)
                {
                    // コンボ差分のフレーム
                    GameObject diffComboFrameGameObject = GameObject.Find("FrameBoxDiffCombo");
                    GameObject sq = GameObjectUtility.AddChild(diffComboFrameGameObject, "UI/RedSq");

                    sq.GetComponent<RectTransform>().sizeDelta = new Vector2(80.0f, 80.0f);
                }

                balloon.SetActive(true);

                comboTextCount++;

                // After the last text, the index wraps to 0 and the tutorial moves to END. For
                // example, with three texts, releases show entries 0, 1 and 2, and the third one
                // sets END.
                if (comboTexts.Length <= comboTextCount)
                {
                    comboTextCount = 0;

                    training = Training.END;
                }
            }

            // A TALK release never starts UnitEventWrapper.
            return;
        }

        // While UnLockHoldUnit holds Block, a release does not start a second UnitEvent.
        if (Block)
        {
            return;
        }

        StartCoroutine(UnitEventWrapper());
    }

    /// <summary>
    /// Checks the four party slots, skipping index ignore. For each slot whose tile (tagged
    /// partyTiles[i]) has no party unit, that tile is swapped with unit i's current parent tile,
    /// exchanging positions, names and tags. It returns false if any slot had to be restored.
    /// </summary>
    bool CheckPosition(int ignore)
    {
        bool result = true;

        // 各ユニットの位置を確認
        for (int i = 0; i < 4; ++i)
        {
            if (i == ignore)
            {
                continue;
            }

            GameObject goPartyTile = GameObject.FindGameObjectWithTag(partyTiles[i]);
            GameObject goPartyUnitInTile = GameObjectUtility.FindChild(gameObjPartyUnit, goPartyTile);

            if (goPartyUnitInTile == null)
            {
                GameObject ghPlaceOccupiedByAlly = GameObject.FindGameObjectWithTag(partyTiles[i]);
                // The parent of partyUnitList[i] is the tile the unit is currently standing on.
                Transform goTopMostUnit = partyUnitList[i].transform.parent;

                string prevName = ghPlaceOccupiedByAlly.name;
                string prevTag = ghPlaceOccupiedByAlly.tag;

                float goTopMostUnitPositionX, goTopMostUnitPositionY;
                Vector3 goTopMostUnitTransformPosition = goTopMostUnit.position;

                goTopMostUnitPositionX = goTopMostUnitTransformPosition.x;
                goTopMostUnitPositionY = goTopMostUnit.position.y;

                goTopMostUnit.transform.position = new Vector3(ghPlaceOccupiedByAlly.transform.position.x, ghPlaceOccupiedByAlly.transform.position.y, z);
                ghPlaceOccupiedByAlly.transform.position = new Vector3(goTopMostUnitPositionX, goTopMostUnitPositionY, z);

                ghPlaceOccupiedByAlly.name = goTopMostUnit.name;
                ghPlaceOccupiedByAlly.tag = goTopMostUnit.tag;

                // 影を消す
                StartCoroutine(DisableShadow(ghPlaceOccupiedByAlly.name));

                // The unit's tile takes the recorded tag last, so after the swap it sits at the
                // recorded position and carries the recorded name.
                goTopMostUnit.name = prevName;
                goTopMostUnit.tag = prevTag;

                result = false;
            }
        }

        return result;
    }
    #endregion

    #region 位置合わせ
    void AlignTacticUnit()
    {
        // The world position is zeroed first and then the local position, so the unit ends at its
        // parent tile's origin.
        tacticUnit.transform.position = Vector3.zero;
        tacticUnit.GetComponent<RectTransform>().localPosition = Vector3.zero;
    }

    void AlignPartyUnit()
    {
        foreach (var tile in partyUnits.Values)
        {
            tile.transform.position = Vector3.zero;
            tile.GetComponent<RectTransform>().localPosition = Vector3.zero;
        }
    }

    void AlignEnemyUnit()
    {
        foreach (var tile in enemyUnits.Values)
        {
            tile.transform.position = Vector3.zero;
            tile.GetComponent<RectTransform>().localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// First re-seats all units, then puts tiles back on their slots. For each n, the first object
    /// tagged "T_n" moves to tilePositions[n]. Extra objects with the same tag are paired, in
    /// order, with numbers that have no object and are given that tag and position. Example: two
    /// "T_3" and no "T_4" → the second "T_3" becomes "T_4" at tilePositions[4]. Any unpaired extras
    /// or empty numbers are left as they are.
    /// </summary>
    void AlignTiles()
    {
        AlignPartyUnit();
        AlignEnemyUnit();
        AlignTacticUnit();

        List<int> nonExistentUnits = new List<int>();
        List<GameObject> dummyTiles = new List<GameObject>();

        // タイルを周回
        for (int tileId = 0; tileId < tileNum; ++tileId)
        {
            GameObject[] tiles = GameObject.FindGameObjectsWithTag("T_" + tileId.ToString());

            if (tiles != null && tiles.Length > 0)
            {
                for (int i = 0; i < tiles.Length; ++i)
                {
                    // [0]は本命
                    if (i == 0)
                    {
                        // 見つかったタイルの位置を正す
                        tiles[i].transform.position = tilePositions[tileId];

                        continue;
                    }

                    // 余分に見つかったタイルのGameObjectを保管
                    dummyTiles.Add(tiles[i]);
                }
            }
            else
            {
                // 見つからなかったタイルのIDを保管
                nonExistentUnits.Add(tileId);
            }
        }

        // 保管したIDと保管していたタイルのGameObject1つずつ付き合わせて
        // タイルに本来あって良いものだと認識させる
        for (int i = 0; i < nonExistentUnits.Count && i < dummyTiles.Count; ++i)
        {
            if (dummyTiles[i] != null)
            {
                string tag = "T_" + nonExistentUnits[i].ToString();
                
                dummyTiles[i].tag = tag;

                dummyTiles[i].name = tag;

                dummyTiles[i].transform.position = tilePositions[nonExistentUnits[i]];
            }
        }
    }

    /// <summary>
    /// Enables or disables the event system and the battle menu button together.
    /// </summary>
    void ActivateMenuButton(bool active)
    {
        GameUtils.SetActivationOfEventSystem(active);

        btnBattleMenu.GetComponent<Button>().interactable = active;
    }

    /// <summary>
    /// UnitEventを実行します
    /// </summary>
    /// <returns></returns>
    IEnumerator UnitEventWrapper()
    {
        //操作を制限
        ActivateMenuButton(false);

        // Works like UnLockHoldUnit but leaves Block, the borders and the double-tap flag
        // untouched. If a UnitEvent is already running, it only realigns the tiles and restores
        // input.
        if (UnitEventEnumerator == null)
        {
            // イベントを確認してメソッドを実行する
            UnitEventEnumerator = UnitEvent();

            yield return StartCoroutine(UnitEventEnumerator);

            UnitEventEnumerator = null;
        }

        // グリッドを揃え直す
        AlignTiles();

        ActivateMenuButton(true);
    }
    #endregion

    #endregion

    /// <summary>
    /// For each party unit, starts a scale coroutine on its "UnitBase" child and a floating "We
    /// Go!" text at its position. These coroutines are started without being awaited, so they all
    /// run at the same time.
    /// </summary>
    void ScalePartyUnits()
    {
        foreach(var partyUnit in partyUnits.Values)
        {
            GameObject unitBase = GameObjectUtility.FindChild("UnitBase", partyUnit);

            StartCoroutine(ScaleObject(unitBase, 0.3f));

            StartCoroutine(MoveUpDamage(partyUnit.transform.position, "We Go!", 0.8f, Color.yellow, Color.black, false));
        }
    }
}
