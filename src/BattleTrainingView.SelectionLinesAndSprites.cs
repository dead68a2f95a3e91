/*
 * Draws and hides the links between battle units whose attack ranges touch, recolours unit bases,
 * and swaps attack-range tile sprites to show linked, normal and selected states. ScanBattleField
 * drives the display, calling Line to create or reuse LineRenderer children and
 * SelectAttackRangeSprite to repaint range tiles. Lines live under each unit's parent, tagged
 * "Line" and named "idA_idB" or "tactic_id", so later scans find them by name to reuse or
 * deactivate them. SelectTile and UnSelectTile raise and restore a held unit's sorting layers and
 * range tags; SelectTile stores a fade coroutine in FadeInOutCoroutine, and UnSelectTile stops it.
 * CreateBattleEnemyUnit fills the id-keyed dictionaries (enemyUnits, enemyUnitsRanges, unitBases,
 * unitObjects) that the scan and sprite lookups read.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/*
	KOF

	File: BattleTrainingView.cs
	Description:戦闘訓練の画面表示を処理するビュー
*/

public partial class BattleTrainingView : View{

    //バトルフィールドをスキャン
	private void ScanBattleField(Dictionary<string, GameObject> myUnitGroup, Dictionary<string, GameObject> otherUnitGroup, ref Dictionary<GameObject, List<GameObject>> clashedUnits, string linkedTile, string normalTile, string selectedTile, Color startColor, Color endColor, int mySortingOrder = 20, int otherSortingOrder = 22, bool exclusionHoldUnit = false){

		// clashedUnits is replaced by a fresh map on every call, so the caller sees only this
		// scan's contacts; isEachLinked is indexed in the same order as myUnitGroupKeys.
		clashedUnits = new Dictionary<GameObject, List<GameObject>>();
		bool[] isEachLinked = new bool[myUnitGroup.Count];
		List<string> myUnitGroupKeys = new List<string>(myUnitGroup.Keys);
		List<string> otherUnitGroupKeys = new List<string>(otherUnitGroup.Keys);
		BattleUnit.BattleUnitType batopType = BattleUnit.BattleUnitType.None;

		//自分ユニットの攻撃範囲内に⽬標ユニットの範囲があれば繋げる
		//自分ユニットのすべてに対して確認
		for(int i = 0;i < myUnitGroup.Count;i++){

			//打ち鳴らすユニット判断用
			//ユニット台（底）の色を変更するため
			//ユニット種別を取得
			if(batopType == BattleUnit.BattleUnitType.None) batopType = myUnitGroup[myUnitGroupKeys[i]].GetComponent<BattleUnit>().UType;

			// With exclusionHoldUnit set, the held unit is skipped entirely: it gets no contact
			// entry, no pair checks, no tactic check and no selected tile in this scan.
			if(exclusionHoldUnit && myUnitGroup[myUnitGroupKeys[i]].Equals(holdUnit)) continue;

			string myUnitGroupKey = myUnitGroupKeys[i];
			List<GameObject> contactUnits = new List<GameObject> ();
			for(int j = 0;j < otherUnitGroup.Count;j++){

				string otherUnitGroupKey = otherUnitGroupKeys[j];
				// Unseen target keys are seeded with false so later reads of targetMarks find an
				// entry for every opposing unit.
				if(!targetMarks.ContainsKey (otherUnitGroupKey)) targetMarks[otherUnitGroupKey] = false;

				if(exclusionHoldUnit && otherUnitGroup[otherUnitGroupKey].Equals(holdUnit)) continue;
				
				// On contact the target is recorded and the line is drawn with toOtherGroupUnit
				// true, which makes Line shift its origin and narrow it. Otherwise, any existing
				// line between the two units, under either name order, is deactivated rather than
				// destroyed, so Line can reuse it later.
				if(IsContactWithRangeAndUnit(myUnitGroup[myUnitGroupKey], otherUnitGroup[otherUnitGroupKey], 42f, true)){
                    contactUnits.Add(otherUnitGroup[otherUnitGroupKey]);
					Line(myUnitGroup[myUnitGroupKey], otherUnitGroup[otherUnitGroupKey],!isDuringFlick,startColor,endColor, true,mySortingOrder,otherSortingOrder);	
				}else{
					
					List<GameObject> clashedPartyLines = GameObjectUtility.FindChildrenWithTag("Line", myUnitGroup[myUnitGroupKey].transform.parent.gameObject); 
					if(clashedPartyLines != null){
						foreach(GameObject clashedPartyLine in clashedPartyLines){
							if(clashedPartyLine.name.Equals (myUnitGroup[myUnitGroupKey].GetComponent<BattleUnit>().BattleUnitId + "_" + otherUnitGroup[otherUnitGroupKey].GetComponent<BattleUnit>().BattleUnitId) || 
								clashedPartyLine.name.Equals (otherUnitGroup[otherUnitGroupKey].GetComponent<BattleUnit>().BattleUnitId + "_" + myUnitGroup[myUnitGroupKey].GetComponent<BattleUnit>().BattleUnitId)){
								clashedPartyLine.SetActive(false);
							}
						}
					}
				}
			}

			//相手側のユニットと繋げていたら、
			//連結マークを表示させる
			//相手側にタゲマが表示される
			clashedUnits.Add(myUnitGroup[myUnitGroupKey], contactUnits);

			//自分側のユニット複数を繋げてターゲットを明示する線を描く
 			for(int j = (i + 1);j < myUnitGroup.Count;j++){
				
				// Pairs run only with j greater than i, so each pair of own units is checked once;
				// the held-unit and same-object checks skip pairs that must not be linked.
				if(exclusionHoldUnit && myUnitGroup[myUnitGroupKeys[j]].Equals(holdUnit)) continue;
				
				if(myUnitGroup[myUnitGroupKeys[i]].Equals(myUnitGroup[myUnitGroupKeys[j]])) continue;

				// From here on, the base colour follows the type of unit i; before the first pair,
				// batopType holds the type of the first unit in the group.
				batopType = myUnitGroup[myUnitGroupKeys[i]].GetComponent<BattleUnit>().UType;
				
				//自分の攻撃範囲に自分の攻撃範囲が重なっていれば繋げる
				if(IsContactWithRangeAndRange(myUnitGroup[myUnitGroupKeys[i]], myUnitGroup[myUnitGroupKeys[j]], 42f, true)){
					// Own-group and tactic lines use sorting orders one below those given for
					// lines to the other group.
					Line(myUnitGroup[myUnitGroupKeys[i]], myUnitGroup[myUnitGroupKeys[j]],!isDuringFlick,startColor,endColor, false,mySortingOrder-1,otherSortingOrder-1);

					//自分の攻撃範囲に自分の攻撃範囲が重なっていれば他方の戦場ユニットを含む戦場ユニットは連結されていると見なす
					isEachLinked[i] = true;
					// Marking both ends protects them from the reset branch of later
					// non-overlapping pairs, so a unit ends the scan linked if any pair containing
					// it overlaps. With units A, B and C where only B and C overlap, pair A–B
					// first resets B to normal, then pair B–C marks B linked and repaints it.
					isEachLinked[j] = true;

					//ユニット台の色を変える
					if(unitBases.ContainsKey(myUnitGroupKeys[i])) unitBases[myUnitGroupKeys[i]].GetComponent<Image>().color = GetUnitBaseColor(batopType);
					if(unitBases.ContainsKey(myUnitGroupKeys[j])) unitBases[myUnitGroupKeys[j]].GetComponent<Image>().color = GetUnitBaseColor(batopType);

					//選ばれたユニットではないとき連結しているタイルで上書き
					//連結していることを分からせるようにする
					if(myUnitGroup.ContainsKey(myUnitGroupKeys [i]) && !IsHoldUnit(myUnitGroup[myUnitGroupKeys [i]])) SelectAttackRangeSprite(myUnitGroup[myUnitGroupKeys [i]], "Sprites/"+linkedTile, linkedTile);
					if(myUnitGroup.ContainsKey(myUnitGroupKeys [j]) && !IsHoldUnit(myUnitGroup[myUnitGroupKeys [j]])) SelectAttackRangeSprite(myUnitGroup[myUnitGroupKeys [j]], "Sprites/"+linkedTile, linkedTile);
				}else{
					
					//戦場にいるユニットのリンクを消す
					List<GameObject> clashedPartyLines = GameObjectUtility.FindChildrenWithTag("Line", myUnitGroup[myUnitGroupKeys[i]].transform.parent.gameObject); 
					if(clashedPartyLines != null){
						foreach(GameObject clashedPartyLine in clashedPartyLines){
							if(clashedPartyLine.name.Equals (myUnitGroup[myUnitGroupKeys[i]].GetComponent<BattleUnit>().BattleUnitId + "_" + myUnitGroup[myUnitGroupKeys[j]].GetComponent<BattleUnit>().BattleUnitId) || 
								clashedPartyLine.name.Equals (myUnitGroup[myUnitGroupKeys[j]].GetComponent<BattleUnit>().BattleUnitId + "_" + myUnitGroup[myUnitGroupKeys[i]].GetComponent<BattleUnit>().BattleUnitId)){
								// The line is looked up under both "i_j" and "j_i" names because
								// Line may have created it from either end.
								clashedPartyLine.SetActive(false);
							}
						}
					}
					//ユニット台の色を変える
					if(unitBases.ContainsKey(myUnitGroupKeys[i]) && !isEachLinked[i]) unitBases[myUnitGroupKeys[i]].GetComponent<Image>().color = GetUnitBaseColor(batopType, false);
					if(unitBases.ContainsKey(myUnitGroupKeys[j]) && !isEachLinked[j]) unitBases[myUnitGroupKeys[j]].GetComponent<Image>().color = GetUnitBaseColor(batopType, false);
					//選ばれたユニットではないとき各種タイルで上書き
					//連結しているタイルではないので一旦初期の攻撃範囲に戻す
					if(!isEachLinked[i] && myUnitGroup.ContainsKey (myUnitGroupKeys [i]) && !IsHoldUnit(myUnitGroup[myUnitGroupKeys [i]])) SelectAttackRangeSprite(myUnitGroup[myUnitGroupKeys [i]], "Sprites/"+normalTile, normalTile);
					if(!isEachLinked[j] && myUnitGroup.ContainsKey(myUnitGroupKeys [j]) && !IsHoldUnit(myUnitGroup[myUnitGroupKeys [j]])) SelectAttackRangeSprite(myUnitGroup[myUnitGroupKeys [j]], "Sprites/"+normalTile, normalTile);
				}
			}
			
			//タクティックに繋がっていたら、
			//タクティックの方に線とリンクマークを表示させる
			if(IsContactWithRangeAndTactic(myUnitGroup[myUnitGroupKeys[i]], 42f)){
				// If tacticUnit has no BattleUnit, Line names this line "tactic_" plus the unit's
				// id, which is the name searched for when hiding it below.
				Line(myUnitGroup[myUnitGroupKeys[i]], tacticUnit,!isDuringFlick,startColor,endColor,false,mySortingOrder-1,otherSortingOrder-1);
				//リンクしているマークに変更
				if(unitObjects.ContainsKey(myUnitGroupKeys[i])) unitObjects[myUnitGroupKeys[i]].GetComponent<Image>().material = linkedMaterial;
			}else{
				//連結マークが出ていたら消す
				if(unitObjects.ContainsKey(myUnitGroupKeys[i])) unitObjects[myUnitGroupKeys[i]].GetComponent<Image>().material = null;
				//戦場にあるユニットからタクティックの方に引いたlineは消す
				string lineName = "tactic_" + myUnitGroup[myUnitGroupKeys[i]].GetComponent<BattleUnit>().BattleUnitId;
				// Only the tactic line is deactivated; lines between units are handled by the
				// loops above.
				List<GameObject> clashedBattleFieldLines = GameObjectUtility.FindChildrenWithTag("Line", myUnitGroup[myUnitGroupKeys[i]].transform.parent.gameObject); 
				if(clashedBattleFieldLines != null){
					foreach(GameObject clashedBattleFieldLinewithTactic in clashedBattleFieldLines){
						if(clashedBattleFieldLinewithTactic.name.Equals (lineName)){
							clashedBattleFieldLinewithTactic.SetActive(false);
						}
					}
				}
			}

			//選択したユニット（戦場、パーティー関係なく）は、連結しているタイルとは変える
			if(IsHoldUnit(myUnitGroup[myUnitGroupKeys[i]])) SelectAttackRangeSprite(myUnitGroup[myUnitGroupKeys[i]], "Sprites/"+selectedTile, selectedTile);
		}
		
		//何も繋げないとき
		//連結マークを表示させない
		SetLinkedMarks (false);

		//何も繋げないとき
		//ターゲットマークを非表示にさせる
		SetTargetMarks (false);

		//結ばれていたらターゲットマーカーの画像に数字を表示
		SetTargetNum(clashedUnits, GetLinkedUnitsWithClash(clashedUnits, myUnitGroup, true));
	}

