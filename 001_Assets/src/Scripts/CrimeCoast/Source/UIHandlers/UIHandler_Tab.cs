/*
 * Makes a set of tab controls under one parent behave as a group, with exactly one tab enabled by
 * a click. Each tab shows either its enabled or its disabled child. The first tab to initialise
 * with enabledByDefault set enables itself when no tab is enabled yet.
 */
using System.Collections.Generic;
using Priralin;

public class UIHandler_Tab : UIControlHandler
{
    /// <summary>
    /// Holds the state last written through the enabled setter. Child visibility is not synced
    /// until that setter runs.
    /// </summary>
    bool _enabled;
    UIControl_Button button;
    public bool enabledByDefault = true;
    public ClickCallback clickCallback;

    public delegate void ClickCallback();

    public override bool Update()
    {
        UpdateInit();

        if (button != null && button.Clicked())
            HandleClick();

        return true;
    }

    List<UIHandler_Tab> FindAllTabs()
    {
        UIControl_Container parent = owner.parent;

        if (parent == null)
        {
            DEDebug.LogError("Invalid parent");
            return null;
        }

        // Search is recursive from the owner's parent, so nested tabs are included and the list
        // contains this tab too.
        List<UIHandler_Tab> handlers = parent.FindHandlers<UIHandler_Tab>(true);
        return handlers;
    }

    void UpdateInit()
    {
        // A null button marks the first Update. Default selection is decided only then.
        if (button == null)
        {
            button = (owner as UIControl_Container).FindControl<UIControl_Button>(true);
            List<UIHandler_Tab> tabs = FindAllTabs();
            bool atLeastOneEnabled = false;
            for (int i = 0; i < tabs.Count; i++)
            {
                if (tabs[i].enabled)
                {
                    atLeastOneEnabled = true;
                    break;
                }
            }

            // Tabs initialise in update order. Once one has enabled itself, later tabs find it
            // enabled and leave the selection alone.
            if (!atLeastOneEnabled && enabledByDefault)
            {
                HandleClick();
            }
        }
    }

    public void HandleClick()
    {
        List<UIHandler_Tab> tabs = FindAllTabs();
        for (int i = 0; i < tabs.Count; i++)
        {
            // Every tab in the group is written, which refreshes each one's child visibility. The
            // callback runs after the switch.
            tabs[i].enabled = tabs[i] == this;
        }

        if (clickCallback != null)
            clickCallback.Invoke();
    } 

    public bool enabled
    {
        get { return _enabled; }
        // The owner must contain controls named tab_disabled and tab_enabled, which are shown one
        // at a time.
        set
        {
            UIControl disabledControl = (this.owner as UIControl_Container).FindControl<UIControl>("tab_disabled", true);
            UIControl enabledControl = (this.owner as UIControl_Container).FindControl<UIControl>("tab_enabled", true);

            enabledControl.visible = value;
            disabledControl.visible = !value;

            this._enabled = value;
        }
    }
}
