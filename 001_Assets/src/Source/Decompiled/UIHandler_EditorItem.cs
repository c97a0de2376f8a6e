/*
 * Drives the icon editor's editing panel and redraws the icon preview. The static UpdateControls
 * asks the item selector for the node that is selected now. It makes sure a panel named
 * edit_item_0 exists built from the right template (sprite only, colour only, or both), and points
 * that panel's handler at the node. It removes leftover panels, then rebuilds the preview with a
 * randomize button added to it. Each panel handler hooks its sprite and colour buttons on its
 * first Update. After every change it calls back into UpdateControls and the selector's cost
 * refresh. Sprite changes, colour changes and randomize all change the shared node tree in place.
 */
using System.Collections.Generic;
using Priralin;

internal class UIHandler_EditorItem : UIControlHandler
{
    /// <summary>
    /// The node this panel edits. The static UpdateControls sets it, and the sprite buttons replace
    /// it with a sibling node.
    /// </summary>
    public DEIconEditorNode selectedOption;
    public UIControl_Container contents;
    public DEIconEditorNode root;

    /// <summary>
    /// Makes Init run only once, on the first Update, no matter how many frames follow.
    /// </summary>
    private bool _initialised;

    public override bool Update()
    {
        if(_initialised == false)
        {
            Init();
            _initialised = true;
        }
        // Returns true on every frame, including the first.
        return true;
    }

    private void Init()
    {
        // Only the previous button is checked. The next lookup is not null-checked, so any
        // template that has btn_prev_sprite must also have btn_next_sprite.
        if ((owner as UIControl_Container).FindControl<UIControl_Container>("btn_prev_sprite", recursive: true) != null)
        {
            (((UIControl)(owner as UIControl_Container).FindControl<UIControl_Container>("btn_prev_sprite", recursive: true).FindControl<UIControl_Button>())).AddHandler(null, Handle_PrevSpriteButton);
            (((UIControl)(owner as UIControl_Container).FindControl<UIControl_Container>("btn_next_sprite", recursive: true).FindControl<UIControl_Button>())).AddHandler(null, Handle_NextSpriteButton);
        }

        // Colour buttons are hooked only when a colour_a container exists. This is why the colour
        // handlers below do not test for null.
        UIControl_Container _colourAContainer = (owner as UIControl_Container).FindControl<UIControl_Container>("colour_a", recursive: true);
        if (_colourAContainer != null)
        {
            (((UIControl)_colourAContainer.FindControl<UIControl_Container>("btn_prev_colour", recursive: true).FindControl<UIControl_Button>())).AddHandler(null, Handle_PrevColourButton);
            (((UIControl)_colourAContainer.FindControl<UIControl_Container>("btn_next_colour", recursive: true).FindControl<UIControl_Button>())).AddHandler(null, Handle_NextColourButton);
        }
        // Fills the label and colour swatch right away, without waiting for the first button
        // press.
        RefreshControls();
    }

    private void RefreshControls()
    {
        // Does nothing until UpdateControls has assigned a node.
        if (selectedOption != null)
        {
            if ((owner as UIControl_Container).FindControl<UIControl_Label>("selected_label", recursive: true) != null)
            {
                // Shows the node's suffix as it is; the selector's option label passes text
                // through UIText.
                string _optionName = selectedOption.suffix;
                (owner as UIControl_Container).FindControl<UIControl_Label>("selected_label", recursive: true).text = _optionName;
            }

            if ((owner as UIControl_Container).FindControl<UIControl_Container>("colour_a", recursive: true) != null)
            {
                // The swatch is found inside colour_a and tinted with the node's current colour.
                // MakeInfoUnique is called before the change, so it affects only this control's
                // info.
                UIControl_Sprite _coloursTarget = (owner as UIControl_Container).FindControl<UIControl_Container>("colour_a", recursive: true).FindControl<UIControl_Sprite>("color_fill", recursive: true);
                if (_coloursTarget != null)
                {
                    (_coloursTarget.MakeInfoUnique()).SetColor(selectedOption.GetColor());
                    _coloursTarget.Realign();
                }
            }
        }
    }

    void Handle_PrevSpriteButton(UIControl button)
    {
        if (selectedOption != null)
        {
            // The colour index is saved before moving to a sibling and written back onto the new
            // node, so the colour choice carries over when the sprite changes.
            int _currentColourIndex = selectedOption.colorIndex;

            selectedOption = selectedOption.PrevSibling(true);
            // Select is called on the new sibling before its colour index is set again.
            selectedOption.Select();
            selectedOption.colorIndex = _currentColourIndex;
            // Rebuilds the panels and preview, then refreshes costs, because the new sprite may
            // have a different unlock cost.
            UpdateControls();
        }
    }

    void Handle_NextSpriteButton(UIControl button)
    {
        if (selectedOption != null)
        {
            int _currentColourIndex = selectedOption.colorIndex;

            selectedOption = selectedOption.NextSibling(true);
            selectedOption.Select();
            selectedOption.colorIndex = _currentColourIndex;
            UpdateControls();
        }
    }

    void Handle_PrevColourButton(UIControl c)
    {
        selectedOption.PrevColour();
        UpdateControls();
    }

    void Handle_NextColourButton(UIControl c)
    {
        selectedOption.NextColour();
        UpdateControls();
    }

