using System;
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public static class PopupWindow_News {
	#region Internals
	static PopupWindows.GetBool GetBattleLogVariableToPopup = (() => { return UIGroupState.battleLog; });
	static PopupWindows.SetBool SetBattleLogVariableDelegate = ((b) => { UIGroupState.battleLog = b; });

	#endregion

	#region PopUp
	public static bool enableNewsTabNextTime = false;

	public static void Display()
	{
		UIControl_Container aResult = PopupWindow_Tabbed.Display(
			UIText.Get("news"),true, new PopUpTabI [] {
			PopUpTab.Create(UIText.Get("battle_log"),BattleLogTabDelegate,"25%ss,100%",!enableNewsTabNextTime),
			PopUpTab.Create(UIText.Get("game_name"),GameNewsTabDelegate,"25%ss,100%",enableNewsTabNextTime, "newsTab")
		});
		// The news tab opens first only once per request. Later displays default to the battle
		// log.
		enableNewsTabNextTime = false;		

		// Keeps UIGroupState.battleLog in step with the popup through the getter and setter above.
		PopupWindows.BindPopupToVariable(aResult, GetBattleLogVariableToPopup, SetBattleLogVariableDelegate);

		aResult.FindControl<UIControl_Container>("newsTab",true).Add(UISystem.CreateControl("tagExclamation_NewsItems"), true);
	}
	static UIControl_Container GameNewsTabDelegate()
	{
		 UIControl_Container aResult = UISystem.CreateControl<UIControl_Container>("empty_container");
		 aResult.Add(
			 CreateNewsFeedControls(DENewsItemList.Get()), false
		 );
		return aResult;
	}
	static UIControl_Container BattleLogTabDelegate()
	{
		UIControl_Container retv = UISystem.CreateControl<UIControl_Container>("empty_container");
		PopupWindow_Leaderboards.AddLoadingMessage(retv);
		
		DEServerRequest aRRequest = new DEServerRequest();
		aRRequest.SetString("action","battle_log");
		aRRequest.SetResponseCallback((DEObjectData responseData)=>{
			DEBattleSummaryList aBattleLogData = DEBattleSummaryList.FromData(responseData);
			// Null data still clears the loading message, leaving the tab empty.
			if(aBattleLogData != null)
			{
				retv.RemoveAll();
				UIControl_Container aList = CreateBattleLogControls(aBattleLogData);
				if(aList != null)
				{				
					retv.Add(aList,true);
				}
			}
			else
			{
				retv.RemoveAll();
			}
		});
		
		Game.serverConnection.Enqueue(aRRequest);


		return retv;
	}
	static UIControl_Container CreateBattleLogControls(DEBattleSummaryList list)
	{
		// This builds in a server response callback, so the screen may have changed. The casts to
		// GameScreen_Town_Home below need this guard. Off that screen it returns null and the tab
		// is left empty.
		if(Game.currentScreenId != GameScreenId.Town_Home)
		{
			return null;
		}
		
		UIControl_Container aList = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
		
		List<int> IDList = new List<int>();

		for(int i = 0; list != null && i < list.count; i++)
		{
			DEBattleSummary aBattle = list.GetAt(i);
			// Duplicate ids are skipped. An id is recorded only after its row is added, so the
			// first occurrence wins.
			if (IDList.Contains(aBattle.id))
				continue;
			UIControl_Container aControl = UISystem.CreateControl<UIControl_Container>("battle_log_item");
			// "incoming" is true when the stored HomeTownID was the attacker. The point change,
			// direction sprite, names and bonus all follow this flag.
			bool incoming = aBattle.attackerId == PlayerPrefs.GetInt("HomeTownID",-1); 

			int changeToShow = incoming ? aBattle.attackersPointChange : aBattle.defendersPointChange; //setting change to show
			if (aBattle.isMafiaWarsMatch)
			{
				aControl.FindControl<UIControl_Label>("totalPoints",true).RemoveFromTree(); 
				aControl.FindControl<UIControl_Sprite>("battleIcon",true).MakeInfoUnique().spriteId = "icon_mafiawars";
			}
			else if (aBattle.isShowdownRaid)
			{
				aControl.FindControl<UIControl_Sprite>("battleIcon",true).MakeInfoUnique().spriteId = "icon_crown";
				if (incoming)
				{
					// Positive values get a "+", for example 15 -> "+15". Zero shows as "0" and -3
					// as "-3".
					aControl.FindControl<UIControl_Label>("totalPoints",true).text = ((changeToShow > 0 ? "+" : "") + changeToShow); 
				}
				else
				{
					aControl.FindControl<UIControl_Label>("totalPoints",true).text = string.Empty;
				}
			}
			else
			{
				aControl.FindControl<UIControl_Label>("totalPoints",true).text = ((changeToShow > 0 ? "+" : "") + changeToShow); 
			}
			aControl.FindControl<UIControl_Sprite>("battleDirection",true).MakeInfoUnique() ;
			aControl.FindControl<UIControl_Sprite>("battleDirection",true).info.spriteId = incoming?"icon_battleoutgoing": "icon_battleincoming";
			aControl.FindControl<UIControl_Label>("playerName",true).text = incoming? aBattle.defenderName: aBattle.attackerName;
			aControl.FindControl<UIControl_Label>("battleTime",true).AddHandler(new UIControlHandler_Delegate((UIControl c)=>{
				UIControl_Label label = c as UIControl_Label;
				TimeSpan off = DE.serverNow.Subtract(aBattle.lastCommandTime);
				// A future lastCommandTime (negative offset) blanks the label. The handler returns
				// true only while the battle is 0 to 12 hours old.
				if(off.TotalMinutes >= 0)
				{
					label.text = UIText.Get("time_ago", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(off,true));
					if(off.TotalHours > 12.0)
					{
						return false;
					}
					return true;
				}
				else
				{
					label.text = string.Empty;
				}
				return false;
			}));

			aControl.FindControl<UIControl_Label>("groupName",true).text = incoming? aBattle.defenderGroupName: aBattle.attackerGroupName;
			// Example: a bonus of 0.25 gives 1.25, so 100 taken shows as 125.
			float multiplier = incoming && aBattle.socialSharingSucceeded ? 1.0f + DE.settings.socialSharing_ResourceBonus : 1.0f;
			aControl.FindControl<UIControl_Label>("currencyA",true).text = Mathf.RoundToInt(aBattle.currencyATaken * multiplier) + "";
			aControl.FindControl<UIControl_Label>("currencyB",true).text = Mathf.RoundToInt(aBattle.currencyBTaken * multiplier) + "";

			if(incoming && aBattle.socialSharingSucceeded)
			{
				aControl.FindControl<UIControl_Label>("currencyA",true).MakeInfoUnique().SetColor(Color.yellow);
				aControl.FindControl<UIControl_Label>("currencyB",true).MakeInfoUnique().SetColor(Color.yellow);
			}

			if(aBattle.replayAvailable && !aBattle.simulatedOnServer)
			{
				aControl.FindControl<UIControl_Container>("replay_button",true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(()=>{
					GameScreen_Town_Battle_Replay.GoTo(aBattle.id);
				}));

				aControl.FindControl<UIControl_Container>("sharereplay_button",true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(()=>{
					PopUpMenuBuilder pm = new PopUpMenuBuilder();
					pm.AddButton(UIText.Get("public_chat"), new System.Action<UIControl>((UIControl c1)=>{
						ShareReplay(aBattle,false);
					}),UIColor.green);
					// The group chat option is offered only when the town has a group (groupId >=
					// 0).
					if(((GameScreen_Town)Game.currentScreen).world.groupId >= 0)
					{
						pm.AddButton(UIText.Get("group_chat"), new System.Action<UIControl>((UIControl c1)=>{
							ShareReplay(aBattle,true);
						}),Color.blue);
					}
					// Input.mousePosition has its origin at the bottom left, so y is flipped. The
					// menu is then shifted 25 px up and to the left.
					Vector2 lastPopUpPosition = new Vector2(Input.mousePosition.x,Screen.height - Input.mousePosition.y) - Vector2.one * 25.0f;
					Game.uiSafeArea.Add(pm.Build(lastPopUpPosition,20,RenderZOffsets.POP_UP_MENUS), true);
				}));
				aControl.FindControl<UIControl_Container>("sharereplay_button",true).
					FindControl<UIControl_Sprite>("button_background",true).MakeInfoUnique().
						SetColor(Color.blue);
			}
			else
			{
				aControl.FindControl<UIControl_Container>("replay_button",true).RemoveFromTree();
				aControl.FindControl<UIControl_Container>("sharereplay_button",true).RemoveFromTree();
			}

			// Revenge is hidden when this world was the attacker or revenge was already taken.
			if(aBattle.attackerId == ((GameScreen_Town_Home)Game.currentScreen).world.worldId || aBattle.revengeTaken)
			{
				aControl.FindControl<UIControl_Container>("revenge_button",true).RemoveFromTree();
			}
			else
			{
				aControl.FindControl<UIControl_Container>("revenge_button",true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(()=>{
					if(GameScreen_Town_Battle_Attack.AttackValidationWithMessages(((GameScreen_Town)Game.currentScreen).world))
					{
						// This is set before leaving the screen, so the button does not offer
						// revenge twice.
						aBattle.revengeTaken = true;
						GameScreen_Town_Battle_Attack.GoTo(aBattle.attackerId, aBattle.id, aBattle.attackerName, aBattle.isShowdownRaid);
					}						
                }));

				aControl.FindControl<UIControl_Container>("revenge_button",true).
				    	FindControl<UIControl_Sprite>("button_background",true).
				    		MakeInfoUnique().SetColor(Color.red);
			}

			int othertownId = aBattle.attackerId == ((GameScreen_Town_Home)Game.currentScreen).world.worldId ? aBattle.defenderId : aBattle.attackerId;

			// -1 means there is no other town to open player options for.
			if (othertownId == -1)
			{
				aControl.FindControl<UIControl_Container>("invisible_button",true).RemoveFromTree();
			}
			else
			{
				aControl.FindControl<UIControl_Container>("invisible_button",true).FindControl<UIControl_Button>(true).
				AddHandler(new UIControlHandler_Delegate(null, c =>{
						if(incoming){
							PopUpMenuBuilder.DisplayPlayerOptionsPopUp(aBattle.defenderName, aBattle.defenderId, aBattle.defenderGroupId);
						}else{
							PopUpMenuBuilder.DisplayPlayerOptionsPopUp(aBattle.attackerName, aBattle.attackerId, aBattle.attackerGroupId);
						}
						
					}, null));
			}
			
			aList.FindControl<UIControl_Grid>(true).Add(aControl, true);
			IDList.Add(aBattle.id);
		}
		return aList;
	}

	static void ShareReplay(DEBattleSummary summary, bool withGroup)
	{
		// The bool is appended to the key ("True"/"False"), so group and public sharing keep
		// separate cooldowns.
		string lastTime = PlayerPrefs.GetString("lastReplaySharedDate" + withGroup,null);
		DateTime lastShared;

		// A missing or unparsable stored time means no cooldown applies.
		if(lastTime != null && DateTime.TryParse(lastTime, out lastShared))
		{
			TimeSpan offset = DE.serverNow.Subtract(lastShared);
			if(offset.TotalMinutes < 20.0)
			{
				// Remaining wait, for example: shared 5 minutes ago gives 15 minutes left.
				offset = new TimeSpan(0,20,0).Subtract(offset);
				UserMessages.Report(UIText.Get("share_again_in", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(offset,true)));
				return;
			}
		}
	
		DEGameState me = Game.lastKnownHomeTown;
		// hpd is nulled before ToData, so it is not serialized into the chat message.
		summary.hpd = null;
		DEChatMessage message = DEChatMessage.Create(me.playerName,"replay share",summary.ToData(), me.worldId, me.groupId, me.groupName,DE.serverNow, DEChatMessage.ChatMessageType.ReplayShare, 
		                                             me.groupStatus,me.shieldExpiresOn,me.CalcBestAttainedDefense());


		if(withGroup)
		{
			DEChatClientManager.FindMafiaChatClient().SendMessage(message);
			UserMessages.ReportId("replay_shared_with_group");
		}
		else
		{
			DEChatClientManager.FindPublicChatClient().SendMessage(message);
			UserMessages.ReportId("replay_shared_global_chat");
		}
		// Server time is stored as a string and read back with DateTime.TryParse on the next
		// share.
		PlayerPrefs.SetString("lastReplaySharedDate" + withGroup,DE.serverNow.ToString());
	}
	public static bool HasUnreadMessages()
	{
		DENewsItemList newsItemList = DENewsItemList.Get();
		for(int i = 0; i < newsItemList.count; i ++)
		{
			// With no stored value, every item with itemId above 0 counts as unread.
			if(newsItemList.Get(i).itemId > PlayerPrefs.GetInt("lastReadNewsMessage"))
			{
				return true;
			}
		}
		return false;
	}
	static UIControl_Container CreateNewsFeedControls(DENewsItemList items)
	{
		UIControl_Container aList = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");

		bool needTestUI = false;
		GameObject go = GameObject.Find("GameScripts");
		if(go != null && go.GetComponent<Game>() != null && go.GetComponent<Game>().testNewsWindow)
		{
			needTestUI = true;
		}

		for(int i = 0; i < items.count; i ++)
		{
			DENewsItem item = items.Get(i);
			if(item == null) continue;

			UIControl_Container aControl = UISystem.CreateControl<UIControl_Container>("news_feed_item");
			UIControl aODT;
			
			if(needTestUI)
			{
				aODT = UISystem.CreateControl("test_news_item");
				needTestUI = false;
				// Steps back so the news item at this index is still shown on the next pass.
				// needTestUI is cleared first, so the test item is inserted at most once, even if
				// creating it fails.
				i --;//we need 1 slot for this
				if(aODT == null)
				{
					DEDebug.LogError("News test mode is on, but test_news_item is not defined");
					continue;
				}
			}
			else
			{
				aODT = UISystem.CreateControlFromXML<UIControl>(item.uiXML);
				if(aODT == null)
				{
					DEDebug.LogError("Unable to create control from news spreadsheet xml=" + item.uiXML);
					continue;
				}
			}

			aControl.MakeInfoUnique();
			aControl.info.width = aODT.info.width;
			aControl.info.height = aODT.info.height;
			// The news item's size moves to the wrapper, and the inner control is left with no
			// explicit size of its own.
			aODT.info.width = aODT.info.height = null;

			aControl.FindControl<UIControl_Container>("inner_elements",true).Add(aODT, false);
 
			if(aControl.FindControl<UIControl>("bar_9slice_highlight",true) != null)
			{
				aControl.FindControl<UIControl>("bar_9slice_highlight",true).RemoveFromTree();
			}

			// An item counts as read once it is built here. The highest itemId seen is stored, and
			// HasUnreadMessages compares against that value.
			if(item.itemId > PlayerPrefs.GetInt("lastReadNewsMessage",0))
			{
				PlayerPrefs.SetInt("lastReadNewsMessage",item.itemId);
			}
			aList.FindControl<UIControl_Grid>(true).Add(aControl, false);
		}
		return aList;
	}
	#endregion      
}
