/*
 * Connects the game to InAppPurchaseManager. Init picks the billing key for the store variant and
 * registers an item list built from DEInAppPurchases. The static Update, called each frame from
 * Game.Update, ticks the manager and sends undelivered purchases to the server while the home-town
 * screen is current. Those delivery checks run every frame while the shop window is open and
 * otherwise roughly every five seconds. Apart from IsBusy and OnApplicationPause, the methods call
 * InAppPurchaseManager.Get() without a null check, so they rely on the manager being available.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameInAppPurchaseManager
{
    /// <summary>
    /// Seconds accumulated since the last timed delivery check; it goes back to 0 each time it
    /// passes 5.
    /// </summary>
    private static float timer = 0;

    public static void Init()
    {
        // Key index 1 is used for isBlueStacksVersion and index 0 otherwise; index 2 then
        // overrides both for isMaysalwardVersion.
        String aPlayKey = (Game.isBlueStacksVersion) ? DEInAppPurchases.googlePlayKeys[1] : DEInAppPurchases.googlePlayKeys[0];

        if (Game.isMaysalwardVersion)
        {
            aPlayKey = DEInAppPurchases.googlePlayKeys[2];
        }

        InAppPurchaseManagerPlaySupport.Init(aPlayKey);

        List<InAppPurchaseItemData> defaultIAPItems = new List<InAppPurchaseItemData>();

        for (int i = 0; i < DEInAppPurchases.Count(); i++)
        {
            DEInAppPurchases.IAPData data = DEInAppPurchases.GetData(i);
            if (data != null)
            {
                String state = String.Empty;
                String price = String.Empty;

                // Each item is registered with empty state and price strings. Its label is the
                // rune count followed directly by the localised "crystals" text, so 100 runes
                // gives "100" plus that text.
                defaultIAPItems.Add(new InAppPurchaseItemData(data.productId, data.titleTextId, data.runes + Priralin.UIText.Get("crystals"), state, price, true));
            }
        }

        InAppPurchaseManager.Get().InitWithItems(defaultIAPItems.ToArray());
    }

    /// <summary>
    /// Reports busy while the manager does not exist yet, so callers wait instead of using it.
    /// </summary>
    public static bool IsBusy()
    {
        return InAppPurchaseManager.Get() == null || InAppPurchaseManager.Get().IsBusy();
    }

    public static void Shutdown()
    {
        InAppPurchaseManager.Get().Shutdown();
    }


    public static void UpdateIapSystem()
    {
        InAppPurchaseManager.Get().Update();
    }

    public static bool IsItemAvailable(string itemId)
    {
        return InAppPurchaseManager.Get().GetAvailableItemData(itemId) != null;
    }

    public static void OrderPurchase(string productId)
    {
        // A purchase is requested only when no transaction is pending and the manager is idle.
        // Otherwise the call does nothing and reports nothing.
        if (InAppPurchaseManager.Get().CountPendingTransactions() == 0 && !InAppPurchaseManager.Get().IsBusy())
        {
            InAppPurchaseManager.Get().RequestPurchase(productId);
        }
    }

    private static void VerifyIAPs()
    {
        GameScreen_Town_Home g = Game.currentScreen as GameScreen_Town_Home;
        if (g != null)
        {
            UpdateDeliverItems(g.world, GameScreen_Town_Home.sendMessageFunc);
        }
    }

    /// <summary>
    /// The result is currency, a space, then price, with null parts as empty strings, e.g. "USD
    /// 0.99". Unknown items return null.
    /// </summary>
    public static string GetProductPrice(string productId)
    {
        InAppPurchaseItemData details = InAppPurchaseManager.Get().GetAvailableItemData(productId);

        if (details != null)
        {
            return ((details.currency != null) ? details.currency : String.Empty) + " " +
                   ((details.price != null) ? details.price : String.Empty);
        }
        return null;
    }

    /// <summary>
    /// Parses the second space-separated token of GetProductPrice, so "USD 0.99" yields 0.99, and a
    /// null currency gives " 0.99", whose second token is still the price. It returns false when
    /// the item is unknown, no second token exists or the token is not a float.
    /// </summary>
    public static bool TryGetProductPriceUnits(string productId, out float value)
    {
        value = 0;
        string price = GetProductPrice(productId);
        if (price == null)
        {
            return false;
        }

        string[] tokens = price.Split(' ');
        if (tokens == null || tokens.Length < 2)
        {
            return false;
        }

        if (!float.TryParse(tokens[1], out value))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Gives the manager a callback that asks the game state whether an order id was already
    /// delivered. The next purchase it returns, if any, is sent through sendMessageFunc, so at most
    /// one purchase is sent per call.
    /// </summary>
    public static void UpdateDeliverItems(DEGameState world, GameScreen.SendMessageFunc sendMessageFunc)
    {
        if (world == null || sendMessageFunc == null)
        {
            DEDebug.LogError("Invalid world or sendMessageFunc");
            return;
        }

        System.Func<String, bool> hasBeenDelivered = delegate(String orderId)
            {
                return world.HasOrderBeenDelivered(orderId);
            };

        DEObjectData requestBody = InAppPurchaseManager.Get().GetNextPurchase(hasBeenDelivered);
        if (requestBody != null)
        {
            sendMessageFunc(requestBody);
        }
    }

    public static void Update()
    {
        UpdateIapSystem();

        // With the shop window open, delivery is checked every frame and the timer is not
        // advanced. Otherwise a check runs once the timer passes 5 seconds, about every 300 frames
        // at 60 fps.
        if (UIGroupState.shopWindow)
        {
            VerifyIAPs();
        }else
        {
            timer += Time.deltaTime;
            if (timer > 5.0f)
            {
                timer = 0;
                VerifyIAPs();
            }
        }
    }

    public static void OnApplicationPause(bool pause)
    {
        if (InAppPurchaseManager.Get() != null)
        {
            if (pause)
            {
                InAppPurchaseManager.Get().Pause();
            } else
            {
                InAppPurchaseManager.Get().Resume();
            }
        }
    }
}
