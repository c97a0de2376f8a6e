/*
 * Shows the players referred by the home town's player and lets referral rewards be claimed.
 * Display closes other pop-ups and shows a loading message in an empty contents container. It then
 * queues a "player_referrals" server request and returns the window at once. When the response
 * arrives, RefreshPopUpContents rebuilds the contents from it. The response stores one entry per
 * referred player under the string keys "0", "1" and so on. A successful claim writes the updated
 * entry back into that same data and rebuilds the list from it, without a new server request.
 */
using UnityEngine;                                                                                                                                  
using Priralin;

public static class PopupWindow_Referrals
{
	public static UIControl_Container Display()                                                                                                   
	{
	    // All open pop-up windows are closed before this one is built, so it is the only one
	    // shown.
	    PopupWindows.CloseAllPopUpWindows();

	    UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("popUpBlankContents");                                             

	    // The window is created with empty contents before any data exists, and the loading
	    // message fills the gap until the response arrives.
	    UIControl_Container popUpWindow = PopupWindows.CreatePopUpWindowWithContents(UIText.Get("referrals"), 100, 100, contents, null, false,           
	                                                                                                    10, -1040, 0);              

	    PopupWindow_Leaderboards.AddLoadingMessage(contents);                                                                            

	    DEServerRequest request = new DEServerRequest();                                                          
	    request.SetString("action", "player_referrals");                                                       
	    // The callback captures the same contents container that already sits in the window, so
	    // the response replaces the loading message in place.
	    request.SetResponseCallback(delegate(DEObjectData responseData)
	    {                                                                                                                                          
	        RefreshPopUpContents(contents, responseData);                                                                                          
	    });                                                                                                                                        

	    Game.serverConnection.ForceFlushConnection();                                                                                              
	    Game.serverConnection.Enqueue(request);                                                                                               

	    // The window is returned right away, before the server has answered.
	    return Game.uiSafeArea.Add<UIControl_Container>(popUpWindow);
	}                                                                                
	
	private static void RefreshPopUpContents(UIControl_Container contents, DEObjectData data)                 
	{
 		// Clears whatever the container holds, the loading message on the first call or the
 		// previous list after a claim, so each call rebuilds from scratch.
 		contents.RemoveAll();

	    UIControl_Container verticalPane = UISystem.CreateControl<UIControl_Container>("verticalScrollPane");                          

	    UIControl_Grid grid = verticalPane.FindControl<UIControl_Grid>();
	    grid.Add(UISystem.CreateControl("spacer"), false).MakeInfoUnique().height = "2%ss";

	    UIControl_Container headerContainer = UISystem.CreateControl<UIControl_Container>("referrals_header");                              
	    // The home player's own referral code is shown in the header, prefixed with a colour-code
	    // string.
	    headerContainer.FindControl<UIControl_Label>("referral_code").text = "#FFFF00FF" + DEReferralCode.ToReferralCode(Game.lastKnownHomeTown.worldId);
	
	    grid.Add(headerContainer, false);

	    // No "0" key means no referred players. A message with the player's own code is shown, and
	    // the function returns early after adding the pane.
	    if (!data.ContainsKey("0"))                                     
	    {                                                              
	        grid.Add(UISystem.CreateControl("spacer"), false).MakeInfoUnique().height = "4%ss";

	        UIControl_Label tempLabel = UISystem.CreateControl<UIControl_Label>("cleanText");                                               
	        tempLabel.text = UIText.Get("you_havent_referred", DEReferralCode.ToReferralCode(Game.lastKnownHomeTown.worldId));                             
	        tempLabel.MakeInfoUnique();                                                  
	        tempLabel.info.align = "center";
	        grid.Add(tempLabel);                                                                    

	        contents.Add(verticalPane);

	        return;                                                              
	    }                                                                 
	    
	    // Entries are read until the first missing key. With keys "0", "1" and "3", only two
	    // players are listed.
	    for (int i = 0; data.ContainsKey(i.ToString()); i++)                 
	    {                                                                        
	        PlayerSummary player = PlayerSummary.FromData(data.GetData(i.ToString()));
	        UIControl_Container topPlayerListItem = UISystem.CreateControl<UIControl_Container>("topplayerlist_item");                        
                                                                             
	        // If the item template cannot be created, the error is logged and the loop stops.
	        // Items already built stay, and the pane is still added below.
	        if (topPlayerListItem == null)                               
	        {                                                                    
	            DEDebug.LogError("item is null");                                
	            break;                                                           
	        }                        

	        // The "position" label is reused to show the referred player's mansion level on two
	        // lines.
	        topPlayerListItem.FindControl<UIControl_Label>("position").text = UIText.Get("mansion") + "\n" + UIText.Get("level_n_abbreviated", player.mansionLevel.ToString());
	        topPlayerListItem.FindControl<UIControl_Label>("position").MakeInfoUnique().textAlign = "center";
	        topPlayerListItem.FindControl<UIControl_Label>("position").MakeInfoUnique().fontSize = "3.0%ss";
	        topPlayerListItem.FindControl<UIControl_Sprite>("pointsIcon").RemoveFromTree();                                  
	        topPlayerListItem.FindControl<UIControl_Label>("totalPoints").MakeInfoUnique().align = "right";
	        topPlayerListItem.FindControl<UIControl_Label>("totalPoints").MakeInfoUnique().offset = "-1%ss,0";

	        // The next reward depends on the mansion level last claimed for this player. A null
	        // result means every reward has been claimed. A mansion level below the reward's level
	        // shows the level still needed. Otherwise a claim button replaces the points text. For
	        // example, with the next reward at level 5, a player at level 4 sees "next reward 5",
	        // and one at level 6 gets the button.
	        Pair<int, DECurrencyAmount> nextReward = DEReferralRewards.GetNextReward(player.referralLastClaimedMansionLevel);

	        if (nextReward == null)                            
	        {
	            topPlayerListItem.FindControl<UIControl_Label>("totalPoints").text = UIText.Get("max_reward_reached");
	        }
	        else if (player.mansionLevel < nextReward.first)
	        {
	            topPlayerListItem.FindControl<UIControl_Label>("totalPoints").text = UIText.Get("next_reward", "#FFFF00FF" + nextReward.first.ToString());
	            topPlayerListItem.FindControl<UIControl_Label>("totalPoints").MakeInfoUnique().fontSize = "4.25%ss";
	        }
	        else
	        {                                                                        
	            topPlayerListItem.FindControl<UIControl_Label>("totalPoints").RemoveFromTree();                                            

	            // The claim button shows the reward's currency amount and is inserted into the
	            // item's "inner_elements" container.
	            UIControl_Container claimControls = UIGroup.CreateTextCurrencyButton("", nextReward.second, null, Color.green);                                       
	            claimControls.MakeInfoUnique();                                                                                                              
	            claimControls.info.size = "20%ss, 10%ss";                                                                                                    
	            claimControls.info.offset = "-2%ss, 0";                                                                                                      
	            claimControls.info.align = "right";                                                                                                          
	                                                                                                                                                         
	            topPlayerListItem.FindControl<UIControl_Container>("inner_elements").Add(claimControls, false, 0);                                           

	            PlayerSummary currentPlayerSummary = player;
	            // The for loop's i is one variable shared by every iteration, so the handler
	            // captures this copy. Without it, every handler would see the final value of i.
	            int currentIndex = i;
	            claimControls.FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl UIControl) 
	            {
	                // Only after the confirmation is the collect request built, carrying the
	                // referred player's id and the reward currency.
	                PopupWindows.DisplayConfirmPopUpWithTwoOptions( 
	                UIText.Get("confirm"), 
	                UIText.Get("confirm_collect_referral_reward", currentPlayerSummary.playerName, nextReward.first.ToString()), 
	                delegate() 
	                { 
	                    DEObjectData request = new DEObjectData();
	                    request.SetString("id", "collect_referral_reward");
	                    request.SetInt("referralId", currentPlayerSummary.id);
	                    request.SetCurrency("currency", nextReward.second);
	                    
	                    // Only when sending succeeds is the claimed level advanced, the entry
	                    // written back under its own key, and the list rebuilt. The rebuilt item
	                    // then shows the following reward or the maximum-reached text.
	                    if (GameScreen_Town_Home.sendMessageFunc(request, true))
	                    {
                            currentPlayerSummary.referralLastClaimedMansionLevel = nextReward.first;
	                        data.SetData(currentIndex.ToString(), currentPlayerSummary.ToData());
	                        RefreshPopUpContents(contents, data);
	                    }
	                }, 60, 60, "okay", "cancel", null, true, true, null);
	            });

	        }

