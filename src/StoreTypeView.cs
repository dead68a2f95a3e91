/*
 * A screen with two buttons that both go through ViewLoader.CleanLoad: one opens StoreView and
 * passes on the return-screen name, and the other goes straight back to that screen. Awake wires
 * the buttons once. OnOpen and OnResume refresh returnViewName from parameters[0], and each
 * listener reads that field when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ストアの種類の選択。ストアはルビーのストアのみ。parameters[0]は戻り先の画面名で、StoreViewにも渡す
/// </summary>
public class StoreTypeView : View
{
    public GameObject ButtonRubyStore;
    public GameObject ButtonReturn;

    private string returnViewName;

    void Awake()
    {
        // Awake runs during Instantiate in ViewLoader.CleanLoad, before Open sets returnViewName.
        // The lambdas below therefore capture the field rather than its value at this point.
        foreach (GameObject canvas in GameObject.FindGameObjectsWithTag("CanvasScreenSpace"))
        {
            canvas.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        ButtonRubyStore.GetComponent<Button>().onClick.AddListener(() => ViewLoader.Instance.CleanLoad("StoreView", returnViewName));
        ButtonReturn.GetComponent<Button>().onClick.AddListener(() => ViewLoader.Instance.CleanLoad(returnViewName));
    }

    protected override void OnOpen(params object[] parameters)
    {
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        Load(parameters);
    }

    protected override void OnResume(params object[] parameters)
    {
        Load(parameters);
    }

    private void Load(params object[] parameters)
    {
        // parameters must hold at least one item whose first entry is a string or null. An empty
        // array throws IndexOutOfRangeException, and any other type throws InvalidCastException.
        returnViewName = (string)parameters[0];
    }
}
