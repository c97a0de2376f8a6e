/*
 * Holds one showdown arena's settings. The cost and prize list are kept as strings and parsed on
 * demand with DECurrencyAmount.FromString.
 */
using System;
using System.Collections.Generic;

public class DEShowdownArena
{
	public DEShowdownArena ()
	{
	}
	
	public int id;
	
	public int maxPower;
	
	public string titleTextId;
	public string prizesDesc;
	
	public string costToJoin;
	
	public DECurrencyAmount GetCostToJoin()
	{
		DECurrencyAmount ca = DECurrencyAmount.FromString(costToJoin);
		
		// Falls back to zero cash when the cost string cannot be parsed.
		if (null == ca) {
			return DECurrencyAmount.Create(DECurrencyType.Cash, 0);
		}
		
		return ca;
	}
	
	public List<DECurrencyAmount> GetPrizes ()
	{
		return GetPrizesFromStringDescriptor (prizesDesc);
	}
	
	/// <summary>
	/// Splits on commas and drops any entry FromString cannot parse or that is not valid. It
	/// returns null only for a null descriptor, and can otherwise return an empty list.
	/// </summary>
	public static List<DECurrencyAmount> GetPrizesFromStringDescriptor (string desc)
	{
		if (null == desc) {
			return null;
		}
		
		string[] desArray = desc.Split(new char[]{','});
		
		if (null == desArray || desArray.Length == 0) {
			return null;	
		}
		
		List<DECurrencyAmount> prizes = new List<DECurrencyAmount>();
		
		for (int i = 0; i < desArray.Length; i++) 
		{
			DECurrencyAmount ca = DECurrencyAmount.FromString(desArray[i]);
			
			if (null == ca || !ca.IsValid()) {
				continue;
			}
			
			prizes.Add (ca);
		}
		
		return prizes;
	}
	
	public string GetPrizesStringDesc ()
	{
		string desc = string.Empty;
		
		List<DECurrencyAmount> prizes = GetPrizes ();
		
		for (int i = 0; null != prizes && i < prizes.Count; i++)
		{
			// Joins the prizes with ", " and adds no separator after the last one.
			desc += prizes[i].ToString() + (i < prizes.Count - 1 ? ", " : string.Empty);
		}
		
		return desc;
	}
}
