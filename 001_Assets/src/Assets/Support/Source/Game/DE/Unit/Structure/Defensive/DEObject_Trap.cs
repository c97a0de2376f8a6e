/*
 * Base behaviour for one-cell traps that stay hidden during battle until a hostile unit comes
 * within range, then fire after a short delay and stay idle until rearmed. Update drives the
 * cycle. While hidden, Update_Hidden scans for units about once every sixteen calls, staggered by
 * object id; a match stores that unit and calls OnBecameVisible. While visible, Update_Visible
 * counts time, and after a quarter second it calls ForceDead, then Activate, then records
 * hitpoints in the battle summary. Subclasses override ActivatesTrap, OnBecameVisible and
 * Activate, and a "rearm" message buys the hitpoints back with cash.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class DEObject_Trap : DEObject_Structure {

	/// <summary>
	/// Unit that revealed the trap. It is set in Update_Hidden just before OnBecameVisible, and
	/// subclasses such as the anti-air trap aim Activate at it.
	/// </summary>
	protected	DEObject	objectThatTriggeredIt;

	// ------------------------------------------------------------
	// construction
	// ------------------------------------------------------------

	public DEObject_Trap()
	{
		// A one-by-one rectangle, matching the one-cell gridArea below.
		shape = new FShape_Rect(Vector2.one);
	}

	// ------------------------------------------------------------
	// attributes
	// ------------------------------------------------------------

	public	override	bool	allowBuildMultiple			{ get { return true; } }

	public	override	bool	canCoExistWithConnection	{ get { return true; } }

	public	override	Vector2	gridArea
	{
		get { return Vector2.one; }
	}

	public	override	bool	isNavigable
	{
		get { return true; }
	}

	public	override	bool	isTargetableByGroundUnits
	{
		get { return false; }
	}

	// ------------------------------------------------------------
	// visiblity
	// ------------------------------------------------------------

	public		bool	visible;

	/// <summary>
	/// Time since the trap was revealed. It is reset to 0 on each reveal and advanced by a fixed
	/// step per Update, not by real frame time.
	/// </summary>
	private		float	visibleTimer;

	// ------------------------------------------------------------
	// Update
	// ------------------------------------------------------------

	private	const	int	cyclesPerUpdate		= 15;	// Keeps load balanced on busy frames (e.g. explosions).
	/// <summary>
	/// Calls left to skip before the next scan. The value -1 means the counter has not been seeded
	/// from the id yet.
	/// </summary>
	private			int	loadBalance			= -1;

	// ------------------------------------------------------------
	// Update
	// ------------------------------------------------------------

	public	override	void	Update()
	{
		base.Update();

		// Traps act only in battle, while not upgrading and with hitpoints above zero. A trap with
		// no hitpoints stays idle until a rearm restores them.
		if (upgrading || hitPoints <= 0 || world.battleMode == false)
			return;

		if (!visible)
		{
			Update_Hidden();
		}
		else
		{
			Update_Visible();
		}
	}

	protected	virtual	bool	ActivatesTrap(DEObject o)
	{
		// Default trigger rule: any object that ground units can target. Traps themselves return
		// false here, so they never trigger each other.
		return o.isTargetableByGroundUnits;
	}

	private	void	Update_Hidden()
	{
		if (loadBalance < 0)
		{
			// Staggers traps across frames. For example, id 37 gives 37 % 15 = 7, so that trap
			// skips 7 calls before its first scan.
			loadBalance = id % cyclesPerUpdate;
		}

		if (loadBalance > 0)
		{
			loadBalance--;
			return;
		}

		// After a scan the counter restarts at 15, so the next scan comes on the 16th call.
		loadBalance = cyclesPerUpdate;

		// Searches a circle of radius attackRange around the trap. The result may be null, which
		// the loop condition allows for.
		List<DEObject_Unit>	units = world.GetObjectsInArea<DEObject_Unit>(new FShape_Circle(position2D, spreadsheet.attackRange), false);
		
		for (int i = 0; units != null && i < units.Count; i++)
		{
			// The first hostile unit that passes ActivatesTrap reveals the trap; break stops the
			// search so later units are ignored.
			if (!units[i].friendly && ActivatesTrap(units[i]))
			{
				visible			= true;
				visibleTimer	= 0;

				objectThatTriggeredIt = units[i];

				OnBecameVisible();

 				break;
			}
		}
	}

	private	void	Update_Visible()
	{
		// A fixed step of about 1/60 s, so the 0.25 threshold is crossed after roughly fifteen
		// visible updates.
		visibleTimer += 0.01666667f;

		if (visibleTimer > 0.25f)
		{
			// ForceDead runs before Activate, and the battle summary is updated only after both,
			// so it records the trap's state after firing.
			ForceDead();
			Activate();

			world.battleSummary.SetStructureHitpoints(this);
		}
	}

	// ------------------------------------------------------------
	// no hitpoint restoration for defensive structures
	// ------------------------------------------------------------

	public	override	void	RestoreHitpoints()				{}

	public	override	void	StartRecoveringHitpoints()		{}

	// ------------------------------------------------------------
	// Activation
	// ------------------------------------------------------------

	protected	virtual	void	OnBecameVisible()	{}

	public	virtual	void	Activate()
	{
		// activation code derived in subclass
	}

	// ------------------------------------------------------------
	// CalcDamagePerAttack
	// ------------------------------------------------------------

	protected	int	CalcDamageBonus()
	{
		// Returns 0, so CalcDamagePerAttack equals the spreadsheet damage and the bonus lines in
		// the info grid are skipped.
		int	totalBonus = 0;

		return totalBonus;
	}

	protected	int	CalcDamagePerAttack()
	{
		return spreadsheet.damagePerAttack + CalcDamageBonus();
	}

	// ------------------------------------------------------------
	// info grid
	// ------------------------------------------------------------

	public override	void	PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
		// Upgrade preview. Level is raised by one to read the next level's spreadsheet values,
		// then lowered again; every level++ needs its matching level-- or the structure is left at
		// the wrong level.
		if (forUpgrade && upgradeItemIndex < 0)
		{
			int	currentDamagePerAttack	= spreadsheet.damagePerAttack;

				level++;
				int	nextDamagePerAttack	= spreadsheet.damagePerAttack;
				level--;

				addContentLine.Invoke(Priralin.UIText.Get("damage"), UpgradeDeltaDelegate(currentDamagePerAttack, nextDamagePerAttack), false);

				currentDamagePerAttack = CalcDamageBonus();
				level++;
				nextDamagePerAttack = CalcDamageBonus();
				level--;

				// Bonus and total lines appear only when the next level has a positive bonus.
				if (nextDamagePerAttack > 0)
				{
					addContentLine.Invoke(Priralin.UIText.Get("damage_bonus"), UpgradeDeltaDelegate(currentDamagePerAttack, nextDamagePerAttack), false);

					currentDamagePerAttack = CalcDamagePerAttack();
					level++;
					nextDamagePerAttack = CalcDamagePerAttack();
					level--;
				
					addContentLine.Invoke(Priralin.UIText.Get("damage_total"), UpgradeDeltaDelegate(currentDamagePerAttack, nextDamagePerAttack), false);
				}

				// A null label and value with the flag set to true adds an empty separator line.
				addContentLine.Invoke(null, null, true);

			float	currentAttackRange		= spreadsheet.attackRange;

				level++;
				float	nextAttackRange		= spreadsheet.attackRange;
				level--;

				addContentLine.Invoke(Priralin.UIText.Get("attack_range"), UpgradeDeltaDelegate(currentAttackRange, nextAttackRange), false);
		}
		else
		{
			// The normal view passes delegates, so each value is read from the spreadsheet when
			// the line is displayed.
			addContentLine.Invoke(Priralin.UIText.Get("damage"), delegate(){
				return spreadsheet.damagePerAttack.ToString();
			}, false);

			if (CalcDamageBonus() > 0)
			{
				addContentLine.Invoke(Priralin.UIText.Get("damage_bonus"), delegate(){
					return "#FFFF00FF+" + CalcDamageBonus().ToString();
				}, false);

				addContentLine.Invoke(Priralin.UIText.Get("damage_total"), delegate(){
					return "#55FF55FF+" + CalcDamagePerAttack().ToString();
				}, false);
			}

			addContentLine.Invoke(null, null, true);	//	Empty line

			addContentLine.Invoke(Priralin.UIText.Get("attack_range"), delegate(){
				return spreadsheet.attackRange.ToString();
			}, false);
		}
	}
	
	// ------------------------------------------------------------
	// message handlers
	// ------------------------------------------------------------

	public	int	CalcCostToRearm()
	{
		// Only a fired trap (hitpoints at or below zero) costs anything to rearm; an armed trap
		// returns 0.
		if (hitPoints <= 0)
			return spreadsheet.costToRearm;
		else
			return 0;
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		string	objId = message.GetString("id");

		if (objId == "rearm")
		{
			// Rearming a trap that is still armed is logged and rejected without charging.
			if (hitPoints > 0)
			{
				DEDebug.LogError("Cannot rearm trap as it's not unarmed. Id=" + this.id);
				return false;
			}

			// If the cash deduction succeeds, the trap is refilled to full hitpoints with a sound
			// and an effect at its position. If it fails, nothing changes and false is returned.
			if (world.DeductCurrency(DECurrencyAmount.Create(DECurrencyType.Cash, CalcCostToRearm()), "rearm_silo", "rearm_silo"))
			{
				SetHitpoints(CalcMaxHitPoints());
				
				AudioManager.Play("ui_trap_rearm", position2D);
	
				RenderObjectManager.CreatePrefabEffect("Effects/TrapRearm", (Vector3)position2D, 1.0f, true);
			}
			else
			{
				DEDebug.LogError("Unable to deduct currency to re-arm trap!");
				return false;
			}

			return true;
		}

		// Any message other than "rearm" falls through to the base structure handler.
		return base.ProcessMessage(message);
	}
}
