/*
 * Concrete traps built on the trap base, each with its own ids, reveal sound and Activate effect.
 * The anti-air trap reacts only to air units that anti-air weapons can target and launches a
 * missile at the unit that triggered it. The jaws trap damages every hostile unit in range, and
 * the mine explodes at its position. The anti-vehicle mine keeps the mine's explosion but triggers
 * only on vehicles that ground units can target.
 */
using System.Collections.Generic;
using UnityEngine;

public class DEObject_Trap_AntiAir : DEObject_Trap {
	
	// ------------------------------------------------------------
	// identification
	// ------------------------------------------------------------
	
	public override string	objectTypeId
	{
		get { return "trap_antiair"; }
	}
	public override string	spreadsheetName
	{
		get { return "Structure_TrapAntiAir"; }
	}

	// ------------------------------------------------------------
	// attributes
	// ------------------------------------------------------------

	public	override	bool	canCoExistWithConnection	{ get { return false; } }

	// ------------------------------------------------------------
	// activation (trigger point invokes Activate)
	// ------------------------------------------------------------

	protected	override	void	OnBecameVisible()
	{
		AudioManager.Play("game_antiairtrap_becamevisible", this);
	}

	public	override	void	Activate()
	{
		base.Activate();

		// Guards the cast below. If the stored trigger is not an air unit, the error is logged and
		// no missile is launched.
		if (!(objectThatTriggeredIt is DEObject_Unit_Air))
		{
			DEDebug.LogError("DEObject_Trap_AntiAir - invalid target!");
			return;
		}

		float	delay = 0;

		// The missile launches with no delay and the trap's damage per attack, starting one unit
		// above the trap on the z axis.
		DEObject_Unit_Air_Airplane_AAMissile.Launch(this, objectThatTriggeredIt as DEObject_Unit_Air, delay, CalcDamagePerAttack(), position3D + new Vector3(0, 0, 1.0f), true, world);
	}

	protected	override	bool	ActivatesTrap(DEObject o)
	{
		// Replaces the ground-target rule, so only air units flagged as targetable by anti-air
		// weapons reveal this trap.
		return o is DEObject_Unit_Air && (o as DEObject_Unit_Air).isTargetableByAntiAirWeapons;
	}
}

public class DEObject_Trap_Jaws : DEObject_Trap {

	// ------------------------------------------------------------
	// identification
	// ------------------------------------------------------------

	public override string	objectTypeId
	{
		get { return "trap_jaws"; }
	}
	public override string	spreadsheetName
	{
		get { return "Structure_TrapJaws"; }
	}

	// ------------------------------------------------------------
	// activation (trigger point invokes Activate)
	// ------------------------------------------------------------

	protected	override	void	OnBecameVisible()
	{
		AudioManager.Play("game_jaws_becamevisible", this);
	}

	public	override	void	Activate()
	{
		base.Activate();

		AudioManager.Play("game_jaws_close", this);

		// Scans the area again at firing time instead of using the trigger. Every non-friendly
		// unit in attackRange at that moment is hit, with no ActivatesTrap check.
		List<DEObject_Unit>	units = world.GetObjectsInArea<DEObject_Unit>(new FShape_Circle(position2D, spreadsheet.attackRange), false);
		
		for (int i = 0; units != null && i < units.Count; i++)
		{
			if (!units[i].friendly)
			{	
				float	damagePerAttack	= CalcDamagePerAttack();
					// Each unit takes the full damage, with the direction from the trap to that
					// unit passed along.
					units[i].TakeHit(damagePerAttack, damagePerAttack, (units[i].position2D - position2D), this, false, true, false);
			}
		}
	}
}

public class DEObject_Trap_Mine : DEObject_Trap {
	
	// ------------------------------------------------------------
	// identification
	// ------------------------------------------------------------
	
	public override string	objectTypeId
	{
		get { return "trap_mine"; }
	}
	public override string	spreadsheetName
	{
		get { return "Structure_TrapMine"; }
	}

	// ------------------------------------------------------------
	// activation (trigger point invokes Activate)
	// ------------------------------------------------------------

	public	override	void	Activate()
	{
		base.Activate();

		string	effect = "Effects/MineExplosion";
			// When not in low UI quality, the effect path becomes "Effects/MineExplosion_High".
			if (!DEQualitySettings.uiLowQuality)
				effect += "_High";

		// The explosion is centred on the trap's 3D position and uses the trap's damage per
		// attack, and a camera shake goes with it.
		DEExplosion.Create(world, position3D, CalcDamagePerAttack(), 2.5f, effect, "game_mine_explode", true, 2, this);
		RenderObjectManager.CameraShakeEffect(0.5f, 80.0f, 5.0f, 10.0f);
	}

	protected	override	void	OnBecameVisible()
	{
		AudioManager.Play("game_mine_becamevisible", this);
	}
}

public class DEObject_Trap_Mine_Antivehicle : DEObject_Trap_Mine {
	
	// ------------------------------------------------------------
	// identification
	// ------------------------------------------------------------
	
	public override string	objectTypeId
	{
		get { return "trap_mineantivehicle"; }
	}
	public override string	spreadsheetName
	{
		get { return "Structure_TrapMineAntiVehicle"; }
	}
	
	// ------------------------------------------------------------
	// activation (trigger point invokes Activate)
	// ------------------------------------------------------------

	protected	override	bool	ActivatesTrap(DEObject o)
	{
		// Only vehicles that ground units can target set this mine off; other units pass over it.
		return o.isTargetableByGroundUnits && o is DEObject_Vehicle;
	}

	protected	override	void	OnBecameVisible()
	{
		// The reveal plays the structure-selection sound of this mine, not a dedicated reveal
		// sound.
		AudioManager.Play("ui_structure_selected_trap_mineantivehicle", this);
	}
}
