/*
 * Plain data record tying a challenge level id to a group id and a name value, each nullable and
 * exposed through pass-through properties.
 */
using System;
using UnityEngine;

namespace Entity
{
    [Serializable]
    public class ChallengeLevel
    {
        [SerializeField]               int?    challengeLevelId      = null;
        [SerializeField]               int?    challengeLevelGroupId = null;
        /// <summary>
        /// Declared int? rather than string, so the name is stored, passed to the constructor and
        /// returned by ChallengeLevelName as a number.
        /// </summary>
        [SerializeField]               int?    challengeLevelName    = null;

        // デフォルト
        public ChallengeLevel (){}

        /// <summary>
        /// Arguments are copied in order: id, group id, then name.
        /// </summary>
        public ChallengeLevel (
            int?    challengeLevelId,   int?    challengeLevelGroupId,   int?    challengeLevelName )
        {
            this.challengeLevelId         = challengeLevelId;
            this.challengeLevelGroupId    = challengeLevelGroupId;
            this.challengeLevelName       = challengeLevelName;
        }

        //----
	    // プロパティ
	    //----
        public int? ChallengeLevelId {
		    get { return challengeLevelId; }
		    set { challengeLevelId = value; }
	    }

        public int? ChallengeLevelGroupId {
		    get { return challengeLevelGroupId; }
		    set { challengeLevelGroupId = value; }
	    }

        public int? ChallengeLevelName {
		    get { return challengeLevelName; }
		    set { challengeLevelName = value; }
	    }
    }
}