    /// <summary>
    /// Unlike the static overload, this one also refreshes the cost list. It uses the contents and
    /// root that the static overload stored.
    /// </summary>
    private void UpdateControls()
    {
        UpdateControls(contents, root);

        UIHandler_IconEditor_ItemSelector _optionSelector = contents.FindHandler<UIHandler_IconEditor_ItemSelector>();
        if (_optionSelector != null)
        {
            _optionSelector.RefreshCostControls();
        }
    }

    public static void UpdateControls(UIControl_Container contents, DEIconEditorNode root)
    {
        UIHandler_IconEditor_ItemSelector _optionSelector = contents.FindHandler<UIHandler_IconEditor_ItemSelector>();
        // The first call stores contents and root in the selector. Later calls keep what it stored
        // then.
        _optionSelector.EnsureInitialised(contents, root);

        List<DEIconEditorNode> _editingOptions = new List<DEIconEditorNode>();
        // Only one option is added, so the loop below runs once and leaves i at 1.
        _editingOptions.Add(_optionSelector.GetSelectedOption());

        bool _hasChanges = false;
        int i = 0;
        for (; i < _editingOptions.Count; ++i)
        {
            //Find existing panel - check it is the appropriate type.
            UIControl_Container p = contents.FindControl<UIControl_Container>("edit_item_" + i, recursive: true);

            // Picks the template: a node with no siblings gets colour only; one with siblings and
            // at most one palette colour gets sprite only; otherwise it gets both. For example, a
            // node with siblings and a three-colour palette gets editIcon_Item_Colour.
            string newType = "editIcon_Item_Colour";
            if(_editingOptions[i].hasSiblings == false)
            {
                newType = "editIcon_Colour";
            }
            else if(_editingOptions[i].colorPalette.Length <= 1)
            {
                newType = "editIcon_Item";
            }
            else
            {
                newType = "editIcon_Item_Colour";
            }

            // The panel's metadata holds the name of the template it came from. On a mismatch the
            // old panel is removed so it can be rebuilt.
            if (p != null && p.info.metadata != newType)
            {
                p.RemoveFromTree();
                p = null;
            }
            if(p == null)
            {
                //Recreate.
                p = UISystem.CreateControl<UIControl_Container>(newType);
                // Gives the panel the id it is looked up by above and below.
                p.MakeInfoUnique().id = "edit_item_" + i;
                contents.FindControl<UIControl_Grid>("innerGrid", recursive: true).Add<UIControl_Container>(p, realign: true);
                _hasChanges = true;
            }
            UIHandler_EditorItem _h = p.FindHandler<UIHandler_EditorItem>();
            if(_h != null)
            {
                // Points the panel's handler at the chosen node and the shared tree, then
                // refreshes it at once.
                _h.selectedOption = _editingOptions[i];
                _h.root = root;
                _h.contents = contents;
                _h.RefreshControls();
            }

            UIControl_Container _lock = p.FindControl<UIControl_Container>("lock", recursive: true);
            UIHandler_IconEditor_ItemSelector _selector = contents.FindHandler<UIHandler_IconEditor_ItemSelector>();
            // Whenever the selector exists, the lock overlay is hidden. This also marks the layout
            // as changed, so it is realigned.
            if (p != null && _selector != null && _lock != null)
            {
                _lock.MakeInfoUnique().visible = false;
                _hasChanges = true;
            }
        }
        // Removes panels from index i upward, one name at a time. It stops at the first missing
        // index.
        while (contents.FindControl<UIControl_Container>("edit_item_" + i, recursive: true) != null)
        {
            contents.FindControl<UIControl_Container>("edit_item_" + i, recursive: true).RemoveFromTree();
            _hasChanges = true;
        }

        if (_hasChanges)
        {
            // Realigns only when panels were added, removed or had their lock hidden.
            contents.Realign();
        }

        //Refresh Icon
        UIControl_Container _newIcon = root.GetIconDescriptor().CreateIconDrawCallEx(false, false, "1%ss");
        _newIcon.MakeInfoUnique().id = "icon_editor_icon";
        UIControl_Container _oldIcon = contents.FindControl<UIControl_Container>("icon_container", true).FindControl<UIControl_Container>("icon_editor_icon", true);

        if (_oldIcon == null)
        {
            contents.FindControl<UIControl_Container>("icon_container", true).Add<UIControl_Container>(_newIcon, realign: true);
        }
        else
        {
            // If an icon already exists, that control is kept in the tree. It is emptied and
            // filled with the freshly built children.
            _oldIcon.RemoveAll();
            for (int j = 0; j < _newIcon.ChildCount(); j++)
            {
                UIControl child = _newIcon.GetChildByIndex(j);
                // Each child's parent is cleared before it is added under the existing icon.
                child.parent = null;
                _oldIcon.Add(child, true);
            }

            _oldIcon.Realign();
            _newIcon = _oldIcon;
        }

        //Randomize.
        UIControl_Button _randomizeButton = new UIControl_Button();
        _randomizeButton.SetInfo(new UIControlInfo());

        _newIcon.Add(_randomizeButton);
        // Lets the icon pass updates down to its children, including the new button.
        _newIcon.MakeInfoUnique().updateChildren = true;
        _randomizeButton.AddHandler(null, _ =>
        {
            DEDebug.Log("Randomize");

            // Every element counts as unlocked when randomizing, so the result may include items
            // that cost currency. The refreshed cost list then shows that cost.
            root.SetRandomUnlockedSetting(x => true);
            UpdateControls(contents, root);
            // Uses the selector captured when this call ran.
            _optionSelector.RefreshCostControls();
        });
    }
}
