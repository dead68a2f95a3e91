/*
 * Drives the battle screen's turn cycle and the tile-grid helpers it relies on. ControllEvent
 * blocks input and runs either the party event, or the enemy event followed by combo removal. It
 * then counts down the remaining turns and asks JudgesBattle whether the fight is won or lost; if
 * the current wave is cleared, it spawns the next one. The enemy event moves enemies whose turn
 * counter has reached zero, rescans the field, runs tactic effects and attacks, then lowers every
 * enemy's counter through SubtractTurn. Tiles are tagged "T_<id>" on a row-major grid of width
 * tileWidthNum, and neighbour lookups, side checks and tile swaps all work through those tags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Entity;
using Model;

/// <summary>
/// 戦闘画面クラス
/// </summary>
public partial class BattleView : View
{
    /// <summary>
    /// 6_5プロダクトバックログ 戦闘画面Fisher-Yates shuffleロジック改善
    /// </summary>
    /// <param name="tileIds">シャッフルしたいタグリスト</param>
    private void ShuffleTileId(ref List<int> tileIds)
    {
        // Each pass settles slot i by swapping it with a slot j picked from the range bounded by i
        // + 1, so the settled tail is never touched again. Index 0 gets no pass because it could
        // only swap with itself. With 4 ids, passes run for i = 3, 2, 1. Lists of zero or one
        // element skip the loop and are left unchanged.
        for (var i = tileIds.Count - 1; 1 <= i; --i)
        {
            var j = GameUtils.Rand.Next(i + 1);
            var tmp = tileIds[i];
            tileIds[i] = tileIds[j];
            tileIds[j] = tmp;
        }
    }
    
    /// <summary>
    /// タイルにユニットがあるかどうか
    /// </summary>
    /// <returns><c>true</c>, if unit in tile was checked, <c>false</c> otherwise.</returns>
    /// <param name="go">Go.</param>
    private bool CheckUnitInTile(GameObject go)
    {
        // Returns true only when none of the children from FindChildren carries the PartyUnit or
        // EnemyUnit tag, so true means the tile is free. The first unit found ends the scan with
        // false, and an empty child list yields true.
        var list = GameObjectUtility.FindChildren(go);
        for (var i = 0; i < list.Count; i++)
        {
            if (list[i].tag == "PartyUnit" || list[i].tag == "EnemyUnit")
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// マップ周辺を調べて、ユニットが居ない隣接タイルのIDリストを返す
    /// </summary>
    /// <param name="tile">Tile.</param>
    private List<int> CheckNextTile(GameObject tile)
    {
        // The tile id is the number after the underscore in the tag, so "T_12" gives 12. A tag
        // without an underscore, or with a non-numeric suffix, makes this throw.
        var centerId = int.Parse(tile.tag.Split('_')[1]);
        // Which neighbours exist depends on where the tile sits, so the side decides which offsets
        // are probed. Ids are row-major: ±1 is left/right, ±tileWidthNum is up/down and
        // ±(tileWidthNum ± 1) are the diagonals.
        var tSide = GetTileSide(tile);

        var resultList = new List<int>();

        // Interior tile, so all eight neighbours are probed. With tileWidthNum 5 and centerId 12,
        // the candidates are 11, 13, 8, 7, 6, 16, 17, 18 in that order. Each is added only if
        // CheckUnitInTile reports it free.
        if (tSide == TileSide.None)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - 1).ToString())))
            {
                resultList.Add(centerId - 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + 1).ToString())))
            {
                resultList.Add(centerId + 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - (tileWidthNum - 1)).ToString())))
            {
                resultList.Add(centerId - (tileWidthNum - 1));
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - tileWidthNum).ToString())))
            {
                resultList.Add(centerId - tileWidthNum);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - (tileWidthNum + 1)).ToString())))
            {
                resultList.Add(centerId - (tileWidthNum + 1));
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + (tileWidthNum - 1)).ToString())))
            {
                resultList.Add(centerId + (tileWidthNum - 1));
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + tileWidthNum).ToString())))
            {
                resultList.Add(centerId + tileWidthNum);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + (tileWidthNum + 1)).ToString())))
            {
                resultList.Add(centerId + (tileWidthNum + 1));
            }
        }

        // Top-left corner (id 0) has only right, below and below-right neighbours: 1, 5 and 6 when
        // tileWidthNum is 5.
        if (tSide == TileSide.TopLeft)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + 1).ToString())))
            {
                resultList.Add(centerId + 1);
            }
            
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + tileWidthNum).ToString())))
            {
                resultList.Add(centerId + tileWidthNum);
            }
            
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + (tileWidthNum + 1)).ToString())))
            {
                resultList.Add(centerId + (tileWidthNum + 1));
            }
        }

        // Top-right corner probes left, below-left and below; with tileWidthNum 5 and id 4 that is
        // 3, 8 and 9.
        if (tSide == TileSide.TopRight)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - 1).ToString())))
            {
                resultList.Add(centerId - 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + (tileWidthNum - 1)).ToString())))
            {
                resultList.Add(centerId + (tileWidthNum - 1));
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + tileWidthNum).ToString())))
            {
                resultList.Add(centerId + tileWidthNum);
            }
        }

        // Bottom-left corner probes right, up-right and up; with a 5-wide, 25-tile grid, id 20
        // gives 21, 16 and 15.
        if (tSide == TileSide.BottomLeft)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + 1).ToString())))
            {
                resultList.Add(centerId + 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - (tileWidthNum - 1)).ToString())))
            {
                resultList.Add(centerId - (tileWidthNum - 1));
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - tileWidthNum).ToString())))
            {
                resultList.Add(centerId - tileWidthNum);
            }
        }

        // Bottom-right corner probes left, up and up-left; in the 5×5 example, id 24 gives 23, 19
        // and 18.
        if (tSide == TileSide.BottomRight)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - 1).ToString())))
            {
                resultList.Add(centerId - 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - tileWidthNum).ToString())))
            {
                resultList.Add(centerId - tileWidthNum);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - (tileWidthNum + 1)).ToString())))
            {
                resultList.Add(centerId - (tileWidthNum + 1));
            }
        }

        // Left-edge tile: in the 5×5 example, id 10 probes 11, 6, 5, 15 and 16.
        if(tSide == TileSide.Left)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + 1).ToString())))
            {
                resultList.Add(centerId + 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - (tileWidthNum - 1)).ToString())))
            {
                resultList.Add(centerId - (tileWidthNum - 1));
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - tileWidthNum).ToString())))
            {
                resultList.Add(centerId - tileWidthNum);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + tileWidthNum).ToString())))
            {
                resultList.Add(centerId + tileWidthNum);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + (tileWidthNum + 1)).ToString())))
            {
                resultList.Add(centerId + (tileWidthNum + 1));
            }
        }

        // Right-edge tile: in the 5×5 example, id 14 probes 13, 9, 8, 18 and 19.
        if (tSide == TileSide.Right)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - 1).ToString())))
            {
                resultList.Add(centerId - 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - tileWidthNum).ToString())))
            {
                resultList.Add(centerId - tileWidthNum);
            }
            
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - (tileWidthNum + 1)).ToString())))
            {
                resultList.Add(centerId - (tileWidthNum + 1));
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + (tileWidthNum - 1)).ToString())))
            {
                resultList.Add(centerId + (tileWidthNum - 1));
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + tileWidthNum).ToString())))
            {
                resultList.Add(centerId + tileWidthNum);
            }
        }

        // Top-edge tile: in the 5×5 example, id 2 probes 1, 3, 6, 7 and 8.
        if (tSide == TileSide.Top)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - 1).ToString())))
            {
                resultList.Add(centerId - 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + 1).ToString())))
            {
                resultList.Add(centerId + 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + (tileWidthNum - 1)).ToString())))
            {
                resultList.Add(centerId + (tileWidthNum - 1));
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + tileWidthNum).ToString())))
            {
                resultList.Add(centerId + tileWidthNum);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + (tileWidthNum + 1)).ToString())))
            {
                resultList.Add(centerId + (tileWidthNum + 1));
            }
        }

        // Bottom-edge tile: in the 5×5 example, id 22 probes 21, 23, 18, 17 and 16.
        if (tSide == TileSide.Bottom)
        {
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - 1).ToString())))
            {
                resultList.Add(centerId - 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId + 1).ToString())))
            {
                resultList.Add(centerId + 1);
            }

            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - (tileWidthNum - 1)).ToString())))
            {
                resultList.Add(centerId - (tileWidthNum - 1));
            }
            
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - tileWidthNum).ToString())))
            {
                resultList.Add(centerId - tileWidthNum);
            }
            
            if (CheckUnitInTile(GameObject.FindGameObjectWithTag("T_" + (centerId - (tileWidthNum + 1)).ToString())))
            {
                resultList.Add(centerId - (tileWidthNum + 1));
            }
        }
        // Free neighbour ids come back in fixed probe order with no duplicates, since each side
        // probes distinct offsets. The list is empty when every probed neighbour is occupied.
        return resultList;
    } // CheckNextTile
    
    /// <summary>
    /// ユニットの置かれているタイルがどっち側かを示す
    /// </summary>
    /// <param name="unit">Unit.</param>
    private TileSide GetTileSide(GameObject unit)
    {
        // Parses the tag the same way as CheckNextTile, so the argument must carry a "T_<id>" tag
        // whatever it is called.
        var tileId = int.Parse(unit.tag.Split('_')[1]);

        // Corners are tested first because they would also pass the row and column tests below.
        // With tileWidthNum 5 and tileNum 25, the corners are 0, 4, 20 and 24.
        if (tileId == 0)
        {
            return TileSide.TopLeft;
        }
        else if (tileId == (tileWidthNum - 1))
        {
            return TileSide.TopRight;
        }
        else if (tileId == (tileNum - tileWidthNum))
        {
            return TileSide.BottomLeft;
        }
        else if (tileId == (tileNum - 1))
        {
            return TileSide.BottomRight;
        }
        else if (0 < tileId && tileId < (tileWidthNum - 1))
        {
            // Rest of the first row, ids 1 to 3 in the 5×5 example.
            return TileSide.Top;
        }
        else if ((tileNum - tileWidthNum) < tileId && tileId < (tileNum - 1))
        {
            // Rest of the last row, ids 21 to 23 in the 5×5 example.
            return TileSide.Bottom;
        }
        else
        {
            // Remaining ids lie in middle rows, and the column is id mod width. So 10 gives 0
            // (Left), 14 gives 4 (Right), and 12 gives 2, which falls through to None.
            var m = tileId % tileWidthNum;

            if (m == 0)
            {
                return TileSide.Left;
            }
            else if (m == (tileWidthNum - 1))
            {
                return TileSide.Right;
            }
        }
        return TileSide.None;
    } // GetTileSide

   /// <summary>
   /// タイルの交換
   /// </summary>
   /// <param name="prevTileId">Prev tile identifier.</param>
   /// <param name="nextTileId">Next tile identifier.</param>
    private void ReplaceTile(int prevTileId, int nextTileId)
    {
        // Resolves both ids through their "T_<id>" tags and hands the objects to the GameObject
        // overload.
        ReplaceTile(GameObject.FindGameObjectWithTag("T_" + prevTileId.ToString()), GameObject.FindGameObjectWithTag("T_" + nextTileId.ToString()));
    }

    /// <summary>
    /// タイルの入れ替え
    /// </summary>
    /// <param name="prevTile">Prev tile.</param>
    /// <param name="nextTile">Next tile.</param>
    private void ReplaceTile(GameObject prevTile, GameObject nextTile)
    {
        // All positions, names and tags are captured before anything is written, because each
        // object's values are overwritten with the other's.
        var prevTx = prevTile.transform.position.x;
        var prevTy = prevTile.transform.position.y;
        var nextTx = nextTile.transform.position.x;
        var nextTy = nextTile.transform.position.y;
        var prevTileNm = prevTile.name;
        var prevTileTag = prevTile.tag;
        var nextTileNm = nextTile.name;
        var nextTileTag = nextTile.tag;

        // Both tiles take the shared field z as depth rather than keeping their own. Child objects
        // such as units follow their parent tile's transform, so they move with it.
        nextTile.transform.position = new Vector3(prevTx, prevTy, z);
        prevTile.transform.position = new Vector3(nextTx, nextTy, z);
        nextTile.name = prevTileNm;
        // Swapping tags along with positions keeps the object tagged "T_<id>" sitting at grid
        // position id. Later id lookups therefore find whichever tile now occupies that place.
        nextTile.tag = prevTileTag;
        prevTile.name = nextTileNm;
        prevTile.tag = nextTileTag;
    }
 
    /// <summary>
    /// タグエネミーのターンをマイナス１する。0未満になった場合は元のターン数に戻す。
    /// </summary>
    private void SubtractTurn()
    {
        // Each counter drops by one per enemy turn; a unit at 0 drops to -1 and is reset to its
        // base turn from GetUnitTurn. A base of 3 cycles 3, 2, 1, 0, 3. Only values change through
        // SetTurn, so the dictionary is not altered while it is enumerated.
        foreach (var key in enemyUnits.Keys)
        {
            var currentTurn = this.GetTurn(enemyUnits[key]);
            var originTurn = this.GetUnitTurn(enemyUnits[key]);
            currentTurn--;
            if (currentTurn < 0)
            {
                currentTurn = originTurn;
            }
            this.SetTurn(enemyUnits[key], currentTurn);
        }
    } // SubtractTurn

    /// <summary>
    /// ターン数の設定
    /// </summary>
    /// <param name="unit">Unit.</param>
    /// <param name="t">T.</param>
    private void SetTurn(GameObject unit, int t)
    {
        // Writes the counter both to the label under UnitBase/EnemyStatusCanvas/Turn and to
        // BattleUnit.Turn, so the shown number and the stored number stay equal.
        var turnObj = GetTurnObj(unit);
        turnObj.GetComponent<Text>().text = t.ToString();
        var bu = unit.GetComponent<BattleUnit>();
        bu.Turn = t;
    }

    /// <summary>
    /// ターン数を取得する
    /// </summary>
    /// <returns>The turn.</returns>
    /// <param name="unit">Unit.</param>
    private int GetTurn(GameObject unit)
    {
        // Reads the live counter held on the BattleUnit, not the label text.
        var bu = unit.GetComponent<BattleUnit>();
        return bu.Turn;
    } // GetTurn
    
    /// <summary>
    /// サーバーから取ってきたターン数を返す
    /// </summary>
    /// <returns>The unit turn.</returns>
    /// <param name="unit">Unit.</param>
    private int GetUnitTurn(GameObject unit)
    {
        // This base value is what SubtractTurn restarts the countdown from once a counter goes
        // below zero.
        var bu = unit.GetComponent<BattleUnit>();
        return bu.Unit.Turn;
    } // GetUnitTurn
    
    /// <summary>
    /// ターン数のUIゲームオブジェクトを返す
    /// </summary>
    /// <returns>The turn object.</returns>
    /// <param name="unit">Unit.</param>
    private GameObject GetTurnObj(GameObject unit)
    {
        // Walks UnitBase, then EnemyStatusCanvas, then Turn, so the unit must have that child
        // hierarchy.
        var obj = GameObjectUtility.FindChild("UnitBase", unit);
        var eCanvas = GameObjectUtility.FindChild("EnemyStatusCanvas", obj);
        return GameObjectUtility.FindChild("Turn", eCanvas);
    } // GetTurnObj
    
    /// <summary>
    /// ターン数のUI表示から数値を取得する
    /// </summary>
    /// <returns>The turn.</returns>
    /// <param name="unit">Unit.</param>
    private int CheckTurn(GameObject unit)
    {
        // Reads the counter back from the label rather than from BattleUnit.Turn, and int.Parse
        // throws if the text is not a plain integer. It agrees with GetTurn only while every
        // change goes through SetTurn.
        var obj = GameObjectUtility.FindChild("UnitBase", unit);
        var eCanvas = GameObjectUtility.FindChild("EnemyStatusCanvas", obj);
        var turnObj = GameObjectUtility.FindChild("Turn", eCanvas);
        var t = turnObj.GetComponent<Text>();
        int n = int.Parse(t.text);
        return n;
    } // CheckTurn


    /// <summary>
    /// 戦闘イベント
    /// </summary>
    /// <returns>The event.</returns>
    /// <param name="isParty">If set to <c>true</c> is party.</param>
    private IEnumerator ControllEvent(bool isParty)
    {
        // Input stays blocked for the whole event and is released at the end only if the battle
        // did not end.
        Block = true;
        if (isParty)
        {
            // Party and enemy events are exclusive here, and combo removal runs only after the
            // enemy side.
            yield return StartCoroutine(PartyEvent());
        }
        else
        {
            yield return StartCoroutine(EnemyEvent());
            yield return StartCoroutine(RemoveCombo());
        }

        // The remaining-turn count never goes below zero, and reaching zero is one of
        // JudgesBattle's losing conditions.
        if (RemainingTurnNumber > 0)
        {
            this.RemainingTurnNumber--;
        }

        // 戦闘終了判定
        battleEnd = this.JudgesBattle();

        // The countdown effect appears during the last ten turns while the battle continues; it is
        // started without being awaited.
        if ((!battleEnd) && (this.RemainingTurnNumber <= 10))
        {
            StartCoroutine(TurnEffect(this.RemainingTurnNumber));
        }

        // JudgesBattle returns false with no enemies left only when questUnits has the key
        // currentSortOrder + 1. So the increment below always lands on an existing wave, and the
        // new units are then scanned so their links and ranges are drawn.
        if ((!battleEnd) && (enemyUnits.Count <= 0))
        {
            yield return null;
            currentSortOrder++;
            yield return StartCoroutine(CreateBattleEnemyUnitIE(questUnits[currentSortOrder]));       
            yield return new WaitForSeconds(0.3f);
            StartCoroutine(WaveEffect(currentSortOrder));
            // 作ったユニットをスキャンして連結ユニットを抜き出し。その対象に対して、攻撃範囲も表示する
            this.ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
            this.ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
        }

        // 6_7　プロダクトバックログ　 バトル終了後ブロック外れるバグ改修
        Wave = questUnits.Count - currentSortOrder;

        // Block mirrors battleEnd, so after a win or loss the finished field keeps refusing input.
        Block = battleEnd;

        yield return null;
    } // ControllEvent

    /// <summary>
    /// 戦闘終了かどうかを判断
    /// </summary>
    /// <returns><c>true</c> if this instance judges battle; otherwise, <c>false</c>.</returns>
    private bool JudgesBattle()
    {
        // 敵生存数が0
        if (enemyUnits.Count <= 0)
        {
            // 次の敵Waveが無い場合は勝利
            if (!questUnits.ContainsKey(currentSortOrder + 1))
            {
                // Victory needs no live enemies and no wave keyed currentSortOrder + 1. When
                // enemies are gone but such a wave exists, the else branch is skipped and false is
                // returned, so the losing conditions are not checked in that state.
                Block = true;
                btnBattleMenu.GetComponent<Button>().enabled = false;
                btnBattleMenu.GetComponent<Button>().interactable = false;
                btnBattleEndHome.SetActive(true);

                // 最後にリワード獲得
                if (!isTutorial)
                {
                    // The review flag, rewards and saves run only outside the tutorial. Rewards
                    // come from quest level, quest unit id and best combo, and are saved only when
                    // the list is non-empty; quest progress and drops are saved regardless.
                    SingletonMonoBehaviourFast<UserManager>.Instance.SetRecommandReview(this.MaxComboNumber);
                    var urs = SingletonMonoBehaviourFast<UserManager>.Instance.GetBattleReward(questLevel, questUnitId, MaxComboNumber); 
                    SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUserQuest(questUnitId, questLevel);
                    if (urs != null && urs.Count > 0)
                    {
                        SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUserRewards(urs);
                    }
                    SingletonMonoBehaviourFast<UserManager>.Instance.SyncSaveUser(DropGold, DropFood, DropMedal, DropSmedal, DropRuby);
                }
                
                // The result image is swapped to the win sprite and sized to it before the result
                // animation restarts.
                battleResult.GetComponent<Image>().sprite = this.FindSprite(spritesRootPath + "/win", "win");
                battleResult.GetComponent<Image>().SetNativeSize();
                if (battleResult.activeSelf == false)
                {
                    battleResult.SetActive(true);
                }

                // 6_4 プロダクトバックログ バトルの結果ウィンドウバグ改修
                if (boxResult.activeSelf == false)
                {
                    boxResult.SetActive(true);
                }
                
                animBattleResult.enabled = true;
                // Layer -1 with normalized time 0 restarts the BattleResult state from its
                // beginning.
                animBattleResult.Play("BattleResult", -1, 0f);
                SingletonMonoBehaviourFast<AudioManager>.Instance.StopIntroAndLoopBGM();
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_win", 1.0f);
                ActivateMenuButton(true);
                return true;
            }
        }
        else if ((partyUnits.Count <= 0) || (RemainingTurnNumber <= 0)) // 6_7 プロダクトバックログ コンボ0の戦闘終了後
        {
            // Defeat means no party units are left or no turns remain. Unlike the win path, only
            // the menu Button's enabled flag is cleared here, and nothing is saved.
            Block = true;
            btnBattleMenu.GetComponent<Button>().enabled = false;
            btnBattleEndHome.SetActive(true);
            battleResult.GetComponent<Image>().sprite = this.FindSprite(spritesRootPath + "/lose", "lose");
            battleResult.GetComponent<Image>().SetNativeSize();
            battleResult.SetActive(true);
            // 6_4 プロダクトバックログ バトルの結果ウィンドウバグ改修
            if (boxResult.activeSelf == false)
            {
                boxResult.SetActive(true);
            }

            animBattleResult.enabled = true;
            animBattleResult.Play("BattleResult", -1, 0f);
            SingletonMonoBehaviourFast<AudioManager>.Instance.StopIntroAndLoopBGM();
            SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_lose");
            ActivateMenuButton(true);
            return true;
        }
        return false;
    } // JudgesBattle

    /// <summary>
    /// コンボ数が7以上の場合、タクティック枚数を1枚増やす（最大5枚）
    /// </summary>
    private void CalcTacticNum()
    {
        // Integer division, so any comboCount of 7 or more gives m ≥ 1. At most one card is added
        // per call, so 21 combos still add only one, and TacticNum stops at 5.
        var m = (comboCount) / 7;

        if ((m >= 1) && (TacticNum < 5))
        {
            TacticNum++;
        }
    }

    /// <summary>
    /// エネミーイベント
    /// </summary>
    /// <returns>The event.</returns>                           
    private IEnumerator EnemyEvent()
    {
        // Both sides are rescanned first so clashedEnemyUnits reflects the current board before
        // deciding who moves.
        this.ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        this.ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);

        // ガツガツ数の保存をしておく
        int beforeGutsNum = EnemyGutsNum;

        // エネミーユニットの移動開始直前にタイル座標番号を取得しておく。
        Dictionary<GameObject, string> tileIds = new Dictionary<GameObject, string>();

        List<GameObject> clashedEnemyKeys = new List<GameObject>(clashedEnemyUnits.Keys);

        // Dictionaryのキーを入れたリストをKeyで回す！
        if (clashedEnemyKeys != null)
        {
            for (int i = 0; i < clashedEnemyKeys.Count; i++)
            {
                if (clashedEnemyKeys[i] != null)
                {
                    tileIds.Add(clashedEnemyKeys[i], clashedEnemyKeys[i].transform.parent.tag);                   
                }
            }
        }

        // Link groups are computed once, from the clash state before any enemy moves, and reused
        // for every unit in the loop.
        var linkedUnitsWithClashForEnemy = GetLinkedUnitsWithClash(clashedEnemyUnits, enemyUnits, true);
        foreach (var key in enemyUnits.Keys)
        {
            // ターンが0のユニットのみ動かす
            var currentTurn = this.GetTurn(enemyUnits[key]);
            // Only enemies whose counter is 0 act this turn; the others just count down in
            // SubtractTurn at the end.
            if (currentTurn == 0)
            {
                // Rescans without drawing so clashedEnemyUnits is current after earlier enemies in
                // this loop have moved.
                ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, false, false);
                List<GameObject> tmpEnemyList = null;

                List<GameObject> linkedUnits = null;
                linkedUnitsWithClashForEnemy.TryGetValue(enemyUnits[key], out linkedUnits);
                bool alreadyLinkedUnitsAttacked = false;
                // If any unit linked to this enemy already has targets, the enemy counts as part
                // of an attacking group and stays in place.
                for (int i = 0; i < linkedUnits.Count; ++i)
                {
                    List<GameObject> value = null;
                    clashedEnemyUnits.TryGetValue(linkedUnits[i], out value);
                    if ((value != null) && (value.Count > 0))
                    {
                        alreadyLinkedUnitsAttacked = true;
                        break;
                    }
                }

                clashedEnemyUnits.TryGetValue(enemyUnits[key], out tmpEnemyList);
                // An enemy moves only when it has no targets of its own and no linked unit has
                // any.
                if (tmpEnemyList == null || tmpEnemyList.Count == 0)
                {
                    // 味方が居ない時は、全ての赤線を無くす
                    if (!alreadyLinkedUnitsAttacked) // 6_4　プロダクトバックログ　*6_1最後Wave防衛対象外ユニットの攻撃バグが直っていない
                    {
                        // Before the move, enemy ranges are hidden. Every "Line" object whose
                        // name, split at '_', has an enemy key as its first or second part is
                        // deactivated. Line names need at least one '_', or li[1] is out of range.
                        this.ActiveEnemyRange(false);

                        GameObject[] lines = GameObject.FindGameObjectsWithTag("Line");
                        for (var i = 0; i < lines.Length; i++)
                        {
                            string[] li = lines[i].name.Split('_');
                            if (enemyUnits.ContainsKey(li[0]) ||
                                enemyUnits.ContainsKey(li[1]))
                            {
                                lines[i].SetActive(false);
                            }
                        }                      
                        // Each move finishes before the next enemy is examined.
                        yield return StartCoroutine(MoveEnemy(enemyUnits[key]));      
                    }                                           
                }                
            }
        }

        // 作ったユニットをスキャンして連結ユニットを抜き出し。その対象に対して、攻撃範囲も表示する
        this.ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        // After all moves, both sides are rescanned with drawing so targets, ranges and links
        // match the new layout.
        this.ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
        
        // ターゲット判定
        yield return StartCoroutine(SetTargetNumIE(clashedPartyUnits, GetLinkedUnitsWithClash(clashedPartyUnits, partyUnits, true)));
        // Target numbers are assigned for the party first, then for enemies using fresh link
        // groups.
        var linkedEnemyUnits = GetLinkedUnitsWithClash(clashedEnemyUnits, enemyUnits, true);
        yield return StartCoroutine(SetTargetNumIE(clashedEnemyUnits, linkedEnemyUnits));

        // 赤線再度表示させる
        SwitchRange(BattleUnit.BattleUnitType.All);

        // 攻撃開始演出用
        yield return StartCoroutine(TacticEvent(BattleUnit.BattleUnitType.Enemy));
        // The enemy side runs tactic effects first, then the tactic attack, then the normal attack
        // with link groups recomputed from the current clashes.
        yield return StartCoroutine(TacticAttack(BattleUnit.BattleUnitType.Enemy));
        yield return StartCoroutine(Attack(clashedEnemyUnits, GetLinkedUnitsWithClash(clashedEnemyUnits, enemyUnits, true), true));

        // 作ったユニットをスキャンして連結ユニットを抜き出し。その対象に対して、攻撃範囲も表示する
        this.ScanBattleField(partyUnits, enemyUnits, ref clashedPartyUnits, linkedPartyTile, noLinkedPartyTile, spriteTile6, startLineColorOfParty, endLineColorOfParty, 20, 21, false);
        // The field is rescanned after the attack. The guts-up cut-in then compares EnemyGutsNum
        // with the value saved before the turn began.
        this.ScanBattleField(enemyUnits, partyUnits, ref clashedEnemyUnits, linkedEnemyTile, noLinkedEnemyTile, linkedEnemyTile, startLineColorOfEnemy, endLineColorOfEnemy, 21, 23, false);
        // 敵ターン開始前のガツガツ数と比較し、攻撃後に変化していればガツガツupの演出を見せる
        yield return StartCoroutine(CutInGutsUpEffect(this.EnemyGutsNum, beforeGutsNum, questUnitId));

        //6_3 プロダクトパックログ タクティックカードの枚数増減
        CalcTacticNum();

        // タグエネミーのターンをマイナス１する。
        SubtractTurn();

        // The tactic count and enemy counters are updated last, so enemies that acted at 0 wrap to
        // their base turn here.
        yield return null;
    } // EnemyEvent

    /// <summary>
    /// タクティックユニットの起動にかかせないエフェクトイベント処理
    /// </summary>
    /// <param name="unitType">Unit type.</param>
    private IEnumerator TacticEvent(BattleUnit.BattleUnitType unitType)
    {
        // With no tactic cards, the Blank cover is shown and the circle animation stopped. Both
        // pending tactic id lists are cleared and tactic lines removed from both sides, so pending
        // tactics are discarded rather than kept.
        if (TacticNum > 0)
        {                              
            GameObjectUtility.FindChild("Blank", tacticUnit).SetActive(false);
        }
        else
        {           
            GameObjectUtility.FindChild("Blank", tacticUnit).SetActive(true);
            animCircle.enabled = false;
            tacticBattlePartyUnitIds.Clear();
            tacticBattleEnemyUnitIds.Clear();
            RemoveTacticLinesOfUnitGroup(partyUnits);
            RemoveTacticLinesOfUnitGroup(enemyUnits);
            yield break;
        }

        // There is nothing to show when the requested side has no pending tactic units.
        if (unitType == BattleUnit.BattleUnitType.Party && tacticBattlePartyUnitIds.Count <= 0)
        {                        
            yield break;
        }

        if (unitType == BattleUnit.BattleUnitType.Enemy && tacticBattleEnemyUnitIds.Count <= 0)
        {                        
            yield break;
        }

        // 先に味方、敵を区別してリストを，辞書を参照できるようにしておく
        List<string> tacticBattleUnitIds = null;
        Dictionary<string, GameObject> myUnits = null;
        bool isParty = true;
        // Picks the pending id list and unit dictionary for the requested side, and isParty is
        // later passed to DoTacticEffect. Any other unitType leaves the list null and ends the
        // event at the check below.
        if (unitType == BattleUnit.BattleUnitType.Party)
        {
            tacticBattleUnitIds = tacticBattlePartyUnitIds;
            myUnits = partyUnits;
        }
        else if (unitType == BattleUnit.BattleUnitType.Enemy)
        {
            tacticBattleUnitIds = tacticBattleEnemyUnitIds;
            myUnits = enemyUnits;
            isParty = false;
        }

        if (tacticBattleUnitIds == null)
        {
            yield break;
        }

        if (TacticNum > 0)
        {
            // The circle animation plays for 0.5 s before any card appears.
            animCircle.enabled = true;
            animCircle.Play("Circle", -1, 0f);
            yield return new WaitForSeconds(0.5f);
        }

        List<BattleUnit> tacticBus = new List<BattleUnit>();
        // どのタクティックシートが発動したかの演出画像を出す
        foreach (var battleUnitId in tacticBattleUnitIds)
        {
            var tacticTypeId = 0;
            // Ids whose unit is missing or destroyed keep tacticTypeId 0 and are skipped, as are
            // units whose tactic type id is 0.
            if (myUnits.ContainsKey(battleUnitId) && myUnits[battleUnitId] != null)
            {
                tacticTypeId = myUnits[battleUnitId].GetComponent<BattleUnit>().Unit.Tactic.TacticTypeId;
            }
            
            if (tacticTypeId != 0)
            {                   
                BattleUnit bu = myUnits[battleUnitId].GetComponent<BattleUnit>();

                tacticBus.Add(bu);
                                
                // Sprite and bundle share the name "unit_f_<size>_<unitId>", with the size picked
                // from the screen width. The load finishes before the card box is shown.
                var imgNm = "unit_f_" + GameUtils.GetFullUnitSizeAssetBundle(Screen.width).ToString() + "_" + bu.Unit.UnitId.ToString();
                var assetBundleNm = imgNm;
                yield return StartCoroutine(SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundleCoroutine(assetBundleNm, imgNm, tacticEffectUnitObj));
                if (BoxTactic.activeSelf == false)
                {
                    BoxTactic.SetActive(true);
                }
                
                // The menu button stays hidden until every card and effect has played.
                btnBattleMenu.SetActive(false);
                //タクティックのプロパティをセットする
                TacticTypeName = bu.Unit.Tactic.TacticTypeName;
                int tacticEffectNum = GameUtils.CalcTacticEffectNum(bu);
                // The label is the effect number plus base point, a space, then the attack type
                // name. Attack type 6 also appends the remaining-uses count.
                if (bu.Unit.Tactic.TacticAttackTypeId == 6)
                {
                    // 三直線テレポートの場合、"残り新規"を表記
                    TacticAttackTypeName = tacticEffectNum.ToString() + bu.Unit.Tactic.TacticBasePoint + " " + bu.Unit.Tactic.TacticAttackTypeName + " 残り" + bu.Unit.Tactic.TacticEffectiveNum.ToString() + "回";
                }
                else
                {
                    TacticAttackTypeName = tacticEffectNum.ToString() + bu.Unit.Tactic.TacticBasePoint + " " + bu.Unit.Tactic.TacticAttackTypeName;
                }

                animTactic.enabled = true;
                animTactic.Play("Tactic", -1, 0f);
                SingletonMonoBehaviourFast<AudioManager>.Instance.PlaySE("se_skill");
                // After 10 frames, the loop runs only while the animator reports the Tactic state.
                // It checks each frame until one full play (normalizedTime ≥ 1), then hides the
                // box and disables the animator.
                yield return WaitFrame(10);                
                while (animTactic.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.Tactic")) 
                {
                    yield return null;
                    AnimatorStateInfo info = animTactic.GetCurrentAnimatorStateInfo(0); 
                    if (info.normalizedTime >= 1.0f)
                    { 
                        BoxTactic.SetActive(false);
                        animTactic.enabled = false;
                        break;                        
                    }
                }                                
            }
        }

        // タクティック演出後の効果イベント
        for (int i = 0; i < tacticBus.Count; ++i)
        {
            // Effects are applied only after all cards have been shown, in the same order as the
            // ids, with 0.4 s between them.
            yield return StartCoroutine(DoTacticEffect(tacticBus[i], isParty));
            yield return new WaitForSeconds(0.4f);
        } 
        // The button is restored even when no card was shown, since it is hidden only inside the
        // card loop.
        btnBattleMenu.SetActive(true);

        yield return null;
    } // TacticEvent

} // BattleView