	/// <summary>
	/// Party units use partyLinkedUnitBaseColor when linked and white otherwise; enemies switch
	/// between enemyLinkedUnitBaseColor and enemyUnitBaseColor; any other type gets white in both
	/// states.
	/// </summary>
	private Color GetUnitBaseColor(BattleUnit.BattleUnitType battleUnitType, bool on = true){
		if(battleUnitType == BattleUnit.BattleUnitType.Party){
			if(on) return partyLinkedUnitBaseColor;
			return Color.white;
		}else if(battleUnitType == BattleUnit.BattleUnitType.Enemy){
			if(on) return enemyLinkedUnitBaseColor;
			return enemyUnitBaseColor;
		}
		return Color.white;
	}

	/// <summary>
	/// Returns yellow for both Party and Enemy, and white for any other type.
	/// </summary>
	private Color GetTacticLineColor(BattleUnit.BattleUnitType battleUnitType){
		if(battleUnitType == BattleUnit.BattleUnitType.Party) return Color.yellow;
		else if(battleUnitType == BattleUnit.BattleUnitType.Enemy) return Color.yellow;
		return Color.white;
	}

	/// <summary>
	/// Sets every entry of every linkedMarks array to flag.
	/// </summary>
	private void SetLinkedMarks(bool flag){
		foreach(string key in linkedMarks.Keys){
			for(int i = 0;i < linkedMarks[key].Length;i++){
				linkedMarks[key][i] = flag;
			}
		}
	}

