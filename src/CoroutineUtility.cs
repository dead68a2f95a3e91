/*
 * Runs a callback after a number of frames or seconds by starting a coroutine on this singleton,
 * so the wait ends if this object is disabled or destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 処理を後のフレームや時間に実行する
/// </summary>
public class CoroutineUtility : SingletonMonoBehaviourFast<CoroutineUtility>
{
    public void WaitOneFrame(Action action)
    {
        WaitFramesAndExecute(1, action);
    }

    public void WaitFramesAndExecute(int frames, Action action)
    {
        StartCoroutine(WaitFrames(frames, action));
    }

    public void WaitAndExecute(float seconds, Action action)
    {
        StartCoroutine(WaitSeconds(seconds, action));
    }

    private IEnumerator WaitFrames(int frames, Action action)
    {
        // With frames 0 or less the loop yields nothing, and the action runs at once inside the
        // StartCoroutine call.
        for (int i = 0; i < frames; i++) {
            yield return null;
        }
        action();
    }

    private IEnumerator WaitSeconds(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
