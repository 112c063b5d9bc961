using UnityEngine;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

// A wheel of the truck: a circle body that grips the ground and knows when it touches it
public class Wheel : MonoBehaviour
{
	// How long the wheel still counts as on the ground after leaving it, so bumps do not flicker
	const float groundMemory = 0.15f;

	public FSBody body;

	private float radius;
	private int contactCount;
	private float groundTimer;

	public bool IsOnGround
	{
		get { return contactCount > 0 || groundTimer > 0.0f; }
	}

	public bool IsOnGroundImmediate
	{
		get { return contactCount > 0; }
	}

	// Speed of the tyre's surface, positive when rolling forwards (to the right)
	public float TangentSpeed
	{
		get { return -body.AngularVelocity * radius; }
	}

	public float Radius
	{
		get { return radius; }
	}

	public void Create(Vector2 position, VehicleParts.Wheel definition)
	{
		radius = definition.radius;

		body = new FSBody(FSWorldComponent.PhysicsWorld);
		body.Position = new FVector2(position.x, position.y);
		body.BodyType = BodyType.Dynamic;
		body.CreateFixture(new CircleShape(radius, definition.density));
		body.Friction = VehicleParts.CalculateUpgradedParam(definition, definition.grip, definition.maxGrip);

		// Wheels only touch the ground and walls
		body.CollisionCategories = Category.Cat2;
		body.CollidesWith = Category.Cat1;
		body.ResetMassData();

		body.OnCollision += body_OnCollision;
		body.OnSeparation += body_OnSeparation;

		Utils.ApplyPhysicsTransform(transform, body);
	}

	bool body_OnCollision(FSFixture fixtureA, FSFixture fixtureB, Contact contact)
	{
		contactCount++;
		groundTimer = groundMemory;
		return true;
	}

	void body_OnSeparation(FSFixture fixtureA, FSFixture fixtureB)
	{
		if (contactCount > 0)
		{
			contactCount--;
		}
		groundTimer = groundMemory;
	}

	public void ResetPhysics()
	{
		body.ResetDynamics();
	}

	void FixedUpdate()
	{
		if (contactCount > 0)
		{
			groundTimer = groundMemory;
		}
		else if (groundTimer > 0.0f)
		{
			groundTimer -= Time.fixedDeltaTime;
		}
	}

	void Update()
	{
		if (body != null)
		{
			Utils.ApplyPhysicsTransform(transform, body);
		}
	}

	protected void OnDestroy()
	{
		if (body != null)
		{
			FSWorldComponent.PhysicsWorld.RemoveBody(body);
		}
	}
}
