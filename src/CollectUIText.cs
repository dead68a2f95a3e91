/*
 * Sets the text and color of a serialized Text label, and destroys its own GameObject on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectUIText : MonoBehaviour
{

    [SerializeField]
    private Text collectText;

    public void SetText(string text, Color color)
    {
        collectText.text = text;
        collectText.color = color;

    }

    public void Destroy()
    {
        GameObject.Destroy(gameObject);
    }
}
