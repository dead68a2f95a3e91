/*
 * Records once at Start whether Everyplay recording is supported; isReady tells readers that
 * isEnabled has been set.
 */
using UnityEngine;

/// <summary>
/// Everyplay(録画)の準備状態
/// </summary>
public class EveryplayManager : SingletonMonoBehaviourFast<EveryplayManager>
{
    public bool isReady = false;
    public bool isEnabled = false;

    void Start()
    {
        isEnabled = Everyplay.IsSupported();
        isReady = true;
    }
}
