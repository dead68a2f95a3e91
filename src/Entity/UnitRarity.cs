/*
 * Per-rarity limits (level bound, star count and arousal bound); Unit carries the same fields next
 * to its own data.
 */
using System;

namespace Entity {
    [Serializable]
    public class UnitRarity {
        [UnityEngine.SerializeField] public int? unitRarityId; // ユニットレアリティID
        [UnityEngine.SerializeField] public string unitRarityName; // ユニットレアリティ名
        [UnityEngine.SerializeField] public int? levelBound; // 最大レベル
        [UnityEngine.SerializeField] public int? star; // 星数
        [UnityEngine.SerializeField] public int? arousalBound; // 最大覚醒数
    }
}
