using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// Items against the server stand-in: a claimed key opens a safe (use_crew_cards) into an item kept in the town; the
// special offer a town is given is priced by the store and, bought unpaid, delivers nothing; a town's removables pay
// their reward when removed; items from the inventory are equipped into a structure's slots; a card of the scrolled
// forge list opens its own recipe; a tap on an item of the "Use" popup reaches the item, not the info popup's slot beneath;
// the rewards screen holds its safes again after a safe's prize; a speedup used on a structure no longer upgrading
// stays in the inventory.
[Collection("GameServer")]
public class ItemTests
{
    readonly List<string> errors = new List<string>();
    readonly GameServerFixture server;
    DEServerConnection connection;
    string playerKey;

    public ItemTests(GameServerFixture server)
    {
        this.server = server;
        connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
        new DEBootProcess(connection).RequestTimeFromServer();
        DEObjectData newGame = Send(Request("new_game"));
        playerKey = newGame.GetString("playerKey");
        UnityEngine.PlayerPrefs.SetInt("HomeTownID", newGame.GetInt("worldId"));
        UnityEngine.PlayerPrefs.SetString("playerKey", playerKey);
        ServerTime.Update();
    }

    DEObjectData Send(DEServerRequest request)
    {
        DEObjectData response = null;
        request.SetResponseCallback(r => response = r);
        connection.Enqueue(request);
        // The loop ends on a response, on any reported error, or after 60 s. On a timeout the
        // response comes back null while errors stays empty.
        DateTime giveUp = DateTime.Now.AddSeconds(60);
        while (response == null && errors.Count == 0 && DateTime.Now < giveUp)
        {
            connection.Update();
            Thread.Sleep(5);
        }
        Assert.Empty(errors);
        return response;
    }

