/*
 * Exposes one gacha entry's buttons, banner image and texts as public fields for other code to
 * fill and wire up; the class has no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaFrame : MonoBehaviour
{
    public Button rubyButton;
    public Button bcoinButton;
    public Image banner;
    public Text gachaDescription;
    public Text gachaName;
    public Text gachaPeriod;
    public Button contentsButton;
}
