/*
 * Describes one pop-up tab: its contents, title, id, size and default state.
 */
using Priralin;

public interface PopUpTabI {
	UIControl_Container CreateContents();
	string GetTitle();
	string GetControlId();
	string GetTabSizeString();
	bool EnabledByDefault();
}
