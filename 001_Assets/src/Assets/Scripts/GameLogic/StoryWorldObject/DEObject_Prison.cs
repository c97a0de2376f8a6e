using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class for prison.
/// </summary>
public class DEObject_Prison : DEObject_ResearchFacility
{
	#region Vars
	public List<DEObject_Unit_Character> prisoners = new List<DEObject_Unit_Character>();
	bool playedDestroyedSoundEffect = false;
	public bool turnInMatesAgainstDefender = false;
	public float percentageOfTurnedInmatesToKill = 0.0f;
	public static string[] researchableObjectTypeIds = new string[] {
		"derHammer",
		"thief",
		"soldier",
		"sniper",
		"grenadier",
		"demexp",
		"medic",
		"wrecker"
	};
	#endregion

	#region Constructor & destructor
	public DEObject_Prison()
	{
		shape = new FShape_Rect(new Vector2(6f, 6f));
	}
	#endregion

	#region Methods
	public override Vector2 gridArea
	{
		get
		{
			return new Vector2(6f, 6f);
		}
	}

	public override string objectTypeId
	{
		get
		{
			return "prison";
		}
	}
	
	public override string spreadsheetName
	{
		get
		{
			return "Structure_Prison";
		}
	}

	/// <summary>
	/// Updates the object.
	/// </summary>
	public override void Update()
	{
		base.Update();
		UpdatePrisoners();
	}

	/// <summary>
	/// Commission unit from barracky which of course is not possible in this structure. Place a visible prisoner outside the structure.
	/// </summary>
	/// <param name="unit">Unit.</param>
	public void CommissionUnit(DEObject_Unit unit)
	{
		unit.SetPosition(position2D + new Vector2(0.0f, 3.0f));
	}

	/// <summary>
	/// This could be thought of as the minimun prisoner level.
	/// </summary>
	/// <returns>The prisoners.</returns>
	int BasePrisoners()
	{
		return level + 2;
	}

	/// <summary>
	/// Additional prisoners granted by the equipped items.
	/// </summary>
	/// <returns>The prisoners.</returns>
	int AdditionalPrisoners()
	{
		return DEItem_OvercrowdedPrison.CalcAdditionalInmates(equippedItems);
	}

