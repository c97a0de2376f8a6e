/*
 * Implements a drag-to-scroll container. Each frame while the pane can be interacted with, a state
 * machine reads the first touch or a held mouse button and moves every child by the drag delta.
 * After release, the children keep coasting with decaying momentum. A drag starts only when the
 * press lands inside the pane, and movement is held back until the pointer has travelled 25
 * pixels. When the children's bounds leave a gap at the pane's edges, a small corrective delta
 * pulls them back, and drags that push further out are damped.
 */
using UnityEngine;

namespace Priralin {
  public class UIControl_ScrollPane : UIControl_Container {
    public enum State {
      Idle,
      Scrolling,
      NotScrolling,
      WaitForNoTouches,
    }

    public const float movementTolerancePixels = 25.0f;

    /// <summary>
    /// Per-drag values shared by every state; allAppliedTranslation is the running sum of all
    /// scrolling and keys the corrective-delta cache.
    /// </summary>
    public class UIScrollPaneState {
      public UIAxis allowedMovement = UIAxis.XY;
      public Vector2 previousPos;
      public Vector2 lastDelta;
      public State state;
      public Vector2 cumulativeTranslation = Vector2.zero;
      public bool exceededMovementTolerance;
      public Vector2 allAppliedTranslation = Vector2.zero;

      public override string ToString () {
        return "allowedMovement=" + allowedMovement +
          " previousPos=" + previousPos +
          " lastDelta=" + lastDelta +
          " state=" + state +
          " cumulativeTranslation=" + cumulativeTranslation +
          " exceededMovementTolerance=" + exceededMovementTolerance;
      }
    }

    public UIScrollPaneState scrollPaneState = new UIScrollPaneState ();

    /// <summary>
    /// Momentum step, run in Idle and WaitForNoTouches: lastDelta is scaled by momentumFactor each
    /// frame, e.g. 0.9 turns 10 into 9 then 8.1, plus a fifth of the edge correction.
    /// </summary>
    private void DefaultScrollingBevahiour () {
      float scrollingFactor = info.momentumFactor;
      scrollPaneState.lastDelta *= scrollingFactor;

      Vector2 restrainDelta = GetRestrainChildrenToContentsDelta ();
      if (restrainDelta.sqrMagnitude > 0.01f) {
        scrollPaneState.lastDelta += restrainDelta * 0.2f;
      }
      ScrollChildren (scrollPaneState.lastDelta);
    }

    private void Update_Scrolling () {
      // Returning here leaves the state untouched, so nothing scrolls or coasts.
      if (scrollPaneState.allowedMovement == UIAxis.invalid) {
        return;
      }

      switch (scrollPaneState.state) {
        case State.Idle:
          // Tolerance tracking restarts on every idle frame, so each new drag must travel 25
          // pixels again.
          scrollPaneState.exceededMovementTolerance = false;
          scrollPaneState.cumulativeTranslation = Vector2.zero;
          Vector2 mousePos;
          if (GetMouseOrTouchPosition (out mousePos)) {
            bool colliding = Collide (mousePos);
            if (colliding) {
              // A press inside the pane starts scrolling only when the children overflow it or
              // scrolling is forced; otherwise the pane stays Idle and keeps coasting.
              if (!DoChildrenFitContainer () || info.alwaysAllowScrolling) {
                scrollPaneState.previousPos = mousePos;
                scrollPaneState.state = State.Scrolling;
              }
            }
            else {
              // A press that began outside the pane is ignored until released, so sliding onto the
              // pane never starts a drag.
              scrollPaneState.state = State.NotScrolling;
            }
          }
          DefaultScrollingBevahiour ();
          break;
        case State.NotScrolling:
          if (!GetMouseOrTouchPosition (out mousePos)) {
            scrollPaneState.state = State.Idle;
          }
          break;
        case State.WaitForNoTouches:
          if (Input.touchCount == 0 && !Input.GetMouseButton (0) && !Input.GetMouseButton (1) && !Input.GetMouseButton (2)) {
            scrollPaneState.state = State.Idle;
          }
          else {
            DefaultScrollingBevahiour ();
          }
          break;
        case State.Scrolling:
          if (GetMouseOrTouchPosition (out mousePos)) {
            Vector2 mouseDelta = mousePos - scrollPaneState.previousPos;
            mouseDelta = ComputeTranslationWithTolerance (mouseDelta, ref scrollPaneState.cumulativeTranslation, ref scrollPaneState.exceededMovementTolerance);
            Vector2 restrainDelta = GetRestrainChildrenToContentsDelta ();
            // A drag pointing almost opposite the correction (dot below -0.9) pulls content
            // further out of bounds, so it moves at a quarter speed.
            if (restrainDelta.sqrMagnitude > 0.01f && Vector2.Dot (restrainDelta.normalized, mouseDelta.normalized) < -0.9f) {
              mouseDelta *= 0.25f;
            }

            // A larger drag becomes the momentum at once; a smaller one eases it 30% toward the
            // new delta, e.g. last (10,0) and drag (0,0) gives (7,0).
            if (mouseDelta.sqrMagnitude > scrollPaneState.lastDelta.sqrMagnitude) {
              scrollPaneState.lastDelta = mouseDelta;
            }
            else {
              scrollPaneState.lastDelta = scrollPaneState.lastDelta + (mouseDelta - scrollPaneState.lastDelta) * 0.3f;
            }

            scrollPaneState.previousPos = mousePos;
            ScrollChildren (mouseDelta);
          }
          else {
            scrollPaneState.state = State.Idle;
          }

          break;
      }
    }

