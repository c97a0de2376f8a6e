/*
 * Tracks which part of the icon tree the editor shows, and lists the total unlock cost. currentRow
 * indexes the list of selected options that root produces, and GetSelectedOption wraps it into
 * range. The previous and next buttons step the row past nodes with nothing to edit. They then
 * rebuild panels through UIHandler_EditorItem.UpdateControls and refresh the label and costs.
 * EnsureInitialised must be called before any other member, because it sets contents and root.
 */
using System.Collections.Generic;
using Priralin;

internal class UIHandler_IconEditor_ItemSelector : UIControlHandler
{
    /// <summary>
    /// Can go out of range or negative while stepping; GetSelectedOption brings it back into range.
    /// </summary>
    public int currentRow;

    private UIControl_Container contents;
    private DEIconEditorNode root;

    /// <summary>
    /// Set by the popup before setup. Used only to work out costs.
    /// </summary>
    public System.Func<string, bool> isElementUnlocked;

    public void EnsureInitialised(UIControl_Container contents, DEIconEditorNode root)
    {
        // A null contents is the sign that setup has not happened yet. Later calls with other
        // arguments change nothing.
        if (this.contents == null)
        {
            this.contents = contents;
            this.root = root;
            RefreshControls();
            (contents.FindControl<UIControl_Container>("btn_prev_element", recursive: true).FindControl<UIControl_Button>()).AddHandler(null, HandlePreviousOptionButton);
            (contents.FindControl<UIControl_Container>("btn_next_element", recursive: true).FindControl<UIControl_Button>()).AddHandler(null, HandleNextOptionButton);
        }
    }

    public DEIconEditorNode GetSelectedOption()
    {
        List<DEIconEditorNode> _selectedOptions = new List<DEIconEditorNode>();
        root.ListSelectedOptions(_selectedOptions);

        // Wraps the row into range. With 4 options, -1 becomes 3 and 5 becomes 1. The list must
        // not be empty.
        while(currentRow < 0)
        {
            currentRow += _selectedOptions.Count;
        }
        currentRow = currentRow % _selectedOptions.Count;
        return _selectedOptions[currentRow];
    }

    void HandleNextOptionButton(UIControl owner)
    {
        ++currentRow;
        // Keeps stepping until it reaches a node with options to edit, so at least one such node
        // must exist.
        for (DEIconEditorNode n = GetSelectedOption(); !n.HasOptionsToEdit(); n = GetSelectedOption())
        {
            ++currentRow;
        }
        UIHandler_EditorItem.UpdateControls(contents, root);

        RefreshControls();
    }

    void HandlePreviousOptionButton(UIControl owner)
    {
        --currentRow;
        for (DEIconEditorNode n = GetSelectedOption(); !n.HasOptionsToEdit(); n = GetSelectedOption())
        {
            --currentRow;
        }
        UIHandler_EditorItem.UpdateControls(contents, root);

        RefreshControls();
    }

    void RefreshControls()
    {
        // The label shows the localized suffix of the selected node's parent.
        contents.FindControl<UIControl_Label>("option_text", recursive: true).text = UIText.Get(GetSelectedOption().parent.suffix);
        RefreshCostControls();
    }

    public void RefreshCostControls()
    {
        // Unlock costs are added up over the whole tree, not just the selected option.
        List<DECurrencyAmount> _totalCost = root.GetTotalCostToUnlock(isElementUnlocked);

        UIControl_Container _costItems = contents.FindControl<UIControl_Container>("cost_items", recursive: true);
        // The list is cleared and rebuilt on every refresh.
        _costItems.RemoveAll();

        int i = 0;
        for (int count = 0; count < _totalCost.Count; ++count)
        {
            // Each entry moves down by 3.25 %ss: entry 0 sits at 0, and entry 2 at -6.5.
            UIControl_Container _costItem = UISystem.CreateControl<UIControl_Container>("costGrid_Item");
            (_costItem.FindControl<UIControl_Label>("costGrid_amount", recursive: true)).text = _totalCost[count].amount.ToString();
            (_costItem.FindControl<UIControl_Sprite>("costGrid_type", recursive: true).MakeInfoUnique()).spriteId = _totalCost[count].iconName;
            (_costItem.MakeInfoUnique()).offset = "0, -" + 3.25f * i + " %ss";
            _costItems.Add<UIControl_Container>(_costItem, realign: true);
            ++i;
        }

        // The parent of the cost list is realigned so the changed number of entries is laid out.
        _costItems.parent.Realign();
    }
}
