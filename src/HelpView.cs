/*
 * Shows the help screen and returns to MenuView from its return button. When opened with a
 * parameter, it opens that string as a URL outside the app.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ヘルプ。parameters[0]に規約などのURLがあれば開く。戻るとメニューへ
/// </summary>
public class HelpView : View
{
    void Awake()
    {
        foreach (GameObject canvas in GameObject.FindGameObjectsWithTag("CanvasScreenSpace"))
        {
            canvas.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        GameObject.FindGameObjectWithTag("ButtonReturn").GetComponent<Button>().onClick.AddListener(() => ViewLoader.Instance.CleanLoad("MenuView"));
    }

    protected override void OnOpen(params object[] parameters)
    {
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        if (parameters.Length > 0)
        {
            // The first parameter must be a string, or the cast throws.
            Application.OpenURL((string)parameters[0]);
        }
    }
}
