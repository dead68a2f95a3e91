/*
 * Holds one combatant's battle state (id, turn, side, hp, guts, target count, tactic records) and
 * two tables of five damage multipliers, one keyed by attribution matchup and one by arm matchup.
 * Awake loads every multiplier from its static base. The targeted update methods then pick one
 * multiplier by passing the unit's own id and the given id to GameUtils.GetDamageOffsetType. The
 * UpdateAll methods scale all five at once. Updates multiply in place, so effects stack until the
 * next Awake. Unit must be assigned before any targeted update, because those read
 * Unit.AttributionId or Unit.ArmId.
 */
using System.Collections.Generic;
using Entity;
using System;
using UnityEngine;

[Serializable]
public class BattleUnit : MonoBehaviour
{
	/// <summary>
	/// Current attribution multipliers; Awake overwrites any inspector value with the static bases.
	/// </summary>
	public float defaultAttributionOffset;

	public float down3MatchAttributionOffset;
	public float up3MatchAttributionOffset;

	public float up2MatchAttributionOffset;
	public float down2MatchAttributionOffset;

	[SerializeField]
	private string battleUnitId;
	[SerializeField]
	private int turn;
	[SerializeField]
	public BattleUnitType battleUnitType;
	[SerializeField]
	private float hp;
	[SerializeField]
	private Model.Unit unit;
	[SerializeField]
	private int guts = 1;
	[SerializeField]
	private int gutsSp;
	[SerializeField]
	private int targetNum;
	/// <summary>
	/// Both lists start empty, so callers can Add without a null check.
	/// </summary>
	public List<string> tacticBattleUnitIds = new List<string>();

	public List<string> tacticEffectTexts = new List<string>();


	public int TargetNum
	{
		set { targetNum = value; }
		get { return targetNum; }
	}
	public string BattleUnitId
	{
		set { battleUnitId = value; }
		get { return battleUnitId; }
	}
	public int Turn
	{
		set { turn = value; }
		get { return turn; }
	}
	public BattleUnitType UType
	{
		set { battleUnitType = value; }
		get { return battleUnitType; }
	}
	public float Hp
	{
		set { hp = value; }
		get { return hp; }
	}
	public Model.Unit Unit
	{
		set { unit = value; }
		get { return unit; }
	}
	public int GutsSp
	{
		set { gutsSp = value; }
		get { return gutsSp; }
	}
	public int Guts
	{
		set { guts = value; }
		get { return guts; }
	}

	/// <summary>
	/// Static, so these starting values are shared by every BattleUnit; for example, a down-3
	/// matchup starts at 0.8 and an up-3 matchup at 1.2.
	/// </summary>
	private static float defaultAttributionOffsetBase = 1.0f;
	private static float down3MatchAttributionOffsetBase = 0.8f;
	private static float up3MatchAttributionOffsetBase = 1.2f;
	private static float up2MatchAttributionOffsetBase = 1.25f;
	private static float down2MatchAttributionOffsetBase = 0.95f;

	public float defaultArmOffset;

	public float down3MatchArmOffset;
	public float up3MatchArmOffset;

	public float up2MatchArmOffset;
	public float down2MatchArmOffset;

	/// <summary>
	/// Arm bases follow the same pattern with different values, for example 0.9 and 1.1 for the
	/// 3-match cases.
	/// </summary>
	private static float defaultArmOffsetBase = 1.0f;
	private static float down3MatchArmOffsetBase = 0.9f;
	private static float up3MatchArmOffsetBase = 1.1f;
	private static float up2MatchArmOffsetBase = 1.2f;
	private static float down2MatchArmOffsetBase = 0.8f;

	void Awake()
	{
		defaultAttributionOffset = defaultAttributionOffsetBase;
		down3MatchAttributionOffset = down3MatchAttributionOffsetBase;
		up3MatchAttributionOffset = up3MatchAttributionOffsetBase;
		up2MatchAttributionOffset = up2MatchAttributionOffsetBase;
		down2MatchAttributionOffset = down2MatchAttributionOffsetBase;

		defaultArmOffset = defaultArmOffsetBase;
		down3MatchArmOffset = down3MatchArmOffsetBase;
		up3MatchArmOffset = up3MatchArmOffsetBase;
		up2MatchArmOffset = up2MatchArmOffsetBase;
		down2MatchArmOffset = down2MatchArmOffsetBase;
	}

	/// <summary>
	/// None and any unlisted matchup both land on the default multiplier. Example: for an Up3Match,
	/// offset 1.5 turns 1.2 into 1.8, and a second identical call gives 2.7.
	/// </summary>
	public void UpdateAttributionOffset(int attributionId, float offset)
	{
		switch (GameUtils.GetDamageOffsetType(Unit.AttributionId, attributionId))
		{
			case GameUtils.DamageOffsetType.None:
				defaultAttributionOffset *= offset;
				break;
			case GameUtils.DamageOffsetType.Down2Match:
				down2MatchAttributionOffset *= offset;
				break;
			case GameUtils.DamageOffsetType.Down3Match:
				down3MatchAttributionOffset *= offset;
				break;
			case GameUtils.DamageOffsetType.Up2Match:
				up2MatchAttributionOffset *= offset;
				break;
			case GameUtils.DamageOffsetType.Up3Match:
				up3MatchAttributionOffset *= offset;
				break;
			default:
				defaultAttributionOffset *= offset;
				break;
		}
	}

	/// <summary>
	/// Multiplying every entry by the same factor keeps the ratios between them. For example, 0.5
	/// turns 0.8 into 0.4 and 1.2 into 0.6.
	/// </summary>
	public void UpdateAllAttributionOffset(float offset)
	{
		down3MatchAttributionOffset *= offset;
		up3MatchAttributionOffset *= offset;

		up2MatchAttributionOffset *= offset;
		down2MatchAttributionOffset *= offset;

		defaultAttributionOffset *= offset;
	}

	/// <summary>
	/// Same selection rule as UpdateAttributionOffset, but compares arm ids. Example: on a
	/// Down2Match, offset 1.25 raises 0.8 to 1.0.
	/// </summary>
	public void UpdateArmOffset(int ArmId, float offset)
	{
		switch (GameUtils.GetDamageOffsetType(Unit.ArmId, ArmId))
		{
			case GameUtils.DamageOffsetType.None:
				defaultArmOffset *= offset;
				break;
			case GameUtils.DamageOffsetType.Down2Match:
				down2MatchArmOffset *= offset;
				break;
			case GameUtils.DamageOffsetType.Down3Match:
				down3MatchArmOffset *= offset;
				break;
			case GameUtils.DamageOffsetType.Up2Match:
				up2MatchArmOffset *= offset;
				break;
			case GameUtils.DamageOffsetType.Up3Match:
				up3MatchArmOffset *= offset;
				break;
			default:
				defaultArmOffset *= offset;
				break;
		}
	}

	public void UpdateAllArmOffset(float offset)
	{
		down3MatchArmOffset *= offset;
		up3MatchArmOffset *= offset;

		up2MatchArmOffset *= offset;
		down2MatchArmOffset *= offset;

		defaultArmOffset *= offset;
	}

	public enum BattleUnitType
	{
		Party,
		Enemy,
		Friend,
		All,
		None,
		Item
	};
}
