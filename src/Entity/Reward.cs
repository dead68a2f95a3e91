/*
 * Plain data record for one reward entry: its id, a reward group id, an object type id, a PId
 * value, a quantity, an odds value and a correction bound. All seven are nullable and pass
 * unchanged through the constructor and properties, so no odds total or bound is checked here.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Rewardの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Reward
    {
        [SerializeField]               int?    rewardId             = null;
        [SerializeField]               int?    rewardGroupId        = null;
        [SerializeField]               int?    objectTypeId         = null;
        [SerializeField]               int?    pId                  = null;
        [SerializeField]               int?    quantity             = null;
        /// <summary>
        /// Stored as int?, unlike the double totalAbsOdds in Gacha, so only whole numbers fit; null
        /// means no odds were given.
        /// </summary>
        [SerializeField]               int?    odds                 = null;
        [SerializeField]               int?    correctionBound      = null;

        // デフォルト
        public Reward(){}

        /// <summary>
        /// Takes seven int? arguments in field order; since every parameter has the same type, a
        /// swapped pair such as quantity and odds compiles and is stored as passed.
        /// </summary>
        public Reward(
            int?    rewardId,               int?         rewardGroupId,   int? objectTypeId,
            int?    pId,          int?      quantity ,    int?     odds,    int? correctionBound )
        {
            this.rewardId               = rewardId;
            this.rewardGroupId          = rewardGroupId;
            this.objectTypeId           = objectTypeId;
            this.pId                    = pId;
            this.quantity               = quantity;
            this.odds                   = odds;
            this.correctionBound        = correctionBound;
        }

        //----
	    // プロパティ
	    //----
        public int? RewardId {
		    get { return rewardId; }
		    set { rewardId = value; }
	    }

        public int? RewardGroupId {
		    get { return rewardGroupId; }
		    set { rewardGroupId = value; }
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

		public int? Odds {
		    get { return odds; }
		    set { odds = value; }
	    }
        public int? CorrectionBound {
		    get { return correctionBound; }
		    set { correctionBound = value; }
	    }

    }
}
