/*
 * Decides whether a player has met a configured objective and pays its reward once. Each
 * DEObjective holds only an id and a claimed flag. Every other property looks up the objective's
 * row in DEObjectives.spreadsheet, keyed by the id as a string, on each access. IsClaimable picks
 * a checker from the row's type column. Each checker splits the comma-separated type_params,
 * parses them and compares counts from the game state against the thresholds. Claim runs
 * IsClaimable before it deposits the reward and marks the objective claimed, and any parse failure
 * logs an error and yields false.
 */
using Priralin;
using System.Collections.Generic;

public class DEObjective {
  private int _id;
  private bool _claimed = false;

  public DEObjective(int id, bool claimed) {
    _id = id;
    _claimed = claimed;
  }

  public int id { get { return _id; } }
  public bool claimed { get { return _claimed; } }
  /// <summary>
  /// Parsed again from the currency_reward column on each read, so Claim and ToString each parse it
  /// separately.
  /// </summary>
  public DECurrencyAmount reward { get { return DECurrencyAmount.FromString(DEObjectives.spreadsheet.GetString("" + _id, "currency_reward")); } }
  public int sortOrder { get { return DEObjectives.spreadsheet.GetInt("" + _id, "display_order"); } }
  public int level { get { return DEObjectives.spreadsheet.GetInt("" + _id, "level"); } }
  public string localizedTitle { get { return UIText.Get("objective_" + _id + "_t"); } }
  public string localizedDescription { get { return UIText.Get("objective_" + _id + "_d"); } }
  public bool disabled { get { return DEObjectives.spreadsheet.GetBool("" + _id, "disabled", false); } }
  public bool isAchievement { get { return DEObjectives.spreadsheet.GetBool("" + _id, "is_achievement", false); } }
  public int preRequisite { get { return DEObjectives.spreadsheet.GetInt("" + _id, "pre_req", -1); } }
  
  // the type of objective
  private string type { get { return DEObjectives.spreadsheet.GetString("" + _id, "type"); } }

  // the parameters for each objective type
  private string typeParams { get { return DEObjectives.spreadsheet.GetString("" + _id, "type_params"); } }

  /// <summary>
  /// Claimed or disabled objectives return false before the type column is read. Type names are
  /// compared one by one, and an unmatched type logs its id and params and returns false.
  /// build_structures passes a minimum level of 1, so objects still at level 0 are not counted.
  /// </summary>
  public bool IsClaimable(DEGameState gs) {
    if (claimed || disabled) return false;

    if (type == "build_structures") return CountObjectsWithIdObjective(gs, 1); // build at least level 1
    if (type == "upgrade_structures") return UpgradeStructuresObjective(gs);
    if (type == "upgrade_unit") return UpgradeUnitObjective(gs);
    if (type == "train_units") return TrainUnitsObjective(gs);
    if (type == "train_unit_types") return TrainUnitTypesObjective(gs);
    if (type == "single_player_victory") return SinglePlayerVictoryObjective(gs);
    if (type == "game_stats") return GameStatsObjective(gs);
    DEDebug.LogError("Invalid objective type. id=" + id + " type=" + type + " params=" + typeParams);

    return false;
  } // IsClaimable

