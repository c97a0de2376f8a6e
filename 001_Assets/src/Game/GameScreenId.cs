/// <summary>
/// The game's screens, as Game registers and activates them.
/// </summary>
public enum GameScreenId
{
	INVALID = -1,
	Boot,
	Load,
	Town_Home,
	Town_Visit,
	Town_Battle,
	Town_BattleReplay,
	Town_BattleSinglePlayer,
	Town_Intro,
	CityPlannerSelector,
	Town_CityPlanner,
}
