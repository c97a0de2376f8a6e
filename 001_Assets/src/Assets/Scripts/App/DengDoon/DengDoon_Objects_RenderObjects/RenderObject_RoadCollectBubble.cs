using UnityEngine;
using Priralin;

public class RenderObject_RoadCollectBubble : RenderObject_CollectBubble
{
	public RenderObject_RoadCollectBubble(DEObject_Structure obj) : base(obj)
	{
	}

	// Display this bubble if the structure is not connected to the network
	protected override bool ShouldDisplay()
	{
		if (Input_StructureMovement.GetMovingStructures().Count > 0 && Input_StructureMovement.GetMovingStructures()[0] == deObject)
		{
			return false;
		}
		return (deObject.hitPoints > 0.0f && 
		    (deObject as DEObject_Structure).IsConnectedToNetwork() == false);
	}
	
	// Display a notification
	protected override void DoCollect()
	{
		UserMessages.ReportId("structure_connect_operational");
	}

	// Sprite to display on the bubble
	protected override string GetSpriteId()
	{
		return "icon_connection_collect";
	}
}
