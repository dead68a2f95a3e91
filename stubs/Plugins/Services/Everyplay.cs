// Recording-service stand-in for the Everyplay plug-in: nothing is recorded, shared or played; a
// recording only starts and stops, raising the events.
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
        recording = true;
        RecordingStarted?.Invoke();
    }

    public static void StopRecording()
    {
        recording = false;
        RecordingStopped?.Invoke();
    }

    public static void ShowSharingModal() { UnityEngine.Debug.Log("Everyplay: nothing to share here"); }
    public static void PlayLastRecording() { UnityEngine.Debug.Log("Everyplay: nothing to play here"); }
}
