using System.Collections.Generic;

namespace Priralin
{
	/// <summary>
	/// States registered by id; SetState switches (calling the new state's OnStart), Update runs the current state.
	/// </summary>
	public class SimpleStateMachine<TId, TState> where TState : SimpleStateMachineState<TId>
	{
		Dictionary<TId, TState> states = new Dictionary<TId, TState>();
		TState currentState;
		TId currentStateId;

		public void RegisterState(TState state, TId id)
		{
			states[id] = state;
		}

		public bool SetState(TId id)
		{
			TState next;
			if (!states.TryGetValue(id, out next))
			{
				return false;
			}
			TId previous = currentStateId;
			currentState = next;
			currentStateId = id;
			next.OnStart(previous);
			return true;
		}

		public void Update()
		{
			if (currentState != null)
			{
				currentState.Update();
			}
		}
	}
}