	/// <summary>
	/// Updates the prisoners.
	/// </summary>
	void UpdatePrisoners()
	{
		if (prisoners.Count == 0 && hitPoints > 0f && level > 0)
		{
			int numberOfUnits = BasePrisoners() + AdditionalPrisoners();
			for (int i = 0; i < numberOfUnits; i++)
			{
				string unitTypeId = "grenadier";
				if (i % 2 == 0)
				{
					unitTypeId = "derHammer";
				}
				if (i % 3 == 0)
				{
					unitTypeId = "thief";
				}
				if (i == 6)
				{
					unitTypeId = "soldier";
				}

				DEObject_Unit_Character unit = DEObjectFactory.Create<DEObject_Unit_Character>(unitTypeId);

				world.AddObject(unit);
				prisoners.Add(unit);
				unit.SetPosition(position2D);
				unit.friendly = true;
				unit.SetState(DEObject_Unit.State.Prison);

				unit.level = level > 6 ? 6 : level;
			}
		}

		if (hitPoints <= 0f)
		{
			if (!playedDestroyedSoundEffect)
			{
				if (Game.currentScreen is GameScreen_Town_Battle)
				{
					AudioManager.Play("prisoners_freed", position2D);
					if (turnInMatesAgainstDefender)
					{
						AudioManager.Play("prisoners_turned", position2D);
					}
				}

				playedDestroyedSoundEffect = true;
			}
			for (int i = 0; i < prisoners.Count; i++)
			{
				DEObject_Unit_Character unit = prisoners[i];
				if (unit.stateMachine.currentStateId == DEObject_Unit.State.PrisonHarmless ||
				    unit.stateMachine.currentStateId == DEObject_Unit.State.Prison)
				{
					unit.SetState(DEObject_Unit.State.Idle);

					// FRIENDLY TURNED!
					unit.friendly = !turnInMatesAgainstDefender;

					if (turnInMatesAgainstDefender)
					{
						// Some units die like a dog when turned inside out
						if (i < prisoners.Count * percentageOfTurnedInmatesToKill)
						{
							unit.ForceDead();
							Vector3 effectPos = position3D + new Vector3(-2f, -3f, 0f)
								+ new Vector3((i % 6), (int)(i / 6), 0f);						

							RenderObjectManager.Create3DEffect("Effects/Prison_Counterintelligence", effectPos);
							
							AudioManager.Play ("counterintelligence", position2D);
						}else if (RenderObjectManager.enabled)
						{
							RenderObject_UnitOverheadIcon icon = new RenderObject_UnitOverheadIcon (unit);
							icon.drawCallControlId = "unitOverheadDrawcall_UI1Atlas";
							icon.spriteId = "icon_insideagent";
							unit.renderObject.AddChild (icon);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Processes a message. Prisoners are removed together with the prison.
	/// </summary>
	/// <param name="message">Message.</param>
	public override bool ProcessMessage(DEObjectData message)
	{
		if (message.GetString("id") == "remove")
		{
			if (base.ProcessMessage(message))
			{
				for (int i = 0; i < prisoners.Count; i++)
				{
					prisoners[i].ProcessMessage(message);
				}
				return true;
			}
			return false;
		}

		return base.ProcessMessage(message);
	}

	/// <summary>
	/// Set the object position in the grid.
	/// </summary>
	/// <param name="newPos">New position.</param>
	public override void SetPosition(Vector2 newPos)
	{
		Vector2 offset = newPos - position2D;
		base.SetPosition(newPos);
		for (int j = 0; hitPoints > 0f && j < prisoners.Count; j++)
		{
			prisoners[j].SetPosition(prisoners[j].position2D + offset);
		}
	}

	/// <summary>
	/// How to take a hit. Default handling.
	/// </summary>
	/// <returns><c>true</c>, if hit was absorbed, <c>false</c> otherwise.</returns>
	/// <param name="unit">Unit.</param>
	/// <param name="points">Points.</param>
	/// <param name="spreadsheetPoints">Spreadsheet points.</param>
	/// <param name="hitDirection">Hit direction.</param>
	/// <param name="attacker">Attacker.</param>
	/// <param name="createTakeHitEffect">Can this hit cause hit effects?</param>
	/// <param name="isAreaDamage">Is the hit from an explosion or area damage?</param>
	public override bool AbsorbHit(DEObject_Unit unit, float points, float spreadsheetPoints,
		Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect, bool isAreaDamage)
	{
		return DefaultAbsorbHit(unit, points, spreadsheetPoints, hitDirection,
			attacker, createTakeHitEffect, isAreaDamage);
	}

	/// <summary>
	/// Is prison equipable with the specified item.
	/// </summary>
	/// <returns><c>true</c> if this instance is equipable the specified item; otherwise, <c>false</c>.</returns>
	/// <param name="item">Item.</param>
	public override bool IsEquipable(DEItem item)
	{
		// Cannot be equiped with a item if corresponding equipment is
		// already equiped
		if (item is DEItem_OvercrowdedPrison)
		{
			if (equippedItems == null || !equippedItems.ContainsItemOfType<DEItem_OvercrowdedPrison>())
			{
				return true;
			}
		}
		if (item is DEItem_InsideAgent)
		{
			if (equippedItems == null || !equippedItems.ContainsItemOfType<DEItem_InsideAgent>())
			{
				return true;
			}
		}
		if (item is DEItem_Counterintelligence)
		{
			if (equippedItems == null || !equippedItems.ContainsItemOfType<DEItem_Counterintelligence>())
			{
				return true;
			}
		}

		return base.IsEquipable(item);
	}

	/// <summary>
	/// Save this instance.
	/// </summary>
	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();

		if (data != null && turnInMatesAgainstDefender == true)
		{
			data.SetBool("turnInMatesAgainstDefender", true);
			data.SetFloat("percentageOfTurnedInmatesToKill", percentageOfTurnedInmatesToKill);
		}

		return data;
	}
	/// <summary>
	/// Restore the specified data.
	/// </summary>
	/// <param name="data">Data.</param>
	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
			return false;
		
		turnInMatesAgainstDefender = data.GetBool("turnInMatesAgainstDefender");
		percentageOfTurnedInmatesToKill = data.GetFloat("percentageOfTurnedInmatesToKill");

		return true;
	}

	/// <summary>
	/// Populates info grid.
	/// </summary>
	/// <param name="addContentLine">Add content line.</param>
	/// <param name="forUpgrade">Is for upgrade.</param>
	/// <param name="upgradeItemIndex">Upgrade item index.</param>
	public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade, upgradeItemIndex);

		if (forUpgrade && upgradeItemIndex < 0)
		{
			int oldLevelPrisoners = BasePrisoners();
			level++;
			int newLevelPrisoners = BasePrisoners();
			level--;
			if (newLevelPrisoners > 0)
			{
				addContentLine(
					Priralin.UIText.Get("prisoners"),
					UpgradeDeltaDelegate(oldLevelPrisoners, newLevelPrisoners), false);
			}
		}
		else
		{
			addContentLine(
				Priralin.UIText.Get("prisoners"),
				delegate()
				{ 
					return BasePrisoners().ToString () + (AdditionalPrisoners () > 0 ? "#FFFF00FF + " + AdditionalPrisoners().ToString() : string.Empty);
				}, false);
		}
	}

	public override float CalcAttackPowerUnitBonusFromUpgrades()
	{
		return CalcAttackPowerUnitBonusFromUpgrades(researchableObjectTypeIds);
	}
	#endregion
}