	/// <summary>
	/// Existing keys for party and enemy units take flag, while keys not yet present are added as
	/// false even when flag is true.
	/// </summary>
	private void SetTargetMarks(bool flag){
		foreach(string partyUnitkey in partyUnits.Keys){	
			if(targetMarks.ContainsKey(partyUnitkey)) targetMarks[partyUnitkey] = flag;
			else targetMarks[partyUnitkey] = false;
		}
		foreach(string enemyUnitkey in enemyUnits.Keys){	
			if(targetMarks.ContainsKey(enemyUnitkey)) targetMarks[enemyUnitkey] = flag;
			else targetMarks[enemyUnitkey] = false;
		}
	}

	/// <summary>
	/// Uses the party line colours, the default sorting orders 20 and 22, and keeps the held unit
	/// in the scan.
	/// </summary>
	private void ScanBattleField(Dictionary<string, GameObject> myUnitGroup, Dictionary<string, GameObject> otherUnitGroup, ref Dictionary<GameObject, List<GameObject>> clashedUnits, string linkedTile, string normalTile, string selectedTile){
		ScanBattleField (myUnitGroup, otherUnitGroup, ref clashedUnits, linkedTile, normalTile, selectedTile, startLineColorOfParty, endLineColorOfParty);
	}

	/// <summary>
	/// Returns true only when a touched tile name and holdTile both exist, no flick is in progress,
	/// the tap lies within 50 world units of touchPoint on both axes, and the touched tile is the
	/// held tile.
	/// </summary>
	private bool ValidateHoldUnit(Vector3 tapPoint){
		
		bool isSamePos = IsSamePosition (tapPoint, touchPoint, 50f);

		if(touchTileName == null) return false;

		if (touchTileName == null || holdTile == null || isDuringFlick || !isSamePos || !touchTileName.Equals(holdTile.name)) return false;
		
		return true;
	}

