/*
 * Serializable copy of a unit's arm data: id, type id, type name and range. Its constructor reads
 * these straight from an Entity.Unit, taking the ids through .Value.
 */
using UnityEngine;

namespace Model
{
	using Entity;

	[System.Serializable]
    public class Arm
    {
		[SerializeField]
		private int armId;

		public int ArmId
		{
			set{ armId = value;}
			get{ return armId;}
		}
		[SerializeField]
		private int armTypeId;

		public int ArmTypeId
		{
			set{ armTypeId = value;}
			get{ return armTypeId;}
		}
		[SerializeField]
		private string armTypeName;

		public string ArmTypeName
		{
			set{ armTypeName = value;}
			get{ return armTypeName;}
		}
		[SerializeField]
		private string armRange;

		public string ArmRange
		{
			set{ armRange = value;}
			get{ return armRange;}
		}

		public Arm(Entity.Unit unit)
		{
			ArmId = unit.armId.Value;
			ArmTypeId = unit.armTypeId.Value;
			ArmTypeName = unit.armTypeName;
			ArmRange = unit.armRange;
		}
	}
}
