/*
 * Tests of the town's objects and items, run in process on DEGameState. ObjectData saves a
 * factory-built object, and Town loads such records into a default state through FromData, so each
 * test starts from a town loaded the way saved data is. Saving is checked by a ToData/FromData
 * round trip, and commands are DEObjectData messages passed to ProcessMessage. The simulation is
 * stepped with Update loops. Static switches (rendering, audio, sendMessageFunc, the last known
 * home town, the current culture) are set in try and restored in finally so they do not leak into
 * other tests.
 */
using System;
using System.Globalization;
using UnityEngine;
using Xunit;

// Structures, units and items of the town: the factory builds each registered type from game-state data,
// saving keeps it, and each new item kind used through DEGameState's own messages does what its command says.
public class GameObjectTests
{
    // an object's data as the game writes it (its own Save: a storage also writes its housed units)
    internal static DEObjectData ObjectData(string objectTypeId, int id, Vector2 pos, int level)
    {
        // The factory builds the object first, and then id, position, level and hit points are
        // set, so the saved record carries these values and not the factory's defaults.
        var obj = DEObjectFactory.Create(objectTypeId);
        obj.id = id;
        obj.SetPosition(pos);
        obj.level = level;
        // Hit points are a fixed 1000 for every type and level, not derived from the sheet.
        obj.SetHitpoints(1000f);
        return obj.Save();
    }

    /// <summary>
    /// Records are stored under "object0", "object1", … by array position, and the town is then
    /// rebuilt from that data. Each object's id comes from its own record, not from the key.
    /// </summary>
    static DEGameState Town(params DEObjectData[] objects)
    {
        var data = DEDefaultGameState.Create().ToData();
        for (int i = 0; i < objects.Length; i++)
            data.SetData("object" + i, objects[i]);
        return DEGameState.FromData(data);
    }

    /// <summary>
    /// Two storage type ids map to the same class as the bank, so the factory resolves several type
    /// ids to DEObject_Bank.
    /// </summary>
    [Theory]
    [InlineData("bank", typeof(DEObject_Bank))]
    [InlineData("storageSilver", typeof(DEObject_Bank))]
    [InlineData("storageMetalOre", typeof(DEObject_Bank))]
    [InlineData("cannon", typeof(DEObject_Cannon))]
    [InlineData("bunker", typeof(DEObject_Bunker))]
    [InlineData("celestialStatue", typeof(DEObject_CelestialStatue))]
    public void FactoryBuildsStructureFromGameStateAndSavingKeepsIt(string objectTypeId, Type type)
    {
        // Id 7 at level 2 on a half-cell position, so the reload below can be told apart from
        // defaults.
        var town = Town(ObjectData(objectTypeId, 7, new Vector2(20.5f, 20.5f), 2));
        var built = town.RetrieveObject(7);
        Assert.IsType(type, built);

        // FromData builds a second, separate state, so matching type, level, position and type id
        // shows that each of them passed through the saved data.
        var reloaded = DEGameState.FromData(town.ToData()).RetrieveObject(7);
        Assert.IsType(type, reloaded);
        Assert.Equal(2, reloaded.level);
        Assert.Equal(built.position2D, reloaded.position2D);
        Assert.Equal(built.objectTypeId, reloaded.objectTypeId);
    }

    [Fact]
    public void BankKeepsItsCashThroughSaving()
    {
        var town = Town(ObjectData("bank", 3, new Vector2(10.5f, 10.5f), 1));
        var bank = town.RetrieveFirst<DEObject_Bank>();
        // Deposit returns how much was actually stored, which capacity may cap below 50, so only a
        // positive amount is required.
        int stored = bank.Deposit(DECurrencyType.Cash, 50);
        Assert.True(stored > 0);
        // The bank has a maximum storage of 0 for BadBlue.
        Assert.Equal(0, bank.GetMaxStorage(DECurrencyType.BadBlue));

        var reloaded = DEGameState.FromData(town.ToData()).RetrieveFirst<DEObject_Bank>();
        // The reload is compared with the pre-save bank's stored amount rather than with 50,
        // because the deposit may have stored less.
        Assert.Equal(bank.GetUnitsStored(DECurrencyType.Cash), reloaded.GetUnitsStored(DECurrencyType.Cash));
    }

