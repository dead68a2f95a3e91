// Billing stand-in for the Soomla store plug-in: only the asset types that StoreAssets declares. No
// purchase can be made here; the store answers unpaid.
namespace Soomla.Store
{
    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public abstract class VirtualItem
    {
        public string Name, Description, ItemId;
        protected VirtualItem(string name, string description, string itemId) { Name = name; Description = description; ItemId = itemId; }
    }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
    }

    public abstract class PurchaseType { }

    public class PurchaseWithMarket : PurchaseType
    {
        public string ProductId;
        public double Price;
        public PurchaseWithMarket(string productId, double price) { ProductId = productId; Price = price; }
    }

    public class VirtualCurrencyPack : VirtualItem
    {
        public int CurrencyAmount;
        public string CurrencyItemId;
        public PurchaseType PurchaseType;
        public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base(name, description, itemId)
        {
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
            PurchaseType = purchaseType;
        }
    }

    public abstract class VirtualGood : VirtualItem
    {
        protected VirtualGood(string name, string description, string itemId) : base(name, description, itemId) { }
    }

    public class VirtualCategory
    {
        public string Name;
        public System.Collections.Generic.List<string> GoodItemIds = new System.Collections.Generic.List<string>();
    }
}
