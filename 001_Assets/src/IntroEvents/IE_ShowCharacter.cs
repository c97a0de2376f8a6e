/*
 * Shows the character overlay on the left or right side with the chosen vertical placement,
 * replacing any existing overlay, then finishes.
 */
using UnityEngine;
using Priralin;

public class IE_ShowCharacter : IntroEvent
{
    private IntroEvent.COverlayAlignment vAlignment = COverlayAlignment.Top;
    private bool leftAligned=true;
    public IE_ShowCharacter(bool leftAligned=true, IntroEvent.COverlayAlignment vAlignment=COverlayAlignment.Top) {
        this.leftAligned = leftAligned;
        this.vAlignment = vAlignment;
    }
    
    public override bool Update() {
        IntroEvent.ShowCharacterOverlay(leftAligned, vAlignment);
        return true;
    }
}
