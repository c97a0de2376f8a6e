/*
 * Plays a sprite animation on a UI control. Each time the frame changes, the control's sprite,
 * size and offset are rewritten.
 */
using Priralin;

public class UIHandler_SpriteAnim : UIControlHandler
{
    protected SpriteAnimPlayer player;
    UISprite currentFrame;

    private void Init()
    {
        UITextureAtlas atlas = owner.FindParent<UIControl_DrawCall>().atlas;

        // Metadata "name_anim" gives render object "name" and animation "anim". Parts after the
        // second are ignored.
        string[] metadata = owner.info.metadata.Split('_');
        // With fewer than two parts, player stays null and Init is retried on every Update.
        if (metadata.Length >= 2)
        {
            string renderObjectName = metadata[0];
            string animName = metadata[1];

            this.player = SpriteAnimPlayer.CreateUncached(atlas, renderObjectName);
            this.player.SetAnim(animName);
        }
    }

    public override bool Update()
    {
        // Player creation is lazy because it needs the parent draw call's atlas.
        if (this.player == null)
        {
            this.Init();
        }

        if (this.player != null)
        {
            this.player.Update(null);

            // Frames are compared by reference. The control's info is rewritten only when the
            // player moves to a different frame.
            if (currentFrame != player.GetCurrentFrame())
            {
                currentFrame = player.GetCurrentFrame();
                owner.MakeInfoUnique();
                owner.info.spriteId = currentFrame.id;
                // Size and offset are given in %h units, from the frame's original dimensions. The
                // offset is the negated frame offset.
                owner.info.size = currentFrame.originalWidth + "%h, " + currentFrame.originalHeight + "%h";
                owner.info.offset = (-currentFrame.GetXOffset()) + "%h, " + (-currentFrame.GetYOffset()) + "%h";

                owner.DrawCallChanged();
                owner.Realign();
            }
        }

        return true;
    }
}
