// ProGamesKit: a small state machine of entry, update and exit delegates.
namespace ProGamesKit
{
	/// <summary>
	/// Only one state is current at a time. ChangeState runs the old state's exit, resets the timer
	/// and then runs the new state's entry, in that order.
	/// </summary>
	public class FastStateMachine
	{
		public class State
		{
			public delegate void StateEntryDelegate();
			public delegate void StateUpdateDelegate(float deltaTime);
			public delegate void StateExitDelegate();

			internal StateEntryDelegate entry;
			internal StateUpdateDelegate update;
			internal StateExitDelegate exit;

			public State(StateEntryDelegate entry, StateUpdateDelegate update, StateExitDelegate exit)
			{
				this.entry = entry;
				this.update = update;
				this.exit = exit;
			}
		}

		State current;

		// Seconds spent in the current state
		public float CurrentStateTime { get; private set; }

		/// <summary>
		/// No state is current yet, so only the initial state's entry runs. A null initial state
		/// throws when its entry is read.
		/// </summary>
		public FastStateMachine(State initialState)
		{
			ChangeState(initialState);
		}

		public void ChangeState(State state)
		{
			if (current != null && current.exit != null)
			{
				current.exit();
			}
			// The new state is current before its entry runs, so an entry that calls ChangeState
			// again exits this state properly.
			current = state;
			CurrentStateTime = 0;
			if (state.entry != null)
			{
				state.entry();
			}
		}

		public void Update(float deltaTime)
		{
			// The timer advances before update runs, so after two 0.5 steps the update sees 1.0.
			CurrentStateTime += deltaTime;
			if (current.update != null)
			{
				current.update(deltaTime);
			}
		}
	}
}
