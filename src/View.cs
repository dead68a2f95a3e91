/*
 * Base class whose public Open and Close only forward to the protected OnOpen and OnClose hooks.
 * Subclasses override these hooks, and ViewLoader.CleanLoad calls Open and Close.
 */
using UnityEngine;

/// <summary>
/// 画面の基底クラス。ViewLoaderが開閉時にフックを呼ぶ
/// </summary>
public abstract class View : MonoBehaviour
{
    protected virtual void OnOpen(params object[] parameters) { }

    protected virtual void OnResume(params object[] parameters) { }

    protected virtual void OnSuspend() { }

    protected virtual void OnClose() { }

    /// <summary>
    /// 履歴から一つ前の画面名を取り出す
    /// </summary>
    protected string PopHistory()
    {
        // Returns null when the history is empty. The name is removed, so the next call returns
        // the screen before it.
        return ViewLoader.Instance.PopHistory();
    }

    public void Open(params object[] parameters)
    {
        OnOpen(parameters);
    }

    public void Close()
    {
        OnClose();
    }
}
