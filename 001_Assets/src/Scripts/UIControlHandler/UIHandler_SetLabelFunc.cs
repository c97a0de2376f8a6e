/*
 * Keeps the owning label's text in step with a supplied delegate, calling it on every Update and
 * realigning the enclosing drawcall only when the returned string differs.
 */
using UnityEngine;
using Priralin;

public class UIHandler_SetLabelFunc : UIControlHandler {
    private UIControl_Label labelControl;
    private GetTextDelegate del;
    
    public UIHandler_SetLabelFunc(GetTextDelegate del) {
        this.del = del;
    }
    
    public delegate string GetTextDelegate();
    
    public override bool Update() {
        // The checks run only while labelControl is unset, so an owner that is not a label logs
        // its error again on every frame.
        if (labelControl == null) {
            labelControl = owner as UIControl_Label;
            if (labelControl == null) {
                DEDebug.LogError("owner is not a label");
            }
            if (del == null) {
                DEDebug.LogError("del is null");
            }
        }
        if(labelControl != null && del != null) {
            string result = del();
            if (labelControl.text != result) {
                labelControl.text = result;
                labelControl.FindParent<UIControl_DrawCall>().Realign();
            }
        }
        return base.Update();
    }
}
