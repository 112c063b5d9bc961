/*
 * Builds and drives a two-wheeled vehicle on Farseer physics. Create gives the cart body a ballast
 * box, hangs a rear and a front axle body from it on angled prismatic spring joints, and connects
 * Wheel bodies to the axles with revolute motor joints. The public input methods only set flags;
 * UpdateInput reads them and clears them each frame to set motor speed and torque and to feed the
 * engine sound. Cart collisions damage attachments and queue the detached ones, and Update turns
 * those into free panels; once no attachment is left, engine damage rises every frame toward fire
 * and then explosion. Create must run before Update or FixedUpdate, which use the bodies and
 * joints it makes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using ProGamesKit;

public class Vehicle5 : MonoBehaviour 
{
	/// <summary>
	/// When true, UpdateInput scales wheel speed and torque by 1 - damage/200, so full engine
	/// damage halves them.
	/// </summary>
	public bool reducePowerWithDamage = false;
	/// <summary>
	/// Max motor torque used to hold the wheels at zero speed while the hand brake flag is set.
	/// </summary>
	public float handBrakeTorque = 300.0f;
	/// <summary>
	/// Max torque with which the motors pull the wheels toward zero speed when no input is given.
	/// </summary>
	public float freeWheelBrakingTorque = 10.0f;
	/// <summary>
	/// Scales the drag in FixedUpdate, which grows with the square of the cart's speed.
	/// </summary>
	public float airDragCoefficient = 0.02f;
	/// <summary>
	/// Scales the drag on a wheel while it is on the ground; this drag is linear in the wheel's
	/// velocity.
	/// </summary>
	public float rollingDragCoefficient = 0.8f;	
	public FSBodyComponent cartComponent;
	public Wheel rearWheel;
	public Wheel frontWheel;
	public ParticleSystem particleFrontWheel;
	public ParticleSystem particleRearWheel;
	public ParticleSystem particleExhaust;
	public ParticleSystem particleFire;
	public ParticleSystem particleExplode;
	/// <summary>
	/// Captured in CreateParticleEffects; Update scales the emitters against these rates instead of
	/// losing them when it overwrites emissionRate.
	/// </summary>
	private float originalEmissionRateFront;
	private	float originalEmissionRateRear;
	private float originalEmissionRateExhaust;
	/// <summary>
	/// Set by Create and null until then; the fire, explosion, exhaust and suspension code all read
	/// it.
	/// </summary>
	protected VehicleParts.VehicleDefintion _definition = null;
	private FSBody cart;
	private FSBody axleRear;
	private FSBody axleFront;
	private FSRevoluteJoint motorRear;
	private FSRevoluteJoint motorFront;
	private FSPrismaticJoint springRear;
	private FSPrismaticJoint springFront;
	/// <summary>
	/// Input flags stay true for one UpdateInput only, so a caller must set them again every frame
	/// to keep them acting.
	/// </summary>
	private bool _accelerate = false;
	private bool _brake = false;
	private bool _handBrake = false;
	private bool _accelerateNeutral = false;
	/// <summary>
	/// Loaded by LaunchFromLine and drained at 3500 per second in UpdateInput while it pushes the
	/// cart forward.
	/// </summary>
	private float launchingRPM = 0.0f;
	/// <summary>
	/// Raised only by UpdateRemovedPanels, in steps of 15, and capped at 100.
	/// </summary>
	private float engineDamage = 0.0f; // Percentage 0.0 - 100.0	
	/// <summary>
	/// Upgraded engine values computed at the end of Create; they stay zero until then, so the
	/// motors get no torque.
	/// </summary>
	private float engineTorque = 0.0f;
	private float engineSpeed = 0.0f;
	private bool isOnFire = false;
	/// <summary>
	/// Panels detached inside collision callbacks; they are converted and removed later in Update
	/// rather than during the callback.
	/// </summary>
	private List<VehicleAttachment> panelsToRemove;
	private	EngineSoundSystem engineSound;
	
	/// <summary>
	/// Multiplies only the axle offsets in Create; the ballast box and the wheel object positions
	/// are not scaled.
	/// </summary>
	public float scale = 1.0f;

	// 0.0 to 1.0
	// should 'balance' handling of the vehicle
	public float handling = 1.0f; 

	/// <summary>
	/// Fraction of an axle motor's max torque that is added as body torque when only one wheel is
	/// grounded; it is also multiplied by handling.
	/// </summary>
	public float maxWheelieAssist = 0.25f;
	
	/// <summary>
	/// Panels still attached; when this list becomes empty, UpdateRemovedPanels starts raising
	/// engine damage.
	/// </summary>
	public List<VehicleAttachment> attachments = new List<VehicleAttachment>();
	
	public VehicleParts.VehicleDefintion Definition
	{
		get
		{
			return _definition;
		}
	}
	
	public float Speed
	{
		get
		{
			return (cart.LinearVelocity.Length());
		}
	}
	
	public EngineSoundSystem EngineSound
	{
		get { return engineSound; }
	}
	
	public float EngineVolume
	{	
		set
		{
			// Looks up the component if it is still unset, so the setter can run before Awake has
			// filled the field.
			if (engineSound == null) 
			{
				engineSound = GetComponent<EngineSoundSystem>();
			}
				
			// Zero or a negative volume disables the sound component; volumes above 1 are clamped
			// to 1.
			engineSound.enabled = (value > 0.0f);
			engineSound.engineVolume = Mathf.Clamp(value,0.0f,1.0f);
		}
	}	
	
	/// <summary>
	/// While false, cart_OnCollision returns at once, with no damage and no impact sound.
	/// </summary>
	public bool VehicleDamageEnabled
	{
		get;
		set;
	}
	
	void Awake()
	{
		engineSound = GetComponent<EngineSoundSystem>();
	}
	
	
	// Use this for initialization
	void Start () 
	{
		_accelerate = false;
		_brake = false;
		_handBrake = false;
		_accelerateNeutral = false;
		launchingRPM = 0.0f;
		isOnFire = false;
		
		
		// cart_OnCollision and UpdateRemovedPanels both use this list, so it has to exist before
		// the first collision or frame.
		panelsToRemove = new List<VehicleAttachment>();
	}
		
	public void CreateParticleEffects(string dustParticleName)
	{
		// One dust prefab is instantiated twice, for the front and the rear wheel; its name comes
		// from the caller.
		GameObject dustRearWheel = Resources.Load("ParticleEffects/" + dustParticleName) as GameObject;
		GameObject exhaustSpark = Resources.Load("ParticleEffects/ExhaustParticle") as GameObject;

		GameObject particleObjectRearWheel = Instantiate(dustRearWheel) as GameObject;
		GameObject particleObjectFrontWheel = Instantiate(dustRearWheel) as GameObject;
		GameObject particleObjectExhaust = Instantiate(exhaustSpark) as GameObject;

		particleObjectFrontWheel.transform.parent = transform;
		particleObjectRearWheel.transform.parent = transform;
		particleObjectExhaust.transform.parent = transform;
		
		particleFrontWheel = particleObjectFrontWheel.GetComponent<ParticleSystem>();
		particleRearWheel = particleObjectRearWheel.GetComponent<ParticleSystem>();
		particleExhaust = particleObjectExhaust.GetComponent<ParticleSystem>();
		
		
		// Offsets in the vehicle's local space; Update later moves the wheel emitters under each
		// wheel every frame.
		particleObjectFrontWheel.transform.localPosition = new Vector3(2.2f,-0.8f,-1.0f);
		particleObjectRearWheel.transform.localPosition = new Vector3(-2.2f,-0.8f,-1.0f);
		particleObjectExhaust.transform.localPosition = new Vector3(-3.0f,0.0f,-2.0f);
		
		originalEmissionRateFront = particleFrontWheel.emissionRate;
		originalEmissionRateRear = particleRearWheel.emissionRate;
		originalEmissionRateExhaust = particleExhaust.emissionRate;
	}
	
	[ContextMenu("Begin Engine Fire")]
	public void BeginEngineFireEffect()
	{
		// Places the fire half a unit above the definition's engine position. isOnFire stops
		// UpdateRemovedPanels from starting it a second time.
		GameObject fireEffect = Resources.Load("ParticleEffects/Fire") as GameObject;
		GameObject particleObjectFire = Instantiate(fireEffect) as GameObject;
		
		particleFire = particleObjectFire.GetComponent<ParticleSystem>();  	
		particleObjectFire.transform.parent = transform;
		Vector3 firePos = _definition.body.enginePos;
		firePos.y += 0.5f;
		firePos.z = -2.5f;
		particleObjectFire.transform.localPosition = firePos;
		
		isOnFire = true;
	}
	
	[ContextMenu("Create Engine Explosion")]
	public void CreateEngineExplosionEffect()
	{
		// Destroys any earlier explosion object so that only one exists.
		if (particleExplode != null)
		{
			DestroyImmediate(particleExplode.gameObject);
		}
		
		GameObject particleObject = Resources.Load("ParticleEffects/Car_Explosion") as GameObject;
		GameObject particleObjectExplode = Instantiate(particleObject) as GameObject;
		
		particleExplode = particleObjectExplode.GetComponent<ParticleSystem>();  	
		particleObjectExplode.transform.parent = transform;
		Vector3 firePos = _definition.body.enginePos;
		firePos.y += -1.0f;
		firePos.x += 1.0f;
		firePos.z = -3.5f;
		particleObjectExplode.transform.localPosition = firePos;
		SoundManager.Instance.PlaySound ("car_wrecked_explosion");
		particleExplode.Play();
		Camera.main.GetComponent<CameraShake>().StartShake(1.0f);
		
		// With both motors disabled the wheels spin freely; the impulses then throw the front
		// wheel up and forward and the rear wheel back.
		motorFront.Enabled = false;
		motorRear.Enabled = false;
		frontWheel.body.ApplyLinearImpulse(new Microsoft.Xna.Framework.FVector2(3,8));
		rearWheel.body.ApplyLinearImpulse(new Microsoft.Xna.Framework.FVector2(-10,2));
	}
	
	public void Create(VehicleParts.VehicleDefintion definition, float handling)
	{
		// Angle of the suspension axis in radians, about 1.257 (72 degrees); the axis (-cos, sin)
		// is about (-0.31, 0.95), so it points mostly up and a little back.
		float angle = 1.5f * 0.83775804095f;

		_definition = definition;
		this.handling = handling;
		
		cart = cartComponent.PhysicsBody;
		cart.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
		cart.Friction = 0.8f;
		cart.Restitution = 0.5f;
		
		PolygonShape cartShape = new PolygonShape(_definition.body.ballastDensity);
		// Box half-width is wheelBase/2 and half-height 0.25, centred at y = 2 - 2*handling +
		// ballastHeight; handling 1 puts it at ballastHeight and handling 0.5 raises it by 1, so
		// lower handling gives a higher centre of mass after ResetMassData.
		cartShape.SetAsBox(_definition.body.wheelBase / 2.0f, 0.25f, new Microsoft.Xna.Framework.FVector2(0.0f, 2.0f - handling * 2.0f + _definition.body.ballastHeight), 0.0f);
		FSFixture cartFixture = cart.CreateFixture(cartShape);
		// cart collision categories set so things dont break when they are switched on
		cart.CollisionCategories = Category.Cat3;
		cart.CollidesWith = Category.Cat1;
		cart.ResetMassData();
		
		// The ballast fixture collides with nothing; it only adds mass.
		cartFixture.CollisionCategories = Category.Cat31;
		cartFixture.CollidesWith = Category.None;
		
		VehicleParts.Suspension suspensionRear = definition.suspensionRear;
		axleRear = new FSBody(FSWorldComponent.PhysicsWorld);
		// The rear axle sits half a wheelbase behind the cart and rideHeight + radius below it,
		// all times scale; for example wheelBase 4, rideHeight 0.5, radius 1 and scale 1 give an
		// offset of (-2, -1.5).
		axleRear.Position = cart.Position + new Microsoft.Xna.Framework.FVector2(-(_definition.body.wheelBase / 2.0f) * scale, -(suspensionRear.rideHeight + definition.wheelRear.radius) * scale);
		axleRear.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
		// A small circle fixture gives the axle mass; the axle collides with nothing.
		CircleShape dummyShape = new CircleShape(0.2f, 4.0f);
		axleRear.CreateFixture(dummyShape);
		axleRear.CollisionCategories = Category.Cat3;
		axleRear.CollidesWith = Category.None;
		axleRear.ResetMassData();
		
		Microsoft.Xna.Framework.FVector2 axisRear = new Microsoft.Xna.Framework.FVector2(-Mathf.Cos(angle),Mathf.Sin(angle));
		// The joint is anchored at the axle's offset from the cart and slides along the angled
		// axis between -1 and 4. Its motor is enabled so that FixedUpdate can drive it as a
		// spring.
		springRear = new FSPrismaticJoint(cart, axleRear, axleRear.Position - cart.Position, new Microsoft.Xna.Framework.FVector2(0.0f, 0.0f), axisRear);
		springRear.LowerLimit = -1.0f;
		springRear.UpperLimit = 4.0f;
		springRear.CollideConnected = false;
		springRear.LimitEnabled = true;
		springRear.MotorEnabled = true;			
		FSWorldComponent.PhysicsWorld.AddJoint(springRear);
		
		VehicleParts.Suspension suspensionFront = definition.suspensionFront;
		axleFront = new FSBody(FSWorldComponent.PhysicsWorld);
		axleFront.Position = cart.Position + new Microsoft.Xna.Framework.FVector2(_definition.body.wheelBase / 2.0f * scale, -(suspensionFront.rideHeight + definition.wheelFront.radius) * scale);
		axleFront.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
		dummyShape = new CircleShape(0.2f, 4.0f);
		dummyShape.Density = 1.0f;
		axleFront.CreateFixture(dummyShape);
		axleFront.CollisionCategories = Category.Cat3;
		axleFront.CollidesWith = Category.None;
		axleFront.ResetMassData();
		
		
		
		Microsoft.Xna.Framework.FVector2 axisFront = new Microsoft.Xna.Framework.FVector2(-Mathf.Cos(angle),Mathf.Sin(angle));
		springFront = new FSPrismaticJoint(cart, axleFront, axleFront.Position - cart.Position, new Microsoft.Xna.Framework.FVector2(0.0f, 0.0f), axisFront);
		springFront.LowerLimit = -1.0f;
		springFront.UpperLimit = 4.0f;
		springFront.CollideConnected = false;
		springFront.LimitEnabled = true;
		springFront.MotorEnabled = true;	
		FSWorldComponent.PhysicsWorld.AddJoint(springFront);	
		
		// Each wheel object is created with a Wheel component, whose Create then places the wheel
		// body at the matching axle position.
		GameObject frontWheelObject = new GameObject("WheelFront", new Type[] { typeof(Wheel) });
		frontWheelObject.transform.parent = transform;
		frontWheelObject.transform.localPosition = new Vector3(_definition.body.wheelBase / 2.0f, -1.0f, -0.5f);
		
		GameObject rearWheelObject = new GameObject("WheelRear", new Type[] { typeof(Wheel) });
		rearWheelObject.transform.parent = transform;
		rearWheelObject.transform.localPosition = new Vector3(-_definition.body.wheelBase / 2.0f, -1.0f, -0.5f);
		
		frontWheel = frontWheelObject.GetComponent<Wheel>();
		rearWheel = rearWheelObject.GetComponent<Wheel>();
		
		rearWheel.Create(new Vector2(axleRear.Position.X, axleRear.Position.Y),
						definition.wheelRear);		
		frontWheel.Create(new Vector2(axleFront.Position.X, axleFront.Position.Y),
						definition.wheelFront);
				
		// The motor is anchored at the wheel centre and joins the axle to the wheel; UpdateInput
		// sets its speed and max torque every frame.
		motorRear = new FSRevoluteJoint(axleRear, rearWheel.body, rearWheel.body.WorldCenter);
		motorRear.MotorEnabled = true;
		motorRear.CollideConnected = false; // no collision on motors
		
		FSWorldComponent.PhysicsWorld.AddJoint(motorRear);
		
		motorFront = new FSRevoluteJoint(axleFront, frontWheel.body, frontWheel.body.WorldCenter);
		motorFront.MotorEnabled = true;
		motorFront.CollideConnected = false;  // no collision on motors
		
		FSWorldComponent.PhysicsWorld.AddJoint(motorFront);
		
		cart.OnCollision += cart_OnCollision;
		
		cart.ResetDynamics();
		ResetWheels();
		
		// Engine values are computed last from the definition's upgrade data.
		engineSpeed = VehicleParts.CalculateUpgradedParam(definition.engine, definition.engine.speed, definition.engine.maxSpeed);
		engineTorque = VehicleParts.CalculateUpgradedParam(definition.engine, definition.engine.torque, definition.engine.maxTorque);
	}
			
	bool cart_OnCollision(FSFixture fixtureA, FSFixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
	{
		// Returning true keeps the contact, so the collision still resolves when damage is off.
		if (!VehicleDamageEnabled) {
			return true;
		}

		#region audio
		string impactSoundName = "impact_chassis_bump";
		#endregion

		// Only fixtureA is inspected. A hit attachment takes 300 damage; a hit on the cart body
		// itself deals 67 to 92 damage to the panels in list order until one detaches. Any other
		// case plays the chassis bump sound.
		if (fixtureA.UserData != null)
		{					
			if (fixtureA.UserData is VehicleAttachment)
			{
				VehicleAttachment vehicleAttachment = fixtureA.UserData as VehicleAttachment;
				if(DoPanelDamage(vehicleAttachment, 300f))
				{
					impactSoundName = "impact_panel_detach";
					panelsToRemove.Add(vehicleAttachment);
				}
				else
				{
					impactSoundName = "impact_panel_bump";
				}
			}
			else if (fixtureA.UserData == cart)
			{
				Debug.Log("Chassis impact");
				// Iterates over a copy of the list; detached panels are only queued, and the list
				// is changed later in UpdateRemovedPanels.
				VehicleAttachment[] arr = attachments.ToArray();

				foreach(VehicleAttachment va in arr)
				{
					if(DoPanelDamage(va, UnityEngine.Random.Range(67f, 92f)) == true)
					{
						impactSoundName = "impact_panel_detach";
						panelsToRemove.Add(va);
						break;
					}
					else
					{
						impactSoundName = "impact_panel_bump";
					}
				}
			}
			
		}
		SoundManager.Instance.PlaySound(impactSoundName);

		return true;
	}

	private bool DoPanelDamage(VehicleAttachment panel, float damage)
	{
		if(panel.TakeDamage(damage) == true)
		{
			// A detached panel whose name contains this text moves the exhaust emitter to the
			// engine.
			if(panel.name.Contains("xhaust") == true)
			{
				OnExhaustDestroyed();
			}
			return true;
		}

		return false;
	}
	
	void UpdateRemovedPanels()
	{
		if (panelsToRemove.Count > 0)
		{
			foreach (VehicleAttachment panel in panelsToRemove)
			{				
				// Converted here, outside the physics callback that queued them.
				panel.ConvertToFreePanel();
				attachments.Remove(panel);				
			}

			panelsToRemove.Clear();
		}
			
		// No attachments anymore, the car explodes
		if (attachments.Count == 0)
		{	
			// Each frame with no attachments adds 15 damage: fire starts on the third frame (45)
			// and the seventh frame (105, capped to 100) explodes the car and reports it once.
			if (engineDamage < 100.0f)
			{
				engineDamage += 15.0f;
				
				if (engineDamage > 30.0f && isOnFire == false)
				{
					BeginEngineFireEffect();
				}
					
				if (engineDamage >= 100.0f)
				{
					engineDamage = 100.0f;
					CreateEngineExplosionEffect();
					RacingLevel.Instance.OnVehicleDestroyed();
				}
			}				
			// The damage value is pushed to the sound every frame once no attachments remain, even
			// after it is capped.
			EngineSound.Damage = engineDamage;
		}
	}
	
	void ResetWheels()
	{
		axleRear.ResetDynamics();
		axleFront.ResetDynamics();
		
		frontWheel.ResetPhysics();
			
		rearWheel.ResetPhysics();
	}

	/// <summary>
	/// The axle bodies were made with new FSBody rather than through a component, so they are
	/// removed from the world here.
	/// </summary>
	protected void OnDestroy()
	{
		// Remove from the world when no longer needed
		FSWorldComponent.PhysicsWorld.RemoveBody(axleRear);
		FSWorldComponent.PhysicsWorld.RemoveBody(axleFront);
	}
	
	/// <summary>
	/// Zeroes the cart's motion and sets its rotation to 0, then resets the axles and wheels;
	/// positions are kept.
	/// </summary>
	void Respot()
	{
		cartComponent.PhysicsBody.ResetDynamics();
		cartComponent.PhysicsBody.Rotation = 0.0f;		

		ResetWheels();
	}
	
	void Update()
	{
		// Check if game is frozen
		if (RacingLevel.VerifiedTimeScale <= 0.0f)
		{
			return;
		}
		
		// Panels queued by collisions are cleared before the new input is applied.
		UpdateRemovedPanels();
		UpdateInput();
		
		// Simulate mass proportional drag at low speed
		if (frontWheel.IsOnGround)
		{			
			// Drag proportional to velocity, applied only to a grounded wheel.
			Microsoft.Xna.Framework.FVector2 drag = -rollingDragCoefficient * frontWheel.body.LinearVelocity;
			frontWheel.body.ApplyForce(drag);
			
			if (particleFrontWheel != null)
			{
				float emissionRate = 0.0f;
				// Dust stays off below 2 units per second of horizontal speed; above that the rate
				// is |tangentSpeed|*0.1 of the original, clamped to 1, so tangent speed 5 gives
				// half the original rate.
				if (Mathf.Abs(frontWheel.body.LinearVelocity.X) > 2.0f)
				{
					float tangentSpeed = frontWheel.TangentSpeed;
					emissionRate = originalEmissionRateFront * Mathf.Clamp(Mathf.Abs(tangentSpeed) * 0.1f, 0.0f, 1.0f);
				}
				
				particleFrontWheel.emissionRate = emissionRate;
				// Keeps the emitter at the bottom of the wheel, 0.2 above the rim and 1 unit back
				// in z.
				particleFrontWheel.transform.position = frontWheel.transform.position + new Vector3(0.0f, -(frontWheel.Radius - 0.2f), -1f);
			}
		}
		else
		{
			if (particleFrontWheel != null)
			{
				particleFrontWheel.emissionRate = 0.0f;
			}
		}
		
		if (rearWheel.IsOnGround)
		{
			Microsoft.Xna.Framework.FVector2 drag = -rollingDragCoefficient * rearWheel.body.LinearVelocity;
			rearWheel.body.ApplyForce(drag);
			
			if (particleRearWheel != null)
			{
				float emissionRate = 0.0f;
				if (Mathf.Abs(rearWheel.body.LinearVelocity.X) > 2.0f)
				{
					float tangentSpeed = rearWheel.TangentSpeed;
					emissionRate = originalEmissionRateRear * Mathf.Clamp(Mathf.Abs(tangentSpeed) * 0.1f, 0.0f, 1.0f);
				}
				
				particleRearWheel.emissionRate = emissionRate;
				particleRearWheel.transform.position = rearWheel.transform.position + new Vector3(0.0f, -(rearWheel.Radius - 0.2f), -1f);
			}
		}
		else
		{
			if (particleRearWheel != null)
			{
				particleRearWheel.emissionRate = 0.0f;
			}
		}
		
		if (particleExhaust != null)
		{
			// Emission rises with the on/off blend and the simulated RPM; a blend of 0.5 and 8000
			// RPM give 0.4 + 0.5 = 0.9 of the original rate, and the result can exceed 1.
			particleExhaust.emissionRate = originalEmissionRateExhaust * (Mathf.Abs(engineSound.m_fOffOnBlend) * 0.8f + engineSound.fSimulatedRPM / 16000.0f);
		}		
	}
	
	public void Accelerate()
	{
		_accelerate = true;
	}
		
	public void Brake()
	{
		_brake = true;
	}
	
	public void HandBrake()
	{
		_handBrake = true;
	}
	
	public void AccelerateNeutral()
	{
		_accelerateNeutral = true;
	}
	
	/// <summary>
	/// Moves the exhaust emitter to the engine position at z 1; particleExhaust must already exist,
	/// from CreateParticleEffects.
	/// </summary>
	public void OnExhaustDestroyed()
	{
		Vector3 exhaustPosition = _definition.body.enginePos;
		exhaustPosition.z = 1.0f;
		particleExhaust.transform.localPosition = exhaustPosition;
	}
	
	protected void UpdateInput()
	{
		float wheelSpeed = 0;
		float motorTorque = 0;
		float motorWeightDistribution = 0.5f;
		
		float inAirInputBalance = 0;
		
		// Detect cars airborne and switch controls balance accordingly
		if (rearWheel.IsOnGroundImmediate && !frontWheel.IsOnGroundImmediate)
		{
			motorWeightDistribution = 0.05f;
			inAirInputBalance = 1.0f;
		}
		
		else if (!rearWheel.IsOnGroundImmediate && frontWheel.IsOnGroundImmediate)
		{
			motorWeightDistribution = 0.95f;
			inAirInputBalance = -1.0f;
		}
		
		// Engine sound target is the mean of the two joint speeds times 80; speeds of 10 and 20
		// give 15 * 80 = 1200.
		float targetRPM = (Mathf.Abs(motorRear.JointSpeed) + Mathf.Abs(motorFront.JointSpeed)) / 2.0f * 80.0f;
		// The tilt sign is opposite to the cart's horizontal velocity, and its size comes from the
		// weighted motor torque; it is clamped to -1..1 and feeds the on/off blend at the end.
		float tiltDirection = Mathf.Clamp(-cart.LinearVelocity.X, -1.0f, 1.0f);
		float tiltAmount = tiltDirection * (motorRear.GetMotorTorque(1.0f) * (1.0f - motorWeightDistribution) + 
												motorFront.GetMotorTorque(1.0f) * motorWeightDistribution) / 2.0f * 4.0f;
		
		tiltAmount = Mathf.Clamp(tiltAmount, -1.0f, 1.0f);
		
		if (_handBrake)
		{
			wheelSpeed = 0.0f;
			motorTorque = handBrakeTorque;
			
			if (_accelerateNeutral)
			{
				// Revving in neutral raises RPM by engineTorque*40 per second; on reaching maxRPM
				// it drops back by 1200, like a limiter.
				targetRPM = Mathf.Min(engineSound.fSimulatedRPM + Time.deltaTime * (engineTorque * 40.0f), engineSound.maxRPM);
				engineSound.OnOffBlend = (engineSound.m_fOffOnBlend * 1.0f + 1.6f) / 3.0f;
								
				if (targetRPM == engineSound.maxRPM)
				{
					targetRPM = engineSound.maxRPM - 1200.0f;
					engineSound.OnOffBlend = -1.0f;
				}
			}
			else
			{
				// Decelerate
				targetRPM = engineSound.fSimulatedRPM - Time.deltaTime * 3000.0f;
				engineSound.OnOffBlend = (engineSound.m_fOffOnBlend * 1.0f + -1.0f) / 3.0f;
			}				
		}
		else if (_accelerate)
		{
			// Accelerate and brake use the same speed magnitude with opposite signs, engineSpeed
			// times pi.
			wheelSpeed = -engineSpeed * Mathf.PI;
			motorTorque = engineTorque;
		}
		else if (_brake)
		{
			wheelSpeed = engineSpeed * Mathf.PI;
			motorTorque = engineTorque;
		}
		else
		{
			// Free wheel
			wheelSpeed = 0.0f;
			motorTorque = freeWheelBrakingTorque;
		}
		
		if (launchingRPM > 0.0f)
		{
			launchingRPM -= 3500.0f * Time.deltaTime;
			
			// The force is applied once per frame, so deltaTime/fixedDeltaTime scales it to the
			// physics step rate; a launchingRPM of 7000 lasts 2 seconds.
			cart.ApplyForce(new Microsoft.Xna.Framework.FVector2(engineTorque * launchingRPM / 8000.0f * Time.deltaTime / Time.fixedDeltaTime, 0.0f));
			targetRPM = Mathf.Max(launchingRPM, targetRPM);
		}
		
		if (reducePowerWithDamage)
		{
			// Damage 60 gives a factor of 1 - 0.3 = 0.7.
			wheelSpeed *= 1.0f - engineDamage / 100.0f * 0.5f;
			motorTorque *= 1.0f - engineDamage / 100.0f * 0.5f;
		}

		motorRear.MotorSpeed = wheelSpeed;
		// Torque 100 split evenly gives 50 per motor; with only the rear wheel grounded the rear
		// gets 95 and the front 5.
		motorRear.MaxMotorTorque = motorTorque * (1.0f - motorWeightDistribution);

		motorFront.MotorSpeed = wheelSpeed;
		motorFront.MaxMotorTorque = motorTorque * motorWeightDistribution;
		
		// Wheelie assist acts only when accelerating with just the rear wheel grounded or braking
		// with just the front wheel grounded; the negative balance in the front case flips the
		// torque's sign.
		if (_accelerate && inAirInputBalance > 0.0f)
		{
			axleRear.ApplyTorque(-motorRear.MaxMotorTorque * (maxWheelieAssist * handling) * inAirInputBalance);
		}
		else if (_brake && inAirInputBalance < 0.0f)
		{
			axleFront.ApplyTorque(-motorFront.MaxMotorTorque * (maxWheelieAssist * handling) * inAirInputBalance);
		}
		
		// Sound RPM eases toward the target: one third of the current value plus two thirds of the
		// target.
		engineSound.RPM = (engineSound.fSimulatedRPM * 1.0f + targetRPM * 2.0f) / 3.0f;
		engineSound.OnOffBlend = (engineSound.m_fOffOnBlend * 1.0f + tiltAmount * 2.0f) / 3.0f;
		
		_accelerate = false;
		_brake = false;
		_handBrake = false; 
		_accelerateNeutral = false;
	}
	
	void FixedUpdate()	
	{
		// Check if game is frozen
		if (RacingLevel.VerifiedTimeScale <= 0.0f)
		{
			return;
		}
		
		// Control suspension
		VehicleParts.Suspension suspensionRear = _definition.suspensionRear;
		// Translation is clamped to the joint limits. Max force is 30 + |rebound * t^2|, and the
		// motor speed relaxes as (old - 10t) * 0.4; with old 0 and t 0.5 it becomes -2, which
		// pushes the axle back toward zero translation.
		float jointTranslationRear = Mathf.Clamp(springRear.JointTranslation, springRear.LowerLimit, springRear.UpperLimit);
		springRear.MaxMotorForce = 30.0f + Mathf.Abs(suspensionRear.rebound * Mathf.Pow(jointTranslationRear,2));
		springRear.MotorSpeed = (springRear.MotorSpeed - 10.0f * jointTranslationRear) * 0.4f;

		VehicleParts.Suspension suspensionFront = _definition.suspensionFront;
		float jointTranslationFront = Mathf.Clamp(springFront.JointTranslation, springFront.LowerLimit, springFront.UpperLimit);
		springFront.MaxMotorForce = 30.0f + Mathf.Abs(suspensionFront.rebound * Mathf.Pow(jointTranslationFront,2));
		springFront.MotorSpeed = (springFront.MotorSpeed - 10.0f * jointTranslationFront) * 0.4f;
		
		// Simulate air resistance proportionate to speed		
		Microsoft.Xna.Framework.FVector2 drag = -airDragCoefficient * cart.LinearVelocity * Speed;
		
		// Applied 3*handling units behind the vehicle's origin along its local x axis, so the drag
		// also adds a torque; with handling 0 it acts at the origin.
		Vector3 pivot = transform.TransformPoint(handling * -3.0f, 0.0f, 0.0f);
		cart.ApplyForce(drag, new Microsoft.Xna.Framework.FVector2(pivot.x, pivot.y));
	}	
	
	public void LaunchFromLine()
	{
		// Stores the current simulated RPM as the launch boost, so revving before the start gives
		// a bigger and longer push.
		launchingRPM = engineSound.fSimulatedRPM;
	}
}
