/*
 * Pairs a user id with a registration id string. The empty constructor leaves both fields null.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserRegistrationId {
        [UnityEngine.SerializeField] public string userId; // ユーザーID
        [UnityEngine.SerializeField] public string registrationId; // 登録ID
        public UserRegistrationId(){
        }
    }
}
