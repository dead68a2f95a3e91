using UnityEngine;
using Soomla.Store;

/// <summary>
/// SOOMLAのアセット作成スクリプト
/// </summary>
public class StoreAssets : IStoreAssets{

    // 商品Idの定義
    /// <summary>
    /// ルビー 480円相当 商品ID
    /// </summary>
    public const string RUBY_PRODUCT_ID_001 = "ruby001";

    /// <summary>
    /// ルビー 960円相当 商品ID
    /// </summary>
    public const string RUBY_PRODUCT_ID_002 = "ruby002";

    /// <summary>
    /// ルビー 2000円相当 商品ID
    /// </summary>
    public const string RUBY_PRODUCT_ID_003 = "ruby003";

    /// <summary>
    /// ルビー 5000円相当 商品ID
    /// </summary>
    public const string RUBY_PRODUCT_ID_004 = "ruby004";

    /// <summary>
    /// ルビー 9800円相当 商品ID
    /// </summary>
    public const string RUBY_PRODUCT_ID_005 = "ruby005";


    // Item(GoodID)の定義
    /// <summary>
    /// ルビー 480円相当 アイテムID
    /// </summary>
    public const string RUBY_PACK_ID_001 = "rubypack001";

    /// <summary>
    /// ルビー 960円相当 アイテムID
    /// </summary>
    public const string RUBY_PACK_ID_002 = "rubypack002";

    /// <summary>
    /// ルビー 2000円相当 アイテムID
    /// </summary>
    public const string RUBY_PACK_ID_003 = "rubypack003";

    /// <summary>
    /// ルビー 5000円相当 アイテムID
    /// </summary>
    public const string RUBY_PACK_ID_004 = "rubypack004";

    /// <summary>
    /// ルビー 9800円相当 アイテムID
    /// </summary>
    public const string RUBY_PACK_ID_005 = "rubypack005";

    /// <summary>
    /// 仮想通貨自体のitemID
    /// </summary>
    public const string CURRENCY_ITEM_ID_RUBY = "ruby";

    /// <summary>
    /// 定義した通貨本体
    /// </summary>
	public static VirtualCurrency RUBY_CURRENCY = new VirtualCurrency(
        "ルビー",
       string.Empty,
		CURRENCY_ITEM_ID_RUBY
    );


    /// <summary>
    /// 定義した通貨Pack 480円相当
    /// </summary>
    public static VirtualCurrencyPack RUBY_PRODUCT_001 = new VirtualCurrencyPack(
        "ルビー小",                                  // Name
        "ルビー小は480円で480個購入できます",        // Description
        RUBY_PACK_ID_001,                               // Item ID
        480,                               // Number of currencies in the pack
        CURRENCY_ITEM_ID_RUBY,                // The currency associated with this pack.
        new PurchaseWithMarket(RUBY_PRODUCT_ID_001, 480)
    );

    /// <summary>
    /// 定義した通貨Pack 960円相当
    /// </summary>
    public static VirtualCurrencyPack RUBY_PRODUCT_002 = new VirtualCurrencyPack(
        "ルビー中",                                  // Name
        "ルビー中は960円で1152個購入できます",        // Description
        RUBY_PACK_ID_002,                               // Item ID
        1152,                               // Number of currencies in the pack
        CURRENCY_ITEM_ID_RUBY,                // The currency associated with this pack.
        new PurchaseWithMarket(RUBY_PRODUCT_ID_002, 960)
    );

    /// <summary>
    /// 定義した通貨Pack 2000円相当
    /// </summary>
    public static VirtualCurrencyPack RUBY_PRODUCT_003 = new VirtualCurrencyPack(
        "ルビー大",                                  // Name
        "ルビー大は2000円で2500個購入できます",        // Description
        RUBY_PACK_ID_003,                               // Item ID
        2500,                               // Number of currencies in the pack
        CURRENCY_ITEM_ID_RUBY,                // The currency associated with this pack.
        new PurchaseWithMarket(RUBY_PRODUCT_ID_003, 2000)
    );

    /// <summary>
    /// 定義した通貨Pack 5000円相当
    /// </summary>
    public static VirtualCurrencyPack RUBY_PRODUCT_004 = new VirtualCurrencyPack(
        "ルビー特大",                                  // Name
        "ルビー特大は5000円で6500個購入できます",        // Description
        RUBY_PACK_ID_004,                               // Item ID
        6500,                               // Number of currencies in the pack
        CURRENCY_ITEM_ID_RUBY,                // The currency associated with this pack.
        new PurchaseWithMarket(RUBY_PRODUCT_ID_004, 5000)
    );

    /// <summary>
    /// 定義した通貨Pack 9800円相当
    /// </summary>
    public static VirtualCurrencyPack RUBY_PRODUCT_005 = new VirtualCurrencyPack(
        "ルビー超特大",                                  // Name
        "ルビー超特大は9800円で14000個購入できます",        // Description
        RUBY_PACK_ID_005,                               // Item ID
        14000,                               // Number of currencies in the pack
        CURRENCY_ITEM_ID_RUBY,                // The currency associated with this pack.
        new PurchaseWithMarket(RUBY_PRODUCT_ID_005, 9800)
    );

    /// <summary>
    /// バージョン情報を渡すメソッド
    /// </summary>
    /// <returns>簡易バージョン</returns>
    public int GetVersion()
    {
        // SOOMLA compares this number against its stored copy; a change in goods or packs needs a
        // higher value before the store rebuilds its data.
        return 0;
    }

    /// <summary>
    /// 独自の商品リストを返すメソッド
    /// （今回は商品が通貨(ルビー)のみなので空にしておく）
    /// 商品を追加する時はここにも追加すること
    /// </summary>
    /// <returns>商品リスト</returns>
    public VirtualGood[] GetGoods()
    {
        // Empty because the only things sold are currency packs, and those come from
        // GetCurrencyPacks. Any new non-currency good must be added here.
        return new VirtualGood[]{
		};
    }

    /// <summary>
    /// 独自の通貨リストを返すメソッド(現在ルビーのみ)
    /// 今後通貨を追加したいときはここにも追加すること
    /// </summary>
    /// <returns>通貨リスト</returns>
    public VirtualCurrency[] GetCurrencies()
    {
        // Every pack's currency item ID must match an entry in this list, or SOOMLA cannot credit
        // the pack.
        return new VirtualCurrency[]{
			RUBY_CURRENCY
		};
    }

    /// <summary>
    /// 独自の通貨Packリストを返すメソッド
    /// </summary>
    /// <returns>通貨Packリスト</returns>
    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
        // Every pack in this array must also be registered as a product on each market under its
        // RUBY_PRODUCT_ID.
        return new VirtualCurrencyPack[]{
			RUBY_PRODUCT_001,
			RUBY_PRODUCT_002,
			RUBY_PRODUCT_003,
			RUBY_PRODUCT_004,
			RUBY_PRODUCT_005
		};
    }

    /// <summary>
    /// 独自のカテゴリリストを返すメソッド
    /// </summary>
    /// <returns>カテゴリリスト</returns>
    public VirtualCategory[] GetCategories()
    {
        // Empty because no goods are defined, so there is nothing to group into categories.
        return new VirtualCategory[]{
		};
    }
}
