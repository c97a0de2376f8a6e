/*
 * Shows one chat channel as a scrollable grid of message controls and builds the pop-up menus and
 * server requests that those messages offer. The owner calls Update each frame. UpdateMessageGrid
 * then rebuilds the whole grid from the DEChatClient, but only when the client's last message or
 * its set of message ids has changed. Each message type is turned into a control by its own Create
 * method, and every one of them starts from CreateBaseMessageControl. The static menu helpers add
 * buttons to a PopUpMenuBuilder; the confirmed actions enqueue DEServerRequests and handle the
 * replies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UI_ChatPanel
{
	/// <summary>
	/// Root container of the chat UI; null after Shutdown until CreatePanel runs again, and most
	/// entry points return early while it is null.
	/// </summary>
	public UIControl_Container panel;
	/// <summary>
	/// Hash of the client's last message at the last rebuild, compared against it to skip rebuilds;
	/// Recreate resets it to 0.
	/// </summary>
	int lastMessageHashCode = 0;
	DEChatClient _chatClient;
	/// <summary>
	/// Ids of the messages placed in the grid by the last rebuild, passed to the client to detect
	/// removed or replaced messages; Shutdown nulls it and UpdateMessageGrid recreates it.
	/// </summary>
	List<long> displayedMessageIds = new List<long>();

	public UI_ChatPanel(DEChatClient chatClient)
	{
		_chatClient = chatClient;

		if(chatClient == null)
		{
			DEDebug.LogError("chatClient is null");
		}

		if(this.panel != null)
		{
			DEDebug.LogError("Already showing()?");
			return;
		}

		CreatePanel();
	}

	bool isPublicChat
	{
		get
		{
			return _chatClient.isPublicChat;
		}
	}

	bool isMafiaChat
	{
		get
		{
			return _chatClient.isMafiaChat;
		}
	}

	bool isPlayerToPlayerChat
	{
		get
		{
			return _chatClient.isPlayer2PlayerChat;
		}
	}

	public DEChatClient chatClient
	{
		get
		{
			return _chatClient;
		}
	}

	void CreatePanel()
	{
		// Builds the panel from the "chat_panel_inner" UI definition; the grid, status label and
		// scroll pane that UpdateMessageGrid looks up are found inside it by name or type.
		this.panel = UISystem.CreateControl<UIControl_Container>("chat_panel_inner");
	}

	public void Shutdown()
	{
		// Detaches the panel from the UI tree so it stops drawing; after this UpdateMessageGrid
		// logs and returns until Recreate is called.
		if(this.panel != null)
		{
			this.panel.RemoveFromTree();
			this.panel = null;
		}

		displayedMessageIds = null;
	}

	public void Recreate()
	{
		Shutdown();
		// Zeroing the stored hash makes the next UpdateMessageGrid see a changed last message, so
		// the new empty panel is filled instead of skipped.
		lastMessageHashCode = 0;
		CreatePanel();
	}

	public void Update()
	{
		UpdateMessageGrid();
	}

	void UpdateMessageGrid()
	{
		if(this.panel == null)
		{
			DEDebug.LogError("panel is null");
			return;
		}

		var contents = this.panel.FindControl<UIControl_Grid>(true);
		if(contents == null)
		{
			DEDebug.LogError("Unable to find grid");
			return;
		}

		// The central label shows the channel state: no group, no messages, or a ban countdown. An
		// empty string hides it once messages exist.
		var clientState = this.panel.FindControl<UIControl_Label>("chatCentralText", true);
		if(clientState != null) 
		{
			// In a group chat with no group, the grid is emptied and DrawCallChanged is called so
			// the removal reaches the screen.
			if(isMafiaChat && !Game.UserBelongsToAGroup())
			{
				clientState.text = UIText.Get("chat_nogroup");
				if(contents != null && contents.ChildCount() > 0)
				{
					contents.RemoveAll();
					contents.DrawCallChanged();
				}
			}
			else if(_chatClient.hasReceivedMessages)
			{
				if(_chatClient.messageCount == 0)
				{
					clientState.text = UIText.Get("chat_nomessages");
				}
				else
				{
					clientState.text = string.Empty;
				}
			}

			// A public-chat ban puts the remaining ban time in the label and returns before the
			// grid is rebuilt, so the grid keeps what it last showed.
			if(isPublicChat && Game.lastKnownHomeTown.isBannedFromChat)
			{
				clientState.text = UIText.Get("banned_from_chat", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.bannedFromChatUntil.Subtract(DE.serverNow), true));
				return;
			}
		}

		// The rebuild is skipped only when the last message hashes the same and every displayed id
		// is still held by the client. A change to either, such as a new message or a replaced
		// older one, forces a full rebuild.
		bool containsAllMsgIds = _chatClient.ContainsAllMessageIds(displayedMessageIds);
		DEChatMessage lastMessage = _chatClient.lastMessage;
		if(lastMessage == null || (lastMessage.GetHashCode() == lastMessageHashCode && containsAllMsgIds == true))
		{
			return;
		}

		var scrollPane = this.panel.FindControl<UIControl_ScrollPane>("chat_messages", true);
		// Scroll state and the first tagged child's screen y are captured before RemoveAll, so the
		// view can be pinned to that same message after the rebuild.
		var scrollPaneStatePrev = scrollPane.scrollPaneState;
		float prevGridYPos = 0f;
		string prevControlId = null;
		if(contents.ChildCount() > 0)
		{
			// The first child with metadata (a message id, set below) becomes the anchor; its id
			// is used to find the same message again after rebuilding.
			for(int i=0;i<contents.ChildCount();i++)
			{
				var childControl = contents.GetChildByIndex(i) as UIControl;
				if(childControl != null && childControl.info.metadata != null)
				{
					prevGridYPos = childControl.ComputeScreenRect().y;
					prevControlId = childControl.info.metadata;

					break;
				}
			}
		}
		contents.RemoveAll();

		if(displayedMessageIds == null)
		{
			displayedMessageIds = new List<long>();
		}
		// Ids are recorded for every message walked, including types that produce no control, so
		// ContainsAllMessageIds matches the client's full list.
		displayedMessageIds.Clear();
		// Walks client indices from the highest down to 0, so the grid lists them in reverse index
		// order.
		for(int i=_chatClient.messageCount-1;i>=0;i--)
		{
			var message = _chatClient.GetMessage(i, true);
			displayedMessageIds.Add(message.id);
			UIControl_Container messageControl = null;
			switch(message.chatMessageType)
			{
				case DEChatMessage.ChatMessageType.Text:
					string controlType = "chat_message";
					// Messages sent by the local player's world use the inverted layout.
					if(message.gameStateId == Game.lastKnownHomeTown.worldId) {

						controlType = "chat_message_inverted";
					}

					// Sender options are offered in public and player-to-player chats. In group
					// chat the group name is left out, and CreateBaseMessageControl shows the
					// sender's group status instead.
					messageControl = CreateTextMessageControl(message, this._chatClient.isPublicChat || this._chatClient.isPlayer2PlayerChat, true, controlType, true);
					break;

				case DEChatMessage.ChatMessageType.SystemText:
					messageControl = CreateSystemTextMessageControl(message, this._chatClient.isPublicChat);
					break;

				case DEChatMessage.ChatMessageType.ReplayShare:
					messageControl = CreateSharedReplayMessageControl(message, this._chatClient.isPublicChat);
					break;

				case DEChatMessage.ChatMessageType.TroopRequest:
					messageControl = CreateTroopRequestControl(message);
					break;

				case DEChatMessage.ChatMessageType.RequestToJoin:
					messageControl = CreateRequestToJoinControl(message);
					break;

				case DEChatMessage.ChatMessageType.Denounced:
					messageControl = CreateMessageControl_Snitched(message);
					break;

				case DEChatMessage.ChatMessageType.DenouncedKnownWho:
					messageControl = CreateMessageControl_SnitchedKnowWho(message);
					break;

				case DEChatMessage.ChatMessageType.Challenge:
					messageControl = CreateChallengeMessageControl(message);
					break;

				case DEChatMessage.ChatMessageType.ChallengeUpdate:
					// Update-type messages get no control of their own here and are only counted
					// in displayedMessageIds.
					messageControl = null;
					break;

				case DEChatMessage.ChatMessageType.RequestToJoinUpdate:
					messageControl = null;
					break;

				default:
					messageControl = null;
					break;
			}

			// Builders return null on bad message data, and such messages are left out of the
			// grid.
			if(messageControl != null)
			{
				// Replaces any metadata the builder set, such as a challenge id, so each grid
				// child carries its message id for the anchor search.
				messageControl.MakeInfoUnique().metadata = message.id.ToString();
				contents.Add(messageControl);
			}
		}

		// Realign must run before ComputeScreenRect below, or the new children would report stale
		// positions.
		this.panel.Realign();

		float newGridYPos = 0f;
		// Finds the anchor message again. The offset is old y minus new y: an anchor at 300 that
		// lands at 420 gives -120 to scroll back by. If the anchor is gone, the offset stays 0.
		for(int j=0;j<contents.ChildCount();j++)
		{
			var childControl = contents.GetChildByIndex(j) as UIControl;
			if(childControl != null && childControl.info.metadata == prevControlId)
			{
				float newControlYPos = childControl.ComputeScreenRect().y;
				newGridYPos = prevGridYPos - newControlYPos;

				break;
			}
		}

		// The saved position is restored only if the user had scrolled more than 100 units
		// (squared length over 10000). Otherwise the rebuilt grid keeps its default scroll and no
		// notify control is added.
		if(scrollPane != null && scrollPaneStatePrev != null && scrollPaneStatePrev.allAppliedTranslation.sqrMagnitude > 100f * 100f)
		{
			scrollPane.scrollPaneState = scrollPaneStatePrev;
			var translationAmt = new Vector2(0f, newGridYPos);
			scrollPane.ScrollChildren(translationAmt);
			// Stores the applied offset as the total translation in the restored state, so the
			// next rebuild compares against this offset.
			scrollPaneStatePrev.allAppliedTranslation = translationAmt;

			var notify = UISystem.CreateControl("chat_message_notify");
			this.panel.Add(notify, realign:true);
		}

		// Stored only after a completed rebuild; an early return above leaves the old hash so a
		// later Update tries again.
		this.lastMessageHashCode = _chatClient.lastMessage.GetHashCode();

		this.panel.Update();

	}

	/// <summary>
	/// Builds a message control with sender name, text, icon and click behaviour. The panel's mode
	/// properties are read when the button is clicked, not when the control is built.
	/// </summary>
	UIControl_Container CreateTextMessageControl(DEChatMessage message, bool includeGroupName, bool addPlayerOptionsPopUp, string controlName, bool allowRemovingButton)
	{
		var messageControl = CreateBaseMessageControl(message, controlName, includeGroupName);
		var messageLabel = messageControl.FindControl<UIControl_Label>("message", true);
		messageLabel.text = message.messageText;

		if(message.messageText != null)
		{
			float minHeightPercentage = 11.5f;
			float maxHeightPercentage = 23.0f;
			// Height grows with text length up to 120 characters and is truncated to a whole
			// percentage. Example: 60 characters gives 0.5, so 11.5 + 11.5 × 0.5 = 17.25, written
			// as "100%, 17%ss"; 120 or more characters gives 23.
			float heightOfMessagePercentage = DEMath.Clamp01(((float)message.messageText.Length)/120.0f);
			float desiredHeight = (maxHeightPercentage - minHeightPercentage) * heightOfMessagePercentage + minHeightPercentage;
			float finalDesiredHeight = (int)desiredHeight;
			messageControl.MakeInfoUnique().size = "100%, " + finalDesiredHeight + "%ss";
		}

		var iconContainer = messageControl.FindControl<UIControl_Container>("iconContainer", true);
		if(iconContainer != null)
		{
			// Falls back to the default player icon when the stored icon data does not
			// deserialize.
			DEIconDescriptor message_iconDescriptor = DEIconDescriptor.FromData(message.iconDescriptorData);
			if(message_iconDescriptor == null)
			{
				message_iconDescriptor = DEIconEditorNode.DefaultPlayerIcon();
			}
			iconContainer.Add(message_iconDescriptor.CreateIconDrawCallEx(false,false,"1%ss"));
		}

		//options button/icon
		if(addPlayerOptionsPopUp && message.gameStateId != Game.lastKnownHomeTown.worldId)
		{
			// The menu contents depend on the chat mode: public and player-to-player chats get
			// moderation options, and group chat gets group actions. The lambda captures message,
			// so each button acts on its own sender.
			messageControl.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(()=>{

				PopUpMenuBuilder builder = PopUpMenuBuilder.CreateBuilderWithPlayerOptions(message.playerName, message.gameStateId, message.groupId, !isPlayerToPlayerChat, false);
				if(builder != null)
				{
					// A sender already muted gets a report option instead of a block option; chat
					// moderators also get the ban durations.
					if(isPublicChat || isPlayerToPlayerChat)
					{
						if(DEChatClientManager.IsMuted(message.gameStateId))
						{
							AddReportPlayerOption(builder, message.gameStateId, message.playerName, isPlayerToPlayerChat);
						}
						else
						{
							AddBlockPlayerMenuOption(builder, message.gameStateId, message.playerName);
						}

						if(Game.lastKnownHomeTown.isChatModerator)
						{
							AddBanPlayerOptions(builder, message.gameStateId, message.playerName, isPlayerToPlayerChat);
						}
					}
					else
					{
						// The outer condition already excludes the local player's own messages, so
						// this check always passes here.
						if(message.gameStateId != Game.lastKnownHomeTown.worldId)
						{
							AddSnitchOnPlayerButton(builder, message.playerName, message.gameStateId, Game.lastKnownHomeTown.groupName);
						}

						AddChallengePlayerButton(builder, message.playerName, message.gameStateId);
						AddWatchOrStopWatchingPlayersBackButton(builder, message.playerName, message.gameStateId);
					}

					builder.Display();
				}

			}));
		}
		else if(message.gameStateId == Game.lastKnownHomeTown.worldId)
		{
			// On the local player's own messages the button opens a builder with no options added.
			messageControl.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(()=>{
				PopUpMenuBuilder builder = new PopUpMenuBuilder();
				builder.Display();
			}));
		}
		else if(allowRemovingButton)
		{
			// Other players' messages lose the button only when removal is allowed; troop requests
			// pass false and keep it.
			messageControl.FindControl<UIControl_Button>(true).RemoveFromTree();
		}
		
		return messageControl;
	}

	UIControl_Container CreateTroopRequestControl(DEChatMessage message)
	{
		// Builds on the text control without the options menu, then fixes the height at 20%ss,
		// replacing the length-based height.
		var messageControl = CreateTextMessageControl(message, false, false, "chat_message_troop_request", false);
		messageControl.MakeInfoUnique().size = "100%, 20%ss";

		var contents = messageControl.FindControl<UIControl_Container>("troop_transfer_container", true);
		contents.MakeInfoUnique();

		DETroopRequestData requestData = message.troopRequestData;
		if(requestData == null)
		{
			DEDebug.LogError("Unable to deserialize DETroopRequestData");
			return null;
		}

		// The container id includes the request id, so each troop request control has its own id.
		contents.info.id = "trooprequest_id" + requestData.troopRequestId;

		// Dispatching troops is offered only on the home town screen, and never on the player's
		// own request.
		if(Game.currentScreenId != GameScreenId.Town_Home)
		{
			contents.FindControl<UIControl_Container>("button_dispatch", true).RemoveFromTree();
		}
		else
		{
			var dispatchButton = contents.FindControl<UIControl_Container>("button_dispatch", true).FindControl<UIControl_Button>(true);
			if(dispatchButton != null)
			{
				if(message.gameStateId == Game.lastKnownHomeTown.worldId)
				{
					dispatchButton.RemoveFromTree();
				}
				else
				{
					dispatchButton.AddHandler(new UIButtonClickHandler_Delegate(()=>{
						PopupWindows.DisplayDonateTroopsPopUp(message.playerName, requestData);
					}));

					// Removes the dispatch button once the requester has no housing space left,
					// returning false after the removal and true while space remains.
					dispatchButton.AddHandler(new UIControlHandler_Delegate((UIControl c)=>{
						if(requestData.housingSpaceLeft == 0)
						{
							dispatchButton.RemoveFromTree();
							return false;
						}
						return true;
					}));
				}
			}
		}

		// Sets the progress and totals once now; the handlers added next recompute them from the
		// same requestData object.
		UpdateTroopRequestControl(contents, requestData);
		AddUpdateScrollbarHandlers(contents, requestData);

		return messageControl;
	}

	UIControl_Container CreateRequestToJoinControl(DEChatMessage message)
	{
		var messageControl = CreateBaseMessageControl(message, "chat_message_join_request", false);
		// The join request layout has its own fixed 25%ss height and no user name box; the request
		// text names the player instead.
		messageControl.MakeInfoUnique().size = "100%, 25%ss";

		messageControl.FindControl<UIControl_Container>("userNameBox", true).RemoveFromTree();

		messageControl.FindControl<UIControl_Label>("requestText", true).text = UIText.Get("join_player_would_like", message.playerName);

		UIGroup.TintButton(messageControl.FindControl<UIControl_Container>("button_accept", true), Color.cyan);
		UIGroup.TintButton(messageControl.FindControl<UIControl_Container>("button_reject", true), Color.red);

		messageControl.FindControl<UIControl_Container>("button_accept", true).FindControl<UIControl_Button>(true).AddHandler(null, (UIControl owner)=>{
			
			PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("join_player_confirm_approval", message.playerName), delegate(){

				// Rank is checked only after the user confirms. A group status of 0 or below gets
				// a message and no request.
				if(Game.lastKnownHomeTown.groupStatus <= 0)
				{
					PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("you_are_not_high_enough_hierarchy"));
					return;
				}

				// Buttons are removed before the request is sent, so the request cannot be
				// confirmed twice from this control.
				RemoveButtonsFromJoinRequestMessage(messageControl);

				var request = new DEServerRequest();
				request.SetString("action", "group_accept_join_request");
				request.SetInt("gameStateIdToActOn", message.gameStateId);
				// The join request id comes from the message data, so the server acts on the
				// specific request this message shows.
				request.SetInt("joinRequestId", message.messageData.GetInt("joinRequestId"));
				request.SetResponseCallback(ApproveJoinGroupCallback);

				Game.serverConnection.Enqueue(request);

			});
			
		});

		messageControl.FindControl<UIControl_Container>("button_reject", true).FindControl<UIControl_Button>(true).AddHandler(null, (UIControl owner)=>{

			// Mirrors the accept flow with the reject action; no response callback is set, so
			// server errors are not reported here.
			PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("join_player_confirm_disaproval", message.playerName), delegate(){
				
				if(Game.lastKnownHomeTown.groupStatus <= 0)
				{
					PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("you_are_not_high_enough_hierarchy"));
					return;
				}

				RemoveButtonsFromJoinRequestMessage(messageControl);

				var request = new DEServerRequest();
				request.SetString("action", "group_reject_join_request");
				request.SetInt("gameStateIdToActOn", message.gameStateId);
				request.SetInt("joinRequestId", message.messageData.GetInt("joinRequestId"));

				Game.serverConnection.Enqueue(request);
			});
		});

		messageControl.FindControl<UIControl_Button>("button_info", true).AddHandler(null, (UIControl cw) => {
			
			// Passes -1 as the group id for the requesting player.
			PopUpMenuBuilder b = PopUpMenuBuilder.CreateBuilderWithPlayerOptions(message.playerName, message.gameStateId, -1, true, false);
			if(b != null)
			{
				b.Display();
			}

		});

		// Applies any approved or rejected outcome already stored on the message, hiding the
		// buttons on requests that are already resolved.
		UpdateJoinRequestMessageControlState(messageControl, message);

		return messageControl;
	}

	/// <summary>
	/// Reports the server's errorMessage as a text id when it is present and non-empty; a null
	/// response or an empty error does nothing.
	/// </summary>
	public static void ApproveJoinGroupCallback(DEObjectData data)
	{
		if(data != null)
		{
			var errorText = data.GetString("errorMessage");
			if(errorText != null && errorText.Length > 0)
			{
				UserMessages.ReportId(errorText);
			}
		}
	}

	void UpdateJoinRequestMessageControlState(UIControl_Container messageControl, DEChatMessage message)
	{
		if(message.messageData != null)
		{
			// The two flags are checked independently; if both are set, the rejected text is
			// written last and is the one shown.
			if(message.messageData.GetBool("approved"))
			{
				RemoveButtonsFromJoinRequestMessage(messageControl);
				messageControl.FindControl<UIControl_Label>("requestStatusText", true).text = UIText.Get("join_player_approved_by", message.playerName, message.messageData.GetString("actorName"));
			}

			if(message.messageData.GetBool("rejected"))
			{
				RemoveButtonsFromJoinRequestMessage(messageControl);
				messageControl.FindControl<UIControl_Label>("requestStatusText", true).text = UIText.Get("join_player_rejected_by", message.playerName, message.messageData.GetString("actorName"));
			}

		}
	}

	void UpdateJoinRequestMessage(UIControl_Container messageControl, DEChatMessage message)
	{
		messageControl.FindControl<UIControl_Label>("requestText", true).text = UIText.Get("join_player_approved_by", message.playerName, "*Approving Player Name*");

		RemoveButtonsFromJoinRequestMessage(messageControl);
	}

	/// <summary>
	/// Each button is looked up before removal, so calling this again after the buttons are gone
	/// does nothing.
	/// </summary>
	void RemoveButtonsFromJoinRequestMessage(UIControl_Container messageControl)
	{
		if(messageControl.FindControl<UIControl_Container>("button_accept", true) != null)
		{
			messageControl.FindControl<UIControl_Container>("button_accept", true).RemoveFromTree();
		}
		if(messageControl.FindControl<UIControl_Container>("button_reject", true) != null)
		{
			messageControl.FindControl<UIControl_Container>("button_reject", true).RemoveFromTree();
		}
	}

	/// <summary>
	/// Adds handlers that re-read requestData each time they run, so the bar and the text follow
	/// donations made to the same object. Example: 5 donated of 20 shows "5/20".
	/// </summary>
	public static void AddUpdateScrollbarHandlers(UIControl_Container contents, DETroopRequestData requestData)
	{
		contents.FindControl<UIControl_NineSlice>("progressBar_inner", true).AddHandler(new UIControlHandler_Delegate((UIControl owner)=> {
			RenderObject_ProgressBar.SetProgressBarProgress(requestData.percentageComplete, owner as UIControl_NineSlice);
			return true;
		}));

		contents.FindControl<UIControl_Label>("totalText",true).AddHandler(new UIControlHandler_Delegate((UIControl owner) => {
			(owner as UIControl_Label).text = "" + requestData.totalTroopsDonated + "/" + requestData.totalTroopsRequested;
			return true;
		}));
	}

	void AddBlockPlayerMenuOption(PopUpMenuBuilder builder, int playerIdToMute, string playerNameToBlock)
	{
		// Blocking goes through a dismissable tip (keyed "blacklist_tip") and then a two-option
		// confirm before the player is muted through DEChatClientManager.
		builder.AddButton(UIText.Get("block_verb"), (UIControl owner) => {
			PopupWindows.DisplayDismissableTipPopUp("blacklist_tip", UIText.Get("block_verb"), UIText.Get("block_player_hint"), delegate()
			{
				PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("block_verb"), UIText.Get("block_player_confirm", playerNameToBlock), delegate()
				{
					DEChatClientManager.MutePlayer(playerIdToMute, playerNameToBlock);
				});
			});
		}, new Color(0f, 0f, 0.5f, 1f));
	}

	public static void AddSnitchOnPlayerButton(PopUpMenuBuilder builder, string playerNameToSnitchOn, int playerIdToSnitchOn, string mafiaName)
	{
		if(DE.settings.enableSnitching)
		{
			// The button is added only when snitching is enabled and at least 48 hours have passed
			// since the last snitch, checked when the menu is built.
			if((DE.serverNow.Subtract(Game.lastKnownHomeTown.lastTimeSnitched).TotalHours >= 48))
			{
				builder.AddButton(UIText.Get("snitch_on_player", playerNameToSnitchOn), (UIControl owner) => {

					// Rechecked at click time: a global wait, then a per-target timer, and only
					// with neither running is the confirm shown.
					var timeToAllowSnitching = Game.lastKnownHomeTown.timeToAllowSnitching;
					if(timeToAllowSnitching.TotalMinutes > 0)
					{
						PopupWindows.DisplayConfirmPopUp(UIText.Get("snitch"), UIText.Get("snitch_wait_hours", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(timeToAllowSnitching, true)));
					}
					else if(Game.lastKnownHomeTown.GetSnitchTimerForTarget(playerIdToSnitchOn).TotalHours > 0)
					{
						PopupWindows.DisplayConfirmPopUp(UIText.Get("snitch"), UIText.Get("snitch_already_snitched_on_player", playerNameToSnitchOn, RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.GetSnitchTimerForTarget(playerIdToSnitchOn), true)));
					}
					else
					{
						// The commission fraction is shown as a whole percentage, so 0.15 becomes
						// "15".
						PopupWindows.DisplayConfirmPopUp(UIText.Get("snitch"), UIText.Get("snitch_on_player_confirm", playerNameToSnitchOn, mafiaName, ((int)(DE.settings.snitchComissionPercent * 100)).ToString()), delegate() 
						{
							DEServerRequest request = new DEServerRequest();
							request.SetString("action", "group_snitch_on_player");
							request.SetInt("playerIdToSnitchOn", playerIdToSnitchOn);
							request.SetResponseCallback(delegate(DEObjectData responseData)
							{
								// A response with neither got_away nor got_caught set shows no
								// message.
								if(responseData.GetBool("got_away"))
								{
									PopupWindows.DisplayConfirmPopUp(UIText.Get("snitch"), UIText.Get("snitch_got_away", playerNameToSnitchOn));
								}
								else if(responseData.GetBool("got_caught"))
								{
									PopupWindows.DisplayConfirmPopUp(UIText.Get("snitch"), UIText.Get("snitch_got_caught", playerNameToSnitchOn));
								}
							});

							Game.serverConnection.Enqueue(request);

						}, 70, 70);
					}

				}, Color.yellow);
			}
		}
	}

	public static void AddChallengePlayerButton(PopUpMenuBuilder builder, string playerNameToChallenge, int playerIdToChallenge)
	{
		builder.AddButton(UIText.Get("challenge", playerNameToChallenge), (UIControl owner) => {

			// Builds the challenge locally with a random id from 0 to Int32.MaxValue - 1 and the
			// sender's current power and shield data. It is always sent through the group chat
			// client, whichever panel the menu was opened from.
			DEChatMessage msg = DEChatMessage.Create(Game.lastKnownHomeTown.playerName, 
				UIText.Get("challenge_text", Game.lastKnownHomeTown.playerName, playerNameToChallenge), 
				new DEChallengeInfo(DE.random.Next(0, Int32.MaxValue), Game.lastKnownHomeTown.playerName, Game.lastKnownHomeTown.worldId, playerNameToChallenge, playerIdToChallenge).ToData(),
				Game.lastKnownHomeTown.worldId,
				Game.lastKnownHomeTown.groupId,
				Game.lastKnownHomeTown.groupName,
				DE.serverNow,
				DEChatMessage.ChatMessageType.Challenge,
				Game.lastKnownHomeTown.groupStatus,
				Game.lastKnownHomeTown.shieldExpiresOn,
				Game.lastKnownHomeTown.CalcBestAttainedDefense(),
				null);

			DEChatClient challengeChatClient = DEChatClientManager.FindMafiaChatClient();
			challengeChatClient.SendMessage(msg);
		}, Color.blue);
	}

	public static void AddWatchOrStopWatchingPlayersBackButton(PopUpMenuBuilder builder, string playerName, int playerId, Action additionalAction = null)
	{
		// protectedId holds the player whose back is being watched; the stop action sets it to -1,
		// and any value of 0 or more counts as protecting someone.
		if(playerId == Game.lastKnownHomeTown.protectedId)
		{
			builder.AddButton(UIText.Get("watch_back_stop_protecting"), (UIControl owner) => {

				PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("watch_back_stop_protecting_confirm", playerName), delegate() 
				{
					DEServerRequest request = new DEServerRequest();
					request.SetString("action","group_stop_watching_back");
					request.SetResponseCallback(delegate(DEObjectData responseData) {

						if(responseData.GetBool("success"))
						{
							UserMessages.Report(UIText.Get("watch_back_no_longer", playerName));
							// Local state is updated only on a success response, and
							// additionalAction runs after it, so callers can refresh against the
							// new value.
							Game.lastKnownHomeTown.protectedId = -1;

							if(additionalAction != null)
							{
								additionalAction();
							}
						}

					});

					Game.serverConnection.Enqueue(request);

				}, 70, 70);

			}, Color.red);
		}
		else
		{
			builder.AddButton(UIText.Get("watch_their_back", playerName), (UIControl owner) => {
				// The watch flow is wrapped in an action so it can run directly or after the
				// warning that someone else is already protected.
				Action confirmAction = new Action(()=>{

					PopupWindows.DisplayDismissableTipPopUp("watch_back", UIText.Get("tip"), UIText.Get("watch_back_tip"), delegate() 
					{

						PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("watch_ones_back"), UIText.Get("watch_back_confirm", Game.lastKnownHomeTown.numberOfGangstersToSendWhenProtecting.ToString(), playerName), delegate() 
						{
							DEServerRequest request = new DEServerRequest();
							request.SetString("action","group_watch_players_back");
							request.SetInt("protectedId", playerId);
							request.SetResponseCallback(delegate(DEObjectData responseData) {

								if(responseData.GetBool("success"))
								{
									UserMessages.Report(UIText.Get("watch_back_success", playerName));
									Game.lastKnownHomeTown.protectedId = playerId;

									if(additionalAction != null)
									{
										additionalAction();
									}
								}
								else
								{
									// If the server sends no error id, the "already protected"
									// message is used.
									string errorMessage = responseData.GetString("error_message_id", "watch_back_error_already_protected");
									UserMessages.Report(UIText.Get(errorMessage, playerName));
								}

							});

							Game.serverConnection.Enqueue(request);
								
						}, 65, 65);

					}, 80, 65);

				});

				if(Game.lastKnownHomeTown.protectedId >= 0)
				{
					PopupWindows.DisplayConfirmPopUp(UIText.Get("watch_ones_back"), UIText.Get("watch_back_already", playerName), confirmAction, 70, 70);
				}
				else
				{
					confirmAction();
				}

			}, Color.cyan);
		}
	}

	void AddBanPlayerOptions(PopUpMenuBuilder builder, int gameStateIdToBan, string playerNameToReport, bool p2pChat)
	{
		// The four ban buttons share this closure and differ only in the day count. The reply is
		// not inspected; any response reports the ban.
		System.Action<int> confirmBanningPlayerAction = delegate(int numberOfDays)
		{
			PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("moderator_ban_title"), UIText.Get("moderator_ban", playerNameToReport, numberOfDays.ToString()), delegate() {
				
				var request = new DEServerRequest();
				request.SetString("action", "chat_moderator_ban");
				request.SetInt("gameStateIdToBan", gameStateIdToBan);
				request.SetInt("daysToBan", numberOfDays);
				request.SetBool("p2pChat", p2pChat);
				request.SetResponseCallback(delegate(DEObjectData response) {
					
					UserMessages.Report(UIText.Get("moderator_ban_for_days", playerNameToReport, numberOfDays.ToString()));
					
				});

				Game.serverConnection.Enqueue(request);
				
			});
		};

		builder.AddButton(UIText.Get("moderator_ban_days", "1"), (UIControl owner) => {		
			confirmBanningPlayerAction.Invoke(1);
		}, Color.red);
		
		builder.AddButton(UIText.Get("moderator_ban_days", "7"), (UIControl owner) => {		
			confirmBanningPlayerAction.Invoke(7);
		}, Color.red);

		builder.AddButton(UIText.Get("moderator_ban_days", "30"), (UIControl owner) => {		
			confirmBanningPlayerAction.Invoke(30);
		}, Color.red);

		builder.AddButton(UIText.Get("moderator_ban_days", "365"), (UIControl owner) => {		
			confirmBanningPlayerAction.Invoke(365);
		}, Color.red);
	}

	void AddReportPlayerOption(PopUpMenuBuilder builder, int playerIdToReport, string playerNameToReport, bool reportInP2PChat)
	{
		// The PlayerPrefs key marks a player as reported from this device. The key is written once
		// the report is enqueued, and after that the report button is no longer added for that
		// player.
		string playerPrefsKey = "player_reported_" + playerIdToReport;
		if(!PlayerPrefs.HasKey(playerPrefsKey))
		{
			builder.AddButton(UIText.Get("report"), (UIControl owner) => {

				PopupWindows.DisplayConfirmPopUp(UIText.Get("report"), UIText.Get("report_confirm", playerNameToReport), delegate()
				{

					DEServerRequest request = new DEServerRequest();
					request.SetString("action", "chat_report");
					request.SetInt("playerIdToReport", playerIdToReport);
					request.SetString("playerNameToReport", playerNameToReport);
					request.SetBool("reportInP2PChat", reportInP2PChat);
					Game.serverConnection.Enqueue(request);
					PlayerPrefs.SetInt(playerPrefsKey, 1);

				});
			}, Color.red);
		}
	}

	void UpdateTroopRequestControl(UIControl_Container container, DETroopRequestData requestData)
	{
		// Sets the text and progress bar once; the handlers from AddUpdateScrollbarHandlers keep
		// them current afterwards.
		container.FindControl<UIControl_Label>("totalText", true).text = "" + requestData.totalTroopsDonated + "/" + requestData.totalTroopsRequested;
		RenderObject_ProgressBar.SetProgressBarProgress(requestData.percentageComplete, container.FindControl<UIControl_NineSlice>("progressBar_inner", true));

		var buttonControl = container.FindControl<UIControl_Button>(true);
		if(buttonControl != null)
		{
			// A fully met request (1.0 or more) hides and disables the first button in the
			// container; otherwise it is shown and enabled again.
			if(requestData.percentageComplete >= 1f)
			{
				buttonControl.enabled = false;
				buttonControl.visible = false;
			}
			else
			{
				buttonControl.enabled = true;
				buttonControl.visible = true;
			}
		}
	}

	UIControl_Container CreateSystemTextMessageControl(DEChatMessage message, bool includeGroupName)
	{
		var container = CreateBaseMessageControl(message, "chat_system_message", includeGroupName);
		// The text comes from GetSystemTextMessage, while the height below is still computed from
		// messageText.
		container.FindControl<UIControl_Label>("message", true).text = message.GetSystemTextMessage();
		AdjustSystemMessageControl(container, message);
		var userNameBox = container.FindControl<UIControl>("userNameBox", true);
		if(userNameBox != null)
		{
			userNameBox.RemoveFromTree();
			userNameBox = null;
		}

		return container;
	}

	void AdjustSystemMessageControl(UIControl_Container messageControl, DEChatMessage message)
	{
		if(message.messageText != null)
		{
			float minHeightPercentage = 10.0f;
			float maxHeightPercentage = 24.0f;
			// Same scaling as text messages with a 10 to 24 range. Example: 30 characters gives
			// 0.25, so 10 + 14 × 0.25 = 13.5, truncated to "100%, 13%ss".
			float heightOfMessagePercentage = DEMath.Clamp01(((float)message.messageText.Length)/120.0f);
			float desiredHeight = (maxHeightPercentage - minHeightPercentage) * heightOfMessagePercentage + minHeightPercentage;
			float finalDesiredHeight = (int)desiredHeight;
			messageControl.MakeInfoUnique().size = "100%, " + finalDesiredHeight + "%ss";

			messageControl.FindControl<UIControl_Label>("message", true).MakeInfoUnique().align = "centre";
			messageControl.FindControl<UIControl_Label>("message", true).MakeInfoUnique().textAlign = "centre";
		}
	}

	UIControl_Container CreateMessageControl_Snitched(DEChatMessage message)
	{
		var container = CreateBaseMessageControl(message, "chat_system_message", false);
		container.FindControl<UIControl_Label>("message", true).text = UIText.Get("snitch_someone_did_on", message.messageData.GetString("targetName"));
		AdjustSystemMessageControl(container, message);
		// Applied after AdjustSystemMessageControl, so this fixed height replaces the length-based
		// one.
		container.MakeInfoUnique().size = "100%, 17.5%ss";

		var userNameBox = container.FindControl<UIControl>("userNameBox", true);
		if(userNameBox != null)
		{
			userNameBox.RemoveFromTree();
		}

		return container;
	}

	UIControl_Container CreateMessageControl_SnitchedKnowWho(DEChatMessage message)
	{
		if(message.messageData == null)
		{
			DEDebug.LogError("message.messageData is null");
			return null;
		}

		var container = CreateBaseMessageControl(message, "chat_message_snitch_revenge", false);
		container.FindControl<UIControl_Label>("message", true).text = UIText.Get("snitch_a_snitched_on_b", message.playerName, message.messageData.GetString("targetName"));
		container.FindControl<UIControl_Label>("userName", true).text = string.Empty;

		// Time left for revenge is the snitch time plus DE.snitchTimeInterval minus server time.
		// Example: with a 48-hour interval and a snitch 10 hours ago, 38 hours remain.
		TimeSpan timeLeft = message.messageData.GetDate("whenSnitched").Add(DE.snitchTimeInterval).Subtract(DE.serverNow);
		if(timeLeft.TotalHours > 0)
		{
			UIGroup.TintButton(container.FindControl<UIControl_Container>("revengeButton", true), Color.red);

			container.FindControl<UIControl_Button>(true).FindControl<UIControl_Label>(true).AddHandler((UIControl owner)=>{

				// Recomputed on every handler run so the label counts down. When time runs out,
				// the button's parent is removed and false is returned.
				timeLeft = message.messageData.GetDate("whenSnitched").Add(DE.snitchTimeInterval).Subtract(DE.serverNow);
				if(timeLeft.TotalHours < 0)
				{
					owner.FindParent<UIControl_Button>().parent.RemoveFromTree();
					return false;
				}

				(owner as UIControl_Label).MakeInfoUnique().textAlign = "center";
				(owner as UIControl_Label).MakeInfoUnique().fitToParentWidth = true;
				(owner as UIControl_Label).text = UIText.Get("snitch_teach_a_lesson") + "\n" + RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(timeLeft, true);
				return true;
			});

			container.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(()=>{
				TakeSnitchRevengeOnPlayer(message.gameStateId, message.playerName);
			}));

		}
		else
		{
			container.FindControl<UIControl_Container>("revengeButton", true).RemoveFromTree();
			// Without the revenge button the control shrinks to a plain 20% height, with no "ss"
			// suffix.
			container.MakeInfoUnique().size = "100%,20%";
		}

		return container;
	}

	public static void TakeSnitchRevengeOnPlayer(int gameStateId, string playerName)
	{
		// Revenge on one's own world is refused locally without a server request.
		if(gameStateId == Game.lastKnownHomeTown.worldId)
		{
			UserMessages.ReportId("snitch_not_to_yourself");
			return;
		}

		var request = new DEServerRequest();
		request.SetString("action", "group_snitch_revenge");
		request.SetInt("gameStateIdToTakeRevengeOn", gameStateId);
		request.SetResponseCallback(delegate(DEObjectData responseData) {

			// Response flags are checked in this order, and only revenge_key opens the attack
			// screen; a reply matching none of them shows nothing.
			if(responseData.GetBool("unavailable"))
			{
				UserMessages.ReportId("snitch_you_cant_at_this_point");
			}
			else if(responseData.GetBool("revenge_already_taken"))
			{
				PopupWindows.DisplayConfirmPopUp(UIText.Get("snitch"), UIText.Get("snitch_you_already_taught_a_lesson_to", playerName), null, 60, 60, "okay_exclamation");
			}
			else if(responseData.ContainsKey("revenge_in_progress_player_name"))
			{
				PopupWindows.DisplayConfirmPopUp(UIText.Get("snitch"), UIText.Get("snitch_lesson_being_taught", responseData.GetString("revenge_in_progress_player_name"), playerName), null, 60, 60, "okay_exclamation");
			}
			else if(responseData.ContainsKey("revenge_key"))
			{
				GameScreen_Town_Battle_Attack.GoTo_TeachLesson(Game.lastKnownHomeTown, responseData.GetString("revenge_key"));
			}

		});

		Game.serverConnection.Enqueue(request);
	}

	UIControl_Container CreateSharedReplayMessageControl(DEChatMessage message, bool includeGroupName)
	{
		if(message.messageData == null)
		{
			DEDebug.LogError("message.messageData is null");
			return null;
		}

		var messageControl = CreateBaseMessageControl(message, "chat_message_replayshare", includeGroupName);
		// Parsed twice from the same data, once for the button's battle id and once for the label;
		// if parsing fails, the control keeps its default text and button.
		DEBattleSummary summaryForButton = DEBattleSummary.FromData(message.messageData);
		if(summaryForButton != null)
		{
			// The id is copied into a local so the click handler does not keep the summary object
			// alive.
			int battleId = summaryForButton.id;

			messageControl.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(()=>{
				GameScreen_Town_Battle_Replay.GoTo(battleId);
			}));
		}

		DEBattleSummary battleSummary = DEBattleSummary.FromData(message.messageData);
		if(battleSummary != null)
		{
			var messageTextControl = messageControl.FindControl<UIControl_Label>("message", true);
			if(messageTextControl != null)
			{
				messageTextControl.text = UIText.Get("shared_a_replay_1", battleSummary.attackerName, battleSummary.defenderName);
			}
		}

		return messageControl;
	}

	UIControl_Container CreateChallengeMessageControl(DEChatMessage message)
	{
		var info = DEObjectDataSerializable<DEChallengeInfo>.FromData(message.messageData);
		if(info == null)
		{
			DEDebug.LogError("UpdateChallengeControl - info == null");
			return null;
		}

		var messageControl = CreateBaseMessageControl(message, "chat_message_challenge", false);

		messageControl.MakeInfoUnique().metadata = info.challengeId.ToString();

		// A negative battleId means the challenge has not been fought yet, so the button starts
		// it; otherwise the button opens the replay.
		if(info.battleId < 0)
		{
			messageControl.FindControl<UIControl_Label>("message", true).text = UIText.Get("challenge_text", info.issuerName, info.challengedName);	
			messageControl.FindControl<UIControl_Button>(true).AddHandler(null, (UIControl cw)=>{

				// A viewer who is not the challenged player must confirm before taking the
				// challenge from the issuer.
				if(info != null && info.challengedId != Game.lastKnownHomeTown.worldId)
				{
					PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("challenge_not_original_player", info.issuerName), delegate() {
						GameScreen_Town_Battle_Attack.GoTo_Challenge(Game.lastKnownHomeTown, message.gameStateId, message.power, message.playerName, info.challengeId);
					});
				}
				else
				{
					GameScreen_Town_Battle_Attack.GoTo_Challenge(Game.lastKnownHomeTown, message.gameStateId, message.power, message.playerName, info.challengeId);
				}
			});

			
		}
		else
		{
			messageControl.FindControl<UIControl_Container>("textButton", true).FindControl<UIControl_Label>(true).text = UIText.Get("watch_replay");
			messageControl.FindControl<UIControl_Button>(true).AddHandler(null, (UIControl cw)=>{
				GameScreen_Town_Battle_Replay.GoTo(info.battleId);
			});

			if(info.totalDestruction >= 0)
			{
				// A destruction of 0.5 or more reads as the challenged player winning, and below
				// 0.5 as losing. Example: 0.62 shows "62". A negative value means the challenge
				// was taken with no result yet.
				messageControl.FindControl<UIControl_Label>("message", true).text = info.totalDestruction >= 0.5f ? UIText.Get("challenge_player_won", info.challengedName, info.issuerName, ((int)(info.totalDestruction * 100)).ToString())
					: UIText.Get("challenge_player_lost", info.challengedName, info.issuerName, ((int)(info.totalDestruction * 100)).ToString());
			}
			else
			{
				messageControl.FindControl<UIControl_Label>("message", true).text = UIText.Get("challenge_player_taken", info.challengedName, info.issuerName);
			}
		}

		return messageControl;
	}

	/// <summary>
	/// Creates the layout named by controlType and fills the shared sender and time labels. The
	/// name and time strings carry the UI's inline markup tags.
	/// </summary>
	UIControl_Container CreateBaseMessageControl(DEChatMessage message, string controlType, bool includeGroupName)
	{
		var messageControl = UISystem.CreateControl<UIControl_Container>(controlType);

		if(messageControl == null)
		{
			DEDebug.LogError("Unable to create chat_message control");
			return null;
		}

		string displayName = null;

		// Other senders show their name, plus the group name in brackets when includeGroupName is
		// set and the group is valid. Without includeGroupName, the sender's group status text is
		// shown instead. The local player's own messages show the localized "you".
		if(message.gameStateId != Game.lastKnownHomeTown.worldId)
		{
			displayName = "#AAAAFFFF" + message.playerName;
			if(includeGroupName && message.groupId >= 0 && message.groupName != null && message.groupName.Length > 0)
			{
				displayName += "  #AAAAAAFF[#PUSH" + message.groupName + "#POP]";
			}

			if(!includeGroupName)
			{
			 	displayName += "  #AAAAAAFF" + PlayerSummary.TextForGroupStatus(message.senderGroupStatus); 
			}
		}
		else
		{
			displayName = "#AAAAAAFF" + UIText.Get("you");
		}

		var userNameLabel = messageControl.FindControl<UIControl_Label>("userName", true);
		if(userNameLabel != null)
		{
			userNameLabel.text = "#WFIRST" + displayName;
		}

		string when = null;
		// Ages under 3 minutes show "just now", and older ones show a friendly span plus " ago",
		// for example 90 minutes.
		TimeSpan diff = DE.serverNow.Subtract(message.timeStamp);
		if(diff.TotalMinutes < 3)
		{
			when = "just now";
		}
		else
		{
			when = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(diff, true) + " ago";
		}
		messageControl.FindControl<UIControl_Label>("when", true).text = "#AAAAAAFF" + when;

		return messageControl;
	}

	public void SendCurrentMessage(UIControl_Label label)
	{
		if(panel == null)
		{
			return;
		}

		// Public chat needs no active ban, group chat needs group membership, and player-to-player
		// chat is always allowed; this matches the states UpdateMessageGrid shows in the central
		// label.
		bool canSend = (isPublicChat && !Game.lastKnownHomeTown.isBannedFromChat) || (isMafiaChat && Game.UserBelongsToAGroup()) || isPlayerToPlayerChat;
		if(!canSend)
		{
			return;
		}

		// Null or empty input is ignored, so pressing send on an empty field does nothing.
		if (label == null || label.text == null || label.text.Length <= 0)
		{
			return;
		}

		// If the peer is blocked, a notice is shown and the typed text is kept in the label.
		if( _chatClient.isPlayer2PlayerChat && DEChatClientManager.IsMuted(_chatClient.peerGameStateId))
		{
			PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("you_have_blocked_this_player", _chatClient.peerName), null, 70, 70, "okay_exclamation");
		}
		else
		{
			// The sender name is read from PlayerPrefs, and the label is cleared only after the
			// message is handed to the client.
			_chatClient.SendTextMessage(PlayerPrefs.GetString("playerName"), label.text, Game.lastKnownHomeTown.playerIcon);
			label.text = string.Empty;
		}
	}
		
}
