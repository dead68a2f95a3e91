/*
 * Plain data record for one exchange entry: its id, an object type id, prevPId, nextPId and a
 * market rate group id. All five are nullable and pass unchanged through the constructor and
 * properties.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Exchangeの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Exchange
    {
        [SerializeField]               int?    exchangeId            = null;
        [SerializeField]               int?    objectTypeId          = null;
        [SerializeField]               int?    prevPId               = null;
        [SerializeField]               int?    nextPId               = null;
        /// <summary>
        /// Same field name and type as the group id in MarketRate and GachaType, so callers can
        /// match those records by value; nothing here performs that match.
        /// </summary>
        [SerializeField]               int?    marketRateGroupId     = null;

        // デフォルト
        public Exchange(){}

        /// <summary>
        /// Argument order is exchange id, object type id, prevPId, nextPId, then group id; since
        /// all are int?, swapping the two PId arguments compiles and stores them swapped.
        /// </summary>
        public Exchange(
            int? exchangeId,        int?        objectTypeId,       int? prevPId,
            int? nextPId,           int?        marketRateGroupId
            )
        {
            this.exchangeId                   = exchangeId;
            this. objectTypeId                = objectTypeId;
            this.prevPId                      = prevPId;
            this.nextPId                      = nextPId;
            this.marketRateGroupId            = marketRateGroupId;
        }

        //----
	    // プロパティ
	    //----
        public int? ExchangeId {
		    get { return exchangeId; }
		    set { exchangeId = value; }
	    }

        public int? ObjectTypeId {
		    get { return objectTypeId; }
		    set { objectTypeId = value; }
	    }
        public int? PrevPId {
		    get { return prevPId; }
		    set { prevPId = value; }
	    }
        public int? NextPId {
		    get { return nextPId; }
		    set { nextPId = value; }
	    }
        public int? MarketRateGroupId {
		    get { return marketRateGroupId; }
		    set { marketRateGroupId = value; }
	    }

    }
}
