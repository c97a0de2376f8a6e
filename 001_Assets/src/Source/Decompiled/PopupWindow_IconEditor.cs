/*
 * Builds a popup for editing an icon made from a DEIconEditorNode tree, and hands the result to a
 * callback supplied by the caller. Display creates the contents and wraps them in a popup window.
 * It then gives the item selector its unlock test and sets up the tree, either from an existing
 * descriptor or from a random unlocked setting. Next it builds the editor panels and preview, and
 * adds the window to the safe area. The player entry point and the group entry point differ in
 * four things: the tree, the title, the unlock test, and what the use button does.
 */
using System;
using System.Collections.Generic;
using Priralin;

public class PopupWindow_IconEditor
{
    /// <summary>
    /// Returns the window that was built. heightPercentage sets the image container's height as a
    /// percentage of its width, so 100 makes it square.
    /// </summary>
    public static UIControl_Container Display(Action onWindowClosed, string windowTitle, DEIconEditorNode iconEditorRoot, Func<string, bool> isElementUnlocked, DEIconDescriptor currentState, Action<DEIconDescriptor, List<DECurrencyAmount>, UIControl_Container> useButtonCallback, int heightPercentage)
    {
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("editIconContents");
        
        // The close delegate and the image container size are set on the lines after this, before
        // any editor state is built.
        UIControl_Container window = PopupWindows.CreatePopUpWindowWithContents(windowTitle, 100, 85, contents, null, false, 30, -1048f, 0, true, false, null, false);
        (((UIControl)window).FindHandler<UIHandler_PopUpCloser>()).onCloseDelegate = onWindowClosed;
        (((UIControl)contents.FindControl<UIControl_Container>("image_container", recursive: true)).MakeInfoUnique()).size = "100%w," + heightPercentage + "%w";
        // The item selector handler may be absent from the template, so the unlock test is only
        // stored when the handler is found.
        UIHandler_IconEditor_ItemSelector _h = ((UIControl)contents).FindHandler<UIHandler_IconEditor_ItemSelector>();
        if (_h != null)
        {
            // This must happen before UpdateControls. That call sets up the selector, which right
            // away works out costs using this test.
            _h.isElementUnlocked = isElementUnlocked;
        }

        if (currentState != null)
        {
            //Set build from state.
            iconEditorRoot.Configure(currentState);
        }
        else
        {
            //Random build.
            iconEditorRoot.SetRandomUnlockedSetting(isElementUnlocked);
        }

        // The first call also stores contents and root in the selector and hooks its previous and
        // next element buttons.
        UIHandler_EditorItem.UpdateControls(contents, iconEditorRoot);
        ((contents.FindControl<UIControl_Container>("use_button", recursive: true).FindControl<UIControl_Button>())).AddHandler(null, c =>
        {
            // The descriptor and cost are read when the button is clicked, so they include every
            // edit made since the window opened.
            DEIconDescriptor _iconDescriptor = iconEditorRoot.GetIconDescriptor();
            List<DECurrencyAmount> _totalCost = iconEditorRoot.GetTotalCostToUnlock(isElementUnlocked);
            
            useButtonCallback(_iconDescriptor, _totalCost, window);
        });

        Game.uiSafeArea.Add<UIControl_Container>(window);
        return window;
    }

    public static void DisplayPlayerIconEditor(DEGameState gameState)
    {
        Action<DEIconDescriptor, List<DECurrencyAmount>, UIControl_Container> _useButtonCallback = (descriptor, totalCost, window) =>
        {
            // The cost list and the send action are passed to the spend confirmation. The message
            // is built only inside that action.
            PopupWindows.DisplayMultiSpendConfirmation(gameState, totalCost, () =>
            {
                DEObjectData data = new DEObjectData();
                data.SetString("id", "set_player_icon");
                data.SetData("iconDescriptor", descriptor.ToData());
                GameScreen_Town_Home.sendMessageFunc(data, false);
                
                UserMessages.ReportId("new_avatar_set");
                AudioManager.Play("avatar_updated");
                // Closes every open popup, which includes this editor and the confirmation.
                PopupWindows.CloseAllPopUpWindows();
            },
            "custom_avatar");
        };

        // The title is the player's name. Unlocks come from the game state, and the image area
        // uses the full 100% height.
        Display(null, gameState.playerName, DEIconEditorNode.CreatePlayerIconRoot(), gameState.IsIconElementUnlocked, gameState.playerIcon, _useButtonCallback, 100);
    }

    public static void DisplayMafiaIconEditor(DEGameState gameState, DEGroupState groupData)
    {
        Action<DEIconDescriptor, List<DECurrencyAmount>, UIControl_Container> _useButtonCallback = (descriptor, totalCost, window) =>
        {
            // The group state is changed before the request is sent, so the request carries the
            // new descriptor.
            groupData.iconDescriptor = descriptor;
            DEGroupState.SubmitChangeGroupDataRequest(groupData.groupInfo, groupData.approvalNeeded, groupData.iconDescriptor);
            window.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
        };

        // Closing the editor reopens the group settings popup. Every element counts as unlocked
        // here, so the cost list stays empty unless the tree charges for unlocked elements.
        Display(() =>
        {
            PopupWindow_GroupView.DisplayMafiaSettingsPopUp(groupData);
        }, 
        groupData.name, DEIconEditorNode.CreateMafiaIconRoot(), _ => true, groupData.iconDescriptor, _useButtonCallback, 75);
    }

}
