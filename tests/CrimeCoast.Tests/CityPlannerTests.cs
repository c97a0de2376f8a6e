/*
 * Drives the server's city planner through a live connection. Each test creates a new player and
 * imports its home town into layout 0. It then edits or copies layouts with batched commands,
 * reads layouts back, and applies one with retrieve_for_editing_uselayouteditorindex. Send routes
 * every request through ServerRequest.Send with the shared errors list. The constructor resets and
 * starts the connection before any request is made. NewPlayerWithLayout0 stores worldId and
 * playerKey in PlayerPrefs before any further request is sent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// The city planner's layouts on the server stand-in: edited with the planner's commands, then used at home.
[Collection("GameServer")]
public class CityPlannerTests
{
    readonly List<string> errors = new List<string>();
    readonly DEServerConnection connection;

    public CityPlannerTests(GameServerFixture server)
    {
        // Error messages from the session callback land in errors, which Send passes along; the
        // title is dropped.
        connection = new DEServerConnection(new ClientSession((title, message) => errors.Add(message)));
        connection.Reset();
        connection.Start();
    }

    DEObjectData Send(string action, Action<DEServerRequest> fields = null)
    {
        return ServerRequest.Send(connection, errors, action, fields, 60);
    }

    // A new player's home town (a mansion, a house, a hutch and roads), imported into layout 0.
    DEGameState NewPlayerWithLayout0()
    {
        DEObjectData newGame = Send("new_game");
        PlayerPrefs.SetInt("HomeTownID", newGame.GetInt("worldId"));
        PlayerPrefs.SetString("playerKey", newGame.GetString("playerKey"));
        // The home state is read before the import, so it is the town the layout starts from.
        DEGameState home = DEGameState.FromData(Send("retrieve_for_editing", r => r.SetInt("worldId", newGame.GetInt("worldId"))));
        Send("cityplanner_import_main_city", r => r.SetInt("layoutIndex", 0));
        return home;
    }

    void EditLayout(int layoutIndex, DEObjectData command)
    {
        DEObjectData batch = new DEObjectData();
        // cityplanner_edit_action takes a batch keyed by position, so a single command goes under
        // key "0".
        batch.SetData("0", command);
        Send("cityplanner_edit_action", r =>
        {
            // layoutIndex is sent as a string here, while the other requests set it as an int.
            r.SetString("layoutIndex", layoutIndex.ToString());
            r.SetData("data", batch);
        });
    }

    DEGameState Layout(int index)
    {
        DEObjectData response = Send("retrieve_city_layout", r => r.SetInt("index", index));
        // Checks that the response echoes the requested index before its data is parsed.
        Assert.Equal(index, response.GetInt("index"));
        return DEGameState.FromData(response.GetData("data"));
    }

    DEGameState UseLayout(int index)
    {
        return DEGameState.FromData(Send("retrieve_for_editing_uselayouteditorindex", r => r.SetInt("layoutIndex", index)));
    }

    static DEObjectData Command(string id, DEObject_Structure structure)
    {
        DEObjectData command = new DEObjectData();
        command.SetString("id", id);
        // A command names its target by the structure's id, which the layouts and the home state
        // share.
        command.SetInt("objectId", structure.id);
        return command;
    }

    [Fact]
    public void A_house_moved_on_a_layout_stands_there_at_home_once_the_layout_is_used()
    {
        DEGameState home = NewPlayerWithLayout0();
        DEObject_Structure house = home.RetrieveFirst<DEObject_House>();
        DEObjectData move = Command("moveStructure", house);
        move.SetVector2("position", new Vector2(31.5f, 14.5f));
        EditLayout(0, move);

        DEGameState layout = Layout(0);
        Vector2 planned = layout.RetrieveObject(house.id).position2D;
        // The move changed the position, yet the layout must still be a valid alternative
        // representation of the home town.
        Assert.NotEqual(house.position2D, planned);
        Assert.True(layout.IsValidAlternativeRepresentationOf(home));

        DEGameState used = UseLayout(0);
        Assert.Equal(planned, used.RetrieveObject(house.id).position2D);
        Assert.Equal(home.ObjectCount(), used.ObjectCount());
        // Reloading with retrieve_for_editing shows that using the layout stored the move, not
        // just returned it.
        DEGameState stored = DEGameState.FromData(Send("retrieve_for_editing", r => r.SetInt("worldId", home.worldId)));
        Assert.Equal(planned, stored.RetrieveObject(house.id).position2D);
    }

    [Fact]
    public void A_copied_layout_without_the_hutch_or_an_empty_one_leaves_the_home_town_as_it_is()
    {
        DEGameState home = NewPlayerWithLayout0();
        DEObject_Structure hutch = home.RetrieveFirst<DEObject_Hutch>();
        Send("cityplanner_copy", r =>
        {
            r.SetInt("sourceIndex", 0);
            r.SetInt("destinationIndex", 1);
        });
        // Only layout 1 loses the hutch; layout 0 keeps it, as the next assertion checks.
        EditLayout(1, Command("remove", hutch));

        Assert.NotNull(Layout(0).RetrieveObject(hutch.id));
        Assert.Null(Layout(1).RetrieveObject(hutch.id));
        // Layout 2 was never written, so it reads back with no objects.
        Assert.Equal(0, Layout(2).ObjectCount());

        foreach (int index in new[] { 1, 2 })
        {
            DEGameState used = UseLayout(index);
            Assert.Equal(hutch.position2D, used.RetrieveObject(hutch.id).position2D);
            // Comparing the serialized text checks the whole town, not just the hutch.
            Assert.Equal(home.ToData().ToString(), used.ToData().ToString());
        }
    }
}
