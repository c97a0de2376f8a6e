using Priralin;

// The transition screen that GameScreen_Load.Go puts up when the game leaves a screen: once it is up, the Load screen
// is activated (it sends the request and moves on to the next screen with the answer); once the next screen is
// active, the transition screen goes away.
public class UIHandler_TransitionScreen : UIControlHandler
{
    private bool loadScreenActivated;

    public override bool Update()
    {
        if (Game.currentScreenId == GameScreenId.Load)
        {
            loadScreenActivated = true;
            return true;
        }

        if (!loadScreenActivated)
        {
            loadScreenActivated = true;
            Game.ActivateScreen(GameScreenId.Load);
            return true;
        }

        owner.RemoveFromTree();
        return false;
    }
}
