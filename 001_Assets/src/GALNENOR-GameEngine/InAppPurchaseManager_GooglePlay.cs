/*
 * Connects the game's purchase manager to the Google Play billing plugin. InitWithItems stores the
 * product list, and Update queries the catalog once the plugin is ready. GetAvailableItemData
 * joins each product with the store's description and price. GetNextPurchase walks the owned
 * products: it consumes those the game reports delivered and hands each new order to the delivery
 * path at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region public class InAppPurchaseManager_GooglePlay : InAppPurchaseManager
// In-app purchases through Google Play billing (InAppPurchaseManagerPlaySupport). Owned products go to the game's
// delivery path (inAppPurchase) with Google's purchase data and signature; once delivered they are consumed.
public class InAppPurchaseManager_GooglePlay : InAppPurchaseManager
{
    public override string GetStoreName()
    {
        return "GooglePlay";
    }

    #region private variables
    /// <summary>
    /// Product list given by InitWithItems. It stays null until then, and every lookup treats null
    /// as empty.
    /// </summary>
    InAppPurchaseItemData[] productList = null;
    /// <summary>
    /// Set once the catalog query for the current list has started.
    /// </summary>
    bool catalogQueried = false;
    /// <summary>
    /// Orders already handed out, so that repeated calls don't hand out the same order again while
    /// its delivery is pending.
    /// </summary>
    List<string> sentOrderIds = new List<string>();
    #endregion

    public override void InitWithItems(InAppPurchaseItemData[] itemList)
    {
        DEDebug.Log("InAppPurchaseManager_GooglePlay.InitWithItems(" + itemList.Length + ")");
        productList = itemList;
        // Clears the flag so a new list is queried again on the next Update.
        catalogQueried = false;
    }

    public override void Update()
    {
        InAppPurchaseManagerPlaySupport.Update();

        // the catalog can only be queried once the billing plugin has its first inventory
        if (!catalogQueried && productList != null && InAppPurchaseManagerPlaySupport.IsReady())
        {
            // The plugin is queried by store product ids, in list order.
            string[] productIds = new string[productList.Length];
            for (int i = 0; i < productList.Length; i++)
            {
                productIds[i] = productList[i].itemId;
            }
            InAppPurchaseManagerPlaySupport.StartCatalogQuery(productIds);
            catalogQueried = true;
        }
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

        // A new item is built from the stored one, so the store values below don't change
        // productList.
        InAppPurchaseItemData iapItem = new InAppPurchaseItemData(productList[n]);
        string description = InAppPurchaseManagerPlaySupport.GetProductDescription(iapItem.itemId);
        // The spreadsheet description stays unless the store has one.
        if (description != null)
        {
            iapItem.description = description;
        }
        // Price and currency are always taken from the store, whatever it returns.
        iapItem.price = InAppPurchaseManagerPlaySupport.GetProductPurePrice(iapItem.itemId);
        iapItem.currency = InAppPurchaseManagerPlaySupport.GetProductCurrencyCode(iapItem.itemId);
        return iapItem;
    }

    public override bool RequestPurchase(string itemId)
    {
        return InAppPurchaseManagerPlaySupport.RequestPurchase(itemId, null);
    }

    public override DEObjectData GetNextPurchase(Func<string, bool> hasOrderBeenDelivered)
    {
        // Products are checked in list order, and the first undelivered order not yet handed out
        // is returned.
        for (int i = 0; productList != null && i < productList.Length; i++)
        {
            string productId = productList[i].itemId;
            string purchaseData = InAppPurchaseManagerPlaySupport.GetPurchaseData(productId);
            // Products with no purchase data aren't owned and are skipped.
            if (purchaseData == null || purchaseData.Length == 0)
            {
                continue;
            }

            string orderId = InAppPurchaseManagerPlaySupport.GetOrderId(productId);
            if (hasOrderBeenDelivered(orderId))
            {
                // delivered - consume it so that it can be bought again
                InAppPurchaseManagerPlaySupport.RequestConsumePurchase(productId);
                continue;
            }

            // An order already handed out but not yet delivered is left alone.
            if (sentOrderIds.Contains(orderId))
            {
                continue;
            }
            sentOrderIds.Add(orderId);

            string signature = InAppPurchaseManagerPlaySupport.GetPurchaseSignature(productId);
            // With the InvalidateIAPs pref set to 1, extra text is wrapped around the signature
            // before it is sent.
            if (PlayerPrefs.GetInt("InvalidateIAPs") == 1)
            {
                signature = "rubbish" + signature + "rubbish";
            }

            // The delivery record carries Google's purchase data and signature, not an encoded
            // receipt.
            DEObjectData iapResult = new DEObjectData();
            iapResult.SetString("id", "inAppPurchase");
            iapResult.SetString("store", GetStoreName());
            iapResult.SetString("orderId", orderId);
            iapResult.SetString("productId", productId);
            iapResult.SetString("purchaseData", purchaseData);
            iapResult.SetString("signature", signature);
            return iapResult;
        }
        return null;
    }

    public override int CountPendingTransactions()
    {
        // Counts every owned product, including delivered ones still waiting to be consumed.
        return InAppPurchaseManagerPlaySupport.CountOwnedProducts();
    }

    public override void Shutdown()
    {
        InAppPurchaseManagerPlaySupport.Shutdown();
    }

    public override void Pause()
    {
    }

    public override void Resume()
    {
        // Asks the plugin for a fresh inventory when the game resumes.
        InAppPurchaseManagerPlaySupport.RequestInventoryUpdate();
    }

    public override string GetIAPManagerStatus()
    {
        return base.GetIAPManagerStatus() + "\n" + InAppPurchaseManagerPlaySupport.GetIAPManagerStatus();
    }
}
#endregion
