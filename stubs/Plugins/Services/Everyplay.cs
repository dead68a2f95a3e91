// Recording-service stand-in for the Everyplay plug-in: nothing is recorded, shared or played; a
// recording only starts and stops, raising the events; each call is reported on the log.
using System;

public static class Everyplay
{
    static bool recording;

    public static event Action RecordingStarted;
    public static event Action RecordingStopped;

    public static bool IsSupported() { return true; }
    public static bool IsRecording() { return recording; }
    public static void SetMetadata(string key, object value) { }

    public static void StartRecording()
    {
        UnityEngine.Debug.Log("Everyplay: recording started");
        recording = true;
        RecordingStarted?.Invoke();
    }

    public static void StopRecording()
    {
        UnityEngine.Debug.Log("Everyplay: recording stopped");
        recording = false;
        RecordingStopped?.Invoke();
    }

    public static void ShowSharingModal() { UnityEngine.Debug.Log("Everyplay: nothing to share here"); }
    public static void PlayLastRecording() { UnityEngine.Debug.Log("Everyplay: nothing to play here"); }
}
