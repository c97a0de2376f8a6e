/*
 * Abstract base for ranged characters: DoFire is an empty hook for subclasses to override, and the
 * info grid gains an attack range line. In upgrade preview, the level is raised by one to read the
 * next range and then restored. The line is skipped when both values are 0 or less.
 */
using Priralin;

public abstract class DEObject_Unit_RangeAttack : DEObject_Unit_Character
{
    protected DEObject_Unit_RangeAttack()
    {
    }

    public virtual void DoFire()
    {
        // derived can override
    }

    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

        if (forUpgrade && upgradeItemIndex < 0)
        {
            float currentValue = this.GetAttackRange();
            this.level++;
            float newValue = this.GetAttackRange();
            this.level--;

            if (currentValue > 0 || newValue > 0)
            {
                addContentLine(UIText.Get("attack_range"), UpgradeDeltaDelegate(currentValue, newValue), false);
            }
        }
        else
        {
            // The delegate reads the range again each time the line is evaluated.
            addContentLine(UIText.Get("attack_range"), delegate () { return GetAttackRange().ToString(); }, false);
        }

        addContentLine(null, null, true);
    }
}
