/*
 * Gives the game one in-app purchase interface across several stores. Get chooses one concrete
 * manager per platform and store flags and caches it statically. Callers then pass their catalogue
 * to InitWithItems and poll GetNextPurchase with a callback that reports already-delivered orders.
 * Each poll yields at most one purchase message as a DEObjectData. InAppPurchaseManagerPlaySupport
 * wraps a single Android Java billing object; a countdown of inventory refreshes keeps IsReady
 * false after startup and after each purchase or consume. The Amazon manager tracks unanswered
 * request ids and a queue of receipts that its asynchronous listeners fill. The CafeBazaar manager
 * returns empty or fixed values from every member.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public class InAppPurchaseItemData
{
	// NOTE IF YOU CHANGE THIS CLASS - MAKE SURE YOU CHANGE THE COPY THING TOO
	public InAppPurchaseItemData() { }
	/// <summary>
	/// Copies field by field. Strings are immutable, so sharing them leaves the two objects
	/// independent.
	/// </summary>
	public InAppPurchaseItemData(InAppPurchaseItemData other)
	{
		itemId = other.itemId;
		title = other.title;
		description = other.description;
		price = other.price;
		currency = other.currency;
		consumable = other.consumable;
	}
	public InAppPurchaseItemData(string itemId, string title, string description, string price, string currency, bool consumable)
	{
		this.itemId = itemId;
		this.title = title;
		this.description = description;
		this.price = price;
		this.currency = currency;
		this.consumable = consumable;
	}

	public override string ToString()
	{
		// this method is useful for debugging
		string strResult =
			"itemId=" + itemId +
			" title=" + title +
			" description=" + description +
			" price=" + price +
			" currency=" + currency +
			" consumable=" + (consumable ? "yes" : "no");
		return strResult;
	}

	/// <summary>
	/// Used as the lookup key by GetAvailableItemData(string) and as the SKU sent by the Amazon
	/// manager.
	/// </summary>
	public string itemId;

	public string title;

	public string description;

	// the duplicated pure number price ****NOT LOCALIZED****
	public string price;

	// the ISO 4217 currency code for the item's price. For example, if price is specified in British pounds sterling, priceCurrencyCode is "GBP".
	public string currency;

	/// <summary>
	/// The Amazon manager sets this to true for every matched product, whatever the caller
	/// supplied.
	/// </summary>
	public bool consumable;
}

public abstract class InAppPurchaseManager
{
    /// <summary>
    /// Picks the manager lazily on the first call and returns the same instance afterwards, so
    /// store flags read later have no effect. On Android the Amazon flag is checked first, then
    /// CafeBazaar, and Google Play is the fallback. Any other platform gets the UnityPlayer
    /// placeholder.
    /// </summary>
    public static InAppPurchaseManager Get()
    {
        if (s_InAppPurchase != null)
            return s_InAppPurchase;

        if (Application.platform == RuntimePlatform.Android)
        {
            if (Game.isAmazonStoreVersion)
            {
                // Amazon
                s_InAppPurchase = new InAppPurchaseManager_Amazon();
                DEDebug.Log("Android Amazon In-App Purchase instantiated");
            }
            else if (Game.isCafeBazaarVersion)
            {
                // CafeBazaar
                s_InAppPurchase = new InAppPurchaseManager_CafeBazaar();
                DEDebug.Log("Cafe Bazaar In-App Purchase system instantiated");
            }
            else
            {
                // Google
                s_InAppPurchase = new InAppPurchaseManager_GooglePlay();
                DEDebug.Log("Android Google In-App Purchase instantiated");
            }
        }

        if (s_InAppPurchase == null)
        {
            Middleware.Log("s_InAppPurchase == null - Unity player (Placeholder) In-App Purchase instantiated");
            s_InAppPurchase = new InAppPurchaseManager_UnityPlayer();
        }

        return s_InAppPurchase;
    }
    public abstract void InitWithItems(InAppPurchaseItemData[] itemIdList);

    public abstract int GetAvailableItemCount();

    public abstract InAppPurchaseItemData GetAvailableItemData(int n);

    /// <summary>
    /// Linear, case-sensitive search through the int overload. It returns null when nothing
    /// matches. For Amazon the result is a fresh copy, so edits to it do not reach the stored list.
    /// </summary>
    public InAppPurchaseItemData GetAvailableItemData(string id)
    {
        for (int itemIndex = 0; itemIndex < GetAvailableItemCount(); itemIndex++)
        {
            InAppPurchaseItemData iapData = GetAvailableItemData(itemIndex);
            if (iapData.itemId == id)
                return iapData;
        }
        return null;
    }

    public abstract bool RequestPurchase(string itemId);

    // there isnt a Android/Play services init - because we cant guarantee it will be called from the main thread
    public abstract void Update();

    public abstract void Shutdown();

    #region Update methods from Play_Services
    public abstract void Pause();

    public abstract void Resume();
    #endregion

    public abstract int CountPendingTransactions();

    /// <summary>
    /// By default the manager counts as busy while any transaction is pending; Amazon widens this
    /// to include unanswered requests.
    /// </summary>
    public virtual bool IsBusy()
    {
        return CountPendingTransactions() > 0;
    }

    public abstract string GetStoreName();


    /// <summary>
    /// PlayerPrefs key for a running counter that numbers the locally built order ids.
    /// </summary>
    private const string playerPrefsIAPCountKey = "WP8TotalOrders";
    /// <summary>
    /// Uses the persisted "total_receipts_processed" count as a cursor into the stored receipts and
    /// emits at most one message per call. For example, with 2 processed and 3 stored, receipt 2 is
    /// sent as "local_order_N", and then both counters go up by one. It returns null once the
    /// cursor catches up. Because the base CountStoredReceipts returns 0, this path only yields
    /// messages when a subclass overrides the stored-receipt methods. hasOrderBeenDelivered is not
    /// consulted here.
    /// </summary>
    public virtual DEObjectData GetNextPurchase(Func<string, bool> hasOrderBeenDelivered)
    {
        // check if we need to send something to the server first
        int count = PlayerPrefs.GetInt("total_receipts_processed", 0);
        if (count < CountStoredReceipts())
        {
            string base64EncodedReceipt = GetStoredReceiptBase64EncodedData(count);
            string itemId = GetStoredReceiptItemId(count);

            // Null receipt data or item id become empty strings, so the message is always built
            // with both fields.
            if (base64EncodedReceipt == null) base64EncodedReceipt = string.Empty;
            if (itemId == null) itemId = string.Empty;

            // THIS INT CAN BE CHANGED TO RENDER THE SERVER ORDERS INVALID
            if (PlayerPrefs.GetInt("InvalidateIAPs") == 1)
            {
                base64EncodedReceipt = "rubbish" + base64EncodedReceipt + "rubbish";
            }

            DEObjectData iapResult = new DEObjectData();
            iapResult.SetString("id", "inAppPurchase");
            iapResult.SetString("store", GetStoreName());
            iapResult.SetString("orderId", "local_order_" + PlayerPrefs.GetInt(playerPrefsIAPCountKey, 0));
            iapResult.SetString("productId", itemId);

            // Encoding.Unicode is UTF-16 little-endian, so each character becomes two bytes, and a
            // receiver must decode it as UTF-16 to get the text back.
            byte[] arr = System.Text.Encoding.Unicode.GetBytes(base64EncodedReceipt);

            iapResult.SetBytes("encodedReceiptData", arr);

            // Both counters move on before returning, so each call consumes one receipt and the
            // next call looks at the following index.
            PlayerPrefs.SetInt(playerPrefsIAPCountKey, PlayerPrefs.GetInt(playerPrefsIAPCountKey, 0) + 1);
            PlayerPrefs.SetInt("total_receipts_processed", PlayerPrefs.GetInt("total_receipts_processed", 0) + 1);

            return iapResult;
        }
        return null; // no valid receipt found
    }

    // receiptIndex >= 0 && receiptIndex < CountStoredReceipts()
    protected virtual string GetStoredReceiptBase64EncodedData(int receiptIndex)
    { return null; }

    // receiptIndex >= 0 && receiptIndex < CountStoredReceipts()
    protected virtual string GetStoredReceiptItemId(int receiptIndex)
    { return null; }

    /// <summary>
    /// Together with the two methods above, this defines the stored-receipt contract read by the
    /// base GetNextPurchase.
    /// </summary>
    protected virtual int CountStoredReceipts()
    { return 0; }

    /// <summary>
    /// Shared singleton filled by Get.
    /// </summary>
    private static InAppPurchaseManager s_InAppPurchase = null;

    public virtual string GetIAPManagerStatus()
    {
        if (CountPendingTransactions() > 0)
            return "Pending transactions: " + CountPendingTransactions();
        return "OK";
    }
}

public static class InAppPurchaseManagerPlaySupport
{
    #region getters
    // must be in init state first
    private static bool isInitialised
    {
        get
        {
            if (inAppPlugin == null)
            {
                Debug.LogError("InAppPuchaseManager2 was not properly initialised.");
                return false;
            }
            return true;
        }
    }
    #endregion

    #region streams
    /// <summary>
    /// Returns true without doing anything off Android or on a device model that mentions "amazon".
    /// It returns false if the plugin already exists or the key is empty. Otherwise it builds the
    /// Java plugin around Unity's current activity and passes it the key. Shutdown must run before
    /// Init can succeed a second time.
    /// </summary>
    public static bool Init(string publicKey)
    {
        if (Application.platform != RuntimePlatform.Android)
            return true;

        if (inAppPlugin != null)
        {
            Debug.LogError("AndroidInAppPuchaseManager2 Already initialised.");
            return false;
        }

        if (publicKey == null || publicKey.Length == 0)
        {
            Debug.LogError("Invalid android public key.");
            return false;
        }

        // Amazon version of the game should not contain Android in-app logic
        if (SystemInfo.deviceModel != null && SystemInfo.deviceModel.ToLower().Contains("amazon"))
        {
            Debug.Log("Skipping initialisation");
            return true;
        }

        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        const string packageName = "com.priralin.androidBillingV3";
        string pluginClassName = packageName + ".Plugin";

        inAppPlugin = new AndroidJavaObject(pluginClassName, activity);
        if (inAppPlugin != null)
        {
            inAppPlugin.Call("Init", publicKey);
            return true;
        }
        else
        {
            Debug.LogError("Unable to create billing class!");
            return false;
        }
    }

    /// <summary>
    /// Number of inventory refreshes still to issue. IsReady stays false until it reaches 0.
    /// </summary>
    static int needsInventoryUpdate = 3;
    /// <summary>
    /// Starting above 0.15 lets the first refresh fire on the first frame the plugin reports ready.
    /// </summary>
    static float inventoryUpdateTimer = 1.0f;
    /// <summary>
    /// Each frame while refreshes remain, elapsed time accumulates. Once it passes 0.15 seconds and
    /// the Java side is ready, one refresh is sent, the count drops and the timer restarts.
    /// Starting from 3, three refreshes go out: the first as soon as the plugin is ready, the
    /// others at least 0.15 seconds apart.
    /// </summary>
    public static void Update()
    {
        if (Application.platform != RuntimePlatform.Android)
            return;

        if (needsInventoryUpdate > 0)
        {
            inventoryUpdateTimer += Time.deltaTime;
            if (inventoryUpdateTimer > 0.15f)
            {
                // this was added to (overclocked?) deviuces since this function was called too soon (RequestInventoryUpdate call Android crash)
                if (inAppPlugin != null && inAppPlugin.Call<bool>("IsReady"))
                {
                    RequestInventoryUpdate();
                    needsInventoryUpdate--;
                    inventoryUpdateTimer = 0.0f;
                }
            }
        }
    }

    public static void Shutdown()
    {
        if (Application.platform != RuntimePlatform.Android)
            return;

        if (isInitialised && inAppPlugin != null)
        {
            inAppPlugin.Call("Shutdown");
            // Dropping the reference lets Init create a new plugin later.
            inAppPlugin = null;
        }
    }
    #endregion

    #region specializations
    public static void StartCatalogQuery(string[] productIdList)
    {
        if (Application.platform != RuntimePlatform.Android)
            return;

        // Because IsReady requires the refresh countdown to be finished, a catalogue query cannot
        // start until the startup refreshes have been issued.
        if (!IsReady())
        {
            Debug.LogError("StartCatalogQuery - manager is not ready.");
            return;
        }

        if (!isInitialised)
            return;

        if (productIdList == null || productIdList.Length == 0)
            return; // nothing to query

        // Joins the ids with ';', so ["a","b","c"] becomes "a;b;c".
        string queryString = null;
        for (int i = 0; i < productIdList.Length; i++)
        {
            if (queryString == null)
                queryString = productIdList[i];
            else
                queryString += ";" + productIdList[i];
        }

        if (inAppPlugin != null)
        {
            inAppPlugin.Call("StartCatalogQuery", queryString);
        }
    }

    public static string GetProductDescription(string productId)
    {
        if (isInitialised)
        {
            if (productId != null && productId.Length > 0)
            {
                if (inAppPlugin != null)
                    return inAppPlugin.Call<string>("GetProductDescription", productId);
            }
        }

        return null;
    }

    public static string GetProductPurePrice(string productId)
    {
        // Warning! The price string returned by Google play services is formatted to the locale of the current device.
        // This method strips everything before the first numeral and returns the rest.
        if (isInitialised && productId != null && productId.Length > 0)
        {
            if (inAppPlugin != null)
            {
                string strOriginalPrice = inAppPlugin.Call<string>("GetProductPrice", productId);
                if (strOriginalPrice != null)
                {
                    // you cannot be guarenteed to see a currency code such as USD/Euro etc in this string. e.g. in Denmark the string is "9,99kr." (no currency code or symbol). Use GetProductCurrencyCode for the ISO4217 three character currency code instead.

                    int firstIndex = 0;
                    // Advances to the first character Char.IsNumber accepts. For "$4.99" that
                    // gives "4.99", while trailing text survives, so "9,99kr." stays "9,99kr.". A
                    // string with no digit yields an empty string.
                    for (; firstIndex < strOriginalPrice.Length; firstIndex++)
                    {
                        if (Char.IsNumber(strOriginalPrice[firstIndex]))
                        {
                            break;
                        }
                    }

                    string strPureNumber = strOriginalPrice.Substring(firstIndex, strOriginalPrice.Length - firstIndex);
                    return strPureNumber;
                }
            }
        }
        // Sentinel string returned whenever the price cannot be read.
        return "*iap_error*";
    }

    public static string GetProductCurrencyCode(string productId)
    {
        if (isInitialised && productId != null && productId.Length > 0)
        {
            if (inAppPlugin != null)
                return inAppPlugin.Call<string>("GetPriceCurrencyCode", productId);
        }
        return "*iap_error*";
    }

    /// <summary>
    /// Returns true once the request has been handed to the Java side. The purchase outcome itself
    /// arrives later through inventory data. Re-arming the countdown makes IsReady false until
    /// three fresh refreshes have gone out.
    /// </summary>
    public static bool RequestPurchase(string itemId, string developerPayload)
    {
        if (!IsReady())
        {
            Debug.LogError("RequestPurchase - manager is not ready.");
            return false;
        }

        if (!isInitialised)
        {
            Debug.LogError("Not initialised");
            return false;
        }

        if (itemId == null || itemId.Length == 0)
        {
            Debug.LogError("Invalid itemId");
            return false;
        }

        if (developerPayload == null)
            developerPayload = string.Empty;

        if (inAppPlugin != null)
        {
            string[] javaStrings = new string[] { itemId, developerPayload };
            // Casting to object[] makes Call treat the array as its argument list, so Java
            // receives two string arguments rather than one array.
            inAppPlugin.Call("RequestPurchase", (object[])javaStrings);
        }

        needsInventoryUpdate = 3;
        inventoryUpdateTimer = 1.0f;

        return true;
    }

    /// <summary>
    /// Skips the IsReady check, which lets Update call it while the countdown is still running.
    /// </summary>
    public static void RequestInventoryUpdate()
    {
        if (isInitialised)
        {
            if (inAppPlugin != null)
                inAppPlugin.Call("RequestInventoryUpdate");
        }
    }


    public static string GetPurchaseData(string itemId)
    {
        if (isInitialised && itemId != null && itemId.Length > 0)
        {
            if (inAppPlugin != null)
                return inAppPlugin.Call<string>("GetPurchaseData", itemId);
        }

        return null;
    }

    public static string GetPurchaseSignature(string itemId)
    {
        if (isInitialised && itemId != null && itemId.Length > 0)
        {
            if (inAppPlugin != null)
                return inAppPlugin.Call<string>("GetPurchaseSignature", itemId);
        }

        return null;
    }
    public static string GetOrderId(string itemId)
    {
        if (isInitialised && itemId != null && itemId.Length > 0)
        {
            if (inAppPlugin != null)
                return inAppPlugin.Call<string>("GetOrderId", itemId);
        }

        return null;
    }

    public static bool RequestConsumePurchase(string itemId)
    {
        if (!IsReady())
        {
            Debug.LogError("RequestConsumePurchase - manager is not ready.");
            return false;
        }

        if (isInitialised && itemId != null && itemId.Length > 0)
        {
            if (inAppPlugin != null)
            {
                // Like a purchase, a consume re-arms the three-refresh countdown.
                inAppPlugin.Call("RequestConsumePurchase", itemId);
                needsInventoryUpdate = 3;
                inventoryUpdateTimer = 1.0f;
                return true;
            }
        }

        return false;
    }

    public static int CountOwnedProducts()
    {
        // Reads the plugin directly without isInitialised, so nothing is logged when it is
        // missing, and the count is 0.
        return inAppPlugin != null ? inAppPlugin.Call<int>("CountOwnedItems") : 0;
    }
    #endregion

    #region specializations for DEsdk

    public static bool IsReady()
    {
        // Each call crosses into Java, and the countdown check comes first, so no Java call is
        // made while refreshes remain.
        return needsInventoryUpdate == 0 && inAppPlugin != null && inAppPlugin.Call<bool>("IsReady");
    }

    #endregion

    #region debug properties
    public static string GetIAPManagerStatus()
    {
        string strResult = "needsInventoryUpdate=" + needsInventoryUpdate + "\n";
        if (inAppPlugin != null)
        {
            string strInAppPuchaseManager2Status = inAppPlugin.Call<string>("getStatusString");
            if (strInAppPuchaseManager2Status != null && strInAppPuchaseManager2Status.Length > 0)
            {
                strResult += strInAppPuchaseManager2Status + "\n";
            }
        }
        return strResult;
    }
    #endregion member data
    static AndroidJavaObject inAppPlugin;
}

#region public class InAppPurchaseManager_Amazon : InAppPurchaseManager
public class InAppPurchaseManager_Amazon : InAppPurchaseManager
{
    #region public override string GetStoreName()
    public override string GetStoreName()
    {

        return "Amazon";
    }
    #endregion

    /// <summary>
    /// Busy while any request is unanswered or any receipt is waiting to be handed out. Each busy
    /// result is logged.
    /// </summary>
    public override bool IsBusy()
    {
        bool b = currentRequests.Count > 0 || pendingReceipts.Count > 0;
        if (b)
        {
            DEDebug.Log("IsBusy() == true - currentRequests.Count=" + currentRequests.Count + " currentPurchaseUpdatesResponse=" + pendingReceipts.Count);
        }
        return b;
    }

    #region private variables
    /// <summary>
    /// Holds the caller's array itself, so the response handlers write currency, price and
    /// consumable straight into the caller's objects.
    /// </summary>
    InAppPurchaseItemData[] productList = null;
    com.amazon.device.iap.cpt.IAmazonIapV2 iapService = null;
    /// <summary>
    /// The last user and marketplace seen; each purchase or updates response overwrites them, and
    /// they are used to build order ids.
    /// </summary>
    string userId = null;
    string marketPlace = null;
    /// <summary>
    /// Ids of requests sent to the store and not yet answered.
    /// </summary>
    List<string> currentRequests = new List<string>();
    /// <summary>
    /// FIFO of receipts received from the store but not yet returned by GetNextPurchase.
    /// </summary>
    List<com.amazon.device.iap.cpt.PurchaseReceipt> pendingReceipts = new List<com.amazon.device.iap.cpt.PurchaseReceipt>();
    #endregion

    /// <summary>Initialize the InAppPurchaseManager with the basic object ids and titles of the collection of items that the UI will offer the player to buy.</summary>    
    public override void InitWithItems(InAppPurchaseItemData[] itemList)
    {
        DEDebug.Log("InAppPurchaseManager_Amazon.InitWithItems(" + itemList.Length + ")");

        productList = itemList;

        if (productList == null || productList.Length == 0)
        {
            // none - do not fail
            // any item ids we do not know about should only ever be generated LOCALLY
            // item ids should never be generated from the server for transactions without us knowing
            Debug.LogError("Initialised item list is invalid!");
        }

        iapService = com.amazon.device.iap.cpt.AmazonIapV2Impl.Instance;
        if (iapService == null)
        {
            DEDebug.LogError("Unable to get amazon iap service");
            return;
        }

        iapService.AddGetUserDataResponseListener(GetUserDataEventHandler);
        iapService.AddGetProductDataResponseListener(GetProductDataEventHandler);
        iapService.AddPurchaseResponseListener(PurchaseResponseHandler);
        iapService.AddGetPurchaseUpdatesResponseListener(PurchaseUpdatesResponseHandler);

        string requestId;

        requestId = iapService.GetUserData().RequestId;
        currentRequests.Add(requestId);

        // Specify a list of SKUs(maximum of 100) and send a request to retrieve item data.
        com.amazon.device.iap.cpt.SkusInput skusInput = new com.amazon.device.iap.cpt.SkusInput();
        System.Collections.Generic.List<string> skus = new System.Collections.Generic.List<string>();
        for (int i = 0; i < productList.Length; i++)
        {
            skus.Add(productList[i].itemId);
        }
        skusInput.Skus = skus;
        requestId = iapService.GetProductData(skusInput).RequestId;
        currentRequests.Add(requestId);

        RequestPurchaseUpdates(false);
    }

    #region GetUserDataEventHandler
    void GetUserDataEventHandler(com.amazon.device.iap.cpt.GetUserDataResponse args)
    {
        DEDebug.Log("InAppPurchaseManager_Amazon.GetUserDataEventHandler(" + args + ")");
        if (args == null)
        {
            DEDebug.LogError("Invalid args!");
            currentRequests.Clear();
            return;
        }

        // List.Remove drops only the first copy, so it loops until the id is gone.
        while (currentRequests.Contains(args.RequestId))
        {
            currentRequests.Remove(args.RequestId);
        }

        // The marketplace country code is mapped to a currency. An unrecognised code falls back to
        // "EUR", and missing marketplace data falls back to "USD". The result is then applied to
        // every product.
        string strCurrency = null;
        if (args.AmazonUserData != null && args.AmazonUserData.Marketplace != null)
        {
            strCurrency = DECurrencySymbols.ResolveCurrencyFromTwoLetterCountryCode(args.AmazonUserData.Marketplace);
            if (strCurrency == null)
            {
                strCurrency = "EUR";
            }
        }
        else
        {
            DEDebug.LogError("Invalid Marketplace data!");
            strCurrency = "USD";
        }

        for (int i = 0; productList != null && i < productList.Length; i++)
        {
            if (productList[i] != null)
            {
                productList[i].currency = strCurrency;
            }
        }
    }
    #endregion

    #region GetProductDataEventHandler
    /// <summary>
    /// For each item found in the store's map, it marks the item consumable and keeps only digits,
    /// commas and dots from the price. Items missing from the map keep their earlier values. A null
    /// response clears every tracked request, so IsBusy cannot stay stuck.
    /// </summary>
    void GetProductDataEventHandler(com.amazon.device.iap.cpt.GetProductDataResponse args)
    {
        DEDebug.Log("InAppPurchaseManager_Amazon.GetProductDataEventHandler(" + args + ")");
        if (args == null)
        {
            DEDebug.LogError("args is null!");
            currentRequests.Clear();
            return;
        }

        while (currentRequests.Contains(args.RequestId))
        {
            currentRequests.Remove(args.RequestId);
        }

        System.Collections.Generic.Dictionary<string, com.amazon.device.iap.cpt.ProductData> productDataMap = args.ProductDataMap;

        for (int i = 0; i < productList.Length; i++)
        {
            string skuKey = productList[i].itemId;
            if (skuKey != null && productDataMap.ContainsKey(skuKey))
            {

                productList[i].consumable = true;

                string validChars = "0123456789,.";

                string strResult = productDataMap[skuKey].Price;
                // Replace removes every copy of the rejected character at once, and j-- re-checks
                // the same index, which now holds the next character. "$1.99" becomes "1.99" and
                // "1,99 €" becomes "1,99".
                for (int j = 0; j < strResult.Length; j++)
                {
                    if (validChars.IndexOf(strResult[j]) == -1)
                    {
                        strResult = strResult.Replace(strResult[j] + "", "");
                        j--;
                    }
                }
                productList[i].price = strResult;
            }
        }
    }
    #endregion

    #region public override int GetAvailableItemCount()
    public override int GetAvailableItemCount()
    {
        return productList != null ? productList.Length : 0;
    }
    #endregion

    #region  GetAvailableItemData(int n)
    /// <summary>
    /// Builds a new copy with consumable forced true, so changes made by the caller do not affect
    /// productList.
    /// </summary>
    public override InAppPurchaseItemData GetAvailableItemData(int n)
    {
        DEDebug.Log("InAppPurchaseManager_Amazon.GetAvailableItemData(" + n + ")");
        if (n < 0 || productList == null || n >= productList.Length)
        {
            return null;
        }

        InAppPurchaseItemData iapItem = new InAppPurchaseItemData();
        iapItem.consumable = true;
        iapItem.currency = productList[n].currency;
        iapItem.description = productList[n].description;
        iapItem.itemId = productList[n].itemId;
        iapItem.price = productList[n].price;
        iapItem.title = productList[n].title;
        return iapItem;
    }
    #endregion

    /// <summary>
    /// The true result only means the service exists. While busy, no purchase is sent and no
    /// request is tracked.
    /// </summary>
    public override bool RequestPurchase(string productId)
    {
        if (iapService == null)
        {
            DEDebug.LogError("RequestPurchase - iapService is null. Was InitWithItems called?");
            return false;
        }

        if (!IsBusy())
        {
            com.amazon.device.iap.cpt.SkuInput skuInput = new com.amazon.device.iap.cpt.SkuInput();
            skuInput.Sku = productId;
            com.amazon.device.iap.cpt.RequestOutput ro = iapService.Purchase(skuInput);
            currentRequests.Add(ro.RequestId);
        }
        return true;
    }

    public void PurchaseResponseHandler(com.amazon.device.iap.cpt.PurchaseResponse args)
    {
        DEDebug.Log("InAppPurchaseManager_Amazon.PurchaseResponseHandler(" + args + ")");

        if (args == null)
        {
            DEDebug.LogErrorWithStackTrace("args is null!");
            currentRequests.Clear();
            return;
        }

        while (currentRequests.Contains(args.RequestId))
        {
            currentRequests.Remove(args.RequestId);
        }

        // A result other than "SUCCESSFUL" is dropped after clearing its request id, so no receipt
        // is queued for it.
        if (args.Status != "SUCCESSFUL")
        {
            DEDebug.LogWarning("Purchase wasn't successful.");
            return;
        }

        userId = args.AmazonUserData.UserId;
        marketPlace = args.AmazonUserData.Marketplace;
        com.amazon.device.iap.cpt.PurchaseReceipt receipt = args.PurchaseReceipt;
        if (receipt != null)
        {
            pendingReceipts.Add(receipt);
        }
    }

    #region  PurchaseUpdatesResponseHandler
    /// <summary>
    /// Sends the reset flag through unchanged and tracks the request id, keeping IsBusy true until
    /// the updates arrive.
    /// </summary>
    void RequestPurchaseUpdates(bool reset)
    {
        DEDebug.Log("InAppPurchaseManager_Amazon.RequestPurchaseUpdates(" + reset + ")");
        if (iapService == null)
        {
            DEDebug.LogError("RequestPurchaseUpdates - iapService is null. Was InitWithItems called?");
            return;
        }

        com.amazon.device.iap.cpt.ResetInput resetInput = new com.amazon.device.iap.cpt.ResetInput();
        resetInput.Reset = reset;
        com.amazon.device.iap.cpt.RequestOutput ro = iapService.GetPurchaseUpdates(resetInput);
        currentRequests.Add(ro.RequestId);
    }

    void PurchaseUpdatesResponseHandler(com.amazon.device.iap.cpt.GetPurchaseUpdatesResponse args)
    {
        DEDebug.Log("InAppPurchaseManager_Amazon.PurchaseUpdatesResponseHandler(" + args + ")");
        if (args == null)
        {
            DEDebug.LogErrorWithStackTrace("args is null!");
            currentRequests.Clear();
            return;
        }

        while (currentRequests.Contains(args.RequestId))
        {
            currentRequests.Remove(args.RequestId);
        }

        System.Collections.Generic.List<com.amazon.device.iap.cpt.PurchaseReceipt> receipts = args.Receipts;

        // Moves the receipts over in their original order and empties the response's list.
        while (receipts.Count > 0)
        {
            pendingReceipts.Add(receipts[0]);
            receipts.RemoveAt(0);
        }

        userId = args.AmazonUserData.UserId;
        marketPlace = args.AmazonUserData.Marketplace;
    }
    #endregion

    public override int CountPendingTransactions()
    {
        // Counts only queued receipts; IsBusy also counts unanswered requests.
        return pendingReceipts.Count;
    }

    public override void Resume()
    {
        // Skipping the request while busy avoids sending another updates query while one is still
        // outstanding.
        if (!IsBusy())
        {
            // note it cant/doesnt matter if we called GetUserData as well - this request looks like it will become the last request to clear the currentRequests buffer
            RequestPurchaseUpdates(false);
        }
    }

    /// <summary>
    /// Works from the front of the queue. Receipts already delivered are reported to the store as
    /// fulfilled and dropped. The first undelivered one is turned into a message, removed and
    /// returned. It returns null when the queue empties without finding one. The order id combines
    /// the last-seen userId with the receipt id.
    /// </summary>
    public override DEObjectData GetNextPurchase(Func<string, bool> hasOrderBeenDelivered)
    {
        if (iapService == null)
        {
            DEDebug.LogError("GetNextPurchase - iapService is null. Was InitWithItems called?");
            return null;
        }

        if (hasOrderBeenDelivered == null)
        {
            DEDebug.LogError("hasOrderBeenDelivered == null!!!!");
            return null;
        }

        DEObjectData asyncUpdate = null;

        while (pendingReceipts.Count > 0)
        {
            string orderId = InAppPurchaseValidatorBase.CreateAmazonOrderId(userId, pendingReceipts[0].ReceiptId);

            if (hasOrderBeenDelivered(orderId))
            {
                // cool - transaction has already been completed. Tell amazon we got this though because it will just keep coming through.
                var notifyInput = new com.amazon.device.iap.cpt.NotifyFulfillmentInput();
                notifyInput.ReceiptId = pendingReceipts[0].ReceiptId;
                notifyInput.FulfillmentResult = "FULFILLED";
                iapService.NotifyFulfillment(notifyInput);

                DEDebug.LogError("Order has been already delivered. Removing from list: " + orderId);

                // remove it from the list because we dont need it anymore
                pendingReceipts.RemoveAt(0);
                continue;
            }


            asyncUpdate = new DEObjectData();
            asyncUpdate.SetString("id", "inAppPurchase"); // obsolete - i would have liked to rename the outer obj to this rather than including this as a member
            asyncUpdate.SetString("store", GetStoreName());

            asyncUpdate.SetString("orderId", orderId);

            asyncUpdate.SetString("productId", pendingReceipts[0].Sku);

            asyncUpdate.SetString("userId", userId);
            asyncUpdate.SetString("marketPlace", marketPlace);
            if (PlayerPrefs.GetInt("InvalidateIAPs") == 1)
            {
                // With the InvalidateIAPs preference set to 1, the real receipt id is replaced
                // with a random marker.
                asyncUpdate.SetString("receiptId", "INVALID_IAP_" + UnityEngine.Random.value);
            }
            else
            {
                asyncUpdate.SetString("receiptId", pendingReceipts[0].ReceiptId);
            }

            asyncUpdate.SetLong("cancelDate", pendingReceipts[0].CancelDate);
            asyncUpdate.SetLong("purchaseDate", pendingReceipts[0].PurchaseDate);
            DEDebug.Log("Amazon purchase message." +
                "  store=" + asyncUpdate.GetString("store") +
                " orderId=" + asyncUpdate.GetString("orderId") +
                " productId=" + asyncUpdate.GetString("productId") +
                " userId=" + asyncUpdate.GetString("userId") +
                " marketPlace=" + asyncUpdate.GetString("marketPlace") +
                " receiptId=" + asyncUpdate.GetString("receiptId") +
                " cancelDate=" + asyncUpdate.GetLong("cancelDate") +
                " purchaseDate=" + asyncUpdate.GetLong("purchaseDate")
            );
            // Removing the receipt before returning means each one is handed out at most once per
            // queueing.
            pendingReceipts.RemoveAt(0);
            break;
        }
        return asyncUpdate;
    }

    #region class impl.
    public override void Update()
    {
    }

    public override void Shutdown()
    {
    }
    #endregion

    public override void Pause()
    {
    }

    protected override string GetStoredReceiptBase64EncodedData(int receiptIndex)
    {
        return null; // iap android plugin does not do caching yet
    }

    protected override string GetStoredReceiptItemId(int receiptIndex)
    {
        return null; // iap android plugin does not do caching yet
    }

    /// <summary>
    /// With no stored receipts reported, the base PlayerPrefs receipt path can never produce a
    /// message for this store.
    /// </summary>
    protected override int CountStoredReceipts()
    {
        return 0; // iap android plugin does not do caching yet
    }
}
#endregion

#region public class InAppPurchaseManager_CafeBazaar : InAppPurchaseManager
public class InAppPurchaseManager_CafeBazaar : InAppPurchaseManager
{
    public override void Update()
    {
    }

    public override void InitWithItems(InAppPurchaseItemData[] itemList)
    {
    }

    bool IsAvailable()
    {
        return true;//cafebazaar always available on these days in iran
    }

    /// <summary>
    /// Returns true without contacting any store, and GetNextPurchase always returns null, so no
    /// purchase ever comes through this manager.
    /// </summary>
    public override bool RequestPurchase(string itemId)
    {
        return true;
    }

    public override DEObjectData GetNextPurchase(Func<string, bool> hasOrderBeenDelivered)
    {
        return null;
    }

    public override int CountPendingTransactions()
    {
        return 0;
    }

    protected override int CountStoredReceipts()
    {
        return 0;
    }

    protected override string GetStoredReceiptItemId(int index)
    {
        return null;
    }

    #region public virtual int GetAvailableItemCount()
    /// <summary>
    /// Reports an empty catalogue, so the base lookup by id always returns null.
    /// </summary>
    public override int GetAvailableItemCount()
    {
        return 0;
    }
    #endregion

    #region public virtual InAppPurchaseItemData GetAvailableItemData(int n)
    public override InAppPurchaseItemData GetAvailableItemData(int n)
    {
        return null;// command invalid
    }
    #endregion

    public override string GetStoreName()
    {
        return "CafeBazaar";
    }

    public override void Resume()
    {
    }

    public override void Pause()
    {
    }

    #region public class impl.
    public override void Shutdown()
    {
        // nothing to do - not used
    }
    #endregion
}
#endregion
