/*
 * Data record with public serialized fields and no properties, so callers read and write armId,
 * armRange and armRangeNum directly.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// Armの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class Arm
    {
        [SerializeField] public int?                armId          = null;
        [SerializeField] public string              armRange       = null;
        [SerializeField] public int?                armRangeNum    = null;

        public Arm(){}
    }
}
