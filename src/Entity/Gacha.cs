/*
 * Plain data record for one gacha entry: a unit id, a gacha type id, an object type id, a PId
 * value and a total odds figure. The ids are nullable and start null, while totalAbsOdds is a
 * plain double.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Gachaの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Gacha
    {
        [SerializeField]               int?    unitId           = null;
        [SerializeField]               int?    gachaTypeId      = null;
        [SerializeField]               int?    objectTypeId     = null;
        [SerializeField]               int?    pId              = null;
        /// <summary>
        /// Not nullable, so the parameterless constructor leaves it at 0.0 instead of null, and
        /// callers cannot tell an unset total from a real zero.
        /// </summary>
        [SerializeField]               double totalAbsOdds     = 0.0;
        // デフォルト
        public Gacha(){}

        /// <summary>
        /// Copies unitId, gachaTypeId, objectTypeId, pId and totalAbsOdds into their fields.
        /// </summary>
        public Gacha(
            int?    unitId,
            int?    gachaTypeId,
            int?    objectTypeId,
            int?    pId,
            double  relativeOdds,
            double  absoluteOdds,
            double  totalAbsOdds
            )
        {
            this.unitId             = unitId;
            this.gachaTypeId        = gachaTypeId;
            this.objectTypeId       = objectTypeId;
            this.pId                = pId;
            this.totalAbsOdds       = totalAbsOdds;
        }

        //----
	    // プロパティ
	    //----
        public int? UnitId {
		    get { return unitId; }
		    set { unitId = value; }
	    }

        public int? GachaTypeId {
		    get { return gachaTypeId; }
		    set { gachaTypeId = value; }
	    }
        public int? ObjectTypeId {
		    get { return objectTypeId; }
		    set { objectTypeId = value; }
	    }
        public int? PId {
		    get { return pId; }
		    set { pId = value; }
	    }
        public double TotalAbsOdds {
		    get { return totalAbsOdds; }
		    set { totalAbsOdds = value; }
	    }

    }
}
