/*
 * Lists the tip types from TipManager as TipButton rows under the ScrollViewContents object. A tap
 * passes the type id, together with this view's GameObject, to TipManager.CreateTipModal. The
 * return button always leads to MenuView, and OnOpen and OnResume ignore their parameters.
 */
using Entity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 遊び方。説明種別を並べ、タップでその種別の説明一覧(TipList)を開く
/// </summary>
public class TipsView : View
{
    private GameObject contents;

    void Awake()
    {
        foreach (GameObject canvas in GameObject.FindGameObjectsWithTag("CanvasScreenSpace"))
        {
            canvas.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        contents = GameObject.FindGameObjectWithTag("ScrollViewContents");
        GameObject.FindGameObjectWithTag("ButtonReturn").GetComponent<Button>().onClick.AddListener(() => ViewLoader.Instance.CleanLoad("MenuView"));
    }

    protected override void OnOpen(params object[] parameters)
    {
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        Load();
    }

    protected override void OnResume(params object[] parameters)
    {
        Load();
    }

    private void Load()
    {
        // Clears the rows of a previous Load so that resuming doesn't list each tip type twice.
        GameObjectUtility.DestoryChildren(contents);
        foreach (TipType tipType in TipManager.Instance.FindTipTypes())
        {
            TipButton tipButton = contents.AddChild("UI/TipButton", true).GetComponent<TipButton>();
            // For example, tipId 3 gives "tipType_3". Because tipId is nullable, a null id gives
            // "tipType_" here, and .Value on the next line then throws InvalidOperationException.
            tipButton.name = "tipType_" + tipType.tipId;
            tipButton.title.text = tipType.tipTypeName;
            // Copied into a local so each button's listener keeps its own type id.
            int tipTypeId = tipType.tipId.Value;
            tipButton.button.onClick.AddListener(() => TipManager.Instance.CreateTipModal(gameObject, tipTypeId));
        }
    }
}
