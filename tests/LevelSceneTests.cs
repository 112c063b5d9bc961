/*
 * Drives the Level scene in-process to reach race endings by forcing the truck's physics.
 * StartRace seeds the saved selections the menus would leave, loads the scene and runs past the
 * countdown. Toss throws the cart body, and Run advances fixed 1/60 s frames, so each test reads
 * HUD text, camera and truck state after counted frames.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using ProGamesKit;
using ProGamesKit.UI;
using UnityEngine;
using Xunit;

// The race's end branches that a person cannot steer to at will, run in-process on the player's Level scene
public class LevelSceneTests : EngineTest
{
	/// <summary>
	/// Truncates to whole frames: Run(1.2f) is 72 frames, Run(0.1f) six and Run(1 / 60f) one.
	/// </summary>
	static void Run(float seconds)
	{
		for (int i = 0; i < (int)(seconds * 60); i++)
		{
			EngineHost.Frame(1 / 60f);
		}
	}

	// The Level scene as the menus leave it, run through the countdown
	static Vehicle5 StartRace(string levelName)
	{
		GameDatabase.Instance.SetValue("SelectedDriverHead", DriverMenuController.achievements[0].sprite);
		GameDatabase.Instance.SetValue("SelectedVehicle", "JumboRC");
		GameDatabase.Instance.SetValue("NextLevelName", levelName);
		Scenes.Register();
		EngineHost.LoadScene(3);
		Run(5);
		return Object.FindObjectOfType<VehicleSpawner>().Vehicle;
	}

	// Up and spinning, so that it lands on its roof and sides
	static void Toss(Vehicle5 truck)
	{
		FSBody cart = truck.cartComponent.PhysicsBody;
		cart.LinearVelocity = new FVector2(0, 9);
		cart.AngularVelocity = 5;
	}

	[Fact]
	public void HardImpactsBreakPanelsOffThenTheEngineBurnsExplodesAndEndsTheRace()
	{
		Vehicle5 truck = StartRace("Mountains01");
		int panels = truck.attachments.Count;
		// At most 3600 frames, one minute, tossing every 150 frames (2.5 s) and stopping once the
		// explosion effect exists.
		for (int i = 0; i < 60 * 60 && truck.particleExplode == null; i++)
		{
			if (i % 150 == 0)
			{
				Toss(truck);
			}
			Run(1 / 60f);
		}
		CameraShake shake = Camera.main.GetComponent<CameraShake>();
		Vector3 shakenFrom = Camera.main.transform.position;

		Assert.True(panels > 0);
		Assert.Empty(truck.attachments);
		Assert.NotNull(truck.particleFire);
		Assert.NotNull(truck.particleExplode);
		Assert.Equal("You wrecked your car!!", UISystem.Element("Checkpoint").TextValue);
		Assert.True(shake.magnitude > 0);
		// 1.2 s on, the shake must be over and the camera back within 1 unit of where it stood
		// when the shake began.
		Run(1.2f);
		Assert.True(shake.magnitude <= 0);
		Assert.True(Vector3.Distance(Camera.main.transform.position, shakenFrom) < 1);
		Run(1);
		Assert.Equal("Game Over!", UISystem.Element("GameOverHeader").TextValue);
	}

	[Fact]
	public void UpsideDownAndStillCrashes()
	{
		Vehicle5 truck = StartRace("Mountains01");
		// Up to 20 tosses, 2.5 s apart, until the truck's up vector points down; then up to 600
		// frames for the checkpoint text to fill.
		for (int i = 0; i < 20 && truck.transform.up.y >= 0; i++)
		{
			Toss(truck);
			Run(2.5f);
		}
		Assert.True(truck.transform.up.y < 0);
		for (int i = 0; i < 10 * 60 && UISystem.Element("Checkpoint").TextValue == ""; i++)
		{
			Run(1 / 60f);
		}

		Assert.Equal("Crashed!", UISystem.Element("Checkpoint").TextValue);
	}

	[Fact]
	public void MissingLevelFileEntersCreateModeWithoutATruck()
	{
		Vehicle5 truck = StartRace("NoSuchLevel");
		Object.FindObjectOfType<InGameHUDController>().ProcessMessage(UISystem.Element("Pause"), "OnButtonPressed");
		Run(0.1f);

		// With no level file the spawner's vehicle is null, yet a landscape exists and the pause
		// button still opens its menu.
		Assert.Null(truck);
		Assert.NotNull(RacingLevel.Instance.landscape);
		Assert.True(UISystem.Element("Countdown").IsHidden);
		Assert.True(UISystem.Element("PauseMenu").IsVisible);
	}
}
