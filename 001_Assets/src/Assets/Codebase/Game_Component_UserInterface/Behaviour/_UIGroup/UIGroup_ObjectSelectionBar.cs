/*
 * Builds a bar inside the "object_selection_panel" control on the safe-area UI, with one button
 * for each object type a subclass reports, sorted by factory sort order and then by level. Each
 * button shows its count and greys out when nothing is left. For a depleted unit whose special
 * ability is ready, the button's label and click switch to activating that ability. A drag out of
 * a button records the pointer position, which Update tracks until all touches and mouse buttons
 * are released, then passes to EndDragout. Show, Hide and Shutdown maintain the shared
 * UIGroupState.objectSelectionBarDisplayed flag that other groups read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Priralin;

public abstract class UIGroup_ObjectSelectionBar : UIGroup
{
    /// <summary>
    /// Default size string used by the short CreateObjectTypeButton overload and by
    /// buttonSizeString unless a subclass changes it.
    /// </summary>
    public const string defaultButtonSize = "70.769%h, 92.00%h";

    /// <summary>
    /// Shorthand overload that passes white and defaultButtonSize.
    /// </summary>
    public static Priralin.UIControl_Container CreateObjectTypeButton(
        DEObjectQuantity objectQuantity,
        Action<DEObjectQuantity, Priralin.UIControl_Container> clickHandler,
        Action<DEObjectQuantity, Priralin.UIControl_Container> dragOutHandler,
        Func<string, string> specialAbilityStatus,
        Action<string> specialAbilityActivateHandler,
        bool simplifiedView = false)
    {
        return CreateObjectTypeButton(objectQuantity, clickHandler, dragOutHandler, specialAbilityStatus, specialAbilityActivateHandler, UnityEngine.Color.white, defaultButtonSize, simplifiedView);
    }

    public static Priralin.UIControl_Container CreateObjectTypeButton(
        DEObjectQuantity objectQuantity,
        Action<DEObjectQuantity, Priralin.UIControl_Container> clickHandler,
        Action<DEObjectQuantity, Priralin.UIControl_Container> dragOutHandler,
        Func<string, string> specialAbilityStatus,
        Action<string> specialAbilityActivateHandler,
        Color buttonColor,
        string buttonSizeString,
        bool simplifiedView = false)
    {
        // A null or empty quantity logs an error and yields a null button instead of throwing.
        if (objectQuantity == null || objectQuantity.Peek() == null)
        {
            DEDebug.LogError("Invalid objectQuantity");
            return null;
        }

        // A scratch instance of the top object supplies the type id, the level and the unit or
        // structure kind that drive the layout below.
        DEObject obj = objectQuantity.Peek().Instantiate();
        if (obj == null)
        {
            DEDebug.LogError("Unable to create button for object with type id=" + objectQuantity.Peek().objectTypeId);
            return null;
        }

        string objectTypeId = obj.objectTypeId;

        // This item only feeds the inventory-button template; the template's "atlas_image" child
        // is removed further down and replaced by the object's own icon.
        DEItem iconItem = null;
        if (obj is DEObject_Unit_Biker || obj is DEObject_Unit_Celeste || obj is DEObject_Unit_Jessie || obj is DEObject_Unit_Sylvester)
        {
            iconItem = new DEItem_Hero_Biker();
        }
        else if (obj is DEObject_Unit_Air)
        {
            iconItem = new DEItem_BuilderDefense_6();
        }
        else
        {
            iconItem = new DEItem_BadBlue_10000();
        }

        // Window base
        UIControl_Container button = PopupWindow_Inventory.CreateInventoryButton(iconItem, false,
            null, UIText.Get("level_n", obj.level.ToString()));
        button.MakeInfoUnique();
        button.info.align = string.Empty;
        button.info.size = buttonSizeString;
		button.info.zOffsetId = string.Empty;
		button.info.zOffset = -0.1f;
        button.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
        bool hasSpecialAbility = (obj is DEObject_Unit && (obj as DEObject_Unit).hasSpecialAbility);

        // Custom mini object sprite.
        UIControl_Container miniObj = (obj is DEObject_Unit ? PopupWindows.CreateUnitIconDrawCall(obj) :
            PopupWindows.CreateDEObjectIconDrawCall(obj as DEObject_Structure, false));
        // Units get a unit icon and anything else is treated as a structure. Units sit at the
        // bottom of their slot and structures are centred, with the inner sprite aligned the same
        // way. Missiles are narrowed to 60% width while keeping their aspect.
        miniObj.MakeInfoUnique().align = "bottom";
        if (obj is DEObject_Structure)
        {
            miniObj.MakeInfoUnique().align = "center";
            miniObj.FindControl<UIControl_Sprite>(true).MakeInfoUnique().align = "center";
        }
        else
        {
            miniObj.FindControl<UIControl_Sprite>(true).MakeInfoUnique().align = "bottom";
        }
        miniObj.MakeInfoUnique().zOffset = -0.01f;
        if (obj is DEObject_Unit_Missile)
        {
            miniObj.MakeInfoUnique().width = "60%";
            miniObj.MakeInfoUnique().preserveAspect = true;
        }

        // The parent is captured first because the next line removes "atlas_image" from the tree;
        // the new icon is then added under that same parent.
        UIControl_Container miniObjRoot = button.FindControl<UIControl_Container>("atlas_image", true).parent;
        button.FindControl<UIControl_Container>("atlas_image", true).RemoveFromTree();
        miniObjRoot.Add(miniObj);

        // Dragging out is enabled only upward, and only when a drag handler is given.
        if (dragOutHandler != null)
        {
            button.FindControl<UIControl_Button>(true).MakeInfoUnique().allowedDragOutDirections = "up";
        }

        button.FindControl<UIControl_Label>("bottom_text", true).MakeInfoUnique().align = "right";
        button.FindControl<UIControl_Label>("bottom_text", true).info.offset = "-5%,-10%";
        
        // Text handlers
        bool hasConfiguredSpecialAbilityText = false;

        // This handler on the bottom label returns true on each call. While no ability text has
        // been set, it writes the count, for example "x3" in simplified view or "3/5" otherwise
        // for current 3 and max 5. It assigns the text only when it differs.
        button.FindControl<UIControl_Label>("bottom_text", true).AddHandler(new UIControlHandler_Delegate(delegate(UIControl owner) {
            UIControl_Label labelControl = owner as UIControl_Label;

            // An ability text id is requested only when the unit has a special ability, its count
            // is zero or below, and a status callback exists. The first non-null id removes the
            // bottom-left name text and centres the label on that text.
            // hasConfiguredSpecialAbilityText then keeps it there, so counts are not shown again.
            string textId = (!hasConfiguredSpecialAbilityText) && hasSpecialAbility && (objectQuantity.current <= 0) && specialAbilityStatus != null ?
                specialAbilityStatus(objectTypeId) : null;
            
            #region Special ability status/availability text
            // Special ability availability check
            if ((!hasConfiguredSpecialAbilityText) && textId != null)
            {
                // Clear up bottom left name text
                UIControl_Label bottomLeft = button.FindControl<UIControl_Label>("bottom_left_text", true);
                if (bottomLeft != null) { bottomLeft.RemoveFromTree(); }

                labelControl.text = UIText.Get(textId);
                labelControl.MakeInfoUnique().align = "center";
                labelControl.Realign();

                hasConfiguredSpecialAbilityText = true;
            }
            #endregion

            if (!hasConfiguredSpecialAbilityText)
            {
                string s;
                if (simplifiedView)
                {
                    s = "x" + objectQuantity.current;
                }
                else
                {
                    s = objectQuantity.current + "/" + objectQuantity.max;
                }
                if ((labelControl != null) &&
                    (labelControl.text != s))
                {
                    labelControl.text = s;
                }
            }
            return true;
        }));

        // The first action activates the special ability when the same conditions as the label
        // give a non-null id and an activate callback exists. Otherwise it passes the quantity and
        // button to clickHandler.
        button.FindControl<UIControl_Button>(true).AddHandler(new UIControlHandler_Delegate(
            null,
            new Action<UIControl>(
                delegate (UIControl owner)
                {
                    string s = hasSpecialAbility && (objectQuantity.current <= 0) && specialAbilityStatus != null ?
                                specialAbilityStatus(objectTypeId) : null;

                    if (s != null && specialAbilityActivateHandler != null)
                    {
                        specialAbilityActivateHandler(objectTypeId);
                    }
                    else
                    {
                        if (clickHandler != null)
                        {
                            clickHandler(objectQuantity, button);
                        }
                    }
                    return;
                }),
            new Action<UIControl>(
                delegate(UIControl owner) {
            // The second action acts only while the count is above zero: it cancels scrolling of
            // the enclosing scroll pane, if there is one, and then calls dragOutHandler.
            if (objectQuantity.current > 0)
            {
                UIControl_ScrollPane scrollPane = button.FindParent<UIControl_ScrollPane>();
                if (scrollPane != null) { scrollPane.CancelScrolling(); }
                
                if (dragOutHandler != null)
                {
                    dragOutHandler(objectQuantity, button);
                }
            }
            return;
        })));

        button.FindControl<UIControl_Button>(true).MakeInfoUnique().scrollSensitive = false;

        // Tracks the shown state so ForceDisableButton runs only on changes. Available means a
        // count above zero or a ready ability text id. For example, a count dropping from 1 to 0
        // with no ready ability disables the button once, and a later refill re-enables it once.
        bool isButtonDisabled = false;
        button.AddHandler(delegate(UIControl c)
        {
            string s = (objectQuantity.current <= 0) && hasSpecialAbility && specialAbilityStatus != null ?
                                specialAbilityStatus(objectTypeId) : null;
            bool isAvailable = (s != null) || (objectQuantity.current > 0);
            if ((!isButtonDisabled) && (! isAvailable))
            {
                ForceDisableButton(button, true);
                isButtonDisabled = true;
            }
            else if (isButtonDisabled && isAvailable)
            {
                ForceDisableButton(button, false);
                isButtonDisabled = false;
            }
            return true;
        });
        button.MakeInfoUnique().id = obj.objectTypeId + "_unitSelectionBar";
        return button;
    }

    /// <summary>
    /// Enables or disables the first button found in the container, and switches every draw call in
    /// it between the "UITransparentBW" and "UITransparent" shaders to match.
    /// </summary>
    public static void ForceDisableButton(UIControl_Container container, bool disabled)
    {
        container.FindControl<UIControl_Button>(true).enabled = (!disabled);

        List<UIControl_DrawCall> drawCalls = container.FindControls<UIControl_DrawCall>(null, true);
        for (int i = 0; i < drawCalls.Count; i++)
        {
            drawCalls[i].ForceShader(disabled ? "UITransparentBW" : "UITransparent");
        }
    }

    /// <summary>
    /// The subclass supplies the objects to show, keyed by string. Show skips null or empty entries
    /// and sets containsHero when a key contains "jessie_", "biker_" or "celeste_".
    /// </summary>
    protected abstract Dictionary<string, DEObjectQuantity> GetAvailableObjectsList();

    protected abstract void ClickHandler(DEObjectQuantity unitQuantity, Priralin.UIControl_Container button);
    
    protected bool containsHero;

    protected Color buttonDefaultColor = Color.white;
    protected string buttonSizeString = defaultButtonSize;

    /// <summary>
    /// Filled by Show and kept through Hide, so ShouldBeVisible and Rebuild still see the last
    /// list; Shutdown clears it when a container exists.
    /// </summary>
    List<DEObjectQuantity> quantities;
    protected UIControl_Container container;

    /// <summary>
    /// Last pointer position during a drag out; dragOutUnitQuantity and dragOutButton together mark
    /// a drag in progress.
    /// </summary>
    Vector2 dragTouchPosition = Vector2.zero;

    DEObjectQuantity dragOutUnitQuantity;
    Priralin.UIControl_Container dragOutButton;

    public override bool IsVisible()
    {
        return (container != null);
    }

    /// <summary>
    /// Recreates the bar while keeping its scroll position. The scroll pane state is read from the
    /// old container before Hide drops it, and is handed to the new pane after Show.
    /// </summary>
    public void Rebuild()
    {
        UIControl_ScrollPane.UIScrollPaneState scrollPaneState = null;
        if (container != null)
        {
            scrollPaneState = container.FindControl<UIControl_ScrollPane>(true).scrollPaneState;
        }
        Hide();
        if (ShouldBeVisible())
        {
            Show();
            if ((container != null) &&
                (scrollPaneState != null))
            {
                container.FindControl<UIControl_ScrollPane>(true).scrollPaneState = scrollPaneState;
                // The saved translation is written back after ScrollChildren, so the stored offset
                // matches the captured one whatever scrolling does to it.
                Vector2 v = scrollPaneState.allAppliedTranslation;
                container.FindControl<UIControl_ScrollPane>(true).ScrollChildren(scrollPaneState.allAppliedTranslation);
                scrollPaneState.allAppliedTranslation = v;
            }
        }
    }

    public override bool ShouldBeVisible()
    {
        // With no list yet (before the first Show or after Shutdown), the bar counts as visible.
        // Otherwise it is wanted only if some quantity is above zero: counts 0, 0, 2 give true,
        // and all zeros give false.
        if (quantities == null)
        {
            return true;
        }
        bool k = false;
        for (int j = 0; j < quantities.Count; j++)
        {
            if (quantities[j].current > 0)
            {
                k = true;
                break;
            }
        }

        return k;
    }

    /// <summary>
    /// Fades the old container out in place instead of removing it, and keeps quantities.
    /// </summary>
    public override void Hide()
    {
        if (container != null)
        {
            container.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
            container = null;
        }
        UIGroupState.objectSelectionBarDisplayed = false;
    }


    public override void Shutdown()
    {
        if (container != null)
        {
            container.RemoveFromTree();
            container = null;
            quantities = null;
        }
        UIGroupState.objectSelectionBarDisplayed = false;
    }

    /// <summary>
    /// Called from a button's drag-out action. It stores the pointer position, quantity and button,
    /// which puts the group into the dragging state that Update polls.
    /// </summary>
    protected virtual void DragOutHandler(DEObjectQuantity unitQuantity, Priralin.UIControl_Container button)
    {
        ReadDragOutPosition();
        dragOutUnitQuantity = unitQuantity;
        dragOutButton = button;
    }

    /// <summary>
    /// Called from Update once the drag ends, with the last recorded position; it does nothing
    /// here.
    /// </summary>
    protected virtual void EndDragout(Vector2 screenCoordinates, DEObjectQuantity unitQuantity, Priralin.UIControl_Container button)
    {
    }

    #region Special abilities
    /// <summary>
    /// Returns the first non-friendly unit of the given type in the town world. It returns null
    /// when the current screen is not a town screen or no unit matches.
    /// </summary>
    DEObject_Unit FindAttackingUnit(string objectTypeId)
    {
        DEGameState world = (Game.currentScreen as GameScreen_Town) != null ? (Game.currentScreen as GameScreen_Town).world : null;
        if (world != null)
        {
            int unitCount = world.UnitCount();
            for (int i = 0; i < unitCount; i++)
            {
                DEObject_Unit unitObject = world.GetUnitByIndex(i);
                if ((unitObject != null) && (!unitObject.friendly) && (unitObject.objectTypeId == objectTypeId))
                {
                    return unitObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Acts only on the attack screen: queues a "special_ability" input carrying the matching
    /// unit's id into the current frame's input.
    /// </summary>
    protected virtual void SpecialAbilityHandler(string objectTypeId)
    {
        GameScreen_Town_Battle_Attack attackScreen = (Game.currentScreen as GameScreen_Town_Battle_Attack);
        if (attackScreen != null)
        {
            DEObject_Unit unitObject = FindAttackingUnit(objectTypeId);
            if (unitObject != null)
            {
                DEObjectData data = new DEObjectData();
                data.SetString("id", "special_ability");
                data.SetInt("objectId", unitObject.id);
                attackScreen.AddToCurrentFramesInput(data);
            }
        }
    }

    /// <summary>
    /// A non-null result is the text id shown on a depleted button; it is also what makes that
    /// button's click activate the ability instead of calling the normal click handler.
    /// </summary>
    protected virtual string SpecialAbilityStatus(string objectTypeId)
    {
        DEObject_Unit unitObject = FindAttackingUnit(objectTypeId);
        if ((unitObject != null) && unitObject.IsSpecialAbilityAvailable())
        {
            return unitObject.specialAbilityTextId;
        }
        return null;
    }
    #endregion

    /// <summary>
    /// The first touch is used when there is one; otherwise the mouse position is used.
    /// </summary>
    void ReadDragOutPosition()
    {
        if (Input.touches.Length > 0)
        {
            dragTouchPosition = Input.touches[0].position;
        }
        else
        {
            dragTouchPosition = Input.mousePosition;
        }
    }

    public bool IsDraggingOutObject()
    {
        return dragOutUnitQuantity != null || dragOutButton != null;
    }

    public Vector2 GetDragOutPosition()
    {
        return dragTouchPosition;
    }

    public override void Update()
    {
        base.Update();

        // A drag ends only when there are no touches and neither the left nor the right mouse
        // button is held; until then the position is refreshed on each Update.
        if (IsDraggingOutObject())
        {
            if (Input.touchCount == 0 &&
                (!Input.GetMouseButton(0)) && (!Input.GetMouseButton(1)))
            {
                EndDragout(dragTouchPosition, dragOutUnitQuantity, dragOutButton);
                dragOutUnitQuantity = null;
                dragOutButton = null;
            }
            else
            {
                ReadDragOutPosition();
            }
        }
    }

    public override void Show()
    {
        container = UISystem.CreateControl<UIControl_Container>("object_selection_panel");

        Game.uiSafeArea.Add(container);
        
        // Show all unit types
        quantities = new List<DEObjectQuantity>();
        containsHero = false;

        Dictionary<string, DEObjectQuantity> objectTypes = GetAvailableObjectsList();

        foreach (KeyValuePair<string, DEObjectQuantity> kvp in objectTypes)
        {
            if (kvp.Value == null || kvp.Value.Peek() == null)
            {
                continue;
            }

            quantities.Add(kvp.Value);

            if (kvp.Key != null)
            {
                if (kvp.Key.Contains("jessie_") ||
                    kvp.Key.Contains("biker_") ||
                    kvp.Key.Contains("celeste_"))
                {
                    containsHero = true;
                }
            }
        }

        // Sorts by the DEObjectFactory sort order of the top object's type, then by level; any
        // pair involving a null entry compares equal.
        quantities.Sort(new Comparison<DEObjectQuantity>(
            delegate (DEObjectQuantity a, DEObjectQuantity b) {
                if ((a != null && a.Peek() != null) && (b != null && b.Peek() != null))
                {
                    int x = DEObjectFactory.GetSortOrder(a.Peek().objectTypeId).CompareTo(DEObjectFactory.GetSortOrder(b.Peek().objectTypeId));
                    if (x == 0)
                    {
                        return a.Peek().level.CompareTo(b.Peek().level);
                    }
                    else
                    {
                        return x;
                    }
                }
                else
                {
                    return 0;
                }
            })
        );

        for (int i = 0; i < quantities.Count; i++)
        {
            DEObjectQuantity objectQuantity = quantities[i];
            if (objectQuantity == null)
            {
                continue;
            }

            // Each button goes into the first grid found in the panel and uses this group's
            // handlers, colour and size.
            container.FindControl<UIControl_Grid>(true)
                .Add(CreateObjectTypeButton(objectQuantity, ClickHandler, DragOutHandler, SpecialAbilityStatus, SpecialAbilityHandler, buttonDefaultColor, buttonSizeString, false));
        }

        container.Realign();

        // Set last, after the panel is laid out; UIGroup_IntroButton reads this flag to stay
        // hidden.
        UIGroupState.objectSelectionBarDisplayed = true;
    }
}
