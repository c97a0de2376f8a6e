/*
 * Represents an amount of one of three in-game currencies (Cash, BadBlue, Gold), with parsing from
 * short strings such as "250c", display text and arithmetic. DECurrencyTypeName maps each type to
 * localized names, icon names and colour strings used by the amount's properties.
 * DECurrencyCalculator turns hours, or an amount of another currency, into a Gold amount: hours
 * use piecewise hourly rates, and currency uses linear interpolation over paired tables. Invalid
 * currency types fall through to null results throughout.
 */
using System;
using Priralin;
using UnityEngine;

/// <summary>
/// Instances come only from Create or FromString, and both return null for any type other than
/// Cash, BadBlue or Gold. As a result, a non-null instance always holds one of those three types.
/// </summary>
public class DECurrencyAmount
{
    DECurrencyType _ct = DECurrencyType.INVALID;
    int _amount = 0;

    private DECurrencyAmount(DECurrencyType ct, int amount)
    {
        _ct = ct;
        _amount = amount;
    }

    /// <summary>
    /// Create returns null for INVALID, so this property yields null with the error log suppressed.
    /// </summary>
    public static DECurrencyAmount Invalid { get { return DECurrencyAmount.Create (DECurrencyType.INVALID, 0, true); } }
    public static DECurrencyAmount ZeroBadBlue { get { return DECurrencyAmount.Create (DECurrencyType.BadBlue, 0); } }
    public static DECurrencyAmount ZeroCash { get { return DECurrencyAmount.Create (DECurrencyType.Cash, 0); } }
    public static DECurrencyAmount ZeroGold { get { return DECurrencyAmount.Create (DECurrencyType.Gold, 0); } }

    public int amount
    {
        get { return _amount; }
    }

    public string iconName
    {
        get { return DECurrencyTypeName.IconName (_ct); }
    }

    public string iconName_Horizontal
    {
        get { return DECurrencyTypeName.HorizontalIconName(_ct); }
    }

    public DECurrencyType currencyType
    {
        get { return _ct; }
    }

    public string currencyName
    {
        get { return DECurrencyTypeName.Name (_ct); }
    }

    public string currencyColorString
    {
        get { return DECurrencyTypeName.GetColor (_ct); }
    }

    public bool IsValid()
    {
        return currencyType != DECurrencyType.INVALID && currencyType != DECurrencyType.COUNT;
    }
    
    /// <summary>
    /// The first letter found, checked in the order c, b, g, picks the type; every occurrence of
    /// that letter is then removed and the rest is trimmed and parsed as an int. For example,
    /// "250C" becomes Cash 250 and "12 g" becomes Gold 12. A string such as "5b c" picks Cash,
    /// leaves "5b", fails to parse, logs an error and returns null.
    /// </summary>
    public static DECurrencyAmount FromString(string encodedAmount)
    {
        // Null or empty input returns null without logging, unlike a parse failure.
        if (encodedAmount == null ||
            encodedAmount.Length <= 0)
        {
            return null;
        }

        DECurrencyType ct = DECurrencyType.INVALID;
       
        string amountStr = encodedAmount;
        amountStr = amountStr.ToLower();

        if (amountStr.Contains("c"))
        {
            ct = DECurrencyType.Cash;
            amountStr = amountStr.Replace("c", string.Empty);
        }
        else if (amountStr.Contains("b"))
        {
            ct = DECurrencyType.BadBlue;
            amountStr = amountStr.Replace("b", string.Empty);
        }
        else if (amountStr.Contains("g"))
        {
            ct = DECurrencyType.Gold;
            amountStr = amountStr.Replace("g", string.Empty);
        }

        int amount;
        if (ct != DECurrencyType.INVALID &&
            int.TryParse(amountStr.Trim(), out amount))
        {
            return new DECurrencyAmount(ct, amount);
        }

        DEDebug.LogError("DECurrencyAmount - Unable to parse encoded amount string: " + encodedAmount);
        return null;
    }

