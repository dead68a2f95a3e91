/*
 * Flat tactic record with public nullable fields that carry names next to their ids for type,
 * rarity, attack type and attribution, plus the effect values. tacticBaseNum is an int, while
 * tacticBasePoint and tacticTargetStatus are strings. strengtheningBound matches the field of the
 * same name on TacticRarity.
 */
using System;

namespace Entity {
    [Serializable]
    public class Tactic {
        [UnityEngine.SerializeField] public int? tacticId; // 戦術ID
        [UnityEngine.SerializeField] public int? tacticTypeId; // 戦術種別ID
        [UnityEngine.SerializeField] public int? tacticRarityId; // 戦術レアリティID
        [UnityEngine.SerializeField] public int? tacticAttackTypeId; // 戦術攻撃種別ID
        [UnityEngine.SerializeField] public string tacticAttackTypeName; // 戦術攻撃種別名
        [UnityEngine.SerializeField] public int? strengtheningBound;
        [UnityEngine.SerializeField] public string tacticRarityName; // 戦術レアリティ名
        [UnityEngine.SerializeField] public string tacticTypeName; // 戦術種別名
        [UnityEngine.SerializeField] public int? attributionId; // 属性ID
        [UnityEngine.SerializeField] public string attributionName; // 属性名
        [UnityEngine.SerializeField] public int? tacticBaseNum; // 戦術効果値N
        [UnityEngine.SerializeField] public string tacticBasePoint; // 戦術効果値M
        [UnityEngine.SerializeField] public string tacticTargetStatus; // 戦術対象ステータス
        [UnityEngine.SerializeField] public int? tacticEffectiveNum; // 戦術有効値
        [UnityEngine.SerializeField] public int? tacticOffsetDirection; // 戦術オフセット方向

        /// <summary>
        /// Declares no field initialisers, so every field starts null.
        /// </summary>
        public Tactic(){}
    }
}