  /// <summary>
  /// Expects type_params as "statName,threshold". For example, "attacksWon,10" splits into two
  /// parts and passes once gameStats.attacksWon is at least 10. numGoldMined holds the threshold
  /// for every stat, not only gold. A part count other than two, a non-integer threshold or an
  /// unknown stat name logs an error and returns false. Stats read from gameStats1 also need
  /// gameStats1 to be non-null.
  /// </summary>
  private bool GameStatsObjective(DEGameState gs) {
    var p = typeParams.Split(',');
    int numGoldMined;
    if (p != null && p.Length == 2 && int.TryParse(p[1], out numGoldMined)) {
      // Only the name is trimmed; int.TryParse already accepts whitespace around the threshold.
      var varName = p[0].Trim();
      if (varName == "goldDug") {
        if (gs.gameStats.totalSpecialCurrencyCollectedFromMap >= numGoldMined) return true;
      } else if (varName == "spendA") {
        if (gs.gameStats1 != null && gs.gameStats1.totalCurrencyASpend >= numGoldMined) return true;
      } else if (varName == "attacksWon") {
        if (gs.gameStats.attacksWon >= numGoldMined) return true;
      } else if (varName == "defensesWon") {
        if (gs.gameStats.defensesWon >= numGoldMined) return true;
      } else if (varName == "revengesWon") {
          if (gs.gameStats.revengesWon >= numGoldMined) return true;
      } else if (varName == "donatedTroops") {
        if (gs.gameStats.donatedTroops >= numGoldMined) return true;
      } else if (varName == "receivedTroops") {
        if (gs.gameStats.receivedTroops >= numGoldMined) return true;
      } else if (varName == "thrownParties") {
        if (gs.gameStats1 != null && gs.gameStats1.partiesThrown >= numGoldMined) return true;
      } else if (varName == "thrownPartiesForOthers") {
        if (gs.gameStats1 != null && gs.gameStats1.partiesThrownForOthers >= numGoldMined) return true;
      } else if (varName == "cloakedStructures") {
        if (gs.gameStats1 != null && gs.gameStats1.structuresCloaked >= numGoldMined) return true;
      } else if (varName == "cloakedStructuresForOthers") {
        if (gs.gameStats1 != null && gs.gameStats1.structuresCloakedForOthers >= numGoldMined) return true;
      } else if (varName == "mafiaWarRaidWon") {
        if (gs.gameStats1 != null && gs.gameStats1.mafiaWarsAttacksWon >= numGoldMined) return true;
      } else if (varName == "mafiaWarDefenseWon") {
        if (gs.gameStats1 != null && gs.gameStats1.mafiaWarsDefensesWon >= numGoldMined) return true;
      } else if (varName == "snitch") {
        if (gs.gameStats.snitchCount >= numGoldMined) return true;
      } else if (varName == "snitchedOn") {
        if (gs.gameStats.snitchedOnCount >= numGoldMined) return true;
      } else {
        DEDebug.LogError("Objectives: Invalid p0=" + varName);
      }
    } else {
      DEDebug.LogError("Invalid objective type_params: " + typeParams);
    }
    return false;
  } // GameStatsObjective

  /// <summary>
  /// Expects "levelId,percent" with percent on a 0 to 100 scale, compared against the level's
  /// bestDestruction as a fraction.
  /// </summary>
  private bool SinglePlayerVictoryObjective(DEGameState gs)
  {
    var parts = typeParams.Split(',');
    int levelId; 
    float percentage; 
    if (!int.TryParse(parts[0], out levelId) || !float.TryParse(parts[1], out percentage)) {
      ReportError();
      return false;
    }

    // Turns the percentage into a fraction and lowers it slightly. For example, "3,100" gives (100
    // - 0.001) / 100 = 0.99999, so a best destruction of 1.0, or one a float step below it, still
    // qualifies.
    percentage = (percentage - .001f) / 100f;

    // Each link of the chain is checked in order. A missing game state, stats, level array or
    // level entry, or a levelId at or past the array length, gives false.
    return gs != null && gs.gameStats != null && gs.gameStats.singlePlayerLevelInfo != null &&
        levelId < gs.gameStats.singlePlayerLevelInfo.Length && gs.gameStats.singlePlayerLevelInfo[levelId] != null &&
        gs.gameStats.singlePlayerLevelInfo[levelId].bestDestruction >= percentage;
  }

  /// <summary>
  /// type_params is a single integer, the number of distinct unit types needed. A unit counts only
  /// if it has a house that is not a prison and is not a builder. Each objectTypeId counts once, so
  /// two units of one type and one of another give 2.
  /// </summary>
  private bool TrainUnitTypesObjective(DEGameState gs) {
    int requiredUnitTypes;
    if (int.TryParse(typeParams, out requiredUnitTypes)) {
      var foundTypes = new List<string>();
      for (int i = 0; i < gs.UnitCount(); i++) {
        var unit = gs.GetUnitByIndex(i);
        // do not add prisoners
        if (unit != null && unit.house != null && !(unit.house is DEObject_Prison) && unit.objectTypeId != "builder" && !foundTypes.Contains(unit.objectTypeId)) {
          foundTypes.Add(unit.objectTypeId);
        }
      }

      return foundTypes.Count >= requiredUnitTypes;
    } else {
      ReportError();
      return false;
    }
  }

