/*
 * Shows a splash screen while a boot process runs, then moves to either the intro or the home town
 * screen. OnActivate clears the boot process, the update counter and the message and chat clients,
 * and adds the splash only if the safe area lacks one. Update later creates and starts the boot
 * process from the shared server connection and polls it until it completes. PercentageComplete
 * passes that process's progress on for display.
 */
using System;
using Priralin;
using UnityEngine;

public class GameScreen_Boot : GameScreen
{
    private int updateCounter = 0;
    private DEBootProcess bootProcess;

    public static void GoTo()
    {
        Game.ActivateScreen(GameScreenId.Boot);
    }

    public GameScreen_Boot()
    {
    }

    public override void OnActivate()
    {
        bootProcess = null;

        updateCounter = 0;

        DEMessageClient.Reset();
        DEChatClientManager.Reset();

        // Skips building the splash when one is already in the safe area, so reactivating this
        // screen does not add a second copy.
        bool h = Game.uiSafeArea.FindControl<UIControl_Container>("splashScreen") != null;
        if(!h)
        {
            UIControl_Container splashScreen = UISystem.CreateControl<UIControl_Container>("splashScreen");

            float screenW = Screen.width;
            // Height is half the width, so a 1920-pixel-wide screen gives the size string
            // "1920,960".
            float screenH = screenW * 0.5f;
            if (splashScreen != null)
            {
                splashScreen.FindControl<UIControl_Container>("splashDrawCall").MakeInfoUnique().size = ("" + screenW + "," + screenH);
                if (Game.isGooglePlayVersion)
                {
                    splashScreen.FindControl<UIControl_Container>("splashDrawCall").MakeInfoUnique().customTexture = "Atlases/SplashScreen_HD";
                } else if (Game.isMiddleEasternVersion)
                {
                    splashScreen.FindControl<UIControl_Container>("splashDrawCall").MakeInfoUnique().customTexture = "Atlases/SplashScreen_MiddleEastern";
                }

                if (!Game.isMaysalwardVersion)
                {
                    splashScreen.FindControl<UIControl>("logo_arabic").RemoveFromTree();
                }
                Game.uiSafeArea.Add(splashScreen);

                DateTime now = DateTime.Now;
                // True from 22 November through 7 January, and never in the Middle Eastern build;
                // outside that window the Christmas theme control is removed.
                bool isCurrentTimeWithinChristmas = (!Game.isMiddleEasternVersion && (now.Month == 12 || (now.Month == 1 && now.Day <= 7) || (now.Month == 11 && now.Day >= 22)));
                if (!isCurrentTimeWithinChristmas)
                {
                    UIControl_Container christmasTheme = splashScreen.FindControl<UIControl_Container>("christmasTheme");
                    if (christmasTheme != null)
                    {
                        christmasTheme.RemoveFromTree();
                    }
                }
            }
        }

        GameScreen_CityPlannerSelector.ResetLayouts();
    }

    public override void Update()
    {
        base.Update();

        updateCounter++;
        // The counter reaches 3 on the third Update after activation, so the boot process starts
        // then. Because the field is cleared only in OnActivate, it starts once per activation.
        if (bootProcess == null &&
            updateCounter > 2)
        {
            bootProcess = new DEBootProcess(Game.serverConnection);
            bootProcess.Start();
        }

        if (bootProcess != null && bootProcess.isBootComplete)
        {
            Analytics.StartSession();
            // The intro runs only on a first session when the A/B flag for the stored HomeTownID
            // is on; every other case goes to the home screen.
            if (bootProcess.isPlayersFirstSession
                && DEABTestManager.GetBoolValue(PlayerPrefs.GetInt("HomeTownID"), "intro_enable"))
            {
                Analytics.TrackNewUser();
                GameScreen_Town_Battle_Attack_Intro.StartIntro();
            }
            else
            {
                GameScreen_Town_Home.GoTo();
            }
        }
    }

    public float PercentageComplete(out string percentageString)
    {
        // Before the boot process exists, this returns 0 with an empty string.
        percentageString = "";
        float percentage = 0.0f;
        if (bootProcess != null)
        {
            percentage = bootProcess.PercentageComplete(out percentageString);
        }
        return percentage;
    }
}