	//回転させる
	private void RotateAttackRange(float x, float y, float z){
		// Rotates the held unit's attack range, then rotates every child by the opposite z amount.
		// For rotations about z alone the child's net angle cancels, so the tiles swing around the
		// parent while keeping their on-screen orientation.
		GameObject attackRange = GameObjectUtility.FindChild (gameObjAttackRange, holdUnit);
		List<GameObject> attackRangeChildren = GameObjectUtility.FindChildren (attackRange);

		if (attackRange != null) {
			//親の攻撃範囲を回転させる
			attackRange.transform.Rotate (x, y, z);
			//親に回転をつけた反対の回転を子のオブジェクトにつけていく
			foreach (GameObject child in attackRangeChildren) {
				child.transform.Rotate (x, y, -z);
			}
		}
	}
	//回転させる
	private void RotateAttackRange(GameObject go, float x, float y, float z){
		// Same as the overload above, but for any unit passed in rather than holdUnit.
		GameObject attackRange = GameObjectUtility.FindChild (gameObjAttackRange, go);
		List<GameObject> attackRangeChildren = GameObjectUtility.FindChildren (attackRange);

		if (attackRange != null) {
			//親の攻撃範囲を回転させる
			attackRange.transform.Rotate (x, y, z);
			//親に回転をつけた反対の回転を子のオブジェクトにつけていく
			foreach (GameObject child in attackRangeChildren) {
				child.transform.Rotate (x, y, -z);
			}
		}
	}

 	// 第１引数に対する、第２引数の座標が範囲内であれば、true
	// 指の挙動に、多少の誤差は必要
	private bool IsSamePosition(Vector3 firstPos, Vector3 secondPos, float offset){
		// Both screen points are converted through Camera.main, so offset is measured in that
		// camera's world units, not in pixels.
		Vector3 firstPosWorld = Camera.main.ScreenToWorldPoint(firstPos);
		Vector3 secondPosWorld = Camera.main.ScreenToWorldPoint(secondPos);

		if(IsSamePosition(firstPosWorld.x, secondPosWorld.x, offset) && IsSamePosition(firstPosWorld.y, secondPosWorld.y, offset)) return true;
		return false;
	}

