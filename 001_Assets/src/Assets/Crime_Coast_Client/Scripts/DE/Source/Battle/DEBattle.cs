/*
 * Runs one battle cycle by cycle on a DEGameState restored from the defender's world, with the
 * attacker's world attached. Each Update advances the state, then pulls that cycle's commands
 * through retrieveBattleCommand at index 0, 1, 2… until one is null, validates and applies them,
 * and re-checks the end conditions. Create commands draw from a stock of attacker units keyed by
 * type and level. Callers construct it, optionally set lastCommandCycle, call Update until
 * HasEnded, then Dispose.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class DEBattle {
    /// <summary>
    /// Counts the Updates after the end condition; HasEnded compares it with 100.
    /// </summary>
    private int framesSinceBattleEndedConditionReached = 0;
    /// <summary>
    /// -1 until the first command arrives; that cycle then becomes the zero point of
    /// cyclesSinceBattleStarted.
    /// </summary>
    private int cycleWhenFirstCommandReceived = -1;
    public int lastCommandCycle = int.MaxValue;
    
    public DEBattle(
        DEObjectData worldData,
        DEObjectData attackerData,
        Func<int, int, DEObjectData> retrieveBattleCommand,
        Action<int, int, DEObjectData> onCommandSuccessfullyProcessed = null,
        DEDeathFrameData deathFrames = null) {
        this.retrieveBattleCommand = retrieveBattleCommand;
        this.onCommandSuccessfullyProcessed = onCommandSuccessfullyProcessed;

        _gameState = DEGameState.FromData(worldData, deathFrames);

        DEGameState attackerWorld = DEGameState.FromData(attackerData);
        if (attackerWorld == null) {
            DEDebug.LogErrorWithStackTrace("DEBattle.Reset(): Unable to create attackerWorld!");
        }
        else {
            // Runs before the unit stock is built from the attacker world.
            attackerWorld.ProcessAddAndRemoveLists();
        }

        this._gameState.attacker = attackerWorld;

        _attackersAvailableUnits = DEObjectQuantity.MakeAvailableUnitsList(attackerWorld);

        framesSinceBattleEndedConditionReached = 0;
        this._gameState.battleEndedConditionReached = false;
    }

    private DEGameState _gameState;
    public DEGameState gameState {
        get { return _gameState; }
    }

    public int currentCycle {
        get {
            return _gameState.updateCount;
        }
    }

    /// <summary>
    /// First command at cycle 40 and current cycle 100 give 60; before any command it stays 0, so
    /// the time limit cannot expire.
    /// </summary>
    public int cyclesSinceBattleStarted {
        get {
            return cycleWhenFirstCommandReceived >= 0 ? currentCycle - cycleWhenFirstCommandReceived : 0;
        }
    }

    public bool battleEndedConditionReached {
        get {
            return _gameState != null ? _gameState.battleEndedConditionReached : false;
        }
    }

    protected Dictionary<string, DEObjectQuantity> _attackersAvailableUnits;
    public Dictionary<string, DEObjectQuantity> attackersAvailableUnits {
        get {
            return _attackersAvailableUnits;
        }
    }

    private Func<int, int, DEObjectData> retrieveBattleCommand;
    private Action<int, int, DEObjectData> onCommandSuccessfullyProcessed;

    public void Dispose() {
        gameState.attacker.Shutdown();
        gameState.attacker = null;
        retrieveBattleCommand = null;
        onCommandSuccessfullyProcessed = null;
        _attackersAvailableUnits = null;
    }

    /// <summary>
    /// Commands are looked up with the updateCount as it stands after _gameState.Update().
    /// </summary>
    public void Update() {
        _gameState.Update();
        ProcessInputs();

        // Once the end is reached the flag is never re-evaluated, and add and remove lists are no
        // longer processed; only the grace counter advances.
        if(battleEndedConditionReached == false) {
            _gameState.ProcessAddAndRemoveLists();

            _gameState.battleEndedConditionReached = CheckBattleEndedCondition();

            if (battleEndedConditionReached) {
                gameState.SetUnitsBattleEndedState();
            }
        }
        else {
            framesSinceBattleEndedConditionReached++;
        }
    }

    public bool HasReceivedInputs() {
        return cycleWhenFirstCommandReceived >= 0;
    }

    public void ProcessInputs() {
        if (retrieveBattleCommand != null) {
            int frameIndexProcessed = _gameState.updateCount;
            int cycleCommandIndex = 0;
            DEObjectData data = retrieveBattleCommand(frameIndexProcessed, cycleCommandIndex);
            while (data != null) {
                // Marks the battle start on the first command fetched, even if that command is
                // then rejected.
                if (cycleWhenFirstCommandReceived == -1) {
                    cycleWhenFirstCommandReceived = currentCycle;
                }

                // The first call only checks that stock remains. The second, made after the game
                // state accepts the command, takes one unit, so rejected commands cost nothing. A
                // failure drops the rest of that cycle's commands.
                if (ValidateCommand(data, false) && _gameState.ProcessMessage(data)) {
                    ValidateCommand(data, true);

                    if (onCommandSuccessfullyProcessed != null) {
                        onCommandSuccessfullyProcessed(frameIndexProcessed, cycleCommandIndex, data);
                    }
                }
                else {
                    DEDebug.LogError("Failed processing battle command: " + data);
                    break;
                }

                cycleCommandIndex++;
                data = retrieveBattleCommand(frameIndexProcessed, cycleCommandIndex);
            }
        }
    }

    /// <summary>
    /// Any one of these checks ends the battle: time limit, retreat with no attackers, no attackers
    /// after the last command cycle, no attackers and no stock left, all structures destroyed, or a
    /// forced end.
    /// </summary>
    private bool CheckBattleEndedCondition() {
        if (cyclesSinceBattleStarted >= DEBattleSimulator.maxBattleCycles) {
            return true;
        }

        bool hasAttackingUnits = gameState.HasAttackingUnits();
        
        if(gameState.retreatStarted && hasAttackingUnits == false)
        {
            return true;
        }

        // With lastCommandCycle at -1, as set for data without commands, this ends the battle as
        // soon as no attacking units remain.
        if(hasAttackingUnits == false && _gameState.updateCount > lastCommandCycle)
        {
            // No new units, battle's over!
            return true;
        }

        int aotUnits = CountAttackersAvailableUnits();
        if (aotUnits == 0 && hasAttackingUnits == false) {
            return true;
        }

        if (gameState.CalcPercentageOfDestroyedStructures(forceIgnoreMansion: false) >= 1f) {
            return true;
        }

        if (_gameState.battleEndedForcefully) {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Only "create" commands are checked against the stock; all other ids pass.
    /// </summary>
    private bool ValidateCommand(DEObjectData command, bool postValidate) {
        if(command == null) {
            DEDebug.LogError("ValidateCommand - Command is null!");
            return false;
        }

        string id = command.GetString("id");
        if (id == "create") {
            DEObjectDescriptor desc = new DEObjectDescriptor();
            desc.objectTypeId = command.GetString("objectTypeId");
            desc.level = command.GetInt("level");

            DEObjectQuantity q = GetAttackersAvailableUnitsWithSpecs(desc);
            if (q != null && q.current > 0) {
                if (postValidate) {
                    q.GetAndRemoveNext();
                }
                return true;
            }

            DEDebug.LogError("Error validating Create command!");
            return false;
        }

        return true;
    }

    public int CountAttackersAvailableUnits() {
        int result = 0;
        if (attackersAvailableUnits != null) {
            foreach (var pair in attackersAvailableUnits) {
                result += pair.Value.current;
            }
        }
        return result;
    }

    public DEObjectQuantity GetAttackersAvailableUnitsWithSpecs(DEObjectDescriptor unitType) {
        if (_attackersAvailableUnits == null || _attackersAvailableUnits.Count <= 0) {
            return null;
        }

        if (unitType == null) {
            UserMessages.ReportId("select_unit_type_to_deploy");
            return null;
        }

        // A type id T at level 3 gives the key "T_level_3".
        string key = unitType.objectTypeId + "_level_" + unitType.level;
        if (!_attackersAvailableUnits.ContainsKey(key)) {
            DEDebug.LogError("Unit type not available");
            return null;
        }

        DEObjectQuantity q = _attackersAvailableUnits[key];

        return q;
    }
    
    /// <summary>
    /// Reports true when any stock entry's current count differs from its max.
    /// </summary>
    public bool HasAnyUnitBeenDeployed() {
        foreach (var kvp in attackersAvailableUnits) {
            if (kvp.Value.current != kvp.Value.max) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Frame 120 and command index 1 read the key "120_1".
    /// </summary>
    public static DEObjectData GetCommandFromBattleData(DEObjectData battleData, int frameIndex, int commandIndex) {
        if (battleData != null) {
            string key = frameIndex + "_" + commandIndex;
            return battleData.GetData(key);
        }

        return null;
    }

    /// <summary>
    /// Gives 100 further updates after the end condition before the battle counts as finished.
    /// </summary>
    public bool HasEnded() {
        return framesSinceBattleEndedConditionReached >= 100;
    }
}
