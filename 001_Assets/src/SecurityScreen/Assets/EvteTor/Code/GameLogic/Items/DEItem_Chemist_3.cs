/// <summary>
/// Chemist level 3, Epic; its sell price is 1.5× the base, so 60000 becomes 90000 BadBlue.
/// </summary>
public class DEItem_Chemist_3 : DEItem_Chemist_2
{
    public override int level { get { return 3; } }
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override string itemTypeId { get { return "chemist_3"; } }
    public override DECurrencyAmount sellPrice { get { return base.sellPrice * 1.5f; } }

}