	//誤差込みで値が一致しているかを視る
	private bool IsSamePosition(float releasePos, float touchPos, float offset){
		// The tolerance is inclusive on each axis: with offset 50, values 100 and 150 match, while
		// 100 and 150.1 do not.
		if (releasePos == touchPos) return true;
		//误差
		if(releasePos > touchPos && releasePos - touchPos <= offset) return true;
		if(releasePos < touchPos && touchPos - releasePos <= offset) return true;
		return false;
	}

	//指定したものを光らせたり、優先起き面順を変更させるため
	private void SelectPartyUnit(GameObject partyUnit){

		// Raises the unit's base and target mark to the "DynamicUnit" layer and its range tiles to
		// "DynamicRange". It retags the tiles "HoldRange" so drag handling treats them as the held
		// range; UnSelectTile reverses all of this.
		GameObject unitBase = GameObjectUtility.FindChild ("UnitBase", partyUnit);
		GameObject targetMarkObj = GameObjectUtility.FindChild (gameObjTargetMark, partyUnit);
		GameObject attackRange = GameObjectUtility.FindChild (gameObjAttackRange, partyUnit); 
		List<GameObject> attackRangeChildren =  GameObjectUtility.FindChildren(attackRange);								// 攻撃範囲

		unitBase.GetComponent<Canvas> ().sortingLayerName = "DynamicUnit";
		targetMarkObj.GetComponent<Canvas> ().sortingLayerName = "DynamicUnit";
		foreach (GameObject attackRangeChild in attackRangeChildren) {
			attackRangeChild.GetComponent<Canvas> ().sortingLayerName = "DynamicRange";
			//回転ドラグ用に攻撃範囲にホールドタグを入れてドラグ処理を効かせる 
			attackRangeChild.tag = "HoldRange";
		}

		//[bug240]Gerarubaタイルはサポートがここにぶら下がってしまうので直規定になるタイル13~⼋クダさせる
		//重なる重なないの判定は、すべて攻撃できるタイルの上下左右縦横斜め確認するので、Gerarubaタイルは
		//直下に攻撃できるタイルがない。しかし、攻撃できるタイルになる。そのことを表示させるための措置。
		List<int> nextTiles = CheckNextTile (holdTile);

		//FaceObjectで隠しているタイルを表示する準備をする
		//金⾊よりではないタイルも隣接していれば表⽰されるようになる
		BaseTiles.GetComponent<Image>().color = new Color(Color.white.r,Color.white.g,Color.white.b,100/255f);
		// Base tiles are dimmed to alpha 100/255, about 0.39, and only the held tile and its
		// neighbours from CheckNextTile keep their "B_" images enabled.
		for(int i = 0;i < tileNum;i++){
			bool flag = false;
			// The held tile's index is the second '_'-separated part of its tag, so a tag like
			// "T_7" gives 7. int.Parse throws if that part is missing or not a number.
			if(nextTiles.Contains(i) || int.Parse(holdTile.tag.Split('_')[1]) == i){
				flag = true;
			}
			// Each index from 0 to tileNum - 1 must have an object tagged "B_" plus the index, or
			// GetComponent is called on a missing object.
			GameObject.FindGameObjectWithTag("B_"+i).GetComponent<Image>().enabled = flag;
		}	
	}

	//ドラグで選択されたタイルを透明度をなくす（暗くさせない）
	private void SelectTile(GameObject go){

		// A null tile does nothing. Otherwise the party unit on it is selected, its range is
		// painted with spriteTile6, and those images begin fading.
		if (go == null)
			return;

		GameObject partyUnit = GameObjectUtility.FindChild(gameObjPartyUnit, go);
		SelectPartyUnit (partyUnit);
		RestartFadeInOut (SelectAttackRangeSprite(partyUnit, "Sprites/"+spriteTile6, spriteTile6));
	}

