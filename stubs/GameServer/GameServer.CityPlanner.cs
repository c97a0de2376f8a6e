// The city planner's part of the server stand-in: each player's layouts (DEGameState data, three of them), kept in
// <dataFolder>/layouts_<worldId>.txt under their index ("0".."2"), edited, copied, filled from the home town, and
// used at home (the home town's structures placed as a layout says).
using System;
using Priralin;

public partial class GameServer
{
    partial void AddCityPlannerActions()
    {
        actions.Add("retrieve_city_layout", RetrieveCityLayout);
        actions.Add("cityplanner_edit_action", CityPlannerEditAction);
        actions.Add("cityplanner_copy", CityPlannerCopy);
        actions.Add("cityplanner_import_main_city", CityPlannerImportMainCity);
        actions.Add("retrieve_for_editing_uselayouteditorindex", RetrieveForEditingUseLayout);
    }

    static string LayoutsName(int worldId)
    {
        return "layouts_" + worldId;
    }

    // The kept layout (an empty one, without object0, when there is none yet).
    DEObjectData LoadLayout(int worldId, int layoutIndex)
    {
        return LoadKept(LayoutsName(worldId)).GetData(layoutIndex.ToString()) ?? new DEObjectData();
    }

    void SaveLayout(int worldId, int layoutIndex, DEObjectData layout)
    {
        DEObjectData layouts = LoadKept(LayoutsName(worldId));
        layouts.SetData(layoutIndex.ToString(), layout);
        SaveKept(LayoutsName(worldId), layouts);
    }

    DEObjectData RetrieveCityLayout(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;

        int index = request.GetInt("index");
        DEObjectData response = new DEObjectData();
        response.SetInt("index", index);
        response.SetData("data", LoadLayout(request.GetInt("worldId"), index));
        return response;
    }

    // Applies the batched commands to the layout as the planner screen does: the layout with the home town's
    // structure states, without removables; a building put on it ("importFromOtherGameState") comes from the home
    // town (GameScreen_Town_CityPlanner.currentCity).
    DEObjectData CityPlannerEditAction(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;

        int worldId = request.GetInt("worldId");
        int layoutIndex = int.Parse(request.GetString("layoutIndex"));
        DEGameState home = DEGameState.FromData(townData);
        DEGameState layout = DEGameState.FromData(LoadLayout(worldId, layoutIndex));
        layout.ImportObjectStatesFrom(home);
        layout.RemoveAllRemovables();
        layout.worldId = home.worldId;

        GameScreen_Town_CityPlanner.currentCity = home;
        try
        {
            if (!layout.ProcessMessages(request.GetData("data")))
                Console.WriteLine("cityplanner_edit_action: not every command applied to layout " + layoutIndex + " of world " + worldId);
        }
        finally
        {
            GameScreen_Town_CityPlanner.currentCity = null;
        }
        layout.ProcessAddAndRemoveLists();
        layout.Update();
        SaveLayout(worldId, layoutIndex, layout.ToData());
        return new DEObjectData();
    }

    DEObjectData CityPlannerCopy(DEObjectData request)
    {
        if (LoadTown(request) == null)
            return null;

        int worldId = request.GetInt("worldId");
        SaveLayout(worldId, request.GetInt("destinationIndex"), LoadLayout(worldId, request.GetInt("sourceIndex")));
        return new DEObjectData();
    }

    // The layout becomes a copy of the home town without its removables, as the planner screen makes it.
    DEObjectData CityPlannerImportMainCity(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;

        DEGameState layout = DEGameState.FromData(townData);
        layout.RemoveAllRemovables();
        SaveLayout(request.GetInt("worldId"), request.GetInt("layoutIndex"), layout.ToData());
        return new DEObjectData();
    }

    // The home town as retrieve_for_editing gives it, its structures first placed as the layout says when the
    // layout is a valid alternative representation of it (the same structures): the layout's structures take the
    // home town's states, the home town's removables find room on it, and the home town takes its objects.
    DEObjectData RetrieveForEditingUseLayout(DEObjectData request)
    {
        DEObjectData townData = LoadTown(request);
        if (townData == null)
            return null;

        int worldId = request.GetInt("worldId");
        int layoutIndex = request.GetInt("layoutIndex");
        DEObjectData layoutData = LoadLayout(worldId, layoutIndex);
        DEGameState home = DEGameState.FromData(townData);
        DEGameState layout = DEGameState.FromData(layoutData);
        if (!layoutData.ContainsKey("object0") || !layout.IsValidAlternativeRepresentationOf(home) || !layout.ImportObjectStatesFrom(home))
        {
            Console.WriteLine("retrieve_for_editing_uselayouteditorindex: layout " + layoutIndex + " of world " + worldId + " does not hold the home town's structures; not used");
            return townData;
        }

        layout.ImportRemovablesFrom(home);
        home.UseObjectsFrom(layout);
        home.lastFixedStructureId = Math.Max(home.lastFixedStructureId, layout.lastFixedStructureId);
        SaveTown(worldId, request.GetString("playerKey"), home.ToData());
        return LoadTown(request);
    }
}
