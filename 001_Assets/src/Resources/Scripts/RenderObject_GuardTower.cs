/*
 * Renders a guard tower with a range child and a barrel child that is replaced with a new one
 * whenever the level changes.
 */
using UnityEngine;

public class RenderObject_GuardTower : RenderObject_Structure
{
    /// <summary>
    /// Starts at -1 so the first Update always adds a barrel.
    /// </summary>
    private int currentLevel = -1;
    public RenderObject_GuardTower ( DEObject_ShootingDefensiveStructure obj )
        : base( obj )
    {
        this.AddChild( new RenderObject_StructureRange( obj, null ) );
    }

    public override void Update ()
    {
        base.Update();

        if ( deObject != null && currentLevel != deObject.level )
        {
            this.RemoveFirst<RenderObject_DefensiveStructureBarrel>();

            AddChild( new RenderObject_DefensiveStructureBarrel( deObject as DEObject_ShootingDefensiveStructure ) );
            currentLevel = deObject.level;
        }
    }
}