    /// <summary>
    /// The output, for example "250 C", parses back through FromString to the same amount.
    /// </summary>
    public override string ToString ()
    {
        switch (_ct)
        {
        case DECurrencyType.BadBlue:
            return amount + " B";
        case DECurrencyType.Cash:
            return amount + " C";
        case DECurrencyType.Gold:
            return amount + " G";
        }

        DEDebug.LogError("Unable to convert currency type: " + this.currencyType); 
        return null;
    }

    public static DECurrencyAmount Create(DECurrencyType ct, int amount, bool suppressInvalidCurrencyError = false)
    {
        if (ct == DECurrencyType.Cash || ct == DECurrencyType.BadBlue || ct == DECurrencyType.Gold)
        {
            return new DECurrencyAmount(ct, amount);
        }

        if (!suppressInvalidCurrencyError)
        {
            DEDebug.LogErrorWithStackTrace("DECurrencyAmount: Invalid DECurrencyType: " + ct);
        }

        return null;
    }

    public string ToUIString()
    {
        // The amount and name are wrapped in #PUSH/#POP markers, and the type's colour string is
        // placed directly before the name.
        return "#PUSH" + amount + " " + currencyColorString + currencyName + "#POP";
    }

    #region operators

    public static DECurrencyAmount operator +(DECurrencyAmount a, DECurrencyAmount b)
    {
        // When the types differ, the left operand is returned unchanged after logging, so the sum
        // silently drops b.
        if (a.currencyType != b.currencyType)
        {
            DEDebug.LogError("Cannot add different curency types!");
            return a;
        }

        return DECurrencyAmount.Create(a.currencyType, a.amount + b.amount);
    }

    public static DECurrencyAmount operator *(DECurrencyAmount a, int i)
    {
        return DECurrencyAmount.Create(a.currencyType, a.amount * i);
    }

    public static DECurrencyAmount operator *(DECurrencyAmount a, float f)
    {
        // The product is truncated toward zero; for example, 10 Cash * 0.25f gives 2.5, which
        // becomes 2.
        return DECurrencyAmount.Create(a.currencyType, (int)((float)a.amount * f));
    }

    public static DECurrencyAmount operator *(int i, DECurrencyAmount a)
    {
        return DECurrencyAmount.Create(a.currencyType, a.amount * i);
    }

    public static DECurrencyAmount operator /(DECurrencyAmount a, int i)
    {
        // Integer division truncates; for example, 7 / 2 gives 3.
        return DECurrencyAmount.Create(a.currencyType, a.amount / i);
    }

    #endregion
}

/// <summary>
/// Each lookup covers only Cash, BadBlue and Gold. Any other type yields "(invalid)" from the name
/// lookups and null from the icon and colour lookups.
/// </summary>
public class DECurrencyTypeName
{
    public static string Name(DECurrencyType t)
    {
        switch (t)
        { 
        case DECurrencyType.Cash:    return UIText.Get("silver");
        case DECurrencyType.BadBlue: return UIText.Get("life_force");
        case DECurrencyType.Gold:   return UIText.Get("crystals");
        }

        return "(invalid)";
    }

    public static string ShortName(DECurrencyType t)
    {
        switch (t)
        { 
        case DECurrencyType.Cash:    return UIText.Get("silver");
        case DECurrencyType.BadBlue: return UIText.Get("life_force_short");
        case DECurrencyType.Gold:   return UIText.Get("crystals");
        }
 
        return "(invalid)";
    }

    public static string IconName(DECurrencyType t)
    {
        switch (t)
        {
        case DECurrencyType.Cash: return "icon_cash";
        case DECurrencyType.BadBlue: return "icon_badblue";
        case DECurrencyType.Gold: return "icon_gold";
        default: break;
        }

        return null;
    }

