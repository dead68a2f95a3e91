/*
 * Holds one store row as six nullable integer ids, each behind a plain get/set property. The class
 * does not validate the ids or link them to each other, so the code that reads a Store decides
 * what any combination of ids means.
 */
using System;

namespace Entity {
    [Serializable]
    public class Store{
        [UnityEngine.SerializeField] private int? storeId; // 店舗ID
        [UnityEngine.SerializeField] private int? storeGroupId; // 店舗グループID
        [UnityEngine.SerializeField] private int? objectTypeId; // 商品種別ID
        [UnityEngine.SerializeField] private int? pid; // 内部機能ID
        [UnityEngine.SerializeField] private int? marketRateGroupId; // 値段グループID
        [UnityEngine.SerializeField] private int? rewardGroupId; // 報酬グループID

        /// <summary>
        /// Leaves all six ids null until a property setter or serializer fills them.
        /// </summary>
        public Store(){
        }
        /// <summary>
        /// Copies the six arguments in the order shown. No defaults are applied, so a null argument
        /// leaves that id null.
        /// </summary>
        public Store(int? storeId, int? storeGroupId, int? objectTypeId, int? pid, int? marketRateGroupId, int? rewardGroupId){
            this.storeId = storeId;
            this.storeGroupId = storeGroupId;
            this.objectTypeId = objectTypeId;
            this.pid = pid;
            this.marketRateGroupId = marketRateGroupId;
            this.rewardGroupId = rewardGroupId;
        }
        public int? StoreId {
            get { return storeId; }
            set { storeId = value; }
        }

        public int? StoreGroupId {
            get { return storeGroupId; }
            set { storeGroupId = value; }
        }

        public int? ObjectTypeId {
            get { return objectTypeId; }
            set { objectTypeId = value; }
        }

        public int? Pid {
            get { return pid; }
            set { pid = value; }
        }

        public int? MarketRateGroupId {
            get { return marketRateGroupId; }
            set { marketRateGroupId = value; }
        }

        public int? RewardGroupId {
            get { return rewardGroupId; }
            set { rewardGroupId = value; }
        }
    }
}
