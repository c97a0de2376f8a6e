/*
 * Renders a structure that can stay hidden, replacing the base Update with its own sequence. On
 * the first Update that has a world, it adds an attack-range child outside battle mode, then
 * updates its children. Outside the home and city planner screens it destroys its draw call while
 * ShouldBeVisible is false, and plays a becomes-visible sound once when alive. It rebuilds draw
 * calls on death, revival and level change, runs the destruction effect once in battle, and shakes
 * the building when hit points drop.
 */
using UnityEngine;

public class RenderObject_ElectricTower : RenderObject_Structure
{
    private bool playedVisibleSFX = false;
    /// <summary>
    /// The range child is added in the first Update with a world rather than in the constructor,
    /// because it depends on world.battleMode.
    /// </summary>
    private bool firstUpdate = true;

    public RenderObject_ElectricTower ( DEObject_ElectricTower obj ) : base ( obj )
    {
		
    }

    public override void Update ()
    {
        if (this.deObject == null)
        {
            return;
        }

        if ( this.firstUpdate == true && deObject.world != null)
        {
            if ( deObject.world.battleMode == false )
            {
                AddChild( new RenderObject_StructureRange( deObject, () => { return deObject.spreadsheet.attackRange; } ) );
            }
            firstUpdate = false;
        }

        this.UpdateChildrenAndHandlers();
        // The structure is always visible on the home and city planner screens. Elsewhere it is
        // visible only when ShouldBeVisible is true or it is destroyed.
        bool shouldBeVisible = Game.currentScreenId == GameScreenId.Town_Home || 
            Game.currentScreenId == GameScreenId.Town_CityPlanner || 
            ((deObject as DEObject_ElectricTower).ShouldBeVisible() == true || deObject.hitPoints <= 0);
       
        if ( shouldBeVisible == false )
        {
            DestroyDrawCall();
            return;
        }
		
        if (deObject == null)
        {
            return;
        }

        if ( Game.currentScreenId != GameScreenId.Town_Home && playedVisibleSFX == false && deObject.hitPoints > 0)
        {
            AudioManager.Play( "game_jaws_becamevisible", deObject );
            playedVisibleSFX = true;
        }

        // A destroyed structure passes the visibility test but still loses its draw call and
        // animations here.
        if ( deObject.hitPoints <= 0 && drawCall != null )
        {
            DestroyDrawCall();
            DestroyAnims();
        }

        if (deObject.hitPoints > 0 && drawCall == null)
        {
            CreateDrawCall();
            RecreateAnims();
        }
        // A level change always rebuilds the draw call. The upgrade sound and LevelUp effect play
        // only when the structure is not upgrading and its level is at least 1.
        if ( deObject.hitPoints > 0 && displayedLevel != deObject.level )
        {
            if ( (deObject as DEObject_Structure).upgrading == false && deObject.level >= 1 )
            {

                AudioManager.Play( "ui_structure_upgrade_complete", deObject );

                RenderObjectManager.CreatePrefabEffect( "Effects/LevelUp", deObject.position2D, 1.5f, true );
            }

            DestroyDrawCall();
            CreateDrawCall();
        }

        // isDestroyed is set before the effect, so the explosion runs once and only in battle
        // mode.
        if ( isDestroyed == false && deObject.hitPoints <= 0 && deObject.world != null && deObject.world.battleMode == true )
        {
            if ( deObject.spreadsheet.explodeWhenDestroyed == true && this.allowStructureDestroyedEffect == true )
            {
                isDestroyed = true;

                DoStructureDestroyedEffect( deObject );
            }
        }

        // previousHitpoints only moves down here, so each drop starts the shake handler, creating
        // one on the draw call if none exists yet.
        if ( this.previousHitpoints > deObject.hitPoints )
        {
            this.previousHitpoints = deObject.hitPoints;

            if ( this.GetDrawCall() != null )
            {
                UIHandler_ShakeBuildingEffect shakeEffect = GetDrawCall().FindHandler<UIHandler_ShakeBuildingEffect>();
                if ( shakeEffect == null )
                {
                    shakeEffect = new UIHandler_ShakeBuildingEffect();
                    GetDrawCall().AddHandler( shakeEffect );
                }
                shakeEffect.Start();
            }
        }

        if ( drawCall != null )
        {
            drawCall.UpdateGameObjectPosition();
        }
    }
}
