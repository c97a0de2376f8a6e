using UnityEngine;

/// <summary>
/// A defensive structure that shelters ranged attack units; they shoot from its slots.
/// </summary>
public class DEObject_Bunker : DEObject_PopulatableStructure
{
    public DEObject_Bunker() { shape = new FShape_Rect(new Vector2(3, 3)); }

    public override string objectTypeId { get { return "bunker"; } }
    public override string spreadsheetName { get { return "Structure_Bunker"; } }
    public override Vector2 gridArea { get { return new Vector2(3, 3); } }
    public override bool isDefensive { get { return true; } }
}
