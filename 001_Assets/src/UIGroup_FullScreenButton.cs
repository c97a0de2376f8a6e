using Priralin;

// Token: 0x02000091 RID: 145
public class UIGroup_FullScreenButton : UIGroup_IntroButton
{
	// Token: 0x06000F36 RID: 3894 RVA: 0x000C9B08 File Offset: 0x000C7D08
	protected override UIControl_Container CreateButtonContainer()
	{
		UIControl_Container buttonContainer = UISystem.CreateControl<UIControl_Container>("fullScreenButton");
		buttonContainer.AddHandler<UIHandler_AlphaFadeIn>();
		buttonContainer.MakeInfoUnique().align = "bottom right";
		buttonContainer.MakeInfoUnique().size = "12%ss,12%ss";
		buttonContainer.info.offset = "-3%ss,-10%ss";
		return buttonContainer;
	}
}
