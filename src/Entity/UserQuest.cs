/*
 * Quest progress for one unit of one user: level, win count, update and creation times, and a sync
 * value.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserQuest {
        [UnityEngine.SerializeField] public string userId; // ユーザーID
        [UnityEngine.SerializeField] public int? unitId; // ユニットID
        [UnityEngine.SerializeField] public int? level; // レベル
        [UnityEngine.SerializeField] public int? numberOfWin; // 勝利数
        [UnityEngine.SerializeField] public long? updateTime; // 更新日時
        [UnityEngine.SerializeField] public int? sync; // 同期
        [UnityEngine.SerializeField] public long? creationTime; // 作成日時
    }
}
