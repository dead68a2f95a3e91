/*
 * Plain data record for one material: its id, a material type id, a name, an attribution id, a
 * rarity id and a description. The ids are plain nullable numbers that nothing here checks against
 * MaterialType or Attribution records. Code inside namespace Entity that writes Material gets this
 * class, not UnityEngine.Material, because the enclosing namespace is searched before the using
 * directive.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Materialの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Material
    {
        [SerializeField]               int?    materialId       = null;
        [SerializeField]               int?    materialTypeId   = null;
        [SerializeField]               string  materialName     = null;
        [SerializeField]               int?    attributionId    = null;
        [SerializeField]               int?    rarityId         = null;
        [SerializeField]               string  description     = null;

        // デフォルト
        public Material(){}

        /// <summary>
        /// Copies all six arguments in order with no checks; the parameterless constructor leaves
        /// every field null.
        /// </summary>
        public Material(
            int?    materialId,         int?         materialTypeId, string       materialName,
            int?    attributionId,      int?         rarityId,       string       description
            )
        {
            this.materialId         = materialId;
            this.materialTypeId     = materialTypeId;
            this.materialName       = materialName;
            this.attributionId      = attributionId;
            this.rarityId           = rarityId;
            this.description        = description;            
        }

        //----
	    // プロパティ
	    //----
        public int? MaterialId {
		    get { return materialId; }
		    set { materialId = value; }
	    }

        public int? MaterialTypeId {
		    get { return materialTypeId; }
		    set { materialTypeId = value; }
	    }

        public string MaterialName {
		    get { return materialName; }
		    set { materialName = value; }
	    }

        public int? AttributionId {
		    get { return attributionId; }
		    set { attributionId = value; }
	    }

        public int? RarityId {
		    get { return rarityId; }
		    set { rarityId = value; }
	    }

        public string Description {
		    get { return description; }
		    set { description = value; }
	    }
    }
}
