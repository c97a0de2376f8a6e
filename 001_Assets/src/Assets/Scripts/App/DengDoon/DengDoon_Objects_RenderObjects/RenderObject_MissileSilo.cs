/*
 * Builds the render object for a missile silo. Outside battle mode it adds two children while the
 * silo is not cloaked: a rearm progress bar and a countdown. It also adds a red range circle whose
 * radius comes from the first housed unit. Each Update hides the silo's renderer while it should
 * be drawn cloaked or houses no units, and shows it again otherwise. The renderer is toggled only
 * when the wanted state differs from the cached one.
 */
using UnityEngine;
using Priralin;

public class RenderObject_MissileSilo : RenderObject_DefensiveStructure
{
	/// <summary>
	/// Caches the last state applied by SetVisible. It starts true, so the first Update hides a
	/// silo that is empty or drawn cloaked.
	/// </summary>
	private	bool	isVisible	= true;

	//=============================================================================
	public RenderObject_MissileSilo(DEObject_MissileSilo obj) : base(obj)
	{
		if (obj.world.battleMode == false)
		{
			if (obj.isCloaked == false)
			{
				// Progress bar while missile silo is rearming
				AddChild(new RenderObject_ProgressBar_MissileSilo(obj));

				// Time display that shows a countdown while the missile silo is rearming
				AddChild(new RenderObject_TimeDisplay_MissileSilo(obj));
			}

			// Range display
			AddChild(new RenderObject_StructureRange(obj, () => {
				if (obj != null && obj.housedUnits.Size() > 0 && obj.housedUnits.GetAt(0) != null) {
					if (obj.housedUnits.GetAt(0).obj == null) {
						// The housed unit's object is created on demand the first time the range
						// is asked for, so its attack range can be read.
						obj.housedUnits.GetAt(0).obj = obj.housedUnits.GetAt(0).InstantiateAsUnit();
					}
					return obj.housedUnits.GetAt(0).obj.GetAttackRange();
				}
				return 0.0f; // no housed unit => no range
			}, Color.red));
		}
	}

	//=============================================================================
	private void SetVisible(bool v)
	{
		if (drawCall != null)
		{
			GameObject gameObject = drawCall.GetGameObject();
			if (gameObject != null)
			{
				Renderer renderer = gameObject.GetComponent<Renderer>();
				if (renderer != null)
				{
					renderer.enabled	= v;
					// This changes only when a renderer was found, so a silo without a draw call
					// or renderer retries on later updates.
					isVisible			= v;
				}
			}
		}
	}

	//=============================================================================
	public override void Update()
	{
		if (deObject != null)
		{
			// Example: an uncloaked silo with zero housed units gives false, so a shown renderer
			// is switched off.
			bool visible = !RenderObject_Structure.ShouldRenderCloakedVersion(deObject) && (deObject as DEObject_MissileSilo).housedUnits.Size() > 0;
			if (visible && !isVisible)
			{
				SetVisible(true);
			}
			else if (!visible && isVisible)
			{
				SetVisible(false);
			}
		}

		base.Update();
	}
}
