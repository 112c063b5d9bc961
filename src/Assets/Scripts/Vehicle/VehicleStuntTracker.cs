using UnityEngine;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

// Watches the truck it sits on and pays out stunts: long air time and flips
public class VehicleStuntTracker : MonoBehaviour
{
	const float bigAirTime = 1.0f;
	const int bigAirCoins = 100;
	const int flipCoins = 250;
	const float flipTolerance = 0.8f;	// radians short of a full turn that still count

	private Vehicle5 vehicle;
	private FSBody cart;
	private int cartContacts;
	private float airTime;
	private float airRotation;
	private float lastAngle;
	private bool bigAirDone;

	void Awake()
	{
		// Count what the cart (chassis and panels) touches, so lying on the roof is not air time
		FSBodyComponent cartComponent = GetComponent<FSBodyComponent>();
		if (cartComponent != null && cartComponent.PhysicsBody != null)
		{
			cart = cartComponent.PhysicsBody;
			lastAngle = cart.Rotation;
			cart.OnCollision += cart_OnCollision;
			cart.OnSeparation += cart_OnSeparation;
		}
	}

	bool cart_OnCollision(FSFixture fixtureA, FSFixture fixtureB, Contact contact)
	{
		cartContacts++;
		return true;
	}

	void cart_OnSeparation(FSFixture fixtureA, FSFixture fixtureB)
	{
		if (cartContacts > 0)
		{
			cartContacts--;
		}
	}

	void FixedUpdate()
	{
		if (vehicle == null)
		{
			vehicle = GetComponent<Vehicle5>();
		}
		if (vehicle == null || cart == null || vehicle.rearWheel == null || vehicle.frontWheel == null)
		{
			return;
		}

		float angle = cart.Rotation;
		bool airborne = !vehicle.rearWheel.IsOnGroundImmediate && !vehicle.frontWheel.IsOnGroundImmediate && cartContacts == 0;

		if (airborne)
		{
			// Turned since the last step, wrapped to a half turn either way
			float turned = angle - lastAngle;
			while (turned > Mathf.PI)
			{
				turned -= 2.0f * Mathf.PI;
			}
			while (turned < -Mathf.PI)
			{
				turned += 2.0f * Mathf.PI;
			}
			airRotation += turned;
			airTime += Time.fixedDeltaTime;

			if (airTime > bigAirTime && !bigAirDone)
			{
				bigAirDone = true;
				AddStunt("Big Air!", bigAirCoins);
			}
		}
		else if (airTime > 0.0f)
		{
			// Landed: a full turn or more counts as a flip (nose up and over is a backflip)
			int flips = (int)((Mathf.Abs(airRotation) + flipTolerance) / (2.0f * Mathf.PI));
			if (flips > 0)
			{
				AddStunt(airRotation > 0.0f ? "Backflip!" : "Frontflip!", flipCoins * flips);
			}
			airTime = 0.0f;
			airRotation = 0.0f;
			bigAirDone = false;
		}

		lastAngle = angle;
	}

	void AddStunt(string stuntName, int coins)
	{
		if (RacingStuntSystem.Instance != null)
		{
			RacingStuntSystem.Instance.AddStunt(stuntName, coins);
		}
	}
}
