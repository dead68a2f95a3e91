/*
 * Links a user id to an exchange id with a creation time. The empty constructor leaves all three
 * fields null.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserDeviceExchange {
        [UnityEngine.SerializeField] public string userId; // ユーザーID
        [UnityEngine.SerializeField] public string exId; // 引き継ぎID
        [UnityEngine.SerializeField] public long? creationTime; // 作成日時
        public UserDeviceExchange(){
        }
    }
}
