// Small replacement of the LeanTween plug-in: move and rotateZ tween a GameObject over frames of game
// time, then run the setOnComplete action.
using System;
using System.Collections;
using UnityEngine;

public class LTDescr
{
    internal Action onComplete;
    public LTDescr setOnComplete(Action action) { onComplete = action; return this; }
}

public class LeanTween : MonoBehaviour
{
    static LeanTween runner;

    static LTDescr Start(GameObject target, float time, Action<float> step)
    {
        if (runner == null) runner = new GameObject("~LeanTween").AddComponent<LeanTween>();
        var descr = new LTDescr();
        runner.StartCoroutine(Run(target, time, step, descr));
        return descr;
    }

    static IEnumerator Run(GameObject target, float time, Action<float> step, LTDescr descr)
    {
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            if (target == null) yield break;
            step(t / time);
            yield return null;
        }
        if (target == null) yield break;
        step(1f);
        descr.onComplete?.Invoke();
    }

    public static LTDescr move(GameObject target, Vector3 to, float time)
    {
        Vector3 from = target.transform.position;
        return Start(target, time, k => target.transform.position = Vector3.Lerp(from, to, k));
    }

    public static LTDescr rotateZ(GameObject target, float to, float time)
    {
        float from = target.transform.localEulerAngles.z;
        return Start(target, time, k =>
        {
            var e = target.transform.localEulerAngles;
            target.transform.localEulerAngles = new Vector3(e.x, e.y, from + (to - from) * k);
        });
    }
}
