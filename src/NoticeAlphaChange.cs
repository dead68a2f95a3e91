/*
 * Fades the attached Image by 0.01 alpha each frame, reaching zero from full opacity after 100
 * frames.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoticeAlphaChange : MonoBehaviour
{
	private Image image;

    void Start()
	{
		image = gameObject.GetComponent<Image>();
    }

    void Update()
    {
		var color = image.color;
		color.a = image.color.a - 0.01f;
		image.color = color;
		
    }
}
