/*
 * Serializable snapshot of a unit's tactic parameters taken from an Entity.Unit. Of its fifteen
 * public fields, the constructor fills twelve. TacticId, TacticRarityId and TacticRarityName keep
 * their defaults (0 and null) unless a caller assigns them. The ids and numbers are read through
 * .Value, and the strings are copied as they are.
 */
using UnityEngine;

namespace Model
{
	using Entity;

	[System.Serializable]
	public class Tactic
	{
		[SerializeField]
		public int TacticId;
		[SerializeField]
		public int TacticTypeId;
		[SerializeField]
		public int TacticRarityId;
		[SerializeField]
		public int TacticAttackTypeId;
		[SerializeField]
		public string TacticAttackTypeName;
		[SerializeField]
		public string TacticRarityName;
		[SerializeField]
		public string TacticTypeName;
		[SerializeField]
		public int AttributionId;
		[SerializeField]
		public string AttributionName;
		[SerializeField]
		public int TacticBaseNum;
		[SerializeField]
		public string TacticBasePoint;
		[SerializeField]
		public string TacticTargetStatus;
		[SerializeField]
		public int TacticEffectiveNum;
		[SerializeField]
		public int TacticOffsetDirection;
		[SerializeField]
		public int TacticRange;

		public Tactic(Entity.Unit unit)
		{
			TacticTypeId = unit.tacticTypeId.Value;
			TacticAttackTypeId = unit.tacticAttackTypeId.Value;
			TacticAttackTypeName = unit.tacticAttackTypeName;
			TacticTypeName = unit.tacticTypeName;
			AttributionId = unit.attributionId.Value;
			AttributionName = unit.attributionName;
			TacticBaseNum = unit.tacticBaseNum.Value;
			TacticBasePoint = unit.tacticBasePoint;
			TacticEffectiveNum = unit.tacticEffectiveNum.Value;
			TacticTargetStatus = unit.tacticTargetStatus;
			TacticOffsetDirection = unit.tacticOffsetDirection.Value;
			TacticRange = unit.tacticRange.Value;
		}
	}
}
