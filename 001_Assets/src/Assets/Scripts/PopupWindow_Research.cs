using UnityEngine;
using System;
using System.Collections.Generic;

using Priralin;


using DrawCall = Priralin.IUIRenderCall;


////////////////////////////////////////////////////
// Used for displaying popup window for buildings //
////////////////////////////////////////////////////

public class PopupWindow_Research : PopUpWindow_HorizontalScroll<DEObject_Structure>
{
  ///////////////
  // Variables //
  ///////////////

  static PopupWindows.GetBool iGetWindowBool;
  static PopupWindows.SetBool iSetWindowBool;

  /////////////////
  // Definitions //
  /////////////////

#region Properties

  public static DEObject_ResearchFacility researchFacility
  {
    get
    {
      var selected = Input_StructureMovement.GetSelectedStructures();
      if(selected != null && selected.Count > 0) return selected[0] as DEObject_ResearchFacility;
      return null;
    }
  }

#endregion

#region Methods

  /**
  * Used for displaying a window where users can select what to research.
  */
  public static void Display()
  {
    Display_Start();

    // Create window control
    Priralin.UIControl_Container window = PopupWindows.CreateWindowWithTopBar(UIText.Get("research"), false);

    // Add horizontal grid
    window.FindControl<UIControl_Container>("popUpContents").Add(CreateHorizoltalListContainer(true));

    // Resize window top bar and popup contents to accommodate top bar label
    window.FindControl<UIControl_Container>("topBar").MakeInfoUnique().size = "100%ss,17.5%ss";
    window.FindControl<UIControl_Container>("popUpContents").MakeInfoUnique().sizeDeduction = "0,17.5%ss";

    // Add label for displaying what is being researched in the window's top bar
    var upgradeProgressLabel = CreateUpgradeProgressLabel();
    if(upgradeProgressLabel != null) window.FindControl<UIControl_Container>("topBarContents").Add(upgradeProgressLabel);

    // Create unit buttons for this popup
    string[] buttons = null;
    if(researchFacility is DEObject_Garage) buttons = DEObject_Garage.researchableObjectTypeIds;
    else if(researchFacility is DEObject_Prison)
    {
      buttons = DEObject_Prison.researchableObjectTypeIds;

      DEObject_Mansion mansion = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();
      if(mansion != null && mansion.equippedItems != null)
      {
        // Create list that can be extended
        List<string> sortedButtons = new List<string>(buttons);

        // Add items to list
        for(int i = 0; i < mansion.equippedItems.Count(); ++i)
        {
          // Try to get equipped object as this specific type
          DEItem_Hero foundObject = mansion.equippedItems.GetByIndex(i) as DEItem_Hero;
          if(foundObject != null)
          {
            // Add hero item to the front
            sortedButtons.Insert(0, foundObject.objectTypeId);
          }
        }
        
        // Set buttons to extended list
        buttons = sortedButtons.ToArray();
      }
    }

    CreateAndAddCards(window.FindControl<UIControl_Grid>("horizontal_list_grid"), buttons);

    // Bind popup to boolean
    PopupWindows.BindPopupToVariable(window, () => UIGroupState.researchWindow, (b) => UIGroupState.researchWindow = b);

    // Add window to game
    Game.uiSafeArea.Add(window);

    Display_End(window, 65);
  }

  // creates the upgrade progress label
  static UIControl_Label CreateUpgradeProgressLabel()
  {
    // Create the upgrade progress label
    UIControl_Label upgradeProgressLabel = UISystem.CreateControl<UIControl_Label>("mediumCleanText");
    upgradeProgressLabel.MakeInfoUnique();
    upgradeProgressLabel.info.fitToParentWidth = true;
    upgradeProgressLabel.info.align = "centre";
    upgradeProgressLabel.info.textAlign = "centre";

    // Update the label when shown
    var hero = researchFacility;
    if(hero == null) return null;

    upgradeProgressLabel.AddHandler((control) =>
    {
      string labelText = null;
      if (!hero.researching)
      {
        labelText = UIText.Get("no_research_in_progress");
      }
      else if (researchFacility != null)
      {
        TimeSpan timeLeft = researchFacility.researchTimeLeft;
        string name = DEObject.FindNiceName(researchFacility.currentlyResearchingTech);
        int level = researchFacility.GetCurrentTechLevelForObjectType(researchFacility.currentlyResearchingTech) + 1;

        labelText = UIText.Get("research_in_progress", name + " " + UIText.Get("level_lower").Trim() + " " + level) + "\n" 
          + UIText.Get("time_left") + " " + RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(timeLeft, true);
      }

      (control as UIControl_Label).text = labelText;
      return true;
    });
    return upgradeProgressLabel;
  }

