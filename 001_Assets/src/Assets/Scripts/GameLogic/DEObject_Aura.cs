using UnityEngine;

/// <summary>
/// A short-lived circle on the map, where its creator places it, that acts on the units inside it every cycle
/// while it lasts.
/// </summary>
public abstract class DEObject_Aura : DEObject
{
	public DEObject owner;
	public float duration;
	public float radius;
	public Color theTintColor = Color.white;
	private float timeAlive;

	protected DEObject_Aura(DEObject owner, float duration, float radius)
	{
		this.owner = owner;
		this.duration = duration;
		this.radius = radius;
		shape = new FShape_Rect(Vector2.one * 0.1f);
		SetHitpoints(100f);
	}

	public override string spreadsheetName { get { return null; } }
	public override bool isSavedWithGameState { get { return false; } }
	public override bool isTargetableByGroundUnits { get { return false; } }
	public override FShape_Rect outerBounds { get { return shape as FShape_Rect; } }
	public override void AlignToGrid() { }

	public override void Update()
	{
		base.Update();

		for (int i = 0; i < world.UnitCount(); i++)
		{
			DEObject_Unit unit = world.GetUnitByIndex(i);
			if (unit != null && unit.hitPoints > 0f && (unit.position2D - position2D).sqrMagnitude <= radius * radius)
			{
				ApplyTo(unit);
			}
		}

		timeAlive += DEGameState.cycleTime;
		if (timeAlive >= duration)
		{
			RemoveFromWorld();
		}
	}

	/// <summary>
	/// True when the unit fights on the owner's side (an aura without a unit owner sides with the defenders).
	/// </summary>
	protected bool IsOnOwnersSide(DEObject_Unit unit)
	{
		DEObject_Unit ownerUnit = owner as DEObject_Unit;
		return ownerUnit != null ? unit.friendly == ownerUnit.friendly : unit.friendly;
	}

	protected abstract void ApplyTo(DEObject_Unit unit);
}
