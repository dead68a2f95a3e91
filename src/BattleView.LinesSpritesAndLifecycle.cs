/*
 * Draws and reuses battle link lines, swaps and caches attack-range tile sprites, spawns enemy
 * units, mirrors counters into UI text, and wires up the view's startup and menu buttons. Line
 * sets up renderers that the shorter Line overloads feed with default colors and sorting orders.
 * Sprite changes go through FindSprite, whose global cache is shared by SelectAttackRangeSprite,
 * UnSelectTile and the enemy spawners. Enemy spawning fills several dictionaries keyed by a fresh
 * GUID, which later range and sprite lookups depend on. Awake binds scene objects and button
 * listeners, and the view's open and resume hooks then call Load.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = System.Random;


/// <summary>
/// バトルのビュー
/// </summary>
///--------------------------------------------------------------------------------
public partial class BattleView : View
{
	#region Method

	//---追加メソッド
	/// <summary>
	/// ラインを引く
	/// </summary>
	/// <param name="startGo">始点オブジェクト</param>
	/// <param name="endGo">終点オブジェクト</param>
	/// <param name="order">真なら座標補正する</param>
	/// <param name="startColor">始点色</param>
	/// <param name="endColor">終点色</param>
	/// <param name="toOtherGroupUnit">敵対ユニットか否か</param>
	/// <param name="mySortingOrder">味方の描画優先度</param>
	/// <param name="otherSortingOrder">敵の描画優先度</param>
	private void Line(GameObject startGo, GameObject endGo, bool order, Color startColor, Color endColor, bool toOtherGroupUnit, int mySortingOrder, int otherSortingOrder)
	{
		// Existing lines are searched among the start unit's siblings tagged "Line", so a pair of
		// units keeps at most one reusable line object.
		List<GameObject> children = GameObjectUtility.FindChildrenWithTag("Line", startGo.transform.parent.gameObject);
		GameObject line = null;

		// With no BattleUnit on the end object the key is "tactic_<startId>", and the reverse key
		// stays empty so it matches no named child.
		string linedTargetGroupSearchWord = "tactic_" + startGo.GetComponent<BattleUnit>().BattleUnitId;
		string linedTargetGroupReverseSearchWord = string.Empty;

		if (endGo.GetComponent<BattleUnit>() != null)
		{
			// Both orderings are checked, so A→B and B→A reuse the same line object. A newly
			// created line is named with the forward key only.
			linedTargetGroupSearchWord = startGo.GetComponent<BattleUnit>().BattleUnitId + "_" + endGo.GetComponent<BattleUnit>().BattleUnitId;
			linedTargetGroupReverseSearchWord = endGo.GetComponent<BattleUnit>().BattleUnitId + "_" + startGo.GetComponent<BattleUnit>().BattleUnitId;
		}

		if (children != null)
		{
			foreach (GameObject lined in children)
			{
				if (lined.name.Equals(linedTargetGroupSearchWord) || lined.name.Equals(linedTargetGroupReverseSearchWord))
				{
					line = lined;
					// A reused line is reactivated but keeps its material, colors, local-space
					// setting and sorting order from creation; only the offset, width and end
					// point are recomputed below.
					line.SetActive(true);
					break;
				}
			}
		}

		//--- ライン生成
		LineRenderer lr = null;

		if (line == null)
		{
			// The line is parented to the start unit's parent, not to the unit. Point 0 stays at
			// the line's local origin and point 1 holds the offset to the end unit.
			line = GameObjectUtility.AddChild(linedTargetGroupSearchWord, startGo.transform.parent.gameObject, this.pathPrefabLine, true);
			line.tag = "Line";

			lr = line.GetComponent<LineRenderer>();
			// The material is loaded from Resources each time a line is created.
			lr.materials = new Material[] { Resources.Load("Materials/Beam") as Material };

			lr.SetColors(startColor, endColor);

			// Local space makes the end point below a relative offset, so moving the line object
			// moves the whole line.
			lr.useWorldSpace = false;
			lr.useLightProbes = false;
			lr.receiveShadows = false;
			lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

			lr.SetPosition(0, new Vector3(0.0f, 0.0f, 0.0f));

			lr.sortingLayerName = "DynamicLine";
			lr.sortingOrder = mySortingOrder;
		}

		if (lr == null)
		{
			lr = line.GetComponent<LineRenderer>();
		}

		// The world delta is divided by 0.8 to get the local end point. Example: a world delta of
		// (16, -16) gives x = 20, y = -20.
		float x = (endGo.transform.position.x - startGo.transform.position.x) / 0.8f;
		float y = (endGo.transform.position.y - startGo.transform.position.y) / 0.8f;

		// Only lines to the other group get a 30-unit shift chosen by direction, and they get
		// otherSortingOrder instead of mySortingOrder. Example: x = 20, y = -20 matches y < -10
		// and x > 10, so the shift is (0, -30, 0).
		if (toOtherGroupUnit) {

			// The bounds are strict, so a delta where neither |x| nor |y| exceeds 10, or one that
			// sits exactly on ±10, matches no branch and leaves localPosition unchanged.
			if (y > 10 && x < -10){
				line.transform.localPosition = new Vector3(0.0f, 30.0f, 0.0f);

			} else if (y > 10 && x > 10) {
				line.transform.localPosition = new Vector3(0.0f, -30.0f, 0.0f);

			} else if (y < -10 && x < -10) {
				line.transform.localPosition = new Vector3(-30.0f, 0.0f, 0.0f);

			} else if (y < -10 && x > 10) {
				line.transform.localPosition = new Vector3(0.0f, -30.0f, 0.0f);

			} else if (y > 10 && x < 10 && x > -10) {
				line.transform.localPosition = new Vector3(30.0f, 0.0f, 0.0f);

			} else if (y < -10 && x < 10 && x > -10) {
				line.transform.localPosition = new Vector3(-30.0f, 0.0f, 0.0f);

			} else if (x > 10 && y < 10 && y > -10) {
				line.transform.localPosition = new Vector3(0.0f, -30.0f, 0.0f);

			} else if (x < -10 && y < 10 && y > -10) {
				line.transform.localPosition = new Vector3(0.0f, 30.0f, 0.0f);
			}

			lr.sortingOrder = otherSortingOrder;
		}

		// Lines to the other group are thinner. Straight lines are 30 / 1.4 ≈ 21.4 wide and
		// diagonals are 32 / 1.4 ≈ 22.9.
		float thickness = 1.0f;

		if (toOtherGroupUnit) {
			thickness = 1.4f;
		}

		// A diagonal is a direction where both |x| and |y| exceed 10, the same four cases as the
		// first four offset branches. This test uses the values before any snapping below.
		if ((y > 10 && x < -10) || (y > 10 && x > 10) || (y < -10 && x < -10) || (y < -10 && x > 10))
			lr.SetWidth(32.0f / thickness, 32.0f / thickness);
		else
			lr.SetWidth(30.0f / thickness, 30.0f / thickness);
		
		//補正を加えた座標
		if (order)
		{
			// With order set, any component within (-20, 20) snaps to 0 so nearly straight lines
			// become exactly straight. Example: x = 15, y = 50 becomes (0, 50).
			if (y < 10 * 2 && y > - 10 * 2)
				y = 0;

			if (x < 10 * 2 && x > -10 * 2)
				x = 0;
		}
		
		lr.SetPosition(1, new Vector3(x, y, 0.0f));
	}

	/// <summary>
	/// ラインを引く
	/// </summary>
	/// <param name="startGo">始点オブジェクト</param>
	/// <param name="endGo">終点オブジェクト</param>
	/// <param name="order">真なら座標補正する</param>
	/// <param name="startColor">始点色</param>
	/// <param name="endColor">終点色</param>
	/// <param name="toOtherGroupUnit">敵対ユニットか否か</param>
	private void Line(GameObject startGo, GameObject endGo, bool order, Color startColor, Color endColor, bool toOtherGroupUnit)
	{
		// Uses the caller's colors with fixed sorting orders: 20 for own-group lines and 22 for
		// lines to the other group.
		this.Line(startGo, endGo, order, startColor, endColor, toOtherGroupUnit, 20, 22);
	}

	/// <summary>
	/// ラインを引く
	/// </summary>
	/// <param name="startGo">始点オブジェクト</param>
	/// <param name="endGo">終点オブジェクト</param>
	/// <param name="order">真なら座標補正する</param>
	/// <param name="toOtherGroupUnit">敵対ユニットか否か</param>

	private void Line(GameObject startGo, GameObject endGo, bool order, bool toOtherGroupUnit)
	{
		// Uses the party line colors and the same default sorting orders.
		this.Line(startGo, endGo, order, this.startLineColorOfParty, this.endLineColorOfParty, toOtherGroupUnit, 20, 22);
	}

	/// <summary>
	/// ラインを引く
	/// </summary>
	/// <param name="startGo">始点オブジェクト</param>
	/// <param name="endGo">終点オブジェクト</param>
	/// <param name="order">真なら座標補正する</param>
	private void Line(GameObject startGo, GameObject endGo, bool order)
	{
		// Party colors, own-group line only, so no direction shift and sorting order 20.
		this.Line(startGo, endGo, order, this.startLineColorOfParty, this.endLineColorOfParty, false, 20, 22);
	}

	/// <summary>
	/// Returns a party unit's tile to its unselected look: it restores the "Unit" and "Range"
	/// sorting layers, retags range cells as "PartyRange", swaps back to the linkedPartyTile sprite
	/// and makes BaseTiles opaque white. It returns quietly if go is null or has no party unit
	/// child.
	/// </summary>
	private void UnSelectTile(GameObject go)
	{
		if (go == null)
		{
			return;
		}

		GameObject unit = GameObjectUtility.FindChild(gameObjPartyUnit, go);

		if(unit == null)
		{
			return;
		}

		if(FadeInOutCoroutine != null)
		{
			// Stops the fade started by RestartFadeInOut so it cannot keep changing image colors
			// after the reset below.
			StopCoroutine(FadeInOutCoroutine);
		}

		GameObject attackRange = GameObjectUtility.FindChild(gameObjAttackRange, unit);
		GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unit);
		GameObject targetMark = GameObjectUtility.FindChild(gameObjTargetMark, unit);

		List<GameObject> ranges = GameObjectUtility.FindChildren(attackRange);

		unitBase.GetComponent<Canvas>().sortingLayerName = "Unit";
		targetMark.GetComponent<Canvas>().sortingLayerName = "Unit";

		foreach(GameObject range in ranges)
		{
			range.GetComponent<Canvas>().sortingLayerName = "Range";
			range.tag = "PartyRange";
		}

		// The sprite sheet path is "Sprites/" plus the sprite name, so the same string picks both
		// the file and the sprite inside it.
		this.SelectAttackRangeSprite(unit, "Sprites/" + linkedPartyTile, linkedPartyTile);

		BaseTiles.GetComponent<Image>().color = new Color(Color.white.r, Color.white.g, Color.white.b, 1.0f);
	}

	/// <summary>
	/// タイルを選択状態にする
	/// </summary>
	/// <param name="unit">BattleUnitコンポーネントのアタッチされたGameObject</param>
	/// <param name="filepath">ファイルパス</param>
	/// <param name="spriteName">スプライト名</param>
	private List<Image> SelectAttackRangeSprite(GameObject unit, string filepath, string spriteName)
	{
		// Range cells are looked up by BattleUnitId, party dictionary first and then enemy. The
		// method returns null for a null unit, an unregistered id or an empty range list, so
		// callers must handle null.
		if(unit == null)
		{
			return null;
		}

		List<GameObject> gos = null;
		string unitId = unit.GetComponent<BattleUnit>().BattleUnitId;

		if (partyUnitsRanges.ContainsKey(unitId))
		{
			gos = partyUnitsRanges[unitId];
		}
		else if(enemyUnitsRanges.ContainsKey(unitId))
		{
			gos = enemyUnitsRanges[unitId];
		}

		if(gos == null || gos.Count <= 0)
		{
			return null;
		}

		List<Image> images = this.ChangeSprite(gos, filepath, spriteName);

		foreach (Image image in images)
		{
			// Every returned image is forced to opaque white, which clears any partial alpha left
			// by a fade.
			image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}

		return images;
	}

	/// <summary>
	/// The enumerator is stored in FadeInOutCoroutine so UnSelectTile can stop it later. The
	/// StopCoroutine call here gets the newly created enumerator, not the one stored before this
	/// call.
	/// </summary>
	private void RestartFadeInOut(List<Image> images)
	{
		FadeInOutCoroutine = this.FadeInOut(images);
		StopCoroutine(FadeInOutCoroutine);
		StartCoroutine(FadeInOutCoroutine);
	}
	
	/// <summary>
	/// スプライトを変更する
	/// </summary>
	/// <param name="gos">GameObjectのリスト</param>
	/// <param name="fileName">ファイル名</param>
	/// <param name="spriteName">スプライト名</param>
	private List<Image> ChangeSprite(List<GameObject> gos, string fileName, string spriteName)
	{
		// The sprite is resolved once. The per-object overload is still called, but its result is
		// assigned newSprite afterwards, so every image ends up with the same sprite whatever that
		// overload did.
		List<Image> images = new List<Image>();

		Sprite newSprite = this.FindSprite(fileName, spriteName);

		foreach (GameObject go in gos)
		{
			Image image = this.ChangeSprite(go, fileName, spriteName);
			image.sprite = newSprite;

			images.Add(image);
		}

		return images;
	}

	/// <summary>
	/// スプライトを更新する
	/// </summary>
	/// <param name="go">GameObject</param>
	/// <param name="fileName">ファイル名</param>
	/// <param name="spriteName">スプライト名</param>
	/// <returns>Image</returns>
	private Image ChangeSprite(GameObject go, string fileName, string spriteName)
	{
		// The early return compares the Image's object name with spriteName, not the current
		// sprite's name. When they match, the sprite is left as it is.
		Image image = go.GetComponent<Image>();

		if (image.name == spriteName)
		{
			return image;
		}

		Sprite newSprite = this.FindSprite(fileName, spriteName);
		image.sprite = newSprite;

		return image;
	}

	/// <summary>
	/// Unlike ChangeSprite, this compares the current sprite's name and loads a new sprite only
	/// when it differs. It needs image.sprite to be non-null.
	/// </summary>
	private Image ChangeImage(GameObject go, string fileName, string spriteName)
	{
		Image image = go.GetComponent<Image>();

		if (image.sprite.name != spriteName)
		{
			image.sprite = FindSprite(fileName, spriteName);
		}

		return image;
	}

	private Sprite FindSprite(string fileName, string spriteName)
	{
		// The cache key joins sheet path and sprite name, e.g. "Sprites/tile" and "tile" give
		// "Sprites/tile_tile", so sprites with the same name in different sheets stay separate.
		string searchSpriteName = fileName + "_" + spriteName;

		if (Singleton<GlobalCache>.Instance.Sprites.ContainsKey(searchSpriteName))
			return Singleton<GlobalCache>.Instance.Sprites[searchSpriteName];

		Sprite[] sprites = Resources.LoadAll<Sprite>(fileName);
		
		// Array.Find returns null when no sprite in the sheet has that name. That null is cached
		// too, so later calls return null without reloading the sheet.
		Singleton<GlobalCache>.Instance.Sprites[searchSpriteName] = Array.Find<Sprite>(sprites, sprite => sprite.name.Equals(spriteName));
		return Singleton<GlobalCache>.Instance.Sprites[searchSpriteName];
	}

    /// <summary>
    /// クエストとユーザデータを使って、Battle用のUnitを生成する
    /// </summary>
	private void CreateBattleEnemyUnit(List<Model.Unit> enemyQuestUnits)
	{
		// Each enemy gets a new GUID id, a random empty tile, and entries under that id in
		// enemyUnits, enemyUnitsRanges, both target-mark dictionaries, unitBases and unitObjects.
		// Dictionary.Add throws on a repeated key, and a fresh GUID per unit keeps the keys
		// distinct.
		foreach (Model.Unit enemyModelUnit in enemyQuestUnits)
		{
			string battleUnitId = Guid.NewGuid().ToString();

			GameObject otherTile = this.GetRandTileNoChildInTile();

			GameObject enemyUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(otherTile, enemyModelUnit, battleUnitId, BattleUnit.BattleUnitType.Enemy, "Views/Battle/EnemyUnit", "EnemyStatusCanvas", 106f, false, null);

			enemyUnits.Add(battleUnitId, enemyUnit);
			enemyUnitsRanges.Add(battleUnitId, this.GetRangesByUnit(enemyUnit));

			GameObject targetMark = GameObjectUtility.FindChild(this.gameObjTargetMark, enemyUnit);
			// The number object is searched under the target mark, not under the unit, so the mark
			// must exist first.
			GameObject targetNum = GameObjectUtility.FindChild(this.gameObjTargetNum, targetMark);

			enemyUnitsTargetMark.Add(battleUnitId, targetMark);
			enemyUnitsTargetMarkNum.Add(battleUnitId, targetNum);

			GameObject unitBase = GameObjectUtility.FindChild("UnitBase", enemyUnit);

			// Leader units get the boss frame sprite on the "Frame" child of UnitBase; other units
			// keep the prefab's frame.
			if (enemyModelUnit.Leader)
			{
				GameObject frame = GameObjectUtility.FindChild("Frame", unitBase);
				frame.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/enemy_boss_frame");
			}

			unitBases.Add(battleUnitId, unitBase);
			unitObjects.Add(battleUnitId, GameObjectUtility.FindChild(gameObjUnit, unitBase));

			int randRotationNum = 0;

			// Rand.Next(0, 5) returns 0–4 because the upper bound is exclusive. Example: a draw of
			// 3 applies three -90° rotations, 270° clockwise in total, so each enemy starts with a
			// random one of four facings.
			for (int i = GameUtils.Rand.Next(0, 5); randRotationNum < i; randRotationNum++)
			{
				this.RotateAttackRange(enemyUnit, 0.0f, 0.0f, -90.0f);
			}
		}
	}

    /// <summary>
    /// クエストとユーザデータを使って、Battle用のUnitを生成する
    /// </summary>
	private IEnumerator CreateBattleEnemyUnitIE(List<Model.Unit> enemyQuestUnits)
	{
		// Performs the same registration as CreateBattleEnemyUnit but without the random range
		// rotation, then waits for asset-bundle sprites.
		foreach (Model.Unit enemyModelUnit in enemyQuestUnits) 
		{
			string battleUnitId = Guid.NewGuid().ToString();
			GameObject otherTile = this.GetRandTileNoChildInTile();
			GameObject enemyUnit = SingletonMonoBehaviourFast<UnitManager>.Instance.CreateBattleUnit(otherTile, enemyModelUnit, battleUnitId, BattleUnit.BattleUnitType.Enemy, "Views/Battle/EnemyUnit", "EnemyStatusCanvas", 106f, false, null);

			enemyUnits.Add(battleUnitId, enemyUnit);
			this.enemyUnitsRanges.Add(battleUnitId, this.GetRangesByUnit(enemyUnit));

			GameObject targetMark = GameObjectUtility.FindChild(this.gameObjTargetMark, enemyUnit);
			GameObject targetNum = GameObjectUtility.FindChild(this.gameObjTargetNum, targetMark);

			enemyUnitsTargetMark.Add(battleUnitId, targetMark);
			enemyUnitsTargetMarkNum.Add(battleUnitId, targetNum);

			GameObject unitBase = GameObjectUtility.FindChild("UnitBase", enemyUnit);

			if (enemyModelUnit.Leader)
			{
				GameObject frame = GameObjectUtility.FindChild("Frame", unitBase);
				frame.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/enemy_boss_frame");
			}

			unitBases.Add(battleUnitId, unitBase);
			unitObjects.Add(battleUnitId, GameObjectUtility.FindChild(this.gameObjUnit, unitBase));
        }

        // The sprite swap runs once after the loop over the whole enemyUnits dictionary, which
        // includes any enemies registered before this call.
        yield return StartCoroutine(ChangeUnitSpriteFromAssetBundle(enemyUnits));
	}

	/// <summary>
	/// スキル発動待ち残りターン数
	/// </summary>

	public int RemainingTurnNumber
	{
		get { return remainingTurnNumber; }
		set
		{
			// The text object is found by tag on the first set and then cached. A scene without a
			// "RemainingTurnNum" tagged object makes the lookup null, and the text update then
			// fails.
			remainingTurnNumber = value;

			if (remainingTurnNumObj == null)
			{
				remainingTurnNumObj = GameObject.FindGameObjectWithTag("RemainingTurnNum");
			}

			remainingTurnNumObj.GetComponent<Text>().text = value.ToString();
		}
	}


	public int MaxComboNumber
	{
		get { return maxComboNumber; }
		set
		{
			maxComboNumber = value;
			MaxComboNum.GetComponent<Text>().text = value.ToString();
        }
	}


	public int MaxEnemyComboNumber
	{
		get { return maxEnemyComboNumber; }
		set
		{
			maxEnemyComboNumber = value;
			MaxEnemyComboNum.GetComponent<Text>().text = value.ToString();
        }
	}


	public int SumComboNumber
	{
		get { return sumComboNumber; }
		set
		{
			// Besides updating the text, the setter calls GutsUpFromCombo for the party side, so
			// assigning this property, even 0 as Awake does, triggers guts handling.
			sumComboNumber = value;
			sumComboNum.GetComponent<Text>().text = value.ToString();

			GutsUpFromCombo(true);
        }
	}


	public int SumEnemyComboNumber
	{
		get { return sumEnemyComboNumber; }
		set
		{
			sumEnemyComboNumber = value;
			sumEnemyComboNum.GetComponent<Text>().text = value.ToString();

			// Same as SumComboNumber, but triggers guts handling for the enemy side.
			GutsUpFromCombo(false);
        }
	}


	public int DiffComboNumber
	{
		get { return diffComboNumber; }
		set
		{
			diffComboNumber = value;

			if (diffComboNum == null)
			{
				diffComboNum = GameObject.FindGameObjectWithTag("DiffComboNum");
			}

			// The display reads "0" once party guts reach 30 or the stored difference reaches 31.
			// Otherwise it shows the value itself. The field keeps the real value either way.
			if (this.PartyGutsNum >= 30 || this.diffComboNumber >= 31)
			{
				diffComboNum.GetComponent<Text>().text = "0";
			}
			else
			{
				diffComboNum.GetComponent<Text>().text = value.ToString();
			}
		}
	}


	public int DiffEnemyComboNumber
	{
		get { return diffEnemyComboNumber; }
		set
		{
			diffEnemyComboNumber = value;

			if (diffEnemyComboNum == null)
			{
				diffEnemyComboNum = GameObject.FindGameObjectWithTag("DiffEnemyComboNum");
			}

			// Enemy-side counterpart of DiffComboNumber with the same 30 and 31 thresholds,
			// checked against EnemyGutsNum.
			if (this.EnemyGutsNum >= 30 || this.diffEnemyComboNumber >= 31)
			{
				diffEnemyComboNum.GetComponent<Text>().text = "0";
			}
			else
			{
				diffEnemyComboNum.GetComponent<Text>().text = value.ToString();
			}
		}
	}

	/// <summary>
	/// 次回アクションまでのコンボ必要数を計算する
	/// </summary>
	/// <param name="globalGutsNum">現在のガッツ数</param>
	/// <param name="sumcombo">コンボの合計数値</param>
	/// <param name="isParty">味方側か否か</param>
	private void SetDiffGutsNum(int globalGutsNum, int sumcombo, bool isParty)
	{
		// The combo cost of the next guts level minus combos gathered gives how many remain.
		// Example: cost 10 and sum 7 gives 3. With sum 12 the result is -2, nothing is written,
		// and the display keeps its last value.
		int unitGutsCost = this.requiredComboNum(globalGutsNum + 1);

		int differ = unitGutsCost - sumcombo;

		if (differ >= 0)
		{
			if (isParty)
				DiffComboNumber = differ;
			else
				DiffEnemyComboNumber = differ;
		}
	}


	private string GutsUpEffectName
	{
		get { return gutsUpEffectName; }
		set
		{
			gutsUpEffectName = value;
			gutsUpEffectNameObj.GetComponent<Text>().text = value;
		}
	}


	private string GutsUpEffectSubName
	{
		get { return gutsUpEffectSubName; }
		set
		{
			gutsUpEffectSubName = value;
			gutsUpEffectSubNameObj.GetComponent<Text>().text = value;
		}
	}


	private string TacticTypeName
	{
		get { return tacticTypeName; }
		set
		{
			tacticTypeName = value;
			tacticTypeNameObj.GetComponent<Text>().text = value;
		}
	}


	private string TacticAttackTypeName
	{
		get { return tacticAttackTypeName; }
		set
		{
			tacticAttackTypeName = value;
			tacticAttackTypeNameObj.GetComponent<Text>().text = value;
		}
	}

	/// <summary>
	/// UnitEventの発火状態とLockHoldUnitManagerの発火状態、敵ユニット数、味方ユニット数、残りターン数の有無を確認し、
	/// １つでも満たしてなければtrueを返す
	/// </summary>
	private bool CheckEventActivation()
	{
		// A true result means UI input should be ignored: a unit event or unlock sequence is
		// running, one side has no units left, or no turns remain. Every button listener in Awake
		// returns early on true.
		if (UnitEventEnumerator != null || UnLockHoldUnitEnumerator != null || enemyUnits.Count <= 0 || partyUnits.Count <= 0 || RemainingTurnNumber <= 0)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// ゲームオブジェクトが生成した時に実行
	/// </summary>
	private void Awake()
	{
		//画面の比率を4:3にすると、タイル生成の処理によって最上行が画面外に出てしまうのでその対策
		float ratio = (float)Screen.height / (float)Screen.width;

		Bases = GameObject.FindGameObjectWithTag("Base");
		BaseTiles = GameObject.FindGameObjectWithTag("BaseTiles");
		BoxCut = GameObject.FindGameObjectWithTag("BoxCut");

		//CanvasScreenSpaceタグのついたオブジェクトはあらゆるカメラでヒットできるようにする
		GameObject[] cssboxes = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
		foreach (GameObject box in cssboxes)
		{
			// Each screen-space canvas is bound to the main camera, and the one named
			// "FrontCanvas" is kept for later use.
			box.GetComponent<Canvas>().worldCamera = Camera.main;

			if(box.name.Equals("FrontCanvas"))
			{
				frontCanvas = box;
			}
		}

		//iPadの画面比without blackbarに近かったらタイル生成個数を変更する
		if (ratio > 1.32f && 1.34f > ratio)
		{
			tileNum = 72;
			tileWidthNum = 8;

			tileStartX = -371.0f;
		}

		// The array is allocated after any tileNum change so it always has one slot per tile.
		tilePositions = new Vector3[tileNum];

		//バトルメニューボタンを押したら、メニューを開くようにする
		btnBattleMenu.GetComponent<Button>().onClick.AddListener(() =>
			{
				if (this.CheckEventActivation())
				{
					return;
				}

				// Block is set while the menu is open and cleared by the menu's close button. The
				// EventSystem is turned off around SetActive in this and the other handlers.
				this.Block = true;

				GameUtils.SetActivationOfEventSystem(false);
				boxMenu.SetActive(true);
				GameUtils.SetActivationOfEventSystem(true);
			});

		//戦闘中止画面の×ボタンを押したら、画面を閉じるようにする

		btnStopClose.GetComponent<Button>().onClick.AddListener(() =>
			{
				if (this.CheckEventActivation())
				{
					return;
				}

				GameUtils.SetActivationOfEventSystem(false);
				boxBattleStop.SetActive(false);
				GameUtils.SetActivationOfEventSystem(true);
			});

		//メニューの×ボタンを押したら、画面を閉じるようにする

		btnMenuClose.GetComponent<Button>().onClick.AddListener(() =>
			{
				if (this.CheckEventActivation())
				{
					return;
				}

				GameUtils.SetActivationOfEventSystem(false);
				boxMenu.SetActive(false);
				GameUtils.SetActivationOfEventSystem(true);
				this.Block = false;
			});

		//バトル説明ボタンを押したら、バトル説明開くようにする

		btnBattleTips.GetComponent<Button>().onClick.AddListener(() =>
			{
				if (this.CheckEventActivation())
				{
					return;
				}

				this.Block = true;
				GameUtils.SetActivationOfEventSystem(false);

				// The callback closes the menu when the battle tip modal is dismissed.
				SingletonMonoBehaviourFast<TipManager>.Instance.CreateTipModal(gameObject, TipManager.TipNumber.BATTLE, true, "Battle", () =>
					{
						boxMenu.SetActive(false);
					});

				GameUtils.SetActivationOfEventSystem(true);
			});

		btnBattleSkillTips.GetComponent<Button>().onClick.AddListener(() =>
			{
				if(this.CheckEventActivation())
				{
					return;
				}

				this.Block = true;
				GameUtils.SetActivationOfEventSystem(false);
				SingletonMonoBehaviourFast<TipManager>.Instance.CreateTipModal(this.gameObject, TipManager.TipNumber.BATTLESKILL, false, string.Empty, null);
				GameUtils.SetActivationOfEventSystem(true);
			});

		//ゲーム中止ボタンを押したら、戦闘中止画面を開くようにする
		btnBattleStop.GetComponent<Button>().onClick.AddListener(() =>
			{
				if (this.CheckEventActivation())
				{
					return;
				}

				this.Block = true;

				GameUtils.SetActivationOfEventSystem(false);
				boxBattleStop.SetActive(true);
				GameUtils.SetActivationOfEventSystem(true);
			});

		//ゲームを終了するボタンを押したら、ホーム画面に戻るようにする

		btnBattleEndHome.GetComponent<Button>().onClick.AddListener(this.LoadHomeView);
		btnReturnHome.GetComponent<Button>().onClick.AddListener(this.LoadHomeView);

		btnBattleEndHome.SetActive(false);
		boxBattleStop.SetActive(false);

		animBattleResult = boxResult.GetComponent<Animator>();

		animTactic = BoxTactic.GetComponent<Animator>();

		animGutsUp = BoxGutsUp.GetComponent<Animator>();

		BoxCombo.SetActive(false);
		animCombo = BoxCombo.GetComponent<Animator>();

		// Children are matched by exact name. A child with any other name is ignored, and a
		// missing one leaves its field unassigned.
		List<GameObject> combos = GameObjectUtility.FindChildren(BoxCombo);

		foreach (GameObject combo in combos)
		{
			if (combo.name == "ComboL")
			{
				this.ComboL = combo;
			}
			else if (combo.name == "ComboC")
			{
				this.ComboC = combo;
			}
			else if (combo.name == "ComboR")
			{
				this.ComboR = combo;
			}
			else if (combo.name == "ComboC_2_0")
			{
				this.ComboC_2_0 = combo;
			}
			else if (combo.name == "ComboC_2_1")
			{
				this.ComboC_2_1 = combo;
			}
		}

		animWave = BoxWave.GetComponent<Animator>();

		List<GameObject> waves = GameObjectUtility.FindChildren(BoxWave);

		foreach (GameObject wave in waves)
		{
			if (wave.name == "WaveL")
			{
				this.WaveL = wave;
			}
			else if (wave.name == "WaveC")
			{
				this.WaveC = wave;
			}
			else if (wave.name == "WaveR")
			{
				this.WaveR = wave;
			}
			else if (wave.name == "WaveC_2_0")
			{
				this.WaveC_2_0 = wave;
			}
			else if (wave.name == "WaveC_2_1")
			{
				this.WaveC_2_1 = wave;
			}
		}

		animTurn = BoxTurn.GetComponent<Animator>();

		List<GameObject> turns = GameObjectUtility.FindChildren(BoxTurn);

		foreach (GameObject turn in turns)
		{
			if (turn.name == "TurnL")
			{
				this.TurnL = turn;
			}
			else if (turn.name == "TurnC")
			{
				this.TurnC = turn;
			}
			else if (turn.name == "TurnR")
			{
				this.TurnR = turn;
			}
			else if (turn.name == "TurnC_2_0")
			{
				this.TurnC_2_0 = turn;
			}
			else if (turn.name == "TurnC_2_1")
			{
				this.TurnC_2_1 = turn;
			}
		}

		partyLeaderIcon = GameObject.FindGameObjectWithTag("PartyLeaderIcon");
		enemyLeaderIcon = GameObject.FindGameObjectWithTag("EnemyLeaderIcon");

		// These assignments run the setters, so the combo text objects must already be assigned
		// here, and GutsUpFromCombo runs once for each side.
		SumComboNumber = 0;
		SumEnemyComboNumber = 0;
	}
	
	/// <summary>
	/// ゲームオブジェクトが初めてアクティブになった時に実行
	/// </summary>
	/// <param name="parameters">パラメータ</param>
	protected override void OnOpen(params object[] parameters)
	{
		// GoogleAnalytics
		GoogleAnalytics.Client.SendScreenHit(GetType().FullName);

		// Load also runs on resume, so it must cope with being called more than once on the same
		// view.
		Load(parameters);
	}

	/// <summary>
	/// ビューがスタックの上に戻った時に実行
	/// </summary>
	/// <param name="parameters">演出に渡すパラメータ</param>
	protected override void OnResume(params object[] parameters)
	{
		Load(parameters);
	}

	/// <summary>
	/// ビューが他のビューによって覆われた時に実行
	/// </summary>
	protected override void OnSuspend()
	{
	}

	/// <summary>
	/// Destroys every child of each tile. It expects one object tagged "T_0" through
	/// "T_(tileNum-1)", using the tileNum chosen in Awake.
	/// </summary>
	private void ClearTiles()
	{
		for(int i = 0; i < tileNum; i++)
		{
			GameObject tile = GameObject.FindGameObjectWithTag("T_" + i.ToString());
			List<GameObject> tiles = GameObjectUtility.FindChildren(tile);

			for (int k = 0; k < tiles.Count; k++)
			{
				GameObjectUtility.Destroy(tiles[k]);
			}
		}
	}


	int TacticNum
	{
		get{ return tacticNum; }
		set
		{
			tacticNum = value;

			if (tacticNumObj == null)
			{
				// The tactic counter text is found by tag on first use and cached for later sets.
				tacticNumObj = GameObject.FindGameObjectWithTag("GlobalTacticNum");
			}

			tacticNumObj.GetComponent<Text>().text = value.ToString();
		}
	}
	#endregion
}
