/// <summary>
/// Abstract base for ranged defensive structures: it reports itself as defensive, adds an
/// overridable bonus to spreadsheet damage, fills the info grid with damage-per-second and
/// attack-range lines, and scales up damage from DEObject_Unit_Air_Airplane_Propeller_Toucan
/// attackers.
/// </summary>
public abstract class DEObject_RangeDefenseStructure : DEObject_Structure
{
	#region Vars
	/// <summary>
	/// Damage multiplier for Toucan attackers; -1 means not yet computed, and after the first such
	/// hit the value is reused as is.
	/// </summary>
	float toucanHitMultiplier = -1f;
	#endregion

	#region Constructor & destructor
	protected DEObject_RangeDefenseStructure()
	{
	}
	#endregion

	#region Methods
	/// <summary>
	/// Gets a value indicating whether this instance is defensive.
	/// </summary>
	/// <value><c>true</c> if this instance is defensive; otherwise, <c>false</c>.</value>
	public override bool isDefensive
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Extra damage added on top of the spreadsheet value; zero here, so subclasses override it to
	/// grant a bonus.
	/// </summary>
	protected virtual float CalcDamageBonus()
	{
		return 0f;
	}

	protected float CalcDamagePerAttack()
	{
		float total = spreadsheet.damagePerAttack + CalcDamageBonus();
		return total;
	}

	/// <summary>
	/// Populates the info grid.
	/// </summary>
	/// <param name="addContentLine">Add content line.</param>
	/// <param name="forUpgrade">Is for upgrade?</param>
	/// <param name="upgradeItemIndex">Upgrade item index.</param>
	public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade,
		int upgradeItemIndex)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

		if (forUpgrade && upgradeItemIndex < 0)
		{
			// Level is raised only long enough to read the next level's spreadsheet value; the
			// decrement must follow or the structure stays a level higher.
			float oldLevelDmgPerSec = spreadsheet.damagePerSecond;
			level++;
			float newLevelDmgPerSec = spreadsheet.damagePerSecond;
			level--;
			addContentLine(
				Priralin.UIText.Get("damage_per_second"),
				UpgradeDeltaDelegate(oldLevelDmgPerSec, newLevelDmgPerSec), false);

			addContentLine(null, null, true);

			// The same two variables are reused for attack range, truncated to whole numbers.
			oldLevelDmgPerSec = (int)spreadsheet.attackRange;
			level++;
			newLevelDmgPerSec = (int)spreadsheet.attackRange;
			level--;
			addContentLine(
				Priralin.UIText.Get("attack_range"),
				UpgradeDeltaDelegate(oldLevelDmgPerSec, newLevelDmgPerSec), false);
		}
		else
		{
			addContentLine(
				Priralin.UIText.Get("damage_per_second"),
				delegate()
				{
					// A positive bonus is appended after a colour tag, so a base of 12.5 with a
					// bonus of 2 shows "12.50#FFFF00FF + 2.00".
					return spreadsheet.damagePerSecond.ToString("0.00") + (CalcDamageBonus() > 0f ? "#FFFF00FF + " + CalcDamageBonus().ToString("0.00") : string.Empty);
				}, false);

			addContentLine(null, null, true);

			addContentLine(
				Priralin.UIText.Get("attack_range"),
				delegate()
				{ 
					return spreadsheet.attackRange.ToString();
				}, false);
		}
	}
	
	public override void TakeHit(float points, float spreadsheetPoints, UnityEngine.Vector2 hitDirection,
        DEObject attacker, bool createTakeHitEffect, bool isAreaDamage, bool forceTakeHitEffect)
	{
		if (attacker is DEObject_Unit_Air_Airplane_Propeller_Toucan)
		{
			if (toucanHitMultiplier < 0f)
			{
				float additionalHitpoints = AdditionalHitpoints();
				float baseHitpoints = BaseHitpoints();

				// With 200 additional hitpoints over 1000 base and a tweak of 0.5, this gives 1 +
				// 0.2 * 0.5 = 1.1.
				toucanHitMultiplier = 1f + additionalHitpoints / baseHitpoints * DE.settings.toucanHitMultiplierTweak;
			}
			points *= toucanHitMultiplier;
		}

		base.TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, forceTakeHitEffect);
	}
	#endregion
}
