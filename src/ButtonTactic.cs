/*
 * Stores a unit and a BattleView controller for a tactic button; Tactic returns early when no
 * controller is set.
 */
using UnityEngine;

public class ButtonTactic : MonoBehaviour {
    GameObject unit;

    public GameObject Unit
    {

        get
        {
            return unit;
        }
        set
        {
            unit = value;
        }
    }

    public BattleView Controller;

    public void Tactic()
    {

        if (Controller == null)
        {
            return;
        }
    }
}
