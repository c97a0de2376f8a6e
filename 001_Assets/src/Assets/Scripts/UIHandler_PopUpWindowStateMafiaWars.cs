/// <summary>
/// Keeps UIGroupState.mafiaWarsWindow true on each update and clears it once the window is removed.
/// </summary>
public class UIHandler_PopUpWindowStateMafiaWars : UIHandler_PopUpWindowState {
	public UIHandler_PopUpWindowStateMafiaWars() {
	}
	public override bool Update() {
		UIGroupState.mafiaWarsWindow = true;
		return base.Update();
	}
	public override void OnRemove() {
		base.OnRemove();
		UIGroupState.mafiaWarsWindow = false;
	}
}
