/*
 * One purchase record: user id, item id, price, and the receipt, order id, purchase token and
 * token strings exactly as received, plus a sync value and a creation time. Nothing here checks
 * them.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserPurchase {
        [UnityEngine.SerializeField] public string userId; // ユーザーID
        [UnityEngine.SerializeField] public long? creationTime; // 作成日時
        [UnityEngine.SerializeField] public string itemId; // アイテムID
        [UnityEngine.SerializeField] public int? price; // 価格
        [UnityEngine.SerializeField] public string receipt; // レシート
        [UnityEngine.SerializeField] public string orderId; // 注文ID
        [UnityEngine.SerializeField] public string purchaseToken; // 購入トークン
        [UnityEngine.SerializeField] public string token; // トークン
        [UnityEngine.SerializeField] public int? sync; // 同期
    }
}
