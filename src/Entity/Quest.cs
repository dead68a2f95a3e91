/*
 * Plain data record for a quest: an id, a name and an area id, each nullable and exposed through
 * properties that only get and set.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Questの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Quest
    {
        [SerializeField]               int?    questId          = null;
        [SerializeField]               string  questName        = null;
        /// <summary>
        /// A plain number of the same type as Area's id; no lookup or existence check happens here.
        /// </summary>
        [SerializeField]               int?    areaId           = null;

        // デフォルト
        public Quest(){}

        /// <summary>
        /// Stores the three arguments unchanged.
        /// </summary>
        public Quest(
            int? questId,        string      questName,
            int? areaId
            )
        {
            this.questId                  = questId;
            this.questName                = questName;
            this.areaId                   = areaId;
        }

        //----
	    // プロパティ
	    //----
        public int? QuestId {
		    get { return questId; }
		    set { questId = value; }
	    }

        public string QuestName {
		    get { return questName; }
		    set { questName = value; }
	    }
        public int? AreaId {
		    get { return areaId; }
		    set { areaId = value; }
	    }

    }
}
