/*
 * Clamps a scroll pane so its first child never sits below y = 10. Anything past that is scrolled
 * back.
 */
using Priralin;
using UnityEngine;

public class UIHandler_MafiaWarsKeepUIWeaponsVisible : UIControlHandler
{
    public override bool Update()
    {
        UIControl_ScrollPane scrollPane = owner as UIControl_ScrollPane;
        
        if (scrollPane.ChildCount() > 0)
        {
            // A first child at (0, 25) gives delta (0, −15). The delta also resets x to 0 and is
            // stored as the pane's last scroll delta.
            if (scrollPane.GetChildByIndex(0).position.y > 10f)
            {
                Vector2 delta = new Vector2(0f, 10f) - scrollPane.GetChildByIndex(0).position;
                scrollPane.scrollPaneState.lastDelta = delta;
                scrollPane.ScrollChildren(delta);
            }
         }
        return true;
    }
}
