/// <summary>
/// Waits 10 updates and then fades over 2.5 seconds before removal.
/// </summary>
public class UIHandler_FadeOutSubtreeAndDie_Slow : UIHandler_FadeOutSubtreeAndDie
{
	public UIHandler_FadeOutSubtreeAndDie_Slow()
	{
		this.waitFrames = 10;
		this.totalTime = 2.5f;
	}
		
}
