/*
 * Shows a henchman icon on a level marker whose metadata holds the level number. The first
 * henchman whose unlockOnLevel text equals the metadata supplies the sprite. If that level is
 * still locked for the last known home town, every draw call under the holder gets the
 * UITransparentBW shader. The holder is removed when no henchman matches.
 */
using System.Linq;
using UnityEngine;
using Priralin;

public class UIHandler_HenchmanMapIcon : UIControlHandler
{
    public UIHandler_HenchmanMapIcon()
	{
	}
	
    public override bool  Update()
	{
		var container = owner as UIControl_Container;
		var iconHolder = container.FindControl<UIControl_DrawCall>("henchManIcon");
		for (int i = 0; i < DEHenchmen.count; ++i)
		{
			var hench = DEHenchmen.Get(i);
			if ((hench.unlockOnLevel.ToString() == owner.info.metadata) && ((owner.info.metadata != null) && (owner.info.metadata.Length > 0)))
			{
				iconHolder.FindControl<UIControl_Sprite>().MakeInfoUnique().spriteId = hench.iconSpriteId;
				
				int index = -1; 
				if (int.TryParse(owner.info.metadata, out index) == false)
				{
					DEDebug.LogError("Unable to parse level index from metadata");
				}
				if (!DESinglePlayerLevelInfo.IsLevelUnlocked(Game.lastKnownHomeTown, index))
				{
					iconHolder.Accept((c, depth) => 
					{
						if (c is UIControl_DrawCall)
						{
							(c as UIControl_DrawCall).uniqueMaterial.shader = Shader.Find("UITransparentBW");
						}
						return VisitResult.Continue;
					});
				}
				
				iconHolder.Realign();
				
				return false;
			}
		}
		iconHolder.RemoveFromTree();
		return false;
	}
}
