/*
 * Removes the owning control from the UI tree once timer seconds have passed. When the owner is a
 * prefab control, the duration is first taken from an AutoRemovePrefab component in its instance,
 * and that component is then destroyed.
 */
using UnityEngine;
using Priralin;

public class UIHandler_AutoRemove : UIControlHandler
{
    bool initialised;
    public float timer = 1f;
	
	public override bool Update() 
	{
		base.Update();
		
		if( !initialised )
		{
			UIControl_Prefab prefab = owner as UIControl_Prefab;
			if( prefab != null )
			{
				GameObject go = prefab.prefabInstance;
				if( go != null )
				{
					AutoRemovePrefab arp = go.GetComponentInChildren< AutoRemovePrefab >();
					if( arp != null )
					{
						timer = arp.time;
						
						GameObject.Destroy( arp );
					}
				
					// Set once the instance exists, even without an AutoRemovePrefab, so the
					// public timer value then stays in force.
					initialised = true;
				}
			}
		}
        if (timer > 0)
		{
			timer -= Time.deltaTime;
			if( timer <= 0 )
			{
				owner.RemoveFromTree();
			
				return false;
			}
		}
		
		return true;
	}
}
