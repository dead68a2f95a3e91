/*
 * Plain data record for an area: an id, a name and a country id, all nullable and exposed through
 * pass-through properties.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Areaの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Area
    {
        [SerializeField]               int?    areaId            = null;
        [SerializeField]               string  areaName          = null;
        /// <summary>
        /// A plain number of the same type as Country's id; nothing here checks that such a country
        /// exists.
        /// </summary>
        [SerializeField]               int?    countryId         = null;

        // デフォルト
        public Area(){}

        /// <summary>
        /// Stores the three arguments unchanged, in the order id, name, country id.
        /// </summary>
        public Area(
            int? areaId,        string      areaName,
            int? countryId
            )
        {
            this.areaId                   = areaId;
            this.areaName                 = areaName;
            this.countryId                = countryId;
        }

        //----
	    // プロパティ
	    //----
        public int? AreaId {
		    get { return areaId; }
		    set { areaId = value; }
	    }

        public string AreaName {
		    get { return areaName; }
		    set { areaName = value; }
	    }
        public int? CountryId {
		    get { return countryId; }
		    set { countryId = value; }
	    }

    }
}
