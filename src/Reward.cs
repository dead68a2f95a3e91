using UnityEngine;
/// <summary>
/// Reward entry. Only the currency amounts it grants are set.
/// </summary>
public class Reward {
    /// <summary>
    /// A double here, while UserReward keeps its reward id as a string.
    /// </summary>
    [SerializeField] public double? rewardId; // 報酬ID
    [SerializeField] public int? rewardTypeId; // 報酬種別ID
    [SerializeField] public string rewardName; // 報酬名
    [SerializeField] public int? ruby; // ルビー
    [SerializeField] public int? medal; // メダル
    [SerializeField] public int? smedal; // スペシャルメダル
    [SerializeField] public int? food; // フード
    [SerializeField] public int? gold; // ゴールド
    /// <summary>
    /// Time the reward is handed out.
    /// </summary>
    [SerializeField] public long? distTime; // 配布日時
}