  /* Creates all the cards to be placed in the grid
   */
  static void CreateAndAddCards(UIControl_Grid grid, string[] cardList)
  {
    // Remove grid items
    grid.RemoveAll();

    // Create and add buttons
    for(int i = 0; i < cardList.Length; ++i)
    {
      grid.Add(CreateUpgradeUnitButton(cardList[i]));
    }

    // Size elements accordingly
    grid.Realign();
    grid.MakeInfoUnique().fitChildren = !(Input_StructureMovement.GetSelectedStructures()[0] is DEObject_LawOffice) &&
      !(Input_StructureMovement.GetSelectedStructures()[0] is DEObject_Prison);

    // Fade in cards effect
    AddFadeInCardsEffect(grid.parent);
  }

  /**
  * Creates a button that can be used for researching an object type.
  * 
  * @param objectTypeId Type of object that the button will be researching.
  */
  public static UIControl_Container CreateUpgradeUnitButton(string objectTypeId)
  {
    // Create object of type
    DEObject newObject = DEObjectFactory.Create(objectTypeId);
    if(newObject == null)
    {
      DEDebug.LogError("Unable to create button for object with type id=" + objectTypeId);
      return null;
    }

    // Get upgrade for object
    newObject.level = researchFacility.GetCurrentTechLevelForObjectType(objectTypeId);
    bool maxLevel = researchFacility.MaxLevelReached(objectTypeId);

    string upgradeRequirementString = String.Empty;
    
    // How long upgrade takes
    TimeSpan researchTime = new TimeSpan(0);
    
    // Cost of upgrade
    DECurrencyType currencyType = DECurrencyType.INVALID;
    int cost;

    // Display upgrade information about object type
    if(maxLevel)
    {
      // Display max level message
      upgradeRequirementString = UIText.Get("max_level_reached_training");
      cost = 0;
    }
    else
    {
      // Display upgrade information
      int upgradeLevel;
      if(researchFacility.GetResearchData(objectTypeId, out upgradeLevel, out currencyType, out cost, out researchTime))
      {
        upgradeRequirementString = UIText.Get("research") + " " + UIText.Get("level") + " " + (upgradeLevel);
      }
      else
      {
        DEDebug.LogError("upgrade_data_not_located");
        return null;
      }
    }

    UIControl_Container button = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateCardButton("card_character_noinfo", newObject.spreadsheet.niceName, upgradeRequirementString,
      (cost > 0 ? cost.ToString() : String.Empty), String.Empty, DECurrencyTypeName.HorizontalIconName(currencyType), 
      PopupWindows.CreateUnitIconDrawCall(newObject),
      new UIButtonClickHandler_Delegate( () => 
      {
        PopupWindows.DisplayUnitUpgradePopUp(newObject, researchTime, currencyType, cost, new UIButtonClickHandler_Delegate(() => 
        {
          PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, DECurrencyAmount.Create(currencyType, cost, false), () => 
          {
            // Update message
            DEObjectData message = new DEObjectData();
            message.SetString("id", "researchTech");
            message.SetInt("objectId", researchFacility.id);
            message.SetString("objectTypeId", objectTypeId);

            // Send message and close window
            if(GameScreen_Town_Home.sendMessageFunc(message, false))
            {
              UIGroupState.researchWindow = false;
              Input_StructureMovement.SelectStructure(null, false);
            }
          }, "Research Tech", null);
        }));
      }), true); 

    // Set button dimensions
    SetupButtonDimensions(button);

    SetupButtonScaler(button);

    // Disable button while researching or at max level
    button.AddHandler((Priralin.UIControl a) =>
    {
      bool upgradeValid = (researchFacility != null && !researchFacility.researching && !maxLevel);
      
      if(!button.FindControl<UIControl_Button>().enabled && upgradeValid) UIGroup.EnableButton(button);
      if(button.FindControl<UIControl_Button>().enabled && !upgradeValid) UIGroup.DisableButton(button, true);

      return true;
    });

    return button;
  }

#endregion
}
