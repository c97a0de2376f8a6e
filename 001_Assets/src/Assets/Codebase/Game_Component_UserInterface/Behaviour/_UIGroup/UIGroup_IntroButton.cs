/*
 * Wraps a button built by a subclass in a new container on the safe-area UI, fading it in on Show
 * and out on Hide. It shows only while no object selection bar, character overlay or pop-up window
 * is present.
 */
using Priralin;

public abstract class UIGroup_IntroButton : UIGroup
{
    UIControl_Container button;

    protected abstract UIControl_Container CreateButtonContainer();

    public override void Shutdown()
    {
        if (button != null)
        {
            // Unlike Hide, this removes the button at once, with no fade.
            button.RemoveFromTree();
            button = null;
        }
    }

    public override bool IsVisible()
    {
        return (button != null); }

    public override bool ShouldBeVisible()
    {
        return
            (!UIGroupState.objectSelectionBarDisplayed) &&
            (Game.uiSafeArea.FindControl<UIControl>("character_overlay", true) == null) &&
            (Game.uiSafeArea.FindControl<UIControl>("popUpWindow", true) == null);
    }

    public override void Hide()
    {
        if (button != null)
        {
            UIGroup.FadeOutAndDie(button);
            button = null;
        }
    }

    public override void Show()
    {
        if (button != null)
        {
            return;
        }

        button = new UIControl_Container();
        button.SetInfo(new UIControlInfo());

        button.Add(CreateButtonContainer());
        
        // Only the first draw call found in the new subtree gets the fade-in handler.
        UIControl_DrawCall d = button.FindControl<UIControl_DrawCall>(true);
        if (d != null)
        {
            d.AddHandler<UIHandler_AlphaFadeIn>();
        }

        Game.uiSafeArea.Add(button);
    }
}
