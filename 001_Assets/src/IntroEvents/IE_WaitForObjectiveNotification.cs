/*
 * Turns on objective notifications and waits until a currentObjective container appears under the
 * safe-area UI.
 */
using UnityEngine;
using Priralin;

public class IE_WaitForObjectiveNotification : IntroEvent
{
    public IE_WaitForObjectiveNotification() {
         
    }
    
    public override bool Update() {
        // This flag is set again on every Update, not only on the first one.
        UIGroupState.allowObjectivesNotification = true;
        
        if (Game.uiSafeArea.FindControl<UIControl_Container>("currentObjective") != null) {
            return true;
        }
        return false;
    }
}
