// Stand-in for the Farseer physics Unity port: the components that tie the physics world and bodies to the scene.
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using UnityEngine;

// Owns the scene's physics world and steps it at Unity's fixed step.
public class FSWorldComponent : MonoBehaviour
{
	static FSWorld world;

	// Created on first use when no world component has woken yet.
	public static FSWorld PhysicsWorld
	{
		get
		{
			if (world == null)
			{
				world = new FSWorld();
			}
			return world;
		}
	}

	void Awake()
	{
		world = new FSWorld();
	}

	void FixedUpdate()
	{
		PhysicsWorld.Step(Time.fixedDeltaTime);
	}
}

// A body made at the object's place in Awake; the object follows the body.
public class FSBodyComponent : MonoBehaviour
{
	public FSBody PhysicsBody { get; private set; }

	void Awake()
	{
		PhysicsBody = new FSBody(FSWorldComponent.PhysicsWorld);
		PhysicsBody.Position = new FVector2(transform.position.x, transform.position.y);
		PhysicsBody.Rotation = transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
	}

	void Update()
	{
		FVector2 p = PhysicsBody.Position;
		transform.position = new Vector3(p.X, p.Y, transform.position.z);
		transform.rotation = Quaternion.Euler(0, 0, PhysicsBody.Rotation * Mathf.Rad2Deg);
	}

	void OnDestroy()
	{
		FSWorldComponent.PhysicsWorld.RemoveBody(PhysicsBody);
	}
}
