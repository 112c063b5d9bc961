/*
 * Runs one race as a state machine built on Level, moving through Initialise, PreGame, Playing,
 * Crashed or Finished, and PostLevel, with Editing, CreateLevel and Paused beside them. Initialise
 * picks a spline landscape, either the one already in the scene or one loaded by name from
 * GameDatabase, then moves on to PreGame or CreateLevel. PreGame places the spawner and boundary
 * walls, spawns the vehicle and counts down. Leaving PreGame creates the checkpoint and race
 * timers; FixedUpdate advances them and Playing reads them. Crash and finish callbacks only set a
 * message and change state, and PostLevel pays the bonuses and saves. The vehicle used by PreGame
 * and Playing is the one last passed to OnVehicleSpawn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using ProGamesKit;
using Microsoft.Xna.Framework;
using ProGamesKit.UI;

public class RacingLevel : Level
{
	/* Public variables */

	// Prompts are shown with ShowPrompt / HidePrompt
	public InGameHUDController hud;


	public SplineLandscape landscape;

	//Custom	
	public float upsideDownTimeForCrash = 3f;
	/// <summary>
	/// Used whenever "NextLevelName" is null or empty, in both Initialise and PostLevel, so the
	/// cleared and best-time keys fall back to this name as well.
	/// </summary>
	public string defaultLevelName = "Mountains01";
	public string musicName = "mainLoop";
	public string payoutCompletionBonusSound = "cashPayout";
	public string levelStartSound = "level_start";
	public string levelClearedSound = "level_cleared";
	/// <summary>
	/// Initialise overwrites this from the landscape's creation settings. The checkpoint timer
	/// starts at twice this value and each cleared checkpoint adds it once more, so 25 gives 50
	/// seconds to the first checkpoint.
	/// </summary>
	public float checkpointTime = 25.0f;
	/// <summary>
	/// Initialise replaces this with the loaded environment's dust particle.
	/// </summary>
	public string dustParticleName = "DustParticle";
	public Material landscapeMaterial;

	public Animation countdownPrompt;
	/// <summary>
	/// True when no countdown Animation is assigned; the countdown then shows "3", "2", "1" and
	/// "GO!" as HUD prompt text instead of playing the animation.
	/// </summary>
	private bool IsUsingUICountdown
	{
		get { return countdownPrompt == null; }
	}

	public Animation levelClearedPrompt;
	/// <summary>
	/// True when no cleared Animation is assigned; the finish then shows a "Finished!" HUD prompt
	/// instead.
	/// </summary>
	private bool IsUsingUIFinished
	{
		get { return levelClearedPrompt == null; }
	}

	/// <summary>
	/// Returns null when no level has been registered or when the registered level is not a
	/// RacingLevel.
	/// </summary>
	public static RacingLevel Instance
	{
		get
		{
			return _instance as RacingLevel;
		}
	}

	/// <summary>
	/// Falls back to 1 when no racing level exists, so callers can scale by it without a null
	/// check.
	/// </summary>
	public static float VerifiedTimeScale
	{
		get
		{
			if (Instance != null)
			{
				return Instance.TimeScale;
			}

			return 1f;
		}
	}

	/* Private variables */
	
	// To keep a reference to the vehicle we are controlling
	private Vehicle5 _vehicle;

	private LevelGenerator _levelGenerator;

	// To keep a reference to VehicleSpawner
	private VehicleSpawner _vehicleSpawner;

	// To keep a reference to VehicleInput
	private VehicleInput _vehicleInput;

	// To keep a reference to CameraFollow2
	private CameraFollow2 _cameraController;
	
	private ProGamesKit.UI.UIRaceProgressMeter progressMeter;

	private Camera _gameCamera;

	/// <summary>
	/// Null until PreGame exits, and FixedUpdate skips it until then. Playing ends the run once its
	/// CurrentTime reaches zero and the car has nearly stopped.
	/// </summary>
	private StopWatch checkpointTimer;

	/// <summary>
	/// Created at zero when PreGame exits; its CurrentTime at PostLevel becomes the level time
	/// compared with the stored best.
	/// </summary>
	private StopWatch raceTimer;

	/// <summary>
	/// Below this speed the vehicle counts as stopped, both for the upside-down check and for the
	/// expired checkpoint timer.
	/// </summary>
	private float speedToleranceForLevelFailed = 0.5f;

	/// <summary>
	/// Seconds left before Update hides the Checkpoint prompts. Each new checkpoint, crash or
	/// finish message resets it to 1.5, so a later message gets its full display time.
	/// </summary>
	private float checkpointMessageTimer;

	private float countdownMessageTimer;

	/// <summary>
	/// Builds up only while the vehicle is upside down and slow; it returns to zero as soon as
	/// either condition stops holding.
	/// </summary>
	private float upsideDownTimer;
	
	/// <summary>
	/// Set to 3000 in Awake; it gives a checkpoint bonus term of 300 (levelCost / 10) and a
	/// completion bonus of 1000 (levelCost / 3).
	/// </summary>
	int levelCost;
	/// <summary>
	/// Record which countdown steps are done. PreGame entry presets them, so with a preGameTime of
	/// 2.5 the "3" is skipped and only "2" and "1" are shown.
	/// </summary>
	bool shown3;
	bool shown2;
	bool shown1;
	/// <summary>
	/// Set by each failure callback just before it enters Crashed, which shows it on entry.
	/// </summary>
	string endOfLevelMessage;

	/// <summary>
	/// Static physics bodies placed behind the start and beyond the finish during PreGame entry.
	/// </summary>
	private FSBody startWall;
	private FSBody endWall;



	protected override void Awake ()
	{
		base.Awake ();

		//--------------------
		// CAUTION: Critical
		//--------------------
		_instance = this;

		// Force 60fps on all platforms!
		Application.targetFrameRate = 60;	

		if (Application.isEditor)
		{		
			GameDatabase.Instance.Load(); // ensure it is loaded
		}

		checkpointMessageTimer = 0f;
		countdownMessageTimer = 0f;
		upsideDownTimer = 0f;

		levelCost = 3000;

		// Both prompts are set to play once and are hidden here, so they appear only when PreGame
		// or Finished activates them.
		if (countdownPrompt != null)
		{
			countdownPrompt.clip.wrapMode = WrapMode.Once;
			countdownPrompt.Stop();
			countdownPrompt.gameObject.SetActive(false);
		}

		if (levelClearedPrompt != null)
		{
			levelClearedPrompt.clip.wrapMode = WrapMode.Once;
			levelClearedPrompt.Stop();
			levelClearedPrompt.gameObject.SetActive(false);
		}
	}

	protected override void Start()
	{
		MainMenuController.RefreshAdmobStatus(true);
		// Removing the handler before adding it leaves a single subscription, so each stunt is
		// paid in coins only once.
		RacingStuntSystem.Instance.OnStuntAdded -= new RacingStuntSystem.StuntHandler(on_stunt_added);
		RacingStuntSystem.Instance.OnStuntAdded += new RacingStuntSystem.StuntHandler(on_stunt_added);

		base.Start();
	}

	protected override void Update ()
	{
		// Each message timer hides its prompt on the frame it crosses zero; after that the
		// greater-than-zero check stops further hiding.
		if (checkpointMessageTimer > 0f)
		{
			checkpointMessageTimer -= DeltaTime;

			if (checkpointMessageTimer <= 0f)
			{
				HidePrompt("Checkpoint");
				HidePrompt("CheckpointCoins");
			}
		}

		if (IsUsingUICountdown && countdownMessageTimer > 0f)
		{
			countdownMessageTimer -= DeltaTime;
			
			if (countdownMessageTimer <= 0f)
			{
				HidePrompt("Countdown");
			}
		}

		base.Update ();
	}

	protected override void FixedUpdate()
	{
		if (checkpointTimer != null)
		{
			// Both timers advance by the fixed timestep once per physics step, rather than by the
			// frame time that Update uses.
			checkpointTimer.Update(Time.fixedDeltaTime);
		}

		if (raceTimer != null)
		{
			raceTimer.Update(Time.fixedDeltaTime);
		}

		base.FixedUpdate();
	}

	public void on_stunt_added(string stuntName, int stuntValue, System.EventArgs e)
	{
		GameDatabase gameDB = GameDatabase.Instance;
		// The stunt's value is paid straight into coins.
		CoinsManager.AddCoins(stuntValue);
	}
	
	public void HidePrompt(string promptName)
	{
		hud.HidePrompt(promptName);
	}
	
	public void ShowPrompt(string promptName)
	{
		hud.ShowPrompt(promptName);
	}
	
	public void ShowPrompt(string promptName, string promptText)
	{
		hud.ShowPrompt(promptName, promptText);
	}
	
	public void HideAllPrompts()
	{
		hud.HideAllPrompts();
	}

	[ContextMenu("Reset Landscape")]
	public void ResetLandscape()
	{
		// With no landscape, the next Initialise loads a level by name instead of reusing scene
		// data.
		landscape = null;
	}

	void RegenerateLandscapeMesh()
	{
		if (landscape != null && _gameCamera != null)
		{
			Vector3 camPos = _gameCamera.transform.position;
			// The segment window spans the camera x plus and minus twice the orthographic size,
			// padded by 2. A camera at x = 100 with size 5 gives segments from 88 to 112.
			float camLeft = camPos.x - (_gameCamera.orthographicSize * 2f);
			float camRight = camPos.x + (_gameCamera.orthographicSize * 2f);
			try
			{
				landscape.GenerateSegments(Mathf.Floor(camLeft) - 2f, camRight + 2f, 0.08f, false, gameObject, landscapeMaterial);
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}

	public void RespawnVehicle()
	{
		_vehicleSpawner.Respawn();
	}

	public void OnVehicleSpawn(Vehicle5 vehicle)
	{
		// Input, camera, base _target and every later use of _vehicle all switch to the vehicle
		// passed here.
		_vehicle = vehicle;
		_vehicleInput.vehicle = vehicle;

		_cameraController.objectToFollow = vehicle.gameObject;
		_target = vehicle.transform;
	}

	public void OnCheckpointCleared(Checkpoint checkpoint)
	{
		GameDatabase gameDB = GameDatabase.Instance;

		// The checkpoint number is its x position divided by 500 and rounded. A checkpoint at x =
		// 1000 is number 2 and pays 100 + 300 + 200 = 600 coins.
		int checkpointNum = Mathf.RoundToInt(checkpoint.transform.position.x / 500);

		int checkpointBonus = 100 + (levelCost / 10) + (100 * checkpointNum);
		ShowPrompt("Checkpoint", "Checkpoint "+checkpointNum + " Cleared!");
		ShowPrompt("CheckpointCoins", checkpointBonus.ToString());
		checkpointMessageTimer = 1.5f;

		CoinsManager.AddCoins(checkpointBonus);
		checkpointTimer.AddTime(checkpointTime);
	}

	[ContextMenu("TestRaceFinished")]
	public void TestRaceFinished()
	{
		// Places a FinishLine prefab 20 units ahead of and 3 above the current target, for testing
		// from the context menu.
		Vector3 pos = base.Target.position + new Vector3(20, 3, -1);
		GameObject testPrefab = Instantiate(Resources.Load("FinishLine"), pos, Quaternion.identity) as GameObject;
	}

	public void OnRaceFinished(Checkpoint checkpoint)
	{
		// The camera stops following the vehicle and follows the finish checkpoint instead.
		_cameraController.objectToFollow = checkpoint.gameObject;
		ChangeState("Finished");
	}

	/// <summary>
	/// The three failure callbacks all enter Crashed and differ only in the message shown.
	/// </summary>
	public void OnVehicleCrashed ()
	{
		endOfLevelMessage = "Crashed!";

		ChangeState("Crashed");
	}
	
	public void OnVehicleDestroyed ()
	{
		endOfLevelMessage = "You wrecked your car!!";
		
		ChangeState("Crashed");
	}

	public void OnRanOutOfTime ()
	{
		endOfLevelMessage = "Out of time!";
		
		ChangeState("Crashed");
	}

	private void BeginLoadingInterstital()
	{
		// An interstitial is requested only outside the editor, and only when "AdFree" is false.
		if (!Application.isEditor) 
		{
			// hide ads for 'ad free' users
			bool adFree = GameDatabase.Instance.GetValue<bool>("AdFree");
			
			if (!adFree)
			{
				GameServices.RequestInterstital();
			}
		}
	}

	public override void RestartGame()
	{
		_vehicleSpawner.ResetToPosition(10f);
		base.RestartGame();
	}
	
	protected override void SetupObjectReferences ()
	{
		// A fresh LevelGenerator is made on each call; the spawner, input, camera and progress
		// meter are found in the scene by type.
		_levelGenerator = new LevelGenerator();

		_vehicleSpawner = (VehicleSpawner)FindObjectOfType(typeof(VehicleSpawner));
		_vehicleInput = (VehicleInput)FindObjectOfType (typeof(VehicleInput));
		_cameraController = (CameraFollow2)FindObjectOfType (typeof(CameraFollow2));

		progressMeter = GameObject.FindObjectOfType<UIRaceProgressMeter>();
		_gameCamera = Camera.main;
	}

	void OnDrawGizmos()
	{
		// At least two nodes are required before the landscape is drawn.
		if (landscape != null && landscape.nodes != null && landscape.nodes.Count >= 2)
		{
			landscape.DebugRenderLandscape(0, landscape.nodes.Count, 0.25f);
		}
	}



	public override void OnInitialiseStateEnter ()
	{
		base.OnInitialiseStateEnter ();
	}

	/// <summary>
	/// A scene landscape with more than two nodes wins over loading by name, taking editor settings
	/// when they exist. A failed load gives an empty landscape and CreateLevel.
	/// </summary>
	public override void OnInitialiseStateUpdate (float deltaTime)
	{
		try
		{
			GameDatabase gameDB = GameDatabase.Instance;
			string levelName = gameDB.GetValue<string>("NextLevelName");

			string driverString = gameDB.GetValue<string>("SelectedDriverHead");
			VehicleParts.DriverHead selectedDriver = VehicleParts.FindDriverHead(driverString);
			string driverSprite = selectedDriver.sprite;

			if (string.IsNullOrEmpty(levelName))
			{
				levelName = defaultLevelName;
			}
			
			if (landscape != null && landscape.nodes.Count > 2)
			{
				Debug.Log("Landscape data exists in scene, skipping level load");
				LevelEditorSettings settings = LevelEditorSettings.Instance;
				if (settings != null)
				{
					landscape.creationSettings = settings;
				}
			}
			else if (levelName != null)
			{
				landscape = _levelGenerator.LoadLevel(levelName);
				Debug.Log("Loaded Level \"" + levelName + "\", entering race mode");
			}

			if (landscape != null)
			{
				// Errors in the environment, timing or progress setup are logged, yet the state
				// still moves to PreGame.
				try
				{
					landscape.LoadEnvironment(landscape.environmentName);
					dustParticleName = landscape.Environment.dustParticle;
					checkpointTime = landscape.creationSettings.timeBetweenCheckpoints;
				
					if (progressMeter != null)
					{
						float raceLength = landscape.creationSettings.trackLengthInMetres;
						float startPosX = -1f;
						float finishPosX = -1f;
						List<float> checkpoints = new List<float>();

						// Every item on every node is scanned, so the last start or finish line
						// found wins; a missing one stays at -1. Item x values are mapped to world
						// x through GetPosition.
						foreach (var node in landscape.nodes)
						{
							foreach (var item in node.items)
							{
								switch (item.typeName)
								{
									case "startline":
										startPosX = landscape.GetPosition(item.pos.x).x;
										break;
									case "finishline":
										finishPosX = landscape.GetPosition(item.pos.x).x;
										break;
									case "checkpoint":
										checkpoints.Add(landscape.GetPosition(item.pos.x).x);
										break;

								}

							}
						}
						progressMeter.SetRaceInfo(raceLength, startPosX, finishPosX, checkpoints.ToArray(), driverSprite);
					}

					Debug.Log("Setting time between checkpoints to "+checkpointTime);
				}
				catch (System.Exception ex)
				{
					Debug.LogException(ex);
				}
				ChangeState ("PreGame");
			}
			else
			{
				landscape = new SplineLandscape();
				Debug.Log("Failed to load level \"" + levelName + "\", entering create mode");
				ChangeState ("CreateLevel");
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);

			// Without a landscape there is nothing to race on: create mode, as when the level fails to load
			if (landscape == null)
			{
				landscape = new SplineLandscape();
				ChangeState ("CreateLevel");
			}
			else
			{
				ChangeState ("PreGame");
			}
		}
	}
	
	public override void OnInitialiseStateExit ()
	{
		SetupObjectReferences ();

		base.OnInitialiseStateExit ();
	}

	/// <summary>
	/// The first start line and first finish line in node order set the spawn point and walls. A
	/// start line at (100, 10) puts the spawner at (94, 12) and the start wall's centre at (78,
	/// 12). The end wall's centre sits 50 units past the finish line.
	/// </summary>
	public override void OnPreGameStateEnter ()
	{
		_vehicleSpawner.DestroyVehicle();

		string vehicleName = GameDatabase.Instance.GetValue<string>("SelectedVehicle");

		// Determine start and finish lines
		LandscapeItemPlaced startLine = null;
		LandscapeItemPlaced finishLine = null;
		foreach (var node in landscape.nodes)
		{
			if (startLine == null)
			{
				startLine = node.items.Where(i => i.typeName == "startline").FirstOrDefault();
			}

			if (finishLine == null)
			{
				finishLine = node.items.Where(i => i.typeName == "finishline").FirstOrDefault();
			}

			if (startLine != null && finishLine != null)
				break;
		}

		if (startLine != null)
		{
			Vector2 startPos = startLine.pos;

			startPos = landscape.GetPosition(startPos.x);

			startPos.x -= 6f;
			startPos.y += 2f;

			_vehicleSpawner.transform.position = startPos;

			startWall = CreateWall(new Vector2(startPos.x - 16, startPos.y));
		}

		if (finishLine != null)
		{
			Vector2 finishPos = finishLine.pos;
			finishPos = landscape.GetPosition(finishPos.x);
			
			endWall = CreateWall(new Vector2(finishPos.x + 50, finishPos.y));
		}

		_vehicleSpawner.SpawnVehicle (vehicleName);
		_cameraController.SnapToTarget();
		_cameraController.enabled = true;

		_vehicleInput.disableControls = false;
		// Controls stay on but the handbrake holds the car until PreGame exits.
		_vehicleInput.handBrake = true;
		_vehicleSpawner.Vehicle.VehicleDamageEnabled = true;

		SoundManager.Instance.PlayMusic(musicName);

		// Steps whose time has already passed when PreGame begins are marked done, so they are
		// never shown.
		shown3 = preGameTime <= 3f;
		shown2 = preGameTime <= 2f;
		shown1 = preGameTime <= 1f;

		if (SoundManager.Instance.SoundEnabled)
		{
			_vehicle.EngineSound.Play();
		}
		
		base.OnPreGameStateEnter ();
	}

	private FSBody CreateWall(Vector2 pos)
	{
		FSBody wall = new FSBody(FSWorldComponent.PhysicsWorld);
		wall.Position = new FVector2(pos.x,pos.y);
		// SetAsBox takes half-extents, so each wall is 8 units wide and 40 tall. It is static,
		// with no friction or bounce, in Cat1, and collides only with Cat2, Cat3 and Cat4.
		PolygonShape wallShape = new PolygonShape(10);
		wallShape.SetAsBox(4f, 20f, new FVector2(0,0), 0);
		wall.CreateFixture(wallShape);
		wall.BodyType = BodyType.Static;
		wall.Restitution = 0f;
		wall.Friction = 0f;
		wall.CollisionCategories = FarseerPhysics.Dynamics.Category.Cat1;
		wall.CollidesWith = FarseerPhysics.Dynamics.Category.Cat2 | FarseerPhysics.Dynamics.Category.Cat3 | FarseerPhysics.Dynamics.Category.Cat4;
		wall.ResetMassData();

		return wall;
	}
	
	public override void OnPreGameStateUpdate (float deltaTime)
	{
		RegenerateLandscapeMesh();

		// Time left is preGameTime minus the time spent in this state. Each step fires once, and a
		// long frame can fire several steps at once.
		float preGameTimeLeft = preGameTime - CurrentStateTime();

		if (IsUsingUICountdown)
		{
			string name = "Countdown";

			if (preGameTimeLeft <= 3f && !shown3)
			{
				ShowPrompt(name, "3");
				countdownMessageTimer = 0.8f;
				shown3 = true;
			}
			
			if (preGameTimeLeft <= 2f && !shown2)
			{
				ShowPrompt(name, "2");
				countdownMessageTimer = 0.8f;
				shown2 = true;
			}
			
			if (preGameTimeLeft <= 1f && !shown1)
			{
				ShowPrompt(name, "1");
				countdownMessageTimer = 0.8f;
				shown1 = true;
			}
		}
		else
		{
			// In the animation path, the whole countdown animation starts once, when 3 seconds
			// remain.
			if (preGameTimeLeft <= 3f && !shown3)
			{
				shown3 = true;
				
				if (countdownPrompt != null)
				{
					countdownPrompt.gameObject.SetActive(true);
					countdownPrompt.Play();
				}
			}
		}

		base.OnPreGameStateUpdate (deltaTime);
	}
	
	public override void OnPreGameStateExit ()
	{
		_vehicleInput.disableControls = false;
		_vehicleInput.handBrake = false;

		// The checkpoint timer is created at twice checkpointTime, for example 50 seconds from 25,
		// and the race timer at zero; the handbrake is released before the launch.
		checkpointTimer = new StopWatch(checkpointTime*2, true, true);
		raceTimer = new StopWatch(0f, false, true);

		if (IsUsingUICountdown)
		{
			ShowPrompt("Countdown", "GO!");
			countdownMessageTimer = 1.5f;
		}

		if (!string.IsNullOrEmpty(levelStartSound))
		{
			SoundManager.Instance.PlaySound(levelStartSound);
		}
		_vehicle.LaunchFromLine();
	}
	
	public override void OnPlayingStateEnter ()
	{
		_cameraController.enabled = true;

		if (SoundManager.Instance.SoundEnabled)
		{
			_vehicle.EngineSound.Play();
		}

		_vehicle.transform.GetComponent<VehicleStuntTracker>().enabled = true;
		_vehicle.VehicleDamageEnabled = true;

		// Both timers are dereferenced here, so Playing relies on the timers created when PreGame
		// exits.
		checkpointTimer.Start();
		raceTimer.Start();
		ShowPrompt("RaceTimer");

		base.OnPlayingStateEnter ();
	}
	
	public override void OnPlayingStateUpdate (float deltaTime)
	{
		RegenerateLandscapeMesh();

		// if vehicle is upside down and hardly moving then fail race
		if (_vehicle.transform.up.y < 0 && _vehicle.Speed < speedToleranceForLevelFailed)
		{
			// The crash fires only after this condition has held without a break for longer than
			// upsideDownTimeForCrash seconds (3 by default).
			upsideDownTimer += DeltaTime;
			if (upsideDownTimer > upsideDownTimeForCrash)
			{
				OnVehicleCrashed();
			}
		}
		else
		{
			upsideDownTimer = 0f;
		}

		// Once the checkpoint timer runs out, controls are cut and the car coasts; the run fails
		// only when its speed drops below the tolerance.
		if (checkpointTimer.CurrentTime <= 0f)
		{
			// if the car is going slowly then failed
			if (_vehicle.Speed < this.speedToleranceForLevelFailed)
			{
				OnRanOutOfTime();
			}

			_vehicleInput.disableControls = true;
		}
		else
		{
			_vehicleInput.disableControls = false;
		}

		hud.raceTimer.Time = checkpointTimer.CurrentTime;

		// After the countdown animation has finished playing, its object is hidden.
		if (!IsUsingUICountdown && countdownPrompt.gameObject.activeInHierarchy && !countdownPrompt.isPlaying)
		{
			countdownPrompt.gameObject.SetActive(false);
		}

		if (progressMeter != null)
		{
			progressMeter.SetPlayerProgress(_vehicle.transform.position.x);
		}

		base.OnPlayingStateUpdate (deltaTime);
	}
	
	public override void OnPlayingStateExit ()
	{
		// The stunt tracker and vehicle damage are switched off so that nothing happening after
		// the race counts.
		_vehicle.EngineSound.Pause();
		checkpointTimer.Stop();
		raceTimer.Stop();

		_vehicle.transform.GetComponent<VehicleStuntTracker>().enabled = false;
		_vehicle.VehicleDamageEnabled = false;
		base.OnPlayingStateExit ();
	}
	
	public override void OnEditingStateEnter ()
	{
		// Editing and CreateLevel both turn the camera off and remove the vehicle; leaving either
		// resets the spawner.
		_cameraController.enabled = false;
		_vehicleSpawner.DestroyVehicle();

		base.OnEditingStateEnter ();
	}

	public override void OnEditingStateUpdate (float deltaTime)
	{
		RegenerateLandscapeMesh();
		base.OnEditingStateUpdate (deltaTime);
	}
	
	public override void OnEditingStateExit ()
	{
		_vehicleSpawner.ResetToPosition(10f);
		base.OnEditingStateExit ();
	}
	
	public override void OnCreateLevelStateEnter ()
	{
		_cameraController.enabled = false;
		_vehicleSpawner.DestroyVehicle();

		base.OnCreateLevelStateEnter ();
	}

	public override void OnCreateLevelStateUpdate (float deltaTime)
	{
		base.OnCreateLevelStateUpdate (deltaTime);
	}
	
	public override void OnCreateLevelStateExit ()
	{
		_vehicleSpawner.ResetToPosition(10f);
		base.OnCreateLevelStateExit ();
	}
	
	public override void OnPausedStateEnter ()
	{
		_cameraController.enabled = false;
		base.OnPausedStateEnter ();
	}
	
	public override void OnPausedStateUpdate (float deltaTime)
	{
		// The coin and gem tallies are held down on every paused frame.
		CoinsTally.Instance.HoldDown();
		GemsTally.Instance.HoldDown();
		base.OnPausedStateUpdate (deltaTime);
	}
	
	public override void OnPausedStateExit ()
	{
		base.OnPausedStateExit ();
	}
	
	public override void OnCrashedStateEnter ()
	{
		// The failure message reuses the Checkpoint prompt and its 1.5-second timer.
		// levelCompleted false means PostLevel pays no completion bonus.
		ShowPrompt("Checkpoint", endOfLevelMessage);
		checkpointMessageTimer = 1.5f;
		levelCompleted = false;
		_vehicleInput.disableControls = true;
		BeginLoadingInterstital();

		base.OnCrashedStateEnter ();
	}
	
	public override void OnCrashedStateUpdate (float deltaTime)
	{
		RegenerateLandscapeMesh();
		base.OnCrashedStateUpdate (deltaTime);
	}
	
	public override void OnCrashedStateExit ()
	{
		base.OnCrashedStateExit ();
	}
	
	public override void OnFinishedStateEnter ()
	{
		if (IsUsingUIFinished)
		{
			ShowPrompt("Checkpoint", "Finished!");
			checkpointMessageTimer = 1.5f;
		}
		else
		{
			levelClearedPrompt.gameObject.SetActive(true);
			levelClearedPrompt.Play();
		}
		SoundManager.Instance.StopMusic();
		if (!string.IsNullOrEmpty(levelClearedSound))
		{
			SoundManager.Instance.PlaySound(levelClearedSound);
		}
		BeginLoadingInterstital();
		// Setting levelCompleted true makes PostLevel pay the completion bonus and record the best
		// time.
		levelCompleted = true;
		_vehicleInput.disableControls = true;

		base.OnFinishedStateEnter ();
	}
	
	public override void OnFinishedStateUpdate (float deltaTime)
	{
		RegenerateLandscapeMesh();
		base.OnFinishedStateUpdate (deltaTime);
	}
	
	public override void OnFinishedStateExit ()
	{
		if (!IsUsingUIFinished)
		{
			// The cleared animation is hidden only once it has finished playing.
			if (levelClearedPrompt.gameObject.activeInHierarchy && !levelClearedPrompt.isPlaying)
			{
				levelClearedPrompt.gameObject.SetActive(false);
			}
		}

		base.OnFinishedStateExit ();
	}
	
	public override void OnPostLevelStateEnter ()
	{
		GameDatabase gameDB = GameDatabase.Instance;

		string levelName = gameDB.GetValue<string>("NextLevelName");
		if (string.IsNullOrEmpty(levelName))
		{
			levelName = defaultLevelName;
		}

		// With levelCost 3000 the bonus is 1000. It is then rounded down to hundreds, so a cost of
		// 3500 gives 1166, paid as 1100. A cost of 0 pays 2500.
		CompletionBonusGems = 0;
		if (levelCompleted)
		{
			if (levelCost == 0)
			{
				CompletionBonus = 2500;
			}
			else
			{
				CompletionBonus = levelCost / 3;
			}

			string uniqueKey = levelName + "_Cleared";
			// The 2 gems are paid only the first time this level's cleared key is stored.
			if (gameDB.SetValueIfKeyUnique(uniqueKey, true))
			{
				CompletionBonusGems = 2;
			}

			CompletionBonus = (CompletionBonus / 100) * 100;

			if (!string.IsNullOrEmpty(payoutCompletionBonusSound))
			{
				SoundManager.Instance.PlaySound(payoutCompletionBonusSound);
			}

			string bestTimeKey = levelName + "_BestTime";
			float bestTime;
			float levelTime = raceTimer.CurrentTime;
			if (!gameDB.TryGetValue<float>(bestTimeKey, out bestTime))
			{
				// A missing best-time key counts as float.MaxValue, so the first finish always
				// stores its time.
				bestTime = float.MaxValue;
			}

			if (levelTime < bestTime)
			{
				gameDB.SetValue(bestTimeKey, levelTime);
			}
		}
		else
		{
			CompletionBonus = 0;
		}

		CoinsManager.AddCoins(CompletionBonus);
		GemsManager.AddGems(CompletionBonusGems);

		// The play counter rises on every run, crashed or finished, and the database is saved
		// after the game-over screen.
		gameDB.SetValue("NumberOfPlays", gameDB.GetValue<int>("NumberOfPlays") + 1);

		ShowGameOver();

		gameDB.Save();
		base.OnPostLevelStateEnter ();
	}
	
	public override void OnPostLevelStateUpdate (float deltaTime)
	{
		base.OnPostLevelStateUpdate (deltaTime);
	}
	
	public override void OnPostLevelStateExit ()
	{
		base.OnPostLevelStateExit ();
	}
	
	public override void OnDisabledStateEnter ()
	{
		base.OnDisabledStateEnter ();
	}
	
	public override void OnDisabledStateUpdate (float deltaTime)
	{
		base.OnDisabledStateUpdate (deltaTime);
	}
	
	public override void OnDisabledStateExit ()
	{
		base.OnDisabledStateExit ();
	
	}
}
