/*
 * Adds no behavior of its own and runs the base visibility check unchanged.
 */
using UnityEngine;
using Priralin;

public class UIHandler_DisableWhenInvisible_MafiaWars : UIHandler_DisableWhenInvisible
{
	public override bool Update()
	{
		return base.Update();
	}
}
