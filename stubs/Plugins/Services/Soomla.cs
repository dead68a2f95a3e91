// Billing stand-in for the Soomla store plug-in: the asset types that StoreAssets declares, and a market
// that answers every purchase unpaid (OnMarketPurchaseCancelled). Only a test's own call to
// StoreEvents.CompletePurchase answers a purchase as paid.
using System;

namespace Soomla.Store
{
    public static class StoreInventory
    {
        public static void BuyItem(string itemId)
        {
            UnityEngine.Debug.Log("Store: " + itemId + " asked for; no market here, so it is not paid");
            StoreEvents.Cancelled(itemId);
        }
    }

    public static class StoreEvents
    {
        /// <summary>A purchase paid for: the item id and the market's order id.</summary>
        public static event Action<string, string> OnMarketPurchase;
        public static event Action<string> OnMarketPurchaseCancelled;

        internal static void Cancelled(string itemId) { OnMarketPurchaseCancelled?.Invoke(itemId); }

        /// <summary>For tests only: answers a purchase as paid. Nothing in the game, the Player or the start calls it.</summary>
        public static void CompletePurchase(string itemId, string orderId) { OnMarketPurchase?.Invoke(itemId, orderId); }
    }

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
