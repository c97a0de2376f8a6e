/*
 * Makes toggle buttons under one parent behave as a single-choice group. On a fresh press, a
 * button clears every selected sibling and restores each one's normal or disabled look, then
 * clicks, shows its down state and marks itself selected.
 */
using UnityEngine;

namespace Priralin {
  public class UIControl_ToggleButton : UIControl_Button {
    public bool selected = false;

    protected override void Update_Enabled () {
      if (disabled) {
        SetActiveControl (controlNormal);
        disabled = false;
      }

      if (!CanInteract ()) {
        return;
      }

      bool isOver = IsMouseOrTouchOver ();

      if (isOver && IsMouseButtonPressed () && !wasDown) {
        UIControl_Container parent = this.parent;
        if (parent != null) {
          var siblingButtons = parent.FindControls <UIControl_ToggleButton> (null, false);

          // Clear all other buttons
          foreach (var otherButton in siblingButtons) {
            if (otherButton.selected) {
              otherButton.selected = false;
              if (otherButton.enabled) {
                otherButton.SetActiveControl (otherButton.controlNormal);
              }
              else {
                otherButton.SetActiveControl (otherButton.controlDisabled);
              }
            }
          }
        }

        OnClick ();
        SetActiveControl (controlDown);
        selected = true;
      }

      // Recorded every frame so that only the first frame of a press counts; any touch, or the
      // left or right mouse button, counts as down.
      wasDown = Input.touchCount > 0 || Input.GetMouseButton (0) || Input.GetMouseButton (1);
    }
  }
}
