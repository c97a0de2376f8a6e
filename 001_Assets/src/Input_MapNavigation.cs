/*
 * Turns each frame's mouse, scroll-wheel and touch input into map zoom and pan, applied through
 * Map.zoom and Map.Translate. Update is meant to run once per frame: it tracks screen size,
 * returns early while navigation is switched off or the UI holds the input, and reads mobile or
 * desktop input by platform. The pan then goes through a tolerance filter and a smoothing buffer
 * before it is applied, and zoom is pulled back from the top of its range at the end. Every value
 * that must survive between frames sits in a static field, and ResetVariables sets most of them
 * back to their starting values.
 */
using Priralin;
using System.Linq;
using System.Runtime.CompilerServices;

using UnityEngine;


public static class Input_MapNavigation {
    // switch controls on/off for debugging
    public static bool enabled = true;

    /// <summary>
    /// Touch count seen on the previous frame by GetPositionChange_Mobile, so that frame-to-frame
    /// deltas are only used while the finger count stays the same.
    /// </summary>
    private static int prevTouchCount = 0;

    private static Vector2 lastTranslation = Vector2.zero; // translation of last frame in current gesture
    
    /// <summary>
    /// Last recorded screen size; -1 means nothing has been recorded yet.
    /// </summary>
    private static int _x = -1;
    private static int _y = -1;
    
	/// <summary>
	/// Pan that has been received but not yet applied; SmoothenTranslation releases 30% of it each
	/// frame.
	/// </summary>
	private static Vector2 translationLeftToDeliver = Vector2.zero;






    /// <summary>
    /// translationLeftToDeliver and enabled are not touched here, so pan still buffered in
    /// translationLeftToDeliver keeps draining on later frames.
    /// </summary>
    public static void ResetVariables(){
        lastTranslation = Vector2.zero;
        _x = -1;
        _y = -1;

        tolerance_Cumulative = Vector2.zero;
        tolerance_ExceededTotal = false;
        prevTouchCountZoom = 0;
        prevPos0 = Vector2.zero;
        prevPos1 = Vector2.zero;

        prevTouchCount = 0;
        lastTouchPos = Vector2.zero;
        wasDown = false;

        tWasDown = false;
        tLastTouchPos = Vector2.zero;
    }




    private static void UpdateChangedDimension(){
        // The first call only records the size, so zoom is not reapplied on the first frame.
        if (_x == -1){
            _x = Screen.width;
            _y = Screen.height;
        }

        if (_x != Screen.width || _y != Screen.height){
			Map.zoom = Map.zoom; // enforces map center to be as if zooming with x/y being the center, when screen size changes
            _x = Screen.width;
            _y = Screen.height;
        }
    }
    
