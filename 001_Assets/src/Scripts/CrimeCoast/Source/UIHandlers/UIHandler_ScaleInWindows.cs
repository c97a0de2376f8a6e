/*
 * Attaches the AnimClips/ScaleInWindows clip through the base animation handler's constructor.
 */
using Priralin;
public class UIHandler_ScaleInWindows : UIControlHandler_AttachAnimation
{
    public UIHandler_ScaleInWindows() : base("AnimClips/ScaleInWindows") { }
}
