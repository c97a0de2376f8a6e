/*
 * Replays a recorded battle from serialized defender world, attacker world and command data, and
 * checks the outcome against the battle summary the client sent. DoSimulation builds a DEBattle
 * whose commands are read from battleData under "cycle_index" keys. It runs Update until HasEnded,
 * compares the final summary, and keeps the final game state in battleResult.
 * CalcHackingSuspicionLevel grades a replay from the client's lastCycle and from a dry run of
 * every command against a freshly restored world. Static helpers scan command keys and turn cycles
 * into time at 60 cycles per second.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Diagnostics;
using Priralin;

public class DEBattleSimulator
{
    /// <summary>
    /// At 60 cycles per second, 1800 cycles are 30 s and 12600 are 210 s, so maxSimulationCycles is
    /// 14400 cycles, or four minutes. It bounds every command-key scan here, while DEBattle uses
    /// maxBattleCycles to end a battle counted from its first command.
    /// </summary>
    public const int maxPreWaitCycles = 1800;
    public const int maxBattleCycles = 12600;
    public const int maxSimulationCycles = maxPreWaitCycles + maxBattleCycles;

    public const float timeoutSeconds = 100;

    private int battleId;
    private DEObjectData worldData;
    private DEObjectData attackingWorldData;
    private DEObjectData battleData;
    private DEObjectData reinforcementsData;

    /// <summary>
    /// Stays null until a simulation runs to its end; it is reset to null on invalid arguments and
    /// on any exception.
    /// </summary>
    public DEGameState battleResult = null;
    /// <summary>
    /// Passed unchanged into GetFinalBattleSummary when building the summary compared against the
    /// client's.
    /// </summary>
    public int minSkulls;
    public int maxSkulls;

    public DEBattleSimulator(
        int battleId,
        DEObjectData worldData,
        DEObjectData battleData,
        DEObjectData attackingWorldData,
        DEObjectData reinforcementsData,
        int minSkulls,
        int maxSkulls) {
        this.battleId = battleId;
        this.worldData = worldData;
        this.battleData = battleData;
        this.attackingWorldData = attackingWorldData;
        this.reinforcementsData = reinforcementsData;
        this.minSkulls = minSkulls;
        this.maxSkulls = maxSkulls;
    }

    public void DoSimulation() {
        try {
            DEDebug.Log ("===============================================================");
            DEDebug.LogError ("Simulating battle: " + battleId);
            DEDebug.Log ("===============================================================");

            battleResult = null;

            // The closure reads the battleData field each time it is called, so commands come
            // straight from the recorded data keyed by frame and index.
            Func<int, int, DEObjectData> retrieveCommand = (frameNumber, cycleCommand) => {
                return DEBattle.GetCommandFromBattleData(battleData, frameNumber, cycleCommand);
            };

            DEBattle simulator = new DEBattle(worldData, attackingWorldData, retrieveCommand);
            // Without this DEBattle keeps int.MaxValue, and the "no attackers left after the last
            // command" end condition could never fire.
            simulator.lastCommandCycle = GetLastCommandCycle(battleData);
            if (simulator.gameState == null || simulator.gameState.attacker == null || battleData == null) {
                DEDebug.LogError("BattleSimulator.Simulate() - invalid arguments.");
                return;
            }

            // A missing summary does not stop the replay; it only skips the comparison below.
            DEBattleSummary clientsBattleSummary = RetrieveClientProvidedBattleSummary();
            if (clientsBattleSummary == null) {
                DEDebug.LogWarning("Simulating a battle with clientsBattleSummary == null");
            }

            // REINFORCEMENTS
            simulator.gameState.reinforcementsData = reinforcementsData;

            // Each Update both applies that cycle's commands and checks the end conditions;
            // HasEnded turns true 100 updates after an end condition is reached.
            while (simulator.HasEnded() == false) {
                simulator.Update();
            }

            // The comparison only logs; battleResult is stored whether or not the summaries match.
            if (clientsBattleSummary != null && clientsBattleSummary.VerboseCompare(simulator.gameState.GetFinalBattleSummary(simulator.gameState.attacker, battleId, minSkulls, maxSkulls))) {
                DEDebug.Log("Battle results match!");
            }

            battleResult = simulator.gameState;

            // battleResult was taken first because Dispose shuts down and detaches the attacker
            // but leaves gameState itself in place.
            simulator.Dispose();
            simulator = null;
        }
        catch(Exception e) {
            DEDebug.LogError("Exception while simulating battleId=" + battleId + ": " + e + "\nStacktrace: " + e.StackTrace);
            battleResult = null;
        }
    }

    /// <summary>
    /// Keeps the highest cycle i that has a first command "i_0", scanning all 14400 cycles; keys
    /// "0_0", "120_0" and "121_1" give 120, because cycle 121 has no "_0" entry. Returns -1 when
    /// battleData is null or holds no such key.
    /// </summary>
    public static int GetLastCommandCycle(DEObjectData battleData) {
        int result = -1;
        if (battleData != null) {
            for (int i = 0; i < DEBattleSimulator.maxSimulationCycles; i++) {
                string key = i + "_0";
                if (battleData.ContainsKey(key)) {
                    result = i;
                }
            }
        }

        return result;
    }

    public DEBattleSummary RetrieveClientProvidedBattleSummary() {
        return RetrieveClientProvidedBattleSummarySt(battleData);
    }

    /// <summary>
    /// Each failure stage logs and returns null, so callers only need one null check.
    /// </summary>
    public static DEBattleSummary RetrieveClientProvidedBattleSummarySt(DEObjectData battleData) {
        if (battleData == null) {
            DEDebug.LogError("commandList is null");
            return null;
        }

        DEObjectData battleSummaryData = battleData.GetData("battleSummary");
        if (battleSummaryData == null) {
            DEDebug.LogWarning("battleSummaryData is null");
            return null;
        }

        DEBattleSummary clientsBattleSummary = DEBattleSummary.FromData(battleSummaryData);
        if (clientsBattleSummary == null) {
            DEDebug.LogError("Unable to restore summary from data");
            return null;
        }

        return clientsBattleSummary;
    }

    /// <summary>
    /// Truncates to whole seconds: 125 cycles are 2.083 s, which gives 2 s.
    /// </summary>
    public static TimeSpan CyclesToTimeSpan(int cycles) {
        float timeInSeconds = cycles * (1f / 60f);
        int s = (int)timeInSeconds;
        TimeSpan ts = new TimeSpan(0, 0, 0, s);
        return ts;
    }

    /// <summary>
    /// Elapsed 5000 cycles leaves 7600, which is 126 s, shown as "02:06"; elapsed values beyond
    /// maxBattleCycles clamp to "00:00".
    /// </summary>
    public static string CyclesElapsedToTimeRemainingString(int cycles) {
        int remainingCycles = DEBattleSimulator.maxBattleCycles - cycles;
        if (remainingCycles < 0) {
            remainingCycles = 0;
        }
        TimeSpan ts = CyclesToTimeSpan(remainingCycles);
        string temp = "0" + ts.Minutes + (ts.Seconds < 10 ? ":0" : ":") + ts.Seconds;
        return temp;
    }

    /// <summary>
    /// Dry run without simulating time: it restores both worlds, then feeds each recorded command
    /// through ProcessMessage in cycle and index order, up to the client's lastCycle, skipping
    /// "special_ability" commands. It returns false at the first rejected command.
    /// </summary>
    public bool CanRunAllDeployCommands() {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        DEGameState world = DEGameState.FromData(worldData);
        DEGameState attackingOrError = DEGameState.FromData(attackingWorldData);
        if (world == null || attackingOrError == null) {
            DEDebug.LogError("Unable to restore world or attacking world");
            return false;
        }

        // The attacker is attached before any command is processed, in the same way DEBattle sets
        // up its game state.
        world.attacker = attackingOrError;

        DEBattleSummary clientsBattleSummary = RetrieveClientProvidedBattleSummary();
        if (clientsBattleSummary == null) {
            DEDebug.LogError("We shouldn't be here as previous checked checked for this!");
            return false;
        }

        for (int cycDeploy = 0; cycDeploy < DEBattleSimulator.maxSimulationCycles && (clientsBattleSummary == null || cycDeploy <= clientsBattleSummary.lastCycle); cycDeploy++) {
            int index = 0;
            // Indices in a cycle are read from 0 upward, and the first missing index ends that
            // cycle.
            DEObjectData cmd = battleData.GetData(cycDeploy + "_" + index);
            while (cmd != null) {
                if (cmd.GetString("id") != "special_ability" && !world.ProcessMessage(cmd)) {
                    DEDebug.LogError("Failed processing replay command: " + cmd);
                    return false;
                }

                index++;
                cmd = battleData.GetData(cycDeploy + "_" + index);
            }
        }

        sw.Stop();
        DEDebug.Log("CanRunAllDeployCommands ran in " + sw.Elapsed);

        return true;
    }

    /// <summary>
    /// Reconstructs the units placed by "create" commands without running a battle. Each unit gets
    /// the level from its command and the restored world as its world, and is snapped to the grid.
    /// It is kept only if it lies within map bounds and is either allowed anywhere or on a tile
    /// where CanDeployUnitAt passes. Without a client summary the scan covers all
    /// maxSimulationCycles.
    /// </summary>
    public static List<DEObject_Unit> CalcAllDeployedUnits(DEObjectData worldData, DEObjectData battleData) {
        List<DEObject_Unit> deployed = new List<DEObject_Unit>();

        DEGameState world = DEGameState.FromData(worldData);

        DEBattleSummary clientsBattleSummary = RetrieveClientProvidedBattleSummarySt(battleData);

        for (int cycDeploy = 0; cycDeploy < DEBattleSimulator.maxSimulationCycles && (clientsBattleSummary == null || cycDeploy <= clientsBattleSummary.lastCycle); cycDeploy++) {
            int index = 0;
            DEObjectData cmd = battleData.GetData(cycDeploy + "_" + index);
            while (cmd != null) {
                if (cmd.GetString("id") == "create") {
                    string typeId = cmd.GetString("objectTypeId");
                    DEObject_Unit unit = DEObjectFactory.Create(typeId) as DEObject_Unit;
                    // The index has to advance before continue, or the same command would be
                    // fetched again forever.
                    if (unit == null) {
                        DEDebug.LogError("Couldn't create object with objectTypeId='" + typeId + "'");
                        index++;
                        cmd = battleData.GetData(cycDeploy + "_" + index);
                        continue;
                    }

                    unit.level = cmd.GetInt("level");
                    unit.world = world;

                    Vector2 pos = cmd.GetVector2("pos");
                    unit.SetPosition(pos);

                    unit.AlignToGrid();

                    if (Map.IsWithinBounds(unit.position2D)) {
                        if (unit.spreadsheet.allowDeployAnywhere || world.CanDeployUnitAt(unit.position2D)) {
                            deployed.Add(unit);
                        }
                    }
                }

                index++;
                cmd = battleData.GetData(cycDeploy + "_" + index);
            }
        }

        return deployed;
    }

    /// <summary>
    /// Checks run in order: a missing summary gives Moderate, a lastCycle outside 1..14400 gives
    /// Low, a rejected dry run gives Certain, and otherwise the result is None.
    /// </summary>
    public DEHackingSuspicionLevel CalcHackingSuspicionLevel() {
        DEBattleSummary clientsBattleSummary = RetrieveClientProvidedBattleSummary();
        if(clientsBattleSummary == null) {
            DEDebug.LogError("CalcHackingSuspicionLevel - DEHackingSuspicionLevel.Moderate (0) for battleId=" + battleId);
            return DEHackingSuspicionLevel.Moderate;
        }

        if (clientsBattleSummary.lastCycle <= 0 || clientsBattleSummary.lastCycle > DEBattleSimulator.maxSimulationCycles) {
            DEDebug.LogError("CalcHackingSuspicionLevel - DEHackingSuspicionLevel.Low (0) for battleId=" + battleId);
            return DEHackingSuspicionLevel.Low;
        }

        if (CanRunAllDeployCommands() == false) {
            DEDebug.LogError("CalcHackingSuspicionLevel - DEHackingSuspicionLevel.Certain (0) for battleId=" + battleId);
            return DEHackingSuspicionLevel.Certain;
        }

        return DEHackingSuspicionLevel.None;
    }

    /// <summary>
    /// Returns -1 as a failure value when the defender world cannot be restored.
    /// </summary>
    public int CalcDefenderPower() {
        DEGameState world = DEGameState.FromData(worldData);
        if(world != null) {
            return world.CalcPower(false);
        }
        else {
            DEDebug.LogError("Unable to compute defender's power.");
            return -1;
        }
    }
}
