using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Plays an animation clip (a Resources path) on the owner's draw call.
	/// </summary>
	public class UIControlHandler_AttachAnimation : UIControlHandler
	{
		string animClipResourcePath;
		protected Animation animation;

		public UIControlHandler_AttachAnimation(string animClipResourcePath)
		{
			this.animClipResourcePath = animClipResourcePath;
		}

		public override void OnAdd()
		{
			UIControl_DrawCall dc = owner != null ? owner.FindDrawCall() : null;
			if (dc != null)
			{
				animation = dc.AttachAnimation(animClipResourcePath);
			}
		}

		public override bool Update()
		{
			if (animation == null)
			{
				OnAdd();
			}
			return animation == null;
		}
	}
}
