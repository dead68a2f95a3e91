/*
 * Battle-ready snapshot of a unit: master data from Entity.Unit flattened into serialized fields,
 * level-scaled Hp and Attack, and nested Tactic and Arm objects. One constructor starts from a
 * player's UserUnit and looks up its master unit through UnitManager. Another starts from an
 * Entity.Unit plus a level, and a third chains to it to add turn and leader. Each constructor
 * fetches the current user from UserManager, because the party level feeds the stat calculation.
 */
using System;
using System.Collections.Generic;
using Entity;
using UnityEngine;

namespace Model
{
	[System.Serializable]
	public class Unit
	{
		[SerializeField]
		public int UnitId;
		[SerializeField]
		public string UnitTypeName;
		[SerializeField]
		public int UnitTypeId;
		[SerializeField]
		public int ArmId;
		[SerializeField]
		public string ArmName;
		[SerializeField]
		public string ArmRange;
		[SerializeField]
		public int ArmAttack;
		[SerializeField]
		public int ArmTypeId;
		[SerializeField]
		public string ArmTypeName;
		[SerializeField]
		public int AttributionId;
		[SerializeField]
		public string AttributionName;
		[SerializeField]
		public int UnitRarityId;
		[SerializeField]
		public string UnitRarityName;
		[SerializeField]
		public float Hp;
		[SerializeField]
		public float Attack;
		[SerializeField]
		public int Level;
		[SerializeField]
		public int Arousal;
		[SerializeField]
		public int Evolution;
		[SerializeField]
		public int Sp;
		[SerializeField]
		public int Gold;
		[SerializeField]
		public int Turn;
		[SerializeField]
		public Tactic Tactic;
		[SerializeField]
		public List<Accessory> Accessories;
		[SerializeField]
		public Arm Arm;
		[SerializeField]
		public int TacticLevel;
		[SerializeField]
		public int TacticNum;
		[SerializeField]
		public bool Leader;

		/// <summary>
		/// Master fields come from the unit found by userUnit.unitId; level, arousal, evolution and
		/// tactic level come from the player's copy. ArmName, ArmAttack, Turn, TacticNum and
		/// Accessories are not set here.
		/// </summary>
		public Unit(UserUnit userUnit)
		{

			Entity.User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
			var unit = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(userUnit.unitId.Value);
			this.UnitId = unit.unitId.Value;
			this.UnitTypeName = unit.unitTypeName;
			this.UnitTypeId = unit.unitTypeId.Value;
			this.ArmId = unit.armId.Value;
			this.ArmRange = unit.armRange;
			this.ArmTypeId = unit.armTypeId.Value;
			this.ArmTypeName = unit.armTypeName;
			this.AttributionId = unit.attributionId.Value;
			this.AttributionName = unit.attributionName;
			this.UnitRarityId = unit.unitRarityId.Value;
			this.UnitRarityName = unit.unitRarityName;
			this.TacticLevel = userUnit.tacticLevel.Value;

			// Hp and Attack share the growth bound, level bound, unit level and party level, and
			// differ only in the base stat passed in.
			this.Hp = GameUtils.CalcCurrentStatus(unit.growthCorrectionBound.Value, unit.hp.Value, unit.levelBound.Value, (float)userUnit.level.Value, user.partyLevel.Value);
			this.Attack = GameUtils.CalcCurrentStatus(unit.growthCorrectionBound.Value, unit.attack.Value, unit.levelBound.Value, (float)userUnit.level.Value, user.partyLevel.Value);

			Level = userUnit.level.Value;
			Arousal = userUnit.arousal.Value;
			Evolution = userUnit.evolution.Value;
			// Sp and Gold are reset to 100 each time a Unit is built.
			Sp = 100;
			Gold = 100;
			this.Tactic = new Tactic(unit);
			this.Arm = new Arm(SingletonMonoBehaviourFast<UnitManager>.Instance.FindUnit(userUnit.unitId.Value));
			// Only a leader value of 1 makes Leader true; 0, null or any other value leaves it
			// false.
			if (userUnit.leader == 0 && userUnit.leader != null)
			{
				Leader = false;
			}
			if (userUnit.leader == 1 && userUnit.leader != null)
			{
				Leader = true;
			}
		}

		/// <summary>
		/// The caller supplies the level, and evolution comes from master data. Arousal,
		/// TacticLevel, Turn and Leader keep their defaults.
		/// </summary>
		public Unit(Entity.Unit entityUnit, int level)
		{
			Entity.User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
			this.UnitId = entityUnit.unitId.Value;
			this.UnitTypeName = entityUnit.unitTypeName;
			this.UnitTypeId = entityUnit.unitTypeId.Value;
			this.ArmId = entityUnit.armId.Value;
			this.ArmRange = entityUnit.armRange;
			this.ArmTypeId = entityUnit.armTypeId.Value;
			this.ArmTypeName = entityUnit.armTypeName;
			this.AttributionId = entityUnit.attributionId.Value;
			this.AttributionName = entityUnit.attributionName;
			this.UnitRarityId = entityUnit.unitRarityId.Value;
			this.UnitRarityName = entityUnit.unitRarityName;

			this.Hp = GameUtils.CalcCurrentStatus(entityUnit.growthCorrectionBound.Value, entityUnit.hp.Value, entityUnit.levelBound.Value, (float)level, user.partyLevel.Value);
			this.Attack = GameUtils.CalcCurrentStatus(entityUnit.growthCorrectionBound.Value, entityUnit.attack.Value, entityUnit.levelBound.Value, (float)level, user.partyLevel.Value);

			this.Evolution = entityUnit.evolution.Value;
			Sp = 100;
			Gold = 100;
			this.Level = level;
			this.Arm = new Arm(entityUnit);
			this.Tactic = new Tactic(entityUnit);
		}

		/// <summary>
		/// Chaining runs the two-argument constructor first, so Turn and Leader are applied on top
		/// of its values.
		/// </summary>
		public Unit(Entity.Unit entityUnit, int level, int turn, bool leader) : this(entityUnit, level)
		{
			Turn = turn;
			Leader = leader;
		}
	}
}
