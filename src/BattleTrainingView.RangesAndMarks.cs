/*
 * Implements the battle tutorial view's helpers for attack ranges, linked marks, screen feedback
 * and input. Each unit's range cells are built from a "x_y|x_y" string and cached per battle unit
 * id in partyUnitsRanges and enemyUnitsRanges by InitRanges. The contact checks read those caches
 * and a shared linkedMarks table, and they update tile colours and the tactic id lists as they
 * run. Update routes mouse and touch input to Touch, Flick and Release each frame. LoadHomeView
 * tears down this state before returning to the home view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleTrainingView : View
{
	/// <summary>
	/// None is 0 here, but TileSide puts None at 8 and orders its sides differently, so casting
	/// between the two enums gives the wrong side.
	/// </summary>
	enum Direction
	{
		None = 0,
		Top = 1,
		Bottom = 2,
		Right = 3,
		Left = 4,
		TopRight = 5,
		TopLeft = 6,
		BottomRight = 7,
		BottomLeft = 8,
	}

	enum TileSide
	{
		Left = 0,
		Right = 1,
		Top = 2,
		Bottom = 3,
		TopLeft = 4,
		TopRight = 5,
		BottomLeft = 6,
		BottomRight = 7,
		None = 8,
	}

	/// <summary>
	/// Tutorial steps. Update refuses multi-touch chaining while the step is FLICK or FLICK2.
	/// </summary>
	enum Training
	{
		ROTATE1,
		ROTATE2,
		ROTATE3,
		TURN,
		MOVE,
		FLICK,
		CHAIN,
		FLICK2,
		ATTACK,
		TALK,
		END, // 対戦開始
		NONE
	}

	/// <summary>
	/// The setter finds the Text object tagged DropSmedal on first use, caches it, and refreshes
	/// the shown number on every assignment.
	/// </summary>
	public int DropSmedal
	{
		get { return dropSmedal; }
		set
		{
			dropSmedal = value;
			if (dropSmedalObj == null)
			{
				dropSmedalObj = GameObject.FindGameObjectWithTag("DropSmedal");
			}
			dropSmedalObj.GetComponent<Text>().text = dropSmedal.ToString();
		}
	}

	/// <summary>
	/// This works the same way as DropSmedal, using the object tagged DropFood.
	/// </summary>
	public int DropFood
	{
		get { return dropFood; }
		set
		{
			dropFood = value;
			if (dropFoodObj == null)
			{
				dropFoodObj = GameObject.FindGameObjectWithTag("DropFood");
			}
			dropFoodObj.GetComponent<Text>().text = dropFood.ToString();
		}
	}

	/// <summary>
	/// Picks random T_n tiles and keeps retrying until it finds one with no child objects. It
	/// returns only when such a tile exists.
	/// </summary>
	private GameObject GetRandTileNoChildInTile()
	{
		GameObject go = GameObject.FindGameObjectWithTag("T_" + GameUtils.Rand.Next(0, tileNum - 1).ToString());
		var childC = go.gameObject.transform.childCount;
		while (childC > 0)
		{
			go = GameObject.FindGameObjectWithTag("T_" + GameUtils.Rand.Next(0, tileNum - 1).ToString());
			childC = go.gameObject.transform.childCount;
		}

		return go;
	}


	/// <summary>
	/// Spawns the fx_&lt;id&gt; prefab under the BattleView object and checks it once per frame.
	/// The object is destroyed once its particle system stops playing.
	/// </summary>
	private IEnumerator DoFx(int fxId)
	{
		GameObject battleView = GameObject.FindGameObjectWithTag("BattleView");
		GameObject fx = GameObjectUtility.AddChild(
			battleView, pathFxPrefab + "fx_" + fxId.ToString(), true);
		var particleSystem = fx.GetComponent<ParticleSystem>();
		while (particleSystem.isPlaying)
		{
			yield return null;
		}

		GameObjectUtility.Destroy(fx);
	}

	/// <summary>
	/// Both sprite coroutines are only started here, so Block is cleared before either of them has
	/// finished.
	/// </summary>
	private System.Collections.IEnumerator ChangeAllUnitsSpriteFromAssetBundle()
	{
		StartCoroutine(ChangeUnitSpriteFromAssetBundle(partyUnits));
		StartCoroutine(ChangeUnitSpriteFromAssetBundle(enemyUnits));
		this.Block = false;
		yield return null;
	}

	/// <summary>
	/// Returns at once if the Image already shows a sprite with this name, which avoids a reload.
	/// </summary>
	private IEnumerator ChangeUnitSpriteFromResources(string assetName, GameObject go)
	{
		if (go.GetComponent<Image>().sprite != null)
		{
			if (go.GetComponent<Image>().sprite.name.Equals(assetName))
			{
				yield break;
			}
		}

		// The object and its Image are turned off while the sprite is swapped and then turned back
		// on.
		go.SetActive(false);
		go.GetComponent<Image>().enabled = false;
		go.GetComponent<Image>().sprite = Resources.Load<Sprite>(spritesUnitPath + "/" + assetName);
		go.GetComponent<Image>().enabled = true;
		go.SetActive(true);
		yield return null;
	}

	private IEnumerator ChangeUnitSpriteFromAssetBundle(Dictionary<string, GameObject> units)
	{
		foreach (GameObject unit in units.Values)
		{
			GameObject unitBase = GameObjectUtility.FindChild("UnitBase", unit);
			GameObject unitObj = GameObjectUtility.FindChild(gameObjUnit, unitBase);
			// The asset name and the bundle name are the same string. For example, if the size
			// helper returns 2 and UnitId is 15, both names are "unit_2_15".
			string assetName = "unit_" + GameUtils.GetTileUnitSizeAssetBundle(Screen.width).ToString() + "_" +
							   unit.GetComponent<BattleUnit>().Unit.UnitId.ToString();
			string assetBundleName = assetName;
			SingletonMonoBehaviourFast<BaseLoader>.Instance.ChangeSpriteFromAssetBundle(assetBundleName, assetName,
				unitObj);
		}

		yield return null;
	}

	private GameObject DrawUpStatusCanvas(GameObject unitBase, string canvasName)
	{
		GameObject statusCanvas = GameObjectUtility.FindChild(canvasName, unitBase);
		ResetStatusCanvasTransform(statusCanvas);
		return statusCanvas;
	}

	/// <summary>
	/// Centres anchors and pivot, sets the size to 106x106 at scale 0.01 and resets the position to
	/// the parent's origin.
	/// </summary>
	private void ResetStatusCanvasTransform(GameObject go)
	{
		RectTransform rect = go.GetComponent<RectTransform>();
		rect.anchorMax = new Vector2(0.5f, 0.5f);
		rect.anchorMin = new Vector2(0.5f, 0.5f);
		rect.pivot = new Vector2(0.5f, 0.5f);
		rect.localScale = new Vector3(0.01f, 0.01f, 0);
		rect.sizeDelta = new Vector2(106, 106);
		rect.localPosition = new Vector3(0, 0, 0);
	}

	/// <summary>
	/// Adds one range cell for each position in rangeGroup. Enemy units get the EnemyRange prefab;
	/// every other unit type gets Range.
	/// </summary>
	private void DrawUpRanges(GameObject attackRange, string rangeGroup, BattleUnit.BattleUnitType utype)
	{
		Vector3[] rangePositions = GetAttackRangePositions(rangeGroup);
		foreach (Vector3 pos in rangePositions)
		{
			GameObject unit;
			if (utype == BattleUnit.BattleUnitType.Enemy)
			{
				unit = GameObjectUtility.AddChild(attackRange, "Views/Battle/EnemyRange", true);
			}
			else
			{
				unit = GameObjectUtility.AddChild(attackRange, "Views/Battle/Range", true);
			}

			unit.name = "Range";
			RectTransform rect = unit.GetComponent<RectTransform>();
			rect.localPosition = pos;
			rect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}
	}

	/// <summary>
	/// Entries are separated by '|'. For example, "1_0|-1_2" gives (106,0,20) and (-106,212,20).
	/// </summary>
	private Vector3[] GetAttackRangePositions(string rangeGroup)
	{
		string[] strs = rangeGroup.Split('|');
		Vector3[] poss = new Vector3[strs.Length];
		for (int i = 0; i < strs.Length; i++)
		{
			poss[i] = GetAttackRangePosition(strs[i]);
		}

		return poss;
	}

	/// <summary>
	/// Each entry is "x_y" in tile units, scaled by 106 per tile with a fixed z of 20. An entry
	/// without '_' throws.
	/// </summary>
	private Vector3 GetAttackRangePosition(string range)
	{
		string[] tmp = range.Split('_');
		return new Vector3(float.Parse(tmp[0]) * 106, float.Parse(tmp[1]) * 106, 20);
	}

	public bool Block
	{
		get { return this.block; }
		set { this.block = value; }
	}

	/// <summary>
	/// Starts a separate shake for each unit and returns after one frame without waiting for the
	/// shakes to finish.
	/// </summary>
	private IEnumerator Quake(Dictionary<string, GameObject> units)
	{
		foreach (string key in units.Keys)
		{
			StartCoroutine(Quake(units[key]));
		}

		yield return null;
	}

	/// <summary>
	/// A zero pos means "use UnitBase's current position".
	/// </summary>
	private IEnumerator Quake(GameObject go, Vector3 pos, float offset = 20.0f, int count = 4)
	{
		GameObject unitBase = GameObjectUtility.FindChild("UnitBase", go);
		if (pos == Vector3.zero)
		{
			pos = unitBase.transform.position;
		}

		// The offset shrinks by dividing by the loop index. With the defaults, 20 becomes 20, then
		// 10, then about 3.33 over three rounds, moving to the diagonal corners with a frame
		// between moves.
		for (int i = 1; i < count; i++)
		{
			offset = offset / i;
			bool result = SetGameObjectPosition(unitBase, new Vector3(pos.x - offset, pos.y - offset, pos.z));
			if (!result)
			{
				// A false result means UnitBase is gone, so the shake stops early.
				break;
			}

			yield return null;
			result = SetGameObjectPosition(unitBase, new Vector3(pos.x + offset, pos.y + offset, pos.z));
			if (!result)
			{
				break;
			}

			yield return null;
			result = SetGameObjectPosition(unitBase, new Vector3(pos.x - offset, pos.y + offset, pos.z));
			if (!result)
			{
				break;
			}

			yield return null;
			result = SetGameObjectPosition(unitBase, new Vector3(pos.x + offset, pos.y - offset, pos.z));
			if (!result)
			{
				break;
			}
		}

		// Puts UnitBase back on the centre position after the shake.
		SetGameObjectPosition(unitBase, pos);
	}

	private IEnumerator Quake(GameObject go, float offset = 20.0f, int count = 4)
	{
		GameObject unitBase = GameObjectUtility.FindChild("UnitBase", go);
		// The centre is the root object's position, not UnitBase's, so UnitBase ends up on the
		// root's position.
		Vector3 pos = go.transform.position;
		for (int i = 1; i < count; i++)
		{
			offset = offset / i;
			bool result = SetGameObjectPosition(unitBase, new Vector3(pos.x - offset, pos.y - offset, pos.z));
			if (!result)
			{
				break;
			}

			yield return null;
			result = SetGameObjectPosition(unitBase, new Vector3(pos.x + offset, pos.y + offset, pos.z));
			if (!result)
			{
				break;
			}

			yield return null;
			result = SetGameObjectPosition(unitBase, new Vector3(pos.x - offset, pos.y + offset, pos.z));
			if (!result)
			{
				break;
			}

			yield return null;
			result = SetGameObjectPosition(unitBase, new Vector3(pos.x + offset, pos.y - offset, pos.z));
			if (!result)
			{
				break;
			}
		}

		SetGameObjectPosition(unitBase, pos);
	}

	/// <summary>
	/// Returns false for a missing or destroyed object, which is the signal the Quake loops use to
	/// stop.
	/// </summary>
	private bool SetGameObjectPosition(GameObject go, Vector3 pos)
	{
		if (go == null)
		{
			return false;
		}

		go.transform.position = pos;
		return true;
	}

	/// <summary>
	/// Pulses the alpha of every image between 1.0 and 0.7, with each half-cycle taking 0.8
	/// seconds.
	/// </summary>
	private IEnumerator FadeInOut(List<Image> images)
	{
		float minimum = 0.7f; // 最小 α
		float maximum = 1.0f; // 最大 α
		float duration = 0.8f; // 増減する時間(秒)
		float fade = maximum; // 現在の半透明の値
		float startTime = Time.time; // フェードを始める時間
		bool fadeIn = true; // プラスかマイナスか
		while (images != null)
		{
			// Mathf.SmoothStep clamps t to 0..1, so fade lands exactly on minimum or maximum. This
			// is what lets these exact comparisons switch direction.
			if (fade == minimum)
			{
				if (fadeIn)
				{
					startTime = Time.time;
					fadeIn = false;
				}
			}

			if (fade == maximum && fadeIn == false)
			{
				startTime = Time.time;
				fadeIn = true;
			}

			// For example, 0.4 s into a half-cycle gives t = 0.5, and fade sits halfway at 0.85.
			float t = (Time.time - startTime) / duration;
			if (fadeIn)
			{
				fade = Mathf.SmoothStep(maximum, minimum, t);
			}

			if (fadeIn == false)
			{
				fade = Mathf.SmoothStep(minimum, maximum, t);
			}

			if (images == null)
			{
				yield break;
			}
			foreach (var image in images)
			{
				// A destroyed image ends the whole coroutine. Without that, the loop runs until it
				// is stopped from outside.
				if (image == null)
				{
					yield break;
				}

				image.color = new Color(1, 1, 1, fade);
			}

			yield return null;
		}
	}

	/// <summary>
	/// Each frame, multi-touch is resolved first, then the press, hold and release handlers run in
	/// that order. All three can fire in the same frame.
	/// </summary>
	private void Update()
	{
		if (Input.touchCount > 1)
		{
			// In the flick steps a second finger makes the method return here, so Touch, Flick and
			// Release are skipped for that frame.
			if (training == Training.FLICK || training == Training.FLICK2)
			{
				// flickチェインのチュートリアル中はチェイン不可
				return;
			}

			isDoubleTap = true;
			isFlagAfterDoubleTap = true;
		}
		else
		{
			isDoubleTap = false;
		}

		if (Input.GetMouseButtonDown(0))
		{
			Touch();
		}

		bool isflick = (Input.GetMouseButton(0));
		if (isflick)
		{
			Flick();
		}

		bool isrelease = (Input.GetMouseButtonUp(0));
		if (isrelease)
		{
			Release();
		}
	}

	/// <summary>
	/// Adds frame time to pressedTimer while isPressed stays set. When the press ends, it resets
	/// the timer to zero and finishes.
	/// </summary>
	IEnumerator PressedTimer(GameObject go)
	{
		while (true)
		{
			if (this.isPressed)
			{
				this.pressedTimer += Time.deltaTime;
			}
			else
			{
				this.pressedTimer = 0.0f;
				break;
			}

			yield return null;
		}
	}

	private bool IsContactWithUnitAndUnit(GameObject unit, GameObject otherUnit, float rangeOffset)
	{
		if (unit == null || otherUnit == null)
		{
			return false;
		}

		return IsContactWithPosAndPos(unit.transform.position, otherUnit.transform.position, rangeOffset);
	}

	/// <summary>
	/// Range cells are the children of the unit's attack-range container.
	/// </summary>
	private List<GameObject> GetRangesByUnit(GameObject unit)
	{
		GameObject attackRange = GameObjectUtility.FindChild(gameObjAttackRange, unit);
		List<GameObject> ranges = GameObjectUtility.FindChildren(attackRange);
		return ranges;
	}

	/// <summary>
	/// Reports whether any range cell of one unit overlaps any range cell of the other, using the
	/// cached ranges. It records matches in linkedMarks when onLinkedMark is true.
	/// </summary>
	private bool IsContactWithRangeAndRange(GameObject unit, GameObject otherUnit, float rangeOffset,
		bool onLinkedMark = true)
	{
		if (unit == null || otherUnit == null)
		{
			return false;
		}

		List<GameObject> ranges1 = null;
		List<GameObject> ranges2 = null;
		string id1 = unit.GetComponent<BattleUnit>().BattleUnitId;
		string id2 = otherUnit.GetComponent<BattleUnit>().BattleUnitId;
		// A unit missing from both caches makes the method return false, so InitRanges must have
		// run first.
		if (this.partyUnitsRanges.ContainsKey(id1))
		{
			ranges1 = this.partyUnitsRanges[id1];
		}
		else if (this.enemyUnitsRanges.ContainsKey(id1))
		{
			ranges1 = this.enemyUnitsRanges[id1];
		}

		if (this.partyUnitsRanges.ContainsKey(id2))
		{
			ranges2 = this.partyUnitsRanges[id2];
		}
		else if (this.enemyUnitsRanges.ContainsKey(id2))
		{
			ranges2 = this.enemyUnitsRanges[id2];
		}

		if (ranges1 == null || ranges2 == null)
		{
			return false;
		}

		bool[] submark1, submark2;
		var ubs1 = unit.GetComponent<BattleUnit>();
		var ubs2 = otherUnit.GetComponent<BattleUnit>();
		this.linkedMarks.TryGetValue(ubs1.BattleUnitId, out submark1);
		this.linkedMarks.TryGetValue(ubs2.BattleUnitId, out submark2);
		// Each unit gets a flag array the length of its range count on first use. A cell flagged
		// true stays linked.
		if (submark1 == null)
		{
			this.linkedMarks[ubs1.BattleUnitId] = new bool[ranges1.Count];
		}

		if (submark2 == null)
		{
			this.linkedMarks[ubs2.BattleUnitId] = new bool[ranges2.Count];
		}

		bool flag = false;
		for (int i = 0; i < ranges1.Count; i++)
		{
			for (int j = 0; j < ranges2.Count; j++)
			{
				if (!IsContactWithPosAndPos(ranges1[i].transform.position, ranges2[j].transform.position, rangeOffset))
				{
					// Cells that do not overlap are reset to white, unless an earlier match
					// already marked them as linked.
					if (this.linkedMarks[ubs1.BattleUnitId][i] == false)
					{
						ranges1[i].GetComponent<Image>().color = Color.white;
					}

					if (this.linkedMarks[ubs2.BattleUnitId][j] == false)
					{
						ranges2[j].GetComponent<Image>().color = Color.white;
					}

					continue;
				}

				bool flag4 = false;
				// For two units on the same side, a range cell that sits on an opposing unit
				// blocks the link. The break then skips the remaining cells of the other unit for
				// this cell.
				if (ubs1.battleUnitType.Equals(ubs2.battleUnitType) &&
					ubs1.battleUnitType.Equals(BattleUnit.BattleUnitType.Party))
				{
					foreach (var key in this.enemyUnits.Keys)
					{
						if (IsContactWithPosAndPos(ranges1[i].transform.position, enemyUnits[key].transform.position,
							rangeOffset))
						{
							flag4 = true;
							break;
						}
					}
				}

				if (ubs1.battleUnitType.Equals(ubs2.battleUnitType) &&
					ubs1.battleUnitType.Equals(BattleUnit.BattleUnitType.Enemy))
				{
					foreach (var key in this.partyUnits.Keys)
					{
						if (IsContactWithPosAndPos(ranges1[i].transform.position, partyUnits[key].transform.position,
							rangeOffset))
						{
							flag4 = true;
							break;
						}
					}
				}

				if (flag4)
				{
					break;
				}

				if (onLinkedMark)
				{
					this.linkedMarks[ubs1.BattleUnitId][i] = true;
					this.linkedMarks[ubs2.BattleUnitId][j] = true;
				}

				flag = true;
			}
		}

		return flag;
	}

	private GameObject GetUnitImageObject(GameObject unitGroup)
	{
		GameObject UnitBase = GameObjectUtility.FindChild("UnitBase", unitGroup);
		return GameObjectUtility.FindChild(gameObjUnit, UnitBase);
	}

	/// <summary>
	/// Returns null for any unit type other than Enemy or Party.
	/// </summary>
	private string GetLinkedMarkTag(BattleUnit.BattleUnitType utype)
	{
		string tag = null;
		switch (utype)
		{
			case BattleUnit.BattleUnitType.Enemy:
				tag = "EnemyLinkedMark";
				break;
			case BattleUnit.BattleUnitType.Party:
				tag = "PartyLinkedMark";
				break;
		}

		return tag;
	}

	/// <summary>
	/// Returns true only when the currently selected unit type matches exactly.
	/// </summary>
	private bool GetLinkedMarkEnabled(BattleUnit.BattleUnitType utype)
	{
		if (this.selectedUnitType == utype)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Destroys the linked-mark children, found by the tag for each unit's side, under every range
	/// cell of every unit given.
	/// </summary>
	private void RemoveLinkedMarks(Dictionary<string, GameObject> units)
	{
		foreach (var key in units.Keys)
		{
			List<GameObject> ranges = GetRangesByUnit(units[key]);
			BattleUnit bu = units[key].GetComponent<BattleUnit>();
			for (int i = 0; i < ranges.Count; i++)
			{
				List<GameObject> marks = GameObjectUtility.FindChildrenWithTag(
					GetLinkedMarkTag(bu.battleUnitType), ranges[i]);
				for (int j = 0; j < marks.Count; j++)
				{
					GameObjectUtility.Destroy(marks[j]);
				}
			}
		}
	}

	private void RemoveLinkedMark(GameObject unit)
	{
		List<GameObject> ranges = GetRangesByUnit(unit);
		BattleUnit bu = unit.GetComponent<BattleUnit>();
		for (int i = 0; i < ranges.Count; i++)
		{
			List<GameObject> marks = GameObjectUtility.FindChildrenWithTag(
				GetLinkedMarkTag(bu.battleUnitType), ranges[i]);
			for (int j = 0; j < marks.Count; j++)
			{
				GameObjectUtility.Destroy(marks[j]);
			}
		}
	}

	/// <summary>
	/// Line objects are named "idA_idB". A line is destroyed when either id is no longer in the
	/// party or enemy dictionaries.
	/// </summary>
	private void RemoveUnnecessaryLines()
	{
		var lines = GameObject.FindGameObjectsWithTag("Line");
		for (int i = 0; i < lines.Length; i++)
		{
			var unitIds = lines[i].name.Split('_');
			if (!this.enemyUnits.ContainsKey(unitIds[0]) && !this.partyUnits.ContainsKey(unitIds[0]))
			{
				GameObjectUtility.Destroy(lines[i]);
			}

			if (!this.enemyUnits.ContainsKey(unitIds[1]) && !this.partyUnits.ContainsKey(unitIds[1]))
			{
				GameObjectUtility.Destroy(lines[i]);
			}
		}
	}

	/// <summary>
	/// Replaces each unit's cached range list with its current range cells. Keys of units that are
	/// no longer present are kept.
	/// </summary>
	private void InitRanges()
	{
		foreach (var item1 in this.partyUnits)
		{
			this.partyUnitsRanges[item1.Key] = GetRangesByUnit(item1.Value);
		}

		foreach (var item2 in this.enemyUnits)
		{
			this.enemyUnitsRanges[item2.Key] = GetRangesByUnit(item2.Value);
		}
	}

	/// <summary>
	/// Returns true as soon as one range cell of unit overlaps the other unit's position.
	/// </summary>
	private bool IsContactWithRangeAndUnit(GameObject unit, GameObject otherUnit, float rangeOffset,
		bool targetMarkOn = true)
	{
		List<GameObject> ranges = null;
		string id1 = unit.GetComponent<BattleUnit>().BattleUnitId;
		string id2 = otherUnit.GetComponent<BattleUnit>().BattleUnitId;
		if (this.partyUnitsRanges.ContainsKey(id1))
		{
			ranges = this.partyUnitsRanges[id1];
		}
		else if (this.enemyUnitsRanges.ContainsKey(id1))
		{
			ranges = this.enemyUnitsRanges[id1];
		}

		if (ranges == null)
		{
			return false;
		}

		foreach (GameObject range in ranges)
		{
			if (IsContactWithPosAndPos(range.transform.position, otherUnit.transform.position, rangeOffset))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Checks the unit's range cells against tacticUnit. On a hit it adds the unit's id to its
	/// side's tactic list once; on a miss it removes the id.
	/// </summary>
	private bool IsContactWithRangeAndTactic(GameObject unit, float rangeOffset)
	{
		if (TacticNum < 1)
		{
			return false;
		}

		List<GameObject> ranges = null;
		string id1 = unit.GetComponent<BattleUnit>().BattleUnitId;
		if (this.partyUnitsRanges.ContainsKey(id1))
		{
			ranges = this.partyUnitsRanges[id1];
		}
		else if (this.enemyUnitsRanges.ContainsKey(id1))
		{
			ranges = this.enemyUnitsRanges[id1];
		}

		// Returning here leaves the tactic id lists unchanged.
		if (ranges == null)
		{
			return false;
		}

		Vector3 pos1 = Vector3.zero;
		pos1 = this.tacticUnit.transform.position;
		var bu1 = unit.GetComponent<BattleUnit>();
		var buid = bu1.BattleUnitId;
		foreach (GameObject range in ranges)
		{
			if (IsContactWithPosAndPos(range.transform.position, pos1, rangeOffset))
			{
				if (bu1.battleUnitType == BattleUnit.BattleUnitType.Party)
				{
					if (!tacticBattlePartyUnitIds.Contains(buid))
					{
						tacticBattlePartyUnitIds.Add(buid);
					}
				}

				if (bu1.battleUnitType == BattleUnit.BattleUnitType.Enemy)
				{
					if (!tacticBattleEnemyUnitIds.Contains(buid))
					{
						tacticBattleEnemyUnitIds.Add(buid);
					}
				}

				return true;
			}
		}

		if (tacticBattlePartyUnitIds.Contains(buid))
		{
			tacticBattlePartyUnitIds.Remove(buid);
		}

		if (tacticBattleEnemyUnitIds.Contains(buid))
		{
			tacticBattleEnemyUnitIds.Remove(buid);
		}

		return false;
	}

	/// <summary>
	/// This is an inclusive square test. With pos1 at (0,0) and an offset of 53, (53,-20) counts as
	/// contact and (54,0) does not.
	/// </summary>
	private bool IsContactWithPosAndPos(Vector3 pos1, Vector3 pos2, float rangeOffset)
	{
		if (pos1.y + rangeOffset >= pos2.y && pos1.y - rangeOffset <= pos2.y &&
			pos1.x + rangeOffset >= pos2.x && pos1.x - rangeOffset <= pos2.x)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Always switches to All and shows both sides' ranges and marks, whatever type is passed in.
	/// </summary>
	private void SwitchRange(BattleUnit.BattleUnitType type)
	{
		selectedUnitType = BattleUnit.BattleUnitType.All;
		ActiveEnemyRange(true);
		ActivePartyRange(true);
	}

	private void ActiveEnemyRange(bool on)
	{
		var ranges = GameObject.FindGameObjectsWithTag("EnemyRange");
		var atkmarks = GameObject.FindGameObjectsWithTag("EnemyRangeAtkMark");
		var linkmarks = GameObject.FindGameObjectsWithTag("EnemyLinkedMark");
		GameObjectUtility.ActiveSprite(ranges, on);
		GameObjectUtility.ActiveSprite(atkmarks, on);
		GameObjectUtility.ActiveSprite(linkmarks, on);
	}

	private void ActivePartyRange(bool on)
	{
		var ranges = GameObject.FindGameObjectsWithTag("PartyRange");
		var atkmarks = GameObject.FindGameObjectsWithTag("PartyRangeAtkMark");
		var linkmarks = GameObject.FindGameObjectsWithTag("PartyLinkedMark");
		GameObjectUtility.ActiveSprite(ranges, on);
		GameObjectUtility.ActiveSprite(atkmarks, on);
		GameObjectUtility.ActiveSprite(linkmarks, on);
	}

	/// <summary>
	/// Turns off input, blocks the view, hides the result and cut-in UI, clears tiles and all
	/// per-battle caches, switches the music back to the main loop, and then loads HomeView.
	/// </summary>
	public void LoadHomeView()
	{
		GameUtils.SetActivationOfEventSystem(false);
		Block = true;
		btnBattleEndHome.SetActive(false);
		boxBattleStop.SetActive(false);
		boxResult.SetActive(false);
		battleResult.SetActive(false);
		BoxGutsUp.SetActive(false);
		BoxTactic.SetActive(false);
		BoxCombo.SetActive(false);
		this.BoxWave.SetActive(false);
		animTactic.enabled = false;
		animGutsUp.enabled = false;
		animCombo.enabled = false;
		animWave.enabled = false;
		btnBattleEndHome.SetActive(false);
		boxBattleStop.SetActive(false);
		// カットイン削除
		var cutIn = GameObject.FindGameObjectsWithTag("CutIn");
		if (cutIn != null && cutIn.Length > 0)
		{
			for (int i = 0; i < cutIn.Length; i++)
			{
				cutIn[i].SetActive(false);
			}
		}

		// Tiles are cleared before the unit dictionaries so the clearing still runs while the
		// units are registered.
		ClearTiles();
		this.partyUnits.Clear();
		this.enemyUnits.Clear();
		this.partyUnitsRanges.Clear();
		this.enemyUnitsRanges.Clear();
		this.partyUnitsTargetMark.Clear();
		this.enemyUnitsTargetMark.Clear();
		this.partyUnitsTargetMarkNum.Clear();
		this.enemyUnitsTargetMarkNum.Clear();
		this.unitObjects.Clear();
		this.unitBases.Clear();
		btnBattleEndHome.SetActive(false);
		boxBattleStop.SetActive(false);
		boxResult.SetActive(false);
		BoxGutsUp.SetActive(false);
		BoxTactic.SetActive(false);
		SingletonMonoBehaviourFast<AudioManager>.Instance.StopIntroAndLoopBGM();
		SingletonMonoBehaviourFast<AudioManager>.Instance.PlayBGMLoop("op_main");
		ViewLoader.Instance.CleanLoad("HomeView");
	}
}
