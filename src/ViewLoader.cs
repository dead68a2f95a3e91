/*
 * Keeps exactly one open screen. CleanLoad pushes the current screen's name onto history and
 * prevViewName, calls its Close hook, then deactivates and destroys it. It then instantiates the
 * prefab at Views/ plus viewName, names the instance viewName and calls Open with the given
 * parameters. PopHistory takes names off the end of history, so the history works as a stack.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 画面の切り替え。今の画面を閉じて、画面名のプレハブを読み込んで開き、画面名の履歴を持つ
/// </summary>
public class ViewLoader : SingletonMonoBehaviourFast<ViewLoader>
{
    private const string PATH_VIEWS = "Views/";

    public string prevViewName;
    private GameObject current;
    private View currentView;
    private List<string> history = new List<string>();

    public View CurrentView {
        get { return currentView; }
    }

    public View CleanLoad(string viewName, params object[] parameters)
    {
        if (current != null) {
            prevViewName = current.name;
            history.Add(prevViewName);
            if (currentView != null) {
                currentView.Close();
            }
            // Destroy takes effect only at the end of the frame, so deactivating first runs
            // OnDisable immediately; StoreView releases its StoreEvents handlers there.
            current.SetActive(false);
            Destroy(current);
        }
        // Resources.Load gives null when no prefab exists at that path, and Instantiate then
        // throws.
        current = (GameObject)Instantiate(Resources.Load(PATH_VIEWS + viewName));
        // Replaces the default "(Clone)" name, so the next CleanLoad writes the plain view name to
        // history.
        current.name = viewName;
        currentView = current.GetComponent<View>();
        // A prefab without a View component is still shown, and CleanLoad then returns null.
        if (currentView != null) {
            currentView.Open(parameters);
        }
        return currentView;
    }

    public string PopHistory()
    {
        if (history.Count == 0) {
            return null;
        }
        string viewName = history[history.Count - 1];
        history.RemoveAt(history.Count - 1);
        return viewName;
    }
}
