/*
 * Defines the courier item: a super-rare level-1 item with a full icon and a localized title as
 * bottom text. It has a 0.2 redraw probability but is never drawn.
 */
using Priralin;
public class DEItem_Courier: DEItem
{
	public DEItem_Courier ()
	{
	}

	public override string itemTypeId { get { return "courier"; } }
	public override Rarity rarity { get { return Rarity.SuperRare; } }

	public override string iconPath { get { return "icon_courier@unitConcepts1Atlas"; } }
	public override bool isFullIcon {get{return true;}}
	public override string bottomText { get { return UIText.Get("item_courier_title"); } }
	public override float redrawProbability { get { return 0.2F; } }
	public override int level { get { return 1; } }
	public override bool canBeDrawn { get { return false; } }
}
