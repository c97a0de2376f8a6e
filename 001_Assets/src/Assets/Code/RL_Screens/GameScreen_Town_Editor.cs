/*
 * Base for editing screens that send their edits through an optional command queue. The queue is
 * updated every frame and flushed on deactivation, when the application pauses, or on demand
 * through FlushConnection for whichever editor screen is current.
 */
using UnityEngine;
using Priralin;

public	class GameScreen_Town_Editor : GameScreen_Town {
    protected DECommandQueue messageQueue;
	
	public GameScreen_Town_Editor () {
	}

	public override void OnDeactivate() {
		if(messageQueue != null) {
			messageQueue.Flush();
			messageQueue = null;
		}
		base.OnDeactivate();
	}
	
	public override void OnApplicationPause(bool start) {
		if (start && messageQueue != null) {
			messageQueue.Flush();
		}
		base.OnApplicationPause(start);
	}

	public static void FlushConnection() {
		if (Game.currentScreen is GameScreen_Town_Editor && (Game.currentScreen as GameScreen_Town_Editor).messageQueue != null) {
			(Game.currentScreen as GameScreen_Town_Editor).messageQueue.Flush();
		}
	}

	public override void Update() {
		base.Update();
		if (messageQueue != null) {
			messageQueue.Update();
		}
	}
	
	/// <summary>
	/// Returns false when there is no message or queue, and for unit messages, which are refused
	/// with a warning.
	/// </summary>
	protected bool AddMessageToQueue(DEObjectData message) {
		if (message != null && messageQueue != null) {
			if (message.GetString("objectTypeId") == "unit") {
				Debug.LogWarning("Units not supported in server this way.");
				return false;
			}
			messageQueue.Add(message);
			return true;
		}
		return false;
	}
		
	public virtual bool CanBuildMoreOf(DEObject_Structure structure) {
		return false;
	}
}
