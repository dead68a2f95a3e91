/*
 * On start, shows the sprite at UI/Tutorial/Unit plus unitId on the unit's Image, with an
 * untinted, fully opaque white color.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitImage : MonoBehaviour {

	[SerializeField] private GameObject unit;
	[SerializeField] private string unitId;

	// Use this for initialization
	void Start () {
	 	unit.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/Tutorial/Unit" + unitId);
		unit.GetComponent<Image>().color = Color.white;

	}
}
