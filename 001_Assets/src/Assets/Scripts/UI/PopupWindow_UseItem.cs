/*
 * Shows a popup grid of usable items. Pressing "use" on an item's info menu closes the popup and
 * passes that item to the caller's callback, optionally after a confirmation popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priralin;

public static class PopupWindow_UseItem
{
    /// <summary>
    /// A null customTitle falls back to the "use" text. The confirm flag is stored in a static
    /// field after the window is built. That works because it is read only when "use" is pressed,
    /// but the last Display call sets it for every open window.
    /// </summary>
    public static void Display(List<DEItem> availableItems, System.Action<DEItem> itemSelected ,bool displayConfirmPopUp = false, string customTitle = null) {
        UIControl_Container contents = BuildAvailableItemsContents(availableItems, itemSelected);

        UIControl_Container window =
            PopupWindows.CreatePopUpWindowWithContents(
                customTitle != null ? customTitle : UIText.Get("use"),
                100,100, //inner window size
                contents);



        Game.uiSafeArea.Add(window);
        PopupWindow_UseItem.displayConfirmPopUp = displayConfirmPopUp;
    }

    static UIControl_Container BuildAvailableItemsContents(List<DEItem> availableItems, System.Action<DEItem> itemSelected) {
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("inventory_contents");
        contents.MakeInfoUnique().offset = "0,2%ss";
        PopupWindow_Inventory.SetupInnerGrid(contents.FindControl<UIControl_Grid>("items",true), availableItems, true,
            delegate(DEItem item)
            {
                PopUpMenuBuilder builder = PopupWindow_Inventory.CreatePopUpBuilderWithItemInfo(item,
                    PopupWindow_ItemInfo.DisplayMode.Info);

                builder.AddButton(UIText.Get("use"), new System.Action<UIControl>((cw)=> {
                    //close the window
                    contents.FindParent<UIControl_Container>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation();
                    // When the flag is set, itemSelected runs only if the user confirms. Otherwise
                    // it runs at once.
                    if(displayConfirmPopUp) {
						PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"),UIText.Get("are_you_sure_youd_like_to_use_item",item.titleText),delegate() {
                            itemSelected(item);
                        });
                    }
                    else {
                        itemSelected(item);
                    }
                }));
                builder.Display();
            },null);

        contents.FindControl<UIControl_Label>("top_text",true).text = UIText.Get("select_tem_to_be_used");
        return contents;
    }

    static bool displayConfirmPopUp = false;
}
