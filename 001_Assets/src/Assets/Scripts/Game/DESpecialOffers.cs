/*
 * DEItemQuantityList keeps two parallel lists, where items[i] has quantity itemQuantities[i]. It
 * serializes them as "item_i" / "itemQuantity_i" keys. DESpecialOffer adds currencies and offer
 * fields, and writes them into the same DEObjectData under their own keys. Deliver deposits the
 * currencies, adds each item to the inventory once per unit, then closes all popups.
 * GetResolvedProductId builds a store product id from the first available in-app product's prefix
 * plus the offer's iapPostfix, and caches it once resolved.
 */
using Priralin;
using System;
using System.Collections.Generic;

public class DEItemQuantityList
{
    public DEItemQuantityList()
    {
    }
    
    public List<DEItem> items = new List<DEItem>();
    public List<int> itemQuantities = new List<int>();
    
    /// <summary>
    /// Rejects a null item or a quantity of zero or less. With merge, the quantity is added to the
    /// first entry with the same itemTypeId instead of appending a new entry.
    /// </summary>
    public void AddItemQuantity(DEItem item, int quantity, bool merge = false)
    {
        if (quantity <= 0 || item == null)
        {
            DEDebug.LogError("AddItemQuantity - quantity <= 0");
            return;
        }
        
        if (merge)
        {
            for (int i=0; i < items.Count; i++) 
            {
                // Merging is skipped when the two lists differ in length, so the indices could not
                // line up.
                if (items[i] != null && items [i].itemTypeId == item.itemTypeId && itemQuantities.Count == items.Count)
                {
                    itemQuantities [i] += quantity;
                    return;
                }
            }
        }
        
        items.Add(item);
        itemQuantities.Add(quantity);
    }
    
    public Pair<DEItem, int> GetItemQuantity(int index)
    {
        return new Pair<DEItem, int> (items[index], itemQuantities[index]);
    }
    
    /// <summary>
    /// Counts entries, not units: quantities 3 and 2 give 2.
    /// </summary>
    public int CountItemQuantities()
    {
        return items.Count;
    }
    
    public virtual DEObjectData ToData ()
    {
        DEObjectData data = new DEObjectData();
        
        // Keys are numbered consecutively from 0, which FromData relies on to know where to stop.
        for (int j=0; null != items && j < items.Count; j++)
        {
            data.SetData("item_" + j, items[j].ToData());
            data.SetInt("itemQuantity_" + j, itemQuantities[j]);
        }
        
        return data;
    }
    
    public static DEItemQuantityList FromData(DEObjectData data)
    {
        if (null == data){
            DEDebug.LogError("DEItemQuantityList.FromData - data == null");
            return null;
        }
        
        DEItemQuantityList iql = new DEItemQuantityList();
        
        // Reading stops at the first missing "item_i" key.
        for(int i=0; data.ContainsKey("item_" + i); i++)
        {
            iql.items.Add (DEItem.FromData(data.GetData("item_" + i)));
            iql.itemQuantities.Add(data.GetInt("itemQuantity_" + i));
        }

        return iql;
    }
}

public class DESpecialOffer : DEItemQuantityList
{
    public DESpecialOffer ()
    {
    }
    
    /// <summary>
    /// Private, so currencies are only reachable through AddCurrency, CountCurrencies and
    /// GetCurrency.
    /// </summary>
    List<DECurrencyAmount> currencies = new List<DECurrencyAmount>();
	public string bannerURL;
    public string offerTitleTextId;
    /// <summary>
    /// Because the default is MinValue, an offer with no date set counts as expired.
    /// </summary>
    public DateTime expiryDate = DateTime.MinValue;
    public int offerId;
    public string iapPostfix;
    
    public bool hasExpired
    {
        get 
        {
            return expiryDate < DE.serverNow;
        }
    }
    
    /// <summary>
    /// Cache for GetResolvedProductId, set on its first successful resolution.
    /// </summary>
    string resolvedProductId;
    
    public TimeSpan timeToExpiry
    {
        get
        {
            return DE.serverNow >= expiryDate ? System.TimeSpan.Zero : expiryDate.Subtract(DE.serverNow);
        }       
    }
    
    public void AddCurrency(DECurrencyAmount c)
    {
        currencies.Add(c);
    }
    
    public int CountCurrencies()
    {
        return currencies.Count;
    }
    
    public DECurrencyAmount GetCurrency(int index)
    {
        return currencies[index];
    }