  /// <summary>
  /// Expects "typeId,level". The tech level comes from the first prison in the game state; with no
  /// prison it stays 0, so only a required level of 0 or below passes.
  /// </summary>
  private bool UpgradeUnitObjective(DEGameState gs) {
    var p = typeParams.Split(',');
    if (p.Length < 2) { ReportError(); return false; }

    var objectTypeId = p[0].Trim();
    int level;
    if (!int.TryParse(p[1].Trim(), out level)) { ReportError(); return false; }
    int levelOfUnit = 0;
    var prison = gs.RetrieveFirst<DEObject_Prison>();
    if (prison != null) {
      levelOfUnit = prison.GetCurrentTechLevelForObjectType(objectTypeId);
    }

    return levelOfUnit >= level;
  } // UpgradeUnitObjective

  /// <summary>
  /// A single part is a minimum amount of used housing space from CalcHousingSpace. Two parts are
  /// read as "typeId,count" and counted with minimum level 0. A single non-integer value returns
  /// false without logging, while three or more parts log an error.
  /// </summary>
  private bool TrainUnitsObjective(DEGameState gs) {
    var p = typeParams.Split(',');
    if (p.Length == 1) {
      int requiredCount;
      if (int.TryParse(p[0], out requiredCount)) {
        var slotsUsed = gs.CalcHousingSpace(false, true);
        return slotsUsed >= requiredCount;
      } else {
        return false;
      }
    } else if (p.Length == 2) {
      return CountObjectsWithIdObjective(gs, 0);
    } else {
      ReportError();
      return false;
    }
  } // TrainUnitsObjective

  /// <summary>
  /// Expects "typeId,count,level"; for example, "x,2,3" needs at least two objects of type x at
  /// level 3 or higher. Parts after the third are ignored.
  /// </summary>
  private bool UpgradeStructuresObjective(DEGameState gs) {
    var p = typeParams.Split(',');
    if (p.Length < 3) { ReportError(); return false; }

    var objectTypeId = p[0].Trim();
    int count;
    if (!int.TryParse(p[1].Trim(), out count)) { ReportError(); return false; }
    int level;
    if (!int.TryParse(p[2].Trim(), out level)) { ReportError(); return false; }
    int foundCount = 0;
    for (int i = 0; i < gs.ObjectCount(); i++) {
      var o = gs.GetObjectByIndex(i) as DEObject;
      if (o == null) continue;
      if (o.objectTypeId != objectTypeId) continue;
      if (o.level < level) continue;
      ++foundCount;
    }

    return (foundCount >= count);
  } // UpgradeStructuresObjective

  /// <summary>
  /// Shared by build_structures (minLevel 1) and the two-part train_units form (minLevel 0). It
  /// counts objects of the first param's type at or above minLevel and compares the total with the
  /// second param.
  /// </summary>
  private bool CountObjectsWithIdObjective(DEGameState gs, int minLevel) {
    var p = typeParams.Split(',');
    if (p.Length < 2) { ReportError(); return false; }

    var objectTypeId = p[0].Trim();
    int count;
    if (!int.TryParse(p[1].Trim(), out count)) { ReportError(); return false; }
    int foundCount = 0;
    for (int i = 0; i < gs.ObjectCount(); i++) {
      var o = gs.GetObjectByIndex(i) as DEObject;
      if (o == null) continue;
      if (o.level < minLevel) continue;
      if (o.objectTypeId != objectTypeId) continue;
      ++foundCount;
    }

    return (foundCount >= count);
  } // CountObjectsWithIdObjective

  private void ReportError() {
    DEDebug.LogError("Error parsing parameters of objectiveId=" + _id);
  } // ReportError

  /// <summary>
  /// Returns true only for the call that pays out. The reward is deposited with a reason tag
  /// carrying the id, then _claimed is set so later calls fail IsClaimable, then the claim is sent
  /// to Analytics.
  /// </summary>
  public bool Claim(DEGameState gs) {
    if (!IsClaimable(gs)) return false;
    if (_claimed) return false;
    gs.DepositCurrency(reward, "claimObjectiveReward", "claimObjectiveReward:" + id);
    _claimed = true;
		Analytics.ClaimedObjective (id);
    return true;
  } // Claim

  public override string ToString() {
    return string.Format("[DEObjective: id={0}, claimed={1}, reward={2}, sortOrder={3}, level={4}, localizedTitle={5}, localizedDescription={6}, disabled={7}]", id, claimed, reward, sortOrder, level, localizedTitle, localizedDescription, disabled);
  } // ToString
} // class DEObjective
