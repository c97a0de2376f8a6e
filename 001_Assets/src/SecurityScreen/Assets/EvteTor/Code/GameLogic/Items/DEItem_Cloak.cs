/// <summary>
/// Cloak item with the fixed id "cloak", at level 1 with Rare rarity. It uses a partial (not full)
/// icon and takes its bottom label from the "single" UI text.
/// </summary>
public class DEItem_Cloak : DEItem
{
    public override string itemTypeId { get { return "cloak"; } }
    public override Rarity rarity { get { return Rarity.Rare; } }
    public override string iconPath { get { return "icon_cloak@unitConcepts1Atlas"; } }
    public override bool isFullIcon { get { return false; } }
    public override string bottomText { get { return Priralin.UIText.Get("single"); } }
    public override int level { get { return 1; } }
    
}
