/*
 * Describes one tactic type by its name, its attack type id and its attribution id. The ids
 * correspond to TacticAttackType and to the attribution fields that Unit and Tactic also carry.
 */
using System;

namespace Entity {
    [Serializable]
    public class TacticType {
        [UnityEngine.SerializeField] private int? tacticTypeId; // 戦術種別ID
        [UnityEngine.SerializeField] private string tacticTypeName; // 戦術種別名
        [UnityEngine.SerializeField] private int? tacticAttackTypeId; // 戦術攻撃種別ID
        [UnityEngine.SerializeField] private int? attributionId;

        public TacticType() {}

        /// <summary>
        /// Takes the type id, the name, the attack type id and the attribution id in that order,
        /// and stores each one unchanged.
        /// </summary>
        public TacticType(int? tacticTypeId, string tacticTypeName, int? tacticAttackTypeId, int? attributionId) {
            this.tacticTypeId = tacticTypeId;
            this.tacticTypeName = tacticTypeName;
            this.tacticAttackTypeId = tacticAttackTypeId;
            this.attributionId = attributionId;
        }

        public string TacticTypeName {
            get { return tacticTypeName; }
            set { tacticTypeName = value; }
        }

        public int? TacticAttackTypeId {
            get { return tacticAttackTypeId; }
            set { tacticAttackTypeId = value; }
        }

        public int? AttributionId {
            get { return attributionId; }
            set { attributionId = value; }
        }
    }
}
