/*
 * Fades out the character overlay, if one is shown, and finishes.
 */
using UnityEngine;

public class IE_HideCharacter : IntroEvent
{
    public override bool Update() {
        IntroEvent.HideCharacterOverlay();
        return true;
    }
}
