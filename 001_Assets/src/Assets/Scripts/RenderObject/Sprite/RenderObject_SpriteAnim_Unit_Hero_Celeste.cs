/*
 * Spawns weapon swoosh effects for a hero. Whenever the current animation frame changes, it looks
 * in the atlas for a sprite named after the frame id plus _swoosh, and if one exists it creates a
 * swoosh tinted with the hero's weapon colour.
 */
using Priralin;

public class RenderObject_SpriteAnim_Unit_Hero_Celeste : RenderObject_SpriteAnim_Unit_Hero
{
	DEObject_Unit_Celeste celeste;
	UISprite lastFrame = null;

	public RenderObject_SpriteAnim_Unit_Hero_Celeste(DEObject_Unit_Celeste celeste) : base(celeste)
	{
		this.celeste = celeste;
	}

	public override void Update()
	{
		base.Update();

		if (celeste != null && celeste.animPlayer != null && celeste.animPlayer.data != null && celeste.animPlayer.data.atlas != null) {
			UISprite sprite = celeste.animPlayer.GetCurrentFrame();
            if (sprite != null && sprite != lastFrame) {
                UISprite swoosh = celeste.animPlayer.data.atlas.FindSprite(sprite.id + "_swoosh");
                if (swoosh != null) {
					UIHandler_WeaponSwoosh.Create(celeste, swoosh.id, celeste.GetWeaponTintColor(), "units4SwooshDrawCall");
                }
            }
            // Remembering the frame means each frame triggers at most one swoosh, however many
            // Updates it stays on screen.
            lastFrame = sprite;
		}
	}
}
