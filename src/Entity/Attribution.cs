/*
 * Plain data record pairing an attribution id with its name, stored in nullable serialized fields
 * behind properties that only get and set.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Attributionの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Attribution
    {
        [SerializeField]               int?    attributionId    = null;
        [SerializeField]               string  attributionName  = null;

        // デフォルト
        public Attribution (){}

        /// <summary>
        /// Assigns both arguments as given, with no validation of the id or the name.
        /// </summary>
        public Attribution (
            int?    attributionId,   string  attributionName )
        {
            this.attributionId   = attributionId;
            this.attributionName = attributionName;
        }

        //----
	    // プロパティ
	    //----
        public int? AttributionId {
		    get { return attributionId; }
		    set { attributionId = value; }
	    }

        public string AttributionName {
		    get { return attributionName; }
		    set { attributionName = value; }
	    }
    }
}
