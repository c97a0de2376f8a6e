/*
 * Shows a talk bubble for the text id and finishes; nothing appears unless a character overlay is
 * shown.
 */
using UnityEngine;

public class IE_ShowTalkBubble : IntroEvent
{
    protected string textId;
    
    public IE_ShowTalkBubble(string textId) {
        this.textId = textId;
    }
    
    public override bool Update() {
        IntroEvent.ShowTalkBubble(textId);          
        return true;
    }
}