    //mySortingOrder：myUnitGroupの層番号
    //otherSortingOrder：otherUnitGroupの層番号
	private void Line(GameObject startGo, GameObject endGo, bool order, Color startColor, Color endColor, bool toOtherGroupUnit, int mySortingOrder, int otherSortingOrder){
		
		// Existing lines are searched among the start unit's siblings, because new lines are added
		// as children of the start unit's parent.
		List<GameObject> lines = GameObjectUtility.FindChildrenWithTag ("Line", startGo.transform.parent.gameObject); 

		GameObject line = null;
		//ターゲットを明示するとき
		string lineName = "tactic_" + startGo.GetComponent<BattleUnit> ().BattleUnitId;
		// With no BattleUnit on endGo, the line is named "tactic_" plus the start id and the empty
		// opposite name never matches.
		string oppoLinkName = string.Empty;

		//ターゲット先にターゲットが存在すれば
		if (endGo.GetComponent<BattleUnit> () != null) {
			lineName = startGo.GetComponent<BattleUnit> ().BattleUnitId + "_" + endGo.GetComponent<BattleUnit> ().BattleUnitId;
			oppoLinkName = endGo.GetComponent<BattleUnit> ().BattleUnitId + "_" + startGo.GetComponent<BattleUnit> ().BattleUnitId;
		}
			 
		if(lines != null){
			foreach(GameObject childLine in lines){
				// A line found under either direction's name is reactivated and reused; only the
				// first match is taken.
				if(childLine.name.Equals (lineName) || childLine.name.Equals (oppoLinkName)){
					line = childLine;
					line.SetActive (true);
					break;
				}
			}
		}

		LineRenderer lineRenderer = null;

		// Material, colours, shadows, sorting layer and start point are set only on creation, so a
		// reused line keeps the colours it was first drawn with.
		if(line == null){
			line = GameObjectUtility.AddChild (lineName, startGo.transform.parent.gameObject, pathPrefabLine, true);
			line.tag = "Line";
            						lineRenderer = line.GetComponent<LineRenderer>();
			lineRenderer.materials = new Material[] { Resources.Load("Materials/Beam") as Material };
			lineRenderer.SetColors(startColor, endColor);
			lineRenderer.useWorldSpace = false;
			lineRenderer.useLightProbes = false;
			lineRenderer.receiveShadows = false;
			lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			// useWorldSpace is off, so point 0 sits at the line object's own origin and point 1 is
			// set below as a local offset.
			lineRenderer.SetPosition (0, new Vector3 (0f, 0f, 0f));
			lineRenderer.sortingLayerName = "DynamicLine";
			lineRenderer.sortingOrder = mySortingOrder;
		}

		if(lineRenderer == null) lineRenderer = line.GetComponent<LineRenderer>();
		float x, y;
		// The world-space gap is scaled by 1/0.8 into local units: a target 8 units to the right
		// gives x = 10, y = 0.
		x = (endGo.transform.position.x - startGo.transform.position.x) / 0.8f;
		y = (endGo.transform.position.y - startGo.transform.position.y) / 0.8f;


		if(toOtherGroupUnit){
			// Lines to the other group get their origin shifted by 30 local units according to
			// direction, using ±10 as the threshold. If both x and y are within ±10, the position
			// is left unchanged.
			if(y > 10f && x < -10f) line.transform.localPosition = new Vector3(0f, 30f, 0f);
			else if(y > 10f && x > 10f) line.transform.localPosition = new Vector3(0f, -30f, 0f);
			else if(y < -10f && x < -10f) line.transform.localPosition = new Vector3(-30f, 0f, 0f);
			else if(y < -10f && x > 10f) line.transform.localPosition = new Vector3(0f, -30f, 0f);
			else if(y > 10f && x < 10f && x > -10f) line.transform.localPosition = new Vector3(30f, 0f, 0f);
			else if(y < -10f && x < 10f && x > -10f) line.transform.localPosition = new Vector3(-30f, 0f, 0f);
			else if(x > 10f && y < 10f && y > -10f) line.transform.localPosition = new Vector3(0f, -30f, 0f);
			else if(x < -10f && y < 10f && y > -10f) line.transform.localPosition = new Vector3(0f, 30f, 0f);
			// This order is applied on every call, so a reused line to the other group always gets
			// otherSortingOrder.
			lineRenderer.sortingOrder = otherSortingOrder;
		}

		//線を細くする係数
		float linewidth = 1f;
		if(toOtherGroupUnit){
			linewidth = 1.4f;
		}
		// Diagonal lines, with both axes beyond ±10, are drawn 32 wide and the others 30. Lines to
		// the other group divide by 1.4, giving about 22.9 and 21.4.
		if((y > 10f && x < -10f) || (y > 10f && x > 10f) || (y < -10f && x < -10f) || (y < -10f && x > 10f)){
			lineRenderer.SetWidth (32f/linewidth, 32f/linewidth);
		}else{
			lineRenderer.SetWidth (30f/linewidth, 30f/linewidth);
		}


		//units同士が近くに⾏くとend地点を移動してしまうので、order tureで
		//それぞれのindex [0]はstart地点 index [1]はend地点
		if (order) {
			// With order set, a component within ±20 is snapped to 0, so x = 50, y = 15 becomes a
			// straight horizontal line to (50, 0).
			if (y < 20f && y > -20f)
				y = 0;
			if (x < 20f && x > -20f)
				x = 0;
		}
		lineRenderer.SetPosition(1, new Vector3(x, y, 0f));
	}

