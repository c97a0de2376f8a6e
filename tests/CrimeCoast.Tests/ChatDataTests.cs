/*
 * Round-trips the data types that chat, the battle log, icons and mafia wars pass around: each
 * object is written to bytes, read back, and the fields and derived properties its callers use are
 * checked. Along the way the tests also exercise behaviour that depends on those fields: list
 * ordering, battle win and star rules, war round timing, icon draw calls, the icon editor's unlock
 * costs, and the vulgarity filter with its word list loaded.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;
using Xunit;

// The chat, battle-log, icon and Mafia Wars data types travel as DEObjectData between client and server;
// each must come back from its data with what its callers read.
public class ChatDataTests
{
    /// <summary>
    /// Encodes to bytes and parses back, so every read-back value has gone through the byte
    /// encoding rather than an in-memory copy.
    /// </summary>
    static DEObjectData Wire(DEObjectData data)
    {
        return DEObjectData.FromBytes(data.ToBytes());
    }

    [Fact]
    public void ChatPlayersChallengesAndIconsKeepWhatTheirCallersReadThroughTheirData()
    {
        // Open private tabs: newest first, one entry per player, renamed in place, removable.
        var tabs = new DEChatPlayerList();
        // Trace: 11 and then 12 are added (reads 12, 11); 11 is renamed in place (still 12, 11);
        // 13 is added in front and then removed, leaving 12 at index 0 and the renamed 11 at index
        // 1.
        tabs.AddOrUpdate(11, "Vito");
        tabs.AddOrUpdate(12, "Sonny");
        tabs.AddOrUpdate(11, "Don Vito");
        tabs.AddOrUpdate(13, "Fredo");
        tabs.RemoveGameState(13);
        var readTabs = DEChatPlayerList.FromData(Wire(tabs.ToData()));
        Assert.Equal(2, readTabs.Count());
        Assert.Equal(12, readTabs.GetByIndex(0).gameStateId);
        Assert.Equal("Don Vito", readTabs.GetByIndex(1).name);
        Assert.True(readTabs.Contains(11));
        Assert.False(readTabs.Contains(13));
        // Removal by index and removal by id together empty the list.
        readTabs.RemoveByIndex(0);
        readTabs.RemoveGameState(11);
        Assert.True(readTabs.IsEmpty());

        // A challenge as the chat reads it back from a message's data, before and after the battle.
        var challenge = new DEChallengeInfo(77, "Vito", 11, "Sonny", 12);
        // A challenge that has not been fought reads battleId -1 and a negative totalDestruction.
        var open = DEObjectDataSerializable<DEChallengeInfo>.FromData(Wire(challenge.ToData()));
        Assert.Equal(77, open.challengeId);
        Assert.Equal("Vito", open.issuerName);
        Assert.Equal("Sonny", open.challengedName);
        Assert.Equal(12, open.challengedId);
        Assert.Equal(-1, open.battleId);
        Assert.True(open.totalDestruction < 0);
        challenge.battleId = 500;
        challenge.totalDestruction = 0.75f;
        // After the battle id and a 0.75 destruction are set, both survive the round trip.
        var fought = DEObjectDataSerializable<DEChallengeInfo>.FromData(Wire(challenge.ToData()));
        Assert.Equal(500, fought.battleId);
        Assert.Equal(0.75f, fought.totalDestruction);

        // An icon keeps its layers; its draw call holds one sprite a drawn layer and the border callers tint.
        var icon = new DEIconDescriptor();
        icon.layers.Add(new DEIconDescriptor.Layer { path = "avatar/background/circle", spriteId = "avatar_background_circle", colorIndex = 2, color = Color.red });
        // This layer has a null spriteId. It reads back as null and adds no sprite to the draw
        // call.
        icon.layers.Add(new DEIconDescriptor.Layer { path = "avatar/hair/none", spriteId = null, colorIndex = 0, color = Color.black });
        icon.layers.Add(new DEIconDescriptor.Layer { path = "avatar/hat/fedora", spriteId = "avatar_hat_fedora", colorIndex = 1, color = Color.white });
        var readIcon = DEIconDescriptor.FromData(Wire(icon.ToData()));
        Assert.Equal(3, readIcon.layers.Count);
        Assert.Equal("avatar/background/circle", readIcon.layers[0].path);
        Assert.Equal("avatar_background_circle", readIcon.layers[0].spriteId);
        Assert.Equal(2, readIcon.layers[0].colorIndex);
        Assert.Equal(Color.red, readIcon.layers[0].color);
        Assert.Null(readIcon.layers[1].spriteId);
        // FromData(null) gives null rather than an empty icon.
        Assert.Null(DEIconDescriptor.FromData(null));

        // With these arguments the icon gets a nine-slice named icon_border; called with no
        // arguments, as further down, it has none.
        UIControl_Container drawn = readIcon.CreateIconDrawCallEx(true, true, "1%ss");
        UIControl_DrawCall drawCall = drawn.FindControl<UIControl_DrawCall>(true);
        Assert.NotNull(drawCall);
        Assert.NotNull(drawn.FindControl<UIControl_NineSlice>("icon_border", true));
        // Collects non-border sprite ids in child order: a flat_white base, then one per layer
        // that has a sprite. The null hair layer is skipped, so three layers give three ids.
        var spriteIds = new List<string>();
        for (int i = 0; i < drawCall.ChildCount(); i++)
        {
            var sprite = drawCall.GetChildByIndex(i) as UIControl_Sprite;
            if (sprite != null && !(sprite is UIControl_NineSlice)) spriteIds.Add(sprite.info.spriteId);
        }
        Assert.Equal(new[] { "flat_white", "avatar_background_circle", "avatar_hat_fedora" }, spriteIds);
        Assert.Null(readIcon.CreateIconDrawCallEx().FindControl<UIControl_NineSlice>("icon_border", true));
    }

    [Fact]
    public void VulgarityFilterMasksAListedWordInsideAMessageAndLeavesCleanTextAlone()
    {
        var loader = Spreadsheet.loadStringFromResource;
        // Swaps in the remote spreadsheet loader so Load can read its word list, and puts the
        // original back in finally so other tests keep it.
        Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
        try
        {
            DEVulgarityFilter.Load();
            // Matching ignores case and works inside a longer word; only the matched letters
            // become asterisks, and the rest of the text stays as it was.
            Assert.Equal("you ****ing rat", DEVulgarityFilter.Filter("you Fucking rat"));
            Assert.Equal("what a ****, pal", DEVulgarityFilter.Filter("what a shit, pal"));
            Assert.True(DEVulgarityFilter.HasVulgarity("BigShitBoss"));

            Assert.Equal("Meet me at the docks", DEVulgarityFilter.Filter("Meet me at the docks"));
            Assert.False(DEVulgarityFilter.HasVulgarity("Don Corleone"));
        }
        finally
        {
            Spreadsheet.loadStringFromResource = loader;
        }
    }


    /// <summary>
    /// A wall with the given id and hit points, recorded into a battle summary to check structure
    /// hit points.
    /// </summary>
    static DEObject_Structure Wall(int id, float hitPoints)
    {
        var wall = new DEObject_Wall { id = id };
        wall.SetHitpoints(hitPoints);
        return wall;
    }

    [Fact]
    public void ChatMessagesBattleSummariesMafiaWarsAndIconEditorsKeepWhatTheirCallersRead()
    {
        // A troop request posted to the mafia chat, with the sender's icon.
        var icon = DEIconEditorNode.DefaultPlayerIcon();
        // The message data is a troop request built from 5, 20 and 3, which reads back as
        // troopRequestId 5 and totalTroopsDonated 3; the icon data goes in as the last argument.
        var sent = DEChatMessage.Create("Vito", "need troops", DETroopRequestData.Create(5, 20, 3).ToData(), 11, 7, "Corleones",
            new DateTime(2026, 3, 1, 10, 0, 0), DEChatMessage.ChatMessageType.TroopRequest, PlayerSummary.GroupStatus.Leader,
            new DateTime(2026, 3, 2), 1234, icon.ToData());
        // Both fields are set after Create, and both survive the round trip.
        sent.id = 42;
        sent.localChatSessionId = "ab12c";
        var message = DEChatMessage.FromData(Wire(sent.ToData()));
        Assert.Equal(42L, message.id);
        Assert.Equal(11, message.gameStateId);
        Assert.Equal("Vito", message.playerName);
        Assert.Equal("need troops", message.messageText);
        Assert.Equal(7, message.groupId);
        Assert.Equal("Corleones", message.groupName);
        Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), message.timeStamp);
        Assert.Equal(DEChatMessage.ChatMessageType.TroopRequest, message.chatMessageType);
        Assert.Equal(PlayerSummary.GroupStatus.Leader, message.senderGroupStatus);
        Assert.Equal(1234, message.power);
        Assert.Equal("ab12c", message.localChatSessionId);
        Assert.Equal(5, message.troopRequestData.troopRequestId);
        Assert.Equal(3, message.troopRequestData.totalTroopsDonated);
        Assert.Equal(icon.layers.Count, DEIconDescriptor.FromData(message.iconDescriptorData).layers.Count);
        Assert.Null(DEChatMessage.FromData(null));

        // A battle as the battle log, a shared replay and the server's check read it.
        var battle = new DEBattleSummary { id = 900, attackerId = 11, attackerName = "Vito", attackerGroupName = "Corleones", defenderId = 12,
            defenderName = "Sonny", defenderGroupId = 3, attackersPointChange = 14, defendersPointChange = -9, currencyATaken = 5000, currencyBTaken = 70,
            percentageDestroyed = 0.8f, isShowdownRaid = true, replayAvailable = true, lastCommandTime = new DateTime(2026, 3, 1), lastCycle = 3600,
            hpd = new byte[] { 1, 2, 3 } };
        // One killed attacking unit and one wall at 120 hit points are recorded; the round trip
        // keeps both.
        battle.AddKilledAttackingHousedUnit(new HousedUnit { objectTypeId = "soldier", level = 1, houseId = 4 });
        battle.SetStructureHitpoints(Wall(8, 120f));
        var log = new DEBattleSummaryList();
        log.Add(new DEBattleSummary { id = 899 });
        log.Add(battle);
        var readLog = DEBattleSummaryList.FromData(Wire(log.ToData()));
        Assert.Equal(2, readLog.count);
        var read = readLog.GetAt(1);
        Assert.Equal(900, read.id);
        Assert.Equal("Vito", read.attackerName);
        Assert.Equal("Sonny", read.defenderName);
        Assert.Equal(3, read.defenderGroupId);
        Assert.Equal(-9, read.defendersPointChange);
        Assert.Equal(5000, read.currencyATaken);
        Assert.Equal(70, read.currencyBTaken);
        // simulatedOnServer was never set, so it reads false.
        Assert.True(read.isShowdownRaid && read.replayAvailable && !read.simulatedOnServer);
        Assert.Equal(new DateTime(2026, 3, 1), read.lastCommandTime);
        Assert.Equal(3600, read.lastCycle);
        Assert.Equal(new byte[] { 1, 2, 3 }, read.hpd);
        Assert.Equal(1, read.killedAttackingHousedUnits.Size());
        // attackerWon and starsAwarded follow percentageDestroyed: 0.8 is a win worth 2 stars,
        // 0.49 is a loss, and 1.0 gives 3 stars.
        Assert.True(read.attackerWon);
        Assert.Equal(2, read.starsAwarded);
        Assert.True(read.VerboseCompare(battle));
        // Changing the wall to 60 hit points makes VerboseCompare report a difference.
        read.SetStructureHitpoints(Wall(8, 60f));
        Assert.False(read.VerboseCompare(battle));
        Assert.False(new DEBattleSummary { percentageDestroyed = 0.49f }.attackerWon);
        Assert.Equal(3, new DEBattleSummary { percentageDestroyed = 1f }.starsAwarded);

        // A war half way through its second round, with leagues and their prizes.
        var war = new DEMafiaWar(3, DE.serverNow.AddHours(-36), 3, TimeSpan.FromHours(24));
        war.clearedToStart = true;
        var bronze = new DEMafiaWarLeague(1, "league_bronze", "icon_league_bronze", 100);
        bronze.prizes.Add(new DEMafiaWarLeague.Prize { ranking = 0, currencyPrize = DECurrencyAmount.Create(DECurrencyType.Gold, 250), distributedAmongTopPlayers = 5 });
        bronze.prizes.Add(new DEMafiaWarLeague.Prize { ranking = 1, mafiaReputationGain = 30 });
        war.leagues.Add(bronze);
        // Leagues are added with required powers 100, 500, 300 and must come back ordered 500,
        // 300, 100.
        war.leagues.Add(new DEMafiaWarLeague(2, "league_gold", "icon_league_gold", 500));
        war.leagues.Add(new DEMafiaWarLeague(4, "league_silver", "icon_league_silver", 300));
        var readWar = DEMafiaWar.FromData(Wire(war.ToData()));
        Assert.Equal(3, readWar.id);
        Assert.True(readWar.isInProgress && readWar.clearedToStart);
        Assert.Equal(1, readWar.currentRound);
        Assert.Equal(3, readWar.rounds);
        Assert.InRange(readWar.timeToEndCurrentRound.TotalHours, 11.9, 12.0);
        Assert.True(new DEMafiaWarMatch(1, 11, 12, 3, 1).IsUnlocked(readWar));
        Assert.Equal(new[] { 500, 300, 100 }, readWar.GetLeaguesOrderedByRequiredPowerDesc().ConvertAll(l => l.requiredPower));
        var league = readWar.GetLeagueById(1);
        Assert.Equal("league_bronze", league.nameTextId);
        Assert.Equal("icon_league_bronze", league.iconName);
        Assert.Equal(250, league.prizes[0].currencyPrize.amount);
        Assert.Equal(DECurrencyType.Gold, league.prizes[0].currencyPrize.currencyType);
        Assert.Equal(5, league.prizes[0].distributedAmongTopPlayers);
        Assert.False(league.prizes[0].isMafiaReputationGain);
        // The prize carrying only a reputation gain reads isMafiaReputationGain; the currency
        // prize does not.
        Assert.True(league.prizes[1].isMafiaReputationGain);
        Assert.Null(readWar.GetLeagueById(9));
        // A war that starts in two hours is not in progress.
        Assert.False(new DEMafiaWar(4, DE.serverNow.AddHours(2), 3, TimeSpan.FromHours(24)).isInProgress);
        var leader = new DEGameState { groupId = 7, groupStatus = PlayerSummary.GroupStatus.Leader };
        var member = new DEGameState { groupId = 7, groupStatus = PlayerSummary.GroupStatus.Member };
        // With the same group, a Leader has authority to join a war and a Member does not.
        Assert.True(DEMafiaWar.HasAuthorityToJoinWar(leader));
        Assert.False(DEMafiaWar.HasAuthorityToJoinWar(member));

        // The player icon editor: a bought option costs until unlocked, and a saved icon configures a new editor.
        var editor = DEIconEditorNode.CreatePlayerIconRoot();
        // With the callback reporting nothing unlocked, the editor's default selections cost
        // nothing.
        Assert.Empty(editor.GetTotalCostToUnlock(path => false));
        var wanted = editor.GetIconDescriptor();
        var hair = wanted.layers.Find(l => l.path == "avatar/hair/none");
        // Swaps the default hair option for long hair at color index 3, then feeds that through
        // bytes into Configure.
        hair.path = "avatar/hair/long";
        hair.colorIndex = 3;
        editor.Configure(DEIconDescriptor.FromData(Wire(wanted.ToData())));
        // While locked, long hair costs 20 gold. Once the callback reports its path unlocked, the
        // cost list is empty.
        var cost = editor.GetTotalCostToUnlock(path => false);
        Assert.Single(cost);
        Assert.Equal(DECurrencyType.Gold, cost[0].currencyType);
        Assert.Equal(20, cost[0].amount);
        Assert.Equal("avatar/hair/long", editor.ListLockedSelectedOptions(path => false)[0].path);
        Assert.Empty(editor.GetTotalCostToUnlock(path => path == "avatar/hair/long"));
        var made = editor.GetIconDescriptor();
        var hairLayer = made.layers.Find(l => l.path == "avatar/hair/long");
        // The layer's sprite id follows its path, and the chosen color index is kept.
        Assert.Equal("avatar_hair_long", hairLayer.spriteId);
        Assert.Equal(3, hairLayer.colorIndex);
        var selected = new List<DEIconEditorNode>();
        editor.ListSelectedOptions(selected);
        var hairOption = selected.Find(n => n.path == "avatar/hair/long");
        Assert.Equal("hair", hairOption.parent.suffix);
        // Under the hair node, long is followed by mohawk and then none.
        Assert.Equal("mohawk", hairOption.NextSibling(true).suffix);
        Assert.Equal("none", hairOption.NextSibling(true).NextSibling(true).suffix);
        // A random setting limited to unlocked options leaves nothing to pay.
        editor.SetRandomUnlockedSetting(path => false);
        Assert.Empty(editor.GetTotalCostToUnlock(path => false));
        Assert.Equal(3, DEIconEditorNode.DefaultMafiaIcon().layers.Count);
    }
}
