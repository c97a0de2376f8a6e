/*
 * Plays one named sprite animation for a game object by wrapping a SpriteAnimPlayer. The
 * constructor stores the atlas, sprite prefix, animation, material and shadow settings, then
 * builds the player. Each Update advances the base class first and then the player. Recreate drops
 * the draw calls and the player, then builds a fresh player from the same stored settings.
 */
using Priralin;

public class RenderObject_SpriteAnim_SimpleAnim : RenderObject_SpriteAnim
{
	string _atlasPath, _baseName, _animName, _materialPath;
	bool _showSpotShadow;
	float _spotShadowSizePixels, _zOffsetTweak;
	SpriteAnimPlayer animPlayer;

	public RenderObject_SpriteAnim_SimpleAnim(DEObject obj, string atlasPath, string baseName, string animName,
	string materialPath, bool showSpotShadow, float shadowSizePixels, float zOffsetTweak = 0, bool useLegacy3DMapPosition = true) : base(obj)
	{
		this._atlasPath = atlasPath;
		this._baseName = baseName;
		this._animName = animName;
		this._materialPath = materialPath;
		this._showSpotShadow = showSpotShadow;
		this._spotShadowSizePixels = shadowSizePixels;
		this._zOffsetTweak = zOffsetTweak;
		this.useLegacy3DMapPosition = useLegacy3DMapPosition;
		animPlayer = null;
		// The player must exist before any frame is drawn, because currentFrame reads animPlayer
		// without a null check.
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
		animPlayer.SetAnim(_animName);
	}

	public override void Update()
	{
		base.Update();
		animPlayer.Update(deObject);

		// Grenade projectiles have their game object rescaled to 1.25 on every axis on each
		// Update, but only once a draw call with a game object exists.
		if (deObject is DEObject_Projectile_Grenade && drawCall != null && drawCall.GetGameObject() != null) {
			drawCall.GetGameObject().transform.localScale = new UnityEngine.Vector3(1.25f, 1.25f, 1.25f);
		}
	}

	public override void Recreate() {
		base.Recreate();
		DestroyDrawCalls();
		animPlayer = null;
		StartAnim();
	}
}
