/*
 * Inspector-set icon, price, name and button for one pack entry.
 */
using UnityEngine;
using UnityEngine.UI;
public class MysteryPackRecord : MonoBehaviour
{
	public GameObject PackIcon;
	public Text PackPrice;
	public Text PackName;
	public Button PackButton;
}
