/*
 * Start parses the atlas JSON and takes the renderer's material instance. Update advances a clock,
 * maps it through the optional curve to a fractional frame position, and points the material's
 * texture window at that frame's sprite UVs. Nothing plays without an atlas, a material or a
 * positive totalTime.
 */
using UnityEngine;
using Priralin;

/// <summary>
/// Plays a sprite animation (atlas sprites animationName_0 .. animationName_(totalFrames-1)) on the material of
/// the object's renderer by moving its texture window; with blendFrames the next frame is blended in.
/// </summary>
public class ParticleSystemBlendedSpriteAnimator : MonoBehaviour
{
	public string animationName;
	public AnimationCurve curve;
	public float totalTime = 1f;
	public float totalFrames = 1f;
	public bool loopAnimation;
	public TextAsset atlas;
	public bool blendFrames;
	public bool flipHorizontally;

	private UITextureAtlas spriteAtlas;
	private Material material;
	private float time;

	void Start()
	{
		spriteAtlas = atlas != null ? UITextureAtlas.CreateFromJson(atlas.text) : null;
		material = GetComponent<Renderer>().material;
	}

	void Update()
	{
		if (spriteAtlas == null || material == null || totalTime <= 0f)
		{
			return;
		}

		time += Time.deltaTime;
		if (time > totalTime)
		{
			// Looping wraps the clock; otherwise it holds at the end, on the last frame.
			time = loopAnimation ? time % totalTime : totalTime;
		}

		// Example: with totalFrames 8 at half time and no curve, 0.5 × 7 = 3.5 gives frame 3, next
		// frame 4 and a blend of 0.5.
		float position = (curve != null ? curve.Evaluate(time / totalTime) : time / totalTime) * (totalFrames - 1f);
		int frame = Mathf.Clamp((int)position, 0, (int)totalFrames - 1);
		int nextFrame = frame + 1 < (int)totalFrames ? frame + 1 : (loopAnimation ? 0 : frame);

		SetFrame("_MainTex", frame);
		if (blendFrames)
		{
			SetFrame("_BlendTex", nextFrame);
			material.SetFloat("_Blend", position - (int)position);
		}
	}

	private void SetFrame(string textureName, int frame)
	{
		UISprite sprite = spriteAtlas.FindSprite(animationName + "_" + frame);
		if (sprite == null)
		{
			return;
		}
		Rect uvs = sprite.GetUVs();
		if (flipHorizontally)
		{
			// Flipping starts the window at the sprite's right edge and gives it a negative width.
			material.SetTextureOffset(textureName, new Vector2(uvs.xMax, uvs.yMin));
			material.SetTextureScale(textureName, new Vector2(-uvs.width, uvs.height));
		}
		else
		{
			material.SetTextureOffset(textureName, new Vector2(uvs.xMin, uvs.yMin));
			material.SetTextureScale(textureName, new Vector2(uvs.width, uvs.height));
		}
	}
}
