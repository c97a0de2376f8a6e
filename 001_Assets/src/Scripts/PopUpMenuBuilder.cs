/*
 * Collects text options with their actions, colours and enabled flags, then builds them into a
 * container of buttons stacked at a screen point. A static list tracks each built menu, and
 * building a new menu first closes all the others. Display places the menu near the current
 * pointer inside the UI safe area. The static helpers assemble the usual options for another
 * player (visit, message, stats, mafia, attack) and show them.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

/// <summary>
/// A small menu of text buttons that pops up where the player tapped (player and mafia options: visit, message, stats,
/// attack, block, report, kick...). A tap on an option closes the menu and runs it; a tap elsewhere just closes it.
/// </summary>
public class PopUpMenuBuilder
{
	/// <summary>
	/// One pending menu entry, captured by its button's handler in Build.
	/// </summary>
	private class Option
	{
		public string text;
		public Action<UIControl> action;
		public Color color;
		public bool enabled;
	}

	/// <summary>
	/// Width and height in %ss units. Build reuses the width for the menu and stacks buttons
	/// buttonSpacingSS apart, so 3 options give a 27%ss tall menu.
	/// </summary>
	private const string buttonSize = "32%ss,8%ss";
	private const float buttonSpacingSS = 9f;

	/// <summary>
	/// Shared by all builders: Build adds each menu here and Close removes it.
	/// </summary>
	private static List<UIControl_Container> openMenus = new List<UIControl_Container>();

	private List<Option> options = new List<Option>();

	public int optionCount { get { return options.Count; } }

	public void AddButton(string text, Action<UIControl> action, int index = -1, bool enabled = true)
	{
		AddButton(text, action, Color.white, index, enabled);
	}

	public void AddButton(string text, Action<UIControl> action, Color color, int index = -1, bool enabled = true)
	{
		Option option = new Option { text = text, action = action, color = color, enabled = enabled };
		// An index below 0 or past the end appends the option. Otherwise the option is inserted,
		// so index 0 puts it first and index == Count also appends.
		if (index < 0 || index > options.Count)
		{
			options.Add(option);
		}
		else
		{
			options.Insert(index, option);
		}
	}

	public UIControl_Container Build(Vector2 position, int interactionPriority, float zOffset)
	{
		// Any menu that is already open is closed before the new one is built.
		CloseAllPopUpMenus();

		UIControl_Container menu = new UIControl_Container();
		menu.SetInfo(new UIControlInfo());
		menu.info.id = "popUpMenu";
		menu.info.align = "top left";
		menu.info.offset = position.x + "," + position.y;
		// Height grows with the option count: 4 options × 9 = 36%ss.
		menu.info.size = buttonSize.Split(',')[0] + "," + (options.Count * buttonSpacingSS) + "%ss";
		menu.info.interactionPriority = interactionPriority;
		menu.info.zOffset = zOffset;
		menu.info.keepWithinView = true;

		List<UIControl_Container> buttons = new List<UIControl_Container>();
		for (int i = 0; i < options.Count; i++)
		{
			// Declared inside the loop body, so each handler closure captures its own option
			// rather than a shared variable.
			Option option = options[i];
			UIControl_Container button = UIGroup.CreateTextButton(option.text, option.color, buttonSize);
			button.info.align = "top left";
			button.info.offset = "0," + (i * buttonSpacingSS) + "%ss";
			if (option.enabled)
			{
				// Closes this menu before running the action. A null action is skipped, so the tap
				// then only closes the menu.
				button.FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl c)
				{
					Close(menu);
					if (option.action != null)
					{
						option.action(c);
					}
				});
			}
			else
			{
				// Disabled options get no handler and are drawn disabled.
				UIGroup.DisableButton(button, false);
			}
			menu.Add(button, false);
			buttons.Add(button);
		}

		// A tap outside the options closes the menu (not the tap that opened it).
		int builtOnFrame = Time.frameCount;
		menu.AddHandler(delegate(UIControl c)
		{
			// Only a left-button release on a later frame than the build can close the menu.
			if (Time.frameCount == builtOnFrame || !Input.GetMouseButtonUp(0))
			{
				return true;
			}
			// Flips the y axis to a top-left origin, as Display does, before testing the pointer
			// against the button rects.
			Vector2 pointer = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			for (int i = 0; i < buttons.Count; i++)
			{
				// A release over any button is left to that button's own handler.
				if (buttons[i].ComputeScreenRect().Contains(pointer))
				{
					return true;
				}
			}
			// The release landed outside every button, so the menu closes without running an
			// action.
			Close(menu);
			return true;
		});

		openMenus.Add(menu);
		return menu;
	}

	public UIControl_Container Display(int interactionPriority = 34, float zOffset = RenderZOffsets.POP_UP_MENUS)
	{
		// Subtracts 25 from both axes, putting the menu's top-left corner just above and left of
		// the pointer. keepWithinView is set in Build.
		Vector2 position = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) - Vector2.one * 25.0f;
		return Game.uiSafeArea.Add(Build(position, interactionPriority, zOffset), true);
	}

	private static void Close(UIControl_Container menu)
	{
		// Removes the menu from the open list first, then detaches it only if it still has a
		// parent, so closing a detached menu just updates the list.
		openMenus.Remove(menu);
		if (menu.parent != null)
		{
			menu.RemoveFromTree();
		}
	}

	public static void CloseAllPopUpMenus()
	{
		// Each pass removes the first entry through Close, so the loop ends once the list is
		// empty.
		while (openMenus.Count > 0)
		{
			Close(openMenus[0]);
		}
	}

	#region Player options

	public static void DisplayPlayerOptionsPopUp(string playerName, int gameStateId, int groupId)
	{
		PopUpMenuBuilder builder = CreateBuilderWithPlayerOptions(playerName, gameStateId, groupId, true, false);
		if (builder != null)
		{
			builder.Display();
		}
	}

	/// <summary>Visit, (private message), stats and (mafia) for another player; null for oneself or no player.</summary>
	public static PopUpMenuBuilder CreateBuilderWithPlayerOptions(string playerName, int gameStateId, int groupId, bool addChatOption, bool fromMafiaWars)
	{
		// Returns no builder for a negative id, before the home town is known, or for the player's
		// own town. Callers check for null.
		if (gameStateId < 0 || Game.lastKnownHomeTown == null || gameStateId == Game.lastKnownHomeTown.worldId)
		{
			return null;
		}

		// Options appear in this order: visit, then message, stats and mafia.
		PopUpMenuBuilder builder = CreateBuilderWithVisitOption(gameStateId, fromMafiaWars);
		if (addChatOption)
		{
			builder.AddChatOption(gameStateId, playerName);
		}
		builder.AddStatsOption(gameStateId);
		// The mafia option appears only when the target has a non-negative group id.
		if (groupId >= 0)
		{
			builder.AddButton(UIText.Get("mafia"), delegate(UIControl c)
			{
				PopupWindows.CloseAllPopUpWindows();
				PopupWindow_GroupView.Display(groupId);
			}, Color.yellow);
		}
		return builder;
	}

	public static PopUpMenuBuilder CreateBuilderWithVisitOption(int gameStateId, bool fromMafiaWars)
	{
		PopUpMenuBuilder builder = new PopUpMenuBuilder();
		builder.AddButton(UIText.Get("visit"), delegate(UIControl c)
		{
			PopupWindows.CloseAllPopUpWindows();
			GameScreen_Town_Visit.GoTo(gameStateId, fromMafiaWars);
		}, UIColor.green);
		return builder;
	}

	public void AddChatOption(int gameStateId, string playerName)
	{
		AddButton(UIText.Get("private_message"), delegate(UIControl c)
		{
			PopupWindows.CloseAllPopUpWindows();
			DEChatClientManager.AddToOpenTabsList(gameStateId, playerName);
			DEChatClient client = DEChatClientManager.AddOrUpdatePeerToPeerChatClient(gameStateId, playerName);
			UIGroup_ChatWindow chat = UIGroup_ChatWindow.Find();
			if (chat != null && client != null)
			{
				chat.UpdateChatPanelsAndTabs();
				chat.HandleSelectClientTab(client);
			}
		}, Color.blue);
	}

	/// <summary>Fetches the player's town and shows its stats.</summary>
	public void AddStatsOption(int gameStateId)
	{
		AddButton(UIText.Get("stats"), delegate(UIControl c)
		{
			// A new request is built and queued on each tap. The stats window opens only if the
			// response parses into a game state.
			DEServerRequest request = GameScreen_Town_Visit.CreateRetrieveRequest(gameStateId);
			request.SetResponseCallback(delegate(DEObjectData data)
			{
				DEGameState gameState = DEGameState.FromData(data, null);
				if (gameState != null)
				{
					PopupWindow_PlayerStats.Display(gameState, false);
				}
			});
			Game.serverConnection.Enqueue(request);
		});
	}

	/// <summary>Attack this player with a bully card, when the player holds one and the target isn't in the player's mafia.</summary>
	public void AddAttackPlayerMenuOption(int gameStateId, string playerName, int groupId)
	{
		DEGameState home = Game.lastKnownHomeTown;
		// The bully count is looked up by the type id of a fresh DEItem_Bully. With no home town,
		// inventory or bully item, no option is added.
		if (home == null || home.inventory == null || home.inventory.CountItemsOfTypeId(new DEItem_Bully().itemTypeId) <= 0)
		{
			return;
		}
		// Members of the player's own mafia can't be attacked. A negative groupId skips this
		// check.
		if (groupId >= 0 && groupId == home.groupId)
		{
			return;
		}
		AddButton(UIText.Get("attack"), delegate(UIControl c)
		{
			PopupWindows.CloseAllPopUpWindows();
			GameScreen_Town_Battle_Attack.GoTo_BullyAttack(home, gameStateId, playerName);
		}, Color.red);
	}

	#endregion
}
