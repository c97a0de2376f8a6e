/*
 * Plays frame-by-frame sprite animations from a SpriteAnimData, where each animation variant is
 * looked up by a base name plus a facing suffix such as "_ne". The SetAnim overloads turn a
 * direction into a Facing and then a suffix. When westward variants are missing, they may switch
 * on mirroring of the eastern ones. _SetAnim then swaps in the frame list and resets all playback
 * counters. Update is meant to be called once per tick: it fires a frame's audio on that frame's
 * first tick, counts ticks against the frame's duration, and applies "loop(...)" and
 * "random_next_frame" tags before advancing. The current facing also drives point mirroring and
 * offset rotation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priralin;

public partial class SpriteAnimPlayer {
  /// <summary>
  /// Shared by every player. ProcessAudioEvents uses it only when the instance's
  /// customPlayAudioClipFunc is null, and the returned int is ignored.
  /// </summary>
  public static Func<string, DEObject, int>  playAudioClipFunc = null;
  public              Func<string, DEObject, int>  customPlayAudioClipFunc;

  /// <summary>
  /// A value of -1 means the current frame's loop tag has not been parsed yet. Both loop fields are
  /// set together on the first visit to a loop-tagged frame and reset by _SetAnim.
  /// </summary>
  private int innerLoopTotal = -1;
  private int innerLoopToFrame = -1;
    
  public          SpriteAnimData          data                { get { return _data; } }
                                          
  public          bool                    isAnimLooping       { get { return _loopAnim; } }
  public          Facing                  currentAnimFacing   { get { return _currentAnimFacing; } }
  public          string                  currentAnimName     { get { return _currentAnimName; } }

  /// <summary>
  /// SetAnim can switch this on by itself when a westward variant is missing but the mirrored
  /// eastern one exists, and it then stays on for later calls.
  /// </summary>
  public          bool                    enableAnimFlipping = false;
  public          bool                    onlyPerpendicularFacings = false;

  /// <summary>
  /// True only for the three westward facings while mirroring is on, because those are drawn with
  /// the eastern frames.
  /// </summary>
  public          bool                    flipHorizontally {
                                            get {
                                              return   enableAnimFlipping &&
                                                      (   currentAnimFacing == Facing.West|| 
                                                          currentAnimFacing == Facing.NorthWest || 
                                                          currentAnimFacing == Facing.SouthWest 
                                                        );
                                            } 
                                          }

  /// <summary>
  /// Used when no animation is set or a frame's durationFrames is 0.
  /// </summary>
  public const    int                     defaultDurationFrames = 4;
                                          

  private         SpriteAnimData          _data = null;
  private         int                     currentFrame = 0;
  private         List<UISprite>          currentAnim = null;
  private         Facing                  _currentAnimFacing = Facing.None;
  private         string                  _currentAnimName = "";
  private         bool                    _loopAnim = false;

  private         int                     updateCount = 0;
  private         int                     innerLoopCount = 0;

  private DERandom          _random      = null;
  private DERandom          random       { get { if(_random == null) { _random = new DERandom(); } return _random; } }

  private SpriteAnimPlayer(SpriteAnimData data) {
    _data = data;
  }
  
  public bool SetAnim(string animName, Vector2 facingDirection) {
      return SetAnim(animName, facingDirection, true);
  }
  
  public bool SetAnim(string animName, Vector2 facingDirection, bool loop) {
    // A zero vector carries no facing, so the plain unsuffixed name is tried instead.
    if(facingDirection.sqrMagnitude > 0) {
      Facing animFacing = ComputeFacing(facingDirection);
      return SetAnim(animName, animFacing, loop);
    }
    return SetAnim(animName, loop);
  }

  public bool SetAnim(string animName, Facing animFacing, bool loop) {
    if(animName == null || animName.Length <= 0) { return false; }
    
    // Retrieve the animation with the requested name and facing.
    string suffix = animName + FacingToSuffix(animFacing);
    // Example: "walk" facing West with "walk_w" missing. Flipping is turned on, giving "walk_e".
    // If that is also missing, flipping is turned back off and "walk_w" is kept.
    if(!enableAnimFlipping) {
      if(animFacing == Facing.SouthWest || animFacing == Facing.West || animFacing == Facing.NorthWest) {
        if(_data.GetAnim(suffix) == null) { // Animation does not exist for this facing unless we enable flipping
          enableAnimFlipping = true;
          suffix = animName + FacingToSuffix(animFacing);
          if(_data.GetAnim(suffix) == null) {
            enableAnimFlipping = false;
          }
        }
      }
    }

    // _SetAnim returns false both when the variant is missing and when it is already playing with
    // the same facing and loop flag.
    if(_SetAnim(animName, suffix, animFacing, loop)) {
      return true;
    } else {
      // Fall back to base/shared animation.
      if(animFacing == Facing.North) {
        animFacing = Facing.NorthEast;
      } else if(animFacing == Facing.East) {
        animFacing = Facing.SouthEast;
      } else if(animFacing == Facing.South) {
        animFacing = Facing.SouthWest;
      } else if(animFacing == Facing.West) {
        animFacing = Facing.NorthWest;
      } else { 
        animFacing = Facing.None;
      }

      if(animFacing != Facing.None) {
        suffix = animName + FacingToSuffix(animFacing);
        if(_SetAnim(animName, suffix, animFacing, loop)) { return true; }
      }
  }

    return false;
  }

  public bool SetAnim(string animName) {
    // The name is used as-is with Facing.None, so no suffix is added.
    return _SetAnim(animName, animName, Facing.None, true);
  }

  public bool SetAnim(string animName, bool looping) {
    return _SetAnim(animName, animName, Facing.None, looping);
  }

  /// <summary>
  /// Returns true only when something changed. Resetting innerLoopTotal to -1 makes loop tags get
  /// parsed again for the new animation.
  /// </summary>
  private bool _SetAnim(string animName, string animNameWithSuffix, Facing animFacing, bool loop) {
    List<UISprite> anim = _data.GetAnim(animNameWithSuffix);
    if(anim != null) {
      if(        anim != currentAnim || 
          currentAnimFacing != animFacing || 
          isAnimLooping != loop
        )
      {
        currentFrame          = 0;
        updateCount           = 0;
        innerLoopCount        = 0;
        innerLoopTotal        = -1;
        innerLoopToFrame      = -1;
        currentAnim           = anim;
        _loopAnim             = loop;
        _currentAnimFacing    = animFacing;
        _currentAnimName      = animName;
        return true;
      }
    }
    return false;
  }

  public List<UISprite> GetAnim() {
    return currentAnim;
  }

  public bool HasAnim(string animName) {
    List<UISprite> anim = _data.GetAnim(animName);
    return anim != null;
  }
  
  /// <summary>
  /// Switches to the variant for the new direction while keeping the frame index, so a cycle
  /// continues in step. If the new variant has fewer frames, it logs a warning and restarts at
  /// frame 0.
  /// </summary>
  public void UpdateFacing(Vector2 direction) {
    Facing newFacing = ComputeFacing(direction);
    if(newFacing != currentAnimFacing) {
      int frame = currentFrame;
      if(SetAnim(currentAnimName, direction, _loopAnim)) {
        if(frame < GetCurrentAnimTotalFrames()) {
          SetFrameNumber(frame);
        } else {
          DEDebug.LogWarning(data.baseName + "." + currentAnimName + " has inconsistent frame counts.");
          currentFrame = 0;
        }
      }
    }
  }

  /// <summary>
  /// An index at or past the frame count is logged and ignored, leaving the current frame as it
  /// was.
  /// </summary>
  public void SetFrameNumber(int frameNumber) {
    if(GetCurrentAnimTotalFrames() > frameNumber) {
      currentFrame = frameNumber;
    } else {
      DEDebug.LogError("Invalid frame number: " + frameNumber);
    }
  }

  public void Update(DEObject owner) {
    int currentFrameDurationFrames = defaultDurationFrames;
    if(currentAnim != null) {
      // Assumes currentFrame is a valid index into currentAnim.
      currentFrameDurationFrames = currentAnim[currentFrame].durationFrames;
    }
    
    if(currentFrameDurationFrames == 0) { currentFrameDurationFrames = defaultDurationFrames; }

    // Runs before the increment, so audio fires only when updateCount is still 0, which is the
    // first tick of each frame.
    ProcessAudioEvents(owner);

    updateCount ++;

    // Example: durationFrames 4 makes updateCount go 1, 2, 3, 4, and the frame changes on the
    // fourth call.
    if(updateCount >= currentFrameDurationFrames) {
      updateCount = 0;

      // loop inner frames
      UISprite currentFrame = GetCurrentFrame();
      if(
          currentFrame != null && 
          currentFrame.tags != null && 
          currentFrame.tags.Length > 0
        ) 
      {
        // A tag such as "loop(2,3)" is parsed once into target frame 2 and total 3. Counts 1, 2
        // and 3 jump back to frame 2, and count 4 falls through to NextFrame. A field that fails
        // to parse becomes 0, so a total of 0 gives no jumps.
        if(currentFrame.tags.Contains("loop")) {
          if(innerLoopTotal == -1) {
            string tags = currentFrame.tags;
            int leftParen = tags.IndexOf('(');
            int rightParen = tags.IndexOf(')');
            string[] split = tags.Substring(leftParen + 1, rightParen - leftParen - 1).Split(new char[] {','});
            int.TryParse(split[0], out innerLoopToFrame);
            int.TryParse(split[1], out innerLoopTotal);
          }
          innerLoopCount ++;
          if(innerLoopCount <= innerLoopTotal) {
            SetFrameNumber(innerLoopToFrame);
            return;
          }
        }

        // Adds a random value to the index, takes the absolute value because the cast may go
        // negative, then wraps by the frame count. Example: frame 2, random 10, 5 frames gives 12
        // % 5 = 2. The index is set directly, and the loop count is not reset.
        if(currentFrame.tags.Contains("random_next_frame")) {
          int rndFrameNum = this.currentFrame + (int)random.nextUint;
          if(rndFrameNum < 0) { rndFrameNum = -rndFrameNum; }
          rndFrameNum %= GetCurrentAnimTotalFrames();
          this.currentFrame = rndFrameNum;
          return;
        }
      }

      // Handle moving to next frame
      NextFrame();
    }
  }

  private void ProcessAudioEvents(DEObject owner) {
    // Custom callback first, then the static one. If both are null, nothing is played.
    if(updateCount == 0) {
      UISprite currentFrame = GetCurrentFrame();

      if( currentFrame != null &&
          currentFrame.audioClipId != null && 
          currentFrame.audioClipId.Length > 0 
        )
      {
        if(customPlayAudioClipFunc != null) {
          customPlayAudioClipFunc(currentFrame.audioClipId, owner);
        } else if(playAudioClipFunc != null) {
          playAudioClipFunc(currentFrame.audioClipId, owner);
        }
      }
    }
  }

  /// <summary>
  /// A non-looping animation stops on its last frame, so isInLastFrame stays true. Wrapping to 0
  /// also clears innerLoopCount so loop tags run again on the next pass.
  /// </summary>
  public void NextFrame() {
    if(currentAnim != null) {
      int animDataSize = currentAnim.Count;
      if(currentFrame + 1 < animDataSize) {
        currentFrame ++;
      } else if(_loopAnim) {
        currentFrame = 0; // Loop animation
        innerLoopCount = 0; // Reset inner loop count
      }
    }
  }

  public void PreviousFrame() {
    if(currentAnim != null) {
      // Wraps to the last frame whether or not the animation loops.
      currentFrame --;

      if(currentFrame < 0) {
        currentFrame = currentAnim.Count-1;
      }
    }
  }

  public bool isInLastFrame {
    get {
      if(currentAnim != null) {
        int animDataSize = currentAnim.Count;
        return currentFrame == animDataSize-1;
      }
      return false;
    }
  }

  public int GetCurrentFrameNumber() {
    return currentFrame;
  }
  
  public int GetCurrentAnimTotalFrames() {
    if(currentAnim != null) {
      return currentAnim.Count;
    }
    return 0;
  }
  
  public UISprite GetCurrentAnimFrameByIndex(int index) {
    // Returns null when no animation is set or the index is at or past the end.
    if(currentAnim != null && index < currentAnim.Count) {
      return currentAnim[index];
    }
    return null;
  }

  public UISprite  GetCurrentFrame() {
    if(currentAnim != null && currentFrame < currentAnim.Count) {
      return currentAnim[currentFrame];
    }
    return null;
  }

  /// <summary>
  /// Returns null when the named animation data cannot be obtained, and otherwise wraps the shared
  /// cached data.
  /// </summary>
  public static SpriteAnimPlayer Create(string atlasPath, string baseName) {
    SpriteAnimData data = SpriteAnimData.GetCached(atlasPath, baseName);
    if(data != null) {
      return new SpriteAnimPlayer(data);
    }
    return null;
  }

  // Not recommended for loading many frames. Very slow.
  public static SpriteAnimPlayer CreateUncached(UITextureAtlas atlas, string baseName) { 
    SpriteAnimData data = SpriteAnimData.CreateUncached(atlas, baseName);
    if(data != null) {
      return new SpriteAnimPlayer(data);
    }
    return null;
  }
  
  public Facing ComputeFacing(Vector2 direction) {
    // Near-zero vectors give Facing.None, which SetAnim treats as having no suffixed variant.
    if(direction.sqrMagnitude < 0.0000001f) { return Facing.None; }

    // Atan2 gives degrees in (-180, 180], and the steps below bring the value into [0, 360).
    float angle = (float)(Math.Atan2(direction.y, direction.x) * (180.0f / Math.PI));
    // http://stackoverflow.com/questions/2021176/how-can-i-normalize-this-angle-in-c
    while (angle > 360) { angle -= 360; }
    while (angle < -360) { angle += 360; }
    if(angle < 0) { angle = 360 + angle; }

    // assume angles rotate clockwise in screen space
    // right
    if(!onlyPerpendicularFacings) {
      // The sectors are 45 degrees wide and centred on multiples of 45, with +x mapped to
      // NorthEast and each step of 45 degrees moving one facing on. Example: (1,1) gives 45
      // degrees, which is East, and (0,1) gives 90 degrees, which is SouthEast.
      if(angle <= 22.5f || angle >= 337.5f) { return Facing.NorthEast; }
      if(angle > 22.5f && angle <= 67.5f) { return Facing.East; }
      if(angle > 67.5f && angle <= 112.5f) { return Facing.SouthEast; }
      if(angle > 112.5f && angle <= 157.5f) { return Facing.South; }
      if(angle > 157.5f && angle <= 202.5f) { return Facing.SouthWest; }
      if(angle > 202.5f && angle <= 247.5f) { return Facing.West; }
      if(angle > 247.5f && angle <= 292.5f) { return Facing.NorthWest; }
      if(angle > 292.5f && angle <= 337.5f) { return Facing.North; }
    } else {
      // 90-degree sectors that yield only the four diagonal facings.
      if(angle <= 45f || angle >= 315f) { return Facing.NorthEast; }
      if(angle > 45f && angle <= 135f) { return Facing.SouthEast; }
      if(angle > 135f && angle <= 225f) { return Facing.SouthWest; }
      if(angle > 225f && angle <= 315.5f) { return Facing.NorthWest; }
    }
    return Facing.None;
  }

  /// <summary>
  /// With flipping on, westward facings reuse the eastern suffix of the mirrored side. None and any
  /// unlisted facing give "_se".
  /// </summary>
  public string FacingToSuffix(Facing f) {
    string suffix = null;
    switch(f) {
      case Facing.North: {
        suffix = "_n";
        break;
      }
      case Facing.South: {
        suffix = "_s";
        break;
      }
      case Facing.NorthEast: {
        suffix = "_ne";
        break;
      }
      case Facing.East: {
        suffix = "_e";
        break;
      }
      case Facing.SouthEast: {
        suffix = "_se";
        break;
      }
      case Facing.SouthWest: {
        suffix = enableAnimFlipping ? "_se" : "_sw";
        break;
      }
      case Facing.West: {
        suffix = enableAnimFlipping ? "_e" : "_w";
        break;
      }
      case Facing.NorthWest: {
        suffix = enableAnimFlipping ? "_ne" : "_nw";
        break;
      }
      default: {
        suffix = "_se";
        break;
      }
    }
    return suffix;
  }
  
  public string ComputeFacingSuffix(Vector2 direction) {
    return FacingToSuffix(ComputeFacing(direction));
  }

  /// <summary>
  /// Returns false and leaves outPoint untouched when there is no current frame, no geometry or no
  /// point with that id.
  /// </summary>
  public bool Get3DPointFromCurrentFrame(string id, ref Vector3 outPoint) {
    UISprite currentFrame = GetCurrentFrame();
    if(currentFrame != null && currentFrame.geometryData != null && currentFrame.geometryData.pointCount > 0) {
      UISprite3DPoint point = currentFrame.geometryData.GetPointById(id);
      if(point != null) {
        outPoint = point.Get();
        // Mirrored frames reflect the point across the line y = -x, so (a, b) becomes (-b, -a).
        if(flipHorizontally) {
          float tempX = outPoint.x;
          float tempY = outPoint.y;
          outPoint.x = -tempY;
          outPoint.y = -tempX;
        }
        return true;
      }
    }
    return false;
  }
  
  public bool RotateByFacing(ref Vector3 offset) {
    return RotateByFacing(currentAnimFacing, ref offset);
  }

  public bool RotateByFacing(ref Vector2 offset) {
    return RotateByFacing(currentAnimFacing, ref offset);
  }

  /// <summary>
  /// Only x and y are rotated and z is kept. On failure the offset is left unchanged.
  /// </summary>
  public bool RotateByFacing(Facing facing, ref Vector3 offset) {
    Vector2 xy = new Vector2(offset.x, offset.y);
    if(!RotateByFacing(facing, ref xy)) { return false; }
    offset.x = xy.x;
    offset.y = xy.y;
    return true;
  }

  public bool RotateByFacing(Facing facing, ref Vector2 offset) {
    float angle;
    if(FacingToAngle(facing, out angle)) {
      offset = DEMath.RotateByDegrees(offset, angle);
      return true;
    } 
    return false;
  }

  public bool FacingToAngle(out float degrees) {
    return FacingToAngle(currentAnimFacing, out degrees);
  }

  /// <summary>
  /// Uses the same layout as ComputeFacing: NorthEast is 0 degrees and each facing adds 45.
  /// Facing.None logs an error and yields 0 with false.
  /// </summary>
  public static bool FacingToAngle(Facing facing, out float degrees) {
    switch(facing) {
      case Facing.NorthEast: {
        degrees = 0.0f;
        break;
      }
      case Facing.East: {
        degrees = 45.0f;
        break;
      }
      case Facing.SouthEast: {
        degrees = 90.0f;
        break;
      }
      case Facing.South: {
        degrees = 135.0f;
        break;
      }
      case Facing.SouthWest: {
        degrees = 180.0f;
        break;
      }
      case Facing.West: {
        degrees = 225.0f;
        break;
      }
      case Facing.NorthWest: {
        degrees = 270.0f;
        break;
      }
      case Facing.North: {
        degrees = 315.0f;
        break;
      }
      default: {
        DEDebug.LogError("Unable to compute angle for facing: " + facing);
        degrees = 0;
        return false;
      }
    }
    return true;
  }
  
};
