// Stands in for the store behind the Unity player's in-app purchase path (InAppPurchaseManager_UnityPlayer), where
// the editor or desktop player has no platform store. It answers unpaid: a purchase ends not purchased and no
// receipt is issued. The only way to have a purchase paid is MarkNextPurchasePaid, which a test calls; the receipt
// of such a purchase is then confirmed by IsReceiptPaid, for that product only. No key or setting does the same.
// Its product list has the prices set for the store (Prices.txt: product id, price, ISO currency code, a line each).
using System;
using System.Collections.Generic;
using System.IO;

namespace PlayerStoreStandIn
{
    public static class PlayerStore
    {
        static readonly List<string> productsMarkedPaid = new List<string>();
        static readonly Dictionary<string, string> paidReceipts = new Dictionary<string, string>();
        static Dictionary<string, string[]> prices;

        // the product's price and currency code as the store lists them; false for a product the store doesn't sell
        public static bool GetPrice(string productId, out string price, out string currency)
        {
            lock (paidReceipts)
            {
                if (prices == null)
                {
                    prices = new Dictionary<string, string[]>();
                    using (StreamReader reader = new StreamReader(typeof(PlayerStore).Assembly.GetManifestResourceStream("PlayerStore.Prices.txt")))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string[] fields = line.Split('\t');
                            if (fields.Length == 3)
                                prices[fields[0]] = new[] { fields[1], fields[2] };
                        }
                    }
                }
                string[] entry;
                prices.TryGetValue(productId ?? "", out entry);
                price = entry != null ? entry[0] : null;
                currency = entry != null ? entry[1] : null;
                return entry != null;
            }
        }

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
