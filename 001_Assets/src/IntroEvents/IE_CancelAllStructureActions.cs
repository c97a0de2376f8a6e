/*
 * Calls Input_StructureMovement.CancelStructureActions once and finishes immediately.
 */
using UnityEngine;

public class IE_CancelAllStructureActions : IntroEvent
{

	public override bool Update()
	{
		Input_StructureMovement.CancelStructureActions();
		return true;
	}

}
