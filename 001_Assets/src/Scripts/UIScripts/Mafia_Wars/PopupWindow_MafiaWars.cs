using System;
using System.Collections.Generic;
using System.Linq;
using Priralin;
using UnityEngine;

/// <summary>
/// Global pop up window for the Mafia Wars feature.
/// </summary>
public static class PopupWindow_MafiaWars
{
	/// <summary>
	/// Maximum number of commands stored in history (allowing for back and forth navigation).
	/// </summary>
	const int maxHistorySize = 10;

	/// <summary>
	/// A list of all commands executed with `PushCommand*` in the order they were pushed.
	/// </summary>
	static List<MWNavigationCommand> commandHistory = new List<MWNavigationCommand>();

	/// <summary>
	/// The index of the current command in the command history.
	/// </summary>
	static int commandHistoryPosition = -1;

	/// <summary>
	/// The container for the pop up window.
	/// </summary>
	static UIControl_Container popUp = null;
	
	/// <summary>
	/// The current request made to update the pop up.
	/// </summary>
	static DEServerRequest currentRequest = null;

	/// <summary>
	/// Whether or not the pop up window is processing a server request.
	/// </summary>
	public static bool isRequestInProgress
	{
		get { return (currentRequest != null); }
	}

	/// <summary>
	/// Executes the given command and pushes it to the command history stack.
	/// Refreshes this popup window if executed; clears forward navigation
	/// if command is executed.
	/// </summary>
	/// <returns><code>true</code> if the command executed; otherwise <code>false</code>.</returns>
	public static bool PushCommand_ShowYourRaids(int warId)
	{
		return ExecuteCommandAndMaintainHistory(new MWNavigationCommand_ShowYourRaids(warId));
	}

	/// <summary>
	/// Executes the given command and pushes it to the command history stack.
	/// Refreshes this popup window if executed; clears forward navigation
	/// if command is executed.
	/// </summary>
	/// <returns><code>true</code> if the command executed; otherwise <code>false</code>.</returns>
	public static bool PushCommand_ShowWarOverview(int warId)
	{
		return ExecuteCommandAndMaintainHistory(new MWNavigationCommand_ShowWarOverview(warId));
	}

	/// <summary>
	/// Executes the given command and pushes it to the command history stack.
	/// Refreshes this popup window if executed; clears forward navigation
	/// if command is executed.
	/// </summary>
	/// <returns><code>true</code> if the command executed; otherwise <code>false</code>.</returns>
	public static bool PushCommand_ShowMafia(int warId, int groupId)
	{
		return ExecuteCommandAndMaintainHistory(new MWNavigationCommand_ShowMafia(warId, groupId));
	}

	/// <summary>
	/// Executes the given command and pushes it to the command history stack.
	/// Refreshes this popup window if executed; clears forward navigation
	/// if command is executed.
	/// </summary>
	/// <returns><code>true</code> if the command executed; otherwise <code>false</code>.</returns>
	public static bool PushCommand_ShowLeague(int warId, int leagueId)
	{
		return ExecuteCommandAndMaintainHistory(new MWNavigationCommand_ShowLeague(warId, leagueId));
	}

	/// <summary>
	/// Executes the given command and pushes it to the command history stack.
	/// Refreshes this popup window if executed; clears forward navigation
	/// if command is executed.
	/// </summary>
	/// <returns><code>true</code> if the command executed; otherwise <code>false</code>.</returns>
	public static bool PushCommand_ShowYourMafia(int warId)
	{
		return ExecuteCommandAndMaintainHistory(new MWNavigationCommand_ShowYourMafia(warId));
	}

	/// <summary>
	/// Executes the given command and pushes it to the command history stack.
	/// Refreshes this popup window if executed; clears forward navigation
	/// if command is executed.
	/// </summary>
	/// <returns><code>true</code> if the command executed; otherwise <code>false</code>.</returns>
	public static bool PushCommand_ShowYourLeague(int warId)
	{
		return ExecuteCommandAndMaintainHistory(new MWNavigationCommand_ShowYourLeague(warId));
	}

	/// <summary>
	/// Performs necessary clean up to prepare for a new set of commands to be executed.
	/// </summary>
	private static void CleanUp()
	{
		popUp = null;
		currentRequest = null;
	}

