/*
 * Record of one gacha draw: unit id and new/arousal flags.
 */
using UnityEngine;

public class GachaResult
{
	public int UnitId;
	public bool IsNew;
	public bool IsArousal;
}
