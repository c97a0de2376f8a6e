/*
 * Plays one named sprite animation layered onto a structure. Both the constructor and Recreate go
 * through StartAnim, which builds a SpriteAnimPlayer, logs an error when the animation name is not
 * found, and jumps to a random starting frame. Update advances the base class and then the player.
 */
using Priralin;

public class RenderObject_SpriteAnim_StructureAnim : RenderObject_SpriteAnim
{
	string _atlasPath, _baseName, _animName, _materialPath;
	bool _showSpotShadow;
	float _spotShadowSizePixels, _zOffsetTweak;
	SpriteAnimPlayer animPlayer;

	public RenderObject_SpriteAnim_StructureAnim(DEObject obj, string atlasPath, string baseName, string animName,
	string materialPath, bool showSpotShadow, float shadowSizePixels, float zOffsetTweak = 0) : base(obj)
	{
		this._atlasPath = atlasPath;
		this._baseName = baseName;
		this._animName = animName;
		this._materialPath = materialPath;
		this._showSpotShadow = showSpotShadow;
		this._spotShadowSizePixels = shadowSizePixels;
		this._zOffsetTweak = zOffsetTweak;
		animPlayer = null;
		StartAnim();
	}

	protected override string atlasPath
	{
		get {return _atlasPath;}
	}

	protected override string materialPath
	{
		get {return _materialPath;}
	}

	protected override bool showSpotShadow
	{
		get {return _showSpotShadow;}
	}

	protected override float spotShadowSizePixels
	{
		get {return _spotShadowSizePixels;}
	}

	protected override float zOffsetTweak
	{
		get {return _zOffsetTweak;}
	}

	protected override UISprite currentFrame
	{
		get {return animPlayer.GetCurrentFrame();}
	}

	void StartAnim()
	{
		animPlayer = SpriteAnimPlayer.Create(_atlasPath, _baseName);
		if (!animPlayer.SetAnim(_animName)) {
			DEDebug.LogError("Unable to set anim: " + _animName);
		}
		// The start frame is the floor of a random fraction times the frame count; with 8 frames,
		// a random value of 0.6 gives Floor(4.8) = 4.
		animPlayer.SetFrameNumber((int)UnityEngine.Mathf.Floor(UnityEngine.Random.value * (animPlayer.GetCurrentAnimTotalFrames())));
	}

	public override void Update()
	{
		base.Update();
		animPlayer.Update(deObject);
	}

	public override void Recreate() {
		base.Recreate();
		DestroyDrawCalls();
		animPlayer = null;
		StartAnim();
	}
}
