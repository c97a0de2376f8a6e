/// <summary>
/// Gives HUD panels a 0.3 s slide-in. The FromRight variant's offset goes from 150 at t = 0 down to
/// 0 at t = 1.
/// </summary>
public class UIHandler_SlideIn_HudPanel : UIHandler_SlideIn
{
    public UIHandler_SlideIn_HudPanel()
    {
        this.totalTime = 0.3f;
    }
}

public class UIHandler_SlideIn_HudPanel_FromRight : UIHandler_SlideIn_HudPanel
{
    protected override float CalcOffset(float t)
    {
        return (1f - t) * 150f;
    }
}
