/*
 * Holds one attacker and target pairing: who is involved and at what level, both sides' max
 * hitpoints, the spreadsheet damage range and the observed damage range. CompareWith judges
 * another record for the same pairing against this one as the reference and writes each problem to
 * a report. IdentifierString and ToString format the fields for those reports and for logs.
 */
using System.Text;

public class DEHitpointData
{
	public bool attackerIsFriendly;
	public string attackerObjectTypeId;
	public int attackerLevel;
	public int attackerMaxHitpoints;
	public float attackerSpreadsheetDamage_Min;
	public float attackerSpreadsheetDamage_Max;
	
	public string targetObjectTypeId;
	public int targetLevel;
	public float targetMaxHitpoints;

	public float maxDamageObserved;
	public float minDamageObserved;

	/// <summary>
	/// Mismatched identity fields give Hacked along with a note that the call itself was wrong.
	/// After that, every check runs without returning early, and each failing check appends its own
	/// line and sets Hacked, so one call can report several problems.
	/// </summary>
	public DEHitpointVerificationResult CompareWith(DEHitpointData other, StringBuilder report, float discrepancyMultiplier, int tolerance)
	{
		if (other.attackerIsFriendly != attackerIsFriendly
		|| 	other.attackerObjectTypeId != attackerObjectTypeId
		|| 	other.attackerLevel != attackerLevel
		|| 	other.targetObjectTypeId != targetObjectTypeId
		|| 	other.targetLevel != targetLevel)
		{
			report.Append("Invalid comparison - this is a bug not an indication of a hack\n");
			return DEHitpointVerificationResult.Hacked;
		}

		DEHitpointVerificationResult returnValue = DEHitpointVerificationResult.Valid;
		
		// Applies only to unfriendly attackers. It fails only when other's max exceeds both scaled
		// bounds. With a reference max of 100, a spreadsheet max of 80 and a multiplier of 1.5, a
		// value of 130 passes (130 is not above 150), while 160 fails (160 is above both 150 and
		// 120).
		if ( !other.attackerIsFriendly
		&&   other.maxDamageObserved > maxDamageObserved * discrepancyMultiplier 
        &&   other.maxDamageObserved > attackerSpreadsheetDamage_Max * discrepancyMultiplier )
		{
			report.Append(IdentifierString() + " maxDamageObserved=" + maxDamageObserved + " other.maxDamageObserved=" + other.maxDamageObserved + "\n");
			returnValue = DEHitpointVerificationResult.Hacked;
		}
		
		// The difference is checked in both directions. With a tolerance of 5 and a reference of
		// 1000, 1006 is flagged and 1005 is not.
		if (DEMath.Abs(other.targetMaxHitpoints - this.targetMaxHitpoints) > tolerance)
		{
			report.Append(IdentifierString() + " targetMaxHitpoints=" + targetMaxHitpoints + " other.targetMaxHitpoints=" + other.targetMaxHitpoints + "\n");
			returnValue = DEHitpointVerificationResult.Hacked;
		}
		
		if (DEMath.Abs(other.attackerMaxHitpoints - this.attackerMaxHitpoints) > tolerance)
		{
			report.Append(IdentifierString() + " attackerMaxHitpoints=" + attackerMaxHitpoints + " other.attackerMaxHitpoints=" + other.attackerMaxHitpoints + "\n");
			returnValue = DEHitpointVerificationResult.Hacked;
		}

		// Applies only to friendly attackers, and is skipped when the reference min is zero or
		// below. With a reference min of 50 and a multiplier of 2, an other min of 20 gives 40 <
		// 50 and is flagged, while 30 gives 60 and passes.
		if (other.attackerIsFriendly 
		&&	attackerSpreadsheetDamage_Min > 0.0f 
		&&	other.attackerSpreadsheetDamage_Min * discrepancyMultiplier < attackerSpreadsheetDamage_Min)
		{
			report.Append(IdentifierString() + " attackerSpreadsheetDamage_Min=" + attackerSpreadsheetDamage_Min + " other.attackerSpreadsheetDamage_Min=" + other.attackerSpreadsheetDamage_Min + "\n");
			returnValue = DEHitpointVerificationResult.Hacked;
		}
		
		// Applies only to unfriendly attackers, and is skipped when the reference max is zero or
		// below. It flags an other max above the reference max times the multiplier.
		if (!other.attackerIsFriendly 
		&&	attackerSpreadsheetDamage_Max > 0.0f 
		&&	other.attackerSpreadsheetDamage_Max > attackerSpreadsheetDamage_Max * discrepancyMultiplier)
		{
			report.Append(IdentifierString() + " attackerSpreadsheetDamage_Max=" + attackerSpreadsheetDamage_Max + " other.attackerSpreadsheetDamage_Max=" + other.attackerSpreadsheetDamage_Max + "\n");
			returnValue = DEHitpointVerificationResult.Hacked;
		}
		
		return returnValue;
	}
	
	public string IdentifierString()
	{
		return "attacker=" + attackerObjectTypeId + " level=" + attackerLevel + " attackerFriendly=" + attackerIsFriendly + " target=" + targetObjectTypeId + " level=" + targetLevel;
	}
	
	public override string  ToString ()
	{
		StringBuilder returnValue = new StringBuilder();
		
		returnValue.Append("attackerObjectTypeId=" + attackerObjectTypeId);
		returnValue.Append(" attackerLevel=" + attackerLevel);
		returnValue.Append(" attackerIsFriendly=" + attackerIsFriendly);
		returnValue.Append(" attackerMaxHitpoints=" + attackerMaxHitpoints);
		returnValue.Append(" attackerSpreadsheetDamage_Min=" + attackerSpreadsheetDamage_Min);
		returnValue.Append(" attackerSpreadsheetDamage_Max=" + attackerSpreadsheetDamage_Max);
		returnValue.Append(" targetObjectTypeId=" + targetObjectTypeId);
		returnValue.Append(" targetLevel=" + targetLevel);
		returnValue.Append(" targetMaxHitpoints=" + targetMaxHitpoints);
		
		returnValue.Append(" maxDamageObserved=" + maxDamageObserved);
		returnValue.Append(" minDamageObserved=" + minDamageObserved);
		
		return returnValue.ToString();
	}
}
