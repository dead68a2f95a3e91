using UnityEngine;

/// <summary>
/// ボタン押下して気絶の処理.
/// </summary>
public class ButtonPoint : MonoBehaviour {

    /// <summary>
    /// The controller.
    /// </summary>
    public BattleView Controller;

	/// <summary>
	/// Points up.
	/// </summary>
	public void PointUp()
    {
    }

}
