/// <summary>
/// Renders a machine gun as a barrelled defensive structure with one range child.
/// </summary>
public class RenderObject_MachineGun : RenderObject_DefensiveStructure_WithBarrel
{
    public RenderObject_MachineGun ( DEObject_MachineGun obj )
        : base( obj )
    {
        AddChild( new RenderObject_StructureRange( obj, null ) );
    }
}
