/*
 * Defines the shared base for combat units: movement state, targeting, damage handling, the
 * power-aura invincibility and scale effect, and the sprite animation player that is rebuilt when
 * the unit's level changes. Each frame, Update advances the animation, then the state machine,
 * then position and crosshair bookkeeping, then counts down the aura and eases the sprite scale.
 * Target searches go through the world's closest-object query, with filters that depend on which
 * side the unit is on. Static caches keep housing space and training time per type and level,
 * reading each value once from a temporary factory-built object. TrainingQueueItem adds a start
 * time to a descriptor's saved data.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public abstract class DEObject_Unit : DEObject {

	// State ids by the names the structures use (same slots as StateId).
	public static class State {
		/// <summary>
		/// Idle and stateIdFindAndKillTargetsInRange both resolve to StateId.Idle, so setting
		/// either one enters the same state.
		/// </summary>
		public const int Idle = StateId.Idle;
		public const int ReturnToHouse = StateId.IdleMove;
		public const int Prison = StateId.Jailed;
		public const int PrisonHarmless = StateId.JailedMove;
	}
	public const int stateIdFindAndKillTargetsInRange = StateId.Idle;


	// ------------------------------------------------------------
	// Power aura
	// ------------------------------------------------------------

	public			 int powerAuraFrames				= 0;
	/// <summary>
	/// Stays true while the frame countdown is positive; Update lowers it by one each frame, so a
	/// value of 30 lasts 30 updates unless something raises it again.
	/// </summary>
	public			bool isInPowerAura					{ get { return powerAuraFrames > 0; }}
	protected	   float powerAuraScaleMultiplier		= 1.0f;

	// ------------------------------------------------------------
	// special ability
	// ------------------------------------------------------------

	public virtual	string	specialAbilityTextId		{ get { return null; }}
	public			  bool	hasSpecialAbility			{ get { return specialAbilityTextId != null; }}

	public virtual	void	ActivateSpecialAbility()	{}
	public virtual	bool	IsSpecialAbilityAvailable()	{ return false; }

	// ------------------------------------------------------------
	// Data Encapsulation
	// ------------------------------------------------------------

	public override bool ignoredByDeathRecorder				{ get { return false; }}
	public virtual float GetAttackRange()					{ return spreadsheet.attackRange; }

	/// <summary>
	/// Starts at -1, so it never equals a real level and the first animPlayer read always builds a
	/// player.
	/// </summary>
	private			int	_animPlayerLevel		= -1;	// level set in construction, used to support SpriteAnimPlayer live re-creation on level-up.
	
	// ------------------------------------------------------------
	// dynamic spritesheet support
	// ------------------------------------------------------------

	public	new	SpriteAnimPlayer animPlayer
	{
		// Builds a new player when none exists or when level has changed since the last build. It
		// carries over the current animation name, facing, looping flag and frame number so
		// playback continues on the new sprite sheet.
		get
		{
			// reconstruct SpriteAnimPlayer if requested level has changed.
			// this will support live swapping out of a new SpriteAnimPlayer instance, keeping current playback configuration.

			if (_animPlayer != null && level == _animPlayerLevel)
				return _animPlayer;	// no change

			//

			string	savedAnimName	= null;				// live-edit anim name (no change if level change is between levels with same animname)
			int		savedFrameNumber = -1;				// live-edit frame number (no change if level change is between levels with same animname & numframes)
			Facing	savedFacing			= Facing.None;	// facing attribute, if any
			bool	savedIsLooping		= false;

			// With no previous player the saved name stays null and the new player is returned
			// without an animation set.
			if (_animPlayer != null)
			{
				savedAnimName			= _animPlayer.currentAnimName;
				savedFrameNumber		= _animPlayer.GetCurrentFrameNumber();
				savedFacing				= _animPlayer.currentAnimFacing;
				savedIsLooping			= _animPlayer.isAnimLooping;
			}

			_animPlayer = SpriteAnimPlayer.Create(spreadsheet.atlasPath, spreadsheet.spritePrefix);
			_animPlayerLevel = level;

			if (savedAnimName != null)
			{
				// Facing.None means the old animation had no facing, so the overload without a
				// facing is used.
				if (savedFacing != Facing.None)
				{
					_animPlayer.SetAnim(savedAnimName, savedFacing, savedIsLooping);
				}
				else
				{
					_animPlayer.SetAnim(savedAnimName, savedIsLooping);
				}

				_animPlayer.SetFrameNumber(savedFrameNumber);
			}

			return _animPlayer;
		}
	}

	// ------------------------------------------------------------
	// state machine
	// ------------------------------------------------------------

	private	UnitStateMachine	_stateMachine;

	public	UnitStateMachine	stateMachine	{ get { return _stateMachine; } }

	public DEObject_Unit()
	{
		// The circle radius and starting hitpoints come from spreadsheet, so it must already
		// resolve when the constructor runs.
		_stateMachine = new UnitStateMachine();

		float collideRadius = spreadsheet.collisionRadius;
		shape = new FShape_Circle(collideRadius);

		SetHitpoints(CalcMaxHitPoints());

		_takeHitParticleEffectType	= "Effects/TakeHit_Character";
		_takeHitSoundEffectType		= "character_take_hit";

		powerAuraScaleMultiplier = DE.settings.powerAuraScaleMultiplier;
	}

	//just to remind everyone, this is not used for saving/loading OR Update
	public override bool		isSavedWithGameState				{ get { return false; } }

	public override FShape_Rect	outerBounds
	{
		get
		{
			FShape_Circle	c = shape as FShape_Circle;
			if (c != null)
			{
				// The bounds are a square with side equal to the circle's diameter; radius 0.4
				// gives a 0.8 by 0.8 rect at position2D.
				return new FShape_Rect(position2D, new Vector2(c.radius * 2, c.radius * 2));
			}
			else
			{
				// Any shape other than a circle falls back to a 1 by 1 rect so callers still get
				// bounds.
				DEDebug.LogError("Not possible to convert bounding shape of unit. Returning default value.");
				return new FShape_Rect(position2D, Vector2.one);
			}
		}
	}

	public override void AlignToGrid()
	{
		Vector2	p = position2D;

		// Adding 0.5, rounding and subtracting 0.5 snaps to the nearest half-integer; x = 3.2
		// gives Round(3.7) = 4, so 3.5, and x = 4.1 gives Round(4.6) = 5, so 4.5.
		p.x	= DEMath.Round(p.x + 0.5f) - 0.5f;
		p.y	= DEMath.Round(p.y + 0.5f) - 0.5f;

		// Only x and y are replaced; the z value of the current 3D position is kept.
		Vector3	p3 = position3D;
		p3.x	= p.x;
		p3.y	= p.y;
		SetPosition(p3);
	}

	// ------------------------------------------------------------
	// target object tracking
	// ------------------------------------------------------------

			DEObject _targetObject;
	public	DEObject	targetObject
	{
		get	{ return _targetObject; }
		set	{ _targetObject = value; }
	}

	// ------------------------------------------------------------
	// GoToNewIdlePosition
	// ------------------------------------------------------------

	public	void	GoToNewIdlePosition()
	{
		Vector3	target;
		// The unit is placed straight at the chosen point with no walk; if no point is found it
		// stays where it is and an error is logged.
		if (UnitState_IdleMove.SelectNewIdleTargetPosition(this, out target))
		{
			SetPosition(target);
		}
		else
		{
			DEDebug.LogError("Unable to go to target location");
		}
	}

	// ------------------------------------------------------------
	// attributes
	// ------------------------------------------------------------

			bool	registeredKilled	= false;

	public	bool	friendly;

	protected	bool	_isRangedAttackUnit;
	
	public	bool	isRangedAttackUnit			{ get { return _isRangedAttackUnit; } }
	
	public	int houseId = -1;
	public	void	RegisterKilledUnit()
	{
		// Guards against counting the same death twice in the battle summary.
		if (registeredKilled) return;

		//units not defending
		if (!friendly)
		{
			// Attackers with no house id return here without setting the flag, so nothing is
			// recorded for them and a later call runs these checks again.
			if(houseId < 0) return;
			world.battleSummary.AddKilledAttackingHousedUnit(HousedUnit.FromUnit(this));
		}

		//defensive units
		else if (house != null)
		{
			// A defender whose house has no matching housed-unit entry is only warned about and
			// left unflagged; a defender with no house skips this block and records only its
			// position.
			HousedUnit hu = house.GetHousedUnit(this);
			if(hu == null)
			{
				DEDebug.LogWarning("Unit with a house doesn't have a housed unit");
				return;
			}
			world.battleSummary.AddKilledDefendingHousedUnit(hu);
		}

		world.battleSummary.AddKilledUnitPosition(position2D);

		registeredKilled = true;
	}

	// ------------------------------------------------------------
	// housing
	// ------------------------------------------------------------

	public	DEObject_UnitStorage	house;

	// ------------------------------------------------------------
	// scale based on power aura
	// ------------------------------------------------------------

		float currentScale	= 1.0f;

	public	virtual	float spriteScale	{ get { return currentScale; } }

	// ------------------------------------------------------------
	// factory
	// ------------------------------------------------------------

	public	virtual	bool	canPopulateDefensiveStructures	{ get { return true; } }

	public	virtual	bool	canBeSentToOtherPlayers			{ get { return true; } }

	// ------------------------------------------------------------
	// frame update
	// ------------------------------------------------------------

	public	override	void	Update()
	{
		// Order matters: the animation advances before the state machine runs, and the aura
		// counter is decremented before scaling, so on the frame it reaches zero the scale already
		// starts shrinking.
		base.Update();
		animPlayer.Update(this);
		stateMachine.Update();

		VerticalPositionHack();

		Update_CrossHairEffect();

		if (powerAuraFrames > 0) powerAuraFrames--;

		// The scale moves 0.05 per frame and stops only once it passes the bound, so with a
		// multiplier of 1.12 it goes 1.05, 1.10, 1.15 and stays at 1.15.
		if (isInPowerAura && currentScale < powerAuraScaleMultiplier)
		{
			currentScale += 0.05f;
		}

		if (!isInPowerAura && currentScale > 1.0f)
		{
			currentScale -= 0.05f;
		}
    }

	// ------------------------------------------------------------
	// crosshair effect
	// ------------------------------------------------------------

	private				DEObject	lastKnownTarget;
	protected	virtual	void		Update_CrossHairEffect()
	{
		// Keeps the most recent non-null target, so lastKnownTarget still holds it after
		// targetObject is cleared.
		if (lastKnownTarget != targetObject && targetObject != null)
			lastKnownTarget = targetObject;
	}

	// ------------------------------------------------------------
	// SpriteAnimPlayer
	// ------------------------------------------------------------

	public	SpriteAnimPlayer	_animPlayer;

	// ------------------------------------------------------------
	// AnimPlayer
	// ------------------------------------------------------------

	public	bool				shouldFadeOut;

	// ------------------------------------------------------------
	// SetState
	// ------------------------------------------------------------

	public	bool	SetState(int s)
	{
		return stateMachine.SetState(s);
	}

	// ------------------------------------------------------------
	// Vertical position hack: this is so dirty, even more dirty than before...
	// ------------------------------------------------------------

	protected virtual void VerticalPositionHack()
	{
		// Because && binds tighter than ||, the reset applies when the unit is raised with no
		// house, or when it has a house with no hitpoints left, whatever its height.
		if ((_verticalPos > 0) && (house == null) || ((house != null) && (house.hitPoints <= 0)))
		{
			// States 10 and 18 keep their vertical position even when the conditions above hold.
			if (stateMachine.currentStateId != 10 && stateMachine.currentStateId != 18)
			{
				_verticalPos = 0;
			}
		}
	}
	
	// ------------------------------------------------------------
	// Find*Func
	// ------------------------------------------------------------

	public	bool	FindNonShelteredTargetUnit(DEObject obj)
	{
		// Adds to FindTargetFunc's rules that the object must be a unit and not sheltered, so
		// structures and sheltered units are rejected.
		if (FindTargetFunc<DEObject_Unit>(obj))
		{
			if (obj is DEObject_Unit)
			{
				DEObject_Unit	u = obj as DEObject_Unit;

				if (!u.IsSheltered())
					return true;
			}
		}

		return false;
	}
	public	bool	FindTargetFunc<T>(DEObject obj) where T : DEObject
	{
		T	t = obj as T;

		// Rejects objects not of type T, objects ground units can't target, walls and dead
		// objects; units on the same side as this one are rejected next.
		if (t == null || !t.isTargetableByGroundUnits || t is DEObject_Wall)
			return false;

		DEObject_Unit	enemy = t as DEObject_Unit;

		if (enemy != null && enemy.friendly == friendly)
			return false;

		return (t.hitPoints > 0);
	}
	public	bool	FindTargetFuncFavorDefensiveStructure(DEObject o)
	{
		if (!o.isTargetableByGroundUnits)
			return false;

		DEObject_Unit	unit = o as DEObject_Unit;
		// Living friendly units match whatever side this unit is on; structures match only when
		// defensive and neither a wall nor removable.
		if (unit != null)
			return (unit.friendly == true) && (unit.hitPoints > 0);

		DEObject_Structure	structure = o as DEObject_Structure;
		if (structure != null)
			return (!(structure is DEObject_Wall) && !(structure is DEObject_Removable) && (structure.hitPoints > 0) && structure.isDefensive);

		return false;
	}
	public DEObject FindTarget_FavorStructure()
	{
		DEObject target = null;

		// Non-friendly units search every object with FindTargetFunc, which lets structures be
		// chosen; friendly units search only living, targetable enemy units.
		if (!friendly)
		{
			target = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, new DEGameState.FindClosestObjectCriteria<DEObject>(this.FindTargetFunc<DEObject>));
		}
		else
		{
			target = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, delegate(DEObject_Unit unit) {
				return unit != null			&&
						!unit.friendly		&&
						 unit.hitPoints > 0	&&
						 unit.isTargetableByGroundUnits;
			});
		}

		return target;
	}
	public DEObject FindTarget_FavorUnitThenStructure()
	{
		DEObject target = null;
		// This first search does not check isTargetableByGroundUnits; only when no living enemy
		// unit is found does it fall back to FindTarget_FavorStructure.
		target = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, delegate(DEObject_Unit unit) {
			return unit != null			&&
					unit.friendly != friendly		&&
					unit.hitPoints > 0;
		});
		if (target == null)
		{
			target = this.FindTarget_FavorStructure();
		}

		return target;
	}
	// This is created to resolve the problem which tank could keep shooting wall because it is closest target
	public DEObject FindTarget_ClosestEnemyUnit()
	{
		DEObject target = null;
		// Only units are searched, so a wall can never be chosen even when it is the closest
		// object.
		target = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, delegate(DEObject_Unit unit) {
			return unit != null			    &&
					unit.friendly != friendly    &&
					unit.hitPoints > 0           &&
					unit.isTargetableByGroundUnits;
		});
		return target;
	}
	// ------------------------------------------------------------
	// TakeHit implementation should first give house a chance to take the hit
	// ------------------------------------------------------------

	public	Vector2	lastHitDirection;

	public	override	void	TakeHit(float points, float spreadsheetPoints, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage, bool forceTakeHitEffect)
	{
		// Invincible unit
		if (isInPowerAura)
			return;

		// A sheltered unit's house gets the first chance to absorb the hit; when it does, the unit
		// loses no hitpoints and lastHitDirection is not updated.
		if (IsSheltered() && house != null)
		{
			if (house.AbsorbHit(this, points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage))
				return;
		}

		base.TakeHit(points, spreadsheetPoints, hitDirection, attacker, createTakeHitEffect, isAreaDamage, forceTakeHitEffect);

		lastHitDirection = hitDirection;
	}

	// ------------------------------------------------------------
	// IsSheltered / ComputeAttackRange / HasClearShotToTarget
	// ------------------------------------------------------------

	public	bool	IsSheltered()
	{
		// Units stored in a House or Mansion are never sheltered, even when standing at their
		// slot.
		if (house is DEObject_House || house is DEObject_Mansion)	return false;

		if (house != null && (house.hitPoints > 0))
		{
			Vector3	basePos3D	= house.position3D;
			Vector3	position	= basePos3D + house.GetRelativeIdlePositionForHousedUnit(this);
			float	distance	= (position2D - (Vector2)position).sqrMagnitude;

			// The unit counts as sheltered only within about 0.707 units of its idle slot, since
			// the squared distance must be under 0.5.
			return distance < 0.5f;
		}

		return false;
	}
	public	virtual	float	ComputeAttackRange()
	{
		// Only ranged units that are sheltered use the sheltered range; all others use
		// GetAttackRange.
		return isRangedAttackUnit && IsSheltered() ? spreadsheet.shelteredAttackRange : GetAttackRange();
	}
	public bool HasClearShotToTarget()
	{
		return HasPositionGotClearShotToTarget(position2D);
	}
	public bool HasPositionGotClearShotToTarget(Vector2 pos)
	{
		if (targetObject == null)			return false;
		// Both the target and the start position must lie on valid tiles, or the shot is reported
		// as blocked.
		if (!Map.IsValidTileIndex(Map.PositionToTileIndex(targetObject.position2D)))	return false;
		if (!Map.IsValidTileIndex(Map.PositionToTileIndex(pos)))						return false;

		DEObject_Structure[]	navigationData		= world.navigationGrid;
		Vector2					vecFromThisToTarget	= targetObject.position2D - pos;
		// The line is sampled in steps of one tenth of its length; from (0,0) to a target at (5,0)
		// it checks (0.5,0) through (4.5,0) and stops there, where the squared distance 0.25 is no
		// longer above 0.25.
		Vector2					vecStep				= vecFromThisToTarget * 0.1f;

		// The occupant of the shooter's own cell is ignored along the path, as is the target
		// itself.
		DEObject				lastCellOccupant		= navigationData[Map.PositionToTileIndex(pos)];
		Vector2					currentPos				= pos;

		do
		{
			currentPos				+= vecStep;
			DEObject	cellOccupant = navigationData[Map.PositionToTileIndex(currentPos)];

			// Any other structure on the navigation grid that ground units can target blocks the
			// shot.
			if (cellOccupant != null && cellOccupant != lastCellOccupant && cellOccupant.isTargetableByGroundUnits && cellOccupant != targetObject)
				return false;
		}
		while ((currentPos - targetObject.position2D).sqrMagnitude > 0.25f);

		return true;
	}

	// ------------------------------------------------------------
	// populate grid (e.g. for UI info grid)
	// ------------------------------------------------------------

	public override	void	PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
		// Lines are added in a fixed order: weapon lines, a blank line if there were any, the base
		// class lines, the damage line, housing space if positive, and a final blank line.
		bool	hasWeaponText	= false;

		if (spreadsheet.weaponTextId != null)
		{
			// The value is a delegate, so the text is read each time the grid shows it.
			addContentLine.Invoke(Priralin.UIText.Get("weapon"), delegate(){
				return "#FFFF00FF" + Priralin.UIText.Get(spreadsheet.weaponTextId);
			}, false);

			hasWeaponText = true;
		}

		if (spreadsheet.weaponSecondaryTextId != null)
		{
			addContentLine.Invoke(Priralin.UIText.Get("weapon_secondary"), delegate(){
				return "#FFFF00FF" + Priralin.UIText.Get(spreadsheet.weaponSecondaryTextId);
			}, false);

			hasWeaponText = true;
		}

		if (hasWeaponText)
		{
			addContentLine.Invoke(null, null, true);	//	Empty line
		}

		//  Base Populate
		base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

		//	Populate self
		if (forUpgrade && upgradeItemIndex < 0)
		{
			int	currentDamagePerAttack	= spreadsheet.damagePerAttack;

				// Level is raised for a moment only to read the next level's spreadsheet values,
				// then lowered again before anything else runs, so the unit's level is unchanged
				// afterwards.
				level++;
				int	nextDamagePerAttack	= spreadsheet.damagePerAttack;
				level--;

				addContentLine.Invoke(Priralin.UIText.Get("damage_per_second"), UpgradeDeltaDelegate(currentDamagePerAttack, nextDamagePerAttack), false);
		}
		else
		{
			addContentLine.Invoke(Priralin.UIText.Get("damage_per_second"), delegate(){
				return spreadsheet.damagePerAttack.ToString();
			}, false);
		}

		if (spreadsheet.housingSpace > 0)
		{
			addContentLine.Invoke(Priralin.UIText.Get("housing_space"), delegate(){
				return spreadsheet.housingSpace.ToString();
			}, false);
		}

		addContentLine.Invoke(null, null, true);	//	Empty line
	}

	// ------------------------------------------------------------
	// GetHousingSpace - get cached housing space for unit.
	// ------------------------------------------------------------

	private	static Dictionary<string, Dictionary<int, int>>			_housingSpaceCache = new Dictionary<string, Dictionary<int, int>>();
	/// <summary>
	/// Both caches are keyed by object type id and then by level; entries are only added, never
	/// removed, and last for the lifetime of the process.
	/// </summary>
	private	static Dictionary<string, Dictionary<int, TimeSpan>>	_timeToTrainCache = new Dictionary<string, Dictionary<int, TimeSpan>>();

	public	static			int	GetHousingSpace(string objectTypeId, int level)
	{
		// A null or empty type id or a negative level logs an error and returns 0 without touching
		// the cache.
		if (objectTypeId == null || objectTypeId.Length <= 0 || level < 0)
		{
			DEDebug.LogError("GetHousingSpace: invalid params");
			return 0;
		}

		Dictionary<int, int>	levelHouseSpaceMap = null;

		if (_housingSpaceCache.ContainsKey(objectTypeId))
		{
			levelHouseSpaceMap = _housingSpaceCache[objectTypeId];
 		}
		else
		{
			levelHouseSpaceMap = new Dictionary<int, int>();
			_housingSpaceCache.Add(objectTypeId, levelHouseSpaceMap);
		}

		if (!levelHouseSpaceMap.ContainsKey(level))
		{
			// build object level if not already in cache.

			DEObject	temporary_unitObject = DEObjectFactory.Create(objectTypeId);
			temporary_unitObject.level = level;

			int	housingSpace = temporary_unitObject.spreadsheet.housingSpace;

			levelHouseSpaceMap.Add(level, housingSpace);
		}

		int	housingSpaceFromCache = levelHouseSpaceMap[level];

		return housingSpaceFromCache;
	}
	public static TimeSpan GetTimeToTrain(string objectTypeId, int level)
	{
		// Invalid input returns TimeSpan.Zero and leaves the cache unchanged, the same pattern as
		// GetHousingSpace.
		if (objectTypeId == null || objectTypeId.Length <= 0 || level < 0)
		{
			DEDebug.LogError("GetHousingSpace: invalid params");
			return TimeSpan.Zero;
		}

		Dictionary<int, TimeSpan>	levelHouseSpaceMap = null;

		if (_timeToTrainCache.ContainsKey(objectTypeId))
		{
			levelHouseSpaceMap = _timeToTrainCache[objectTypeId];
		}
		else
		{
			levelHouseSpaceMap = new Dictionary<int, TimeSpan>();
			_timeToTrainCache.Add(objectTypeId, levelHouseSpaceMap);
		}

		if (!levelHouseSpaceMap.ContainsKey(level))
		{
			// build object level if not already in cache.

			DEObject temporary_unitObject = DEObjectFactory.Create(objectTypeId);
			temporary_unitObject.level = level;

			TimeSpan housingSpace = temporary_unitObject.spreadsheet.timeToTrain;

			levelHouseSpaceMap.Add(level, housingSpace);
		}

		TimeSpan housingSpaceFromCache = levelHouseSpaceMap[level];

		return housingSpaceFromCache;
	}

	// ------------------------------------------------------------
	// Calc damage per attack
	// ------------------------------------------------------------

	public	virtual	float	CalcDamagePerAttack(DEObject target)
	{
		// Subclasses can override this to vary damage by target; the base ignores the target.
		return spreadsheet.damagePerAttack;
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		string	objId = message.GetString("id");

		// A special_ability message returns true only when an ability exists and is available;
		// otherwise it returns false without passing the message to the base.
		if (objId == "special_ability")
		{
			if (hasSpecialAbility && IsSpecialAbilityAvailable())
			{
				ActivateSpecialAbility();
				return true;
			}

			return false;
		}

		return base.ProcessMessage(message);
	}
}

/// <summary>
/// Extends a descriptor with the time training started, so a queued item's start survives saving
/// and loading.
/// </summary>
public class TrainingQueueItem : DEObjectDescriptor
{
	public			DateTime	dateTimeStarted;

	public override DEObjectData ToData()
	{
		DEObjectData data = base.ToData();
		data.SetDate("dateTimeStarted", dateTimeStarted);
		return data;
	}

	public override bool LoadFromData(DEObjectData data)
	{
		// The start time is read only when the base load succeeds; on failure it keeps its
		// previous value and false is returned.
		if (base.LoadFromData(data))
		{
			dateTimeStarted = data.GetDate("dateTimeStarted");
			return true;
		}
		return false;
	}

	public override string ToString() {
		string str = base.ToString();
		str += "  dateTimeStarted="+dateTimeStarted+"\n";
		return str;
	}

}
