/*
 * Shows a tip title with either text or an image, and one frame later decides whether scrolling is
 * needed. SetText and SetImage fill their content and then call SetScrollEnable, which reads the
 * scrollbar size a frame later. If the content fits (size 1), scrolling stays off and the bar
 * hidden; otherwise the bar is shown. Closing hides the modal and the bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipModal : MonoBehaviour
{
    [SerializeField]
    Text titleText;
    
    [SerializeField]
    Text infoText;
    
    [SerializeField]
    Button buttonClose;
    
    [SerializeField]
    Image infoImage;
    
    [SerializeField]
    Scrollbar bar;
    
    [SerializeField]
    ScrollRect scroll;

    private void Awake()
    {
        bar.gameObject.SetActive(false);
        buttonClose.onClick.AddListener(() => {
            gameObject.SetActive(false);
            // The value is reset on close, before the next opening sets it to 1 again.
            bar.value = 0.99f;
            bar.gameObject.SetActive(false);
        });
        
        GetComponent<Canvas>().sortingLayerName = "UI";
    }

    public void SetText(string title, string text)
    {
        titleText.text = title;
        infoText.text = text;
        
        SetScrollEnable();
    }
    
    private void SetScrollEnable() {
        scroll.enabled = true;
        CoroutineUtility.Instance.WaitOneFrame(() => {
            // A size of exactly 1 means the bar spans all the content, so there is nothing to
            // scroll.
            if (bar.size == 1f) {
                bar.value = 1f;
                scroll.enabled = false;
                bar.gameObject.SetActive(false);
            } else {
                bar.value = 1f;
                scroll.enabled = true;
                bar.gameObject.SetActive(true);
            }
        });
    }
    
    public void SetImage(string title, string image)
    {
        titleText.text = title;
        // Resources.Load returns null when no sprite exists at that path, which clears the image's
        // sprite.
        infoImage.sprite = Resources.Load<Sprite>("Sprites/Tips/" + image);
        
        SetScrollEnable();
    }
}
