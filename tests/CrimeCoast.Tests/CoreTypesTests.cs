using System;
using Priralin;
using Xunit;

// Rules the jobs rest on from the core types: the settings and the clock the timecheck response installs,
// and the unit state ids that the shared unit states switch to under several names.
public class CoreTypesTests
{
    [Fact]
    public void TimecheckResponseInstallsSettingsAndServerTime()
    {
        // What DEBootProcess does with the timecheck response: serverDateTime, then gameSettings_new.
        DateTime serverTime = new DateTime(2026, 3, 4, 5, 6, 7);
        ServerTime.InitServerDateTime(serverTime);
        // Update after Init so serverNow runs on from serverTime.
        ServerTime.Update();

        var sent = new DEObjectData();
        sent.SetInt("snitchTimeIntervalHours", 6);
        // 3 is clamped down to 1.
        sent.SetFloat("snitchProbabilityOfBeingCaught", 3f);   // out of range: kept safe
        // 1 minute is raised to 5.
        sent.SetInt("clientTimeoutAndReloadMessageMinutes", 1); // too small: kept safe
        sent.SetBool("enableParty", false);
        // "3 G" is read as 3 gold.
        sent.SetString("cloaking_SingleStructureCost", "3 G");
        DE.InitSettings(DEGameSettings.FromData(sent));

        Assert.Equal(TimeSpan.FromHours(6), DE.snitchTimeInterval);
        Assert.Equal(1f, DE.settings.snitchProbabilityOfBeingCaught);
        Assert.Equal(5, DE.settings.clientTimeoutAndReloadMessageMinutes);
        Assert.False(DE.settings.enableParty);
        Assert.True(DE.settings.enableSnitching);             // not sent: the default
        Assert.Equal(DECurrencyType.Gold, DE.settings.costToCloakStructure.currencyType);
        Assert.Equal(3, DE.settings.costToCloakStructure.amount);

        TimeSpan offset = DE.serverNow - serverTime;
        // The offset allows up to a minute of time passing since InitServerDateTime.
        Assert.True(offset >= TimeSpan.Zero && offset < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public void StateNamesOfOneStateShareItsId()
    {
        // Units register their states under UnitStateId / DEObject.stateRegister_* names; the shared states
        // switch with StateType, DE.STATE_* and the intro's StateID names: each must reach the same slot.
        Assert.Equal(UnitStateId.Die, (int)StateType.Dead);
        Assert.Equal(UnitStateId.Die, DE.STATE_DIE);
        Assert.Equal(UnitStateId.Idle, (int)StateType.StandIdle);
        Assert.Equal(UnitStateId.Idle, (int)SelmebexGames.Base.StateID.IDLE);
        Assert.Equal(UnitStateId.PursueMelee, DE.STATE_MELEE_PURSUE);
        Assert.Equal(UnitStateId.PursueMelee, (int)StateType.MoveToAttack);
        Assert.Equal(UnitStateId.PursueMelee, (int)SelmebexGames.Base.StateID.PURSUE_DIST);
        Assert.Equal(UnitStateId.AttackMelee, DE.STATE_ATTACK);
        Assert.Equal(UnitStateId.AttackMelee, (int)StateType.StandDistanceAttackFormation);
        Assert.Equal(UnitStateId.AttackDistance, (int)StateType.StandDistanceAttack);
        Assert.Equal(UnitStateId.Retreat, (int)SelmebexGames.Base.StateID.SOLDIER_FLEE);
        Assert.Equal(UnitStateId.Victorious, (int)SelmebexGames.Base.StateID.CELEBRATE);
        Assert.Equal(UnitStateId.Jailed, (int)StateType.Jailed);
        // Both ids must stay below StateId.MAX.
        Assert.True(StateId.Dancing < StateId.MAX && StateId.Poisoned < StateId.MAX);
    }
}
