/// <summary>
/// Switches a biker's looping sprite animation between idle and smoke each time the current
/// animation starts a new cycle.
/// </summary>
public class UIHandler_SpriteAnim_BikerSmoke : UIHandler_SpriteAnim
{
    /// <summary>
    /// Edge flag, so the frame-0 logic runs once per loop rather than on every update spent on
    /// frame 0.
    /// </summary>
    private bool wasFirstFrame = false;

    public override bool Update()
    {
        base.Update();

        // This relies on the base Init having created player.
        if (this.player.GetCurrentFrameNumber() == 0)
        {
            if (wasFirstFrame == false)
            {
                wasFirstFrame = true;

                // set back to idle
                if (this.player.currentAnimName == "smoke")
                {
                    this.player.SetAnim("idle");
                }

                // random playback every cycle
                if (this.player.currentAnimName == "idle")
                {
                    // NextDouble returns a value in [0, 1), so this is about a 20% chance. A smoke
                    // loop that just switched to idle gets this roll too.
                    if (DE.random.NextDouble() <= 0.2f)
                    {
                        this.player.SetAnim("smoke");
                    }
                }
            }
        }
        else
        {
            wasFirstFrame = false;
        }
        
        return true;
    }
}
