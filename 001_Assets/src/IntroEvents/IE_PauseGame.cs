/*
 * Sets gamePaused on the intro screen and finishes immediately.
 */
using UnityEngine;
using Priralin;

public class IE_PauseGame : IntroEvent
{
    public override bool Update() {
        introScreen.gamePaused = true ;
        return true;
    }
}
