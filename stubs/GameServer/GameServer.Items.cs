// The items part of the server stand-in: crew cards (keys) opened into items, the special offer each town is given in
// turn (from SpecialOffers.txt, which the stand-in ships), and the removables (obstacles) that turn up in a town.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Priralin;

public partial class GameServer
{
    const int removablesInANewTown = 3;

    partial void AddItemActions()
    {
        actions.Add("use_crew_cards", UseCrewCards);
    }

    // The rewards screen opens `quantity` safes with keys of `card_type`: the keys leave the stored inventory, then
    // each draws an item into it (in that order, as the client does to its copy, so both give the same inventory ids).
    // The answer names the items drawn, "0".."n"; none when the town holds no such key.
    DEObjectData UseCrewCards(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;

        DEGameState town = DEGameState.FromData(townData);
        string cardType = request.GetString("card_type");
        List<DEItem_Key> keys = new List<DEItem_Key>();
        for (int i = 0; i < request.GetInt("quantity"); i++)
        {
            DEItem_Key key = town.inventory.GetItemByTypeId(cardType) as DEItem_Key;
            if (key == null || !town.inventory.RemoveItem(key))
                break;
            keys.Add(key);
        }

        DEObject_Mansion mansion = town.RetrieveFirst<DEObject_Mansion>();
        DEObjectData response = new DEObjectData();
        for (int i = 0; i < keys.Count; i++)
        {
            DEItem item = DrawItem(keys[i], town, mansion != null ? mansion.level : 1);
            town.inventory.AddItem(item);
            response.SetString(i.ToString(), item.itemTypeId);
        }
        SaveTown(town.worldId, request.GetString("playerKey"), town.ToData());
        Console.WriteLine("use_crew_cards: world " + town.worldId + " opened " + keys.Count + " " + cardType);
        return response;
    }

    // The item a key draws: a rarity by the key's draw probabilities (DEItemDrawingAlgorithm.DrawRarity); a key that
    // draws highly desirable items gives one of those for an epic or rarer draw; otherwise one of the registered item
    // types of that rarity that can be drawn at the mansion's level (the next commoner rarity when there is none).
    // A drawn item is drawn again with its redraw probability (its gold one for a key of highly desirable items).
    static DEItem DrawItem(DEItem_Key key, DEGameState town, int mansionLevel)
    {
        List<DEItem> drawable = DEItem.CreateOneOfEachType().FindAll(item => item.canBeDrawn && item.IsDrawableAtMansionLevel(mansionLevel));
        DEItem drawn = null;
        for (int tries = 0; tries < 10; tries++)
        {
            DEItem.Rarity rarity = DEItemDrawingAlgorithm.DrawRarity((float)DE.random.NextDouble(), key.GetDrawProbabilities(), DEItemDrawingAlgorithm.defaultIronProbabilities);
            if (key.DrawsHighlyDesirableItems() && rarity >= DEItem.Rarity.Epic)
                return DEItemDrawingAlgorithm.CreateRandomDesirableItem(town);

            List<DEItem> ofRarity = new List<DEItem>();
            for (; ofRarity.Count == 0 && rarity >= DEItem.Rarity.Common; rarity--)
                ofRarity = drawable.FindAll(item => item.rarity == rarity);
            drawn = ofRarity[DE.random.Next(ofRarity.Count)];

            float redraw = key.DrawsHighlyDesirableItems() ? drawn.goldRedrawProbability : drawn.redrawProbability;
            if (DE.random.NextDouble() >= redraw)
                break;
        }
        return drawn;
    }

    // Called as a player's home town is retrieved: a town without a current offer (or whose offer has expired) is
    // given the next one after lastSpecialOfferId, and one whose last removable was given longer ago than the
    // game's giveout interval gets a new one (DEObject_Removable.CreateRandomRemovable).
    partial void GiveOfferAndRemovable(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return;

        DEGameState town = DEGameState.FromData(townData);
        bool changed = false;
        if (town.currentSpecialOffer == null || town.currentSpecialOffer.hasExpired)
        {
            town.currentSpecialOffer = NextSpecialOffer(town.lastSpecialOfferId);
            town.lastSpecialOfferId = town.currentSpecialOffer.offerId;
            changed = true;
        }
        if (ServerTime.now - town.lastRemovableGiven >= DEObject_Removable.giveoutInterval && DEObject_Removable.CreateRandomRemovable(town))
        {
            town.lastRemovableGiven = ServerTime.now;
            changed = true;
        }
        if (changed)
            SaveTown(town.worldId, request.GetString("playerKey"), town.ToData());
    }

    // The offer after offer lastOfferId in SpecialOffers.txt (after the last one, the first again), lasting its hours
    // from now. Its columns: offerId, iapPostfix (the InAppPurchases product that buys it), offerTitleTextId, hours,
    // currencies (amounts as DECurrencyAmount writes them, comma-separated), items (itemTypeId:quantity, comma-separated).
    static DESpecialOffer NextSpecialOffer(int lastOfferId)
    {
        List<string[]> offers = new List<string[]>();
        using (StreamReader reader = new StreamReader(typeof(GameServer).Assembly.GetManifestResourceStream("GameServer.SpecialOffers.txt")))
        {
            reader.ReadLine(); // column titles
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length > 0)
                    offers.Add(line.Split('\t'));
            }
        }
        string[] fields = offers.Find(o => int.Parse(o[0], CultureInfo.InvariantCulture) > lastOfferId) ?? offers[0];

        DESpecialOffer offer = new DESpecialOffer();
        offer.offerId = int.Parse(fields[0], CultureInfo.InvariantCulture);
        offer.iapPostfix = fields[1];
        offer.offerTitleTextId = fields[2];
        offer.expiryDate = ServerTime.now.AddHours(double.Parse(fields[3], CultureInfo.InvariantCulture));
        foreach (string amount in fields[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            offer.AddCurrency(DECurrencyAmount.FromString(amount.Trim()));
        foreach (string itemQuantity in fields[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = itemQuantity.Trim().Split(':');
            offer.AddItemQuantity(DEItem.FromItemTypeId(parts[0]), int.Parse(parts[1], CultureInfo.InvariantCulture));
        }
        return offer;
    }

    // A new town's first removables (its lastRemovableGiven is the time it was made).
    static void AddFirstRemovables(DEGameState town)
    {
        for (int i = 0; i < removablesInANewTown; i++)
            DEObject_Removable.CreateRandomRemovable(town);
    }
}
