/*
 * Inspector-assigned icon, name, story button, new marker and background for one gacha result
 * entry.
 */
using UnityEngine;
using UnityEngine.UI;
using Entity;

public class GachaMultiItem : MonoBehaviour
{
    public Image IconUnit;
    public Text NameText;
	public Button StoryButton;
	public GameObject NewObject;
	// アイテムの背景
    public Image BackGround;
}