    static DEServerRequest Request(string action)
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", action);
        return request;
    }

    DEGameState Retrieve()
    {
        return DEGameState.FromData(Send(Request("retrieve_for_editing")));
    }

    void Store(DEGameState town)
    {
        File.WriteAllLines(Path.Combine(server.dataFolder, "town_" + town.worldId + ".txt"), new[] { playerKey, town.ToData().ToString() });
    }

    // The commands the home screen sends while applying them to its own copy of the town, as one edit_action batch.
    DEGameState Edit(DEGameState town, Action send)
    {
        DEObjectData batch = new DEObjectData();
        int count = 0;
        GameScreen.SendMessageFunc previous = GameScreen_Town_Home.sendMessageFunc;
        GameScreen_Town_Home.sendMessageFunc = (message, flush) =>
        {
            // Messages are keyed "0", "1", ... in the order sent, and each is also applied to the
            // local copy.
            batch.SetData((count++).ToString(), message);
            return town.ProcessMessage(message);
        };
        Game.SetLastKnownHomeTown(town);
        RenderObjectManager.enabled = false; // no map drawn here
        try
        {
            send();
        }
        finally
        {
            RenderObjectManager.enabled = true;
            GameScreen_Town_Home.sendMessageFunc = previous;
            Game.SetLastKnownHomeTown(null);
        }
        DEServerRequest edit = Request("edit_action");
        edit.SetData("data", batch);
        Send(edit);
        // The town returned is the server's, so callers assert on what the server kept, not on the
        // local copy.
        return Retrieve();
    }

    [Fact]
    public void A_claimed_key_opens_a_safe_into_an_item_kept_in_the_town()
    {
        DEGameState town = Retrieve();
        // The iron timer is put in the past and stored, so the claim made inside Edit finds the
        // key due.
        town.nextIronKey = DE.serverNow.AddMinutes(-1);
        Store(town);
        town = Edit(Retrieve(), DEItem_Key.UpdateKeyClaim);
        Assert.Equal(1, town.inventory.CountItemsOfTypeId("key_iron"));

        // The safe sends use_crew_cards as the rewards screen does; the answer names the item drawn.
        DEServerRequest open = Request("use_crew_cards");
        open.SetString("card_type", "key_iron");
        open.SetInt("quantity", 1);
        DEObjectData rewarded = Send(open);
        DEItem item = DEItem.FromItemTypeId(rewarded.GetString("0"));
        // A quantity of 1 yields exactly one item, under "0".
        Assert.False(rewarded.ContainsKey("1"));
        Assert.True(item.canBeDrawn);

        town = Retrieve();
        Assert.Equal(0, town.inventory.CountItemsOfTypeId("key_iron"));
        Assert.Equal(1, town.inventory.Count());
        Assert.Equal(item.itemTypeId, town.inventory.GetByIndex(0).itemTypeId);

        // No key left: a second safe gives nothing.
        Assert.False(Send(open).ContainsKey("0"));
    }

    [Fact]
    public void A_towns_special_offer_has_a_price_and_bought_unpaid_delivers_nothing_then_the_next_follows_it()
    {
        // The purchase manager must be initialised before the store can price the offer.
        GameInAppPurchaseManager.Init();
        DEGameState town = Retrieve();
        DESpecialOffer offer = town.currentSpecialOffer;
        Assert.Equal(offer.offerId, town.lastSpecialOfferId);
        Assert.True(offer.CountItemQuantities() > 0);
        Assert.False(string.IsNullOrEmpty(InAppPurchaseManager.Get().GetAvailableItemData(offer.GetResolvedProductId()).price));

        DEObjectData sent = null;
        GameInAppPurchaseManager.OrderPurchase(offer.GetResolvedProductId());
        GameInAppPurchaseManager.UpdateDeliverItems(town, (message, flush) => { sent = message; return town.ProcessMessage(message); });
        // Nothing was paid, so no delivery message was sent and the inventory stays empty.
        Assert.Null(sent);
        Assert.Equal(0, town.inventory.Count());
        Assert.Same(offer, town.currentSpecialOffer);

        // Once it has expired the town is given the offer after it.
        offer.expiryDate = DE.serverNow.AddMinutes(-1);
        // Storing the expired offer is what makes the next retrieve hand out a new one.
        Store(town);
        Assert.NotEqual(offer.offerId, Retrieve().currentSpecialOffer.offerId);
    }

    static List<DEObject_Removable> Removables(DEGameState town)
    {
        return new List<DEObject_Removable>(town.GetObjects<DEObject_Removable>(null)).FindAll(r => r != null);
    }

    [Fact]
    public void A_removable_is_given_in_time_and_removing_it_pays_its_reward()
    {
        DEGameState town = Retrieve();
        // A new game holds 3 removables. Backdating the last giveout by giveoutInterval plus one
        // minute makes the next retrieve hand out a fourth.
        Assert.Equal(3, Removables(town).Count);
        town.lastRemovableGiven = DE.serverNow.Subtract(DEObject_Removable.giveoutInterval).AddMinutes(-1);
        Store(town);
        town = Retrieve();
        List<DEObject_Removable> removables = Removables(town);
        Assert.Equal(4, removables.Count);

        DEObject_Removable removable = removables[0];
        DECurrencyAmount cost = DEObject.GetCost(removable);
        // Totals are read before removal. Afterwards cash must be cash − cost.amount and gold must
        // be gold + reward.amount.
        int cash, gold = town.gold, storage;
        town.CalcTotalCurrency(DECurrencyType.Cash, out cash, out storage);
        // As the remove button sends it (UIButtonClickHandler_Upgrade: an upgrade of the removable).
        DEObjectData remove = new DEObjectData();
        remove.SetString("id", "upgrade");
        remove.SetInt("objectId", removable.id);
        town = Edit(town, () => GameScreen_Town_Home.sendMessageFunc(remove, false));

        int cashAfter;
        town.CalcTotalCurrency(DECurrencyType.Cash, out cashAfter, out storage);
        Assert.Equal(3, Removables(town).Count);
        Assert.Null(town.RetrieveObject(removable.id));
        Assert.Equal(cash - cost.amount, cashAfter);
        Assert.Equal(gold + removable.reward.amount, town.gold);
    }

    // The forge tab as the Mansion's Inventory button opens it on the home screen: the list of what the town's items
    // make is dragged up, and a tap on the silver key's card (forged from two iron keys) opens the silver key's recipe.
    [Fact]
    public void A_tap_on_a_card_of_the_scrolled_forge_list_opens_its_own_recipe()
    {
        DEGameState town = Retrieve();
        town.RetrieveFirst<DEObject_Mansion>().level = 4;
        foreach (string id in new[] { "key_iron", "key_iron", "speedup_5m", "speedup_10m", "speedup_30m" })
            town.inventory.AddItem(DEItem.FromItemTypeId(id));
        Store(town);
        town = Retrieve();
        OnHomeScreen(town, root =>
        {
            PopupWindow_Inventory.Display();
            ScrollPaneTests.Frames(root, 2);
            // The third tab button, index 2, is the forge tab.
            ScrollPaneTests.Tap(root, Game.uiSafeArea.FindControls<UIControl_Container>().FindAll(c => c.id == "tabButton")[2].ComputeScreenRect().center);
            UIControl_Grid grid = Game.uiSafeArea.FindControl<UIControl_Grid>("items", true);
            // The card is found before scrolling. The same control is tapped again after the
            // drags, at its new place on screen.
            UIControl_Container silver = grid.FindControls<UIControl_Label>().Find(l => l.text == "Silver").FindParent<UIControl_Container>("item_button");
            for (int i = 0; i < 2; i++)
                ScrollPaneTests.Drag(root, new Vector2(640, 690), new Vector2(640, 250));
            ScrollPaneTests.Frames(root, 120);
            ScrollPaneTests.Tap(root, silver.ComputeScreenRect().center);
            List<UIControl_Label> shown = Game.uiSafeArea.FindControls<UIControl_Label>().FindAll(l => l.id == "itemName");
            // Exactly one item name is shown, and it is the silver key's title.
            Assert.Equal(new[] { DEItem.FromItemTypeId("key_silver").titleText }, shown.ConvertAll(l => l.text));
        });
    }

    // The home screen showing the town, under the UI root (as Game.Start and the screen's activation leave them), while play runs.
    void OnHomeScreen(DEGameState town, Action<UI> play)
    {
        // Registered in the order Game.Start uses.
        foreach (string config in new[] { "UI/UIDefs", "UI/MainUI", "UI/GCUIDefs" }) // as Game.Start registers them
            UISystem.RegisterConfig(config);
        UIText.Init(SpreadsheetCache.GetByName("Text_GameText"), DELanguageSetting.CurrentLanguageId);
        UI root = new UI();
        // The draw call added under the root becomes the safe area that every lookup below
        // searches.
        GameBoot.SetSession(connection, root.Add(UISystem.CreateControl<UIControl_DrawCall>("ui0DrawCall")));
        FieldInfo screen = typeof(Game).GetField("_currentScreen", BindingFlags.NonPublic | BindingFlags.Static);
        FieldInfo screenId = typeof(Game).GetField("_currentScreenId", BindingFlags.NonPublic | BindingFlags.Static);
        FieldInfo uiRoot = typeof(Game).GetField("uiRoot", BindingFlags.NonPublic | BindingFlags.Static);
        screen.SetValue(null, new GameScreen_Town_Home { world = town });
        screenId.SetValue(null, GameScreenId.Town_Home);
        uiRoot.SetValue(null, root);
        Game.SetLastKnownHomeTown(town);
        try
        {
            play(root);
        }
        finally
        {
            // Popups are closed and the statics cleared in finally, so the next test starts with
            // no screen, UI root or session.
            PopupWindows.CloseAllPopUpWindows();
            PopUpMenuBuilder.CloseAllPopUpMenus();
            screen.SetValue(null, null);
            screenId.SetValue(null, GameScreenId.INVALID);
            uiRoot.SetValue(null, null);
            GameBoot.SetSession(null, null);
            Game.SetLastKnownHomeTown(null);
        }
    }

    // The rewards screen as the home screen's rewards button opens it: the iron key's slot, then its popup's custom button,
    // opens the iron safe (use_crew_cards); once the prize is shown, a tap on the screen goes on, and the screen holds
    // its three safes again and a close button that closes it.
    [Fact]
    public void After_a_safes_prize_is_continued_the_rewards_screen_holds_its_safes_and_closes()
    {
        DEGameState town = Retrieve();
        town.inventory.AddItem(DEItem.FromItemTypeId("key_iron"));
        Store(town);
        town = Retrieve();
        OnHomeScreen(town, root =>
        {
            // The flag is set before Show. The close button must clear it again.
            UIGroupState.rewardsScreen = true;
            new UIGroup_RewardsScreen().Show();
            ScrollPaneTests.Frames(root, 2);
            ScrollPaneTests.Tap(root, Game.uiSafeArea.FindControl<UIControl_Container>("key_iron_slot", true).ComputeScreenRect().center);
            ScrollPaneTests.Tap(root, Game.uiSafeArea.FindControl<UIControl_Container>("custom_button", true).ComputeScreenRect().center);
            DateTime giveUp = DateTime.Now.AddSeconds(60);
            // The loop waits up to 60 s for the server's answer to bring up the continue button,
            // pumping the connection and one frame per pass.
            while (Game.uiSafeArea.FindControl<UIControl_Button>("continue_button", true) == null && DateTime.Now < giveUp)
            {
                connection.Update();
                ScrollPaneTests.Frames(root, 1);
            }
            // Any tap on the screen continues past the prize; (100, 650) is just one such point.
            ScrollPaneTests.Tap(root, new Vector2(100, 650));
            ScrollPaneTests.Frames(root, 120);

            Assert.Equal(3, Game.uiSafeArea.FindControls<UIControl_Container>().FindAll(c => c.GetFirstHandlerOfType<UIHandler_RewardSafe>() != null).Count);
            ScrollPaneTests.Tap(root, Game.uiSafeArea.FindControl<UIControl_Container>("closeRewardsScreenButton", true).ComputeScreenRect().center);
            Assert.False(UIGroupState.rewardsScreen);
        });
    }

    // The mansion's info popup as its Options button opens it on the home screen: a tap on an empty slot opens the "Use"
    // popup over it, and a tap at the centre of the fortify's icon, which lies over that slot, opens the fortify's menu
    // (Info | Use) and not a second "Use" popup from the slot beneath.
    [Fact]
    public void A_tap_on_an_item_of_the_use_popup_over_the_info_popup_reaches_the_item_not_the_slot_beneath()
    {
        DEGameState town = Retrieve();
        town.inventory.AddItem(DEItem.FromItemTypeId("fortify_1"));
        Store(town);
        town = Retrieve();
        OnHomeScreen(town, root =>
        {
            PopupWindows.DisplayInfoPopUp(town.RetrieveFirst<DEObject_Mansion>(), true);
            ScrollPaneTests.Frames(root, 2);
            UIControl_Container slot = Game.uiSafeArea.FindControl<UIControl_Container>("item_slot", true);
            ScrollPaneTests.Tap(root, slot.ComputeScreenRect().center);
            Rect fortify = Game.uiSafeArea.FindControl<UIControl_Grid>("items", true).FindControl<UIControl_Container>("item_button", true).ComputeScreenRect();
            // This precondition holds only if the icon really lies over the slot, since otherwise
            // the tap would not test which control receives it.
            Assert.True(slot.ComputeScreenRect().Contains(fortify.center));
            ScrollPaneTests.Tap(root, fortify.center);
            // Still one "Use" popup, so the tap did not open a second one from the slot beneath.
            Assert.Single(Game.uiSafeArea.FindControls<UIControl_Label>().FindAll(l => l.id == "popup_title" && l.text == UIText.Get("use")));
            UIControl_Container menu = Game.uiSafeArea.FindControl<UIControl_Container>("popUpMenu", true);
            Assert.NotNull(menu);
            Assert.Contains(menu.FindControls<UIControl_Label>(), l => l.text == UIText.Get("use"));
        });
    }

    [Fact]
    public void Two_fortifies_from_the_inventory_are_equipped_into_the_mansion()
    {
        DEGameState town = Retrieve();
        town.inventory.AddItem(DEItem.FromItemTypeId("fortify_1"));
        town.inventory.AddItem(DEItem.FromItemTypeId("fortify_2"));
        Store(town);
        town = Retrieve();
        DEObject_Mansion mansion = town.GetObjects<DEObject_Mansion>()[0];
        // As an empty slot of the mansion's info popup sends it (PopupWindows.ConfigureSlotsIfNecessary), for each item.
        town = Edit(town, () =>
        {
            // Each equip removes the first item, so index 0 moves on to the next item until the
            // inventory is empty.
            while (town.inventory.Count() > 0)
            {
                DEObjectData equip = new DEObjectData();
                equip.SetString("id", "equip_item");
                equip.SetInt("objectId", mansion.id);
                equip.SetLong("inventoryId", town.inventory.GetByIndex(0).inventoryId);
                equip.SetString("itemTypeId", town.inventory.GetByIndex(0).itemTypeId);
                Assert.True(GameScreen_Town_Home.sendMessageFunc(equip, false));
            }
        });

        Assert.Equal(0, town.inventory.Count());
        Assert.Equal(2, ((DEObject_Structure)town.RetrieveObject(mansion.id)).CountEquippedItems());
    }

    [Fact]
    public void A_speedup_used_after_the_upgrade_finished_stays_in_the_inventory()
    {
        DEGameState town = Retrieve();
        town.inventory.AddItem(DEItem.FromItemTypeId("speedup_5m"));
        Store(town);
        town = Retrieve();
        DEObject_Mansion mansion = town.GetObjects<DEObject_Mansion>()[0];
        // As the speed-up button's item popup sends it (UIGroup_StructureOptionsPanel), on a mansion no longer upgrading.
        town = Edit(town, () =>
        {
            DEObjectData use = new DEObjectData();
            use.SetString("id", "use_speedup");
            use.SetInt("objectId", mansion.id);
            use.SetLong("inventoryId", town.inventory.GetByIndex(0).inventoryId);
            use.SetString("itemTypeId", "speedup_5m");
            // The mansion is no longer upgrading, so the message is refused and the item stays,
            // both here and on the server.
            Assert.False(GameScreen_Town_Home.sendMessageFunc(use, false));
            Assert.Equal(1, town.inventory.Count());
        });

        Assert.Equal(1, town.inventory.Count());
    }
}
