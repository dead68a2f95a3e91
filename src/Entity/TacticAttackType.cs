/*
 * Holds one tactic attack type as an id, a name and an effect text. The fields are private and
 * exposed through get/set properties that store values unchanged and check nothing. Unit and
 * Tactic repeat the id and name in their own fields.
 */
using System;

namespace Entity {
    [Serializable]
    public class TacticAttackType {
        [UnityEngine.SerializeField] private int? tacticAttackTypeId; // 戦術攻撃種別ID
        [UnityEngine.SerializeField] private string tacticAttackTypeName; // 戦術攻撃種別名
        [UnityEngine.SerializeField] private string tacticAttackTypeEffect; // 戦術攻撃効果

        public TacticAttackType() {}

        /// <summary>
        /// Stores the three values exactly as given, nulls included. The parameterless constructor
        /// instead leaves all three null.
        /// </summary>
        public TacticAttackType(int? tacticAttackTypeId, string tacticAttackTypeName, string tacticAttackTypeEffect) {
            this.tacticAttackTypeId = tacticAttackTypeId;
            this.tacticAttackTypeName = tacticAttackTypeName;
            this.tacticAttackTypeEffect = tacticAttackTypeEffect;
        }

        public int? TacticAttackTypeId {
            get { return tacticAttackTypeId; }
            set { tacticAttackTypeId = value; }
        }

        public string TacticAttackTypeName {
            get { return tacticAttackTypeName; }
            set { tacticAttackTypeName = value; }
        }

        public string TacticAttackTypeEffect {
            get { return tacticAttackTypeEffect; }
            set { tacticAttackTypeEffect = value; }
        }
    }
}
