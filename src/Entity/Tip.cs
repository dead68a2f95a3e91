/*
 * Holds one tip entry made of ids, a name, content text and a modal type id; all of them start
 * null.
 */
using System;

namespace Entity {
    [Serializable]
    public class Tip {
        [UnityEngine.SerializeField] public int? tipId; // 説明ID
        [UnityEngine.SerializeField] public int? tipTypeId; // 説明種別ID
        [UnityEngine.SerializeField] public string tipName; // 説明名
        [UnityEngine.SerializeField] public string content; // 内容
        [UnityEngine.SerializeField] public int? modalTypeId; // モーダル種別ID
        public Tip(){}
    }
}
