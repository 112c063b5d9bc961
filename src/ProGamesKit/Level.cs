// ProGamesKit: the base of a game level, a state machine of named states with enter, update and exit steps.
using System.Reflection;
using System.Runtime.ExceptionServices;
using ProGamesKit.UI;
using UnityEngine;

namespace ProGamesKit
{
	/// <summary>
	/// A level's state is a string, and its steps are methods found by name: ChangeState runs the
	/// old state's Exit and the new state's Enter, and Update runs the current state's Update.
	/// Every state passed to ChangeState therefore needs public instance methods named
	/// On&lt;State&gt;StateEnter, On&lt;State&gt;StateUpdate(float) and On&lt;State&gt;StateExit on
	/// this class or a subclass.
	/// </summary>
	public class Level : MonoBehaviour
	{
		// The scene and screen names the level uses
		public const string MenuSceneName = "MainMenu";
		public const string PauseMenuName = "PauseMenu";
		public const string GameOverMenuName = "PostGameMenu";

		/// <summary>
		/// Each Awake overwrites this, so Instance is the Level that woke last.
		/// </summary>
		protected static Level _instance;
		protected Transform _target;

		/// <summary>
		/// Seconds in PreGame before the move to Playing, counted in stateTime.
		/// </summary>
		public float preGameTime = 4f;
		/// <summary>
		/// Seconds in Crashed or Finished before the move to PostLevel.
		/// </summary>
		public float endOfLevelWait = 2f;
		public bool levelCompleted;

		/// <summary>
		/// Null until Start's first ChangeState, so that first change runs no Exit step.
		/// </summary>
		string state;
		/// <summary>
		/// Saved by PauseGame and read back by ResumeGame.
		/// </summary>
		string stateBeforePause;
		UIElement screenBeforePause;
		/// <summary>
		/// DeltaTime summed since the last state change; ChangeState sets it back to 0.
		/// </summary>
		float stateTime;

		public static Level Instance { get { return _instance; } }
		public Transform Target { get { return _target; } }
		public int CompletionBonus { get; set; }
		public int CompletionBonusGems { get; set; }

		// 0 while paused
		public float TimeScale { get { return state == "Paused" ? 0f : Time.timeScale; } }
		/// <summary>
		/// Zero whenever the state is Paused, so stateTime and the Update steps stand still during
		/// a pause.
		/// </summary>
		public float DeltaTime { get { return Time.deltaTime * TimeScale; } }

		protected virtual void Awake()
		{
			// Awake runs before any Start in the scene, so other objects' Start methods can
			// already read Level.Instance.
			_instance = this;
		}

		protected virtual void Start()
		{
			// References are set up first so that the Initialise Enter step can use them.
			SetupObjectReferences();
			ChangeState("Initialise");
		}

		// Runs the state's update, then PreGame -> Playing and Crashed/Finished -> PostLevel when their time is up
		protected virtual void Update()
		{
			string current = state;
			// Time is added before the step runs, so the Update step sees this frame counted.
			stateTime += DeltaTime;
			Step("Update", DeltaTime);
			// If the Update step changed state, the timed moves below belong to the old state and
			// are skipped, which keeps it to one change in a frame.
			if (state != current)
			{
				return;
			}
			// With preGameTime 4 and frames of 0.5 s, stateTime reaches 4.0 on the eighth frame,
			// and that frame moves to Playing.
			if (state == "PreGame" && stateTime >= preGameTime)
			{
				ChangeState("Playing");
			}
			else if ((state == "Crashed" || state == "Finished") && stateTime >= endOfLevelWait)
			{
				ChangeState("PostLevel");
			}
		}

		protected virtual void FixedUpdate() { }

		protected virtual void SetupObjectReferences() { }

		public float CurrentStateTime() { return stateTime; }

		// A change to the state it is already in does nothing
		protected void ChangeState(string newState)
		{
			// Here the state gets no Exit or Enter and its stateTime keeps running.
			if (newState == state)
			{
				return;
			}
			if (state != null)
			{
				Step("Exit");
			}
			// Step reads the state field, so Exit must run before it changes and Enter after.
			state = newState;
			stateTime = 0;
			Step("Enter");
		}

