using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;
using Xunit;

// The chat, battle-log, icon and Mafia Wars data types travel as DEObjectData between client and server;
// each must come back from its data with what its callers read.
public class ChatDataTests
{
    static DEObjectData Wire(DEObjectData data)
    {
        return DEObjectData.FromBytes(data.ToBytes());
    }

    [Fact]
    public void ChatPlayersChallengesAndIconsKeepWhatTheirCallersReadThroughTheirData()
    {
        // Open private tabs: newest first, one entry per player, renamed in place, removable.
        var tabs = new DEChatPlayerList();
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
        readTabs.RemoveByIndex(0);
        readTabs.RemoveGameState(11);
        Assert.True(readTabs.IsEmpty());

        // A challenge as the chat reads it back from a message's data, before and after the battle.
        var challenge = new DEChallengeInfo(77, "Vito", 11, "Sonny", 12);
        var open = DEObjectDataSerializable<DEChallengeInfo>.FromData(Wire(challenge.ToData()));
        Assert.Equal(77, open.challengeId);
        Assert.Equal("Vito", open.issuerName);
        Assert.Equal("Sonny", open.challengedName);
        Assert.Equal(12, open.challengedId);
        Assert.Equal(-1, open.battleId);
        Assert.True(open.totalDestruction < 0);
        challenge.battleId = 500;
        challenge.totalDestruction = 0.75f;
        var fought = DEObjectDataSerializable<DEChallengeInfo>.FromData(Wire(challenge.ToData()));
        Assert.Equal(500, fought.battleId);
        Assert.Equal(0.75f, fought.totalDestruction);

        // An icon keeps its layers; its draw call holds one sprite a drawn layer and the border callers tint.
        var icon = new DEIconDescriptor();
        icon.layers.Add(new DEIconDescriptor.Layer { path = "avatar/background/circle", spriteId = "avatar_background_circle", colorIndex = 2, color = Color.red });
        icon.layers.Add(new DEIconDescriptor.Layer { path = "avatar/hair/none", spriteId = null, colorIndex = 0, color = Color.black });
        icon.layers.Add(new DEIconDescriptor.Layer { path = "avatar/hat/fedora", spriteId = "avatar_hat_fedora", colorIndex = 1, color = Color.white });
        var readIcon = DEIconDescriptor.FromData(Wire(icon.ToData()));
        Assert.Equal(3, readIcon.layers.Count);
        Assert.Equal("avatar/background/circle", readIcon.layers[0].path);
        Assert.Equal("avatar_background_circle", readIcon.layers[0].spriteId);
        Assert.Equal(2, readIcon.layers[0].colorIndex);
        Assert.Equal(Color.red, readIcon.layers[0].color);
        Assert.Null(readIcon.layers[1].spriteId);
        Assert.Null(DEIconDescriptor.FromData(null));

        UIControl_Container drawn = readIcon.CreateIconDrawCallEx(true, true, "1%ss");
        UIControl_DrawCall drawCall = drawn.FindControl<UIControl_DrawCall>(true);
        Assert.NotNull(drawCall);
        Assert.NotNull(drawn.FindControl<UIControl_NineSlice>("icon_border", true));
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
        Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
        try
        {
            DEVulgarityFilter.Load();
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
}
