/*
 * Applies the configured vsync count and target frame rate when the scene starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommonScene : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        QualitySettings.vSyncCount = Config.VSYNC_COUNT;
        Application.targetFrameRate = Config.SYSTEM_FRAMERATE;
    }
}