    [Theory]
    [InlineData("demexp", typeof(DEObject_Unit_DemExp))]
    [InlineData("wrecker", typeof(DEObject_Unit_Wrecker))]
    [InlineData("thief", typeof(DEObject_Unit_Thief))]
    [InlineData("aura_power", typeof(DEObject_Aura_Power))]
    [InlineData("aura_health", typeof(DEObject_Aura_Health))]
    [InlineData("aura_poison", typeof(DEObject_Aura_Poison))]
    [InlineData("aura_destruction", typeof(DEObject_Aura_Destruction))]
    public void FactoryBuildsUnitsAndAuras(string objectTypeId, Type type)
    {
        var obj = DEObjectFactory.Create(objectTypeId);
        Assert.IsType(type, obj);
        Assert.Equal(objectTypeId, obj.objectTypeId);
        // Units and auras built by the factory report that they are not saved with the game state,
        // unlike the structures above.
        Assert.False(obj.isSavedWithGameState);
    }

    // A road built beside a building that no road reached joins the network at once, as a finished road: the
    // building works in the same session (the garage, the newest storage, is the first object of the town).
    [Fact]
    public void BuiltRoadConnectsTheBuildingItReachesWithoutARestart()
    {
        // Rendering and audio are switched off for AddStructure and Update, then switched back on
        // in finally because the flags are static.
        RenderObjectManager.enabled = false;
        AudioManager.enabled = false;
        try
        {
            var town = Town();
            var mansion = (DEObject_Storage)GameServer.AddStructure(town, "mansion", new Vector2(25, 25));
            mansion.Deposit(DECurrencyType.Cash, 100);
            // The road reaches 28.5 and the garage stands at 32.5, with the cell at 29.5 left
            // open, so the garage starts unreached.
            GameServer.AddStructure(town, "connection", new Vector2(28.5f, 25.5f));
            var garage = GameServer.AddStructure(town, "garage", new Vector2(32.5f, 25.5f));
            // Ten updates let the town settle, so a false result below is not just an unfinished
            // first update.
            for (int i = 0; i < 10; i++)
                town.Update();
            Assert.False(garage.IsConnectedToNetwork());

            // A create command names the type and position only; ProcessMessage returns true when
            // the town accepts it.
            var create = new DEObjectData();
            create.SetString("id", "create");
            create.SetString("objectTypeId", "connection");
            create.SetVector2("pos", new Vector2(29.5f, 25.5f));
            Assert.True(town.ProcessMessage(create));
            for (int i = 0; i < 10; i++)
                town.Update();

            Assert.True(garage.IsConnectedToNetwork());
            // The lookup with radius 0.5 finds the new road at its cell, and level 1 shows it was
            // added finished, not as an upgrade in progress.
            Assert.Equal(1, town.GetObjectsAtPosition<DEObject_Road>(new Vector2(29.5f, 25.5f), 0.5f)[0].level);
        }
        finally
        {
            RenderObjectManager.enabled = true;
            AudioManager.enabled = true;
        }
    }

