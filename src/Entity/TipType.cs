/*
 * Pairs a tip type id with its display name.
 */
using System;

namespace Entity {
    [Serializable]
    public class TipType {
        [UnityEngine.SerializeField] public int? tipId; // 説明種別ID
        [UnityEngine.SerializeField] public string tipTypeName; // 説明種別名
        public TipType(){}
    }
}
