/*
 * Holds a serialized UserUnit that can be set in the Inspector and replaced through the property
 * at runtime.
 */
using UnityEngine;

using Entity;

public class PartyMember : MonoBehaviour
{
    [SerializeField]
    UserUnit userUnit;
    
    public UserUnit UserUnit {
        get { return userUnit; }
        set { userUnit = value; }
    }
}
