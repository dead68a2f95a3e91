/*
 * One unit owned by a user. unitId names the master Unit, and level, arousal, evolution,
 * tacticLevel and exp track this copy's progress. leader and party are ints whose meaning this
 * class leaves open. Like the other user records, it carries update and creation times and a sync
 * value.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserUnit {
        [UnityEngine.SerializeField] public string userId; // ユーザーID
        [UnityEngine.SerializeField] public string userUnitName; // ユーザーユニット名
        [UnityEngine.SerializeField] public int? unitId; // ユニットID
        [UnityEngine.SerializeField] public int? leader; // リーダー
        [UnityEngine.SerializeField] public int? nurture;
        [UnityEngine.SerializeField] public int? level; // レベル
        [UnityEngine.SerializeField] public int? arousal; // 覚醒数
        [UnityEngine.SerializeField] public int? party; // パーティ
        /// <summary>
        /// Uses the same name as Unit.evolution, which stores the master record's value.
        /// </summary>
        [UnityEngine.SerializeField] public int? evolution; // 進化数
        [UnityEngine.SerializeField] public int? tacticLevel; // 戦術強化Lv
        [UnityEngine.SerializeField] public int? exp; // 経験値
        [UnityEngine.SerializeField] public long? updateTime; // 更新日時
        [UnityEngine.SerializeField] public int? sync;
        [UnityEngine.SerializeField] public long? creationTime; // 作成日時
    }
}
