/*
 * DEProtectionType holds the days, cooldown days, cost and text id of one protection option.
 * DEProtectionTypes fills a static list of these in its static constructor, from "Protection"
 * spreadsheet rows "0", "1", … until a row has no "days" cell. Each type's id is its row index. If
 * the sheet cannot be loaded, the error is logged and the list stays empty.
 */
using UnityEngine;

public class DEProtectionType 
{
	public DEProtectionType(int id, int days, int coolDownDays, DECurrencyAmount cost, string textId)
	{
		_id = id;
		_days = days;
		_cost = cost;
		_coolDownDays = coolDownDays;
        _textId = textId;
	}
	
	int _id;
	int _days;
    
	int _coolDownDays;

    string _textId;
	
	public int id{ get { return _id; } }
	public int days{ get { return _days; } }
	
	public int coolDownDays{ get { return _coolDownDays; } }

    public string textId{ get{ return _textId; } }
	
	DECurrencyAmount _cost = null;
	public DECurrencyAmount cost{ get { return _cost;} }
}

public static class DEProtectionTypes 
{
	static DEProtectionTypes()
	{
		list = new System.Collections.Generic.List<DEProtectionType>();
		
		Priralin.Spreadsheet sheet = SpreadsheetCache.GetByName("Protection");
		
		if (null == sheet)
		{
			DEDebug.LogError("Unable to load protection spreadsheet!");
		}
		
		// The null check in the loop condition turns a missing sheet into an empty list.
		for(int i = 0; null != sheet && sheet.ContainsKey(i.ToString(), "days"); i++)
		{
			string key = i.ToString();
			
			list.Add(new DEProtectionType(i, sheet.GetInt(key, "days"), sheet.GetInt(key, "cooldown"), DECurrencyAmount.FromString(sheet.GetString(key, "cost")), sheet.GetString(key, "text_id")));
		}		
	}
	
	static System.Collections.Generic.List<DEProtectionType> list;

	public static int count
	{
		get
		{
			return list.Count;
		}
	}
	
	/// <summary>
	/// List position matches id here, because ids are assigned from consecutive row indices.
	/// </summary>
	public static DEProtectionType Get(int index)
	{
		return list[index];
	}
	
	/// <summary>
	/// Linear scan by id; returns null when no type matches.
	/// </summary>
	public static DEProtectionType GetById(int id)
	{
		for (int i = 0; i < list.Count; i++) {
			if (list[i].id == id)
				return list[i];
		}
		
		return null;
	}
}
