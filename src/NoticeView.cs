/*
 * Lists up to 20 notices from UserManager as buttons under the scroll view contents, rebuilt on
 * open and on resume. Tapping one copies its title and content into the view's shared title and
 * content text fields.
 */
using Entity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// お知らせ一覧。新しい順に並べ、タップしたお知らせの内容を表示する
/// </summary>
public class NoticeView : View
{
    /// <summary>
    /// Caps the number of records built, whatever the number of stored notices.
    /// </summary>
    private const int NOTICE_LIMIT = 20;

    [SerializeField]
    private Text textTitle;
    [SerializeField]
    private Text textContent;

    private GameObject contents;

    void Awake()
    {
        foreach (GameObject canvas in GameObject.FindGameObjectsWithTag("CanvasScreenSpace"))
        {
            canvas.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        contents = GameObject.FindGameObjectWithTag("ScrollViewContents");
        GameObject.FindGameObjectWithTag("ButtonReturn").GetComponent<Button>().onClick.AddListener(() => ViewLoader.Instance.CleanLoad("HomeView"));
    }

    protected override void OnOpen(params object[] parameters)
    {
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        Load();
    }

    protected override void OnResume(params object[] parameters)
    {
        Load();
    }

    private void Load()
    {
        // Immediate destruction clears the old records before the new ones are added in the same
        // frame.
        GameObjectUtility.DestoryChildren(contents);
        foreach (UserNotice notice in UserManager.Instance.FindUserNoticeOrderByDistTimeDescWithLimit(NOTICE_LIMIT))
        {
            GameObject record = contents.AddChild("Views/Notice/NoticeRecord", true);
            record.name = "notice_" + notice.noticeId;
            record.GetComponentInChildren<Text>().text = notice.title;
            // Copied to locals so each record's listener keeps the text of its own notice.
            string title = notice.title;
            string content = notice.content;
            record.GetComponent<Button>().onClick.AddListener(() => {
                textTitle.text = title;
                textContent.text = content;
            });
        }
    }
}