    public static void Update() {
        UpdateChangedDimension();

        if (!enabled)
            return;
        
		if (!UIGroupState.allowUserMapNavigation)
			return;
        // prevent map changing while clicking on UI elements
        if (Game.uiCurrentInteractionPriority > 0)
            return;
        // if a UITextTyper.UIHandler_TextTyper is active
        if (UIHandler_AnyInteraction.check)
            return;
        
        
        float zoomChange = 0;
        Vector2 positionChange = Vector2.zero;
        // On any other platform both changes stay zero and an error is logged every frame, but the
        // steps below still run, so buffered pan and momentum keep playing out.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WSAPlayerARM) {
            // Android / iPhone / Windows Store ARM
            zoomChange = GetZoomChange_Mobile();
            positionChange = GetPositionChange_Mobile();
        }
        else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WSAPlayerX64 || Application.platform == RuntimePlatform.WSAPlayerX86) {
            // Editor and desktop platforms
            zoomChange = GetZoomChange_Editor();
            positionChange = GetPositionChange_Editor();
        }
        else {
            Debug.LogError("Unsupported platform.");
        }

        // change translation from the tolerance perspective before multiplying with the zoom level
        positionChange = ComputeTranslationWithTolerance(positionChange);

        // handle zoom afterwards
        if (Mathf.Abs(zoomChange) > 0.001f){
            Map.zoom += zoomChange;
        }

        // adjust translation according to the generated zoom effect/change
        positionChange = SmoothenTranslation(positionChange);
        // Momentum keeps whichever of the stored glide and this frame's delivered pan is longer,
        // compared by squared length, so a fast flick carries on after release.
        if (lastTranslation.sqrMagnitude < positionChange.sqrMagnitude){
            lastTranslation = positionChange;
        }
        // prevent small movements only?
        if (lastTranslation.sqrMagnitude > 0.001f){
            // While the left button is held, the map follows the live delta; otherwise it glides
            // on momentum, which shrinks to 91% each frame (10, 9.1, 8.28, ...) until its squared
            // length drops to 0.001 or less.
            if (Input.GetMouseButton(0))
                Map.Translate(positionChange);
            else
                Map.Translate(lastTranslation);
        }

        // apply slowing of movement after a change
        lastTranslation *= 0.91f;
        
        UpdateZoomReturn();
    }
    
    /// <summary>
    /// A single delta of 10 comes out as 3, then 2.1, then 1.47 and so on; the parts add up to 10,
    /// so the full movement arrives, spread over later frames.
    /// </summary>
    private static Vector2 SmoothenTranslation(Vector2 delta){
        translationLeftToDeliver += delta;
        
        Vector2 deliver = translationLeftToDeliver * 0.3f;
        translationLeftToDeliver *= 0.7f;
        
        return deliver;
    }





    private static Vector2 tolerance_Cumulative = Vector2.zero;
    private static bool tolerance_ExceededTotal = false;
    /// <summary>
    /// The cumulative offset and the exceeded flag are passed by ref, so the shared routine keeps
    /// its state in these fields across frames.
    /// </summary>
    private static Vector2 ComputeTranslationWithTolerance(Vector2 delta){
        return Priralin.UIControl_ScrollPane.ComputeTranslationWithTolerance(delta, ref tolerance_Cumulative, ref tolerance_ExceededTotal);
    }


    
    
    
    public static void UpdateZoomReturn() {
        // The easing runs only when fewer than two touches are down and the two mouse buttons are
        // not both held. Each frame it multiplies zoom by 0.95 + 0.0475 = 0.9975; with maxZoom 10,
        // zoom 10 becomes 9.975 and keeps shrinking until it is 9.5 or less.
        if (Input.touchCount < 2 && (!Input.GetMouseButton(0) || !Input.GetMouseButton(1))) {
            if (Map.zoom > Map.maxZoom * 0.95f) {
                Map.zoom = (Map.zoom * 0.95f) + (Map.zoom * 0.05f * 0.95f);
            }
        }
        // The lower bound is enforced on every frame, whatever input is active.
        if (Map.zoom < Map.minZoom) {
            Map.zoom = Map.minZoom;
        }
    }
    
    private static int prevTouchCountZoom = 0;
    private static Vector2 prevPos0 = Vector2.zero;
    private static Vector2 prevPos1 = Vector2.zero;
    private static float GetZoomChange_Mobile(){
        // ignore first frame after touch number change
        if (prevTouchCountZoom != Input.touchCount) {
            prevTouchCountZoom = Input.touchCount;
            
            if (Input.touchCount == 2) {
                prevPos0 = Input.touches[0].position;
                prevPos1 = Input.touches[1].position;
            }
            return 0;
        }
        
        if (Input.touchCount == 2) {
            float currDist = (Input.touches[0].position - Input.touches[1].position).magnitude;
            float prevDist = (prevPos0 - prevPos1).magnitude;
            float delta = currDist - prevDist;
            
            prevPos0 = Input.touches[0].position;
            prevPos1 = Input.touches[1].position;

            // Change in finger distance, in pixels, divided by 700: fingers that move from 300 to
            // 370 apart give 70 / 700 = 0.1.
            return delta / 700f;
        }
        return 0;
    }
    
    private static Vector2 GetPositionChange_Mobile(){
        // With two or more fingers, the deltas are averaged and y is flipped: deltas (4,2) and
        // (6,4) give (5,3), which becomes (5,-3).
        if (Input.touchCount >= 2){
            prevTouchCount = Input.touchCount;
            
            Vector2 positionChange = Vector2.zero;
            for (int i = 0; i < Input.touches.Length; i++) {
                positionChange += Input.touches[i].deltaPosition;
            }
            positionChange *= (1f / Input.touchCount);
            positionChange.y = -positionChange.y;
            return positionChange;
        }


        // for android and windows store ARM projects
        // only follow the press position if there was already one finger on the map in the previous frame
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WSAPlayerARM){
            // A single finger on these platforms is read through the mouse path, and only when one
            // finger was also down on the previous frame. In every other case the mouse path is
            // re-seeded so that its next read starts from the current position.
            if (Input.touchCount == 1 && prevTouchCount == 1){
                return GetPositionChange_Editor();
            }

            prevTouchCount = Input.touchCount;
            tLastTouchPos = Input.mousePosition;
            tWasDown = false;
            return Vector2.zero;
        }
        
        

        // for iphone projects
        if (prevTouchCount != Input.touchCount){
            prevTouchCount = Input.touchCount;
            return Vector2.zero;
        }

        if (Input.touchCount == 1) {
            Vector2 positionChange = Input.touches[0].deltaPosition;
            positionChange.y = -positionChange.y;
            return positionChange;
        }
        return Vector2.zero;
    }





    private static Vector2 lastTouchPos = Vector2.zero;
    private static bool wasDown = false;
    private static float GetZoomChange_Editor() {
        float zoomChange = 0;

        // Dragging with both buttons held zooms by vertical movement, one zoom unit per 300
        // pixels, while wasDown marks the frame on which the press began.
        bool isDown = Input.GetMouseButton(0) && Input.GetMouseButton(1);
        
        // touch down
        if (!wasDown && isDown){
            lastTouchPos = Input.mousePosition;
        }
        
        // move while down?
        if (isDown) {
            zoomChange = (Input.mousePosition.y - lastTouchPos.y) / 300f;
            lastTouchPos = Input.mousePosition;
            wasDown = true;
        }
        else { // move while not down?
            wasDown = false;
        }
        
        float delta = Input.GetAxis("Mouse ScrollWheel");
        // A scroll-wheel reading, times 0.5, replaces the drag value, but only while the pointer
        // is strictly inside the screen.
        if (delta != 0){
            Vector2 mouse = Input.mousePosition;
            if (mouse.x > 0 && mouse.x < Screen.width && mouse.y > 0 && mouse.y < Screen.height) {
                zoomChange = delta * 0.5f;
            }
        }

        return zoomChange;
    }

    private static bool tWasDown = false;
    private static Vector2 tLastTouchPos = Vector2.zero;
    private static Vector2 GetPositionChange_Editor() {
        Vector2 positionChange = Vector2.zero;

        // Only the left button without the right one pans, so this does not clash with the
        // two-button zoom drag.
        bool isDown = Input.GetMouseButton(0) && !Input.GetMouseButton(1);
        
        // touch down
        if (!tWasDown && isDown){
            tLastTouchPos = Input.mousePosition;
        }
        
        // move while down?
        if (isDown) {
            Vector2 prev = tLastTouchPos;
            Vector2 curr = Input.mousePosition;
            Vector2 delta = curr - prev;
            // Screen y points up, so it is flipped here, in the same way as in the touch paths.
            delta.y = -delta.y;
            
            positionChange = delta;
            
            tLastTouchPos = Input.mousePosition;
            tWasDown = true;
        }
        else { // move while not down?
            tWasDown = false;
        }
        return positionChange;
    }
}
