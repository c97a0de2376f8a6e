/*
 * Shows an attack-range ring on a house only on the city planner or home screens, and only while
 * DEItem_NeighborhoodWatch is equipped. The constructor evaluates this once, and
 * UpdateAttackRangeRenderObject can be called again to add or remove the ring.
 */
using UnityEngine;

public class RenderObject_House : RenderObject_Structure
{
    public RenderObject_House ( DEObject_House obj ) : base( obj )
    {
        this.UpdateAttackRangeRenderObject();
    }

    /// <summary>
    /// Keeps at most one range child. The ring is added only when none exists, and removal shuts
    /// the child down before detaching it.
    /// </summary>
    public void UpdateAttackRangeRenderObject ()
    {
        bool shouldBeVisible = (Game.currentScreenId == GameScreenId.Town_CityPlanner || Game.currentScreenId == GameScreenId.Town_Home) && 
            (deObject as DEObject_House).equippedItems != null && 
            (deObject as DEObject_House).equippedItems.ContainsItemOfType<DEItem_NeighborhoodWatch>() == true;

        if ( shouldBeVisible == true && this.GetFirstChild<RenderObject_StructureRange>() == null)
        {
            this.AddChild(new RenderObject_StructureRange(this.deObject, () => { return this.deObject.spreadsheet.attackRange; }));
        }
        else if (shouldBeVisible == false && this.GetFirstChild<RenderObject_StructureRange>() != null)
        {
            RenderObject_StructureRange child = this.GetFirstChild<RenderObject_StructureRange>();
            if ( child != null )
            {
                child.Shutdown();
                this.RemoveChild( child );
            }
        }
    }

    public override void Update ()
    {
        base.Update();
    }
}
