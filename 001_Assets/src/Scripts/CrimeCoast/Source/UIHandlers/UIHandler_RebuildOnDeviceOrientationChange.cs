/*
 * Rebuilds the owning control whenever the device orientation differs from the last one seen: a
 * container owner is emptied first, then Init and Realign run again.
 */
using Priralin;

public class UIHandler_RebuildOnDeviceOrientationChange : UIControlHandler
{
    string currentOrientation = null;

    public override bool Update()
    {
        // The first update only records the orientation, so nothing is rebuilt at start.
        if (currentOrientation == null)
        {
            currentOrientation = UIControlInfo.deviceOrientation;
        }
        else if (currentOrientation != UIControlInfo.deviceOrientation)
        {
            currentOrientation = UIControlInfo.deviceOrientation;
            UIControl_Container container = owner as UIControl_Container;
            if (container != null)
                container.RemoveAll();

            owner.Init(owner.info);
            owner.Realign();
        }

        return true; 
    }
}
