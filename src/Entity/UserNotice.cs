/*
 * One notice with a type id, a title and content, a removed value, and long? timestamps for
 * distribution, end, update and creation. The class only holds these values and applies none of
 * them.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserNotice {
        [UnityEngine.SerializeField] public int? noticeId; // お知らせID
        [UnityEngine.SerializeField] public int? noticeTypeId; // お知らせ種別ID
        [UnityEngine.SerializeField] public string title; // タイトル
        [UnityEngine.SerializeField] public string content; // 内容
        [UnityEngine.SerializeField] public int? removed; // 削除フラグ
        [UnityEngine.SerializeField] public long? distTime; // 配布日時
        [UnityEngine.SerializeField] public long? endTime; // 終了日時
        [UnityEngine.SerializeField] public long? updateTime; // 更新日時
        [UnityEngine.SerializeField] public long? creationTime; // 作成日時
    }
}
