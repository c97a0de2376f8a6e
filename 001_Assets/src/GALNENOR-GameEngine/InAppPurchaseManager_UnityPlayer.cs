/*
 * Simulates store purchases in the Unity player through PlayerStore. A successful purchase queues
 * its receipt and item id. GetNextPurchase then removes queue entries in purchase order and
 * returns the first that hasn't been delivered. Update, Shutdown, Pause and Resume do nothing,
 * because no store needs polling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayerStoreStandIn;

#region public class InAppPurchaseManager_UnityPlayer : InAppPurchaseManager
// In-app purchases in the Unity player (editor / desktop), which has no platform store: purchases go to PlayerStore.
// A purchase that ends paid leaves a receipt, which GetNextPurchase hands to the game's delivery path (inAppPurchase).
public class InAppPurchaseManager_UnityPlayer : InAppPurchaseManager
{
    public override string GetStoreName()
    {
        return "UnityPlayer";
    }

    #region private variables
    InAppPurchaseItemData[] productList = null;
    /// <summary>
    /// Receipts from successful purchases, oldest first.
    /// </summary>
    List<string> pendingReceipts = new List<string>();
    /// <summary>
    /// Item ids parallel to pendingReceipts. The same index belongs to the same purchase, so both
    /// lists are always added to and removed from together.
    /// </summary>
    List<string> pendingReceiptItemIds = new List<string>();
    #endregion

    public override void InitWithItems(InAppPurchaseItemData[] itemList)
    {
        DEDebug.Log("InAppPurchaseManager_UnityPlayer.InitWithItems(" + itemList.Length + ")");
        productList = itemList;
    }

    public override int GetAvailableItemCount()
    {
        return productList != null ? productList.Length : 0;
    }

    public override InAppPurchaseItemData GetAvailableItemData(int n)
    {
        if (n < 0 || productList == null || n >= productList.Length)
        {
            return null;
        }
        InAppPurchaseItemData iapItem = new InAppPurchaseItemData(productList[n]);
        // Price and currency come from PlayerStore and overwrite those copied from the list entry.
        PlayerStore.GetPrice(iapItem.itemId, out iapItem.price, out iapItem.currency);
        return iapItem;
    }

    public override bool RequestPurchase(string itemId)
    {
        string receipt = PlayerStore.Purchase(itemId);
        // A null receipt means the purchase failed, and nothing is queued.
        if (receipt == null)
        {
            DEDebug.LogWarning("Purchase wasn't successful.");
            return false;
        }

        pendingReceipts.Add(receipt);
        pendingReceiptItemIds.Add(itemId);
        return true;
    }

    public override DEObjectData GetNextPurchase(Func<string, bool> hasOrderBeenDelivered)
    {
        // Each entry leaves the queue before it is checked, so a delivered one is dropped and a
        // returned one is never returned again.
        while (pendingReceipts.Count > 0)
        {
            string receipt = pendingReceipts[0];
            string itemId = pendingReceiptItemIds[0];
            pendingReceipts.RemoveAt(0);
            pendingReceiptItemIds.RemoveAt(0);

            // Prefixing gives order ids distinct from other stores. A receipt r gives the order id
            // UP_r.
            string orderId = "UP_" + receipt;
            if (hasOrderBeenDelivered(orderId))
            {
                DEDebug.LogError("Order has been already delivered. Removing from list: " + orderId);
                continue;
            }

            // With the InvalidateIAPs pref set to 1, extra text is wrapped around the receipt
            // before encoding.
            if (PlayerPrefs.GetInt("InvalidateIAPs") == 1)
            {
                receipt = "rubbish" + receipt + "rubbish";
            }

            DEObjectData iapResult = new DEObjectData();
            iapResult.SetString("id", "inAppPurchase");
            iapResult.SetString("store", GetStoreName());
            iapResult.SetString("orderId", orderId);
            iapResult.SetString("productId", itemId);
            // The receipt is sent as UTF-16 bytes, which is what Encoding.Unicode produces.
            iapResult.SetBytes("encodedReceiptData", System.Text.Encoding.Unicode.GetBytes(receipt));
            return iapResult;
        }
        return null;
    }

    public override int CountPendingTransactions()
    {
        // Counts only receipts still queued, not those already returned.
        return pendingReceipts.Count;
    }

    #region class impl.
    public override void Update()
    {
    }

    public override void Shutdown()
    {
    }

    public override void Pause()
    {
    }

    public override void Resume()
    {
    }
    #endregion
}
#endregion
