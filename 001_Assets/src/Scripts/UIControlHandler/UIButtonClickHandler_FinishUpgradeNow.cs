/*
 * Handles the finish-now button for the first selected structure. It prices finishing in gold and
 * offers that cost through PopupWindows. On acceptance it sends a finishUpgrade message with the
 * structure id, and the speed-up sound plays only if that message is accepted.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

/// <summary>Finishes the selected structure's upgrade now, paying its cost in gold.</summary>
public class UIButtonClickHandler_FinishUpgradeNow : UIButtonClickHandler
{
    public override void OnClick_Impl()
    {
        List<DEObject_Structure> selected = Input_StructureMovement.GetSelectedStructures();
        if (selected == null || selected.Count == 0)
        {
            return;
        }

        DEObject_Structure structure = selected[0];
        // A structure that isn't upgrading makes the click do nothing.
        if (!structure.upgrading)
        {
            return;
        }

        DECurrencyAmount cost = DECurrencyAmount.Create(DECurrencyType.Gold, structure.ComputeRunesForFinishingUpgradeNow(), false);
        PopupWindows.DoActionWithCurrencyOffer(structure.world, cost, () => {
            SendFinishUpgradeMessage(structure.id);
        }, "finishUpgradeNow");
    }

    public static bool SendFinishUpgradeMessage(int objectId)
    {
        // With no send function set, it returns false without building a message.
        if (GameScreen_Town_Home.sendMessageFunc == null)
        {
            return false;
        }

        DEObjectData messageData = new DEObjectData();
        messageData.SetString("id", "finishUpgrade");
        messageData.SetInt("objectId", objectId);
        if (GameScreen_Town_Home.sendMessageFunc(messageData, false))
        {
            AudioManager.Play("use_speedup");
            return true;
        }
        return false;
    }
}
