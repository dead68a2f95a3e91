/*
 * One news item for a user. Its id, title, contents and updateTime are private with no properties,
 * so only serialization sets them. updateTime is a string here, whereas creationTime is a long.
 */
using System;

namespace Entity {
    [Serializable]
    public class UserNews {
        [UnityEngine.SerializeField] private int? userNewsId; // ユーザーニュースID
        [UnityEngine.SerializeField] private string title; // タイトル
        [UnityEngine.SerializeField] private string contents; // 内容
        [UnityEngine.SerializeField] private string updateTime; // 更新日時
        [UnityEngine.SerializeField] public int? sync; // 同期
        [UnityEngine.SerializeField] public long? creationTime; // 作成日時
    }
}
