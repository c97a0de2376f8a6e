/*
 * Spawns weapon swoosh effects for a hero. Whenever the current animation frame changes, it looks
 * in the atlas for a sprite named after the frame id plus _swoosh, and if one exists it creates a
 * white swoosh on the units6SwooshDrawCall.
 */
using Priralin;

public class RenderObject_SpriteAnim_Unit_Hero_Jessie : RenderObject_SpriteAnim_Unit_Hero
{
	DEObject_Unit_Jessie jessie;
	UISprite lastFrame = null;

	public RenderObject_SpriteAnim_Unit_Hero_Jessie(DEObject_Unit_Jessie jessie) : base(jessie)
	{
		this.jessie = jessie;
	}

	public override void Update()
	{
		base.Update();

		if (jessie != null && jessie.animPlayer != null && jessie.animPlayer.data != null && jessie.animPlayer.data.atlas != null) {
			UISprite sprite = jessie.animPlayer.GetCurrentFrame();
            if (sprite != null && sprite != lastFrame) {
                UISprite swoosh = jessie.animPlayer.data.atlas.FindSprite(sprite.id + "_swoosh");
                if (swoosh != null) {
                    UIHandler_WeaponSwoosh.Create(jessie, swoosh.id, UnityEngine.Color.white, "units6SwooshDrawCall");
                }
            }
            // Remembering the frame means each frame triggers at most one swoosh, however many
            // Updates it stays on screen.
            lastFrame = sprite;
		}
	}
}
