/// <summary>
/// Integer ids for unit states, numbered 0 to 30 as compile-time constants. The second block adds
/// no new ids: it gives existing slots further names, so Pursue_Distance, Chopper_Pursue_Target,
/// ClusterBomber_Pursue and Toucan_Pursue all equal Pursue, and Chopper_Die equals Dead. Two
/// aliases of one slot cannot both be case labels in the same switch, because C# rejects duplicate
/// case values. MAX is one past the highest id, Dancing at 30, so every valid id lies in 0 to MAX -
/// 1.
/// </summary>
public class StateId {
    public const int Idle = 0;
    public const int Idle_WithDelay = 1;
    public const int Idle_Sheltered = 2;
    public const int Idle_Home = 3;
    public const int Attack = 4;
    public const int EffectiveAttack = 5;
    public const int Pursue = 6;
    public const int Pursue_Position = 7;
    public const int TakeCover = 8;
    public const int IdleMove = 9;
    public const int Dead = 10;
    public const int Deploy = 11;
    public const int Build = 12;
    public const int Defeated = 13;
    public const int Victorious = 14;
    public const int Retreat = 15;
    public const int Retreat_Attack = 16;
    public const int Retreat_Pursue = 17;
    public const int Knockback = 18;
    public const int Jailed = 19;
    public const int JailedMove = 20;
    public const int ClubDeploy = 21;
    public const int HouseDeploy = 22;
    public const int SpecialAbility = 23;
    public const int Die = 24;
    public const int Patrol = 25;
    public const int TryToDock = 26;
    public const int Berserk = 27;
    public const int Bitten = 28;
    public const int Poisoned = 29;
    public const int Dancing = 30;

    // The same slots under the names the unit classes use.
    public const int Idle_Move = IdleMove;
    public const int Pursue_Distance = Pursue;
    public const int AttackFormation_Distance = Attack;
    public const int Attack_Distance = EffectiveAttack;
    public const int RetreatAttack = Retreat_Attack;
    public const int RetreatPursue = Retreat_Pursue;
    public const int Biker_Rage = SpecialAbility;
    public const int Biker_Berserk = Berserk;
    public const int Chopper_Idle = Idle;
    public const int Chopper_Pursue_Target = Pursue;
    public const int Chopper_Die = Dead;
    public const int Chopper_Patrol = Patrol;
    public const int Chopper_Pursue_Helipad = TryToDock;
    public const int ClusterBomber_Pursue = Pursue;
    public const int Planning_Step = Idle;
    public const int IdleAtHome = Idle_Home;
    public const int Toucan_Pursue = Pursue;
    
    public const int MAX = 31;
}
