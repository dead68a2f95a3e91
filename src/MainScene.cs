/*
 * Runs the startup steps in sequence. The app data and login coroutines are awaited, so each later
 * step, and finally HomeView, starts only after they finish.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// main_scene の起動処理。マスターデータ、ユーザー、ログイン、ユニットを準備してホームを開く
/// </summary>
public class MainScene : MonoBehaviour
{
    void Awake()
    {
        gameObject.AddComponent<LoadCommonObject>();
    }

    IEnumerator Start()
    {
        yield return StartCoroutine(AppDataManager.Instance.GetAppDataInfo());
        UserManager.Instance.FindUser();
        UserManager.Instance.InitUserData();
        yield return StartCoroutine(UserManager.Instance.Login());
        UnitManager.Instance.SyncUserUnits();
        NotificationManager.Instance.enabled = true;
        ViewLoader.Instance.CleanLoad("HomeView");
    }
}
