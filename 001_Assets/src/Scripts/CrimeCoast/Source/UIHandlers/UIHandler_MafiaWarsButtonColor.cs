/*
 * Cross-fades three child layers of a button draw call: up, down and selected. The layer follows
 * whether the button is pressed, selected or disabled. The static SetSelected calls pick which
 * handler in a container counts as selected.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class UIHandler_MafiaWarsButtonColor : UIControlHandler
{
    UIControl_DrawCall upDrawCall;
    UIControl_DrawCall downDrawCall;
    UIControl_DrawCall selectedDrawCall;
    UIControl_Button button;
    public bool selected { get { return _selected; } }
    bool _selected = false;
    /// <summary>
    /// offColour is white with zero alpha, so layers fading out also drift toward white.
    /// </summary>
    Color offColour= new Color(1f, 1f, 1f, 0f);

    public static void SetSelected(UIControl_Container container, string buttonId)
    {
        // If the id isn't found, or carries no handler, a null handler is passed on. Every handler
        // in the container then becomes unselected.
        UIHandler_MafiaWarsButtonColor handler = null;

        UIControl c = container.FindControl<UIControl>(buttonId, true);
        if (c != null)
            handler = c.FindHandler<UIHandler_MafiaWarsButtonColor>();
        
        SetSelected(container, handler);
    }

    public static void SetSelected(UIControl_Container container, UIHandler_MafiaWarsButtonColor handler)
    {
        if(container != null)
        {
            List<UIHandler_MafiaWarsButtonColor> handlers = container.FindHandlers<UIHandler_MafiaWarsButtonColor>(true);
            // At most one handler, the one passed in, ends up selected. The search is recursive
            // through the container.
            for (int i = 0; i < handlers.Count; i++)
                handlers[i]._selected = handlers[i] == handler;
        }
    }

    public override bool Update()
    {
        UIControl_DrawCall drawCall = owner as UIControl_DrawCall;         

        // The parent button and the up, down and selected layers are found once. The button being
        // null is what triggers the lookup.
        if (button == null)
        {
            button = drawCall.FindParent<UIControl_Button>();
            upDrawCall = drawCall.FindControl<UIControl_DrawCall>("up", true);
            downDrawCall = drawCall.FindControl<UIControl_DrawCall>("down", true);
            selectedDrawCall = drawCall.FindControl<UIControl_DrawCall>("selected", true);
        }
        
        // Pressed shows the down layer. Selected or disabled shows the selected layer. Otherwise
        // the up layer is shown. The other two layers fade toward offColour.
        if (button.IsPressed())
        {
            InterpolateColor(downDrawCall, Color.white);
            InterpolateColor(selectedDrawCall, offColour);
            InterpolateColor(upDrawCall, offColour);
        }
        else if (selected || button.enabled == false)
        {
            InterpolateColor(downDrawCall, offColour);
            InterpolateColor(selectedDrawCall, Color.white);
            InterpolateColor(upDrawCall, offColour);
        }
        else
        {
            InterpolateColor(downDrawCall, offColour);
            InterpolateColor(selectedDrawCall, offColour);
            InterpolateColor(upDrawCall, Color.white);
        }
        return true;
    }

    void InterpolateColor(UIControl_DrawCall dc, Color targetColor)
    {
        if (dc == null) return;
        

        // Each call moves the colour 35% of the remaining way. Alpha 1 fading out goes 0.65, then
        // 0.4225, and so on.
        Color crtColor = dc.uniqueMaterial.color;
        float interp = 0.35f;
        crtColor += (targetColor - crtColor) * interp;

        // A layer is hidden once alpha falls to 0.001 or less. Fading from alpha 1 takes about 17
        // calls.
        dc.visible = crtColor.a > 0.001f;
        dc.uniqueMaterial.color = crtColor;
    }
}
