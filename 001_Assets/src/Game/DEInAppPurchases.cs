using System.Collections.Generic;

// The catalog of in-app purchases (spreadsheet InAppPurchases, rows 0.. while productId is set): the gold (runes) each
// product gives, where and to whom the shop offers it; products with no runes are special offers. Also the game's
// Google Play licence keys (Google Play, BlueStacks, Maysalward builds), which are not in the repository.
public static class DEInAppPurchases
{
	public class IAPData
	{
		public string productId;
		public string titleTextId;
		public int runes;
		public string placement;
		public int minPurchases;
		public int maxPurchases;
		public int minGameStateId;
		public int maxGameStateId;
		public string icon;
		public string promoTextId;
		public string cafeBazaarPrice;
	}

	public static readonly string[] googlePlayKeys = new string[] { string.Empty, string.Empty, string.Empty };

	static List<IAPData> list;

	static DEInAppPurchases()
	{
		list = new List<IAPData>();

		Priralin.Spreadsheet sheet = SpreadsheetCache.GetByName("InAppPurchases");

		if (null == sheet)
		{
			DEDebug.LogError("Unable to load in-app purchases spreadsheet!");
		}

		for (int i = 0; null != sheet && sheet.ContainsKey(i.ToString(), "productId"); i++)
		{
			string key = i.ToString();

			IAPData data = new IAPData();
			data.productId = sheet.GetString(key, "productId");
			data.titleTextId = sheet.GetString(key, "titleTextId");
			data.runes = sheet.GetInt(key, "runes", 0);
			data.placement = sheet.GetString(key, "placement");
			data.minPurchases = sheet.GetInt(key, "minPurchases", 0);
			data.maxPurchases = sheet.GetInt(key, "maxPurchases", 0);
			data.minGameStateId = sheet.GetInt(key, "minGameStateId", 0);
			data.maxGameStateId = sheet.GetInt(key, "maxGameStateId", 0);
			data.icon = sheet.GetString(key, "icon");
			data.promoTextId = sheet.GetString(key, "promoTextId");
			data.cafeBazaarPrice = sheet.GetString(key, "cafeBazaarPrice");
			list.Add(data);
		}
	}

	public static int Count()
	{
		return list.Count;
	}

	public static IAPData GetData(int index)
	{
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	public static IAPData GetData(string productId)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].productId == productId)
				return list[i];
		}

		return null;
	}
}
