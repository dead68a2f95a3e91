/*
 * Plain data record joining a quest to a challenge level. It holds its own id plus a quest id, a
 * unit group id, a challenge level id, a reward group id and an ap value, all nullable, all passed
 * unchanged through the constructor and pass-through properties.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// QuestChallengeLevelの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class QuestChallengeLevel
    {
        [SerializeField]               int?    questChallengeLevelId = null;
        [SerializeField]               int?    questId               = null;
        /// <summary>
        /// Same name and type as unitGroupId on QuestUnit, so records can be matched by value; the
        /// match itself is not made here.
        /// </summary>
        [SerializeField]               int?    unitGroupId           = null;
        [SerializeField]               int?    challengeLevelId      = null;
        [SerializeField]               int?    rewardGroupId         = null;
        [SerializeField]               int?    ap                    = null;

        // デフォルト
        public QuestChallengeLevel (){}

        /// <summary>
        /// All six parameters are int?, so callers must keep the order id, quest id, unit group id,
        /// challenge level id, reward group id, ap themselves, since a swap still compiles.
        /// </summary>
        public QuestChallengeLevel (
            int?    questChallengeLevelId,   int? questId,   int? unitGroupId,
            int?    challengeLevelId,        int? rewardGroupId, int? ap
            )
        {
            this.questChallengeLevelId    = questChallengeLevelId;
            this.questId                  = questId;
            this.unitGroupId              = unitGroupId;
            this.challengeLevelId         = challengeLevelId;
            this.rewardGroupId            = rewardGroupId;
            this.ap                       = ap;
        }

        //----
	    // プロパティ
	    //----
        public int? QuestChallengeLevelId {
		    get { return questChallengeLevelId; }
		    set { questChallengeLevelId = value; }
	    }

        public int? QuestId {
		    get { return questId; }
		    set { questId = value; }
	    }
        
        public int? UnitGroupId {
		    get { return unitGroupId; }
		    set { unitGroupId = value; }
	    }

        public int? ChallengeLevelId {
		    get { return challengeLevelId; }
		    set { challengeLevelId = value; }
	    }

        public int? RewardGroupId {
		    get { return rewardGroupId; }
		    set { rewardGroupId = value; }
	    }

        public int? Ap {
		    get { return ap; }
		    set { ap = value; }
	    }
    }
}
