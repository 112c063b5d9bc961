using UnityEngine;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using ProGamesKit;
using ProGamesKit.Sprite;

// Builds the player's truck from VehicleParts and the parts chosen in the GameDatabase
public class VehicleSpawner : MonoBehaviour
{
	const string defaultDustParticle = "DustParticle";
	const float defaultPixelsPerMetre = 64.0f;

	static readonly string[] particleNames = new string[] { defaultDustParticle, "ExhaustParticle", "Fire", "Car_Explosion" };

	public Vehicle5 Vehicle { get; private set; }
	public VehicleParts.VehicleDefintion VehicleDefinition { get; private set; }

	// Loads the parts and the particle prefabs once, while the splash screen shows
	public static void LoadStaticResources()
	{
		VehicleParts parts = VehicleParts.Instance;
		foreach (string particleName in particleNames)
		{
			Resources.Load("ParticleEffects/" + particleName);
		}
	}

	void Start()
	{
		// In a level, RacingLevel spawns the truck when the race is set up
		if (RacingLevel.Instance == null && Vehicle == null)
		{
			Respawn();
		}
	}

	public void Respawn()
	{
		SpawnVehicle(GameDatabase.Instance.GetValue<string>("SelectedVehicle"));
	}

	public void DestroyVehicle()
	{
		if (Vehicle != null)
		{
			DestroyImmediate(Vehicle.gameObject);
		}
		Vehicle = null;
	}

	// Moves to the ground at x (2 m up) and builds the truck again
	public void ResetToPosition(float x)
	{
		RacingLevel level = RacingLevel.Instance;
		if (level != null && level.landscape != null && level.landscape.nodes != null && level.landscape.nodes.Count >= 2)
		{
			Vector2 ground = level.landscape.GetPosition(x);
			transform.position = new Vector3(ground.x, ground.y + 2.0f, transform.position.z);
		}
		Respawn();
	}

	public void SpawnVehicle(string vehicleName)
	{
		DestroyVehicle();

		VehicleParts parts = VehicleParts.Instance;
		parts.LoadDefaultsForVehicle(vehicleName);
		VehicleDefinition = CreateDefinition(vehicleName);
		VehicleParts.VehicleSetup setup = VehicleDefinition.setupInfo;
		VehicleParts.Body bodyDef = VehicleDefinition.body;

		// The truck and its cart body
		GameObject truck = new GameObject(vehicleName);
		truck.transform.position = transform.position;
		FSBodyComponent cartComponent = truck.AddComponent<FSBodyComponent>();
		FSBody cart = cartComponent.PhysicsBody;
		float pixelsPerMetre = bodyDef.scale > 0.0f ? bodyDef.scale : defaultPixelsPerMetre;

		// Body sprite and chassis (its fixtures say they are the cart, for chassis impacts)
		WorldSprite bodySprite = truck.AddComponent<WorldSprite>();
		SetSprite(bodySprite, bodyDef.sprite, pixelsPerMetre);
		CreateChassis(cart, bodyDef, bodySprite);

		// Panels: shapes straight on the cart, each breaking off on its own
		List<VehicleAttachment> panels = new List<VehicleAttachment>();
		if (bodyDef.panels != null)
		{
			foreach (VehicleParts.Panel panel in bodyDef.panels)
			{
				GameObject panelObject = new GameObject(panel.sprite);
				panelObject.transform.parent = truck.transform;
				panelObject.transform.localPosition = new Vector3(panel.pos.x, panel.pos.y, -0.1f);

				WorldSprite panelSprite = panelObject.AddComponent<WorldSprite>();
				SetSprite(panelSprite, panel.sprite, panel.scale > 0.0f ? panel.scale : pixelsPerMetre);

				VehicleAttachment attachment = panelObject.AddComponent<VehicleAttachment>();
				attachment.strength = panel.strength;
				attachment.breakable = panel.breakable;
				attachment.jointOffset = panel.jointOffset;
				attachment.CreateShapeOnly(cart, panel.Shape, panel.pos);
				panels.Add(attachment);
			}
		}

		// Driver's head on a springy joint
		VehicleParts.DriverHead head = VehicleDefinition.driverHead;
		if (head != null)
		{
			GameObject headObject = new GameObject("DriverHead");
			headObject.transform.parent = truck.transform;
			headObject.transform.localPosition = new Vector3(bodyDef.headPos.x, bodyDef.headPos.y, 0.1f);

			WorldSprite headSprite = headObject.AddComponent<WorldSprite>();
			headSprite.Create(head.sprite);
			headSprite.size = new Vector2(head.size, head.size * headSprite.Sprite.pixelHeight / headSprite.Sprite.pixelWidth);

			VehicleAttachment headAttachment = headObject.AddComponent<VehicleAttachment>();
			headAttachment.spring = head.spring;
			headAttachment.Create(cart, head.Shape);
		}

		truck.AddComponent<EngineSoundSystem>();
		VehicleStuntTracker stuntTracker = truck.AddComponent<VehicleStuntTracker>();
		stuntTracker.enabled = false;

		// The truck itself: ballast, suspension, wheels and engine
		Vehicle5 vehicle = truck.AddComponent<Vehicle5>();
		vehicle.cartComponent = cartComponent;
		vehicle.attachments.AddRange(panels);
		vehicle.Create(VehicleDefinition, VehicleParts.CalculateUpgradedParam(setup, setup.handling, setup.maxHandling));

		vehicle.CreateParticleEffects(RacingLevel.Instance != null ? RacingLevel.Instance.dustParticleName : defaultDustParticle);

		Vehicle = vehicle;

		if (RacingLevel.Instance != null)
		{
			RacingLevel.Instance.OnVehicleSpawn(vehicle);
		}

		BoundaryWall wall = FindObjectOfType<BoundaryWall>();
		if (wall != null)
		{
			wall.Target = vehicle.transform;
		}
	}

