/// <summary>
/// Celebrity host level 6, Epic; sells for 18 gold times 2.5, a rule every higher level inherits.
/// </summary>
public class DEItem_CelebrityHost_6 : DEItem_CelebrityHost_5
{
    public override Rarity rarity { get { return Rarity.Epic; } }
    public override int level { get { return 6; } }
    public override DECurrencyAmount sellPrice { get { return (DECurrencyAmount.Create(DECurrencyType.Gold, level * 3) * 2.5f); } }
}
