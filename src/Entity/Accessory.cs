/*
 * Plain data record for one accessory, held in private serialized fields and exposed through
 * pass-through properties. It carries both the type and rarity ids and their names, so it repeats
 * what AccessoryType and AccessoryRarity hold separately, and nothing here keeps an id and its
 * name in step.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Accessoryの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Accessory
    {
        /// <summary>
        /// Every field starts as null, so an instance made with the parameterless constructor
        /// reports null for each property until a setter or the full constructor fills it.
        /// </summary>
        [SerializeField]               int?    accessoryId          = null;
        [SerializeField]               int?    accessoryTypeId      = null;
        [SerializeField]               string  accessoryTypeName    = null;
        [SerializeField]               int?    accessoryRarityId    = null;
        [SerializeField]               string  accessoryRarityName  = null;
        [SerializeField]               int?    strengtheningBound   = null;

        // デフォルト
        public Accessory (){}

        /// <summary>
        /// Copies each argument into the field of the same name with no checks; null arguments stay
        /// null.
        /// </summary>
        public Accessory (
            int?    accessoryId,         int?    accessoryTypeId,    string  accessoryTypeName,
            int?    accessoryRarityId,   string  accessoryRarityName,
            int?    strengtheningBound   )
        {
            this.accessoryId            = accessoryId;
            this.accessoryTypeId        = accessoryTypeId;
            this.accessoryTypeName      = accessoryTypeName;
            this.accessoryRarityId      = accessoryRarityId;
            this.accessoryRarityName    = accessoryRarityName;
            this. strengtheningBound    = strengtheningBound;
        }

        //----
	    // プロパティ
	    //----
        public int? AccessoryId {
		    get { return accessoryId; }
		    set { accessoryId = value; }
	    }

        public int? AccessoryTypeId {
		    get { return accessoryTypeId; }
		    set { accessoryTypeId = value; }
	    }

        public int? AccessoryRarityId {
		    get { return accessoryRarityId; }
		    set { accessoryRarityId = value; }
	    }

        public string AccessoryTypeName {
		    get { return accessoryTypeName; }
		    set { accessoryTypeName = value; }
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
