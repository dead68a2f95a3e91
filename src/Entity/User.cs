/*
 * Holds a player's profile, currency balances, party stats, ad counters and timestamps, all as
 * public nullable fields. InitUserData resets a new player's values in place and returns the same
 * object so calls can be chained. GetTotalRuby adds the ruby and purchasedRuby balances. userId is
 * the only field that InitUserData leaves unchanged.
 */
using System;

namespace Entity {
    [Serializable]
    public class User {
        [UnityEngine.SerializeField] public string userId; // ユーザーID
        [UnityEngine.SerializeField] public string partyName; // パーティ名
        [UnityEngine.SerializeField] public int? partyLevel; // パーティレベル
        [UnityEngine.SerializeField] public int? gold; // ゴールド
        [UnityEngine.SerializeField] public int? medal; // メダル
        [UnityEngine.SerializeField] public int? smedal; // スペシャルメダル
        [UnityEngine.SerializeField] public int? food; // フード
        [UnityEngine.SerializeField] public int? ruby; // ルビー
        [UnityEngine.SerializeField] public int? bcoin; // 無償ルビー
        [UnityEngine.SerializeField] public int? purchasedRuby; // 有償ルビー
        [UnityEngine.SerializeField] public int? partyOffensePoint; // パーティ攻撃力
        [UnityEngine.SerializeField] public int? partyDefensePoint; // パーティ守備力
        [UnityEngine.SerializeField] public int? partyExp; // パーティ経験値
        [UnityEngine.SerializeField] public long? creationTime; // 作成日時
        [UnityEngine.SerializeField] public long? updateTime; // 更新日時
        [UnityEngine.SerializeField] public long? harvestTime; // 収穫時間
        [UnityEngine.SerializeField] public long? collectingTime;//　収集時間
        [UnityEngine.SerializeField] public long? traningTime;//　訓練時間
        [UnityEngine.SerializeField] public int? adCount;//　広告視聴カウント
        [UnityEngine.SerializeField] public long? adDate;//　広告視聴日時
        [UnityEngine.SerializeField] public int? sync; // 同期

        /// <summary>
        /// bcoin is not part of the sum; for example, ruby 30 and purchasedRuby 20 give 50. If
        /// either value is null, the lifted + yields null and .Value throws
        /// InvalidOperationException.
        /// </summary>
        public int GetTotalRuby() {
            return (ruby + purchasedRuby).Value;
        }
        /// <summary>
        /// Sets the starting values: food 1000, partyLevel 1, a default party name and zero for
        /// every other counter and balance, including adDate and sync.
        /// </summary>
        public User InitUserData() {
            this.partyName = "俺のパーティ";
            this.partyLevel = 1;
            this.gold = 0;
            this.medal = 0;
            this.smedal = 0;
            this.food = 1000;
            this.ruby = 0;
            this.bcoin = 0;
            this.adDate = 0;
            this.adCount = 0;
            this.purchasedRuby = 0;                 // 有償ルビー
            this.partyOffensePoint = 0;             // パーティ攻撃力
            this.partyDefensePoint = 0;             // パーティ守備力
            this.partyExp = 0;                      // パーティ経験値
            // A single reading of GameUtils.Now feeds all five time fields, so they hold the
            // identical value right after init.
            long now = GameUtils.Now();
            this.updateTime = now;                 // 更新日時
            this.creationTime = now;               // 作成日時
            this.harvestTime = now;                // 収穫時間
            this.collectingTime = now;             // 収集時間
            this.traningTime = now;                // 訓練時間
            this.sync = 0;                         // 同期
            return this;
        }
    }
}
