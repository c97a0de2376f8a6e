/*
 * Animates the map camera's zoom and position from their values at the moment the step first runs
 * to the targets over animationTime seconds, counted as fixed 1/60 s ticks per Update. Subclasses
 * overwrite targetPos before calling the base Update so the camera can chase a moving point.
 */
using UnityEngine;

public class IE_Camera :IntroEvent
{
    private bool sInterpolate = true;
    private float initialZoom;
    private float targetZoom;
    private Vector2 initialPos;

    protected Vector2 targetPos;
    private float animationTime;
    private float currentTime = 0.0f;
    private bool initialised = false;
    private bool allowCameraBreak = false;
    /// <summary>
    /// Zero or below means there is no midway zoom peak.
    /// </summary>
    private float cameraHighPoint = -1;
   
    public IE_Camera(float targetZoom, Vector2 targetPos, float animationTime, bool sInterpolate=true, bool allowCameraBreak=false){
        this.targetPos = targetPos;
        this.targetZoom = targetZoom;
        this.animationTime = animationTime;
        this.sInterpolate = sInterpolate;
        this.allowCameraBreak = allowCameraBreak;
    }
    
    public IE_Camera(float targetZoom, Vector2 targetPos, float animationTime, float cameraHighPoint, bool sInterpolate=true, bool allowCameraBreak=false){
        this.targetPos = targetPos;
        this.targetZoom = targetZoom;
        this.animationTime = animationTime;
        this.cameraHighPoint = cameraHighPoint;
        this.sInterpolate = sInterpolate;
        this.allowCameraBreak = allowCameraBreak;
    }
    
    public override bool Update() {
        // Start values are read on the first Update rather than at construction, so the move
        // begins from wherever the camera is at that point.
        if (!initialised) {
            initialZoom = Map.zoomToTiles;
            initialPos = Map.GetCameraWorldPos();
            currentTime = 0;
            initialised = true;
        }
        currentTime += 0.016666668f;
        float interp = Mathf.Min(1.0f, currentTime / animationTime);
        
        // With a peak, zoom eases to cameraHighPoint over the first half of the time and to
        // targetZoom over the second half, each half rescaled to 0..1; for example, interp 0.75 is
        // 0.5 of the way into the second leg.
        if (cameraHighPoint > 0) {
            if (interp < 0.5f) {
                Map.zoomToTiles = DEMath.SInterpolate(initialZoom, cameraHighPoint, interp * 2.0f);
            }
            else {
                Map.zoomToTiles = DEMath.SInterpolate(cameraHighPoint, targetZoom, (interp - 0.5f) * 2.0f);
            }        
        }
        else if (sInterpolate) {
            Map.zoomToTiles = DEMath.SInterpolate(initialZoom, targetZoom, interp);
        }
        else {
            // Cubing interp gives an accelerating move: halfway through the time covers only 12.5%
            // of the distance.
            Map.zoomToTiles = DEMath.Interpolate(initialZoom, targetZoom, interp * interp * interp);
        }
        if (sInterpolate) {
            Map.SetCameraWorldPos(DEMath.SInterpolate(initialPos, targetPos, interp));
        }
        else {
            Map.SetCameraWorldPos(DEMath.Interpolate(initialPos, targetPos, interp * interp * interp));    
        }
        // Also ends early while the primary mouse button is held or any touch is active, if
        // allowCameraBreak is set.
        return (currentTime > animationTime) || (allowCameraBreak && (Input.GetMouseButton(0) || Input.touchCount > 0));
    }
}
