/*
 * Makes the checkbox buttons inside a container act as a single-choice group. Its one Update
 * collects each child container's first button that carries a UIHandler_Checkbox. It adds a
 * callback to each that unchecks the others and records the matching button's parent as
 * selectedOption. It then checks the first option and returns false.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIHandler_ComboBox : UIControlHandler
{
    public UIControl_Container selectedOption;

    public override bool Update()
    {
        List<UIControl_Button> checkBoxes = new List<UIControl_Button>();
        var cp = (owner as UIControl_Container);

        for (var i = 0; i < cp.ChildCount(); i++)
        {
            UIControl_Container snc = cp.GetChildByIndex(i) as UIControl_Container;
            if (snc != null)
            {
                UIControl_Button x = snc.FindControl<UIControl_Button>(true);
                if (x != null && x.FindHandler<UIHandler_Checkbox>() != null)
                {
                    checkBoxes.Add(x);
                }
            }
        }

        for (var i = 0; i < checkBoxes.Count; i++)
        {
            // Every callback captures the same list. It compares cw with each collected button,
            // unchecks every other checkbox and sets selectedOption to the matching one's parent.
            checkBoxes[i].AddHandler( null,
                cw =>
                {
                    for (int z = 0; z < checkBoxes.Count; z++)
                    {
                        if (cw != checkBoxes[z])
                        {
                            var handler = checkBoxes[z].FindHandler<UIHandler_Checkbox>();
                            if (handler != null)
                            {
                                handler.isChecked = false;
                            }
                        }
                        else
                        {
                            selectedOption = checkBoxes[z].parent;
                        }
                    }
                }, null );
        }

        // Requires at least one checkbox to have been found; with none, index 0 throws. The first
        // option becomes the default selection.
        selectedOption = checkBoxes[0].parent;
        checkBoxes[0].FindHandler<UIHandler_Checkbox>().isChecked = true;

        return false;
    }
}
