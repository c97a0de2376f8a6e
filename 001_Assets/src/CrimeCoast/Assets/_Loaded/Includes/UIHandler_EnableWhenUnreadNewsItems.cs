/*
 * About every 120 frames, shows the owner when the news popup has unread messages and hides it
 * during a tutorial. From the second check on, if news is unread and no popup window is open, it
 * opens the news popup on its news tab. It also switches the home music to the party track.
 */
using UnityEngine;
using Priralin;

public class UIHandler_EnableWhenUnreadNewsItems : UIControlHandler
{
    int showWindowUpdateCount = 0;
    /// <summary>
    /// Starting at -1000 lets the very first frame pass the 120-frame gate.
    /// </summary>
    int lastUpdate = -1000;

    public override bool Update()
    {
        base.Update();

        if (Time.frameCount - lastUpdate > 120)
        {
            if (Map.mapRoot != null && Map.mapRoot.FindHandler<UIHandler_TutorialController>() != null)
            {
                owner.visible = false;
            }
            else
            {
                owner.visible = PopupWindow_News.HasUnreadMessages();

                showWindowUpdateCount++;
                // Requiring a count above 1 skips the first check, so the popup opens at the
                // earliest on the second check, about 120 frames later.
                if (showWindowUpdateCount > 1 && owner.visible && Game.uiSafeArea.FindControl<UIControl_Container>("popUpWindow", true) == null && Map.mapRoot != null && Map.mapRoot.FindHandler<UIHandler_TutorialController>() == null)
                {
                    PopupWindow_News.enableNewsTabNextTime = true;
                    PopupWindow_News.Display();

                    var gameScreen = Game.GetScreen<GameScreen_Town_Home>();
                    gameScreen.homeMusic = "music_party";
                    AudioManager.Play(gameScreen.homeMusic);
                }
            }

            lastUpdate = Time.frameCount;
        }

        return true;
    }
}
