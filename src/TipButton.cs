/*
 * Inspector-set button and title text for one tip entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipButton : MonoBehaviour
{
	public Button button;
	public Text title;
}
