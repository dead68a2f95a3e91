/*
 * Plain data record pairing a rarity id with its name and a strengthening bound, stored in
 * nullable serialized fields behind pass-through properties.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// AccessoryRarityの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class AccessoryRarity
    {
        [SerializeField]               int?    accessoryRarityId    = null;
        [SerializeField]               string  accessoryRarityName  = null;
        /// <summary>
        /// Nullable like the other fields, so null means no bound was given rather than a bound of
        /// zero.
        /// </summary>
        [SerializeField]               int?    strengtheningBound   = null;

        // デフォルト
        public AccessoryRarity (){}

        /// <summary>
        /// Assigns each argument unchanged; the parameterless constructor instead leaves all three
        /// fields null.
        /// </summary>
        public AccessoryRarity (
            int?    accessoryRarityId,   string  accessoryRarityName,   int?    strengtheningBound )
        {
            this.accessoryRarityId      = accessoryRarityId;
            this.accessoryRarityName    = accessoryRarityName;
            this.strengtheningBound     = strengtheningBound;
        }

        //----
	    // プロパティ
	    //----
        public int? AccessoryRarityId {
		    get { return accessoryRarityId; }
		    set { accessoryRarityId = value; }
	    }

        public string AccessoryRarityName {
		    get { return accessoryRarityName; }
		    set { accessoryRarityName = value; }
	    }

        public int? StrengtheningBound {
		    get { return strengtheningBound; }
		    set { strengtheningBound = value; }
	    }
    }
}
