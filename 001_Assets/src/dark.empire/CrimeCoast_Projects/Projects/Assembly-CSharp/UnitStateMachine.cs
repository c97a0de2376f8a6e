/*
 * Holds one state object per id in a fixed array and runs only the current one. SetState ends the
 * current state, then starts the next one and passes it the previous id. The id -1 means no state;
 * it is set at creation and by RemoveAllStates.
 */
using UnityEngine;

public class UnitStateMachine {
	UnitState[] states = new UnitState[StateId.MAX];
	int _currentStateId = -1;
	public int currentStateId {
		get {
			return _currentStateId;
		}
	}
	
	public UnitStateMachine() {
		
	}
	
	public void RegisterState(UnitState state, int stateId) {
		// Replaces any state already registered under this id; the id must be below StateId.MAX.
		states[stateId] = state;
	}
	
	public bool RemoveState(int stateId) {
		// Removing the current state leaves currentStateId unchanged, so Update logs an error
		// until another state is set.
		if (states[stateId]!=null) {
			states[stateId] = null;
			return true;
		}
		return false;
	}
	
	public void RemoveAllStates() {
		for (int i=0;i<states.Length;i++) {
			states[i] = null;
		}
		
		_currentStateId = -1;
	}
	
	public void Update() {
		if (_currentStateId>=0 && states[_currentStateId]!=null) {
			states[_currentStateId].Update();
		} else {
			DEDebug.LogError("Invalid state!");
		}
	}
	
	public bool SetState (int nextStateId) {
		if (nextStateId>=StateId.MAX || nextStateId<0) {
			DEDebug.LogError("Invalid stateId");
			return false;
		}
		
		UnitState nextState = states[nextStateId];
		
		// Unregistered ids are refused without ending the current state.
		if (nextState!=null) {
			if (_currentStateId>=0 && states[_currentStateId]!=null) {
				states[_currentStateId].OnEnd(nextStateId);
			}
			
			int previousStateId = _currentStateId;
			
			// The current id is switched before OnStart, so a SetState call made from OnStart
			// replaces this one.
			_currentStateId = nextStateId;
			states[_currentStateId].OnStart(previousStateId);
			
			return true;
		}

		return false;
	}
	
	public virtual UnitState GetState(int stateId) {
		if (stateId>=0 && stateId<StateId.MAX) {
			return states[stateId];
		} else {
			DEDebug.LogError("Invalid stateId");
		}
		return null;
	}
}
