/*
 * Handles the upgrade button for the first selected structure. It computes the cost, asks the HUD
 * to free a builder, offers the currency through PopupWindows and then sends an upgrade message.
 * The cost comes from the chosen upgradable item, from a removable's own cost, or from the
 * structure's next level. When the message is accepted, the upgrade sound plays and pop-ups close.
 * When it is refused, an error is logged unless validFailMode is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

/// <summary>
/// Upgrades the selected structure (or one of its upgradable items, or removes a removable), after freeing a builder
/// and offering the missing currency if needed. In validFailMode a refused upgrade is an expected outcome, not an error.
/// </summary>
public class UIButtonClickHandler_Upgrade : UIButtonClickHandler
{
    public bool validFailMode;
    public bool isForDefenceResearch;
    /// <summary>
    /// Below 0 means the structure itself is upgraded. Otherwise it is the index of the upgradable
    /// item, which is also sent with the message.
    /// </summary>
    public int upgradeItemIndex;

    public UIButtonClickHandler_Upgrade(bool validFailMode, bool isForDefenceResearch, int upgradeItemIndex = -1)
    {
        this.validFailMode = validFailMode;
        this.isForDefenceResearch = isForDefenceResearch;
        this.upgradeItemIndex = upgradeItemIndex;
    }

    public override void OnClick_Impl()
    {
        List<DEObject_Structure> selected = Input_StructureMovement.GetSelectedStructures();
        if (selected == null || selected.Count == 0)
        {
            return;
        }

        DEObject_Structure structure = selected[0];
        // The cost is computed at click time, before the builder and currency prompts appear.
        DECurrencyAmount cost = CalcCost(structure);
        UIHandler_HUD.OfferToFreeBuilderAndPerformAction(() =>
        {
            PopupWindows.DoActionWithCurrencyOffer(structure.world, cost, () =>
            {
                SendUpgradeMessage(structure);
            }, "upgrade");
        }, true);
    }

    public DECurrencyAmount CalcCost(DEObject_Structure structure)
    {
        // An item index counts only when the structure has upgradable items. Otherwise the
        // structure's own cost is used.
        if (upgradeItemIndex >= 0 && structure.upgradableItems != null)
        {
            return structure.upgradableItems.GetNextUpgradeCost(upgradeItemIndex);
        }
        if (structure is DEObject_Removable)
        {
            return DEObject.GetCost(structure);
        }

        // The cost of the NEXT level.
        structure.level++;
        DECurrencyAmount cost = DEObject.GetCost(structure);
        structure.level--;
        return cost;
    }

    private bool SendUpgradeMessage(DEObject_Structure structure)
    {
        DEObjectData messageData = new DEObjectData();
        messageData.SetString("id", "upgrade");
        messageData.SetInt("objectId", structure.id);
        if (upgradeItemIndex >= 0)
        {
            messageData.SetInt("upgradeItemIndex", upgradeItemIndex);
        }

        if (GameScreen_Town_Home.sendMessageFunc != null && GameScreen_Town_Home.sendMessageFunc(messageData, false))
        {
            AudioManager.Play(structure.spreadsheet.upgradeAudioId, structure);
            PopupWindows.CloseAllPopUpWindows();
            return true;
        }

        if (!validFailMode)
        {
            DEDebug.LogError("Upgrade of " + structure.objectTypeId + " refused");
        }
        return false;
    }
}
