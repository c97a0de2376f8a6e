/*
 * Shows a party countdown over a unit storage while a party is going on, plus a party prefab
 * effect named by the object. It pulses the parent with a small quick scale about every 0.85
 * seconds. When the party ends, or the object is dead or in battle mode, the display and effect
 * are removed. Reposition and Shutdown also remove the effect, and Update recreates it while the
 * party lasts.
 */
using Priralin;
using UnityEngine;

public class RenderObject_TimeDisplay_Party: RenderObject_TimeDisplay
{
    // Create Prefab
	private	UIControl_Prefab	partyEffect;
	/// <summary>
	/// Starts at 0, so the first pulse fires on the first update of a party.
	/// </summary>
	private float timer;

	public RenderObject_TimeDisplay_Party(DEObject obj) : base(obj) { }

	public override void Shutdown()
	{
		base.Shutdown();
		RemovePartyEffect();
	}

	private void RemovePartyEffect()
	{
		if(partyEffect != null)
		{	
			partyEffect.RemoveFromTree();
			partyEffect = null;
		}
	}
	
	//=============================================================================
	public override void Reposition()
	{
		base.Reposition();
		RemovePartyEffect();
	}

	public override void Update()
	{
        DEObject_UnitStorage obj = deObject as DEObject_UnitStorage;
        System.TimeSpan timeLeft = obj.partyTimeLeft;

        bool showTimeDisplay = (obj != null && obj.hitPoints > 0.0f &&
                                obj.world.battleMode == false &&
                                timeLeft.TotalSeconds > 0.0 && 
                                obj.isThereAPartyGoingOn == true);

        if (showTimeDisplay)
        {
            if(drawCall == null)
            {
		        CreateRender();
            }

            if(partyEffect == null)
            {
                partyEffect = RenderObjectManager.CreatePrefabEffect("Effects/" + obj.partyPrefabName, obj.position3D + new Vector3(0.0f, 0.0f, 0.0f));
            }

			timer -= Time.deltaTime;
			if(timer <= 0.0f)
			{
                RenderObjectHandler_QuickScale scaleHandler = new RenderObjectHandler_QuickScale();
                scaleHandler.growBy = 0.1f;
                this.parent.AddHandler(scaleHandler);
				// Adding 0.85 instead of resetting to it keeps the average interval at 0.85
				// seconds when a frame overshoots.
				timer += 0.85f;
            }
        }
        else
        {
            if (drawCall != null)
            {
			    DestroyRender();
            }

            if(partyEffect != null)
            {
                RemovePartyEffect();
            }
        }

		if (drawCall != null)
		{
			// The newline places the countdown on the line below the party label.
			SetTimeLeft(timeLeft, Priralin.UIText.Get("party") + "\n");
		}
	}
}
