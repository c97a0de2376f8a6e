/*
 * Lazily builds and caches a list of news entries read from the News spreadsheet, whose text is
 * also loaded into the UI text tables. Rows news_0, news_1 and so on are read in order. Reset
 * drops the cache so the next Get reloads it.
 */
using System.Collections.Generic;

public class DENewsItem
{
    public int itemId;
    public string textId;
    public int boxHeight;
    public string uiXML;

    public DENewsItem()
	{
	}

    public DENewsItem(int itemId, string textId, int boxHeight, string uiXML)
    {
        this.itemId = itemId;
        this.textId = textId;
        this.boxHeight = boxHeight;
        this.uiXML = uiXML;
    }
}

public class DENewsItemList
{
    private List<DENewsItem> items = new List<DENewsItem>();

    /// <summary>
    /// Private, so a list can be created only by the static Get.
    /// </summary>
    private DENewsItemList()
    {

    }

    public void Add(DENewsItem newsItem)
    {
        // Null entries are ignored, so count reflects only real items.
        if (newsItem != null)
        {
            items.Add(newsItem);
        }
    }

    public int count { get { return items.Count; } }

    public DENewsItem Get(int index)
    {
        return items[index];
    }


    static private DENewsItemList list = null;

    public static void Reset()
    {
        list = null;
    }


    public static DENewsItemList Get()
    {
        if (list == null)
        {
            Priralin.Spreadsheet data = SpreadsheetCache.GetByName("News");
            Priralin.UIText.LoadAdditionalText(data);

            list = new DENewsItemList();

            // Stops at the first missing index, so with rows news_0, news_1 and news_3 only two
            // entries load.
            for (int i = 0; data.ContainsKey("news_" + i, "item_id"); i++)
            {
                DENewsItem newsItem = new DENewsItem();

                string itemRowName = "news_" + i;
                newsItem.itemId = data.GetInt(itemRowName, "item_id");
                newsItem.boxHeight = data.GetInt(itemRowName, "box_height");
                newsItem.uiXML = data.GetString(itemRowName, "ui_xml");

                // The row name doubles as the text id.
                newsItem.textId = itemRowName;

                list.Add(newsItem);
            }

        }
        return list;
    }
}