    private bool DoChildrenFitContainer () {
      UIChildrenBounds bounds = new UIChildrenBounds (this);
      Accept (bounds);

      Rect childBounds = bounds.bounds;
      // Compares sizes only, using dimensions rather than the screen rect.
      return childBounds.width <= dimensions.width && childBounds.height <= dimensions.height;
    }

    public void CancelScrolling () {
      // Momentum continues until every touch and mouse button is released, so the current press
      // cannot resume the drag.
      scrollPaneState.state = State.WaitForNoTouches;
    }

    /// <summary>
    /// Until the summed drag exceeds 25 pixels (squared, 625), deltas are only stored and zero is
    /// returned. After that, each call returns delta plus a fifth of the stored sum and keeps four
    /// fifths. For example, stored (30,0) and delta (2,0) return (8,0) and leave (24,0). With no
    /// left button or touch, it resets.
    /// </summary>
    public static Vector2 ComputeTranslationWithTolerance (Vector2 delta, ref Vector2 cumulativeTranslation, ref bool exceededTolerance) {
      if (Input.GetMouseButton (0) || Input.touchCount > 0) {
        if (exceededTolerance) {
          float decay = 0.2f;
          Vector2 finalTranslation = cumulativeTranslation * decay + delta;
          cumulativeTranslation = cumulativeTranslation * (1.0f - decay);
          return finalTranslation;
        }
        cumulativeTranslation = cumulativeTranslation + delta;
        if (cumulativeTranslation.sqrMagnitude > 25.0f * 25.0f) {
          // We've exceeded the tolerance
          exceededTolerance = true;
        }
      }
      else {
        cumulativeTranslation = Vector2.zero;
        exceededTolerance = false;
      }
      return Vector2.zero;
    }

    Vector2 GRCTCD_lastPos = Vector2.zero * float.MaxValue;
    Vector2 GRCTCD_lastDelta = Vector2.zero * float.MaxValue;
    private Vector2 GetRestrainChildrenToContentsDelta () {
      // Optimization
      if (GRCTCD_lastPos == scrollPaneState.allAppliedTranslation &&
          GRCTCD_lastDelta == Vector2.zero) {
        GRCTCD_lastPos = scrollPaneState.allAppliedTranslation;
        return Vector2.zero;
      }

      Rect ourDimensions = ComputeScreenRect ();
      UIChildrenBounds cbounds = new UIChildrenBounds (this);
      Accept (cbounds);
      Rect bounds = cbounds.bounds;

      Vector2 delta = Vector2.zero;
      // Far-edge gaps are checked first; near-edge overshoot on the same axis overwrites them.
      if (bounds.yMax < ourDimensions.yMax) {
        delta.y = ourDimensions.yMax - bounds.yMax;
      }
      if (bounds.xMax < ourDimensions.xMax) {
        delta.x = ourDimensions.xMax - bounds.xMax;
      }
      if (bounds.y > ourDimensions.y) {
        delta.y = ourDimensions.y - bounds.y;
      }
      if (bounds.x > ourDimensions.x) {
        delta.x = ourDimensions.x - bounds.x;
      }

      if (delta.sqrMagnitude > 0.0001f) {
        // Only 5% of the gap is applied per call. For example, a child top at 110 against a pane
        // top at 100 gives -10, and -0.5 is applied.
        delta *= 0.05f;
      }
      else {
        delta = Vector2.zero;
      }

      GRCTCD_lastDelta = delta;
      GRCTCD_lastPos = scrollPaneState.allAppliedTranslation;
      return delta;

    }

    public override void Redimension () {
      base.Redimension ();
      GRCTCD_lastPos = Vector2.zero * float.MaxValue;
      GRCTCD_lastDelta = Vector2.zero * float.MaxValue;
    }

    public void ScrollChildren (Vector2 delta) {
      // The blocked axis is zeroed before any child moves, so allAppliedTranslation records only
      // the movement actually applied.
      if (scrollPaneState.allowedMovement == UIAxis.X) {
        delta.y = 0;
      }
      else if (scrollPaneState.allowedMovement == UIAxis.Y) {
        delta.x = 0;
      }

      for (int i = 0; i < children.Count; i++) {
        UIControl child = children[i];
        child.position = child.position + delta;
      }
      scrollPaneState.allAppliedTranslation += delta;
    }

    public override void Update () {
      if (CanInteract ()) {
        Update_Scrolling ();
      }
      base.Update ();
    }

    /// <summary>
    /// Only the first touch counts. Y is flipped to a top-left origin, and of the mouse buttons
    /// only left or right count as held.
    /// </summary>
    bool GetMouseOrTouchPosition (out Vector2 pos) {
      foreach (var touch in Input.touches) {
        pos = touch.position;
        pos.y = Screen.height - pos.y;
        return true;
      }

      if (Input.GetMouseButton (0) || Input.GetMouseButton (1)) {
        pos = Input.mousePosition;
        pos.y = Screen.height - pos.y;
        return true;
      }

      pos = Vector2.zero;
      return false;
    }

    public override void Init (UIControlInfo info) {
      base.Init (info);
      // With no axis given, movement stays on the default XY.
      if (info.axis != null) {
        scrollPaneState.allowedMovement = UIAxis.FromString (info.axis);
      }
    }
  }
}
