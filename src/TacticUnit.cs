/*
 * Gives a GameObject a TacticOn flag that exists at runtime only and is not serialized.
 */
using UnityEngine;

public class TacticUnit : MonoBehaviour
{
    public bool TacticOn { get; set; }
}
