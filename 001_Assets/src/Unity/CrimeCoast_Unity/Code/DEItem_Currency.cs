/*
 * Items that give the player a fixed amount of Cash, BadBlue or Gold when used. The abstract
 * currency base builds the title, description and bottom text from the amount. It also supplies a
 * use function that deposits the amount into the game state only if there is room. One abstract
 * class per currency sets the icon. Each concrete denomination sets id, rarity, amount and level
 * and subclasses the next smaller one, so flags such as canBeDrawn and redrawProbability pass down
 * to larger denominations unless replaced.
 */
using System;
using Priralin;


public abstract class DEItem_Currency: DEItem
{
	
	/// <summary>
	/// Read by every text getter and again inside the use function. Each concrete class returns
	/// DECurrencyAmount.Create with a fixed currency and value.
	/// </summary>
	public abstract DECurrencyAmount amount{get;}
	
	protected DEItem_Currency ()
	{
	}

	/// <summary>
	/// Both the title and the description pass the formatted number and the currency name to their
	/// localized templates.
	/// </summary>
	public override string titleText { get {return UIText.Get("item_currency_title", UIText.FormatNumber(amount.amount), amount.currencyName);}}
	public override string descriptionText{ get {return UIText.Get("item_currency_description", UIText.FormatNumber(amount.amount), amount.currencyName);}}
	
	public override bool isFullIcon {get{return false;}}
	/// <summary>
	/// Unlike the title, the bottom text carries no currency name, only the formatted amount.
	/// </summary>
	public override string bottomText {get{return UIText.FormatNumber(amount.amount);}}
	
	/// <summary>
	/// A new delegate is returned each time this property is read. It reads amount and itemTypeId
	/// from this item when it runs, so a subclass's values apply.
	/// </summary>
	public override Func<DEGameState, DEObjectData, bool> useOnGameState {get{return (DEGameState gameState, DEObjectData message) =>
																				 {
			int valueDeposited;
			// The space check alone decides whether anything is deposited, and the item reports
			// success only when the deposit is made.
			if (gameState.HasSpaceToDeposit(amount, out valueDeposited))
			{
				// The deposit is tagged with the source "items" and this item's type id, for
				// example badblue_5000.
				gameState.DepositCurrency(amount, "items", itemTypeId);
				return true;
			}
			else
			{
				// When there is no room, the user is shown the unformatted amount and the currency
				// name, and the call returns false without this code depositing anything.
				UserMessages.Report(UIText.Get("not_enough_space_for_currency", amount.amount.ToString(), amount.currencyName));
				return false;
			}
		};}}
	
	/// <summary>
	/// Currency items have no forming recipe, and every subclass in this file inherits this null.
	/// </summary>
	public override ImmutableList<DEItem> ItemsToFormThis() {return null;}
}

public abstract class DEItem_Cash: DEItem_Currency
{
	protected DEItem_Cash ()
	{
	}

	public override string iconPath {get{return "icon_cash@UI0Atlas";}}
}

/// <summary>
/// Cash denominations run from 1000 to 4000000 at levels 1 to 5.
/// </summary>
public class DEItem_Cash_1000: DEItem_Cash
{

	public override string itemTypeId {get{return "cash_1000";}}
	public override Rarity rarity{get{return Rarity.Common;}}

	/// <summary>
	/// Levels follow the item's position in the chain, not its amount, so 10000 Cash is level 2.
	/// </summary>
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Cash, 1000);}}

	public override int level { get { return 1; } }
}

public class DEItem_Cash_10000: DEItem_Cash_1000
{
	
	public override string itemTypeId {get{return "cash_10000";}}
	public override Rarity rarity{get{return Rarity.Rare;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Cash, 10000);}}
	
	public override int level { get { return 2; } }
}

public class DEItem_Cash_100000: DEItem_Cash_10000
{
	
	public override string itemTypeId {get{return "cash_100000";}}
	public override Rarity rarity{get{return Rarity.Rare;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Cash, 100000);}}
	
	public override int level { get { return 3; } }
}

public class DEItem_Cash_1000000: DEItem_Cash_100000
{
	
	public override string itemTypeId {get{return "cash_1000000";}}
	public override Rarity rarity{get{return Rarity.SuperRare;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Cash, 1000000);}}
	
	public override int level { get { return 4; } }
}

public class DEItem_Cash_4000000: DEItem_Cash_1000000
{
	
	public override string itemTypeId {get{return "cash_4000000";}}
	public override Rarity rarity{get{return Rarity.Epic;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Cash, 4000000);}}
	
	public override int level { get { return 5; } }
}

public abstract class DEItem_BadBlue: DEItem_Currency
{
	protected DEItem_BadBlue ()
	{
	}

	public override string iconPath {get{return "icon_badblue@UI0Atlas";}}
}


