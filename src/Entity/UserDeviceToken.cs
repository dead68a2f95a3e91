/*
 * Pairs a user id with one device token string.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserDeviceToken {
        [UnityEngine.SerializeField] public string userId; // ユーザーID
        [UnityEngine.SerializeField] public string deviceToken; // デバイストークン
    }
}
