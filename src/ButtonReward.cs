/*
 * Inspector-assigned title, icon, count text and button for one reward button.
 */
using UnityEngine;
using UnityEngine.UI;
using Entity;

public class ButtonReward : MonoBehaviour
{
	public Text paramTitle;
    public Image paramIcon;
    public Text paramRewardNum;
    public Button button;
}
