/*
 * Tests build a physics world with flat ground and a vehicle spawner, step the engine in fixed
 * frames, then check where the spawned vehicle's bodies rest, how far it drives and what mass its
 * attachments get. FlatGround has to run before any vehicle is spawned, and Run advances the
 * simulation. One test checks only coin totals.
 */
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using ProGamesKit;
using UnityEngine;
using Xunit;

public class VehicleTests : EngineTest
{
	// A physics world with flat static ground (top at y = 0) and a spawner 2 m above it
	static VehicleSpawner FlatGround()
	{
		new GameObject("World", typeof(FSWorldComponent));
		FSBody ground = new FSBody(FSWorldComponent.PhysicsWorld);
		PolygonShape shape = new PolygonShape(1);
		// Farseer takes half-extents here, so the box is 1000 m wide and 2 m tall. Placing its
		// centre at y = -1 puts its top at y = 0.
		shape.SetAsBox(500, 1);
		ground.CreateFixture(shape);
		ground.Position = new FVector2(0, -1);
		ground.Friction = 0.8f;
		ground.CollisionCategories = Category.Cat1;

		GameObject spawnerObject = new GameObject("Spawner");
		spawnerObject.transform.position = new Vector3(0, 2, 0);
		return spawnerObject.AddComponent<VehicleSpawner>();
	}

	static void Run(float seconds, Action eachFrame)
	{
		// Frames run at 60 per second with the count truncated, so Run(2, ...) gives 120 steps of
		// 1/60 s. eachFrame runs before each step.
		for (int i = 0; i < (int)(seconds * 60); i++)
		{
			if (eachFrame != null)
			{
				eachFrame();
			}
			EngineHost.Frame(1 / 60f);
		}
	}

	[Fact]
	public void NewProfileTruckStandsOnItsWheelsAndDrivesRight()
	{
		VehicleSpawner spawner = FlatGround();
		spawner.SpawnVehicle("JumboRC");
		Vehicle5 truck = spawner.Vehicle;
		Assert.NotNull(spawner.VehicleDefinition);
		Assert.Equal(VehicleParts.Instance.driverheads[0], spawner.VehicleDefinition.driverHead);
		string head;
		Assert.False(GameDatabase.Instance.TryGetValue("SelectedDriverHead", out head));

		Run(2, null);
		FSBody cart = truck.cartComponent.PhysicsBody;
		Assert.True(truck.rearWheel.IsOnGround && truck.frontWheel.IsOnGround);
		// Wheel centre minus radius is the wheel's lowest point, which should rest on the ground
		// top at y = 0.
		Assert.InRange(truck.rearWheel.body.Position.Y - truck.rearWheel.Radius, -0.1f, 0.1f);
		Assert.InRange(truck.frontWheel.body.Position.Y - truck.frontWheel.Radius, -0.1f, 0.1f);
		Assert.InRange(cart.Position.Y, 1.4f, 2.2f);
		Assert.InRange(cart.Rotation, -0.1f, 0.1f);

		float startX = cart.Position.X;
		// Accelerate is called once before each of the 180 frames.
		Run(3, truck.Accelerate);
		Assert.True(cart.Position.X > startX + 10, "moved " + (cart.Position.X - startX));
		Assert.True(cart.LinearVelocity.X > 5);
	}

	[Fact]
	public void AttachmentWithoutSpriteOrOutlineIsABoxThatBreaksOffAsAFreePanel()
	{
		VehicleSpawner spawner = FlatGround();
		spawner.SpawnVehicle("JumboRC");
		FSBody cart = spawner.Vehicle.cartComponent.PhysicsBody;
		GameObject panelObject = new GameObject("Panel");
		panelObject.transform.parent = spawner.Vehicle.transform;
		VehicleAttachment panel = panelObject.AddComponent<VehicleAttachment>();
		// No shape is named "NoSuchShape", so the asserts below check that the fallback body still
		// gets positive mass.
		panel.CreateShapeOnly(cart, "NoSuchShape", new Vector2(1, 1));
		panel.ConvertToFreePanel();
		VehicleAttachment head = new GameObject("Head").AddComponent<VehicleAttachment>();
		head.Create(cart, "NoSuchShape");

		Assert.True(panel.body.Mass > 0);
		Assert.True(head.body.Mass > 0);
	}

	[Fact]
	public void StartingCoinsLeaveAnExistingTotalAlone()
	{
		CoinsManager.SetStartingCoins(1000);
		Assert.Equal(1000, CoinsManager.GetTotalCoins());
		CoinsManager.SubtractCoins(400);
		// The second call must not reset the total, so 1000 - 400 = 600 remains.
		CoinsManager.SetStartingCoins(1000);
		Assert.Equal(600, CoinsManager.GetTotalCoins());
	}
}
