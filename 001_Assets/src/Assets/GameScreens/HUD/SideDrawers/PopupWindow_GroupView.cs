/*
 * Shows a popup about one player group and runs the group actions reached from it: create, join,
 * leave, edit, kick, promote, demote and unprotect. Display builds the window and stores it and
 * the group id in two static fields. RefreshPopUpContents then asks the server for that group's
 * data and, in its response callback, rebuilds the window body from CreateTopBar and
 * CreateMafiaMemberControls. Member-row menus pass RefreshPopUpContents as their follow-up, so the
 * reload acts on whichever window Display opened last. Responses and confirmations write straight
 * into the client state in Game.lastKnownHomeTown.
 */
using Priralin;
public static class PopupWindow_GroupView
{
    /// <summary>
    /// Most recently displayed group window. RefreshPopUpContents and its late-arriving responses
    /// read it to find the body to rebuild. Each Display call overwrites it, and nothing here
    /// clears it.
    /// </summary>
    private static Priralin.UIControl_Container activeGroupViewWindow;
    /// <summary>
    /// Group id shown in that window. It is -1 until Display runs, and a negative value selects the
    /// no-group page.
    /// </summary>
    private static int activeGroupId = -1;
    /// <summary>
    /// Opens the group view for groupId and returns the popup after adding it to the safe area. For
    /// a real group, the body is filled later by an asynchronous refresh, so callers get the window
    /// before its data arrives.
    /// </summary>
    public static Priralin.UIControl_Container Display(int groupId)
    {
        Priralin.UIControl_Container contents = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("popUpBlankContents");
        Priralin.UIControl_Container popup = PopupWindows.CreatePopUpWindowWithContents(Priralin.UIText.Get("mafia_info"), 100, 100, contents, null, false, 10, -1040f, 0, true, true, null, false);
        // Both statics are set before the refresh below is started, because that refresh and any
        // later action callbacks read them to know which window and group to use.
        PopupWindow_GroupView.activeGroupViewWindow = popup;
        PopupWindow_GroupView.activeGroupId = groupId;
        // A negative id sends no request. It shows a message and two centred buttons instead:
        // create at offset 0 and suggest 12.5%ss below it.
        if (groupId < 0)
        {
            // The message is lifted 15%ss so it sits above the two buttons.
            popup.FindControl<Priralin.UIControl_Container>("popUpContents", true).Add<Priralin.UIControl>(PopupWindows.CreateMessageControl(Priralin.UIText.Get("you_dont_belong_to_an_alliance_yet")), true, -1).MakeInfoUnique().offset = "0,-15%ss";
            // Each button's size is set to 30%ss,10%ss after CreateBarButton, which overrides the
            // 26%ss,7%ss both builders give it.
            Priralin.UIControl_Container button = popup.FindControl<Priralin.UIControl_Container>("popUpContents", true).Add<Priralin.UIControl_Container>(PopupWindow_GroupView.CreateCreateMafiaButton(), true, -1);
            button.MakeInfoUnique().size = "30%ss,10%ss";
            button.info.align = "center";
            button.info.offset = "0,0%ss";
            // The suggest button is given the popUpContents container itself, so clicking it
            // replaces this page with the suggestion list inside the same window.
            button = popup.FindControl<Priralin.UIControl_Container>("popUpContents", true).Add<Priralin.UIControl_Container>(PopupWindow_GroupView.CreateSuggestMafiasButton(popup.FindControl<Priralin.UIControl_Container>("popUpContents", true)), true, -1);
            button.MakeInfoUnique().size = "30%ss,10%ss";
            button.info.align = "center";
            button.info.offset = "0,12.5%ss";
        }
        else
        {
            // Until the server answers, the window shows only the blank contents template.
            PopupWindow_GroupView.RefreshPopUpContents();
        }
        // Binds the popup's open state to UIGroupState.allianceWindow through a getter and setter.
        // Handlers below set that flag to false when they move on to another popup or action.
        PopupWindows.BindPopupToVariable(popup, delegate
        {
            return UIGroupState.allianceWindow;
        }, delegate(bool b)
        {
            UIGroupState.allianceWindow = b;
        });
        return Game.uiSafeArea.Add<Priralin.UIControl_Container>(popup, true, -1);
    }
    /// <summary>
    /// Requests group_getdata for activeGroupId and, when the answer arrives, swaps the popup body
    /// for freshly built member controls. Online status is asked for only when the viewed group is
    /// the viewer's own. Example: viewing group 7 while in group 7 sends true; viewing group 9
    /// sends false.
    /// </summary>
    private static void RefreshPopUpContents()
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "group_getdata");
        request.SetInt("groupId", PopupWindow_GroupView.activeGroupId);
        request.SetBool("includeOnlineStatus", PopupWindow_GroupView.activeGroupId == Game.lastKnownHomeTown.groupId);
        request.SetResponseCallback(delegate(DEObjectData data)
        {
            DEGroupState groupState = DEGroupState.FromData(data);
            // The rebuild is skipped, leaving the old body in place, when no window was ever
            // opened, the data cannot be parsed, the member list is empty, or the body container
            // is gone.
            if (PopupWindow_GroupView.activeGroupViewWindow != null && groupState != null && groupState.playerSummaryList.count > 0 && PopupWindow_GroupView.activeGroupViewWindow.FindControl<Priralin.UIControl_Container>("popUpContents", true) != null)
            {
                // The scroll state is taken before RemoveAll discards the old scroll pane. It is
                // then handed to the new pane, so a refresh after kick or promote keeps the list
                // where the user was.
                Priralin.UIControl_ScrollPane.UIScrollPaneState scrollState = null;
                if (PopupWindow_GroupView.activeGroupViewWindow.FindControl<Priralin.UIControl_Container>("popUpContents", true).FindControl<Priralin.UIControl_ScrollPane>(true) != null)
                {
                    scrollState = PopupWindow_GroupView.activeGroupViewWindow.FindControl<Priralin.UIControl_Container>("popUpContents", true).FindControl<Priralin.UIControl_ScrollPane>(true).scrollPaneState;
                }
                PopupWindow_GroupView.activeGroupViewWindow.FindControl<Priralin.UIControl_Container>("popUpContents", true).RemoveAll();
                PopupWindow_GroupView.activeGroupViewWindow.FindControl<Priralin.UIControl_Container>("popUpContents", true).Add<Priralin.UIControl_Container>(PopupWindow_GroupView.CreateMafiaMemberControls(groupState), true, -1);
                if (scrollState != null)
                {
                    Priralin.UIControl_ScrollPane scrollPane = PopupWindow_GroupView.activeGroupViewWindow.FindControl<Priralin.UIControl_Container>("popUpContents", true).FindControl<Priralin.UIControl_ScrollPane>(true);
                    scrollPane.scrollPaneState = scrollState;
                    // Only the vertical translation is replayed; x is forced to 0. The stored
                    // translation is then set to exactly the offset applied, so it matches the new
                    // pane.
                    UnityEngine.Vector2 scrollOffset = new UnityEngine.Vector2(0f, scrollState.allAppliedTranslation.y);
                    scrollPane.ScrollChildren(scrollOffset);
                    scrollState.allAppliedTranslation = scrollOffset;
                }
            }
        });
        Game.serverConnection.Enqueue(request);
    }
    /// <summary>
    /// Builds the header row. Create appears whenever the viewer has no group, even with null data.
    /// Join needs no own group and a real target id. Leave appears when viewing one's own group,
    /// and Edit also needs rank CoLeader or higher by the enum order.
    /// </summary>
    private static Priralin.UIControl_Container CreateTopBar(DEGroupState groupData)
    {
        Priralin.UIControl_Container topBar = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("mafiaInfoTopBar");
        if (Game.lastKnownHomeTown.groupId < 0)
        {
            topBar.FindControl<Priralin.UIControl_Container>("topBarGrid", true).Add<Priralin.UIControl_Container>(PopupWindow_GroupView.CreateCreateMafiaButton(), true, -1);
        }
        if (groupData != null && Game.lastKnownHomeTown.groupId < 0 && groupData.id >= 0)
        {
            topBar.FindControl<Priralin.UIControl_Container>("topBarGrid", true).Add<Priralin.UIControl_Container>(PopupWindow_GroupView.CreateJoinButton(groupData.id), true, -1);
        }
        if (groupData != null && groupData.id >= 0 && Game.lastKnownHomeTown.groupId == groupData.id)
        {
            topBar.FindControl<Priralin.UIControl_Container>("topBarGrid", true).Add<Priralin.UIControl_Container>(PopupWindow_GroupView.CreateLeaveButton(), true, -1);
            if (Game.lastKnownHomeTown.groupStatus >= PlayerSummary.GroupStatus.CoLeader)
            {
                topBar.FindControl<Priralin.UIControl_Container>("topBarGrid", true).Add<Priralin.UIControl_Container>(PopupWindow_GroupView.CreateEditButton(groupData), true, -1);
            }
        }
        // Labels and icon are filled only when data exists; a null groupData yields a header with
        // buttons only.
        if (groupData != null)
        {
            topBar.FindControl<Priralin.UIControl_Label>("mafiaSkulls", true).text = groupData.totalTrophies.ToString();
            topBar.FindControl<Priralin.UIControl_Label>("mafiaName", true).text = groupData.name;
            // Power is computed on the client from the member summary list, not taken from a
            // server field.
            topBar.FindControl<Priralin.UIControl_Label>("mafiaPower", true).text = groupData.CalcPowerFromSummaryList().ToString();
            // One of two fixed strings is shown, chosen by approvalNeeded.
            topBar.FindControl<Priralin.UIControl_Label>("public", true).text = (groupData.approvalNeeded ? "[  ]" : "[#00FFFFFFx#FFFFFFFF]");
            // A null or empty description shows the localized no_info_set text.
            topBar.FindControl<Priralin.UIControl_Label>("mafiaInfo", true).text = ((groupData.groupInfo == null || groupData.groupInfo.Length <= 0) ? Priralin.UIText.Get("no_info_set") : groupData.groupInfo);
            topBar.FindControl<Priralin.UIControl_Container>("icon_container", true).RemoveAll();
            // Groups without an icon descriptor get the default group icon, so the icon container
            // is never left empty.
            DEIconDescriptor iconDescriptor = (groupData.iconDescriptor != null) ? groupData.iconDescriptor : DEIconEditorNode.DefaultMafiaIcon();
            topBar.FindControl<Priralin.UIControl_Container>("icon_container", true).Add<Priralin.UIControl_Container>(iconDescriptor.CreateIconDrawCallEx(true, false, "1%ss"), true, -1);
        }
        return topBar;
    }
    /// <summary>
    /// Joining is refused with an info popup when the home town has no DEObject_Club. Otherwise the
    /// join request is queued and the alliance flag cleared.
    /// </summary>
    private static Priralin.UIControl_Container CreateJoinButton(int groupId)
    {
        Priralin.UIControl_Container button = PopupWindow_GroupView.CreateBarButton(Priralin.UIText.Get("join"), new UnityEngine.Color(0.2f, 0.2f, 1f, 1f));
        button.FindControl<Priralin.UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
        {
            if (!Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Club>())
            {
                PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("info"), Priralin.UIText.Get("join_mafia_build_night_club"), null, 60, 60, "okay_exclamation", null, true, true, null, null);
            }
            else
            {
                PopupWindow_GroupView.RequestJoinGroup(groupId);
                UIGroupState.allianceWindow = false;
            }
        }));
        return button;
    }
    /// <summary>
    /// The world id comes from the current screen cast to GameScreen_Town. The "request sent"
    /// notice is reported at once, before the server answers.
    /// </summary>
    private static void RequestJoinGroup(int groupId)
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "group_join");
        request.SetInt("worldId", (Game.currentScreen as GameScreen_Town).world.worldId);
        request.SetInt("groupId", groupId);
        request.SetResponseCallback(new System.Action<DEObjectData>(PopupWindow_GroupView.RequestJoinGroupCallback));
        Game.serverConnection.Enqueue(request);
        UserMessages.ReportId("request_to_join_sent");
    }
    /// <summary>
    /// Checks outcomes in order: success, request posted, request already posted, else error. On
    /// success the group id and name are read with defaults -1 and null, and bad values only log
    /// warnings. The view is reopened just for a non-negative id.
    /// </summary>
    public static void RequestJoinGroupCallback(DEObjectData data)
    {
        if (data.GetBool("success"))
        {
            DEGameState world = Game.lastKnownHomeTown;
            world.groupId = data.GetInt("groupId", -1);
            world.groupName = data.GetString("groupName", null);
            AudioManager.Play("mafia_action");
            UserMessages.Report(Priralin.UIText.Get("successfully_joined_alliance", world.groupName));
            if (world.groupId < 0)
            {
                DEDebug.LogWarning("Invalid group id!");
            }
            if (world.groupName == null || world.groupName.Length <= 0)
            {
                DEDebug.LogWarning("Invalid group name");
            }
            if (world.groupId >= 0)
            {
                PopupWindow_GroupView.Display(world.groupId);
            }
        }
        else if (data.GetBool("requestPosted"))
        {
            PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("info"), Priralin.UIText.Get("join_request_sent", data.GetString("groupName", string.Empty)), null, 60, 60, "okay_exclamation", null, true, true, null, null);
        }
        else if (data.GetBool("requestAlreadyPosted"))
        {
            PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("info"), Priralin.UIText.Get("join_request_already_sent", data.GetString("groupName", string.Empty)), null, 60, 60, "okay_exclamation", null, true, true, null, null);
        }
        else
        {
            // A non-empty server error id is shown as given; otherwise the generic
            // error_joining_alliance message is used.
            string errorMessage = data.GetString("errorMessage");
            if (errorMessage == null || errorMessage.Length <= 0)
            {
                UserMessages.ReportId("error_joining_alliance");
            }
            else
            {
                UserMessages.ReportId(errorMessage);
            }
        }
    }
    /// <summary>
    /// Leaving goes through a yes confirmation naming the current group. The leave request is sent
    /// and the alliance flag cleared only when the user confirms.
    /// </summary>
    public static Priralin.UIControl_Container CreateLeaveButton()
    {
        Priralin.UIControl_Container button = PopupWindow_GroupView.CreateBarButton(Priralin.UIText.Get("leave"), UnityEngine.Color.red);
        button.FindControl<Priralin.UIControl_Sprite>(true).MakeInfoUnique();
        button.FindControl<Priralin.UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
        {
            PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("leave_alliance"), Priralin.UIText.Get("are_you_sure_leave_alliance", Game.lastKnownHomeTown.groupName), delegate
            {
                PopupWindow_GroupView.RequestLeaveAlliance();
                UIGroupState.allianceWindow = false;
            }, 60, 60, "yes", null, true, true, null, null);
        }));
        return button;
    }
    /// <summary>
    /// Clears the alliance flag and opens the settings popup with the groupData captured when the
    /// top bar was built, so edits start from that snapshot.
    /// </summary>
    public static Priralin.UIControl_Container CreateEditButton(DEGroupState groupData)
    {
        Priralin.UIControl_Container button = PopupWindow_GroupView.CreateBarButton(Priralin.UIText.Get("edit"), UnityEngine.Color.cyan);
        button.FindControl<Priralin.UIControl_Sprite>(true).MakeInfoUnique();
        button.FindControl<Priralin.UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
        {
            UIGroupState.allianceWindow = false;
            PopupWindow_GroupView.DisplayMafiaSettingsPopUp(groupData);
        }));
        return button;
    }
    /// <summary>
    /// Opens the create-group flow; the click goes straight to DisplayCreateGroupPopUp, which does
    /// its own club check.
    /// </summary>
    private static Priralin.UIControl_Container CreateCreateMafiaButton()
    {
        Priralin.UIControl_Container button = PopupWindow_GroupView.CreateBarButton(Priralin.UIText.Get("new_alliance"), Priralin.UIColor.green);
        button.MakeInfoUnique().size = "26%ss, 7%ss";
        button.FindControl<Priralin.UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(new System.Action(PopupWindow_GroupView.DisplayCreateGroupPopUp)));
        return button;
    }
    /// <summary>
    /// On click, the given container is emptied and shows a loading message.
    /// group_get_suggested_mafias is then queued, and its response clears the container again and
    /// fills it with a leaderboard-style list.
    /// </summary>
    private static Priralin.UIControl_Container CreateSuggestMafiasButton(Priralin.UIControl_Container container)
    {
        Priralin.UIControl_Container button = PopupWindow_GroupView.CreateBarButton(Priralin.UIText.Get("join_a_mafia"), Priralin.UIColor.green);
        button.MakeInfoUnique().size = "26%ss, 7%ss";
        button.FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl owner)
        {
            container.RemoveAll();
            container.Add<Priralin.UIControl>(PopupWindows.CreateMessageControl(Priralin.UIText.Get("loading")), true, -1);
            DEServerRequest request = new DEServerRequest();
            request.SetString("action", "group_get_suggested_mafias");
            request.SetResponseCallback(delegate(DEObjectData responseData)
            {
                container.RemoveAll();
                Priralin.UIControl_Container mafiaList;
                // The leaderboard builder is passed the response twice and the
                // suggested_mafia_list_item template. If the result is a container with a grid, a
                // spacer 15%ss high is added with position argument 0, where other adds pass -1,
                // and the grid is realigned.
                if ((mafiaList = (container.Add<Priralin.UIControl>(PopupWindow_Leaderboards.CreateTopMafiaControls(responseData, false, "suggested_mafia_list_item", responseData), true, -1) as Priralin.UIControl_Container)) != null)
                {
                    Priralin.UIControl_Grid grid;
                    if ((grid = mafiaList.FindControl<Priralin.UIControl_Grid>(true)) != null)
                    {
                        Priralin.UIControl_Container spacer = new Priralin.UIControl_Container();
                        spacer.SetInfo(new Priralin.UIControlInfo());
                        spacer.info.size = "100%, 15%ss";
                        grid.Add<Priralin.UIControl_Container>(spacer, false, 0);
                        grid.Realign();
                    }
                }
            });
            Game.serverConnection.Enqueue(request);
        }, null);
        return button;
    }
    /// <summary>
    /// Creation chain: club check, text entry, local length check, availability request, club
    /// lookup, currency deduction, then group_create, whose response goes to GroupCreationResponse.
    /// </summary>
    private static void DisplayCreateGroupPopUp()
    {
        if (!Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Club>())
        {
            PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("info"), Priralin.UIText.Get("create_mafia_build_night_club"), null, 60, 60, "okay_exclamation", null, true, true, null, null);
            return;
        }
        // The alliance flag is cleared only after the club check passes; without a club the user
        // sees the info popup instead.
        UIGroupState.allianceWindow = false;
        PopupWindows.DisplayTextEntryPopUp(Priralin.UIText.Get("alliance_creation"), Priralin.UIText.Get("create_alliance_name"), string.Empty, delegate(string groupName)
        {
            // Names shorter than 2 characters, and null, are rejected before any request is sent.
            if (groupName == null || groupName.Length == 0 || groupName.Length < 2)
            {
                UserMessages.ReportId("invalid_alliance_name");
                return;
            }
            // The trailing unfinished colour code is stripped before the availability check, so
            // availability and creation both use the same stripped name.
            groupName = Priralin.UIColorCoding.StripUnfinishedColorCodeFromEnding(groupName);
            UserMessages.ReportId("checking_name_availability");
            DEServerRequest availabilityRequest = new DEServerRequest();
            availabilityRequest.SetString("action", "group_name_available");
            availabilityRequest.SetString("groupName", groupName);
            availabilityRequest.SetResponseCallback(delegate(DEObjectData data)
            {
                // A null response counts as unavailable.
                if (data == null || !data.GetBool("available", false))
                {
                    UserMessages.ReportId("alliance_name_not_available");
                    return;
                }
                // The club is looked up again at response time. Currency is deducted before
                // group_create is queued, and a false result ends the flow here without a message.
                DEObject_Club club = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Club>();
                if (club == null)
                {
                    DEDebug.LogError("Couldn't locate group building!");
                    return;
                }
                if (!club.DeductCurrencyForGroupCreation())
                {
                    return;
                }
                DEServerRequest createRequest = new DEServerRequest();
                createRequest.SetString("action", "group_create");
                createRequest.SetString("groupName", groupName);
                createRequest.SetResponseCallback(new System.Action<DEObjectData>(PopupWindow_GroupView.GroupCreationResponse));
                Game.serverConnection.Enqueue(createRequest);
            });
            Game.serverConnection.Enqueue(availabilityRequest);
        }, null, 12, "okay_exclamation", 75, 75, null, true, false);
    }
    /// <summary>
    /// A groupId of -1, which is also the default when the field is absent, aborts with an error
    /// log. A missing name only warns and is still stored. The creator is recorded locally as
    /// Leader, and the new group's view is opened.
    /// </summary>
    private static void GroupCreationResponse(DEObjectData data)
    {
        int groupId = data.GetInt("groupId", -1);
        if (groupId == -1)
        {
            DEDebug.LogError("Unable to retrieve group id!");
            return;
        }
        string groupName = data.GetString("groupName", null);
        if (groupName == null || groupName.Length <= 0)
        {
            DEDebug.LogWarning("Invalid group name");
        }
        // These writes go to the world of the current screen cast to GameScreen_Town_Home, not to
        // Game.lastKnownHomeTown.
        DEGameState world = (Game.currentScreen as GameScreen_Town_Home).world;
        world.groupId = groupId;
        world.groupName = groupName;
        world.groupStatus = PlayerSummary.GroupStatus.Leader;
        AudioManager.Play("mafia_action");
        PopupWindow_GroupView.Display(world.groupId);
    }
    /// <summary>
    /// Builds the scrolling body: the top bar first, then one row per member sorted by
    /// totalTrophies, highest first. The sort runs in place on groupData's list. Example: trophies
    /// 50, 120, 80 become rows #1 120, #2 80, #3 50.
    /// </summary>
    private static Priralin.UIControl_Container CreateMafiaMemberControls(DEGroupState groupData)
    {
        Priralin.UIControl_Container panel = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("central_scrolling_panel");
        // The template grid is emptied so the top bar is the first child and member rows follow
        // it.
        panel.FindControl<Priralin.UIControl_Grid>(true).RemoveAll();
        panel.FindControl<Priralin.UIControl_Grid>(true).Add<Priralin.UIControl_Container>(PopupWindow_GroupView.CreateTopBar(groupData), true, -1);
        DataItemList<PlayerSummary> dataItemList = groupData.playerSummaryList;
        dataItemList.list.Sort((PlayerSummary a, PlayerSummary b) => b.totalTrophies.CompareTo(a.totalTrophies));
        for (int i = 0; i < dataItemList.count; i++)
        {
            PlayerSummary player = dataItemList.GetAt(i);
            Priralin.UIControl_Container memberRow = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("mafia_member");
            memberRow.FindControl<Priralin.UIControl_Label>("position", true).text = "#" + (i + 1);
            // A negative protectorId dims the backwatched sprite to 30% alpha and blanks the name.
            // Otherwise the protector is found by a linear scan of the same list. With no match,
            // the label keeps its template text.
            if (player.protectorId < 0)
            {
                memberRow.FindControl<Priralin.UIControl_Sprite>("backwatched", true).MakeInfoUnique().SetColor(new UnityEngine.Color(1f, 1f, 1f, 0.3f));
                memberRow.FindControl<Priralin.UIControl_Label>("protector_name", true).text = string.Empty;
            }
            else
            {
                for (int j = 0; j < dataItemList.count; j++)
                {
                    if (player.protectorId == dataItemList.GetAt(j).id)
                    {
                        memberRow.FindControl<Priralin.UIControl_Label>("protector_name", true).text = dataItemList.GetAt(j).playerName;
                        break;
                    }
                }
            }
            DEIconDescriptor iconDescriptor = (player.iconDescriptor != null) ? player.iconDescriptor : DEIconEditorNode.DefaultPlayerIcon();
            memberRow.FindControl<Priralin.UIControl_Container>("iconContainer", true).RemoveAll();
            Priralin.UIControl_Container icon = iconDescriptor.CreateIconDrawCallEx(true, true, "1%ss");
            // The icon border is coloured only when the home town's onlineIndicator is on and the
            // member's status is not Hidden: green for Online, gray for any other visible status.
            if (Game.lastKnownHomeTown.onlineIndicator && player.onlineStatus != PlayerSummary.OnlineStatus.Hidden)
            {
                Priralin.UIControl_NineSlice iconBorder = icon.FindControl<Priralin.UIControl_NineSlice>("icon_border", true);
                if (iconBorder != null)
                {
                    iconBorder.MakeInfoUnique();
                    if (player.onlineStatus == PlayerSummary.OnlineStatus.Online)
                    {
                        iconBorder.info.SetColor(new UnityEngine.Color(0.1f, 0.9f, 0.1f, 1f));
                    }
                    else
                    {
                        iconBorder.info.SetColor(UnityEngine.Color.gray);
                    }
                }
            }
            memberRow.FindControl<Priralin.UIControl_Container>("iconContainer", true).Add<Priralin.UIControl_Container>(icon, true, -1);
            // Rank styling: Senior gets blue bars, CoLeader silver, Leader gold. Any other status
            // keeps the template sprites.
            PlayerSummary.GroupStatus groupStatus = player.groupStatus;
            if (groupStatus != PlayerSummary.GroupStatus.Senior)
            {
                if (groupStatus != PlayerSummary.GroupStatus.CoLeader)
                {
                    if (groupStatus == PlayerSummary.GroupStatus.Leader)
                    {
                        PopupWindow_GroupView.TrySetControlSpriteIdAndColour(memberRow, "bar_9slice", "bar_9slice_gold", UnityEngine.Color.white);
                        PopupWindow_GroupView.TrySetControlSpriteIdAndColour(memberRow, "bar_9slice_highlight", "bar_9slice_highlight_gold", UnityEngine.Color.white);
                    }
                }
                else
                {
                    PopupWindow_GroupView.TrySetControlSpriteIdAndColour(memberRow, "bar_9slice", "bar_9slice_silver", UnityEngine.Color.white);
                    PopupWindow_GroupView.TrySetControlSpriteIdAndColour(memberRow, "bar_9slice_highlight", "bar_9slice_highlight_silver", UnityEngine.Color.white);
                }
            }
            else
            {
                PopupWindow_GroupView.TrySetControlSpriteIdAndColour(memberRow, "bar_9slice", "bar_9slice_blue", UnityEngine.Color.white);
                PopupWindow_GroupView.TrySetControlSpriteIdAndColour(memberRow, "bar_9slice_highlight", "bar_9slice_highlight_blue", UnityEngine.Color.white);
            }
            memberRow.FindControl<Priralin.UIControl_Label>("totalPoints", true).text = player.totalTrophies.ToString();
            // Names shorter than 2 characters show the literal placeholder text.
            memberRow.FindControl<Priralin.UIControl_Label>("playerName", true).text = ((player.playerName == null || player.playerName.Length < 2) ? "(no name set)" : player.playerName);
            // The snitch marker is removed unless the member has a positive cooldown left.
            if (player.caughtSnitchingCoolDownTime.TotalHours <= 0.0)
            {
                memberRow.FindControl<Priralin.UIControl_DrawCall>("snitchTextDrawCall", true).RemoveFromTree();
            }
            memberRow.FindControl<Priralin.UIControl_Label>("status", true).text = player.TextForGroupStatus();
            memberRow.FindControl<Priralin.UIControl_Label>("troopsDonated", true).text = player.troopsDonated.ToString();
            memberRow.FindControl<Priralin.UIControl_Label>("troopsReceived", true).text = player.troopsReceived.ToString();
            // Clicking one's own row, where the id equals the home town's worldId, opens only the
            // unprotect menu. Any other row opens visit, chat, stats and attack options, plus
            // group options that depend on membership and rank.
            memberRow.FindControl<Priralin.UIControl_Button>("pop_up_button", true).AddHandler(new UIButtonClickHandler_Delegate(delegate
            {
                if (player.id == Game.lastKnownHomeTown.worldId)
                {
                    PopupWindow_GroupView.CreateUnprotectPlayerMenu(player, dataItemList);
                }
                else
                {
                    PopUpMenuBuilder popUpMenuBuilder = PopUpMenuBuilder.CreateBuilderWithVisitOption(player.id, false);
                    popUpMenuBuilder.AddChatOption(player.id, player.playerName);
                    popUpMenuBuilder.AddStatsOption(player.id);
                    popUpMenuBuilder.AddAttackPlayerMenuOption(player.id, player.playerName, player.groupId);
                    // Kick, demote and promote are offered only for members of the viewer's group
                    // whose status is strictly below the viewer's. Each passes
                    // RefreshPopUpContents to reload the view after the server responds.
                    if (Game.lastKnownHomeTown.groupId == player.groupId && Game.lastKnownHomeTown.groupStatus > player.groupStatus)
                    {
                        PopupWindow_GroupView.AddGroupActionConfirmation(popUpMenuBuilder, player, "kick", "kick_player_confirm", "group_kick", "kicked_player", UnityEngine.Color.red, false, new System.Action(PopupWindow_GroupView.RefreshPopUpContents));
                        // Demote is offered only when the target is above Member.
                        if (player.groupStatus > PlayerSummary.GroupStatus.Member)
                        {
                            PopupWindow_GroupView.AddGroupActionConfirmation(popUpMenuBuilder, player, "player_demote", "player_demote_confirm", "group_demote", "player_demoted", UnityEngine.Color.yellow, false, new System.Action(PopupWindow_GroupView.RefreshPopUpContents));
                        }
                        string textId = "player_promote_confim";
                        bool demoteIfConfirm = false;
                        // A target one step below Leader gets the _max confirmation text and
                        // demoteIfConfirm. When confirmed, that lowers the viewer's own local
                        // status by one step.
                        if (player.groupStatus + 1 == PlayerSummary.GroupStatus.Leader)
                        {
                            demoteIfConfirm = true;
                            textId = "player_promote_confim_max";
                        }
                        // Leaders never get a promote option.
                        if (player.groupStatus < PlayerSummary.GroupStatus.Leader)
                        {
                            PopupWindow_GroupView.AddGroupActionConfirmation(popUpMenuBuilder, player, "player_promote", textId, "group_promote", "player_promoted", Priralin.UIColor.green, demoteIfConfirm, new System.Action(PopupWindow_GroupView.RefreshPopUpContents));
                        }
                    }
                    // The snitch option is offered for other members of the viewer's own group.
                    if (Game.lastKnownHomeTown.worldId != player.id && player.groupId == Game.lastKnownHomeTown.groupId)
                    {
                        UI_ChatPanel.AddSnitchOnPlayerButton(popUpMenuBuilder, player.playerName, player.id, player.groupName);
                    }
                    // The revenge option appears only for same-group members with a snitching
                    // cooldown still running.
                    if (player.caughtSnitchingCoolDownTime.TotalHours > 0.0 && player.groupId == Game.lastKnownHomeTown.groupId)
                    {
                        popUpMenuBuilder.AddButton(Priralin.UIText.Get("snitch_teach_a_lesson"), delegate(Priralin.UIControl owner)
                        {
                            UI_ChatPanel.TakeSnitchRevengeOnPlayer(player.id, player.playerName);
                        }, UnityEngine.Color.red, -1, true);
                    }
                    // The watch-back option refreshes the view after it acts; the challenge option
                    // does not.
                    if (Game.lastKnownHomeTown.groupId == player.groupId)
                    {
                        UI_ChatPanel.AddWatchOrStopWatchingPlayersBackButton(popUpMenuBuilder, player.playerName, player.id, new System.Action(PopupWindow_GroupView.RefreshPopUpContents));
                        UI_ChatPanel.AddChallengePlayerButton(popUpMenuBuilder, player.playerName, player.id);
                    }
                    popUpMenuBuilder.Display(20, RenderZOffsets.POP_UP_MENUS);
                }
            }));
            panel.FindControl<Priralin.UIControl_Grid>(true).Add<Priralin.UIControl_Container>(memberRow, true, -1);
        }
        return panel;
    }
    /// <summary>
    /// Menu for the viewer's own row. It returns without showing anything when the home town has no
    /// protector or the protector is not in the member list. Otherwise one unprotect button leads
    /// to a confirmation.
    /// </summary>
    private static void CreateUnprotectPlayerMenu(PlayerSummary player, DataItemList<PlayerSummary> list)
    {
        if (Game.lastKnownHomeTown.protectorId < 0)
        {
            return;
        }
        PlayerSummary protector = null;
        for (int i = 0; i < list.count; i++)
        {
            if (player.protectorId == list.GetAt(i).id)
            {
                protector = list.GetAt(i);
                break;
            }
        }
        if (protector == null)
        {
            return;
        }
        PopUpMenuBuilder popUpMenuBuilder = new PopUpMenuBuilder();
        popUpMenuBuilder.AddButton(Priralin.UIText.Get("unprotect"), delegate(Priralin.UIControl owner)
        {
            PopupWindows.DisplayConfirmPopUpWithTwoOptions(Priralin.UIText.Get("confirm"), Priralin.UIText.Get("unprotect_player_confirm", protector.playerName), delegate
            {
                DEServerRequest request = new DEServerRequest();
                request.SetString("action", "group_unprotect");
                request.SetResponseCallback(delegate(DEObjectData responseData)
                {
                    // Only a successful response resets the local protectorId to -1 and reloads
                    // the view; a failed one shows nothing.
                    if (responseData.GetBool("success"))
                    {
                        UserMessages.Report(Priralin.UIText.Get("unprotected_player"));
                        Game.lastKnownHomeTown.protectorId = -1;
                        PopupWindow_GroupView.RefreshPopUpContents();
                    }
                });
                Game.serverConnection.Enqueue(request);
            }, 65, 65, "okay", "cancel", null, true, true, null);
        }, UnityEngine.Color.red, -1, true);
        popUpMenuBuilder.Display(20, RenderZOffsets.POP_UP_MENUS);
    }
    /// <summary>
    /// Does nothing for a null parent or when no sprite with that id exists, so row templates
    /// lacking a highlight sprite are tolerated.
    /// </summary>
    private static void TrySetControlSpriteIdAndColour(Priralin.UIControl_Container parent, string controlId, string spriteId, UnityEngine.Color c)
    {
        if (parent == null)
        {
            return;
        }
        Priralin.UIControl_Sprite sprite;
        if ((sprite = parent.FindControl<Priralin.UIControl_Sprite>(controlId, true)) != null)
        {
            sprite.MakeInfoUnique().spriteId = spriteId;
            sprite.info.SetColor(c);
        }
    }
    /// <summary>
    /// Adds a menu button that opens a two-option confirmation. On confirm it sends serverAction
    /// with the target's id as gameStateIdToActOn. The post-action message is reported right after
    /// queuing, whatever the server later answers.
    /// </summary>
    private static void AddGroupActionConfirmation(PopUpMenuBuilder builder, PlayerSummary player, string actionTextId, string confirmTextId, string serverAction, string postActionMessage, UnityEngine.Color color, bool demoteIfConfirm = false, System.Action additionalAction = null)
    {
        builder.AddButton(Priralin.UIText.Get(actionTextId), delegate(Priralin.UIControl c)
        {
            PopupWindows.DisplayConfirmPopUpWithTwoOptions(Priralin.UIText.Get(actionTextId), Priralin.UIText.Get(confirmTextId, player.playerName), delegate
            {
                DEServerRequest request = new DEServerRequest();
                request.SetString("action", serverAction);
                request.SetInt("gameStateIdToActOn", player.id);
                // No response callback is registered without additionalAction; when one is given,
                // it runs on any response, success or not.
                if (additionalAction != null)
                {
                    request.SetResponseCallback(delegate(DEObjectData data)
                    {
                        additionalAction();
                    });
                }
                Game.serverConnection.Enqueue(request);
                UserMessages.Report(Priralin.UIText.Get(postActionMessage, player.playerName));
                // The local status drop is applied immediately on confirm, without waiting for the
                // server.
                if (demoteIfConfirm)
                {
                    DEGameState world = Game.lastKnownHomeTown;
                    world.groupStatus -= 1;
                }
            }, 70, 70, "okay", "cancel", null, true, true, null);
        }, color, -1, true);
    }
    /// <summary>
    /// The world id comes from the current screen cast to GameScreen_Town, and the answer goes to
    /// RequestLeaveMafiaCallback.
    /// </summary>
    private static void RequestLeaveAlliance()
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "group_leave");
        request.SetInt("worldId", (Game.currentScreen as GameScreen_Town).world.worldId);
        request.SetResponseCallback(new System.Action<DEObjectData>(PopupWindow_GroupView.RequestLeaveMafiaCallback));
        Game.serverConnection.Enqueue(request);
    }
    /// <summary>
    /// snitchCantLeave is checked first and reports the remaining cooldown from the home town. On
    /// success the current screen's world loses its group id (set to -1) and its name, and the
    /// group chat client, if found, has its last-read key reset.
    /// </summary>
    private static void RequestLeaveMafiaCallback(DEObjectData data)
    {
        if (data.GetBool("snitchCantLeave"))
        {
            UserMessages.Report(Priralin.UIText.Get("snitch_cant_leave", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.snitchCooldownTimeLeft, true), Game.lastKnownHomeTown.groupName));
            return;
        }
        if (data.GetBool("success"))
        {
            // The message is built before the name is cleared, so it can still show the group
            // being left.
            UserMessages.Report(Priralin.UIText.Get("successfully_left_alliance", Game.lastKnownHomeTown.groupName));
            (Game.currentScreen as GameScreen_Town).world.groupId = -1;
            (Game.currentScreen as GameScreen_Town).world.groupName = null;
            if (DEChatClientManager.FindMafiaChatClient() != null)
            {
                DEChatClientManager.FindMafiaChatClient().ResetLastReadKey();
                return;
            }
        }
        else
        {
            UserMessages.ReportId("error_leaving_alliance");
        }
    }
    /// <summary>
    /// Shared look for every header and page button: a text button 26%ss by 7%ss, centred, with
    /// zOffset -1. Callers may resize it afterwards.
    /// </summary>
    private static Priralin.UIControl_Container CreateBarButton(string title, UnityEngine.Color color)
    {
        Priralin.UIControl_Container button = UIGroup.CreateTextButton(title, color, "26%ss, 7%ss");
        button.MakeInfoUnique();
        button.info.align = "center";
        button.info.zOffset = -1f;
        return button;
    }
    /// <summary>
    /// Edit page for the group description, public flag and icon. The text field allows 100 plain
    /// characters and starts with the current description.
    /// </summary>
    public static void DisplayMafiaSettingsPopUp(DEGroupState groupData)
    {
        Priralin.UIControl_Container contents = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("mafiaEditContents");
        Priralin.UIControl_Container popup = PopupWindows.CreatePopUpWindowWithContents(Priralin.UIText.Get("mafia_info"), 90, 100, contents, null, false, 30, -1048f, 0, true, true, null, false);
        popup.FindControl<Priralin.UIControl_Container>("animatedFrame", true).MakeInfoUnique().offset = "0,0%ss";
        Priralin.UIControl_Label inputLabel = popup.FindControl<Priralin.UIControl_Label>("input", true);
        inputLabel.MakeInfoUnique();
        inputLabel.info.size = "100%, 10%";
        inputLabel.info.align = "top";
        inputLabel.info.textAlign = "top left";
        inputLabel.info.fitToParentWidth = true;
        popup.FindControl<Priralin.UIControl_Button>("textInputWithBG", true).FindHandler<UIHandler_TextInput>().maxPlainLength = 100;
        inputLabel.text = groupData.groupInfo;
        UIHandler_TextButtonYesNo yesNoHandler = new UIHandler_TextButtonYesNo();
        // The yes/no state means public, the inverse of approvalNeeded; it is inverted back when
        // saving.
        yesNoHandler.state = (!groupData.approvalNeeded ? true : false);
        Priralin.UIControl_Container publicButton = popup.FindControl<Priralin.UIControl_Container>("btn_public", true);
        if (publicButton != null)
        {
            publicButton.FindControl<Priralin.UIControl_Button>(true).AddHandler(yesNoHandler);
            if (publicButton.FindControl<Priralin.UIControl_DrawCall>(true) != null)
            {
                publicButton.FindControl<Priralin.UIControl_DrawCall>(true).MakeInfoUnique().zOffset = -1f;
            }
        }
        popup.FindControl<Priralin.UIControl_Container>("save_button", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl owner)
        {
            // Text flagged by DEVulgarityFilter is refused and the popup stays open. Otherwise the
            // text, approval flag and existing icon descriptor are submitted and the popup starts
            // closing.
            if (DEVulgarityFilter.HasVulgarity(inputLabel.text))
            {
                UserMessages.ReportId("text_has_vulgarities");
                return;
            }
            DEGroupState.SubmitChangeGroupDataRequest(inputLabel.text, !yesNoHandler.state, groupData.iconDescriptor);
            popup.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
        }, null);
        popup.FindControl<Priralin.UIControl_Container>("btn_change_flag", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl owner)
        {
            // Closes this popup with argument true and opens the icon editor for the home town and
            // this group.
            popup.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
            PopupWindow_IconEditor.DisplayMafiaIconEditor(Game.lastKnownHomeTown, groupData);
        }, null);
        // The preview falls back to the default group icon when none is set, and is added only if
        // the draw call was created.
        DEIconDescriptor iconDescriptor = (groupData.iconDescriptor != null) ? groupData.iconDescriptor : DEIconEditorNode.DefaultMafiaIcon();
        Priralin.UIControl_Container icon = iconDescriptor.CreateIconDrawCallEx(false, false, "1%ss");
        if (icon != null)
        {
            icon.MakeInfoUnique().zOffset = -1.5f;
            popup.FindControl<Priralin.UIControl_Container>("mafia_symbol", true).Add<Priralin.UIControl_Container>(icon, true, -1);
        }
        // Unlike Display, the popup is added to the safe area without being returned or bound to
        // UIGroupState.allianceWindow.
        Game.uiSafeArea.Add<Priralin.UIControl_Container>(popup, true, -1);
    }
}