	/// <summary>
	/// Uses the default sorting orders 20 and 22.
	/// </summary>
	private void Line(GameObject startGo, GameObject endGo, bool order, Color startColor, Color endColor, bool toOtherGroupUnit){
		Line (startGo, endGo, order, startColor, endColor, toOtherGroupUnit, 20, 22);
	}

	/// <summary>
	/// Uses the party line colours and sorting orders 20 and 22.
	/// </summary>
	private void Line(GameObject startGo, GameObject endGo, bool order, bool toOtherGroupUnit){
		Line (startGo, endGo, order, startLineColorOfParty, endLineColorOfParty, toOtherGroupUnit, 20, 22);
	}

	/// <summary>
	/// Draws a same-group line with party colours and sorting orders 20 and 22.
	/// </summary>
	private void Line(GameObject startGo, GameObject endGo, bool order){
		Line (startGo, endGo, order, startLineColorOfParty, endLineColorOfParty, false, 20, 22);
	}

	//元の長さに戻す
	//座標は0に戻す
	//白い線を消す
	private void UnSelectTile(GameObject go){

		if (go == null)
			return;

		// A null tile, or a tile without a party unit, does nothing.
		GameObject teamOrder = GameObjectUtility.FindChild(gameObjPartyUnit, go);

		if (teamOrder == null)
			return;

		//タイメーターの(Logo)Imageのオブジェクトのアルファ値を薄くするコルーチンを止める（フェードアウトが完了するまえにもとに戻るようにするため）
		if(FadeInOutCoroutine != null) StopCoroutine (FadeInOutCoroutine);

		// Restores the "Unit" and "Range" layers and the "PartyRange" tag set by SelectPartyUnit,
		// repaints the range with linkedPartyTile, and returns the base tiles to full alpha.
		GameObject attackRange = GameObjectUtility.FindChild (gameObjAttackRange, teamOrder);
		GameObject unitBase = GameObjectUtility.FindChild ("UnitBase", teamOrder);
		GameObject targetMarkObj = GameObjectUtility.FindChild (gameObjTargetMark, teamOrder);
		List<GameObject> attackRangeChildren = GameObjectUtility.FindChildren (attackRange);

		unitBase.GetComponent<Canvas> ().sortingLayerName = "Unit";
		targetMarkObj.GetComponent<Canvas> ().sortingLayerName = "Unit";

		//攻撃範囲はターゲットマークより高く
		foreach(GameObject attackRangeChild in attackRangeChildren){
			attackRangeChild.GetComponent<Canvas>().sortingLayerName = "Range";
			//回転ドラグ用にタグを戻す
			attackRangeChild.tag = "PartyRange";
		}
		SelectAttackRangeSprite (teamOrder, "Sprites/"+linkedPartyTile, linkedPartyTile);

		//ユニットの攻撃範囲を元に戻して
		//FaceObjectで透明度100にしていたのを元に戻す
		BaseTiles.GetComponent<Image>().color = new Color(Color.white.r,Color.white.g,Color.white.b,1f);
	}

	//unitのセルで光っている攻撃地点があれば、指定したファイルから探した画像に変更する
	//攻撃範囲がなければ何もしない
	private List<Image> SelectAttackRangeSprite(GameObject unit, string filepath, string spriteName){

		// Returns null when the unit is null or has no registered ranges; otherwise returns the
		// repainted range images.
		if (unit == null)
			return null;

		List<GameObject> ranges = null;
		
		//ターゲット取得
		string linkname = unit.GetComponent<BattleUnit>().BattleUnitId;

		// Ranges are found by BattleUnitId, with party ranges checked before enemy ranges.
		if (partyUnitsRanges.ContainsKey(linkname)) {
			ranges = partyUnitsRanges[linkname];
		} else if(enemyUnitsRanges.ContainsKey(linkname)){
			ranges = enemyUnitsRanges[linkname];
		}

		if (ranges == null || ranges.Count <= 0)
			return null;
		
		//画像の変更
		List<Image> images = ChangeSprite (ranges, filepath, spriteName);
		//不透明度に変更する
		foreach (Image image in images) {
			// Setting opaque white undoes any alpha left by a fade on these images.
			image.color = new Color (1f, 1f, 1f, 1f);
		}
		return images;
	}

