/*
 * Bundles one user's record and key with lists of owned units, quests and rewards. Each list stays
 * null unless the code that builds this object fills it.
 */
using System.Collections.Generic;
using System;

namespace Entity {
    [Serializable]
    public class UserAll {
        [UnityEngine.SerializeField] public User user;
        [UnityEngine.SerializeField] public UserKey userKey;
        [UnityEngine.SerializeField] public List<UserUnit> userUnits;
        [UnityEngine.SerializeField] public List<UserQuest> userQuests;
        [UnityEngine.SerializeField] public List<UserReward> userRewards;
    }
}
