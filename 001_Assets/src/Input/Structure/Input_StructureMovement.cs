/*
 * Runs the town map's structure selection and placement input as a static state machine with three
 * states: Unselected, Selected and Moving. Init stores the game state and a message callback;
 * Update is then called once per frame, and it picks structures by tap, starts a drag after a held
 * press, drags the selection on the grid, and on release sends a "create", "moveStructure" or
 * "bulk_move" message through the callback. The selected list, its parallel start and rollback
 * position lists, the drag offsets and the build flags are shared by every method here.
 * SelectStructure(null) is the common reset that clears the visuals and empties the selection.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public static class Input_StructureMovement
{
  public enum State {
    Unselected, Selected, Moving
  }

  /// <summary>
  /// Game state set by Init and cleared by Shutdown; Update does nothing while it is null.
  /// </summary>
  private static DEGameState world;
  /// <summary>
  /// Screen position of the last press, used by Update_SelectStructure to tell a tap from a drag.
  /// </summary>
  private static Vector3 startMousePosition;
  /// <summary>
  /// Map position where the current drag press began; each drag frame offsets the structures by the
  /// distance from here.
  /// </summary>
  private static Vector2 startMouseWorldPosition;
  /// <summary>
  /// Sum of earlier completed drags in this Moving session, so a new press continues from where the
  /// last drag left the structures.
  /// </summary>
  private static Vector2 cumulativeOffset;
  /// <summary>
  /// Holds one position per selected structure at the same index. Drag positions are computed from
  /// these values.
  /// </summary>
  private static List<Vector2> startStructurePositions = new List<Vector2>();
  public delegate bool SendMessageFunc(DEObjectData message);
  /// <summary>
  /// Positions that CancelMoving restores, indexed the same way as _selectedStructures.
  /// </summary>
  private static List<Vector2> rollBackStructurePositions = new List<Vector2>();
  private static State state;
  /// <summary>
  /// Seconds since selection; drives the one-second tint pulse in Update_Selected_TintColor.
  /// </summary>
  private static float selectedTimer = 0f;
  private static SendMessageFunc sendMessageFunc = null;
  /// <summary>
  /// Seconds the pointer has stayed near a screen edge during a drag; ramps the edge-scroll speed
  /// and resets to 0 when the pointer leaves the edge.
  /// </summary>
  private static float scrollingTime = 0f;
  /// <summary>
  /// Index 0 is the main structure: it gets the arrows, decides the move sound and leads
  /// build-next.
  /// </summary>
  private static List<DEObject_Structure> _selectedStructures = new List<DEObject_Structure>();
  /// <summary>
  /// Set by UnselectDeferred and used up by the next Update, which clears the selection at a point
  /// inside the frame loop.
  /// </summary>
  private static bool deferredUnselect = false;
  public static bool buildSelectedStructure { get { return _buildSelectedStructure; } }
  private static bool _buildSelectedStructure = false;
  /// <summary>
  /// Set when a press in Moving state lands off every selected structure; while true, Update leaves
  /// the pointer to the camera.
  /// </summary>
  public static bool canMoveCamera = false;
  public static Vector3 moveCameraInitial = Vector3.zero;
  private static string lastBuiltObjectTypeId = null;

  /// <summary>
  /// One shared empty list that the getters return. Anything added to it would show up in later
  /// calls.
  /// </summary>
  private static List<DEObject_Structure> _emptyList = new List<DEObject_Structure>();

  /// <summary>
  /// Sets only the state; the selection, the visuals and the position lists stay as they are.
  /// </summary>
  public static void ForceState (State s)
  {
    state = s;
  }

  /// <summary>
  /// Returns the live list, not a copy, and only while in Selected state.
  /// </summary>
  public static List<DEObject_Structure> GetSelectedStructures ()
  {
    if (state == State.Selected) {
      return _selectedStructures;
    }
    return _emptyList;
  }

  public static List<DEObject_Structure> GetMovingStructures () {
    if (_selectedStructures.Count > 0 && state == State.Moving) {
      return _selectedStructures;
    }
    return _emptyList;
  }

  /// <summary>
  /// Returns the list whatever the state, including while Moving or during a build.
  /// </summary>
  public static List<DEObject_Structure> GetSelectedOrMovingStructures () {
    return _selectedStructures;
  }

  public static void UnselectDeferred ()
  {
    deferredUnselect = true;
  }

  /// <summary>
  /// Calls Shutdown first so any selection and drag data left from a previous world is cleared
  /// before the new references are stored.
  /// </summary>
  public static void Init (DEGameState world, SendMessageFunc sendMessageFunc)
  {
    Shutdown();
    
    Input_StructureMovement.world = world;
    Input_StructureMovement.sendMessageFunc = sendMessageFunc;
  }

  public static void Shutdown ()
  {
    // Deselects before world is nulled so the old render objects get their visuals reset.
    SelectStructure(null);
    world = null;
    startMousePosition = Vector3.zero;
    startMouseWorldPosition = Vector2.zero;
    startStructurePositions.Clear();
    rollBackStructurePositions.Clear();
    state = State.Unselected;
    selectedTimer = 0f;
    sendMessageFunc = null;
    Update_BuildNext_isPressed = false;
  }

  /// <summary>
  /// Replaces the whole selection with at most one structure. buildStructure marks it as a new,
  /// unplaced structure and switches straight to Moving. When s is rejected or null, the old
  /// selection is cleared, and the state becomes Unselected because the list is then empty.
  /// </summary>
  public static void SelectStructure (DEObject_Structure s, bool buildStructure = false)
  {
    // Roads cannot be selected after they are created.
    if (s is DEObject_Road && ((s as DEObject_Road).ownerId >= 0)) {
      s = null;
    }
    if (s is DEObject_Trap && Game.currentScreenId == GameScreenId.Town_Visit) {
      s = null;
    }
    _buildSelectedStructure = buildStructure;
    canMoveCamera = false;
    // Every previously selected render object gets its arrows, selected flag and tint reset, and
    // its draw call position refreshed, so no highlight stays behind.
    if (_selectedStructures.Count > 0) {
      for (int i = 0; i < _selectedStructures.Count; ++i) {
        RenderObject r = _selectedStructures[i].renderObject;
        if (r != null) {
          r.EnableArrows(false);
          r.SetSelected(false);
          r.ApplyTintColor(Color.white);
          UIControl_DrawCall drawCall = r.GetDrawCall();
          if (drawCall != null) {
            drawCall.ForceUpdateGameObjectPosition();
          }
        }
      }
      _selectedStructures.Clear();
    }
    // A non-null s is selected without any state change unless building; callers such as Update
    // set Selected themselves.
    if (s != null) {
      _selectedStructures.Insert(0, s);
      selectedTimer = 0f;
      RenderObject r = s.renderObject;
      if (r != null) {
        // Some structures have custom select sounds.
        string customSelectSound = "ui_structure_selected_" + s.objectTypeId;
        if (AudioManager.FindInfo(customSelectSound) != null) {
          AudioManager.Play(customSelectSound);
        }
        else {
          AudioManager.Play("ui_structure_selected");
        }

        r.EnableArrows(true);
        r.SetSelected(true);
        if (r != null && !(s is DEObject_Road)) {
          r.AddHandler(new RenderObjectHandler_QuickScale());
        }
        // Structures that allow multiple builds use the arrow build-next flow in Update_BuildNext
        // instead of these build controls.
        if (_buildSelectedStructure && !s.allowBuildMultiple) {
          r.AddChild(new RenderObject_BuildControls(s));
        }
      }

      // A new structure starts in Moving so it follows the next drag, and any offset left from an
      // earlier drag is zeroed.
      if (_buildSelectedStructure) {
        state = State.Moving;
        cumulativeOffset = Vector2.zero;
      }

      // Both position lists are reset to the single entry for index 0, which keeps them aligned
      // with the one-item selection.
      startStructurePositions.Clear();
      startStructurePositions.Add(_selectedStructures[0].position2D);

      rollBackStructurePositions.Clear();
      rollBackStructurePositions.Add(_selectedStructures[0].position2D);
    }
    else {
      if (_selectedStructures.Count == 0) {
        state = State.Unselected;
      }
    }
  }

  /// <summary>
  /// Selects a group: only the first item gets arrows, and each item with a render object plays the
  /// select sound. The start positions are not filled here; StartMoving and RotateMultiple pad them
  /// to the list size before use.
  /// </summary>
  public static void SelectMany (List<DEObject_Structure> list)
  {
    SelectStructure(null);
    canMoveCamera = false;
    if (list.Count > 0) {
      for (int i = 0; i < list.Count; ++i) {
        DEObject_Structure s = list[i];
        _selectedStructures.Add(s);
        selectedTimer = 0f;
        RenderObject r = s.renderObject;
        if (r != null) {
          AudioManager.Play("ui_structure_selected");
          if (i == 0) {
            r.EnableArrows(true);
          }
          r.SetSelected(true);
          r.AddHandler(new RenderObjectHandler_QuickScale());
        }
      }
      state = State.Selected;
    }
    else {
      state = State.Unselected;
    }
  }

  /// <summary>
  /// Per-frame driver. Each branch tests input and may change state. It returns false on frames
  /// where this code selected a structure, handled build-next, started a drag or moved the
  /// structures, and true on most other paths, such as camera panning, a finished placement or an
  /// idle frame.
  /// </summary>
  public static bool Update ()
  {
    if (world == null || !UIGroupState.allowUserMapNavigation || !UIGroupState.allowUserObjectSelection) {
      return false;
    }

    // A deferred unselect uses up the whole frame, so no other input is handled until the next
    // call.
    if (deferredUnselect) {
      SelectStructure(null);
      deferredUnselect = false;
      return true;
    }

    UpdateSelectedRenderObjects();

    // roads need draw call updating every frame
    for (int i = 0; _selectedStructures != null && i < _selectedStructures.Count; ++i) {
      if (_selectedStructures[i] is DEObject_Road || _selectedStructures[i] is DEObject_Wall) {
        var renderObject = _selectedStructures[i].renderObject;
        if (renderObject != null) {
          renderObject.UpdateChildrenAndHandlers();
        }
      }
    }

    switch (state) {
      case State.Unselected:
        {
          // Any active UI interaction blocks map picking, so taps on UI elements do not select
          // structures behind them.
          if (Game.uiCurrentInteractionPriority > 0 || UIHandler_AnyInteraction.check) {
            break;
          }
          if (Update_SelectStructure()) {
            state = State.Selected;
            return false;
          }
          canMoveCamera = false;
        }
        break;
      case State.Selected:
        {
          if (Game.uiCurrentInteractionPriority > 0 || UIHandler_AnyInteraction.check) {
            break;
          }
          Update_Selected_TintColor();
          // Build-next is checked before reselection so a tap on an arrow next to the structure is
          // not taken as a tap on empty ground.
          if (Update_BuildNext()) {
            return false;
          }
          if (Update_SelectStructure()) {
            return false;
          }
          // Moving needs the message callback, because ending a move sends a message through it.
          if (sendMessageFunc != null && Update_Selected_StartMoving()) {
            state = State.Moving;
            return false;
          }
          canMoveCamera = false;
        }
        break;
      case State.Moving:
        {
          // Camera-pan mode set by Update_Moving_CheckIfCanMoveCamera. While the button is held
          // the frame goes to the camera. On release, a drag longer than 50 pixels (squared
          // against 2500) stays a pan; a shorter one falls through as a tap, which
          // Update_Moving_StopMoving can treat as a commit.
          if (canMoveCamera) {
            if (!Input.GetMouseButton(0)) {
              canMoveCamera = false;
              if ((Input.mousePosition - moveCameraInitial).sqrMagnitude > 50f * 50) {
                return true;
              }
            }
            else {
              return true;
            }
          }

          Update_Moving_TintColor();
          if (Update_BuildNext()) {
            return false;
          }
          // The release is handled before this frame's drag, so the structures are placed where
          // they were last shown.
          if (!UIHandler_AnyInteraction.check && Update_Moving_StopMoving()) {
            return true;
          }
          Update_Moving_ScrollCamera();
          if (Update_Moving_CheckIfCanMoveCamera()) {
            return true;
          }

          if (Input.GetMouseButtonDown(0)) {
            startMouseWorldPosition = Map.TouchPosToMap(Input.mousePosition);
          }
          // Each structure goes to its start position plus this drag's offset plus earlier drags,
          // then snaps to the grid. Example: start (10,10), a first drag of +2 on x leaves
          // cumulativeOffset (2,0); a second drag of +1 then gives (13,10) before alignment.
          if (Input.GetMouseButton(0)) {
            Vector2 mouseOffset = (Vector2)Map.TouchPosToMap(Input.mousePosition) - (Vector2)startMouseWorldPosition;
            Vector2 oldPosition = _selectedStructures[0].position2D;
            for (int i = 0; i < _selectedStructures.Count; ++i) {
              _selectedStructures[i].UpdateNavigationGrid(false);
              _selectedStructures[i].SetPosition(startStructurePositions[i] + mouseOffset + cumulativeOffset);
              _selectedStructures[i].AlignToGrid();
            }
            // The move sound plays only when the main structure actually changed tile after
            // alignment. Its outer bounds width picks the sound: 4 or more is large, over 2 is
            // medium, anything else is small.
            if (oldPosition != _selectedStructures[0].position2D) {
              if (_selectedStructures[0].outerBounds.size.x >= 4) {
                AudioManager.Play("ui_structure_move_large");
              }
              else if (_selectedStructures[0].outerBounds.size.x > 2) {
                AudioManager.Play("ui_structure_move_medium");
              }
              else {
                AudioManager.Play("ui_structure_move_small");
              }
            }

            for (int i = 0; i < _selectedStructures.Count; ++i) {
              if (_selectedStructures[i].renderObject != null) {
                _selectedStructures[i].renderObject.Reposition();
              }
            }
            return false;
          } 
          else {
            // On release the drag's map distance is added into cumulativeOffset; a release over UI
            // is not counted.
            if (Input.GetMouseButtonUp(0) && !UIHandler_AnyInteraction.check) {
              cumulativeOffset += Map.TouchPosToMap(Input.mousePosition) - startMouseWorldPosition;
            }
          }
        }
        break;
    }
    return true;
  }

  /// <summary>
  /// Latched between press and release so that a build-next release only counts when its press also
  /// started on a free arrow tile.
  /// </summary>
  private static bool Update_BuildNext_isPressed = false;

  /// <summary>
  /// Applies only when exactly one structure that allows multiple builds is selected on the town
  /// editor screen and more of it can be built. A press on a free neighbour tile in the left,
  /// right, up or down direction sets the latch. A release with the latch set tries to build there.
  /// The latch is cleared once the button is up or the pointer leaves all four arrow areas.
  /// </summary>
  private static bool Update_BuildNext ()
  {
    if (GetSelectedOrMovingStructures() == null || GetSelectedOrMovingStructures().Count != 1 || !GetSelectedOrMovingStructures()[0].allowBuildMultiple) {
      return false;
    }
    var structure = GetSelectedOrMovingStructures()[0];
    if (!(Game.currentScreen is GameScreen_Town_Editor) || !(Game.currentScreen as GameScreen_Town_Editor).CanBuildMoreOf(structure)) {
      return false;
    }

    Vector2 touchPos = Map.TouchPosToMap(Input.mousePosition);
    if (!Update_BuildNext_isPressed && Input.GetMouseButtonDown(0)) {
      Update_BuildNext_isPressed = CanBuildNextAtPosition(touchPos, structure, DEObject_Road.vLeft, 1.2f) ||
        CanBuildNextAtPosition(touchPos, structure, DEObject_Road.vRight, 1.2f) ||
        CanBuildNextAtPosition(touchPos, structure, DEObject_Road.vUp, 1.2f) ||
        CanBuildNextAtPosition(touchPos, structure, DEObject_Road.vDown, 1.2f);
      return Update_BuildNext_isPressed;
    }
    else if (Update_BuildNext_isPressed && Input.GetMouseButtonUp(0)) {
      if (TryBuildNext(touchPos, structure, DEObject_Road.vLeft, 1.2f)
        || TryBuildNext(touchPos, structure, DEObject_Road.vRight, 1.2f)
        || TryBuildNext(touchPos, structure, DEObject_Road.vUp, 1.2f)
        || TryBuildNext(touchPos, structure, DEObject_Road.vDown, 1.2f)) {
        return true;
      }
    }
    if ((!Input.GetMouseButton(0) || (!IsTouchPosWithinArrowArea(touchPos, structure, DEObject_Road.vLeft, 1.2f)
              && !IsTouchPosWithinArrowArea(touchPos, structure, DEObject_Road.vUp, 1.2f)
              && !IsTouchPosWithinArrowArea(touchPos, structure, DEObject_Road.vRight, 1.2f)
              && !IsTouchPosWithinArrowArea(touchPos, structure, DEObject_Road.vDown, 1.2f)))) {
      Update_BuildNext_isPressed = false;
    }

    return Update_BuildNext_isPressed;
  }

  /// <summary>
  /// The touch counts for direction offset when three things hold: it is not on the structure's own
  /// tile; its direction from the structure has a dot product of at least 0.7071 with offset, which
  /// for a unit offset means within 45 degrees; and it lies within touchDist of the neighbour spot
  /// (1.2 here, so a squared distance under 1.44), with that spot inside the buildable bounds.
  /// </summary>
  private static bool IsTouchPosWithinArrowArea (Vector2 touchPos, DEObject_Structure structure, Vector2 offset, float touchDist)
  {
    Vector2 adjustedTouchPos = touchPos;
    // The touch is snapped to the centre of its tile before the tile-index test, for example (3.8,
    // 7.1) becomes (3.5, 7.5).
    adjustedTouchPos.x = Mathf.Floor(touchPos.x) + 0.5f;
    adjustedTouchPos.y = Mathf.Floor(touchPos.y) + 0.5f;
    if (Map.PositionToTileIndex(adjustedTouchPos) == Map.PositionToTileIndex(structure.position2D)) { // ignore clicks that are on top of current structure
      return false;
    }
    if (Vector2.Dot((touchPos - structure.position2D).normalized, offset) < 0.7071f) {
      return false;
    }
    return (touchPos - (structure.position2D + offset)).sqrMagnitude < touchDist * touchDist && Map.IsWithinBuildableBounds(structure.position2D + offset);
  }

  /// <summary>
  /// Besides the arrow-area test, the neighbour spot must have no structure found within radius 1.
  /// </summary>
  private static bool CanBuildNextAtPosition (Vector2 touchPos, DEObject_Structure structure, Vector2 offset, float touchDist)
  {
    return IsTouchPosWithinArrowArea(touchPos, structure, offset, touchDist) &&
      structure.world.GetObjectsAtPosition<DEObject_Structure>(structure.position2D + offset, 1f) == null;
  }

  /// <summary>
  /// Takes the next stored instance of the same type and level from the city planner's quantity and
  /// places it in build mode where the current structure stands. It returns null when the quantity
  /// is missing or empty.
  /// </summary>
  private static DEObject_Structure BuildNextStructure_CityPlannerScreen (DEObject_Structure structure) {
    var planner = Game.GetScreen<GameScreen_Town_CityPlanner>();
    DEObjectQuantity quantity = planner.GetObjectQuantity(structure.objectTypeId, structure.level);
    if (quantity != null && quantity.Peek() != null) {
      var newStructure = quantity.GetAndRemoveNext().Instantiate() as DEObject_Structure;
      if (newStructure != null) {
        BuildStructureAtPosition(newStructure, structure.position2D);
        return newStructure;
      }
    }
    return null;
  }

  /// <summary>
  /// Returns true whenever the release is in the arrow area, even if nothing got built. The camera
  /// is moved by offset first so the view follows the new structure, and it is moved back if no new
  /// structure came out.
  /// </summary>
  private static bool TryBuildNext (Vector2 releaseTouchPos, DEObject_Structure structure, Vector2 offset, float touchDist)
  {
    bool build = IsTouchPosWithinArrowArea(releaseTouchPos, structure, offset, touchDist);
    if (build) {
      Map.SetCameraWorldPos(Map.GetCameraWorldPos() + offset);

      DEObject_Structure newStructure = null;
      
      // A structure still being placed is committed first. On the city planner screen the preview
      // returned by CommitBuild is shut down and replaced with one drawn from the planner's stock.
      if (buildSelectedStructure) {
        newStructure = CommitBuild(true);
        if (Game.currentScreenId == GameScreenId.Town_CityPlanner) {
          if (newStructure != null) {
            newStructure.Shutdown();
            SelectStructure(null);
            newStructure = null;
          }  
          newStructure = BuildNextStructure_CityPlannerScreen(structure);
        }
      }
      else {
        // A structure that is already placed gives its type to BuildNextObject, which reads
        // lastBuiltObjectTypeId.
        lastBuiltObjectTypeId = structure.objectTypeId;

        if (Game.currentScreenId == GameScreenId.Town_Home) {
          newStructure = BuildNextObject(structure.position2D);
        }
        else if (Game.currentScreenId == GameScreenId.Town_CityPlanner) {
          newStructure = BuildNextStructure_CityPlannerScreen(structure);
        }
      }
      if (newStructure != null) {
        newStructure.SetPosition(structure.position2D + offset);
      }

      // Rollback the camera.
      if (newStructure == null) {
        Map.SetCameraWorldPos(Map.GetCameraWorldPos() - offset);
      }
      
      return true;
    }
    return false;
  }

  private static void UpdateSelectedRenderObjects ()
  {
    for (int i = 0; _selectedStructures != null && i < _selectedStructures.Count; ++i) {
      if (_selectedStructures[i].renderObject != null) {
        _selectedStructures[i].renderObject.UpdateSelected();
      }
    }
  }

  /// <summary>
  /// Turns a selection of two or more by a quarter turn around the main structure. Outside Moving
  /// it first records the current positions as both the start and rollback positions and enters
  /// Moving, so CancelMoving can undo the turn.
  /// </summary>
  public static void RotateMultiple ()
  {
    if (_selectedStructures.Count < 2) {
      return;
    }

    if (state != State.Moving) {
      startStructurePositions = new List<Vector2>();
      rollBackStructurePositions = new List<Vector2>();
      while (startStructurePositions.Count < _selectedStructures.Count) {
        startStructurePositions.Add(Vector2.zero);
      }
      while (rollBackStructurePositions.Count < _selectedStructures.Count) {
        rollBackStructurePositions.Add(Vector2.zero);
      }
      for (int i = 0; i < _selectedStructures.Count; ++i) {
        startStructurePositions[i] = _selectedStructures[i].position2D;
        rollBackStructurePositions[i] = _selectedStructures[i].position2D;
      }
      state = State.Moving;
    }

    // Calculate focus point
    Vector2 focusPoint = Vector2.zero;
    for (int i = 0; i < _selectedStructures.Count; ++i) {
      focusPoint += _selectedStructures[i].position2D;
    }
    focusPoint = Map.AlignToMapTile(focusPoint / _selectedStructures.Count);
    
    DEObject_Structure mainStructure = _selectedStructures[0];
    // Each offset from the main structure keeps one axis and is turned: (0,2) becomes (-2,0),
    // (3,0) becomes (0,3), (-3,0) becomes (0,-3), and (0,-2) becomes (2,0). The main structure's
    // own offset is (0,0), so it stays put.
    for (int i = 0; i < _selectedStructures.Count; ++i) {
      Vector2 offset = _selectedStructures[i].position2D - mainStructure.position2D;
      if (offset.y > 0) { // R
        offset.x = -offset.y;
        offset.y = 0;
      }
      else if (offset.x > 0) { // B
        offset.y = offset.x;
        offset.x = 0;
      }
      else if (offset.x < 0) { // Y
        offset.y = offset.x;
        offset.x = 0;
      }
      else if (offset.y < 0) { // G
        offset.x = -offset.y;
        offset.y = 0;
      }
      offset += (Vector2)mainStructure.position2D;
      
      _selectedStructures[i].UpdateNavigationGrid(false);
      _selectedStructures[i].SetPosition(offset);
      _selectedStructures[i].UpdateNavigationGrid(true);
    }

    // Start positions are reset to the turned positions and cumulativeOffset is zeroed, so a later
    // drag starts from the turned layout.
    for (int i = 0; i < _selectedStructures.Count; ++i) {
      startStructurePositions[i] = _selectedStructures[i].position2D;

      // This loop uses each renderObject without a null check.
      _selectedStructures[i].renderObject.EnableArrows(false);
      if (i == 0) {
        _selectedStructures[i].renderObject.EnableArrows(true);
      }
      _selectedStructures[i].renderObject.SetSelected(true);
      
      if (_selectedStructures[i].renderObject != null && _selectedStructures[i].renderObject is RenderObject_Road) { 
        (_selectedStructures[i].renderObject as RenderObject_Road).MarkNeighboringSpritesAsNeedingUpdate(_selectedStructures[i].position2D);
      }
    }
    cumulativeOffset = Vector2.zero;

    // Clears the held-press frame count so a press already in progress does not start a drag right
    // after the turn.
    startedMovingState = 0;
  }

  /// <summary>
  /// Counts a release within 25 pixels of its press as a tap. It selects whatever is under the
  /// pointer, or clears the selection if nothing is there. It returns true only when something ends
  /// up selected.
  /// </summary>
  private static bool Update_SelectStructure ()
  {
    if (Input.GetMouseButtonDown(0)) {
      startMousePosition = Input.mousePosition;
    }
    if (Input.GetMouseButtonUp(0)) {
      if ((Input.mousePosition - startMousePosition).sqrMagnitude < 25f * 25f) {
        DEObject_Structure newSelectedObject = PickStructureAtScreenPosition(Input.mousePosition);
        SelectStructure(newSelectedObject);

        // unselect if nothing was found
        if (_selectedStructures.Count > 0) {
          return true;
        }
        else {
          state = State.Unselected;
          return false;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// Tries the tile under the pointer first and prefers any non-road there over a road. If nothing
  /// is found, or only a road with ownerId 0 or above, it then tests the sprite rectangles of the
  /// non-road structures whose UI position is within 600 UI units of the tap. The first hit in
  /// object index order wins.
  /// </summary>
  private static DEObject_Structure PickStructureAtScreenPosition (Vector2 screenPosition)
  {
    // The tile lookup reads Input.mousePosition, while the sprite test below uses screenPosition.
    Vector2 touchPos = Map.TouchPosToMap(Input.mousePosition);
    touchPos.x = Mathf.Floor(touchPos.x) + 0.5f;
    touchPos.y = Mathf.Floor(touchPos.y) + 0.5f;

    List<DEObject_Structure> structuresUnderCursor = world.GetObjectsAtPosition<DEObject_Structure>(touchPos, 1.0f);
    DEObject_Structure selectedStructure = structuresUnderCursor != null && structuresUnderCursor.Count > 0 ? structuresUnderCursor[0] : null;
    
    // roads have a lower priority
    for (int i = 0; structuresUnderCursor != null && i < structuresUnderCursor.Count; ++i) {
      if (structuresUnderCursor[i] != null && selectedStructure is DEObject_Road && !(structuresUnderCursor[i] is DEObject_Road)) {
        selectedStructure = structuresUnderCursor[i];
      }
    }

    // If it's none or a peasant road, there could be an object that should be higher priority.
    DEObject_Road selectedRoad = selectedStructure as DEObject_Road;
    if (selectedStructure == null || (selectedRoad != null && selectedRoad.ownerId >= 0)) {
      // Calculate the position we actually clicked on.
      Vector2 uiPos = Map.ScreenToUI(new Vector2(screenPosition.x, Screen.height - screenPosition.y));

      for (int i = 0; i < world.ObjectCount(); ++i) {
        DEObject_Structure structure = world.GetObjectByIndex(i) as DEObject_Structure;
        if (structure == null || structure.renderObject == null || structure is DEObject_Road) {
          continue;
        }
        Vector2 structureUiPos = Map.MapToUI(structure.position2D);
        float distance = (structureUiPos - uiPos).sqrMagnitude;
        const float threshold = 600f;
        if (distance >= threshold * threshold) {
          continue;
        }

        RenderObject_Structure ro = structure.renderObject as RenderObject_Structure;
        if (ro != null) {
          UIControl_DrawCall d = ro.GetDrawCall();
          if (d != null) {
            UIControl_Sprite sprite = d.FindControl<UIControl_Sprite>(true);
            if (sprite != null) {
              Vector2 buildingPos = Map.MapToUI(structure.position2D);
              // The sprite's combined rectangle is relative to the building, so the building's UI
              // position is added to place it on screen.
              Rect rectOfTouchPos = sprite.combinedDimensions;
              rectOfTouchPos.x += buildingPos.x;
              rectOfTouchPos.y += buildingPos.y;

              // Increase just the height for the tap area as there is always solid
              // black at the bottom of any given wall.
              if (structure is DEObject_Wall) {
                rectOfTouchPos.y -= 15;
                rectOfTouchPos.height += 15;
              }

              // Anti-air traps are never picked by this sprite test.
              if (structure is DEObject_Trap_AntiAir) {
                continue;
              }
              
              // Check if clicked on this item
              if (rectOfTouchPos.Contains(uiPos)) {
                selectedStructure = structure;
                break;
              }
            }
          }
        }
      }
    }

    return selectedStructure;
  }

  private static Vector3 Update_Selected_StartMoving_startMousePos = Vector3.zero;

  /// <summary>
  /// Pulses the selection brightness over one-second cycles: tint = 0.9 + (1 - |p - 0.5| / 0.5) *
  /// 0.2 with p = timer % 1. That gives 0.9 at p = 0, 1.0 at p = 0.25, 1.1 at p = 0.5, and then
  /// back down. It always returns true.
  /// </summary>
  private static bool Update_Selected_TintColor ()
  {
    if (_selectedStructures.Count > 0) {
      selectedTimer += Time.deltaTime;
      float prc = selectedTimer % 1f;
      float tint = 0.90f + (1f - Mathf.Abs(prc - 0.5f) / 0.5f) * 0.20f;
      for (int i = 0; i < _selectedStructures.Count; ++i) {
        if (_selectedStructures[i] != null && _selectedStructures[i].renderObject != null) {
          _selectedStructures[i].renderObject.ApplyTintColor(new Color(tint, tint, tint, 1f));
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Counts consecutive frames the button has been held since the press; 0 means no tracked press.
  /// </summary>
  private static int startedMovingState = 0;

  /// <summary>
  /// Starts a drag only when the main structure allows repositioning, the button has been held for
  /// at least 3 frames and the pointer has moved at least 10 pixels. For example, the press frame
  /// sets the count to 1, the next held frame to 2, and the third to 3, where the distance is
  /// checked. A release at any point resets the count.
  /// </summary>
  private static bool Update_Selected_StartMoving ()
  {
    if (_selectedStructures.Count > 0) {
      if (!_selectedStructures[0].spreadsheet.allowRepositioning) {
        return false;
      }
    }

    if (startedMovingState == 0) {
      if (Input.GetMouseButtonDown(0)) {
        startedMovingState++;
        Update_Selected_StartMoving_startMousePos = Input.mousePosition;
      }
      return false;
    }
    else {
      if (Input.GetMouseButton(0)) {
        startedMovingState++;
      }
      else {
        startedMovingState = 0;
      }
    }

    if (startedMovingState < 3) {
      return false;
    }

    if (Input.GetMouseButton(0) && _selectedStructures.Count > 0) {
      if ((Update_Selected_StartMoving_startMousePos - Input.mousePosition).sqrMagnitude < 10f * 10f) {
        return false;
      }
      return StartMoving();
    }
    else {
      startedMovingState = 0;
      return false;
    }
  }

  /// <summary>
  /// Pads both position lists to the selection size, then records every current position as the
  /// drag start and rollback point. The drag origin and cumulativeOffset are reset only when the
  /// pointer overlaps a structure's outer bounds grown by a 1.2 box, and the return value tells
  /// whether any structure overlapped.
  /// </summary>
  public static bool StartMoving ()
  {
    Vector2 mouseWorldPos = Map.TouchPosToMap(Input.mousePosition);
    
    while (startStructurePositions.Count < _selectedStructures.Count) {
      startStructurePositions.Add(Vector2.zero);
    }
    while (rollBackStructurePositions.Count < _selectedStructures.Count) {
      rollBackStructurePositions.Add(Vector2.zero);
    }
    
    bool foundAStructureUnderCursor = false;
    for (int i = 0; i < _selectedStructures.Count; ++i) {
      rollBackStructurePositions[i] = _selectedStructures[i].position2D;
      startStructurePositions[i] = _selectedStructures[i].position2D;
      
      if (_selectedStructures[i].outerBounds.Collide(new FShape_Rect(mouseWorldPos, Vector2.one * 1.2f))) {
        cumulativeOffset = Vector2.zero;
        startMouseWorldPosition = Map.TouchPosToMap(Input.mousePosition);
        
        foundAStructureUnderCursor = true;
      }
    }
    
    return foundAStructureUnderCursor;
  }

  /// <summary>
  /// While the button is held in the outer 15 percent of the screen on any side, the map scrolls.
  /// Vertical speed is scaled by 0.6923077. The speed multiplier grows 5 per second and caps at 4
  /// after 0.8 s, so the horizontal speed tops out at 400 units per second times deltaTime.
  /// </summary>
  private static void Update_Moving_ScrollCamera ()
  {
    // Drag the map when near edges of the screen.
    if (Input.GetMouseButton(0)) {
      Vector2 screenPos = Input.mousePosition;
      Vector2 dir = Vector2.zero;
      float nearScreenEdge = 0.15f;
      float speed = 100f;
      if (screenPos.x < Screen.width * nearScreenEdge) {
        dir.x = speed;
      }
      else if (screenPos.x > Screen.width - Screen.width * nearScreenEdge) {
        dir.x = -speed;
      }
      if (screenPos.y < Screen.height * nearScreenEdge) {
        dir.y = -speed;
      }
      else if (screenPos.y > Screen.height - Screen.height * nearScreenEdge) {
        dir.y = speed;
      }
      if (dir.sqrMagnitude > 0.01f) {
        dir.y *= 0.6923077f;
        scrollingTime += Time.deltaTime;
        dir *= Mathf.Min(scrollingTime * 5f, 4f);
        Map.Translate(dir * Time.deltaTime);
      }
      else {
        scrollingTime = 0;
      }
    }
  }

  /// <summary>
  /// A press that misses every selected structure's bounds (tested with a 1-unit box) enters
  /// camera-pan mode and records the screen position, so Update can later tell a pan from a tap.
  /// </summary>
  private static bool Update_Moving_CheckIfCanMoveCamera ()
  {
    if (_selectedStructures.Count > 0 && Input.GetMouseButtonDown(0)) { // only if clicked off of selection tile
      Vector2 mouseWorldPos = Map.TouchPosToMap(Input.mousePosition);
      for (int i = 0; i < _selectedStructures.Count; ++i) {
        if (_selectedStructures[i].outerBounds.Collide(new FShape_Rect(mouseWorldPos, Vector2.one))) {
          return false;
        }
      }
      canMoveCamera = true;
      moveCameraInitial = Input.mousePosition;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Places the single structure being built. A blocked spot plays the fail sound, shows a message,
  /// and cancels the build for multi-build types. Otherwise a "create" message with type, position
  /// and id goes out. Whether it succeeds or fails, the preview is shut down and the selection is
  /// cleared. With allowBuildNextObject set, a successful multi-build type returns a new preview
  /// next in line from BuildNextObject; otherwise the result is null.
  /// </summary>
  public static DEObject_Structure CommitBuild (bool allowBuildNextObject)
  {
    if (_selectedStructures.Count != 1) {
      DEDebug.LogError("Can only build one structure at a time.");
      return null;
    }
    
    DEObject_Structure structure = _selectedStructures[0];
    if (structure == null) {
      return null;
    }
    
    if (!structure.CanExistAtCurrentPosition()) {
      AudioManager.Play("ui_structure_cannot_place");
      UserMessages.ReportId("cannot_create_obstructed");
      
      if (structure != null && structure.allowBuildMultiple) {
        CancelBuild();
      }
      return null;
    }

    DEObjectData message = new DEObjectData();
    message.SetString("id", "create");
    message.SetString("objectTypeId", structure.objectTypeId);
    message.SetVector2("pos", structure.position2D);
    message.SetInt("objectId", structure.id);
    bool shouldBuildNext = false;
    
    Vector2 originalStructurePosition = structure.position2D;
    
    if (sendMessageFunc(message)) {
      AudioManager.Play("ui_structure_build");
      lastBuiltObjectTypeId = structure.objectTypeId;
      
      // A fresh instance of the type supplies allowBuildMultiple and the deployable-area check,
      // because the preview is shut down below.
      DEObject_Structure builtStructure = DEObjectFactory.Create<DEObject_Structure>(structure.objectTypeId);
      shouldBuildNext = builtStructure.allowBuildMultiple;
      DisplayDeployableArea(world, builtStructure);
    }
    else {
      AudioManager.Play("ui_structure_cannot_place");
    }
    
    structure.Shutdown();
    SelectStructure(null);
    
    if (allowBuildNextObject && shouldBuildNext) {
      return BuildNextObject(originalStructurePosition);
    }
    
    return null;
  }

  /// <summary>
  /// Picks the next tile from the last two build positions and continues in the same direction. For
  /// example, with previous (3,5) and last (4,5), x rose, so the next is (5,5). Equal positions
  /// fall to the last branch and go down one tile.
  /// </summary>
  public static DEObject_Structure BuildNextObject (Vector2 lastWallPosition)
  {
    wallPosition0 = wallPosition1;
    wallPosition1 = lastWallPosition;
    Vector2 pos = lastWallPosition;
    if (wallPosition0.x < wallPosition1.x) { // go forwards
      pos.x++;
    }
    else if (wallPosition0.x > wallPosition1.x) { // go backwards
      pos.x--;
    }
    else if (wallPosition0.y < wallPosition1.y) { // go up
      pos.y++;
    }
    else {// go down
      pos.y--;
    }
    return BuildStructureAtPosition(lastBuiltObjectTypeId, pos);
  }

  /// <summary>
  /// Only has an effect in build mode. On the city planner screen the unplaced structure is
  /// returned to its stock as a descriptor, and the structures bar is rebuilt when the stock was
  /// empty before. Every selected preview is then shut down and the selection cleared.
  /// </summary>
  public static void CancelBuild ()
  {
    DEObject_Structure newStructure = _selectedStructures != null && _selectedStructures.Count > 0 ? _selectedStructures[0] : null;

    // Revert back to the items pre-building state. This is mainly
    // useful for peasant houses.
    if (buildSelectedStructure && newStructure != null && Game.currentScreenId == GameScreenId.Town_CityPlanner) {
      DEObjectQuantity quantity = (Game.currentScreen as GameScreen_Town_CityPlanner).GetObjectQuantity(
        newStructure.objectTypeId, newStructure.level);
      if (quantity != null) {
        var descriptor = DEObjectDescriptor.FromObject(newStructure);
        if (quantity.Peek() == null) {
          quantity.Add(descriptor);
          (Game.currentScreen as GameScreen_Town_CityPlanner).RebuildStructuresBar();
        }
        else {
          quantity.Add(descriptor);
        }
      }
    }

    if (buildSelectedStructure && _selectedStructures.Count > 0) {
      for (int i = 0; i < _selectedStructures.Count; ++i) {
        _selectedStructures[i].Shutdown();
      }
      SelectStructure(null);
    }
  }

  /// <summary>
  /// Puts every structure back at its rollback position, refreshes road sprites around the restored
  /// spots, and clears the selection. Structures past the end of the rollback list are left where
  /// they are.
  /// </summary>
  public static void CancelMoving ()
  {
    if (GetMovingStructures() != null) {
      for (int i = 0; i < _selectedStructures.Count; ++i) {
        if (rollBackStructurePositions.Count > i) {
          _selectedStructures[i].UpdateNavigationGrid(false);
          _selectedStructures[i].SetPosition(rollBackStructurePositions[i]);
          _selectedStructures[i].UpdateNavigationGrid(true);
          _selectedStructures[i].renderObject.Reposition();
        }
      }
  
      for (int i = 0; i < _selectedStructures.Count; ++i) {
        if (_selectedStructures[i].renderObject != null && _selectedStructures[i].renderObject is RenderObject_Road) { 
          (_selectedStructures[i].renderObject as RenderObject_Road).MarkNeighboringSpritesAsNeedingUpdate(_selectedStructures[i].position2D);
        }
      }
      
      SelectStructure(null);
    }
  }

  public static void CancelStructureActions ()
  {
    CancelBuild();
    CancelMoving();
  }
  
  /// <summary>
  /// Acts on a release that lands outside every selected structure's 1-unit box. A new structure is
  /// committed. Otherwise, if any structure's spot is blocked, the move is cancelled; if all spots
  /// are free, one message goes out: "moveStructure" for one structure or "bulk_move" with indexed
  /// keys (objectId0, position0, ...) for several. A refused message rolls the move back.
  /// </summary>
  private static bool Update_Moving_StopMoving ()
  {
    if (Input.GetMouseButtonUp(0)) {
      Vector2 mouseCoordinatesOnMap = Map.TouchPosToMap(Input.mousePosition);
  
      bool isClickOutsideOfStructure = false;

      for (int i = 0; i < _selectedStructures.Count; ++i) {
        if (_selectedStructures[i].outerBounds.Collide(new FShape_Rect(mouseCoordinatesOnMap, Vector2.one))) {
          isClickOutsideOfStructure = true;
          break;
        }
      }
  
      if (!isClickOutsideOfStructure) {
        if (_buildSelectedStructure) {
          CommitBuild(false);
          return true;
        }
        else {
          for (int i = 0; i < _selectedStructures.Count; ++i) {
            if (!_selectedStructures[i].CanExistAtCurrentPosition()) {
              AudioManager.Play("ui_structure_cannot_place");
              if (!_buildSelectedStructure) {
                CancelMoving();
              }
              return true;
            }
          }

          DEObjectData message = new DEObjectData();
          
          if (_selectedStructures.Count == 1) {
            message.SetString("id", "moveStructure");
            message.SetInt("objectId", _selectedStructures[0].id);
            message.SetVector2("position", _selectedStructures[0].position2D);
          }
          else {
            message.SetString("id", "bulk_move");
            
            for (int i = 0; i < _selectedStructures.Count; ++i){
              message.SetInt("objectId" + i, _selectedStructures[i].id);
              message.SetVector2("position" + i, _selectedStructures[i].position2D);
            }
          }
          
          if (!sendMessageFunc(message)) {
            AudioManager.Play("ui_structure_cannot_place");
            CancelMoving();
          }
          else {
            // The effect and sound come from the outer bounds width: each threshold from 1 to 7
            // overrides the last. Width 2.5 gives the 2x2 effect, under 1 gives Small, and 7 or
            // more gives 7x7.
            for (int i = 0; i < _selectedStructures.Count; ++i) {
              string effectId = "Effects/PlaceBuilding_Small";
              string moveSoundId = "ui_movebuilding_small";
              if (_selectedStructures[i].outerBounds.size.x >= 1) {
                effectId = "Effects/PlaceBuilding_1x1";
                moveSoundId = "ui_movebuilding_1x1";
              }
              if (_selectedStructures[i].outerBounds.size.x >= 2) {
                effectId = "Effects/PlaceBuilding_2x2";
                moveSoundId = "ui_movebuilding_2x2";
              }
              if (_selectedStructures[i].outerBounds.size.x >= 3) {
                effectId = "Effects/PlaceBuilding_3x3";
                moveSoundId = "ui_movebuilding_3x3";
              }
              if (_selectedStructures[i].outerBounds.size.x >= 4) {
                effectId = "Effects/PlaceBuilding_4x4";
                moveSoundId = "ui_movebuilding_4x4";
              }
              if (_selectedStructures[i].outerBounds.size.x >= 5) {
                effectId = "Effects/PlaceBuilding_5x5";
                moveSoundId = "ui_movebuilding_5x5";
              }
              if (_selectedStructures[i].outerBounds.size.x >= 6) {
                effectId = "Effects/PlaceBuilding_6x6";
                moveSoundId = "ui_movebuilding_6x6";
              }
              if (_selectedStructures[i].outerBounds.size.x >= 7) {
                effectId = "Effects/PlaceBuilding_7x7";
                moveSoundId = "ui_movebuilding_7x7";
              }
              RenderObjectManager.CreatePrefabEffect(effectId, _selectedStructures[i].position2D, 1f, true);
              AudioManager.Play(moveSoundId, _selectedStructures[i]);
              
              if (_selectedStructures[i] is DEObject_Road && _selectedStructures[i].renderObject != null) { 
                (_selectedStructures[i].renderObject as RenderObject_Road).MarkNeighboringSpritesAsNeedingUpdate();
              }
            }
            DisplayDeployableArea(world, _selectedStructures != null && _selectedStructures.Count > 0 ? _selectedStructures[0] : null);
          }
      
          // The selection is cleared and the state set to Unselected whether the server accepted
          // or refused.
          SelectStructure(null);
          state = State.Unselected;
          return true;
        }
      }
    }
    return false;
  }
  
  /// <summary>
  /// Tints each structure red where it cannot stand and white where it can, and sets its draw
  /// call's local z to a fixed value every frame.
  /// </summary>
  private static void Update_Moving_TintColor ()
  {
    if (_selectedStructures.Count == 0) {
      return;
    }
    for (int i = 0; i < _selectedStructures.Count; ++i) {
      if (_selectedStructures[i].renderObject != null) {
        if (!_selectedStructures[i].CanExistAtCurrentPosition()) {
          _selectedStructures[i].renderObject.ApplyTintColor(new Color(1, 0.2f, 0.2f, 1));
        }
        else {
          _selectedStructures[i].renderObject.ApplyTintColor(Color.white);
        }

        var drawCall = _selectedStructures[i].renderObject.GetDrawCall();
        if (drawCall != null) {
          var pos = drawCall.GetGameObject().transform.localPosition;
          pos.z = 973.02f;
          drawCall.GetGameObject().transform.localPosition = pos;
        }
      }
    }
  }

  /// <summary>
  /// Creates a fresh structure of the type at level 1 with id -1 and passes it on to the overload
  /// below.
  /// </summary>
  public static DEObject_Structure BuildStructureAtPosition (string objectTypeId, Vector2 pos)
  {
    DEObject_Structure item = DEObjectFactory.Create<DEObject_Structure>(objectTypeId);
    if (item == null) {
      return null;
    }
    item.level = 1;
    item.id = -1;
    return BuildStructureAtPosition(item, pos);
  }

  /// <summary>
  /// Binds the structure to the current town screen's world at full hitpoints, creates its render
  /// object, and snaps it to the grid at pos. It is then selected in build mode, which also enters
  /// Moving.
  /// </summary>
  public static DEObject_Structure BuildStructureAtPosition (DEObject_Structure s, Vector2 pos)
  {
    if (s != null) {
      s.world = (Game.currentScreen as GameScreen_Town).world;
      s.SetHitpoints(s.CalcMaxHitPoints());
      
      s.CreateRenderObject();
      s.SetPosition(pos);
      s.AlignToGrid();
      SelectStructure(s, true);
      return s;
    }
    return null;
  }

  /// <summary>
  /// The last two positions handed to BuildNextObject, oldest first; their difference gives the
  /// build direction.
  /// </summary>
  private static Vector2 wallPosition0 = Vector2.zero;
  private static Vector2 wallPosition1 = Vector2.zero;
  
  /// <summary>
  /// Highlights the town's traps for a trap, and shows the deployable area for structures that
  /// cannot coexist with a connection. An existing "deployableArea" control is set up again and its
  /// timer renewed. Otherwise a new one is made with 55 percent alpha, shown for 3 seconds and
  /// added to the map root.
  /// </summary>
  private static void DisplayDeployableArea (DEGameState gameState, DEObject_Structure structure)
  {
    // If the structure is a trap; highlight other traps in the town.
    if (structure is DEObject_Trap) {
      RenderObject_Structure_Trap.HighlightTraps(gameState);
    }

    // If the item can't be built within the party hall radius, highlight the deployable area.
    if (structure != null && !structure.canCoExistWithConnection) {
      UIControl_DrawCall deployableArea = Map.mapRoot.FindControl<UIControl_DrawCall>("deployableArea", false);
      if (deployableArea != null) {
        UIControlHandler_DeployableArea d = deployableArea.FindHandler<UIControlHandler_DeployableArea>();
        d.Setup();
        d.RenewTimer();
      }
      else {
        deployableArea = UISystem.CreateControl<UIControl_DrawCall>("map1DrawCall");
        deployableArea.MakeInfoUnique().id = "deployableArea";
        UIControlHandler_DeployableArea d = new UIControlHandler_DeployableArea(gameState);
        d.color = new Color(1, 1, 1, 0.55f);
        d.shownTime = 3f;
        deployableArea.AddHandler(d);
        d.Setup();
        Map.mapRoot.Add(deployableArea);
      }
    }
  }

}
