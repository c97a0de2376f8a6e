/*
 * Puts a level badge on a hero's unit sprite. The first Update that finds a draw call with a game
 * object and a level above zero attaches a hero_level_overlay control and writes the level into
 * its label.
 */
using UnityEngine;

public class RenderObject_SpriteAnim_Unit_Hero : RenderObject_SpriteAnim_Unit
{
    Priralin.UIControl_DrawCall overlayDrawCall = null;
    
    public RenderObject_SpriteAnim_Unit_Hero(DEObject_Unit obj) : base(obj)
    {

    }

    public override void Update()
    {
        base.Update();

        if (overlayDrawCall == null && drawCall != null && drawCall.hasGameObject && deObject.level > 0) {
            overlayDrawCall = drawCall.Add(Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>("hero_level_overlay"));
            overlayDrawCall.FindControl<Priralin.UIControl_Label>().text = deObject.level.ToString();
            overlayDrawCall.Realign();
            overlayDrawCall.Update();
        }
    }

}
