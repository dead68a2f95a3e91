/*
 * Stores a key string for a user id, together with a sync value and a creation time. UserAll
 * carries one of these.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserKey {
        [UnityEngine.SerializeField] public string userId; // ユーザーID
        [UnityEngine.SerializeField] public string key; // キー
        [UnityEngine.SerializeField] public int? sync; // 同期
        [UnityEngine.SerializeField] public long? creationTime; // 作成日時
    }
}
