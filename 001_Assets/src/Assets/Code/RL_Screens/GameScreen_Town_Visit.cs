using UnityEngine;
using Priralin;

/// <summary>
/// Visiting another player's town: the town is loaded through GameScreen_Load (action retrieve_for_visit) and shown
/// read-only; structures can be selected for info, henchmen and the remote party/cloak actions; the home button leaves.
/// </summary>
public class GameScreen_Town_Visit : GameScreen_Town
{
	public static bool fromMafiaWars = false;

	public static DEServerRequest CreateRetrieveRequest(int townId)
	{
		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "retrieve_for_visit");
		request.SetInt("targetGameStateId", townId); // worldId is the sender's own (DEServerConnection sets it)
		return request;
	}

	public static void GoTo(int townId, bool fromMafiaWars)
	{
		GameScreen_Town_Visit.fromMafiaWars = fromMafiaWars;
		GameScreen_Load.Go(GameScreenId.Town_Visit, CreateRetrieveRequest(townId));
	}

	public override void OnActivate()
	{
		world = DEGameState.FromData(GameScreen_Load.loadedData, null);
		GameScreen_Load.loadedData = null;
		if (world == null || world.worldId < 0)
		{
			UserMessages.ReportId("town_not_found");
			GameScreen_Town_Home.GoTo();
			return;
		}

		base.OnActivate();

		// Selection only: without a send function structures can't be moved.
		Input_StructureMovement.Init(world, null);

		uiGroupManager.Add(new UIGroup_UserMessages());
		uiGroupManager.Add(new UIGroup_HomeButton());
		uiGroupManager.Add(new UIGroup_ResourceMeters_NoRunes());
		uiGroupManager.Add(new UIGroup_StructureOptionsPanel());

		AudioManager.Play("music_home");
		Analytics.LogScreen("townVisit");
	}

	public override void OnDeactivate()
	{
		Input_StructureMovement.Shutdown();
		base.OnDeactivate();
	}

	public override void Update()
	{
		base.Update();
		if (world == null)
		{
			return;
		}

		world.Update();

		if (!UIHandler_AnyInteraction.check && !UIGroupState.fullScreenUIOpen && Game.uiCurrentInteractionPriority <= 0)
		{
			if (Input_StructureMovement.Update())
			{
				Input_MapNavigation.Update();
			}
		}

		DEChatClientManager.Update();
		CheckEscapeKeyPressed();
	}
}
