namespace Priralin
{
	/// <summary>
	/// Behaviour attached to a control. Update returning false removes the handler.
	/// </summary>
	public class UIControlHandler
	{
		public UIControl owner;

		public virtual bool Update()
		{
			return true;
		}

		public virtual void OnAdd()
		{
		}

		public virtual void OnRemove()
		{
		}

		public virtual void OnClick()
		{
		}

		public virtual void OnDragOut()
		{
		}
	}
}
