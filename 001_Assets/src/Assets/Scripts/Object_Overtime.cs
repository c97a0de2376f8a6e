/// <summary>
/// Overtime items: the abstract base builds the id, texts, power and a gold price from level,
/// formats a speedup fraction for the description, and gates availability on a mansion
/// spreadsheet's maximum level.
/// </summary>
public abstract class DEItem_Overtime : DEItem
{
	
	
	
	#region Properties
	public override string itemTypeId
	{
		get
		{
			return "overtime_" + level;
		}
	}
	
	public override string iconPath
	{
		get
		{
			return "icon_overtime@unitConcepts1Atlas";
		}
	}

    public override bool isFullIcon
    {
        get
        {
            return true;
        }
    }

    public override string bottomText
    {
		get
		{
			return Priralin.UIText.Get("level_n_abbreviated", level.ToString());
		}
	}

    public override string titleText
    {
        get
        {
            return Priralin.UIText.Get("item_overtime_title", level.ToString());
        }
    }

	public override string descriptionText 
	{
		get
		{
			// Shows the speedup as a percent with two decimals: 0.125 becomes "12.50".
			return Priralin.UIText.Get("item_overtime_descr", (this.speedupPercentage*100f).ToString("0.00"));
		}
	}

	/// <summary>
	/// Base value 0, so the description reads "0.00" for any subclass that does not override it.
	/// </summary>
	public virtual float speedupPercentage { get { return 0; } }

    public override DECurrencyAmount sellPrice
	{
		 get 
        { 
            return DECurrencyAmount.Create(DECurrencyType.Gold, level * 3) * 3f; 
        }
	}

    public override int additionalPowerGiven 
	{
		get
		{
			return level * 5;
		}
	}
	
	public override bool isAvailable
	{
		get
		{
			// Builds a fresh mansion object on every read just to reach its spreadsheet; the item
			// is available only when that spreadsheet's maxLevel is at least 15.
			DEObject_Mansion o = new DEObject_Mansion();
			return (o.spreadsheet.maxLevel >= 15);
		}
	}
	#endregion
}
