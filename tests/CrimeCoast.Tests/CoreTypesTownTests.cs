using UnityEngine;
using Xunit;

// Rules of the core types as a town uses them: costs in each currency against the town's stock, and a unit's
// state machine switching between the states it registered by UnitStateId.
public class CoreTypesTownTests
{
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
        int cash = town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Cash, 40), "test", "test");
        int totalCash, cashStorage;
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
    public void UnitStatesRegisteredByUnitStateIdAreTheOnesTheSharedStatesSwitchTo()
    {
        var town = Town();
        var medic = DEObjectFactory.Create<DEObject_Unit>("medic");
        town.AddObject(medic);
        medic.SetPosition(new Vector2(25.5f, 25.5f));
        Assert.Equal(UnitStateId.Idle, medic.stateMachine.currentStateId);

        // A state the medic never registered is refused and the unit stays where it is.
        Assert.False(medic.SetState(StateId.Biker_Berserk));
        Assert.Equal(UnitStateId.Idle, medic.stateMachine.currentStateId);

        // The shared states switch by StateType, DE.STATE_* and plain numbers (10 = dead, 15 = retreat);
        // each must find the state the medic registered under its UnitStateId.
        Assert.IsType<UnitState_Die>(medic.stateMachine.GetState((int)StateType.Dead));
        Assert.IsType<UnitState_Die>(medic.stateMachine.GetState(10));
        Assert.IsType<UnitState_Pursue_Medic>(medic.stateMachine.GetState(DE.STATE_MELEE_PURSUE));
        Assert.IsType<UnitState_Pursue_Medic>(medic.stateMachine.GetState((int)StateType.MoveToAttack));
        Assert.IsType<UnitState_Retreat>(medic.stateMachine.GetState(15));
        Assert.IsType<UnitState_RetreatPursue>(medic.stateMachine.GetState(17));
        Assert.IsType<UnitState_Jailed>(medic.stateMachine.GetState((int)StateType.Jailed));
        Assert.IsType<UnitState_Knockback>(medic.stateMachine.GetState(UnitStates.KNOCKED_BACK));
        Assert.IsType<UnitState_IdleMove>(medic.stateMachine.GetState(DEObject_Unit.State.ReturnToHouse));
    }
}
