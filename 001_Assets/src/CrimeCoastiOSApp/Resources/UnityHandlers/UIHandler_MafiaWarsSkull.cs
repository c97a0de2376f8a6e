/*
 * On its only update, adds a looping blended sprite animator to the owning draw call's object. The
 * animator plays the 16-frame "flames" clip over 0.65 s on a linear curve, mirrored when the
 * metadata contains "flip". The renderer colour is then set to white and the method returns false.
 */
using System;
using System.Linq;
using UnityEngine;
using Priralin;

public class UIHandler_MafiaWarsSkull : UIControlHandler
{
    public UIHandler_MafiaWarsSkull()
	{
	}
	
    public override bool  Update()
	{
		var drawCall = (owner as UIControl_DrawCall);
		
		var go = drawCall.GetGameObject();
		
		var spriteFX = go.AddComponent<ParticleSystemBlendedSpriteAnimator>();

		spriteFX.animationName = "flames";
        spriteFX.curve = AnimationCurve.Linear(0, 0, 1, 1);
        spriteFX.totalTime = 0.65f;
        spriteFX.totalFrames = 16f;
        spriteFX.loopAnimation = true;
        spriteFX.atlas = Resources.Load("Atlases/mafiaWarsAtlas") as TextAsset;
        spriteFX.blendFrames = true;
        spriteFX.flipHorizontally = ((owner.info.metadata != null) && (owner.info.metadata.Contains("flip")));

		go.GetComponent<Renderer>().material.SetColor("_Color", Color.white);
		return false;
	}
}