		// Calls On<State>State<step>
		void Step(string step, params object[] args)
		{
			try
			{
				// Update passes DeltaTime while Enter and Exit pass nothing, so the argument count
				// must match the method. A missing method makes GetMethod return null, and Invoke
				// then throws NullReferenceException, which the catch below lets through.
				GetType().GetMethod("On" + state + "State" + step, BindingFlags.Instance | BindingFlags.Public).Invoke(this, args);
			}
			catch (TargetInvocationException e)
			{
				// Rethrows the handler's own exception with its stack trace, not the reflection
				// wrapper.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		// Only a race in progress or the editor can pause
		public void PauseGame()
		{
			// Calling again while Paused returns here, so the saved state is not overwritten with
			// Paused.
			if (state != "Playing" && state != "Editing" && state != "CreateLevel")
			{
				return;
			}
			stateBeforePause = state;
			// The screen is read before navigating to the pause menu, so ResumeGame can go back to
			// it.
			screenBeforePause = UISystem.Instance.CurrentScreen;
			ChangeState("Paused");
			Time.timeScale = 0;
			UISystem.Instance.NavigateTo(PauseMenuName);
		}

		public void ResumeGame()
		{
			// ChangeState runs Paused's Exit and then the saved state's Enter, so Enter handlers
			// run again on every resume.
			Time.timeScale = 1;
			UISystem.Instance.NavigateTo(screenBeforePause.name);
			ChangeState(stateBeforePause);
		}

		public virtual void RestartGame()
		{
			// Time.timeScale is global and carries over a scene load, so it is reset before
			// reloading.
			Time.timeScale = 1;
			Application.LoadLevel(Application.loadedLevel);
		}

		public void QuitToMenu()
		{
			Time.timeScale = 1;
			Application.LoadLevel(MenuSceneName);
		}

		public void StartEditing() { ChangeState("Editing"); }

		public void ShowGameOver() { UISystem.Instance.NavigateTo(GameOverMenuName); }

		/// <summary>
		/// Empty defaults for subclasses to override. Each Update step receives the same DeltaTime
		/// that was added to stateTime.
		/// </summary>
		public virtual void OnInitialiseStateEnter() { }
		public virtual void OnInitialiseStateUpdate(float deltaTime) { }
		public virtual void OnInitialiseStateExit() { }
		public virtual void OnPreGameStateEnter() { }
		public virtual void OnPreGameStateUpdate(float deltaTime) { }
		public virtual void OnPreGameStateExit() { }
		public virtual void OnPlayingStateEnter() { }
		public virtual void OnPlayingStateUpdate(float deltaTime) { }
		public virtual void OnPlayingStateExit() { }
		public virtual void OnPausedStateEnter() { }
		public virtual void OnPausedStateUpdate(float deltaTime) { }
		public virtual void OnPausedStateExit() { }
		public virtual void OnCrashedStateEnter() { }
		public virtual void OnCrashedStateUpdate(float deltaTime) { }
		public virtual void OnCrashedStateExit() { }
		public virtual void OnFinishedStateEnter() { }
		public virtual void OnFinishedStateUpdate(float deltaTime) { }
		public virtual void OnFinishedStateExit() { }
		public virtual void OnPostLevelStateEnter() { }
		public virtual void OnPostLevelStateUpdate(float deltaTime) { }
		public virtual void OnPostLevelStateExit() { }
		public virtual void OnEditingStateEnter() { }
		public virtual void OnEditingStateUpdate(float deltaTime) { }
		public virtual void OnEditingStateExit() { }
		public virtual void OnCreateLevelStateEnter() { }
		public virtual void OnCreateLevelStateUpdate(float deltaTime) { }
		public virtual void OnCreateLevelStateExit() { }
		public virtual void OnDisabledStateEnter() { }
		public virtual void OnDisabledStateUpdate(float deltaTime) { }
		public virtual void OnDisabledStateExit() { }
	}
}
