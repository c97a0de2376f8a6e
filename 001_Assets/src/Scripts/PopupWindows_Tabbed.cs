/*
 * Holds the settings for one tab of a tabbed popup behind the PopUpTabI interface. Instances come
 * only from Create, which returns null after logging an error when the title, contents builder or
 * size string is null; controlId may stay null.
 */
using Priralin;
using UnityEngine;

public class PopUpTab : PopUpTabI {
	public delegate UIControl_Container CreateContentsFunc();

	private PopUpTab.CreateContentsFunc createContents;
	private string tabTitle;
	private string sizeString;
	private bool enabledByDefault;
	private string controlId;

	private PopUpTab()
	{
	}

	public static PopUpTab Create(string tabTitle, PopUpTab.CreateContentsFunc createContents, string sizeString = "20%ss, 100%", bool enabledByDefault = true, string controlId = null)
	{
		if (createContents == null || tabTitle == null || sizeString == null) {
			DEDebug.LogError.Invoke("PopUpTab.Create - invalid params");
			return null;
		}
		return new PopUpTab {
			controlId = controlId,
			createContents = createContents,
			tabTitle = tabTitle,
			sizeString = sizeString,
			enabledByDefault = enabledByDefault
		};
	}

	/// <summary>
	/// Calls the builder anew on every request, so each tab click gets a new container rather than
	/// a reused one.
	/// </summary>
	public UIControl_Container CreateContents()
	{
		return createContents();
	}

	public string GetTitle()
	{
		return tabTitle;
	}

	public string GetControlId()
	{
		return controlId;
	}

	public string GetTabSizeString()
	{
		return sizeString;
	}

	public bool EnabledByDefault()
	{
		return enabledByDefault;
	}
}
