/*
 * Inspector-set icon object and text for one row of a pack result.
 */
using UnityEngine;
using UnityEngine.UI;
/**
 * ミステリーパック(ガチャ結果)表示の1行分
 */
 
public class MysteryPackItem : MonoBehaviour {
	public GameObject resourceIcon;
	public Text resourceText;

}