    // A guard tower that a road joins to the mansion fires its anti-air gun's missiles at a raider's chopper in range.
    [Fact]
    public void GuardTowerHitsAChopperInRange()
    {
        RenderObjectManager.enabled = false;
        AudioManager.enabled = false;
        try
        {
            // Mansion at 25, road at 28.5 and guard tower at 30.5, all on one row.
            var town = Town(ObjectData("mansion", 1, new Vector2(25, 25), 1), ObjectData("connection", 2, new Vector2(28.5f, 25.5f), 1),
                ObjectData("guardtower", 3, new Vector2(30.5f, 25.5f), 1));
            town.battleMode = true; // a raid on it
            // The chopper is placed 3 units beyond the tower on the same row.
            var chopper = DEObjectFactory.Create<DEObject_Unit>("chopper");
            chopper.level = 1;
            chopper.SetPosition(new Vector2(33.5f, 25.5f));
            town.AddObject(chopper);
            // Hit points are filled after AddObject, so the final check compares against the full
            // maximum.
            chopper.SetHitpoints(chopper.CalcMaxHitPoints());
            // 180 updates bound the time the tower has to fire and for its missiles to land.
            for (int i = 0; i < 180; i++)
                town.Update();

            Assert.True(chopper.hitPoints < chopper.CalcMaxHitPoints());
        }
        finally
        {
            RenderObjectManager.enabled = true;
            AudioManager.enabled = true;
        }
    }

    /// <summary>
    /// The use message names the held item by both its inventoryId and its itemTypeId.
    /// </summary>
    static DEObjectData UseItem(DEItem item)
    {
        var message = new DEObjectData();
        message.SetString("id", "use_item");
        message.SetLong("inventoryId", item.inventoryId);
        message.SetString("itemTypeId", item.itemTypeId);
        return message;
    }

    [Fact]
    public void CloakAllItemCloaksEveryCloakableStructure()
    {
        var town = Town(ObjectData("mortar", 1, new Vector2(10.5f, 10.5f), 1), ObjectData("mortar", 2, new Vector2(30.5f, 30.5f), 1));
        var item = new DEItem_CloakAll();
        town.inventory.AddItem(item);

        Assert.True(town.ProcessMessage(UseItem(item)));

        Assert.True((town.RetrieveObject(1) as DEObject_Structure).isCloaked);
        Assert.True((town.RetrieveObject(2) as DEObject_Structure).isCloaked);
        // An empty inventory afterwards shows the item was used up by the single command.
        Assert.Equal(0, town.inventory.Count());
    }

    [Fact]
    public void ThrowPartyEverywhereStartsAPartyInEveryHouse()
    {
        var town = Town(ObjectData("house", 1, new Vector2(10.5f, 10.5f), 1), ObjectData("house", 2, new Vector2(30.5f, 30.5f), 1));
        var item = new DEItem_ThrowPartyEverywhere();
        town.inventory.AddItem(item);

        Assert.True(town.ProcessMessage(UseItem(item)));

        Assert.True((town.RetrieveObject(1) as DEObject_UnitStorage).isThereAPartyGoingOn);
        Assert.True((town.RetrieveObject(2) as DEObject_UnitStorage).isThereAPartyGoingOn);
        Assert.Equal(0, town.inventory.Count());
    }

    // Filling a bunker takes ranged crew from the houses, one a "populate" command: two commands, two in the bunker.
    [Fact]
    public void PopulateMovesOneRangedCrewMemberFromTheHouseIntoTheBunkerEachCommand()
    {
        // House and bunker are far apart, with ids 1 and 2, so the populate below can name the
        // bunker by its id.
        var town = Town(ObjectData("house", 1, new Vector2(10.5f, 10.5f), 1), ObjectData("bunker", 2, new Vector2(30.5f, 30.5f), 1));
        var house = town.RetrieveObject(1) as DEObject_UnitStorage;
        var bunker = town.RetrieveObject(2) as DEObject_UnitStorage;
        for (int i = 0; i < 2; i++)
        {
            var grenadier = DEObjectFactory.Create<DEObject_Unit>("grenadier");
            grenadier.level = 1;
            // The grenadiers are housed directly with HouseUnit, not through messages.
            house.HouseUnit(grenadier);
        }

        for (int i = 0; i < 2; i++)
        {
            var message = new DEObjectData();
            message.SetString("id", "populate");
            message.SetInt("objectId", 2);
            // The message names only the target bunker and a type and level; it does not say which
            // house the crew member leaves.
            message.SetData("unitDescriptor", new DEObjectDescriptor { objectTypeId = "grenadier", level = 1 }.ToData());
            Assert.True(town.ProcessMessage(message));
        }

        Assert.Equal(2, bunker.housedUnits.Size());
        Assert.Equal(0, house.housedUnits.Size());
    }

