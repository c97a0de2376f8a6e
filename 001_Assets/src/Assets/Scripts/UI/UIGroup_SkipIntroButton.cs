/*
 * Supplies the intro button base with a blue "skip" text button in the top-right corner, tagged
 * skip_intro_button, whose press goes straight to the home town screen.
 */
using Priralin;

/// <summary>Lets the player leave the intro battle for the home town.</summary>
public class UIGroup_SkipIntroButton : UIGroup_IntroButton
{
	protected override UIControl_Container CreateButtonContainer()
	{
		UIControl_Container buttonContainer = UIGroup.CreateTextButton(UIText.Get("skip"), UIColor.lightDarkBlue, "20%ss,8%ss");
		buttonContainer.MakeInfoUnique().align = "top right";
		buttonContainer.info.offset = "-2%ss,2%ss";
		buttonContainer.info.id = "skip_intro_button";
		buttonContainer.FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl owner)
		{
			GameScreen_Town_Home.GoTo();
		});
		return buttonContainer;
	}
}