	        // A name that is null or shorter than two characters is shown as "(no name set)".
	        topPlayerListItem.FindControl<UIControl_Label>("topText").text = "#FBAE17FF" + ((player.playerName == null || player.playerName.Length < 2) ? "(no name set)" : player.playerName);
	        topPlayerListItem.FindControl<UIControl_Label>("topText").MakeInfoUnique().offset = "26.5%,8%";

	        // The group name is shown only outside the alliance window, and only for a non-null
	        // group name and a name of at least two characters. In every other case the line is
	        // empty.
	        topPlayerListItem.FindControl<UIControl_Label>("bottomText").text = UIGroupState.allianceWindow == false && player.groupName != null && player.playerName != null && player.playerName.Length >= 2 ? player.groupName : "";
	        topPlayerListItem.FindControl<UIControl_Label>("bottomText").MakeInfoUnique().offset = "26.5%,-8%";
                                                                             
	        // The icon container is cleared before the player's icon, or the default icon, is
	        // added.
	        DEIconDescriptor iconDescriptor = (player.iconDescriptor == null) ? DEIconEditorNode.DefaultPlayerIcon() : player.iconDescriptor;
	        topPlayerListItem.FindControl<UIControl_Container>("iconContainer").RemoveAll();
	        topPlayerListItem.FindControl<UIControl_Container>("iconContainer").Add(iconDescriptor.CreateIconDrawCallEx(true, true));
	        
	        // Tapping the item opens the player options menu for this item's player. Because
	        // player is declared inside the loop, each handler keeps its own.
	        topPlayerListItem.FindControl<UIControl_Button>("pop_up_button").AddHandler(new UIButtonClickHandler_Delegate(delegate 
	        { 
	            PopUpMenuBuilder.DisplayPlayerOptionsPopUp(player.playerName, player.id, player.groupId);
	        }));
                                                                             
	        grid.Add(topPlayerListItem, false);             
	    }
                                                                             
	    // The pane is added to the contents only after every item has been placed in its grid.
	    contents.Add(verticalPane);                                              
                                                                             
	}
}
