/*
 * Plain data record pairing a currency id with its name, both null by default and exposed through
 * properties that add no logic.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Currencyの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Currency
    {
        [SerializeField]               int?    currencyId   = null;
        [SerializeField]               string  currencyName = null;

        // デフォルト
        public Currency (){}

        /// <summary>
        /// Stores the id and name exactly as passed; no check that the id is set.
        /// </summary>
        public Currency (
            int?    currencyId,   string  currencyName )
        {
            this.currencyId   = currencyId;
            this.currencyName = currencyName;
        }

        //----
	    // プロパティ
	    //----
        public int? CurrencyId {
		    get { return currencyId; }
		    set { currencyId = value; }
	    }

        public string CurrencyName {
		    get { return currencyName; }
		    set { currencyName = value; }
	    }
    }
}
