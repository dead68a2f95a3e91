/*
 * Shows a slider's 0 to 1 value as a whole-number percentage in the attached Text.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Text))]
public class ShowSliderValue : MonoBehaviour
{
	public void UpdateLabel(float value)
	{
		UnityEngine.UI.Text label = GetComponent<UnityEngine.UI.Text>();

		// For example, 0.456 shows as "46%".
		if(label!= null) label.text = Mathf.RoundToInt(value * 100f) + "%";
	}
}
