/*
 * Maps a tactic rarity id to its name and its strengtheningBound. The get/set properties store
 * values unchanged and run no range checks.
 */
using System;

namespace Entity {
    [Serializable]
    public class TacticRarity {
        [UnityEngine.SerializeField] private int? tacticRarityId; // 戦術レアリティID
        [UnityEngine.SerializeField] private string tacticRarityName; // 戦術レアリティ名
        [UnityEngine.SerializeField] private int? strengtheningBound; // 最大強化数

        public TacticRarity() {}

        /// <summary>
        /// Takes the id, the name and the bound in that order. The parameterless constructor
        /// instead leaves all three null.
        /// </summary>
        public TacticRarity(int? tacticRarityId, string tacticRarityName, int? strengtheningBound) {
            this.tacticRarityId = tacticRarityId;
            this.tacticRarityName = tacticRarityName;
            this.strengtheningBound = strengtheningBound;
        }

        public int? TacticRarityId {
            get { return tacticRarityId; }
            set { tacticRarityId = value; }
        }

        public string TacticRarityName {
            get { return tacticRarityName; }
            set { tacticRarityName = value; }
        }

        public int? StrengtheningBound {
            get { return strengtheningBound; }
            set { strengtheningBound = value; }
        }
    }
}
