/*
 * Turret defense with its own fire sound. It can be cloaked, accepts at most three Fortify items
 * and one Hellfire, and adds Hellfire's damage bonus.
 */
using UnityEngine;

public class DEObject_MachineGun : DEObject_ShootingDefensiveStructure
{
    public DEObject_MachineGun()
    {
        this.shape = new FShape_Rect(new Vector2(3, 3));
        turretSprites = new DEDefensiveStructureTurretSprites(this);
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
    {
        get { return "machinegun"; }
    }
    
    public override string spreadsheetName
    {
        get { return "Structure_MachineGun"; }
    }

    protected override string shootAudioId
    {
        get { return "game_machine_gun_fire"; }
    }

    public override bool isCloakable
    {
        get { return true; }
    }

    public override bool IsEquipable(DEItem item)
    {
        if (item is DEItem_Fortify && equippedItems != null && equippedItems.CountItemsOfType<DEItem_Fortify>() >= 3)
            return false;

        // A first Hellfire is always accepted; further ones are left to the base rule.
        if (item is DEItem_Hellfire)
        {
            if (equippedItems == null || equippedItems.CountItemsOfType<DEItem_Hellfire>() <= 0)
                return true;
        }
        return base.IsEquipable(item);
    }

    protected override float CalcDamageBonus()
    {
        if (equippedItems != null)
        {
            var item = equippedItems.GetFirstItemOfType<DEItem_Hellfire>();
            if (item != null)
            {
                // The bonus is a share of spreadsheet damage per second: 20 with
                // extraDamagePercent 0.5 adds 10. Without Hellfire there is no bonus.
                float ret = spreadsheet.damagePerSecond * item.extraDamagePercent;
                return ret;
            }
        }
        return 0f;
    }
}
