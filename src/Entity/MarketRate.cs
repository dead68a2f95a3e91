/*
 * Plain data record for one market rate row: its own id, a group id, an object type id, a PId
 * value and a quantity. Each field is nullable, copied as-is by the constructor and exposed
 * through pass-through properties.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// MarketRateの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class MarketRate
    {
        [SerializeField]               int?    marketRateId         = null;
        [SerializeField]               int?    marketRateGroupId    = null;
        [SerializeField]               int?    objectTypeId         = null;
        [SerializeField]               int?    pId                  = null;
        /// <summary>
        /// Nullable, so a missing quantity reads as null rather than zero; nothing here rejects
        /// negative values.
        /// </summary>
        [SerializeField]               int?    quantity             = null;

        // デフォルト
        public MarketRate(){}

        /// <summary>
        /// Arguments go in the order rate id, group id, object type id, PId, quantity; all are
        /// int?, so the compiler cannot catch a swapped pair.
        /// </summary>
        public MarketRate(
            int?    marketRateId,               int?         marketRateGroupId,   int? objectTypeId,
            int?    pId,           int?         quantity
            )
        {
            this.marketRateId           = marketRateId;
            this.marketRateGroupId      = marketRateGroupId;
            this.objectTypeId           = objectTypeId;
            this.pId                    = pId;
            this.quantity               = quantity;
        }

        //----
	    // プロパティ
	    //----
        public int? MarketRateId {
		    get { return marketRateId; }
		    set { marketRateId = value; }
	    }

        public int? MarketRateGroupId {
		    get { return marketRateGroupId; }
		    set { marketRateGroupId = value; }
	    }
        public int? ObjectTypeId {
		    get { return objectTypeId; }
		    set { objectTypeId = value; }
	    }
        public int? PId {
		    get { return pId; }
		    set { pId = value; }
	    }
        public int? Quantity {
		    get { return quantity; }
		    set { quantity = value; }
	    }

    }
}
