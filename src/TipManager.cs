/*
 * Looks up tips and tip types from the master database and builds tip UI from prefabs under a
 * given parent. The Find methods build SQL text from an ID and return a list or one row through
 * GenericDao. CreateTipModal builds the tip list window, while the CreateTip overloads build a
 * single tip from a stored Tip, from a free title and text, or from an image name. Each created
 * object is deactivated at once and reactivated one frame later through CoroutineUtility, and the
 * CreateTip overloads fill in content only then, so callers receive an inactive, still empty
 * object.
 */
using Entity;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Tipの管理を行うクラス
/// </summary>
public class TipManager : SingletonMonoBehaviourFast<TipManager>
{
    /// <summary>
    /// 遊び方(TipType)の番号
    /// </summary>
    public static class TipNumber
    {
        /// <summary>
        /// Fixed tipTypeId values to pass to the tip lookups and CreateTipModal.
        /// </summary>
        public const int BATTLE = 4;
        public const int BATTLESKILL = 5;
    }

    private GenericDao<Tip> tipDao = new GenericDao<Tip>();
    private GenericDao<TipType> tipTypeDao = new GenericDao<TipType>();

    /// <summary>
    /// TipTypeを全て検索し、返す
    /// </summary>
    /// <returns></returns>
    public List<TipType> FindTipTypes()
    {
        return tipTypeDao.Get(DBManager.Instance.MasterDb, "SELECT * FROM TipType");
    }

    /// <summary>
    /// Tipを全て取得
    /// </summary>
    /// <returns></returns>
    public List<Tip> FindTips()
    {
        return tipDao.Get(DBManager.Instance.MasterDb, "SELECT * FROM Tip");
    }

    /// <summary>
    /// Tipを選択されたTipTypeで取得して返す
    /// </summary>
    /// <param name="tipTypeId"></param>
    /// <returns></returns>
    public List<Tip> FindTips(int tipTypeId)
    {
        return tipDao.Get(DBManager.Instance.MasterDb, "SELECT * FROM Tip WHERE tipTypeId = " + tipTypeId);
    }

    /// <summary>
    /// TipTypeを選択されたIdで取得し、返す
    /// </summary>
    /// <param name="tipTypeId"></param>
    /// <returns></returns>
    public TipType FindTipType(int tipTypeId)
    {
        return tipTypeDao.GetOne(DBManager.Instance.MasterDb, "SELECT * FROM TipType WHERE tipTypeId = " + tipTypeId);
    }

    /// <summary>
    /// Tipを指定されたIdで取得し、返す
    /// </summary>
    /// <param name="tipId"></param>
    /// <returns></returns>
    public Tip FindTip(int tipId)
    {
        return tipDao.GetOne(DBManager.Instance.MasterDb, "SELECT * FROM Tip WHERE tipId = " + tipId);
    }

    /// <summary>
    /// チュートリアルモーダルを生成し、返す
    /// </summary>
    /// <param name="parent">親オブジェクト</param>
    /// <param name="tipTypeId">表示したいTipTypeID</param>
    /// <param name="showTutorial">チュートリアルを表示するか否か</param>
    /// <param name="baseName">チュートリアル表示時のステータスを管理したベースネーム</param>
    /// <param name="startAction">チュートリアル表示前の呼び出す処理</param>
    public GameObject CreateTipModal(GameObject parent, int tipTypeId, bool showTutorial = false, string baseName = "", System.Action startAction = null)
    {
        // 描画速度を早める為、一時的に操作不可能にして描画してから再度操作を可能にする
		GameUtils.SetActivationOfEventSystem(false);

		var go = GameObjectUtility.AddChild(parent, "UI/CanvasTips", true);
        var modal = go.GetComponent<TipList>();
        modal.SetHeader("遊び方");
        // baseName and startAction reach LoadTips only when showTutorial is true and are ignored
        // otherwise.
        if (showTutorial)
        {
            modal.LoadTips(tipTypeId, true, baseName, startAction);
        }
        else
        {
            modal.LoadTips(tipTypeId);
        }

        // モーダルの表示速度を早めるため、アクティブ化は1フレーム後に行う
        go.SetActive(false);
        // The tips are loaded while the object is inactive, and it is shown on the next frame.
        CoroutineUtility.Instance.WaitOneFrame(() =>
        {
            go.SetActive(true);
        });

        // 操作不可をリセット
        GameUtils.SetActivationOfEventSystem(true);

        // The event system is re-enabled before this return, not when the deferred activation
        // runs, so input is blocked only while the modal is being built.
        return go;
    }

    /// <summary>
    /// Tipを生成し、返す
    /// </summary>
    /// <param name="parent">親オブジェクト</param>
    /// <param name="tipId">tipId</param>
    /// <returns></returns>
    public GameObject CreateTip(GameObject parent, int tipId)
    {
        // The tip is used without a null check, so tipId must match an existing row.
        var tip = FindTip(tipId);

        // モーダルに表示するコンテンツのタイプを取得
        string prefabName;
        // Only modalTypeId 1 selects the image prefab; any other value, including null, uses the
        // text prefab.
        bool isImageModal = tip.modalTypeId == 1 && tip.modalTypeId != null;
        prefabName = isImageModal ? "UI/InfoTipImage" : "UI/InfoTip";

        var go = GameObjectUtility.AddChild(parent, prefabName, true);

        // モーダルの表示速度を早めるため、アクティブ化は1フレーム後に行う
        go.SetActive(false);
        CoroutineUtility.Instance.WaitOneFrame(() =>
        {
            go.SetActive(true);
            // The TipModal is fetched and filled only after activation, inside the deferred
            // callback.
            var modal = go.GetComponent<TipModal>();
            if (isImageModal)
            {
                // For image tips, content is passed as the image argument; for text tips it is the
                // body text.
                modal.SetImage(tip.tipName, tip.content);
            }
            else
            {
                modal.SetText(tip.tipName, tip.content);
            }
        });

        return go;
    }


    /// <summary>
    /// Tip(Text用)を生成し、返す
    /// </summary>
    /// <param name="parent">親オブジェクト</param>
    /// <param name="title">好きなタイトル</param>
    /// <param name="text">好きなテキスト</param>
    /// <returns></returns>
    public GameObject CreateTip(GameObject parent, string title, string text)
    {
        // Follows the same deferred flow as the stored-tip overload, but always uses the text
        // prefab with the caller's title and text.
        var go = GameObjectUtility.AddChild(parent, "UI/InfoTip", true);

        // モーダルの表示速度を早めるため、アクティブ化は1フレーム後に行う
        go.SetActive(false);
        CoroutineUtility.Instance.WaitOneFrame(() =>
        {
            go.SetActive(true);
            var modal = go.GetComponent<TipModal>();

            modal.SetText(title, text);

        });

        return go;
    }

    /// <summary>
    /// Tip(Image用)作成
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="tipImageName"></param>
    /// <returns></returns>
    public GameObject CreateTip(GameObject parent, string tipImageName)
    {
        var prefabName = "UI/InfoTipImage";

        var go = GameObjectUtility.AddChild(parent, prefabName, true);

        // モーダルの表示速度を早めるため、アクティブ化は1フレーム後に行う
        go.SetActive(false);
        CoroutineUtility.Instance.WaitOneFrame(() =>
        {
            go.SetActive(true);
            var modal = go.GetComponent<TipModal>();
            // An empty title is passed, so only the named image is set.
            modal.SetImage(string.Empty, tipImageName);

        });

        return go;
    }
}