    public static string HorizontalIconName(DECurrencyType t)
    {
        switch (t)
        {
        case DECurrencyType.Cash: return "icon_cash_horizontal";
        case DECurrencyType.BadBlue: return "icon_badblue_horizontal";
        case DECurrencyType.Gold: return "icon_gold_horizontal";
        default: break;
        }
        
        return null;
    }

    public static string GetColor(DECurrencyType t)
    {
        switch (t)
        { 
        case DECurrencyType.Cash: return "#DEE5C4FF";
        case DECurrencyType.BadBlue: return "#9DFCFCFF";
        case DECurrencyType.Gold: return "#FFFF00FF";
        }

        return null;
    }
}


public static class DECurrencyCalculator
{
    /// <summary>
    /// The two tables are paired by index: ytable[i] is the premium amount at currency amount
    /// xtable[i]. Both arrays must stay the same length, with xtable ascending.
    /// </summary>
    static double[] xtable = { 0, 1000, 2000, 3000, 4000, 5000, 6000, 7000, 8000, 9000, 10000, 100000, 200000, 500000, 1000000, 2000000, 4000000, 5000000, 10000000, 80000000 };
    static double[] ytable = { 1, 5, 7 , 9, 12, 14, 16, 18, 21, 23, 25, 125, 178, 336, 600, 867, 1400, 1667, 3333, 24667 };

    /// <summary>
    /// Hours are charged at 20 per hour up to 1 hour, 10 per hour from 1 to 24, and 5 per hour
    /// after that. For example, 3 hours gives 20 + 2*10 = 40, 24 hours gives 250, and 30 hours
    /// gives 250 + 6*5 = 280. Any positive time costs at least 1, so 0.01 hours gives 1.
    /// </summary>
    public static int TimeToPremiumCurrency(double hours)
    {
        if (hours <= 1e-9f)
        {
            return 0;
        }

        double hourCost = 0;

        if (hours <= 1)
        {
            hourCost = hours * 20;
        } else if (hours <= 24) {
            hourCost = (TimeToPremiumCurrency(1) + (hours - 1) * 10);
        } else {
            hourCost = (TimeToPremiumCurrency(24) + (hours - 24) * 5);             
        }

        if (hourCost < 1)
        {
            hourCost = 1;
        }

        return (int)(hourCost);
    }

    /// <summary>
    /// Gold is returned as is. BadBlue is converted at the same rate as Cash and then multiplied by
    /// settings.badBlueCostMultiplier.
    /// </summary>
    public static int CurrencyToPremiumCurrency(DECurrencyAmount currencyAmount)
    {
        if (currencyAmount.currencyType == DECurrencyType.Gold)
        {
            DEDebug.LogWarning("Calling CurrencyToPremiumCurrency but using premium currency");
            return currencyAmount.amount;
        }

        return CurrencyToPremiumCurrency((double)currencyAmount.amount) * (currencyAmount.currencyType == DECurrencyType.BadBlue ?
                                                                           DE.settings.badBlueCostMultiplier : 1);
    }

    /// <summary>
    /// Interpolates between the neighbouring table points. For example, x = 1500 stops at i = 2, so
    /// xf = 0.5, yd = 2 and the result is 6. Above the last point the rate continues at 598 per
    /// million, so 90,000,000 gives 5980 + 24667 = 30647.
    /// </summary>
    private static int CurrencyToPremiumCurrency(double x)
    {
        if (x <= 1)
        {
            return 1;
        }

        for (int i = 1; i < xtable.Length; ++i)
        {
            if (x < xtable[i])
            {
                double x0 = xtable[i - 1];
                double xf = (x - x0) / (xtable[i] - xtable[i - 1]);
                double yd = ytable[i] - ytable[i - 1];
                return (int)(yd * xf + ytable[i - 1]);
            }
        }

        return (int) ((x - 80000000) / 1000000 * 598) + 24667;
    }

	public static void Test()
    {
    }
}