    [Fact]
    public void KeyTimerRunsOutThenTheKeyIsClaimedAndTimersRestartOnceUsed()
    {
        var town = Town();
        // UpdateKeyClaim takes no town; it works on the last known home town and sends through
        // sendMessageFunc. The hook here applies each message straight to this town, and the
        // previous hook is kept for restoring.
        Game.SetLastKnownHomeTown(town);
        GameScreen.SendMessageFunc previous = GameScreen_Town_Home.sendMessageFunc;
        GameScreen_Town_Home.sendMessageFunc = (message, flush) => town.ProcessMessage(message);
        try
        {
            // No key and no timer: the timers start
            DEItem_Key.UpdateKeyClaim();
            // With no key and no timer running, the iron timer is set into the future of the
            // server clock.
            Assert.True(town.nextIronKey > DE.serverNow);
            Assert.True(DEItem_Key.NextAvailableKeyTime(town) > TimeSpan.Zero);

            // The iron timer ran out: the key is claimed into the inventory and the timer stops
            town.nextIronKey = DE.serverNow.AddMinutes(-1);
            DEItem_Key.UpdateKeyClaim();
            Assert.Equal(1, town.inventory.CountItemsOfType<DEItem_Key_Iron>());
            // A stopped timer is read here as a value before a fixed early cutoff.
            Assert.True(town.nextIronKey < new DateTime(2000, 1, 1));

            // While the key is held its timer does not start again
            DEItem_Key.UpdateKeyClaim();
            Assert.True(town.nextIronKey < new DateTime(2000, 1, 1));
            // Counting the base DEItem_Key type gives 1, so no other kind of key was claimed
            // alongside the iron one.
            Assert.Equal(1, town.inventory.CountItemsOfType<DEItem_Key>());

            // The key survives saving
            var reloaded = DEGameState.FromData(town.ToData());
            Assert.Equal(1, reloaded.inventory.CountItemsOfType<DEItem_Key_Iron>());
        }
        finally
        {
            GameScreen_Town_Home.sendMessageFunc = previous;
            Game.SetLastKnownHomeTown(null);
        }
    }

    [Fact]
    public void InventoryForgesFromItsRequisitesOnly()
    {
        var inventory = new DEInventory();
        var target = DEItem.FromItemTypeId("key_gold");
        var requisites = target.ItemsToFormThis();
        // An empty inventory cannot forge the target.
        Assert.False(inventory.CanForgeItem(target));

        for (int i = 0; i < requisites.Count; i++)
            inventory.AddItem(DEItem.FromItemTypeId(requisites[i].itemTypeId));
        Assert.True(inventory.CanForgeItem(target));

        string error;
        var forged = inventory.ForgeItem(target, out error);
        Assert.Null(error);
        // One item left after forging shows the requisites were consumed. GetByIndex(0) is the
        // same instance ForgeItem returned, and no error is reported.
        Assert.Equal(1, inventory.Count());
        Assert.Same(forged, inventory.GetByIndex(0));
        Assert.Equal("key_gold", forged.itemTypeId);
    }

    // On a device whose locale writes decimals with a comma, units still read their sheets' dot decimals: a
    // grenadier walks at 1.5 and a thief strikes from 0.8 away, not at 15 and from 8.
    [Fact]
    public void UnitsReadTheirSheetsDecimalsOnACommaDecimalDevice()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so parsing with the current culture would misread
        // the sheets' dot decimals.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var grenadier = DEObjectFactory.Create<DEObject_Unit>("grenadier");
            grenadier.level = 1;
            var thief = DEObjectFactory.Create<DEObject_Unit>("thief");
            thief.level = 1;

            Assert.Equal(1.5f, grenadier.spreadsheet.speed);
            Assert.Equal(0.8f, thief.GetAttackRange());
        }
        finally
        {
            // The caller's culture, saved before the switch, is put back even when an assertion
            // fails.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
