/*
 * Draws a unit whose animation lives on the unit's own animPlayer, so the atlas, current frame and
 * flip are read straight from it, while the material and spot-shadow settings come from the unit's
 * spreadsheet. Update watches the move from alive to dead. On the first such frame it plays the
 * death sound, if one is set, and creates a shadow draw call. From then on, or whenever the unit
 * asks to fade out, it runs a fade that lowers the tint alpha to zero.
 */
using UnityEngine;
using Priralin;

public class RenderObject_SpriteAnim_Unit : RenderObject_SpriteAnim
{
    DEObject_Unit unit;
	int fadeOutFrames = 0;
	/// <summary>
	/// Starts true, so a unit that is created already dead never plays its death sound; it turns
	/// false only after an Update sees positive hit points.
	/// </summary>
	bool isDead = true;

    public RenderObject_SpriteAnim_Unit(DEObject_Unit obj) : base(obj)
    {
        unit = obj;

        if (obj.spreadsheet.displayHealthBar) {
            AddChild(new RenderObject_ProgressBar_Health(obj));
        }
		fadeOutFrames = 0;
    }

    protected override string atlasPath { 
        get {return this.objectAsUnit.animPlayer.data.atlasPath;}
    }

    protected override string materialPath { 
        get {return this.deObject.spreadsheet.materialPath;}
    }

    protected override bool showSpotShadow { 
        get {return this.deObject.spreadsheet.useSpotShadow;}
    }

    protected override float spotShadowSizePixels { 
        get {return this.deObject.spreadsheet.spotShadowSizePixels;}
    }


    protected override UISprite currentFrame
    {
        get {return this.objectAsUnit.animPlayer.GetCurrentFrame();}
    }

    protected override bool flipHorizontally
    {
        get {return this.objectAsUnit.animPlayer.flipHorizontally;}
    }

    protected override float scale
    {
        get {return unit != null ? unit.spriteScale : 1;}
    }

    private DEObject_Unit objectAsUnit {
        get {return this.deObject as DEObject_Unit;}
    }
    
    public override void Update()
    {
        base.Update();

		if (deObject.hitPoints > 0) {
			isDead = false;
		} else {
			if (!isDead && deObject.hitPoints <= 0) {
				isDead = true;
				string dieSound = deObject.spreadsheet.dieAudioId;
				// A dash or an empty id means the unit has no death sound.
				if (dieSound != "-" && dieSound.Length > 0) {
					AudioManager.Play(deObject.spreadsheet.dieAudioId, deObject);
				}
				CreateShadowDrawcall();
			}
		}

		if (this.isDead || this.unit.shouldFadeOut) {
			Update_FadeOut();
		}
    }

	void Update_FadeOut() {
		int fadeOutDuration = 100;
		if (deObject is DEObject_Vehicle) {
			fadeOutDuration = fadeOutDuration / 4;
		}
		// A requested fade jumps past the first half of the duration, during which a dying unit
		// otherwise stays fully opaque.
		if (unit.shouldFadeOut && fadeOutFrames < fadeOutDuration / 2) {
			fadeOutFrames = fadeOutDuration / 2;
		}

		fadeOutFrames++;
		if (fadeOutFrames > fadeOutDuration / 2) {
			// With a duration of 100, frame 75 gives t = 1 - (75 - 50) / 50 = 0.5 and frame 100
			// gives 0. Vehicles use 25, so their fade runs from frame 13 (t = 0.96) to frame 25 (t
			// = 0).
			float t = 1 - (fadeOutFrames - (fadeOutDuration / 2.0f)) / (fadeOutDuration / 2.0f);
			t = UnityEngine.Mathf.Clamp01(t);
			Color fadeColor = new Color(1, 1, 1, t);
			ApplyTintColor(fadeColor);
		}
	}
}