	/// <summary>
	/// Constructs and displays this pop up window. Must not be called when pop up window is already open.
	/// Will display the first command in the history, or the first command in the war with ID 0 if no
	/// navigation has been done in this session.
	/// </summary>
	public static void Display()
	{
		popUp = UISystem.CreateControl<UIControl_Container>("popUpWindow_MafiaWars");
		popUp.MakeInfoUnique().id = "popUpWindow";
		popUp.FindHandler<UIHandler_PopUpCloser>().onCloseDelegate = CleanUp;
		popUp.FindHandler<UIHandler_PopUpCloser>().onStartClosingDelegate = delegate()
		{
			// Search for any UIHandler_MafiaWarsNews and remove them.
			List<UIHandler_MafiaWarsNews> newsList = popUp.FindHandlers<UIHandler_MafiaWarsNews>(true);
			for (int i = 0; i < newsList.Count; ++i)
			{
				if (newsList[i].owner != null)
				{
					newsList[i].owner.AddToHandlerRemoveList(newsList[i]);
				}
			}
			
			List<UIHandler_MafiaWarsButtonColor> buttonsList = popUp.FindHandlers<UIHandler_MafiaWarsButtonColor>(true);
			for (int i = 0; i < buttonsList.Count; ++i)
			{
				if (buttonsList[i].owner != null)
				{
					buttonsList[i].owner.AddToHandlerRemoveList(buttonsList[i]);
				}
			}
			
			// Call `OnRemove` on `UIControl_Prefab` to prevent a DEListenerObject warning.
			popUp.Accept((UIControl cw, int depth) => {
				if (cw is UIControl_Prefab)
				{
					(cw as UIControl_Prefab).OnRemove();
					cw.RemoveFromTree();
					return VisitResult.Continue;
				}
				
				return VisitResult.Continue;
			});
		};
		popUp.MakeInfoUnique().interactionPriority = 10;
		popUp.MakeInfoUnique().zOffset = -1048;
		popUp.FindControl<UIControl_Container>("back_button", true).FindControl<UIControl_Button>(true).AddHandler(
		delegate(UIControl cw)
		{
			(cw as UIControl_Button).enabled = (commandHistoryPosition > 0);
			return true;
		},
		HandleBackButtonPressed);
		popUp.FindControl<UIControl_Container>("forward_button", true).FindControl<UIControl_Button>(true).AddHandler(
		delegate(UIControl cw)
		{
			(cw as UIControl_Button).enabled = (commandHistoryPosition < (commandHistory.Count - 1));
			return true;
		},
		HandleForwardButtonPressed);
		popUp.FindControl<UIControl_Container>("refresh_button", true).FindControl<UIControl_Button>(true).AddHandler(null, HandleRefreshButtonPressed);
		popUp.FindControl<UIControl_Container>("overview_button", true).FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl cw)
		{
			PushCommand_ShowWarOverview(-1);
		});
		popUp.FindControl<UIControl_Container>("you_button", true).FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl cw)
		{
			PushCommand_ShowYourRaids(-1);
		});
		popUp.FindControl<UIControl_Container>("your_league_button", true).FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl cw)
		{
			PushCommand_ShowYourLeague(-1);
		});
		popUp.FindControl<UIControl_Container>("your_mafia_button", true).FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl cw)
		{
			PushCommand_ShowYourMafia(-1);
		});
		popUp.FindControl<UIControl_Container>("close_button", true).FindControl<UIControl_Button>(true).AddHandler(
			null,
			delegate(UIControl cw)
		{
			PopupWindows.CloseAllPopUpWindows();
		});
		Game.uiSafeArea.Add(popUp);

		if (commandHistory.Count > 0)
		{
			HandleRefreshButtonPressed(null);
		}
		else
		{
			PushCommand_ShowWarOverview(-1);
		}
	}

	/// <summary>
	/// Handler for back button presses on pop up window. Immediately executes the command before the current command.
	/// Clears forward navigation.
	/// </summary>
	private static void HandleBackButtonPressed(UIControl c)
	{
		if (isRequestInProgress || commandHistoryPosition <= 0)
		{
			return; // Nothing to navigate back to.
		}
		
		--commandHistoryPosition;
		MWNavigationCommand command = commandHistory[commandHistoryPosition];
		ExecuteCommand(command);
	}
	
	/// <summary>
	/// Handler for forward button presses on pop up window. Immediately executes the command after the current command.
	/// </summary>
	private static void HandleForwardButtonPressed(UIControl c)
	{
		if (isRequestInProgress || commandHistoryPosition >= (commandHistory.Count - 1))
		{
			return; // Nothing to navigate forward to.
		}
		
		++commandHistoryPosition;
		MWNavigationCommand command = commandHistory[commandHistoryPosition];
		ExecuteCommand(command);
	}

	/// <summary>
	/// Handler for refresh button presses on pop up window. Re-executes the current command in history.
	/// </summary>
	private static void HandleRefreshButtonPressed(UIControl c)
	{
		if (isRequestInProgress || commandHistoryPosition < 0)
		{
			return; // Nothing to refresh.
		}
		
		MWNavigationCommand command = commandHistory[commandHistoryPosition];
		ExecuteCommand(command);
	}

	/// <summary>
	/// Executes the given command, Pushes it to the command history, removes all forward navigation from
	/// the history, and links it to the post response refresh behaviour.
	/// </summary>
	/// <returns><code>true</code> if the command executed; otherwise <code>false</code>.</returns>
	public static bool ExecuteCommandAndMaintainHistory(MWNavigationCommand command)
	{
		if (!ExecuteCommand(command))
		{
			return false;
		}
		
		++commandHistoryPosition;
		
		// Remove forward navigation in history.
		while (commandHistoryPosition < commandHistory.Count)
		{
			commandHistory.RemoveAt(commandHistory.Count - 1);
		}
		
		commandHistory.Add(command);
		
		// Assertion that every command executed goes to the end of the history list.
		if (commandHistoryPosition != (commandHistory.Count - 1))
		{
			DEDebug.LogError("Assertion error");
		}

		// Remove if we have exceeded our max history size.
		while (commandHistory.Count > maxHistorySize)
		{
			commandHistory.RemoveAt(0);
			--commandHistoryPosition;
		}
		
		return true;
	}
	
	/// <summary>
	/// Executes a command without maintaining the history.
	/// </summary>
	public static bool ExecuteCommand(MWNavigationCommand command)
	{
		if (isRequestInProgress || popUp == null)
		{
			return false;
		}
		
		DEServerRequest request = command.Execute(popUp);
		
		if (request == null)
		{
			return false;
		}
		
		Action<DEObjectData> callback = request.responseCallback;
		request.SetResponseCallback(
			delegate(DEObjectData responseData)
			{
				if (popUp != null)
				{
					currentRequest = null;
					callback(responseData);
				}
				else
				{
					DEDebug.Log("Pop up closed before request could be processed.");
				}
			});
		
		Game.serverConnection.Enqueue(request);
		currentRequest = request;
		return true;
	}
}
