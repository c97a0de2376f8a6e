using UnityEngine;
using Xunit;

// Rules of the core types as a town uses them: costs in each currency against the town's stock, and a unit's
// state machine switching between the states it registered by UnitStateId.
public class CoreTypesTownTests
{
    /// <summary>
    /// The default game state, with each extra object stored under "object0", "object1" and so on.
    /// </summary>
    static DEGameState Town(params DEObjectData[] objects)
    {
        var data = DEDefaultGameState.Create().ToData();
        for (int i = 0; i < objects.Length; i++)
            data.SetData("object" + i, objects[i]);
        return DEGameState.FromData(data);
    }

    static DEObjectData Bank(int id)
    {
        var data = new DEObjectData();
        data.SetString("objectTypeId", "bank");
        data.SetInt("id", id);
        data.SetVector2("pos", new Vector2(10.5f, 10.5f));
        data.SetInt("level", 1);
        data.SetFloat("hitPoints", 1000f);
        return data;
    }

    [Fact]
    public void CostIsAffordableOnlyInTheCurrencyTheTownHolds()
    {
        var town = Town(Bank(3));
        // Deposit returns the amount taken in; the bank gives the cash somewhere to go.
        int cash = town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Cash, 40), "test", "test");
        int totalCash, cashStorage;
        // The checks use the computed total rather than the 40 deposited.
        town.CalcTotalCurrency(DECurrencyType.Cash, out totalCash, out cashStorage);
        int gold = town.gold;

        Assert.True(cash > 0);
        Assert.True(town.HasCurrencyAmount(DECurrencyAmount.Create(DECurrencyType.Cash, totalCash)));
        Assert.False(town.HasCurrencyAmount(DECurrencyAmount.Create(DECurrencyType.Cash, totalCash + 1)));
        Assert.True(town.HasCurrencyAmount(DECurrencyAmount.Create(DECurrencyType.Gold, gold)));
        Assert.False(town.HasCurrencyAmount(DECurrencyAmount.Create(DECurrencyType.Gold, gold + 1)));

        // Paying takes the cost from the stock; what is left no longer covers the same cost twice over.
        Assert.True(town.DeductCurrency(DECurrencyAmount.Create(DECurrencyType.Cash, totalCash), "test", "test"));
        Assert.False(town.HasCurrencyAmount(DECurrencyAmount.Create(DECurrencyType.Cash, 1)));
        Assert.False(town.DeductCurrency(DECurrencyAmount.Create(DECurrencyType.Cash, 1), "test", "test"));
    }

    [Fact]
    public void MedicPursuesHealsWaitsAndDiesThroughItsOwnStateMachine()
    {
        // An attack in progress, run as the replay screen fast-forwards a battle: no rendering, no audio.
        RenderObjectManager.enabled = false;
        AudioManager.enabled = false;
        try
        {
            // A medic beside a wounded soldier of its side, the world updated frame by frame.
            var town = Town();
            town.battleMode = true;
            var medic = DEObjectFactory.Create<DEObject_Unit>("medic");
            var soldier = DEObjectFactory.Create<DEObject_Unit>("soldier");
            town.AddObject(medic);
            town.AddObject(soldier);
            medic.SetPosition(new Vector2(25.5f, 25.5f));
            // 0.7 apart on x, close enough that one update brings it into reach.
            soldier.SetPosition(new Vector2(26.2f, 25.5f));
            // Just below full, so it needs healing and one heal makes it whole.
            soldier.SetHitpoints(soldier.CalcMaxHitPoints() - 0.1f);
            Assert.Equal(UnitStateId.Idle, medic.stateMachine.currentStateId);

            // A state the medic never registered is refused and the unit stays where it is.
            Assert.False(medic.SetState(StateId.Biker_Berserk));
            Assert.Equal(UnitStateId.Idle, medic.stateMachine.currentStateId);

            // Idle finds the wounded soldier and pursues it; in reach, the pursue turns into healing (its attack).
            town.Update();
            Assert.Equal(UnitStateId.PursueMelee, medic.stateMachine.currentStateId);
            Assert.Same(soldier, medic.targetObject);
            town.Update();
            Assert.Equal(UnitStateId.AttackMelee, medic.stateMachine.currentStateId);
            Assert.Equal("attack", medic.animPlayer.currentAnimName);

            // The heal frame ("do") heals the soldier; once it is whole the medic goes back to idle.
            for (int i = 0; i < 120 && medic.stateMachine.currentStateId == UnitStateId.AttackMelee; i++)
                town.Update();
            Assert.True(soldier.IsHealthFull());
            Assert.Equal(UnitStateId.Idle, medic.stateMachine.currentStateId);

            // Idle then follows the soldier; already beside it and nobody to heal, the pursue gives way to waiting.
            town.Update();
            Assert.Equal(UnitStateId.IdleWithDelay, medic.stateMachine.currentStateId);

            // Hits take its hit points to 0: the next update switches it to dying, and the dead unit leaves the world.
            medic.TakeHit(medic.hitPoints, medic.hitPoints, Vector2.zero, soldier, false, false, false);
            town.Update();
            Assert.Equal(UnitStateId.Die, medic.stateMachine.currentStateId);
            Assert.Equal("die", medic.animPlayer.currentAnimName);
            // The dead unit is removed only after totalDeadFrames more updates.
            for (int i = 0; i < UnitState_Die.totalDeadFrames + 1; i++)
                town.Update();
            Assert.True(medic._markedAsRemoved);
        }
        finally
        {
            RenderObjectManager.enabled = true;
            AudioManager.enabled = true;
        }
    }

    // The home tutorial's cop raid: the car drives from the map's edge toward the cannon (in reach of nothing, it
    // does not unload where it spawned), the soldier it carries dies to hits, and a houseless crew member idling
    // at home goes back to its post without a shelter to stand in.
    [Fact]
    public void CopCarDrivesToTheCannonItsSoldierDiesToHitsAndHomelessCrewIdles()
    {
        RenderObjectManager.enabled = false;
        AudioManager.enabled = false;
        try
        {
            var town = Town();
            var mansion = (DEObject_Mansion)GameServer.AddStructure(town, "highCommand", new Vector2(25, 25));
            var cannon = GameServer.AddStructure(town, "cannon", new Vector2(28.5f, 19.5f));
            // One update with the structures placed, before battle mode is turned on.
            town.Update();
            town.battleMode = true;
            var car = mansion.DeployCopCar(1, new Vector2(25, 0));
            car.Enter(DEObjectFactory.Create<DEObject_Unit_Soldier>("soldier"));
            // Not friendly: the car attacks this town.
            car.friendly = false;
            (car.stateMachine.GetState((int)UnitState.AIState.Van_LookForStructures) as UnitState_Vehicle_PursuePosition).targetPosition = cannon.position2D + new Vector2(0, -2.5f);
            car.SetState((int)UnitState.AIState.Van_LookForStructures);
            for (int i = 0; i < 300; i++)
                town.Update();

            Assert.Equal((int)UnitState.AIState.Van_LookForStructures, car.stateMachine.currentStateId);
            // The car spawned at y = 0, and the cannon is at y = 19.5.
            Assert.True(car.position2D.y > 5, "the car drove toward the cannon");
            Assert.Single(car.carriedUnits);

            var soldier = car.DeployUnit(false);
            soldier.TakeHit(soldier.hitPoints, soldier.hitPoints, Vector2.zero, cannon, false, false, false);
            Assert.Equal(0f, soldier.hitPoints);

            // A houseless crew member's idle time runs out (300 to 650 frames): it goes back to its post, none here.
            var home = Town();
            home.battleMode = true;
            var thief = DEObjectFactory.Create<DEObject_Unit>("thief");
            thief.friendly = true;
            home.AddObject(thief);
            thief.SetPosition(new Vector2(10.5f, 40.5f));
            for (int i = 0; i < 700; i++)
                home.Update();
            Assert.Null(thief.house);
        }
        finally
        {
            RenderObjectManager.enabled = true;
            AudioManager.enabled = true;
        }
    }

    // A grenade's blast, its damage decaying with distance: past half its radius, a soldier near the edge loses fewer
    // hit points than one nearer the blast.
    [Fact]
    public void ABlastThatDecaysHurtsAUnitNearItsEdgeLessThanOneNearerTheBlast()
    {
        RenderObjectManager.enabled = false;
        AudioManager.enabled = false;
        try
        {
            var town = Town();
            town.battleMode = true;
            var grenadier = DEObjectFactory.Create<DEObject_Unit>("grenadier");
            var nearer = DEObjectFactory.Create<DEObject_Unit>("soldier");
            var nearEdge = DEObjectFactory.Create<DEObject_Unit>("soldier");
            // Each position below adds the soldier's radius, so the blast centre is 2.5 from the
            // nearer soldier's edge and 3.8 from the other's.
            float size = ((FShape_Circle)nearer.shape).radius;
            nearer.friendly = nearEdge.friendly = false;
            town.AddObject(nearer);
            town.AddObject(nearEdge);
            // The units must be in the world now, because the blast is applied at once without an
            // update.
            town.ProcessAddAndRemoveLists();
            nearer.SetPosition(new Vector2(25f + 2.5f + size, 25f));
            nearEdge.SetPosition(new Vector2(25f, 25f + 3.8f + size));
            float full = nearer.hitPoints;

            DEExplosion.Create(town, new Vector3(25f, 25f, 0f), 10f, 4f, null, null, true,
                DEExplosion.FLAG_DAMAGE_ATTACKING_UNITS, grenadier, true, false);

            Assert.True(nearer.hitPoints < full);
            Assert.True(full - nearEdge.hitPoints < full - nearer.hitPoints);
        }
        finally
        {
            RenderObjectManager.enabled = true;
            AudioManager.enabled = true;
        }
    }
}
