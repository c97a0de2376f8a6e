/*
 * A one-shot intro step that writes a funnel analytics event to the debug log and sends it through
 * Analytics.TrackFunnelEvent.
 */
using UnityEngine;

public class IE_AnalyticsFunnelEvent : IntroEvent
{
    private string funnelName;
    private string funnelStep;
    private string description;
    
    public IE_AnalyticsFunnelEvent(string funnelName, string funnelStep, string description) {
        this.funnelName = funnelName;
        this.funnelStep = funnelStep;
        this.description = description;
    }
    
    public override bool Update() {
        DEDebug.Log("Analitics Event - " + funnelName + " " + funnelStep + " " + description);
        Analytics.TrackFunnelEvent(funnelName, funnelStep, description);
        // Returning true ends the step on its first Update, so the event is sent only once.
        return true;
    }
}
