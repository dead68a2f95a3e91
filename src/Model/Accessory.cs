/*
 * Serializable data holder for one accessory: its id, type id and name, rarity id and name,
 * strength and correction. Each value sits in a private SerializeField field so Unity serializes
 * it. Each is exposed through a get/set property that adds no checks or conversion, so nothing
 * here derives or validates a value.
 */
using UnityEngine;

namespace Model
{
	[System.Serializable]
    public class Accessory
    {
		[SerializeField]
		private int accessoryId;

		public int AccessoryId
		{
			set{ accessoryId = value;}
			get{ return accessoryId;}
		}
		[SerializeField]
		private int accessoryTypeId;

		public int AccessoryTypeId
		{
			set{ accessoryTypeId = value;}
			get{ return accessoryTypeId;}
		}
		[SerializeField]
		private string accessoryTypeName;

		public string AccessoryTypeName
		{
			set{ accessoryTypeName = value;}
			get{ return accessoryTypeName;}
		}
		[SerializeField]
		private int accessoryRarityId;

		public int AccessoryRarityId
		{
			set{ accessoryRarityId = value;}
			get{ return accessoryRarityId;}
		}
		[SerializeField]
		private string accessoryRarityName;

		public string AccessoryRarityName
		{
			set{ accessoryRarityName = value;}
			get{ return accessoryRarityName;}
		}
		[SerializeField]
		private float strength;

		public float Strength
		{
			set{ strength = value;}
			get{ return strength;}
		}
		[SerializeField]
		private float correction;

		public float Correction
		{
			set{ correction = value;}
			get{ return correction;}
		}
    }
}
