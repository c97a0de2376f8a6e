/*
 * Clears gamePaused on the intro screen and finishes immediately.
 */
using UnityEngine;
using Priralin;


public class IE_ResumeGame : IntroEvent
{
    public override bool Update() {
        introScreen.gamePaused = false ;
        return true;
    }
}
