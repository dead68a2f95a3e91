/*
 * Plain data record describing one gacha type: id, name, a bannarUrl string, a description, a hide
 * flag, market rate and reward group ids, and start and end times. All nine fields are nullable
 * and exposed through pass-through properties; the constructor fills only four of them, so the
 * rest must be set afterward through their properties.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// GachaTypeの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class GachaType
    {
        [SerializeField]               int?    gachaTypeId          = null;
        [SerializeField]               string  gachaTypeName        = null;
        /// <summary>
        /// bannarUrl, gachaDesctiption, hideFlag, startTime and endTime are set by neither
        /// constructor, so they stay null until their setters run.
        /// </summary>
        [SerializeField]               string  bannarUrl            = null;
        [SerializeField]               string  gachaDesctiption     = null;
        [SerializeField]               int?    hideFlag             = null;
        [SerializeField]               int?    marketRateGroupId    = null;
        [SerializeField]               int?    rewardGroupId        = null;
        /// <summary>
        /// Stored as long? with no unit given here; the properties return the raw values without
        /// comparing start against end.
        /// </summary>
        [SerializeField]               long?   startTime            = null;
        [SerializeField]               long?   endTime              = null;

        // デフォルト
        public GachaType(){}

        /// <summary>
        /// Sets id, name, market rate group id and reward group id, in that order.
        /// </summary>
        public GachaType(
            int?    gachaTypeId,   string  gachaTypeName, int? marketRateGroupId, int? rewardGroupId
            )
        {
            this.gachaTypeId            = gachaTypeId;
            this.gachaTypeName          = gachaTypeName;
            this.marketRateGroupId      = marketRateGroupId;
            this.rewardGroupId          = rewardGroupId;
        }

        //----
	    // プロパティ
	    //----
        public int? GachaTypeId {
		    get { return gachaTypeId; }
		    set { gachaTypeId = value; }
	    }

        public string GachaTypeName {
		    get { return gachaTypeName; }
		    set { gachaTypeName = value; }
	    }

        public string BannarUrl {
		    get { return bannarUrl; }
		    set { bannarUrl = value; }
	    }

        public string GachaDesctiption {
		    get { return gachaDesctiption; }
		    set { gachaDesctiption = value; }
	    }

        public int? MarketRateGroupId {
		    get { return marketRateGroupId; }
		    set { marketRateGroupId = value; }
	    }

        public int? RewardGroupId {
		    get { return rewardGroupId; }
		    set { rewardGroupId = value; }
	    }

        public int? HideFlag {
		    get { return hideFlag; }
		    set { hideFlag = value; }
	    }
        
        public long? StartTime {
		    get { return startTime; }
		    set { startTime = value; }
	    }

        public long? EndTime {
		    get { return endTime; }
		    set { endTime = value; }
	    }

    }
}
