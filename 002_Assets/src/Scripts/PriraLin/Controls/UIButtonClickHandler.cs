/*
 * Routes OnClick to OnClick_Impl, which subclasses override; the base version does nothing.
 */
namespace Priralin
{
	public class UIButtonClickHandler : UIControlHandler
	{
		public override void OnClick()
		{
			OnClick_Impl();
		}

		public virtual void OnClick_Impl()
		{
		}
	}
}