	// The parts saved for this vehicle; the panel kit names the body, and a new profile gets the first driver head
	VehicleParts.VehicleDefintion CreateDefinition(string vehicleName)
	{
		GameDatabase db = GameDatabase.Instance;
		string head = db.GetValue<string>("SelectedDriverHead") ?? VehicleParts.Instance.driverheads[0].name;
		return new VehicleParts.VehicleDefintion(db.GetValue<string>(vehicleName + "PanelKit"), db.GetValue<string>(vehicleName + "Engine"),
			db.GetValue<string>(vehicleName + "Wheel"), db.GetValue<string>(vehicleName + "Suspension"), head, vehicleName);
	}

	// World size from the frame's pixel size
	static void SetSprite(WorldSprite sprite, string frameName, float pixelsPerMetre)
	{
		sprite.Create(frameName);
		sprite.size = new Vector2(sprite.Sprite.pixelWidth / pixelsPerMetre, sprite.Sprite.pixelHeight / pixelsPerMetre);
	}

	// The body's outline (pixels about the sprite's centre), or a box of the sprite's size
	static void CreateChassis(FSBody cart, VehicleParts.Body bodyDef, WorldSprite sprite)
	{
		float scale = sprite.size.x / sprite.Sprite.pixelWidth;
		List<Vertices> pieces = new List<Vertices>();
		ProGamesKit.Physics.PhysicsLoader.PhysicsBodyDef outline = ProGamesKit.Physics.PhysicsLoader.GetPhysicsBodyDef(bodyDef.Shape);
		if (outline != null)
		{
			foreach (ProGamesKit.Physics.PhysicsLoader.PhysicsFixtureDef fixtureDef in outline.fixtures)
			{
				foreach (ProGamesKit.Physics.PhysicsLoader.PhysicsPolygonDef polygon in fixtureDef.polygons)
				{
					Vertices verts = new Vertices();
					foreach (Vector2 p in polygon.points)
					{
						verts.Add(new FVector2(p.x * scale + bodyDef.pos.x, p.y * scale + bodyDef.pos.y));
					}
					pieces.AddRange(EarclipDecomposer.ConvexPartition(verts));
				}
			}
		}

		if (pieces.Count == 0)
		{
			PolygonShape box = new PolygonShape(bodyDef.density);
			box.SetAsBox(sprite.size.x / 2.0f, sprite.size.y / 2.0f, new FVector2(bodyDef.pos.x, bodyDef.pos.y), 0.0f);
			cart.CreateFixture(box).UserData = cart;
		}

		foreach (Vertices piece in pieces)
		{
			cart.CreateFixture(new PolygonShape(piece, bodyDef.density)).UserData = cart;
		}
		cart.ResetMassData();
	}
}
