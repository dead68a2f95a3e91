using UnityEngine;

/// <summary>
/// ガッツボタンの挙動.
/// </summary>
public class ButtonGuts : MonoBehaviour {

    public GameObject unit;

    /// <summary>
    /// The canvas.
    /// </summary>
    public GameObject Canvas;
    /// <summary>
    /// The unit base.
    /// </summary>
    public GameObject UnitBase;
    /// <summary>
    /// The guts number.
    /// </summary>
    public GameObject GutsNum;
    /// <summary>
    /// The max message.
    /// </summary>
    public GameObject Max;
    /// <summary>
    /// The guts logo.
    /// </summary>
    public GameObject GutsLogo;
    /// <summary>
    /// The controller.
    /// </summary>
    public BattleView Controller;
    /// <summary>
    /// The health bar.
    /// </summary>
    public GameObject HealthBar;

    GameObject maxWithButton;

    /// <summary>
    /// The battle unit.
    /// </summary>
    public BattleUnit battleUnit;

	/// <summary>
	/// Gets or sets the unit.
	/// </summary>
	public GameObject Unit
    {
        get
        {
            return unit;
        }

        set
        {
            unit = value;
            // A null unit clears only Canvas, GutsNum and Max; UnitBase, HealthBar, GutsLogo,
            // battleUnit and maxWithButton keep their previous references.
            if (Unit == null)
            {
                Canvas = null;
                GutsNum = null;
                Max = null;
            }
            else
            {
                // Lookups are chained: StatusCanvas is searched under UnitBase, and the bars and
                // labels under StatusCanvas, so the unit prefab must keep that nesting.
                UnitBase = GameObjectUtility.FindChild("UnitBase", unit);

                battleUnit = Unit.GetComponent<BattleUnit>();

                Canvas = GameObjectUtility.FindChild("StatusCanvas", UnitBase);
                
                HealthBar = GameObjectUtility.FindChild("HealthBar", Canvas);
                GutsNum = GameObjectUtility.FindChild("GutsNum", Canvas);
                GutsLogo = GameObjectUtility.FindChild("GutsLogo", Canvas);
                Max = GameObjectUtility.FindChild("Max", Canvas);

                // This Max is found under the button itself, not under the unit's status canvas.
                maxWithButton = GameObjectUtility.FindChild("Max", this.gameObject);
            }

        }

    }
}
