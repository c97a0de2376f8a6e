/*
 * Loads rows from the "CurrencySymbols" spreadsheet on first use into a dictionary keyed by ISO
 * currency code, with each row's symbol and placement. FormatPrice rewrites a "CODE amount" price
 * string so that the code is replaced by its symbol on the configured side. Whenever the input or
 * the table doesn't match, the input is returned unchanged. A currency code can also be found by
 * prefix from a two-letter country code.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public static class DECurrencySymbols
{
    class CurrencySymbolInfo
    {
        public string isoCode;
        public string symbolString;
        public string placement;   // {"left", "right"}
    }


    public static string debugSymbols
    {
        get
        {
            Spreadsheet s = SpreadsheetCache.GetByName("CurrencySymbols");
            string r = string.Empty;
    
            // Rows are keyed "0", "1", "2" and so on; reading stops at the first index without an
            // iso_code, so a gap in the numbering hides every later row.
            for (int i = 0; s != null && s.ContainsKey (i.ToString (), "iso_code"); ++i)
            {
                r += s.GetString (i.ToString (), "iso_code") + " " + s.GetString (i.ToString (), "symbol") + "\n";
            }
    
            return r;
        }
    }

    static Dictionary<string, CurrencySymbolInfo> _allSymbols = null;

    static Dictionary<string, CurrencySymbolInfo> allSymbols
    {
        get
        {
            // The dictionary is built once and cached. If the spreadsheet is missing, an empty
            // dictionary is cached and the spreadsheet is not read again. ISO codes must be unique
            // across rows, because Dictionary.Add throws on a repeated key.
            if (_allSymbols == null)
            {
                _allSymbols = new Dictionary<string, CurrencySymbolInfo>();

                Spreadsheet s = SpreadsheetCache.GetByName("CurrencySymbols");

                for (int i = 0; s != null && s.ContainsKey (i.ToString (), "iso_code"); ++i)
                {
                    CurrencySymbolInfo si = new CurrencySymbolInfo ();
                    si.isoCode = s.GetString(i.ToString (), "iso_code");
                    si.symbolString = s.GetString(i.ToString (), "symbol");
                    si.placement = s.GetString(i.ToString (), "placement");
                    
                    if (si.isoCode != null && si.isoCode.Length > 0)
                    {
                        _allSymbols.Add(si.isoCode, si);
                    }
                }
            }

            return _allSymbols;
        }
    }

    /// <summary>
    /// Returns the first ISO code that starts with the given text; for example, "US" matches "USD".
    /// If several codes match, the result depends on dictionary enumeration order.
    /// </summary>
    public static string ResolveCurrencyFromTwoLetterCountryCode(string countryCode)
    {
        if (countryCode == null ||
            countryCode.Length < 2)
        {
            DEDebug.LogError("Invalid country code!");
            return null;
        }

        foreach (KeyValuePair<string, CurrencySymbolInfo> it in allSymbols)
        {
            if (it.Value != null && it.Value.isoCode != null && it.Value.isoCode.StartsWith(countryCode))
            {
                return it.Value.isoCode;
            }
        }

        return null;
    }

    /// <summary>
    /// The input must be exactly two space-separated parts, with the amount second. The amount is
    /// only checked with float.TryParse (which uses the current culture), and its original text is
    /// kept in the output.
    /// </summary>
    public static string FormatPrice(string isoPrice)
    {
        if (isoPrice == null ||
           isoPrice.Length == 0)
        {
            return isoPrice;
        }

        string [] components = isoPrice.Split(' ');
        if (components.Length != 2)
        {
            return isoPrice;
        }

        float amount;
        if (!float.TryParse(components[1], out amount))
        {
            return isoPrice;
        }

        string isoCode = components[0];

        if (!allSymbols.ContainsKey(isoCode))
        { 
            return isoPrice;
        }

        CurrencySymbolInfo symbolInfo = allSymbols[isoCode];
        if (symbolInfo.symbolString == null ||
            symbolInfo.symbolString.Length <= 0)
        {
            return isoPrice;
        }

        // Any placement value other than "right", including null, puts the symbol on the left.
        if (symbolInfo.placement == "right")
        {
            return components[1] + " " + symbolInfo.symbolString;
        }

        return symbolInfo.symbolString + " " + components[1];
    }
}