	//フェードインアウトループ開始
	private void RestartFadeInOut(List<Image> images){
		// The enumerator is stored in FadeInOutCoroutine so that UnSelectTile can stop this fade.
		FadeInOutCoroutine = FadeInOut (images);
		StopCoroutine (FadeInOutCoroutine);
		StartCoroutine (FadeInOutCoroutine);
	}

	//複数の画像の変更
	private List<Image> ChangeSprite(List<GameObject> gos, string fileName, string spriteName){
		// The sprite is looked up once and assigned to every image, so even images the
		// single-object overload skipped get it.
		List<Image> images = new List<Image>();
		Sprite sprite = FindSprite (fileName, spriteName);
		foreach (GameObject go in gos) {
			Image image = ChangeSprite (go, fileName, spriteName);
			image.sprite = sprite;
			images.Add(image);
		}
		return images;
	}

	//単一の画像を変更
	private Image ChangeSprite(GameObject go, string fileName, string spriteName){
		// Skips the lookup when the Image component's name equals spriteName; otherwise assigns
		// the found sprite.
		Image image = go.GetComponent<Image>();
		//変更しよとしている画像と、現在の画像が同じなら何もしない
		if (image.name == spriteName)
			return image;

		Sprite sprite = FindSprite (fileName, spriteName);
		image.sprite = sprite;
		return image;
	}

	/// <summary>
	/// Reloads only when the current sprite's name differs from spriteName; this assumes the image
	/// already has a sprite.
	/// </summary>
	private Image ChangeImage(GameObject go, string fileName, string spriteName){
		Image image = go.GetComponent<Image>();
		if(image.sprite.name != spriteName) image.sprite = FindSprite (fileName, spriteName);
		return image;
	}

	private Sprite FindSprite(string fileName, string spriteName){
		// Sprites are cached globally under fileName + "_" + spriteName; on a miss, every sprite
		// at that Resources path is loaded and searched by name.
		string key = fileName + "_" + spriteName;
		if (Singleton<GlobalCache>.Instance.Sprites.ContainsKey (key))
			return Singleton<GlobalCache>.Instance.Sprites [key];

		Sprite[] sprites = Resources.LoadAll<Sprite> (fileName);
		// Array.Find returns null when no sprite has that name, and that null is cached, so later
		// calls return null without reloading.
		Singleton<GlobalCache>.Instance.Sprites[key] = System.Array.Find(sprites, (sprite => sprite.name.Equals(spriteName)));
		return Singleton<GlobalCache>.Instance.Sprites [key];
	}

	private void CreateBattleEnemyUnit(List<Model.Unit> enemyQuestUnits){

		foreach(Model.Unit enemyQuestUnit in enemyQuestUnits){
			// A new GUID string is the unit's key in enemyUnits, enemyUnitsRanges, the target mark
			// maps, unitBases and unitObjects.
			string enemyUnitid = System.Guid.NewGuid().ToString();

			// The unit is created through UnitManager at the object tagged with gerarubaTile, as
			// an Enemy type using the enemy unit view and status canvas.
			GameObject enemyUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.
				CreateBattleUnit(GameObject.FindGameObjectWithTag(gerarubaTile), enemyQuestUnit, enemyUnitid,BattleUnit.BattleUnitType.Enemy,"Views/Battle/EnemyUnit","EnemyStatusCanvas",106f,false,null);

			enemyUnits.Add(enemyUnitid, enemyUnit);
			enemyUnitsRanges.Add(enemyUnitid, GetRangesByUnit(enemyUnit));

			//ターゲット取得
			GameObject targetMark = GameObjectUtility.FindChild (gameObjTargetMark, enemyUnit); 
			GameObject targetNum = GameObjectUtility.FindChild (gameObjTargetNum, targetMark);

			//ターゲットマーク(image)と回数を取得しておく
			//あとでマークや色の変更で使われる
			enemyUnitsTargetMark.Add(enemyUnitid, targetMark);
			enemyUnitsTargetMarkNum.Add(enemyUnitid, targetNum);

			GameObject unitBase = GameObjectUtility.FindChild ("UnitBase", enemyUnit);
			// Leader units get the boss frame sprite on their base's "Frame" child.
			if(enemyQuestUnit.Leader){
				GameObject unitBaseFrame = GameObjectUtility.FindChild ("Frame", unitBase);
				unitBaseFrame.GetComponent<Image> ().sprite = Resources.Load<Sprite> ("Sprites/enemy_boss_frame");
			}
			// unitBases and unitObjects are the maps ScanBattleField later uses to recolour bases
			// and set the linked material.
			unitBases.Add(enemyUnitid, unitBase);
			unitObjects.Add(enemyUnitid,GameObjectUtility.FindChild(gameObjUnit, unitBase));
			break;
		}
	}
	
}
