// Stands in for the store behind the Unity player's in-app purchase path (InAppPurchaseManager_UnityPlayer), where
// the editor or desktop player has no platform store. It answers unpaid: a purchase ends not purchased and no
// receipt is issued. The only way to have a purchase paid is MarkNextPurchasePaid, which a test calls; the receipt
// of such a purchase is then confirmed by IsReceiptPaid, for that product only. No key or setting does the same.
using System;
using System.Collections.Generic;

namespace PlayerStoreStandIn
{
    public static class PlayerStore
    {
        static readonly List<string> productsMarkedPaid = new List<string>();
        static readonly Dictionary<string, string> paidReceipts = new Dictionary<string, string>();

        // for tests: the next purchase of this product ends paid
        public static void MarkNextPurchasePaid(string productId)
        {
            lock (paidReceipts)
                productsMarkedPaid.Add(productId);
        }

        // the receipt of the purchase, or null when it ends not purchased
        public static string Purchase(string productId)
        {
            lock (paidReceipts)
            {
                if (!productsMarkedPaid.Remove(productId))
                    return null;
                string receipt = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                paidReceipts.Add(receipt, productId);
                return receipt;
            }
        }

        public static bool IsReceiptPaid(string receipt, string productId)
        {
            string paidProductId;
            lock (paidReceipts)
                return receipt != null && paidReceipts.TryGetValue(receipt, out paidProductId) && paidProductId == productId;
        }
    }
}
