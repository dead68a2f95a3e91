/*
 * Plain data record pairing an arm type id with its name, both null until the two-argument
 * constructor or a setter assigns them.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// ArmTypeの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class ArmType
    {
        [SerializeField]               int?    armTypeId    = null;
        [SerializeField]               string  armTypeName  = null;

        // デフォルト
        public ArmType (){}

        /// <summary>
        /// Copies both arguments unchanged; null stays null.
        /// </summary>
        public ArmType (
            int?    armTypeId,   string  armTypeName )
        {
            this.armTypeId   = armTypeId;
            this.armTypeName = armTypeName;
        }

        //----
	    // プロパティ
	    //----
        public int? ArmTypeId {
		    get { return armTypeId; }
		    set { armTypeId = value; }
	    }

        public string ArmTypeName {
		    get { return armTypeName; }
		    set { armTypeName = value; }
	    }
    }
}
