/*
 * Plain data record for an object type: an id, a name, a model name and a correction bound. Fields
 * are nullable and start null, and the properties read and write them without checks.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// ObjectTypeの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class ObjectType
    {
        [SerializeField]               int?    objectTypeId         = null;
        [SerializeField]               string  objectTypeName       = null;
        [SerializeField]               string  modelName            = null;
        [SerializeField]               int?    correctionBound      = null;


        // デフォルト
        public ObjectType (){}

        /// <summary>
        /// Arguments alternate between int? and string, so the compiler catches a swapped id and
        /// name but not swapped name and model name strings.
        /// </summary>
        public ObjectType (
            int?    objectTypeId,   string  objectTypeName, string modelName, int? correctionBound )
        {
            this. objectTypeId       = objectTypeId;
            this. objectTypeName     = objectTypeName;
            this. modelName          = modelName;
            this. correctionBound    = correctionBound;

        }

        //----
	    // プロパティ
	    //----
        public int? ObjectTypeId {
		    get { return objectTypeId; }
		    set { objectTypeId = value; }
	    }

        public string ObjectTypeName {
		    get { return objectTypeName; }
		    set { objectTypeName = value; }
	    }

        public string ModelName {
		    get { return modelName; }
		    set { modelName = value; }
	    }
        public int? CorrectionBound {
		    get { return correctionBound; }
		    set { correctionBound = value; }
	    }
    }
}
