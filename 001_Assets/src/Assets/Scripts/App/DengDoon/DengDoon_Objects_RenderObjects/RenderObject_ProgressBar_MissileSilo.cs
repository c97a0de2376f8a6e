using Priralin;
using UnityEngine;

public class RenderObject_ProgressBar_MissileSilo : RenderObject_ProgressBar
{
	public RenderObject_ProgressBar_MissileSilo(DEObject_Structure obj) : base(obj)
	{
	}

	public override void Update()
	{
		base.Update();

		DEObject_MissileSilo missileSilo = deObject as DEObject_MissileSilo;
		if(missileSilo != null)
		{
			// Determine whether the progress bar should be displayed.
			// Visible when:
			// - completion is in between 0 and 100%
			// - not in battle mode
			// - not upgrading, currently rearming and still alive
			// 
			float missileStatus = missileSilo.GetRearmPercentageComplete();
			if(missileStatus > 0.0f && missileStatus < 1.0f && 
			   missileSilo.world.battleMode == false && missileSilo.upgrading == false &&
			   missileSilo.isRearming == true && deObject.hitPoints > 0.0f)
			{
				CreateBar();
			}
			else
			{
				DestroyBar();
			}
			
			// If displayed, update its progress
			if(bar != null)
			{
				SetProgress(missileStatus, false);
			}
		}
	}
}
