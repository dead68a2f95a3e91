/*
 * Builds one frame per gacha type from StoreManager, each with ruby, Bcoin and contents buttons
 * bound to that type's id, and reuses one modal for the purchase choice. OpenModal rebinds the
 * modal's single and multi buttons to the chosen type and currency. DoGacha then checks the
 * balance, draws the units, saves them, deducts the price and loads the effect view with the
 * results. The list is rebuilt both on open and on resume.
 */
using System.Collections.Generic;
using Entity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ガチャ。表示中のガチャ種別を並べ、内容の一覧(GachaList)と、ルビーかBコインでの1回/11回のガチャを出す。
/// 支払いはGachaResultViewの「もう一回」と同じ。足りなければストアへ
/// </summary>
public class GachaView : View
{
    /// <summary>
    /// One draw costs 500, and the multi button draws 11 for 5000, the price of ten single draws.
    /// </summary>
    private static readonly int SINGLE_PRICE = 500;
    private static readonly int MULTI_PRICE = 5000;

    [SerializeField]
    private GachaList canvasGachaListModal;
    [SerializeField]
    private GameObject CanvasModal;
    [SerializeField]
    private Text textModalTitle;
    [SerializeField]
    private Text hasResourceNum;
    [SerializeField]
    private Button buttonModalSingle;
    [SerializeField]
    private Button buttonModalMulti;
    [SerializeField]
    private Button ButtonModalClose;

    public Button buttonReturn;
    public Button buttonHome;

    private GameObject contents;

    void Awake()
    {
        foreach (GameObject canvas in GameObject.FindGameObjectsWithTag("CanvasScreenSpace"))
        {
            canvas.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        contents = GameObject.FindGameObjectWithTag("ScrollViewContents");
        ButtonModalClose.onClick.AddListener(() => CanvasModal.SetActive(false));
        buttonReturn.onClick.AddListener(() => ViewLoader.Instance.CleanLoad("ScoutTypeView"));
        buttonHome.onClick.AddListener(() => ViewLoader.Instance.CleanLoad("HomeView"));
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
        CanvasModal.SetActive(false);
        canvasGachaListModal.gameObject.SetActive(false);
        // Children are destroyed immediately, so the rebuilt frames are the only children within
        // the same frame.
        GameObjectUtility.DestoryChildren(contents);
        foreach (GachaType gachaType in StoreManager.Instance.GetGachaData())
        {
            GachaFrame frame = contents.AddChild("UI/GachaFrame", true).GetComponent<GachaFrame>();
            // Copied into a local on each iteration so each button's lambda keeps its own type id.
            int gachaTypeId = gachaType.GachaTypeId.Value;
            frame.name = "gacha_" + gachaTypeId;
            frame.gachaName.text = gachaType.GachaTypeName;
            frame.gachaDescription.text = gachaType.GachaDesctiption;
            frame.gachaPeriod.text = GameUtils.FromUnixTime(gachaType.StartTime.Value).ToString("yyyy/MM/dd") + " - " + GameUtils.FromUnixTime(gachaType.EndTime.Value).ToString("yyyy/MM/dd");
            frame.rubyButton.onClick.AddListener(() => OpenModal(gachaTypeId, "ruby"));
            frame.bcoinButton.onClick.AddListener(() => OpenModal(gachaTypeId, "bcoin"));
            frame.contentsButton.onClick.AddListener(() => {
                canvasGachaListModal.gameObject.SetActive(true);
                canvasGachaListModal.GetData(gachaTypeId);
            });
        }
    }

    private void OpenModal(int gachaTypeId, string resources)
    {
        User user = UserManager.Instance.FindUser();
        textModalTitle.text = resources == "ruby" ? "ルビーガチャ" : "Bコインガチャ";
        hasResourceNum.text = Balance(user, resources).ToString();
        // The modal buttons are shared by all gacha types, so old listeners are removed first;
        // without this, one tap would run the draw for every type opened before.
        buttonModalSingle.onClick.RemoveAllListeners();
        buttonModalSingle.onClick.AddListener(() => DoGacha(SINGLE_PRICE, gachaTypeId, 1, resources));
        buttonModalMulti.onClick.RemoveAllListeners();
        buttonModalMulti.onClick.AddListener(() => DoGacha(MULTI_PRICE, gachaTypeId, 11, resources));
        CanvasModal.SetActive(true);
    }

    /// <summary>
    /// 支払いに使う通貨の所持数。ルビーは無償と有償の合計
    /// </summary>
    private static int? Balance(User user, string resources)
    {
        return resources == "ruby" ? user.GetTotalRuby() : user.bcoin;
    }

    /// <summary>
    /// 足りなければストアへ。足りればガチャを引いてユニットを保存し、代金を引いて演出へ
    /// </summary>
    private void DoGacha(int requiredNum, int gachaTypeId, int count, string resources)
    {
        User user = UserManager.Instance.FindUser();
        // Example: with 4,800 ruby, the multi draw at 5,000 fails this check and opens the store,
        // passing this view's name; nothing is drawn or charged.
        if (Balance(user, resources) < requiredNum)
        {
            ViewLoader.Instance.CleanLoad("StoreView", "GachaView");
            return;
        }
        // Units are drawn and saved before the currency is deducted. The same result list then
        // goes to GachaEffectView together with the type id and currency.
        List<GachaResult> gachaResultList = UnitManager.Instance.GetCharaFromGacha(gachaTypeId, count);
        StoreManager.Instance.CreateCharaFromGacha(gachaResultList);
        if (resources == "ruby")
        {
            StoreManager.Instance.ReduceRuby(requiredNum);
        }
        else
        {
            StoreManager.Instance.ReduceBcoin(requiredNum);
        }
        AudioManager.Instance.PlaySE("se_btn_ruby_scout");
        ViewLoader.Instance.CleanLoad("GachaEffectView", gachaResultList, gachaTypeId, resources);
    }
}
