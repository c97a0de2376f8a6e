/*
 * Town screen that holds a battle and its id, with a static lookup returning the active battle
 * screen's id, or -1 when another screen is current.
 */
using UnityEngine;
using Priralin;

public class GameScreen_Town_Battle : GameScreen_Town
{
	public DEBattle battle = null;
    public int battleId = -1;

	public GameScreen_Town_Battle() { }
    public virtual bool HasBattleStarted() { return true; }
	/// <summary>
	/// With no battle assigned, this reports false rather than ended.
	/// </summary>
	public bool HasBattleEnded() { return battle != null ? battle.HasEnded() : false; }
    public static int GetCurrentBattleId()
    {
        if (Game.currentScreen is GameScreen_Town_Battle)
        {
            return (Game.currentScreen as GameScreen_Town_Battle).battleId;
        }
        return -1;
    }
}
