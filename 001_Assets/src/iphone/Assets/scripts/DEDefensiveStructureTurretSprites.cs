/*
 * Chooses and animates the barrel sprite for a shooting defensive structure. Each Update first
 * picks a target angle by aiming at the structure's target, stepping a debug angle, or wandering
 * to random idle headings. It then turns the current angle toward that target by steps of 6. All
 * angles snap to those for which the atlas has a level-1 sprite. The constructor runs one Update
 * so the angles are set before any sprite is requested.
 */
using UnityEngine;
using System.Collections.Generic;

public class DEDefensiveStructureTurretSprites
{
	private DEObject_ShootingDefensiveStructure defensiveStructure;
	private int debugAngle = 0;
	private int idleAngle;
	private float currentAngle; // float based
	private int currentTargetAngle;	// int based
	private float idleTimer;		// set by FindTargetAngle

	public DEDefensiveStructureTurretSprites(DEObject_ShootingDefensiveStructure defensiveStructure)
	{
		this.defensiveStructure = defensiveStructure;
		Update();
	}

	public string boreSpritePrefix
	{
		get { return defensiveStructure.spreadsheet.GetString("barrelSpritePrefix"); }
	}

	/// <summary>
	/// Built lazily on first access; a null result is cached as null, so the build is retried on
	/// the next access.
	/// </summary>
	private int[] _availableAngles = null;
	public int[] availableAngles
	{
		get
		{
			if (_availableAngles == null)
			{
				_availableAngles = CreateAvailableAnglesArray();
				if (_availableAngles == null)
					Debug.LogError("Unable to create angles array.");
			}
			return _availableAngles;
		}
	}

	/// <summary>
	/// Scans 0–359 for level-1 sprites with a four-digit suffix, so angle 45 needs "_L1_0045". 360
	/// is appended so that headings just below 360 can snap upward.
	/// </summary>
	private int[] CreateAvailableAnglesArray()
	{
		Priralin.UITextureAtlas ta = defensiveStructure.GetTextureAtlas();

		if(ta != null)
		{
			List<int> angles = new List<int>();
			for (int i = 0; i < 360; i++)
			{
				if (ta.FindSprite(boreSpritePrefix + "_L1_" + i.ToString("D4")) != null)
				{
					angles.Add(i);
				}
			}
			angles.Add(360);
			return angles.ToArray();
		}
		return null;
	}

	/// <summary>
	/// Picks the nearest angle by plain absolute difference, keeping the earlier one on ties. For
	/// example, with angles {0, 90, …, 360}, 355 is 5 from 360, which is then returned as 0.
	/// </summary>
	public int FindBestAvailableAngleFor(float angle)
	{
		angle = DEMath.AngleWrap360(angle);
		int[] angles = availableAngles;
		float min = 360;
		int minIndex = 0;
		for (int i = 0; i < angles.Length; i++)
		{
			float dist = DEMath.Abs(angle - angles[i]);
			if (dist < min)
			{
				min = dist;
				minIndex = angles[i];
			}
		}
		if (minIndex == 360)
			minIndex = 0;
		return minIndex;
	}

	public void Update()
	{
		Update_TargetAngle();
		Update_CurrentAngle();
	}

	private void Update_CurrentAngle()
	{
		currentAngle = DEMath.MoveTowardsAngle(currentAngle, currentTargetAngle, 6);
	}

	private void Update_TargetAngle()
	{
		if (PlayerPrefs.GetInt("Debug.RotateDefStructures", 0) == 1)
		{
			currentTargetAngle = FindBestAvailableAngleFor(debugAngle++);
		}
		else
		{
			if (defensiveStructure != null && defensiveStructure.target != null)
			{
				Vector2 diff = (defensiveStructure.target.position2D - defensiveStructure.position2D);
				float angle = Mathf.Rad2Deg * DEMath.Atan2(diff.y, diff.x);
				// Reverses the rotation direction and adds a 45 degree offset before snapping. A
				// target straight along +x gives 0, then 360, then 405, which is wrapped and
				// snapped.
				angle = 360 - angle;
				angle += 45;

				int bestAngle = FindBestAvailableAngleFor(angle);
				idleAngle = bestAngle;
				// While a target is held, the idle heading follows the aim and the timer stays at
				// 5. After the target is lost, the turret keeps its last heading until the timer
				// runs out.
				idleTimer = 5;
				currentTargetAngle = bestAngle;
			}
			else
			{
				// Assumes Update runs 60 times per second.
				idleTimer -= 1 / 60f;
				if (idleTimer <= 0)
				{
					if(defensiveStructure != null && defensiveStructure.world != null && defensiveStructure.world.random != null)
					{
						idleTimer = defensiveStructure.world.random.next * 3 + 3;
						idleAngle = FindBestAvailableAngleFor(defensiveStructure.world.random.next * 360);
					}
				}
				currentTargetAngle = idleAngle;
			}
		}
	}

	public int GetCurrentAngle()
	{
		return FindBestAvailableAngleFor(currentAngle);
	}

	public Priralin.UISprite GetCurrentSprite()
	{
		// Levels of zero or below are treated as 1. The loop steps down a level at a time, so a
		// missing higher-level sprite falls back to a lower one.
		int level = defensiveStructure.level;
		if (level <= 0)
			level = 1;
		Priralin.UITextureAtlas ta = defensiveStructure.GetTextureAtlas();
		while (ta != null && level > 0)
		{
			string spriteName = boreSpritePrefix + "_L" + level + "_" + GetCurrentAngle().ToString("D4");
			Priralin.UISprite sprite = ta.FindSprite(spriteName);
			if (sprite != null)
				return sprite;
			level--;
		}
		DEDebug.LogError("Unable to find bore sprite for " + defensiveStructure.objectTypeId + " level " + defensiveStructure.level);
		return null;
	}

	public Vector3 GetProjectileOrigin()
	{
		Vector3 position = defensiveStructure.position3D;
		Priralin.UISprite currentSprite = GetCurrentSprite();
		if (currentSprite != null && currentSprite.geometryData != null && currentSprite.geometryData.pointCount > 0)
		{
			// Offsets the structure position by the sprite's "proj_origin" point. Without that
			// point, the structure position itself is used.
			UISprite3DPoint point = currentSprite.geometryData.GetPointById("proj_origin");
			if (point != null)
				return position + point.Get();
		}
		return position;
	}
}