public class DEItem_BadBlue_1000: DEItem_BadBlue
{
	

	
	public override string itemTypeId {get{return "badblue_1000";}}
	public override Rarity rarity{get{return Rarity.Common;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.BadBlue, 1000);}}
	
	public override int level { get { return 1; } }
}

public class DEItem_BadBlue_5000: DEItem_BadBlue_1000
{
	
	public override string itemTypeId {get{return "badblue_5000";}}
	public override Rarity rarity{get{return Rarity.Common;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.BadBlue, 5000);}}
	
	public override int level { get { return 2; } }
}

public class DEItem_BadBlue_10000: DEItem_BadBlue_5000
{
	
	public override string itemTypeId {get{return "badblue_10000";}}
	public override Rarity rarity{get{return Rarity.Rare;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.BadBlue, 10000);}}
	
	public override int level { get { return 3; } }

	/// <summary>
	/// Set false here; BadBlue_50000 sets it back to true, and BadBlue_150000 and BadBlue_200000
	/// inherit that.
	/// </summary>
	public override bool canBeDrawn { get { return false; } }
}

public class DEItem_BadBlue_50000: DEItem_BadBlue_10000
{
	
	public override string itemTypeId {get{return "badblue_50000";}}
	public override Rarity rarity{get{return Rarity.Rare;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.BadBlue, 50000);}}
	
	public override int level { get { return 4; } }

	/// <summary>
	/// Probability 1 applies only to this item, because BadBlue_150000 replaces it and
	/// BadBlue_200000 inherits that replacement.
	/// </summary>
	public override float redrawProbability { get { return 1F; } }

	public override bool canBeDrawn { get { return true; } }
}

public class DEItem_BadBlue_150000: DEItem_BadBlue_50000
{
	
	public override string itemTypeId {get{return "badblue_150000";}}
	public override Rarity rarity{get{return Rarity.Epic;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.BadBlue, 150000);}}
	
	public override int level { get { return 5; } }
	public override float redrawProbability {get{return 0F - 0.1F;}}
}

public class DEItem_BadBlue_200000: DEItem_BadBlue_150000
{
	
	public override string itemTypeId {get{return "badblue_200000";}}
	public override Rarity rarity{get{return Rarity.Epic;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.BadBlue, 200000);}}
	
	public override int level { get { return 6; } }
}

public abstract class DEItem_Gold: DEItem_Currency
{
	protected DEItem_Gold ()
	{
	}

	public override string iconPath {get{return "icon_gold@UI0Atlas";}}
}


/// <summary>
/// Gold denominations run from 1 to 1250 at levels 1 to 8. None in the chain override canBeDrawn or
/// redrawProbability, so all use the values inherited from DEItem.
/// </summary>
public class DEItem_Gold_1: DEItem_Gold
{
	
	public override string itemTypeId {get{return "gold_1";}}
	public override Rarity rarity{get{return Rarity.Common;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Gold, 1);}}
	
	public override int level { get { return 1; } }
}

public class DEItem_Gold_2: DEItem_Gold_1
{
	
	public override string itemTypeId {get{return "gold_2";}}
	public override Rarity rarity{get{return Rarity.Common;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Gold, 2);}}
	
	public override int level { get { return 2; } }
}

public class DEItem_Gold_5: DEItem_Gold_2
{
	
	public override string itemTypeId {get{return "gold_5";}}
	public override Rarity rarity{get{return Rarity.Rare;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Gold, 5);}}
	
	public override int level { get { return 3; } }
}

public class DEItem_Gold_20: DEItem_Gold_5
{
	
	public override string itemTypeId {get{return "gold_20";}}
	public override Rarity rarity{get{return Rarity.SuperRare;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Gold, 20);}}
	
	public override int level { get { return 4; } }
}

public class DEItem_Gold_100: DEItem_Gold_20
{
	
	public override string itemTypeId {get{return "gold_100";}}
	public override Rarity rarity{get{return Rarity.SuperRare;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Gold, 100);}}
	
	public override int level { get { return 5; } }
}

public class DEItem_Gold_500: DEItem_Gold_100
{
	
	public override string itemTypeId {get{return "gold_500";}}
	public override Rarity rarity{get{return Rarity.Epic;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Gold, 500);}}
	
	public override int level { get { return 6; } }
}

public class DEItem_Gold_1000: DEItem_Gold_500
{
	
	public override string itemTypeId {get{return "gold_1000";}}
	public override Rarity rarity{get{return Rarity.Legendary;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Gold, 1000);}}
	
	public override int level { get { return 7; } }
}

public class DEItem_Gold_1250: DEItem_Gold_1000
{
	
	public override string itemTypeId {get{return "gold_1250";}}
	/// <summary>
	/// The largest gold item, and the only Notorious currency item in this file.
	/// </summary>
	public override Rarity rarity{get{return Rarity.Notorious;}}
	
	public override DECurrencyAmount amount {get{return DECurrencyAmount.Create(DECurrencyType.Gold, 1250);}}
	
	public override int level { get { return 8; } }
}