    public override DEObjectData ToData ()
    {
        // The base class writes the item keys first; currency and offer keys are added to the same
        // object, so their names must not collide with "item_" or "itemQuantity_".
        DEObjectData data = base.ToData ();
        
        for (int i=0; null != currencies && i < currencies.Count; i++)
        {
            data.SetCurrency("currency_" + i, currencies[i]);
        }
        
        data.SetString("offerTitleTextId", offerTitleTextId);
        data.SetDate("expiryDate", expiryDate);
		data.SetString ("bannerURL", bannerURL);
        data.SetInt ("offerId", offerId);
        data.SetString("iapPostfix", iapPostfix);
        
        return data;
    }
    
    public static DESpecialOffer FromData(DEObjectData data)
    {
        if (null == data){
            DEDebug.LogError("DESpecialOffer.FromData - data == null");
            return null;
        }
        
        DESpecialOffer offer = new DESpecialOffer();
        
        for (int i=0; data.ContainsKey("currency_" + i); i++)
        {
            offer.currencies.Add(data.GetCurrency("currency_" + i));
        }
        
        // The item entries are read from the same data object that holds the currency keys.
        DEItemQuantityList iql = DEItemQuantityList.FromData(data);
        
        if (null != iql){
            offer.items = iql.items;
            offer.itemQuantities = iql.itemQuantities;
        } else {
            offer.items = null;
            offer.itemQuantities = null;
        }   
		
        offer.offerTitleTextId = data.GetString("offerTitleTextId");
        offer.expiryDate = data.GetDate("expiryDate");
		offer.bannerURL = data.GetString("bannerURL");
        
        offer.offerId = data.GetInt ("offerId");
		
        offer.iapPostfix = data.GetString ("iapPostfix");
		
        return offer;
    }
    
    public override string ToString ()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder("Special Offer Data:\n");
        
        builder.Append(this.offerTitleTextId + "\n");
        
        for (int j=0; null != currencies && j < currencies.Count; j++)
        {
            builder.Append(currencies[j].ToString() + "\n");
        }
        
        for (int j=0; null != items && j < items.Count; j++){
            builder.Append(items[j].ToString() + "x" + itemQuantities[j] + "\n");
        }
        
        builder.Append("expiryDate=" + expiryDate + "\n");
        
        return builder.ToString();
    }
    
    public bool Deliver(DEGameState gameState)
    {
        if (gameState == null){
            DEDebug.LogError("DeliverOffer - gameState == null");
            return false;
        }
        
        for (int j=0; null != currencies && j < currencies.Count; j++)
        {
            gameState.DepositCurrency(currencies[j], "specialOfferDelivery", "specialOfferDelivery");
        }
        
        for (int j=0; null != items && j < items.Count; j++)
        {
            // AddItem is called once per unit with the same DEItem instance, so a quantity of 3
            // means three calls.
            for(int i=0; i < itemQuantities[j]; i++){
                gameState.inventory.AddItem(items[j]);
            }
        }
        
        // Popups are closed only after everything is delivered. The method returns true whenever
        // gameState is non-null.
        PopUpMenuBuilder.CloseAllPopUpMenus();
        PopupWindows.CloseAllPopUpWindows();
        
        return true;
    }

    public string GetResolvedProductId ()
    {
        // Only a successful result is cached; each failure path returns null and is tried again on
        // the next call.
        if (null != resolvedProductId)
        {
            return resolvedProductId;
        }
        else
        {
            int availableItems = InAppPurchaseManager.Get().GetAvailableItemCount();
            
            if (availableItems <= 0)
            {
                return null;
            }
            
            // The first available product serves as a template for the product id prefix.
            InAppPurchaseItemData data = InAppPurchaseManager.Get().GetAvailableItemData(0);
            
            if (null == data)
            {
                DEDebug.LogError("ResolveIAPProductId - data == null");
                return null;
            }
            
            if (string.IsNullOrEmpty(data.itemId))
            {
                DEDebug.LogError("ResolveIAPProductId - string.IsNullOrEmpty(data.itemId)");
                return null;
            }
            
            int idx = data.itemId.LastIndexOf ('.');
            
            // idx <= 0 rejects an id with no dot or one that starts with a dot.
            if (idx <= 0)
            {
                DEDebug.LogError("ResolveIAPProductId - idx <= 0");
                return null;
            }
            
            string prefix = data.itemId.Substring(0, idx);
            
            if (string.IsNullOrEmpty(prefix))
            {
                DEDebug.LogError("ResolveIAPProductId - invalid prefix");
                return null;
            }
            
            // For example, with "store.game.pack1" and iapPostfix "offer7" this gives
            // "store.game.offer7".
            resolvedProductId = prefix + '.' + iapPostfix;
            
            return resolvedProductId;
        }
    }
}
