/*
 * On Awake, sets the main camera as the worldCamera of each Canvas on objects tagged
 * CanvasScreenSpace.
 */
using UnityEngine;

/// <summary>
/// 全ビューに共通の処理クラス
/// </summary>
public class GlobalView : MonoBehaviour
{
    private void Awake()
    {
        // ScreenSpaceのCanvas参照カメラを指定する
        GameObject[] screenCanvases = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");

        foreach (GameObject canvas in screenCanvases)
        {
            // Camera.main is null when no active camera is tagged MainCamera.
            canvas.GetComponent<Canvas>().worldCamera = Camera.main;
        }
    }
}
