/*
 * A 3x3 research facility whose attack bonus from upgrades is computed over a fixed list of six
 * researchable unit type ids.
 */
using UnityEngine;

public class DEObject_Garage : DEObject_ResearchFacility
{
    public DEObject_Garage() { shape = new FShape_Rect(new Vector2(3,3)); }
    public override Vector2 gridArea { get { return new Vector2(3,3); } }
    public override string objectTypeId { get { return "garage"; } }
    public override string spreadsheetName { get { return "Structure_Garage"; } }
    /// <summary>
    /// Static and shared by every garage; each entry feeds the base bonus calculation.
    /// </summary>
    public static string[] researchableObjectTypeIds = new string[] { "copcar", "bbvan", "carbomb", "toucan", "chopper", "lowrider" };

    public override float CalcAttackPowerUnitBonusFromUpgrades() {
        return CalcAttackPowerUnitBonusFromUpgrades(researchableObjectTypeIds);
    }
}
