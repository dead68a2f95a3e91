/*
 * Data record for a pack: id, name, icon and price, nullable amounts for gold, goldNum, food,
 * foodNum, sMedal, medal, ruby, bCoin and charaId, and two flags. It declares no constructor or
 * properties, so C# supplies a parameterless constructor and callers use the public fields
 * directly.
 */
using System;
using UnityEngine;

namespace Entity
{
    /// <summary>
    /// パックの設定やパスなどを持つ
    /// </summary>
    [Serializable]
    public class MysteryPack
    {
        [SerializeField] public int?        packId              = null;
        [SerializeField] public string      packName            = null;
        [SerializeField] public string      icon                = null;
        [SerializeField] public int?        price               = null;

        [SerializeField] public int?        gold                = null;
        [SerializeField] public int?        goldNum             = null;
        [SerializeField] public int?        food                = null;
        [SerializeField] public int?        foodNum             = null;
        [SerializeField] public int?        sMedal              = null;
        [SerializeField] public int?        medal               = null;
        [SerializeField] public int?        ruby                = null;
        [SerializeField] public int?        bCoin               = null;
        [SerializeField] public int?        charaId             = null;

        /// <summary>
        /// Flags are int? with no meaning assigned here; null stays distinct from 0.
        /// </summary>
        [SerializeField] public int?        bonusFlag           = null;
        [SerializeField] public int?        hideFlag            = null;

    }
}
