/*
 * Shows a countdown labelled with the 'acquiring_missile' text over a missile silo. It is created
 * while rearm time remains, the silo is alive and not in battle mode, and removed otherwise.
 */
using Priralin;
using UnityEngine;

public class RenderObject_TimeDisplay_MissileSilo : RenderObject_TimeDisplay
{
    //=============================================================================
	public RenderObject_TimeDisplay_MissileSilo(DEObject obj) : base(obj) { }

	//=============================================================================
	public override void Update()
	{
        DEObject_MissileSilo silo = deObject as DEObject_MissileSilo;
        System.TimeSpan timeLeft = silo.GetTimeLeftToRearm();

        bool showTimeDisplay = (silo != null && silo.hitPoints > 0.0f &&
                                silo.world.battleMode == false &&
                                timeLeft.TotalSeconds > 0.0);

        if (showTimeDisplay && drawCall == null)
        {
		    CreateRender();
        }

        if (!showTimeDisplay && drawCall != null)
        {
		    DestroyRender();
        }

		if (drawCall != null)
		{
			// Refreshed on every update while shown, so the text tracks GetTimeLeftToRearm.
			SetTimeLeft(timeLeft, Priralin.UIText.Get("acquiring_missile") + " ");
		}
	}
}
