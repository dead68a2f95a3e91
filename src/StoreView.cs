/*
 * Builds one MysteryPackRecord row per currency pack and hands a tap to StoreInventory.BuyItem.
 * The result comes back later through the static StoreEvents, which OnEnable subscribes to and
 * OnDisable releases. The tap handler switches input off through
 * GameUtils.SetActivationOfEventSystem(false). In this file, input is switched back on only by the
 * two purchase handlers. OnMarketPurchase looks the pack up again by item id in a new StoreAssets,
 * then adds the rubies and saves a UserPurchase through UserManager.
 */
using System.Linq;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ルビーのストア。StoreAssetsの通貨Packを並べ、タップでストアに購入を頼む。
/// 購入が済んだらルビーを加算して購入記録を送り、済まなければその旨を表示する。parameters[0]は戻り先の画面名
/// </summary>
public class StoreView : View
{
    [SerializeField]
    private Text textMessage;

    /// <summary>
    /// Parent of the pack rows, found by tag in Awake; Load empties and refills it.
    /// </summary>
    private GameObject contents;
    private string returnViewName;

    void Awake()
    {
        foreach (GameObject canvas in GameObject.FindGameObjectsWithTag("CanvasScreenSpace"))
        {
            canvas.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        contents = GameObject.FindGameObjectWithTag("ScrollViewContents");
        GameObject.FindGameObjectWithTag("ButtonReturn").GetComponent<Button>().onClick.AddListener(() => ViewLoader.Instance.CleanLoad(returnViewName));
    }

    protected override void OnOpen(params object[] parameters)
    {
        GoogleAnalytics.Client.SendScreenHit(GetType().FullName);
        Load(parameters);
    }

    protected override void OnResume(params object[] parameters)
    {
        Load(parameters);
    }

    private void Load(params object[] parameters)
    {
        returnViewName = (string)parameters[0];
        textMessage.text = string.Empty;
        // Load also runs on resume, so the rows of an earlier Load are removed first; otherwise a
        // second set of rows would be added.
        GameObjectUtility.DestoryChildren(contents);
        foreach (VirtualCurrencyPack pack in new StoreAssets().GetCurrencyPacks())
        {
            MysteryPackRecord record = contents.AddChild("Views/Store/MysteryPackRecord", true).GetComponent<MysteryPackRecord>();
            record.name = pack.ItemId;
            record.PackName.text = pack.Name;
            // The cast assumes each currency pack is bought with PurchaseWithMarket; any other
            // purchase type throws InvalidCastException here. The price is shown with the yen
            // suffix, e.g. a price of 120 gives "120円".
            record.PackPrice.text = ((PurchaseWithMarket)pack.PurchaseType).Price + "円";
            // Copies the id into a local so each button's listener keeps the id of its own pack.
            string itemId = pack.ItemId;
            record.PackButton.onClick.AddListener(() => {
                // 購入の結果が届くまでタッチを止める
                GameUtils.SetActivationOfEventSystem(false);
                StoreInventory.BuyItem(itemId);
            });
        }
    }

    /// <summary>
    /// 購入済みの通貨Packのルビーを有償ルビーとして加算し、購入記録を保存して送る
    /// </summary>
    void OnMarketPurchase(string itemId, string orderId)
    {
        // First throws InvalidOperationException when no pack has this id, and the rest of the
        // handler, including re-enabling input, then does not run.
        VirtualCurrencyPack pack = new StoreAssets().GetCurrencyPacks().First(p => p.ItemId == itemId);
        UserManager.Instance.AddPurchasedRuby(pack.CurrencyAmount);
        Entity.UserPurchase userPurchase = new Entity.UserPurchase();
        userPurchase.userId = UserManager.Instance.FindUser().userId;
        userPurchase.creationTime = GameUtils.Now();
        userPurchase.itemId = itemId;
        // The int cast truncates toward zero, e.g. a price of 120.5 is stored as 120.
        userPurchase.price = (int)((PurchaseWithMarket)pack.PurchaseType).Price;
        userPurchase.orderId = orderId;
        // The rubies are added before the purchase record is saved, so a failure while saving
        // leaves the rubies already added.
        UserManager.Instance.SyncSaveUserPurchase(userPurchase);
        textMessage.text = pack.Name + "を購入しました";
        GameUtils.SetActivationOfEventSystem(true);
    }

    void OnMarketPurchaseCancelled(string itemId)
    {
        textMessage.text = "購入されませんでした";
        GameUtils.SetActivationOfEventSystem(true);
    }

    /// <summary>
    /// ViewLoader deactivates a view before destroying it, which runs OnDisable at once. The static
    /// StoreEvents therefore stop calling this view as soon as it is replaced.
    /// </summary>
    void OnEnable()
    {
        StoreEvents.OnMarketPurchase += OnMarketPurchase;
        StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
    }

    void OnDisable()
    {
        StoreEvents.OnMarketPurchase -= OnMarketPurchase;
        StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;
    }
}
