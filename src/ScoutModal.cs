/*
 * Fills a scout confirmation dialog's texts: a message about missing S medals, and counts for
 * haveSMedal, haveRuby and fillUpRuby.
 */
using UnityEngine.UI;
using UnityEngine;

public class ScoutModal : MonoBehaviour {

	public GameObject iconResources;
	public Button okButton;
	public Button cancelButton;
	public Button closeButton;
	public Button infoButton;
	public Text infoText;
	public Text haveSMedal;
	public Text haveRuby;
	public Text fillUpRuby;

	public void SetShortageMedalText (string shortageMedal, string unit) {
		// Builds a five-line message: the S medals are short by shortageMedal, rubies make up the
		// difference, and it asks whether to scout the given unit.
		infoText.text = "Sメダルが\n" + shortageMedal + "個 足りません\n不足分はルビーを使います\n" + unit + "をスカウトしますが\nよろしいですか？";
	}

	public void SetResources (int haveSMedal, int haveRuby, int fillUpRuby) {
		// Each count gets the counter suffix 個, so 12 displays as "12個".
		this.haveSMedal.text = haveSMedal.ToString() + "個";
		this.haveRuby.text = haveRuby.ToString() + "個";
		this.fillUpRuby.text = fillUpRuby.ToString() + "個";
	}
}
