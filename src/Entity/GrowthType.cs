/*
 * Plain data record for a growth type: an id, a name and a correction bound, all nullable and
 * exposed through properties that only get and set.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// GrowthTypeの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class GrowthType
    {
        [SerializeField]               int?    growthTypeId         = null;
        [SerializeField]               string  growthTypeName       = null;
        /// <summary>
        /// Null means no bound was supplied; the class itself applies no limit with this value.
        /// </summary>
        [SerializeField]               int?    correctionBound      = null;


        // デフォルト
        public GrowthType (){}

        /// <summary>
        /// Copies the three arguments unchanged into their fields.
        /// </summary>
        public GrowthType (
            int?    growthTypeId,   string  growthTypeName, int? correctionBound )
        {
            this. growthTypeId       = growthTypeId;
            this. growthTypeName     = growthTypeName;
            this. correctionBound    = correctionBound;
        }

        //----
	    // プロパティ
	    //----
        public int? GrowthTypeId {
		    get { return growthTypeId; }
		    set { growthTypeId = value; }
	    }

        public string GrowthTypeName {
		    get { return growthTypeName; }
		    set { growthTypeName = value; }
	    }
        public int? CorrectionBound {
		    get { return correctionBound; }
		    set { correctionBound = value; }
	    }
    }
}
