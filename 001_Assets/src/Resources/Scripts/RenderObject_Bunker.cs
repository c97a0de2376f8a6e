/// <summary>
/// Renders a bunker as a defensive structure with a range child whose radius comes from
/// ComputeMaxAttackRange.
/// </summary>
public class RenderObject_Bunker : RenderObject_DefensiveStructure
{
    public RenderObject_Bunker ( DEObject_Bunker obj ) : base( obj )
    {
        this.AddChild( new RenderObject_StructureRange( obj, new RenderObject_StructureRange.RangeFunc( obj.ComputeMaxAttackRange ) ) );

    }
}
