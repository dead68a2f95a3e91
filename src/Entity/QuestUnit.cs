/*
 * Data record for one unit entry in a quest: its id, a unit group id, a unit id, a quantity, a
 * level, a turn, a sort order and a boss value, all nullable. Only a parameterless constructor
 * exists, so every field starts null and is filled through its property setter.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// QuestUnitの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class QuestUnit
    {
        [SerializeField]               int?    questUnitId          = null;
        [SerializeField]               int?    unitGroupId          = null;
        [SerializeField]               int?    unitId    = null;
        [SerializeField]               int?    quantity      = null;
        [SerializeField]               int?    level             = null;
        [SerializeField]               int?    turn          = null;      
        /// <summary>
        /// Nullable, so code that sorts by SortOrder has to decide where null entries go.
        /// </summary>
        [SerializeField]               int?    sortOrder           = null;
        /// <summary>
        /// Held as int? rather than bool; the class gives no meaning to its values.
        /// </summary>
        [SerializeField]               int?    boss                 = null;

        // デフォルト
        public QuestUnit (){}

        //----
	    // プロパティ
	    //----
        public int? QuestUnitId {
		    get { return questUnitId; }
		    set { questUnitId = value; }
	    }

        public int? UnitGroupId {
		    get { return unitGroupId; }
		    set { unitGroupId = value; }
	    }

        public int? UnitId {
		    get { return unitId; }
		    set { unitId = value; }
	    }

        public int? Quantity {
		    get { return quantity; }
		    set { quantity = value; }
	    }

        public int? Level {
		    get { return level; }
		    set { level = value; }
	    }

        public int? Turn {
		    get { return turn; }
		    set { turn = value; }
	    }

        public int? SortOrder {
		    get { return sortOrder; }
		    set { sortOrder = value; }
	    }
        public int? Boss {
		    get { return boss; }
		    set { boss = value; }
	    }


    }
}
