/*
 * Plain data record pairing a country id with its name, held in nullable serialized fields behind
 * get/set properties; Area stores a countryId of this same type.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Countryの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Country
    {
        [SerializeField]               int?    countryId    = null;
        [SerializeField]               string  countryName  = null;

        // デフォルト
        public Country (){}

        /// <summary>
        /// Both arguments are stored unchanged, nulls included.
        /// </summary>
        public Country (
            int?    countryId,   string  countryName )
        {
            this.countryId   = countryId;
            this.countryName = countryName;
        }

        //----
	    // プロパティ
	    //----
        public int? CountryId {
		    get { return countryId; }
		    set { countryId = value; }
	    }

        public string CountryName {
		    get { return countryName; }
		    set { countryName = value; }
	    }
    }
}
