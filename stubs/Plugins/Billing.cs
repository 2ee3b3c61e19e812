// Billing stand-in for the SIS store plug-in. It serves the catalog's products and prices and
// answers every purchase unpaid: nothing is owned unless a test's own call says so. Coins are the
// game's saved currency, kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace SIS
{
    public class IAPManager
    {
        class Store : IStoreController
        {
            public ProductCollection products { get; } = new ProductCollection(new Dictionary<string, string>
            {
                { "com.dormeza.ludo3d.fox", "0,99\u00a0€" },
                { "com.dormeza.ludo3d.owl", "0,99\u00a0€" },
                { "com.dormeza.ludo3d.unlockall", "4,99\u00a0€" },
                { "com.dormeza.ludo3d.unlockpremiumboards", "1,99\u00a0€" },
                { "com.dormeza.ludo3d.removeads", "2,99\u00a0€" },
                { "com.dormeza.ludo3d.2hints", "0,99\u00a0€" },
                { "com.dormeza.ludo3d.5hints", "1,99\u00a0€" },
            }.Select(p => new Product { id = p.Key, metadata = new ProductMetadata { localizedPriceString = p.Value } }));
        }

        public static event Action<string> purchaseSucceededEvent;
        public static event Action<string> purchaseFailedEvent;

        public static IStoreController controller { get; } = new Store();

        /// <summary>
        /// The store answers on a later frame: the product is unknown, or no payment was taken.
        /// </summary>
        public static void PurchaseProduct(string productId)
        {
            Debug.Log("IAPManager: purchase " + productId);
            string reason = controller.products.WithID(productId) == null ? "ProductUnavailable" : "PaymentDeclined";
            Device.Later(() => Device.Raise(purchaseFailedEvent, reason));
        }

        /// <summary>
        /// Test only: the store reports this product bought.
        /// </summary>
        public static void SucceedPurchaseForTest(string productId)
        {
            DBManager.SetPurchasedForTest(productId, true);
            Device.Raise(purchaseSucceededEvent, productId);
        }
    }

    public static class DBManager
    {
        static readonly HashSet<string> purchased = new HashSet<string>();

        public static bool isPurchased(string productId)
        {
            return purchased.Contains(productId);
        }

        /// <summary>
        /// Test only: marks a product owned or not.
        /// </summary>
        public static void SetPurchasedForTest(string productId, bool owned)
        {
            if (owned) purchased.Add(productId);
            else purchased.Remove(productId);
        }

        public static int GetFunds(string currency)
        {
            return PlayerPrefs.GetInt(currency);
        }

        public static void IncreaseFunds(string currency, int value)
        {
            PlayerPrefs.SetInt(currency, GetFunds(currency) + value);
            PlayerPrefs.Save();
        }
    }
}
