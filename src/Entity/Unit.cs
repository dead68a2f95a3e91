/*
 * Flat, fully public record for one unit that combines fields also held in UnitType, UnitRarity,
 * TacticType and TacticAttackType, so a reader gets names, limits and stats from one object. Every
 * field is either a nullable number or a string and starts null, because the class declares no
 * constructor of its own. GachaContents fills its labels directly from these fields. It calls
 * ToString on several of the string fields, so those fields must hold a value there.
 */
using System;

namespace Entity {
    [Serializable]
    public class Unit {
        [UnityEngine.SerializeField] public int? unitId; // ユニットID
        /// <summary>
        /// Names sit beside their ids here, for example unitTypeName beside unitTypeId and
        /// armTypeName beside armTypeId, so labels need no second lookup.
        /// </summary>
        [UnityEngine.SerializeField] public string unitTypeName; // ユニット種別名
        [UnityEngine.SerializeField] public int? unitTypeId; // ユニット種別ID
        [UnityEngine.SerializeField] public int? armId; // 腕ID
        [UnityEngine.SerializeField] public string armRange; // 腕射程
        [UnityEngine.SerializeField] public int? armTypeId; // 腕種別ID
        [UnityEngine.SerializeField] public string armTypeName; // 腕種別名
        [UnityEngine.SerializeField] public int? attributionId; // 属性ID
        [UnityEngine.SerializeField] public string attributionName; // 属性名
        [UnityEngine.SerializeField] public int? growthTypeId; // 成長種別ID
        [UnityEngine.SerializeField] public string growthTypeName; // 成長種別名
        [UnityEngine.SerializeField] public int? growthCorrectionBound; // 成長補正上限値
        [UnityEngine.SerializeField] public int? tacticTypeId; // 戦術種別ID
        [UnityEngine.SerializeField] public int? tacticAttackTypeId; // 戦術攻撃種別ID
        [UnityEngine.SerializeField] public string tacticAttackTypeName; // 戦術攻撃種別名
        [UnityEngine.SerializeField] public string tacticAttackTypeEffect; // 戦術攻撃効果
        [UnityEngine.SerializeField] public string tacticTypeName; // 戦術種別名
        /// <summary>
        /// Kept apart from attributionId above, so the unit and its tactic each carry their own
        /// attribution id and name.
        /// </summary>
        [UnityEngine.SerializeField] public int? tacticAttributionId; // 戦術属性ID
        [UnityEngine.SerializeField] public string tacticAttributionName; // 戦術属性名
        [UnityEngine.SerializeField] public int? tacticBaseNum; // 戦術効果値N
        /// <summary>
        /// Stored as a string, while tacticBaseNum is an int.
        /// </summary>
        [UnityEngine.SerializeField] public string tacticBasePoint; // 戦術効果値M
        [UnityEngine.SerializeField] public string tacticTargetStatus; // 戦術対象ステータス
        [UnityEngine.SerializeField] public int? tacticEffectiveNum; // 戦術有効値
        [UnityEngine.SerializeField] public int? tacticOffsetDirection; // 戦術オフセット方向
        [UnityEngine.SerializeField] public int? tacticRange; // 戦術範囲
        [UnityEngine.SerializeField] public int? evolution; // 進化数
        [UnityEngine.SerializeField] public int? unitRarityId; // ユニットレアリティID
        [UnityEngine.SerializeField] public string unitRarityName; // ユニットレアリティ名
        /// <summary>
        /// levelBound, arousalBound and star are the same limit fields that UnitRarity holds for
        /// the rarity given by unitRarityId. GachaContents shows arousalBound as the right-hand
        /// side of "1/n".
        /// </summary>
        [UnityEngine.SerializeField] public int? levelBound; // 最大レベル
        [UnityEngine.SerializeField] public int? arousalBound; // 最大覚醒数
        [UnityEngine.SerializeField] public int? accessoryEquipmentBound; // 最大アクセサリ装備数
        [UnityEngine.SerializeField] public int? star; // 星数
        [UnityEngine.SerializeField] public int? hp; // 体力
        [UnityEngine.SerializeField] public int? attack; // 攻撃力
        [UnityEngine.SerializeField] public int? questSortOrder; // クエストユニットソートオーダー
        [UnityEngine.SerializeField] public int? adventSortOrder; // アドベントユニットソートオーダー
        /// <summary>
        /// An int? rather than a bool; this class does not interpret its values.
        /// </summary>
        [UnityEngine.SerializeField] public int? boss; // ボスフラグ
        [UnityEngine.SerializeField] public int? defaultParty; // デフォルトパーティ
        [UnityEngine.SerializeField] public string description; // 説明
    }
}
