/*
 * Links a unit type id and name to its growth type, attribution and arm type ids, all of which
 * also appear on Unit.
 */
using System;

namespace Entity {
    [Serializable]
    public class UnitType {
        [UnityEngine.SerializeField] public int? unitTypeId; // ユニット種別ID
        [UnityEngine.SerializeField] public string unitTypeName; // ユニット種別名
        [UnityEngine.SerializeField] public int? growthTypeId; // 成長種別ID
        [UnityEngine.SerializeField] public int? attributionId; // ユニット属性ID
        [UnityEngine.SerializeField] public int? armTypeId; // 腕種別ID
    }
}
