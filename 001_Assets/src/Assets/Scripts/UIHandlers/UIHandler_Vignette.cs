/*
 * Builds a shared 32x32 alpha-only texture once, clear in the middle and darkening toward every
 * edge, then puts it on the owning draw call's material and adds an unscaled sprite sized 105% to
 * display it.
 */
using UnityEngine;
using Priralin;

public class UIHandler_Vignette : UIControlHandler
{
	static Texture2D tex = null;
	
	public override bool Update()
	{
		if (tex == null)
		{
			tex = new Texture2D(32, 32, TextureFormat.Alpha8, false);
			float borderSize = tex.height * 0.25f;
			for (float y=0; y<tex.height; y++)
			{
				for (float x=0; x<tex.width; x++)
				{
					float alpha = 1.0f;
					if (x < borderSize)
						alpha *= x / borderSize;
					if (y < borderSize)
						alpha *= y / borderSize;
					if (y > tex.height - borderSize)
						alpha *= (tex.height - y) / borderSize;
					if (x > tex.width - borderSize)
						alpha *= (tex.width - x) / borderSize;
					// Example: borderSize is 8, so at x=4, y=16 alpha is 0.5, its square root is
					// about 0.71, and the pixel gets alpha (1-0.71)*0.75, about 0.22.
					alpha = DEMath.Sqrt(alpha);
					Color c = new Color(0, 0, 0, (1.0f - alpha) * 0.75f);
					tex.SetPixel((int)x, (int)y, c);
				}
			}
			tex.Apply();
		}
		
		SetupControlWith(tex);
		
		return false;
	}
	
	void SetupControlWith(Texture2D texture)
	{
		(owner as UIControl_DrawCall).uniqueMaterial.mainTexture = texture;
		UIControl_Sprite sprite = UISystem.CreateControl<UIControl_Sprite>("whole_texture_sprite");
		sprite.MakeInfoUnique();
		sprite.info.size = "105%,105%";
		sprite.info.align = "centre";
		sprite.info.preserveAspect = false;
		(owner as UIControl_DrawCall).Add(sprite, true);
	}
}
