/*
 * One reward granted to a user, with a type, a name, an item id and count, a window from distTime
 * to endTime, and a removed value. rewardId is a string here, while itemId is an int?. The
 * separate Reward class stores its rewardId as a double?.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserReward {
        [UnityEngine.SerializeField] public string userId; // ユーザーID
        [UnityEngine.SerializeField] public string rewardId; // 報酬ID
        [UnityEngine.SerializeField] public string rewardName; // 報酬名
        [UnityEngine.SerializeField] public int? rewardTypeId; // 報酬種別ID
        [UnityEngine.SerializeField] public int? itemId; // アイテムID
        [UnityEngine.SerializeField] public int? itemNum; // アイテム数
        [UnityEngine.SerializeField] public long? distTime; // 配布日時
        [UnityEngine.SerializeField] public long? endTime; // 終了日時
        [UnityEngine.SerializeField] public long? updateTime; // 更新日時
        [UnityEngine.SerializeField] public int? removed; // 削除フラグ
        [UnityEngine.SerializeField] public int? sync; // 同期
        [UnityEngine.SerializeField] public long? creationTime; // 作成日時
    }
}
