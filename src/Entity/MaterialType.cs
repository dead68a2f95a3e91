/*
 * Plain data record for a material type: an id, a name held in a field called materialName, and a
 * description, all null until assigned.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Marked Serializable with private SerializeField fields, the same layout as the other entity
    /// records.
    /// </summary>
    [Serializable]
    public class MaterialType
    {
        [SerializeField]               int?    materialTypeId   = null;
        [SerializeField]               string  materialName     = null;
        [SerializeField]               string  description     = null;

        // デフォルト
        public MaterialType(){}

        /// <summary>
        /// Assigns id, name and description from the arguments as given, nulls and empty strings
        /// included.
        /// </summary>
        public MaterialType(
            int?    materialTypeId,         string       materialName,
            string  description
            )
        {
            this.materialTypeId     = materialTypeId;
            this.materialName       = materialName;
            this.description        = description;            
        }

        //----
	    // プロパティ
	    //----
        public int? MaterialTypeId {
		    get { return materialTypeId; }
		    set { materialTypeId = value; }
	    }

        public string MaterialName {
		    get { return materialName; }
		    set { materialName = value; }
	    }

        public string Description {
		    get { return description; }
		    set { description = value; }
	    }
    }
}
