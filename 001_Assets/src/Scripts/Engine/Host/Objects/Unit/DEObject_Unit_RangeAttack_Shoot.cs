/// <summary>
/// Fires by creating a projectile of the spreadsheet's projectile type, or "projectile_shot" when
/// that is null, aimed at the current target; the last argument is true for non-friendly units.
/// </summary>
public abstract class DEObject_Unit_RangeAttack_Shoot : DEObject_Unit_RangeAttack
{
    protected DEObject_Unit_RangeAttack_Shoot()
    {
    }

    public override void DoFire()
    {
        string projectileTypeId = this.spreadsheet.projectileTypeId;

        if (projectileTypeId == null)
        {
            projectileTypeId = "projectile_shot";
        }

        DEObjectFactory.CreateProjectile(projectileTypeId, this, this.targetObject, this.friendly == false);
    }
}
