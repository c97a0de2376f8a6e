/*
 * Shows a loading step that sends one prepared server request and then activates the screen the
 * caller chose. Go records the request and target screen in static fields. When a splash screen is
 * present it activates the Load screen at once; otherwise it only adds a transitionScreen overlay
 * if none exists. OnActivate registers the callback and enqueues the request, and Update switches
 * screens once a response has arrived.
 */
using Priralin;
using UnityEngine;

public class GameScreen_Load : GameScreen
{
    public static DEObjectData loadedData;
    public static GameScreenId nextScreenId = GameScreenId.INVALID;
    private static DEServerRequest serverRequest;

    public static void Go(GameScreenId nextScreenId, DEServerRequest serverRequest)
    {
        // A null request is logged and ignored, leaving the previous target and request in place.
        if (serverRequest == null)
        {
            DEDebug.LogError("invalid serverRequest!");
            return;
        }

        loadedData = null;
        GameScreen_Load.nextScreenId = nextScreenId;
        GameScreen_Load.serverRequest = serverRequest;
        if (Game.uiSafeArea.FindControl<UIControl_Container>("splashScreen", recursive: true) == null)
        {
            if (Game.uiSafeArea.FindControl<UIControl_Container>("transitionScreen", recursive: true) == null)
            {
                UIControl_DrawCall transitionScreenContainer = Game.uiSafeArea.Add(
                        UISystem.CreateControl<UIControl_DrawCall>(
                                "transitionScreen"
                        )
                    );
                // When the safe area differs from the full screen, the overlay gets an enlarged
                // "117.5%sw,117.5%sh" size.
                if (UISystem.safeArea.width != Screen.width || UISystem.safeArea.height != Screen.height)
                {
                    transitionScreenContainer.MakeInfoUnique().size = "117.5%sw,117.5%sh";

                }

                if (transitionScreenContainer != null && Game.isMimemexVersion)
                {
                    transitionScreenContainer.FindControl<UIControl_Sprite>("logo", recursive: true).MakeInfoUnique()
                        .spriteId = "game_logo_mimemex";
                }
            }
        }
        else
        {
            Game.ActivateScreen(GameScreenId.Load);
        }
    }

    public override void OnActivate()
    {
        base.OnActivate();
        // The callback is attached only here, so responses are handled once this screen is active.
        serverRequest.SetResponseCallback(ResponseCallback);
        Game.serverConnection.Enqueue(serverRequest);
    }

    public override void OnDeactivate()
    {
        PopupWindows.CloseAllPopUpWindows();
        base.OnDeactivate();
    }

    private static void ResponseCallback(DEObjectData data)
    {
        // A null response leaves loadedData null, so Update never moves on.
        loadedData = data;
        serverRequest = null;
    }

    public override void Update()
    {
        base.Update();

        if (loadedData != null)
        {
            // loadedData is not cleared, so a failed activation is retried on every Update.
            if (Game.ActivateScreen(nextScreenId) == false)
            {
                Debug.LogError("Unable to activate next game screen.");
            }
        }
    }
}
