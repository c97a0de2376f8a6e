/*
 * Renders a cannon as a barrelled defensive structure with one range child.
 */
using UnityEngine;

public class RenderObject_Cannon : RenderObject_DefensiveStructure_WithBarrel
{
    public RenderObject_Cannon ( DEObject_Cannon obj ) : base( obj )
    {
        AddChild( new RenderObject_StructureRange( obj, null ) );
    }
}
