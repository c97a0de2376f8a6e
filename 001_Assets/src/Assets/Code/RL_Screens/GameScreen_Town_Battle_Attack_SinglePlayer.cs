/*
 * Runs a single-player mission: the static entry builds a "new_battle_singleplayer" request and
 * loads the battle screen through the gang-size check. On activation it turns battle mode off on
 * the loaded target before the base setup, then clears the shared loaded data and the message
 * queue. It then removes loot from the target until what is left matches the level's recorded
 * amounts. On deactivation it queues a mission summary for the server and logs the result, and
 * Update forces battle mode back on each frame.
 */
using System;
using UnityEngine;
using Priralin;

public class GameScreen_Town_Battle_Attack_SinglePlayer : GameScreen_Town_Battle_Attack {

    /// <summary>
    /// Shared by the static entry and the screen instance: OnActivate and OnDeactivate both read
    /// it, so SinglePlayerAttack must run first; -1 until then.
    /// </summary>
    public static int levelId = -1;

    public static void SinglePlayerAttack(int levelId) {
        Action singlePlayerAttack = delegate {
            DEServerRequest serverData = new DEServerRequest();
            serverData.SetString("action","new_battle_singleplayer"); 
            serverData.SetInt("levelId", levelId);
            GameScreen_Town_Battle_Attack.displayNextButton = false;
            // Set inside the delegate, so the level id only changes when the attack action
            // actually runs.
            GameScreen_Town_Battle_Attack_SinglePlayer.levelId = levelId;
            GameScreen_Load.Go(GameScreenId.Town_BattleSinglePlayer, serverData);
        };

        DoAttackActionWithGangSizeVerificationAndWarnings (singlePlayerAttack);
    }
    
    public override void OnActivate (){
        DEObjectData attackerData = GameScreen_Load.loadedData.GetData("targetWorld");
        attackerData.SetBool("battleMode", false);
        GameScreen_Load.loadedData.SetData("targetWorld", attackerData);

        base.OnActivate ();

        GameScreen_Load.loadedData = null;
        GameScreen_Town_Battle_Attack.messageQueue = null;

        DESinglePlayerLevelInfo levelInfo = Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[levelId];

        int totalCash;
        int totalBadBlue;
        int includingStorages;
        world.CalcTotalCurrencyAvailableForLoot(DECurrencyType.Cash, out totalCash, out includingStorages);
        world.CalcTotalCurrencyAvailableForLoot(DECurrencyType.BadBlue, out totalBadBlue, out includingStorages);
        // Removes the surplus over what the level still holds. For example, 5000 cash available
        // with currency0Left 1200 removes 3800. If the level holds more than is available, the
        // amount is negative and nothing is removed.
        DeductCurrencyIncludingStorages(world,DECurrencyType.Cash, totalCash - levelInfo.currency0Left);
        DeductCurrencyIncludingStorages(world,DECurrencyType.BadBlue, totalBadBlue - levelInfo.currency1Left);
        
        UIHandler_TutorialController.AutoInitSinglePlayerMission(world);

        Analytics.LogScreen ("singlePlayerMission");
        Analytics.TrackFunnelEvent ("startSinglePlayerLevel", "level" + levelId, null); 
    }

    /// <summary>
    /// Takes currency in two passes, first from extractors of that currency and then from storages,
    /// stopping as soon as the amount is covered. Each withdrawal subtracts what Withdraw returns.
    /// </summary>
    void DeductCurrencyIncludingStorages(DEGameState gameState, DECurrencyType ct, int amountToDeduct) {
        for (int i = 0; amountToDeduct > 0 && i < gameState.ObjectCount(); i++) {
            DEObjectBase currentObject = gameState.GetObjectByIndex(i);
            if (currentObject is DEObject_Extractor && (currentObject as DEObject_Extractor).storage.GetCurrencyType() == ct) {
                (currentObject as DEObject_Extractor).UpdateInternalStorage();
                amountToDeduct -= (currentObject as DEObject_Extractor).storage.Withdraw(amountToDeduct);
                (currentObject as DEObject_Extractor).storage.ObtainStartingAmount();
            }
        }
        
        for (int i = 0; amountToDeduct > 0 && i < gameState.ObjectCount(); i++) {
            DEObjectBase currentObject = gameState.GetObjectByIndex(i);
            if (currentObject is DEObject_Storage) {
                amountToDeduct -= (currentObject as DEObject_Storage).Withdraw(ct, amountToDeduct);
				       (currentObject as DEObject_Storage).ObtainStartingAmounts();
            }
        }
    }

    public override void OnDeactivate() {
        
        DEBattleSummary summary = world.GetFinalBattleSummary(battle.gameState.attacker, -1, minSkulls, maxSkulls);
        
        summary.socialSharingSucceeded = UIHandler_RaidEnded.socialSharingSucceeded;
        // Reset after copying, so the next raid starts with the flag false.
        UIHandler_RaidEnded.socialSharingSucceeded = false;
        
        DEServerRequest serverData = new DEServerRequest();
        serverData.SetString("action","battle_singleplayer_missionsummary");
        serverData.SetInt("levelId", levelId);
        serverData.SetData ("battleSummary", summary.ToData ());
        Game.serverConnection.Enqueue (serverData); 
        
        if (summary.attackerWon) {
            Analytics.LogEvent ("singlePlayerVictory", "level" + levelId, "victory", levelId);
        } else {
            Analytics.LogEvent ("singlePlayerLoss", "level" + levelId, "loss", levelId);
        }
        
        base.OnDeactivate();
    }    
    
    public override void Update () {
        base.Update ();
        
        // Runs after the base update every frame, undoing the false set on the target during
        // OnActivate.
        world.battleMode = true;
    }
}
