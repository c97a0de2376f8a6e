using PlayerStoreStandIn;
using Xunit;

// In-app purchases: an order goes through GameInAppPurchaseManager to the store (here the Unity player's store
// stand-in, which answers unpaid unless the test marks the purchase paid); a paid purchase comes back as an
// inAppPurchase message, which the town delivers only once the store has confirmed the receipt.
public class PurchaseTests
{
    static DEGameState NewTown()
    {
        // The manager is used statically, so each test initialises it afresh before making its
        // town.
        GameInAppPurchaseManager.Init();
        return DEDefaultGameState.Create();
    }

    static DEObjectData OrderAndDeliver(DEGameState town, string productId)
    {
        DEObjectData sent = null;
        GameInAppPurchaseManager.OrderPurchase(productId);
        // sent stays null unless a purchase message reaches the town.
        GameInAppPurchaseManager.UpdateDeliverItems(town, (message, flush) => { sent = message; return town.ProcessMessage(message); });
        return sent;
    }

    [Fact]
    public void AnOrderEndsUnpaidAndGrantsNothing()
    {
        DEGameState town = NewTown();
        int gold = town.gold;
        string productId = DEInAppPurchases.GetData(0).productId;

        Assert.True(GameInAppPurchaseManager.IsItemAvailable(productId));
        Assert.Null(OrderAndDeliver(town, productId));
        Assert.Equal(gold, town.gold);
        // The unpaid order has ended and leaves the manager free for the next one.
        Assert.False(GameInAppPurchaseManager.IsBusy());
    }

    [Fact]
    public void APaidPurchaseIsDeliveredOnceThroughInAppPurchase()
    {
        DEGameState town = NewTown();
        int gold = town.gold;
        DEInAppPurchases.IAPData product = DEInAppPurchases.GetData(0);

        PlayerStore.MarkNextPurchasePaid(product.productId);
        DEObjectData sent = OrderAndDeliver(town, product.productId);

        Assert.Equal("inAppPurchase", sent.GetString("id"));
        // Gold rises by the product's runes.
        Assert.Equal(gold + product.runes, town.gold);
        Assert.True(town.HasOrderBeenDelivered(sent.GetString("orderId")));
        // The order id is recorded, so the same message is refused and pays nothing again.
        Assert.False(town.ProcessMessage(sent));
        Assert.Equal(gold + product.runes, town.gold);
    }

    [Fact]
    public void AReceiptCountsOnlyForTheProductPaidFor()
    {
        DEGameState town = NewTown();
        int gold = town.gold;
        DEInAppPurchases.IAPData cheap = DEInAppPurchases.GetData(0);
        DEInAppPurchases.IAPData dear = DEInAppPurchases.GetData(1);

        PlayerStore.MarkNextPurchasePaid(cheap.productId);
        GameInAppPurchaseManager.OrderPurchase(cheap.productId);
        // Treating no order as delivered makes the pending paid purchase come back.
        DEObjectData message = InAppPurchaseManager.Get().GetNextPurchase(orderId => false);
        // The message now claims the dearer product on the cheap one's receipt, which the town
        // must refuse.
        message.SetString("productId", dear.productId);

        Assert.False(town.ProcessMessage(message));
        Assert.Equal(gold, town.gold);
    }
}
