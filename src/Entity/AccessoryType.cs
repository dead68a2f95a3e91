/*
 * Plain data record pairing an accessory type id with its name; both start null and are read and
 * written through properties that add no logic.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// AccessoryTypeの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class AccessoryType
    {
        [SerializeField]               int?    accessoryTypeId    = null;
        [SerializeField]               string  accessoryTypeName  = null;

        // デフォルト
        public AccessoryType (){}

        /// <summary>
        /// Sets both fields from the arguments as given, nulls included, with no check that the id
        /// is present.
        /// </summary>
        public AccessoryType (
            int?    accessoryTypeId,   string  accessoryTypeName )
        {
            this.accessoryTypeId   = accessoryTypeId;
            this.accessoryTypeName = accessoryTypeName;
        }

        //----
	    // プロパティ
	    //----
        public int? AccessoryTypeId {
		    get { return accessoryTypeId; }
		    set { accessoryTypeId = value; }
	    }

        public string AccessoryTypeName {
		    get { return accessoryTypeName; }
		    set { accessoryTypeName = value; }
	    }
    }
}
