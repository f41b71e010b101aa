// Stand-in for Prime31's IAP combo and StoreKit plug-in (Prime31.IAP, IAPProduct, StoreKitManager,
// StoreKitTransaction, Utils.logObject): a billing stand-in. The store's catalogue is
// IAPStandIn.productIds; a purchase answers unpaid unless a test set IAPStandIn.nextPurchasePaid.
// Answers come on the next frame, through Loom, as a store's would.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class IAPProduct
    {
        public string productId;

        public override string ToString()
        {
            return "IAPProduct " + productId;
        }
    }

    public static class IAP
    {
        // Answers with the catalogue's products whose ids were asked for (iOS ids; the Android
        // list is not used on this platform).
        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            var found = new List<IAPProduct>();
            var ids = new List<string>(iosProductIdentifiers ?? new string[0]);
            foreach (string productId in IAPStandIn.productIds)
            {
                if (ids.Contains(productId))
                {
                    found.Add(new IAPProduct { productId = productId });
                }
            }
            Loom.QueueOnMainThread(() => completionHandler(found));
        }

        public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            IAPStandIn.Purchase purchase = IAPStandIn.Buy(productId);
            Loom.QueueOnMainThread(() =>
            {
                if (purchase.paid)
                {
                    StoreKitManager.RaisePurchaseSuccessful(new StoreKitTransaction
                    {
                        productIdentifier = purchase.productId,
                        transactionIdentifier = purchase.transactionId
                    });
                }
                else
                {
                    StoreKitManager.RaisePurchaseFailed(purchase.error);
                }
                completionHandler(purchase.paid, purchase.error);
            });
        }
    }

    public class StoreKitTransaction
    {
        public string productIdentifier;
        public string transactionIdentifier;
    }

    // The store's purchase events; an unpaid purchase is reported as failed.
    public static class StoreKitManager
    {
        public static event Action<StoreKitTransaction> purchaseSuccessfulEvent;
        public static event Action<string> purchaseFailedEvent;
        public static event Action<string> purchaseCancelledEvent;

        internal static void RaisePurchaseSuccessful(StoreKitTransaction transaction)
        {
            if (purchaseSuccessfulEvent != null)
            {
                purchaseSuccessfulEvent(transaction);
            }
        }

        internal static void RaisePurchaseFailed(string error)
        {
            if (purchaseFailedEvent != null)
            {
                purchaseFailedEvent(error);
            }
        }
    }

    public static class Utils
    {
        public static void logObject(object obj)
        {
            Debug.Log(Describe(obj));
        }

        private static string Describe(object obj)
        {
            if (obj == null)
            {
                return "null";
            }
            if (obj is string)
            {
                return (string)obj;
            }
            if (obj is IDictionary)
            {
                var parts = new List<string>();
                foreach (DictionaryEntry entry in (IDictionary)obj)
                {
                    parts.Add(entry.Key + ": " + Describe(entry.Value));
                }
                return "{ " + string.Join(", ", parts) + " }";
            }
            if (obj is IEnumerable)
            {
                var parts = new List<string>();
                foreach (object item in (IEnumerable)obj)
                {
                    parts.Add(Describe(item));
                }
                return "[ " + string.Join(", ", parts) + " ]";
            }
            return obj.ToString();
        }
    }
}

// Host-facing settings and records of the billing stand-in.
public static class IAPStandIn
{
    public class Purchase
    {
        public string productId;
        public bool paid;
        public string transactionId;
        public string error;
    }

    // The store's catalogue (product ids); they match the apple_id of the iap_products rows the
    // Parse stand-in seeds.
    public static readonly List<string> productIds = new List<string> { "coins_small", "coins_medium", "coins_large" };

    // Set by a test's own call: the next purchase is paid (then it resets to false).
    public static bool nextPurchasePaid = false;

    // Every purchase asked for, in order; the Parse stand-in credits only those paid.
    public static readonly List<Purchase> purchases = new List<Purchase>();

    private static int s_NextTransaction = 1;

    internal static Purchase Buy(string productId)
    {
        var purchase = new Purchase { productId = productId };
        if (!productIds.Contains(productId))
        {
            purchase.error = "Unknown product " + productId;
        }
        else if (nextPurchasePaid)
        {
            nextPurchasePaid = false;
            purchase.paid = true;
            purchase.transactionId = "stand-in-transaction-" + (s_NextTransaction++);
        }
        else
        {
            purchase.error = "Payment not completed (billing stand-in: unpaid)";
        }
        purchases.Add(purchase);
        Debug.Log("IAP: purchase " + productId + " paid: " + purchase.paid + (purchase.error != null ? " error: " + purchase.error : ""));
        return purchase;
    }
}
