/*
 * Handler whose Update does no work and always returns true.
 */
using Priralin;

public class UIHandler_RemoveWhenLoading : UIControlHandler
{
    public override bool Update()
    {
        return true;
    }
}
