
/// <summary>
/// Renders a club structure. Outside battle mode it adds a troop-request timer and two range
/// children: one sized from the spreadsheet attackRange and a blue one from ComputeMaxAttackRange.
/// </summary>
public class RenderObject_Club : RenderObject_Structure
{
    public RenderObject_Club ( DEObject_Club obj ) : base( obj )
    {
        if (obj.world.battleMode == true)
        {
            return;
        }

        AddChild( new RenderObject_TimeDisplay_TroopRequest( obj ) );
        AddChild( new RenderObject_StructureRange( obj, () => { return obj.spreadsheet.attackRange; } ) );

        AddChild( new RenderObject_StructureRange( obj, obj.ComputeMaxAttackRange, UnityEngine.Color.blue ) );
    }
}
