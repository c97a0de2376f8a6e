using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// A control that emits geometry into the mesh of its draw call.
	/// </summary>
	public abstract class UIControl_Drawable : UIControl_Container
	{
		public abstract void Draw(Texture texture, UIVEList<Vector3> vertices, UIVEList<Vector2> uvs, UIVEList<int> indices, UIVEList<Color> colors);

		/// <summary>
		/// The rect in the space of the owning draw call's mesh.
		/// </summary>
		public Rect ComputeRenderRect()
		{
			Rect r = ComputeScreenRect();
			UIControl_DrawCall dc = FindDrawCall();
			if (dc != null)
			{
				Vector2 origin = dc.globalPosition;
				r.x -= origin.x;
				r.y -= origin.y;
			}
			return r;
		}

		public UITextureAtlas GetTextureAtlas()
		{
			if (info != null && info.atlasId != null)
			{
				return UISystem.GetTextureAtlas(info.atlasId);
			}
			UIControl_DrawCall dc = FindDrawCall();
			return dc != null ? dc.atlas : null;
		}
	}
}
