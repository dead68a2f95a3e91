/*
 * Runs the device data screen, which pushes local user data to the server, issues a transfer code,
 * and loads another account's data from a code and a user id. Awake wires the buttons to guard
 * coroutines (SyncData, GetExId, LoadExData). Each guard allows one run at a time by holding its
 * inner enumerator in a field. The inner coroutine drives UserManager, reads the result from that
 * coroutine's Current, and reports through the shared canvasLoadResult panel while Dot animates.
 * The issued code is kept as JSON under the PlayerPrefs key DEVICE_EXCHANGE_INFO, where "0" means
 * none, and Load reads it on open and on resume.
 */
using Entity;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class DeviceView : View
{
    /// <summary>
    /// Added to a stored code's creationTime to get its expiry, which IsActiveExchangeTime compares
    /// with GameUtils.Now() and InitDeviceExchangeInfo passes to GameUtils.FromUnixTime for
    /// display.
    /// </summary>
    static readonly int CODE_ACTIVE_TIME = 86400;

    [SerializeField]
    private GameObject buttonExchange;

    [SerializeField]
    private GameObject buttonSync;

    [SerializeField]
    private GameObject buttonExLoad;

    [SerializeField]
    private Text textSync;

    [SerializeField]
    private GameObject buttonReturn;

    [SerializeField]
    private GameObject buttonHome;

    [SerializeField]
    private GameObject copyButton;

    [SerializeField]
    private GameObject copyIdButton;

    //　表示エリア関係の初期化

    [SerializeField]
    private GameObject canvasModal;

    [SerializeField]
    private GameObject canvasClose;

    [SerializeField]
    private GameObject canvasCommit;

    [SerializeField]
    private GameObject canvasCopyResult;

    [SerializeField]
    private GameObject canvasCopyResultClose;

    [SerializeField]
    private Text canvasTitle;

    [SerializeField]
    private Text canvasInfo;

    [SerializeField]
    private Text copyResultText;

    [SerializeField]
    private InputField InputFieldExId;

    [SerializeField]
    private InputField InputFieldExUserId;

    [SerializeField]
    private GameObject canvasLoadResult;

    [SerializeField]
    private GameObject canvasLoadResultClose;

    [SerializeField]
    private Text canvasLoadTitle;

    [SerializeField]
    private Text canvasLoadAnimTitle;

    [SerializeField]
    private Text TextExId;

    [SerializeField]
    private Text TextUserId;

    [SerializeField]
    private Text TextExpirationDate;

    [SerializeField]
    private Button copyUserIdButton;

    [SerializeField]
    private Button copyCodeButton;


    /// <summary>
    /// Non-null while a sync runs, so SyncData ignores further presses until it finishes.
    /// </summary>
    IEnumerator DoSyncCoroutine;

    bool isSync;

    /// <summary>
    /// Created once in Awake and shared: LoadUserData, CreateExId and DoSync each start this same
    /// enumerator and stop it when their request ends.
    /// </summary>
    IEnumerator DotCoroutine;
    IEnumerator LoadUserDataCoroutine;
    IEnumerator CreateExIdCoroutine;


    void Awake()
    {
        // UIのCavasのカメラを明示的にメインにする処理
        GameObject[] canvasObjs = GameObject.FindGameObjectsWithTag("CanvasScreenSpace");
        foreach (GameObject canvasObj in canvasObjs)
        {
            canvasObj.GetComponent<Canvas>().worldCamera = Camera.main;
        }

        {
            // resolutionのCavasをUIデータ制作時の設定からとこから調整をする中継点
            float ratioResolution = (float)Screen.height / (float)Screen.width;
            // Only height/width ratios strictly between 1.32 and 1.34 are changed; 1024x768 gives
            // 1.333 and gets 852x1136, which has the same ratio, while 1136x640 gives 1.775 and
            // keeps the scene's setting.
            if (ratioResolution > 1.32f && 1.34f > ratioResolution)
            {
                foreach (GameObject canvasObj in canvasObjs)
                {
                    canvasObj.GetComponent<CanvasScaler>().referenceResolution = new Vector2(852, 1136);
                }
            }
        }

        // ------------------------------------------------------------------------------------------
        // 戻るボタン表示判定 * このコードは戻るボタンを表示させるオブジェクトのパスを調整した物になる常に確認してください *
        // ------------------------------------------------------------------------------------------
        buttonReturn.GetComponent<Button>().onClick.AddListener(() =>
        {

            Debug.Log(ViewLoader.Instance.prevViewName);
            // PopHistory supplies the view to return to; CleanLoad then replaces this view with
            // it.
            ViewLoader.Instance.CleanLoad(PopHistory());

        });
        buttonHome.GetComponent<Button>().onClick.AddListener(() =>
        {
            ViewLoader.Instance.CleanLoad("HomeView");
        });
        buttonSync.GetComponent<Button>().onClick.AddListener(() =>
        {
            StartCoroutine(SyncData());
        });
        buttonExchange.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Local data is pushed with SyncUserAll before the transfer code is requested.
            SingletonMonoBehaviourFast<UserManager>.Instance.SyncUserAll();
            //引継ぎコードを発行する
            StartCoroutine(GetExId());
        });
        buttonExLoad.GetComponent<Button>().onClick.AddListener(() =>
        {
            // This reads the code stored on this device under DEVICE_EXCHANGE_INFO, not the code
            // typed into InputFieldExId; with no stored code the check passes.
            if (!IsActiveExchangeTime())
            {
                canvasModal.SetActive(true);
                canvasTitle.text = "コードの有効期限が切れています";
                canvasInfo.text = "もう一度引き継ぎコードを作成してください";
                return;
            }
            StartCoroutine(LoadExData());
        });

        // ------------------------------------------------------------------------------------------
        // モーダルのボタン表示判定
        // ------------------------------------------------------------------------------------------

        //閉じる
        canvasClose.GetComponent<Button>().onClick.AddListener(() =>
        {
            canvasModal.SetActive(false);
        });

        //確認
        canvasCommit.GetComponent<Button>().onClick.AddListener(() =>
        {
            canvasModal.SetActive(false);

        });

        // copyButton and copyCodeButton both copy the transfer code in TextExId.
        copyButton.GetComponent<Button>().onClick.AddListener(OnClickIdCopyButton);
        copyCodeButton.onClick.AddListener(OnClickIdCopyButton);


        // copyIdButton and copyUserIdButton both copy this device's user id in TextUserId.
        copyIdButton.GetComponent<Button>().onClick.AddListener(OnClickCodeCopyButton);
        copyUserIdButton.onClick.AddListener(OnClickCodeCopyButton);

        //コードのコピー成功Canvasを閉じるボタン
        canvasCopyResultClose.GetComponent<Button>().onClick.AddListener(() =>
        {
            canvasCopyResult.SetActive(false);
            canvasModal.SetActive(false);
        });

        //データ取得情報のエリアを閉じるボタンボタンのイベント
        canvasLoadResultClose.GetComponent<Button>().onClick.AddListener(() =>
        {
            canvasLoadResult.SetActive(false);
            canvasModal.SetActive(false);
        });

        // Both fields share onEndEdit's cleanup so pasted codes lose stray whitespace and quotes
        // before LoadUserData reads them.
        InputFieldExId.onEndEdit.AddListener(onExIdEndEdit);
        InputFieldExUserId.onEndEdit.AddListener(onIdEndEdit);


        DotCoroutine = Dot();
    }

    private void OnClickIdCopyButton()
    {
        // InitDeviceExchangeInfo leaves the expiry text empty only when no code exists, so this
        // stops the placeholder text in TextExId from being copied.
        if(TextExpirationDate.text.Equals(string.Empty))
        {
            return;
        }

        ClipBoard.ExportString(TextExId.text);
        canvasCopyResult.SetActive(true);
        copyResultText.text = TextExId.text;
    }

    public void OnClickCodeCopyButton()
    {
        ClipBoard.ExportString(TextUserId.text);
        canvasCopyResult.SetActive(true);
        copyResultText.text = TextUserId.text;
    }


    public void onExIdEndEdit(string content)
    {
        onEndEdit(InputFieldExId, content);
    }

    public void onIdEndEdit(string content)
    {
        onEndEdit(InputFieldExUserId, content);
    }

    /// <summary>
    /// Null or empty input is left as is; otherwise newlines and tabs are removed through GameUtils
    /// and both quote kinds are dropped, e.g. "'AB12'\n" becomes AB12.
    /// </summary>
    public void onEndEdit(InputField inputField, string content)
    {
        if (!string.IsNullOrEmpty(content))
        {
            content = GameUtils.RemoveNewLineAndTab(content);
            content = content.Replace("'", string.Empty);
            content = content.Replace("\"", string.Empty);

            inputField.text = content;
            // The cleaned text is written to the display component too, so the shown text matches
            // at once.
            inputField.textComponent.text = content;
        }
    }

    private IEnumerator SyncData()
    {

        if (DoSyncCoroutine == null)
        {
            // The EventSystem is off for the whole sync, which blocks all UI input; DoSync decides
            // whether buttonSync is enabled again.
            GameUtils.SetActivationOfEventSystem(false);
            buttonSync.GetComponent<Button>().interactable = false;
            DoSyncCoroutine = DoSync();
            yield return StartCoroutine(DoSyncCoroutine);
            GameUtils.SetActivationOfEventSystem(true);
            DoSyncCoroutine = null;
        }

    }

    /// <summary>
    /// The EventSystem is off while the screen state is rebuilt from local data and PlayerPrefs,
    /// and it is turned back on at the end.
    /// </summary>
    private void Load(params object[] parameters)
    {
        GameUtils.SetActivationOfEventSystem(false);
        isSync = CheckSync();
        if (isSync)
        {
            buttonSync.GetComponent<Button>().interactable = false;
            textSync.text = "サーバにデータを同期済";
        }
        else
        {
            buttonSync.GetComponent<Button>().interactable = true;
            textSync.text = "サーバにデータを同期";
        }

        if (!IsActiveExchangeTime())
        {
            canvasModal.SetActive(true);
            canvasTitle.text = "コードの有効期限が切れています";
            canvasInfo.text = "もう一度引き継ぎコードを作成してください";
            // The expired code is cleared before InitDeviceExchangeInfo runs, so the screen then
            // shows the no-code text instead of the stale code.
            PlayerPrefs.SetString("DEVICE_EXCHANGE_INFO", "0");
        }

        InitDeviceExchangeInfo();

        Entity.User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();
        TextUserId.text = user.userId;
        GameUtils.SetActivationOfEventSystem(true);

    }


    /// <summary>
    /// Returns false only when a stored code exists and creationTime + CODE_ACTIVE_TIME is earlier
    /// than now; e.g. creationTime 1000 and now 87401 gives 87400 &lt; 87401, so the code is
    /// expired. With no code, or a null creationTime that makes the sum null, the result is true.
    /// </summary>
    private bool IsActiveExchangeTime()
    {
        string exchangstr = PlayerPrefs.GetString("DEVICE_EXCHANGE_INFO", "0");
        if (exchangstr != "0")
        {
            UserDeviceExchange exchange = JsonMapper.ToObject<UserDeviceExchange>(exchangstr);
            long now = GameUtils.Now();
            long? exDateTime = exchange.creationTime + CODE_ACTIVE_TIME;

            if (exDateTime != null && exDateTime < now)
            {
                return false;
            }
        }
        return true;
    }

    void InitDeviceExchangeInfo()
    {
        string exchangstr = PlayerPrefs.GetString("DEVICE_EXCHANGE_INFO", "0");
        if (exchangstr != "0")
        {
            UserDeviceExchange exchange = JsonMapper.ToObject<UserDeviceExchange>(exchangstr);

            TextExId.text = exchange.exId;

            System.DateTime exDateTime = GameUtils.FromUnixTime((long) (exchange.creationTime + CODE_ACTIVE_TIME));
            // The "tt" specifier adds the culture's AM/PM designator before the 12-hour "hh".
            TextExpirationDate.text = "有効期限 " + exDateTime.ToString("yy年MM月dd日 tthh時mm分");

        }
        else
        {
            TextExId.text = "引継ぎコード未作成です";
            TextExpirationDate.text = string.Empty;
        }
    }


    /// <summary>
    /// The data counts as synced only when the user's sync flag is non-zero and the unit, quest and
    /// reward lists fetched for sync 0 are all empty.
    /// </summary>
    private bool CheckSync()
    {
        User user = SingletonMonoBehaviourFast<UserManager>.Instance.FindUser();

        List<UserUnit> userUnitList = SingletonMonoBehaviourFast<UnitManager>.Instance.FindUserUnitsBySync(0);
        List<UserQuest> userQuestList = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserQuestsBySync(0);
        List<UserReward> userRewardList = SingletonMonoBehaviourFast<UserManager>.Instance.FindUserRewardsBySync(0);

        if (user.sync == 0 || userUnitList.Count > 0 || userQuestList.Count > 0 || userRewardList.Count > 0)
        {
            return false;
        }

        return true;
    }

    IEnumerator WaitFrame(int count)
    {
        for (int i = 0; i < count; i++)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Repeats a 220-frame cycle: clear, wait 20 frames, then add one dot every 20 frames up to
    /// ten; e.g. after 80 frames the title reads "...".
    /// </summary>
    IEnumerator Dot()
    {
        while(true)
        {
            canvasLoadAnimTitle.text = string.Empty;
            yield return WaitFrame(20);
            for (int i = 0; i < 10; i++)
            {
                yield return WaitFrame(20);
                canvasLoadAnimTitle.text += ".";
            }

        }
    }

    IEnumerator LoadExData()
    {
        // The button stays disabled and a second press does nothing until LoadUserData finishes.
        if (LoadUserDataCoroutine == null)
        {
            buttonExLoad.GetComponent<Button>().interactable = false;
            LoadUserDataCoroutine = LoadUserData();
            yield return StartCoroutine(LoadUserDataCoroutine);
            buttonExLoad.GetComponent<Button>().interactable = true;
            LoadUserDataCoroutine = null;
        }

    }

    IEnumerator LoadUserData()
    {
        canvasLoadTitle.text = "データを読込中";
        // The close button is hidden until the result is known, so the panel can't be dismissed
        // mid-request.
        StartCoroutine(DotCoroutine);
        canvasLoadResultClose.SetActive(false);
        canvasLoadResult.SetActive(true);

        string exId = InputFieldExId.text;
        string exUserId = InputFieldExUserId.text;

        var coroutine = SingletonMonoBehaviourFast<UserManager>.Instance.LoadUserDataFromExUserIdAndExId(exUserId, exId);
        // After the nested coroutine ends, its Current holds its last yielded value, which is read
        // below as the HTTP request.
        yield return StartCoroutine(coroutine);

       
        HTTP.Request httpRequest = null;
        bool isSuccess = false;
        // Any exception here, including a Current that is not an HTTP.Request, leaves isSuccess
        // false and is shown as a load failure.
        try
        {
            httpRequest = coroutine.Current as HTTP.Request;
            if (httpRequest.response.status == 200)
            {
                string responseJson = httpRequest.response.Text;
                // An empty body or an HTML page with status 200 is also treated as a failure by
                // throwing into the catch.
                if (responseJson == null || responseJson.StartsWith("<html>"))
                {
                    throw new System.InvalidOperationException("Unexpected response body");
                }
                ResponseItem<UserAll> responseItem = JsonMapper.ToObject<ResponseItem<UserAll>>(responseJson);
                UserAll userAll = responseItem.item;

                string userAllJson = JsonMapper.ToJson(userAll);

                // The loaded data is kept under LOADED_USER_ALL only while ExchangeUserData runs;
                // on success and on any exception the key is set back to "0".
                PlayerPrefs.SetString("LOADED_USER_ALL", userAllJson);
                Debug.Log(userAllJson);

                SingletonMonoBehaviourFast<UserManager>.Instance.ExchangeUserData(userAll);
                PlayerPrefs.SetString("LOADED_USER_ALL", "0");
                isSuccess = true;
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
            PlayerPrefs.SetString("LOADED_USER_ALL", "0");
        }

        canvasLoadAnimTitle.text = string.Empty;
        StopCoroutine(DotCoroutine);

        if (isSuccess)
        {
            buttonSync.GetComponent<Button>().interactable = false;
            canvasLoadTitle.text = "読込が完了しました";
            isSync = true;
        }
        else
        {
            buttonSync.GetComponent<Button>().interactable = true;
            canvasLoadTitle.text = "読込に失敗しました";
            isSync = false;
        }
        canvasLoadResultClose.SetActive(true);

        // The final yield leaves the request as this enumerator's Current, the same way this view
        // reads results from UserManager's coroutines.
        yield return httpRequest;
    }

    IEnumerator GetExId()
    {
        if (CreateExIdCoroutine == null)
        {
            buttonExchange.GetComponent<Button>().interactable = false;
            CreateExIdCoroutine = CreateExId();
            yield return StartCoroutine(CreateExIdCoroutine);
            buttonExchange.GetComponent<Button>().interactable = true;
            CreateExIdCoroutine = null;
        }
    }

    IEnumerator CreateExId()
    {
        StartCoroutine(DotCoroutine);
        canvasLoadTitle.text = "データを作成中";
        canvasLoadResultClose.SetActive(false);
        canvasLoadResult.SetActive(true);

        // UserManager's CreateExId coroutine yields the HTTP request last, which is read from
        // Current below.
        var coroutine = SingletonMonoBehaviourFast<UserManager>.Instance.CreateExId();
        yield return StartCoroutine(coroutine);


        HTTP.Request httpRequest = null;
        bool isSuccess = false;
        try
        {
            httpRequest = coroutine.Current as HTTP.Request;

            if (httpRequest.response.status == 200)
            {
                string responseJson = httpRequest.response.Text;
                if (responseJson == null || responseJson.StartsWith("<html>"))
                {
                    throw new System.InvalidOperationException("Unexpected response body");
                }
                ResponseItem<UserDeviceExchange> responseItem = JsonMapper.ToObject<ResponseItem<UserDeviceExchange>>(responseJson);
                UserDeviceExchange userDeviceExchange = responseItem.item;

                string userDeviceExchangeJson = JsonMapper.ToJson(userDeviceExchange);

                // The server's record is stored as JSON so IsActiveExchangeTime and
                // InitDeviceExchangeInfo can read its exId and creationTime later, also across
                // launches.
                PlayerPrefs.SetString("DEVICE_EXCHANGE_INFO", userDeviceExchangeJson);
                Debug.Log(userDeviceExchangeJson);

                InitDeviceExchangeInfo();

                isSuccess = true;
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }

        canvasLoadAnimTitle.text = string.Empty;
        StopCoroutine(DotCoroutine);
        if (isSuccess)
        {
            buttonSync.GetComponent<Button>().interactable = false;
            canvasLoadTitle.text = "作成が完了しました";
            // On success the result panel is closed at once and the new code shows in TextExId; on
            // failure the panel stays open with its close button.
            canvasLoadResult.SetActive(false);
            isSync = true;
        }
        else
        {
            buttonSync.GetComponent<Button>().interactable = true;
            canvasLoadTitle.text = "作成に失敗しました";
            isSync = false;
            canvasLoadResultClose.SetActive(true);
        }
        yield return httpRequest;
    }

    IEnumerator DoSync()
    {
        StartCoroutine(DotCoroutine);
        canvasLoadTitle.text = "データを同期中";
        canvasLoadResultClose.SetActive(false);
        canvasLoadResult.SetActive(true);

        // Login is awaited before PushUserAll starts.
        yield return StartCoroutine(SingletonMonoBehaviourFast<UserManager>.Instance.Login());

        var coroutine = SingletonMonoBehaviourFast<UserManager>.Instance.PushUserAll();
        yield return StartCoroutine(coroutine);

        int count = 0;
        try
        {
            // The push coroutine's last yielded value is read as an int; if the cast throws, count
            // stays 0 and the sync is shown as failed.
            count = (int)coroutine.Current;
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }

        canvasLoadAnimTitle.text = string.Empty;
        StopCoroutine(DotCoroutine);
        // A count of 4 or more counts as success; e.g. 3 keeps buttonSync enabled and shows the
        // failure title.
        if (count >= 4)
        {
            buttonSync.GetComponent<Button>().interactable = false;
            canvasLoadTitle.text = "同期が完了しました";
            isSync = true;
        }
        else
        {
            buttonSync.GetComponent<Button>().interactable = true;
            canvasLoadTitle.text = "同期に失敗しました";
            isSync = false;
        }
        canvasLoadResultClose.SetActive(true);

        // The final yield leaves count as this enumerator's Current.
        yield return count;
    }


    void Start()
    {
    }

    protected override void OnOpen(params object[] parameters)
    {
        // The screen hit is sent only on open; OnResume only reloads.
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        Load(parameters);
    }

    protected override void OnResume(params object[] parameters)
    {
        Load(parameters);
    }

    private void SetSoundValue(string key, bool isOn)
    {
        float val = isOn ? 1 : 0;
        PlayerPrefs.SetFloat(key, val);
    }
}
