/*
 * Defines a single-level epic bully item with a fixed id, icon, texts and a 0.5 redraw
 * probability. It holds a target name, which starts null, a target id starting at -1, and an
 * expiry date starting at DateTime.MaxValue.
 */
using System;

public class DEItem_Bully : DEItem {
	public string targetName;
	public int targetId = -1;
	public DateTime expiryDate = DateTime.MaxValue;
	
	public override string itemTypeId { get { return "bully"; } }
	public override DEItem.Rarity rarity { get { return Rarity.Epic; } }
	public override string iconPath { get { return "icon_bully@unitConcepts1Atlas"; } }
	public override bool isFullIcon { get { return true; } }	
	public override string bottomText { get { return Priralin.UIText.Get("item_bully_title"); } }	
	public override string customBackgroundSprite { get { return "item_background_timerelated"; } }
	public override int level { get { return 1; } }
	public override float redrawProbability { get { return 0.5f; } }
}
