/*
 * Builds Farseer physics for a vehicle part from a named polygon definition, either as a separate
 * dynamic body welded to the vehicle (Create) or as fixtures added straight onto the vehicle body
 * (CreateShapeOnly). Both paths go through CreateAttachmentShape and keep the fixtures and shapes
 * it returns. ConvertToFreePanel later reuses those shapes to turn a shape-only part into loose
 * debris with its own body. Update counts down an invulnerability timer that both blocks
 * TakeDamage and, after conversion, times the object's destruction, and it copies any free body's
 * pose onto the transform.
 */
using UnityEngine;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ProGamesKit.Sprite;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Common.Decomposition;

public class VehicleAttachment : MonoBehaviour
{
	public FSBody body; 
	public float strength = 600;
	public float spring;
	public bool breakable;
	public Vector2 jointOffset = Vector2.zero; 

	/// <summary>
	/// Seconds during which TakeDamage is ignored. Starting at 2 shields a new part right after it
	/// spawns, TakeDamage resets it to 1 and ConvertToFreePanel sets it to 8.
	/// </summary>
	private float invulnerableTimer = 2;

	private FSFixture[] fixtures;
	private PolygonShape[] shapes;
	/// <summary>
	/// Offset that CreateShapeOnly bakes into the shape vertices. ConvertToFreePanel subtracts it
	/// again so the shapes sit around the new body's origin.
	/// </summary>
	private Vector2 shapeOffset;
	private bool destroyOnInvTimeout;

	public void Create(FSBody attachTo, string shapeName)
	{
		Vector2 size = new Vector2(0.5f, 0.5f);
		WorldSprite s = GetComponent(typeof(WorldSprite)) as WorldSprite;
		if(s != null)
		{
			size = s.size / 2;
		}

		destroyOnInvTimeout = false;

		body = new FSBody(FSWorldComponent.PhysicsWorld);
		body.Position = new FVector2(transform.position.x, transform.position.y);
		body.BodyType = BodyType.Dynamic;
		body.FixedRotation = false;

		// World units per sprite pixel, used to scale the definition's points. For example, a
		// sprite 2 units wide and 128 pixels across gives 0.015625, so a point 64 pixels out lands
		// 1 unit out.
		float scale = s != null ? s.size.x / s.Sprite.pixelWidth : 1;
		fixtures = CreateAttachmentShape(shapeName, size, Vector2.zero, body, 0.05f, scale, out shapes);
		foreach(FSFixture fix in fixtures)
		{
			fix.UserData = this;
		}
		
		body.Friction = 0.1f;
		body.ResetMassData();

		// Joint
		FSWeldJoint joint = new FSWeldJoint(body, attachTo, new FVector2(jointOffset.x,jointOffset.y), new FVector2(transform.localPosition.x + jointOffset.x, transform.localPosition.y + jointOffset.y));
		// The weld joins the part at jointOffset on its own body to the vehicle at the part's
		// local position plus jointOffset. Turning off CollideConnected stops the two welded
		// bodies from colliding, and only breakable parts get a break force.
		joint.CollideConnected = false;
		joint.m_frequencyHz = spring;
		if(breakable)
		{
			joint.Breakpoint = strength;
		}
		FSWorldComponent.PhysicsWorld.AddJoint(joint);

		// Collision as shape only
		body.CollisionCategories = FarseerPhysics.Dynamics.Category.Cat4;
		// Colliding with nothing means the welded body only adds mass and moves with the vehicle.
		body.CollidesWith = FarseerPhysics.Dynamics.Category.None;
	}

	public void CreateShapeOnly(FSBody attachTo, string shapeName, Vector2 localTransform)
	{
		Vector2 size = new Vector2(0.5f, 0.5f);
		WorldSprite s = GetComponent(typeof(WorldSprite)) as WorldSprite;
		if(s != null)
		{
			size = s.size / 2;
		}

		destroyOnInvTimeout = false;
		float scale = s != null ? s.size.x / s.Sprite.pixelWidth : 1;

		// Create shape straight onto vehicle body
		fixtures = CreateAttachmentShape(shapeName, size, localTransform, attachTo, 0.001f, scale, out shapes);
		// The fixtures just created sit on the vehicle body itself at localTransform with density
		// 0.001, so they barely change its mass. UserData points back here so contacts can find
		// this attachment.
		foreach(FSFixture fix in fixtures)
		{
			fix.UserData = this;
		}
		shapeOffset = localTransform;
		attachTo.ResetMassData();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(invulnerableTimer > 0)
		{
			invulnerableTimer -= Time.deltaTime;

			// Remove old debris after delay
			if(destroyOnInvTimeout && invulnerableTimer <= 0)
			{
				// Only debris made by ConvertToFreePanel is removed here, once its 8-second timer
				// runs out.
				DestroyImmediate(gameObject);
				return;
			}
		}

		// Synch with physics for debris
		if(body != null)
		{
			// body is set only by Create or ConvertToFreePanel. Shape-only parts have no body of
			// their own and move with the vehicle transform.
			Utils.ApplyPhysicsTransform(transform, body);
		}
	}

	protected void OnDestroy() 
	{
		if(body != null)
		{
			FSWorldComponent.PhysicsWorld.RemoveBody(body);
		}
	}

	public bool TakeDamage(float damageAmount)
	{
		if(invulnerableTimer > 0)
		{
			return false;
		}

		// Each accepted hit lowers strength and starts a 1-second grace period, and true means the
		// part has broken. For example, strength 600 with hits of 250 goes 350, 100, -150 and
		// breaks on the third accepted hit.
		strength -= damageAmount;
		invulnerableTimer = 1;
		if(strength <= 0)
		{
			return true;
		}
		return false;
	}

	public void ConvertToFreePanel()
	{
		// fixtures[0].Body is the body the fixtures were built on, which is the vehicle body for
		// shape-only parts. The fixtures are removed from it and its mass is recomputed before the
		// new body is made.
		FSBody infoBody = fixtures[0].Body;
		foreach(FSFixture fix in fixtures)
		{
			infoBody.DestroyFixture(fix);
		}

		// Null parent as it's no longer part of the car
		infoBody.ResetMassData();
		transform.parent = null;

		body = new FSBody(FSWorldComponent.PhysicsWorld);
		body.Position = new FVector2(transform.position.x, transform.position.y);
		body.Rotation = transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
		body.BodyType = BodyType.Dynamic;
		body.FixedRotation = false;
		// The debris takes the old body's velocity at its own position and the old spin, so it
		// leaves moving with the vehicle.
		body.LinearVelocity = infoBody.GetLinearVelocityFromWorldPoint(body.Position);
		body.AngularVelocity = infoBody.AngularVelocity;

		// Use the local shapes, but move their local origin to match the original attachment
		int i;
		for(i=0;i<fixtures.Length;i++)
		{
			shapes[i].Density = 1;
			for(int j=0;j<shapes[i].Vertices.Count;j++)
			{
				// Subtracting shapeOffset moves the vertices back around the part's own origin,
				// because the new body is placed at the part's transform.
				shapes[i].Vertices[j] = shapes[i].Vertices[j] - new FVector2(shapeOffset.x, shapeOffset.y);
			}
			fixtures[i] = body.CreateFixture(shapes[i]);
		}

		body.CollisionCategories = FarseerPhysics.Dynamics.Category.Cat4;
		// Unlike the welded case, debris collides with Cat1 and gets more friction and bounce.
		body.CollidesWith = FarseerPhysics.Dynamics.Category.Cat1;
		body.Friction = 0.75f;
		body.Restitution = 0.6f;
		body.ResetMassData();

		// Recalculate the centre of mass to compensate
		body.LocalCenter -= new FVector2(shapeOffset.x,shapeOffset.y);

		// Flags the object for removal in Update when the 8-second timer below expires, and the
		// timer also blocks damage until then.
		destroyOnInvTimeout = true;
		invulnerableTimer = 8;
	}

	public static FSFixture[] CreateAttachmentShape(string physicsDefName, Vector2 size, Vector2 localTransform, FSBody attachTo, float density, float scale, out PolygonShape[] polygonShapes)
	{
		ProGamesKit.Physics.PhysicsLoader.PhysicsBodyDef def = ProGamesKit.Physics.PhysicsLoader.GetPhysicsBodyDef(physicsDefName);
		List<FSFixture> fixtureList = new List<FSFixture>();
		List<PolygonShape> shapeList = new List<PolygonShape>();
		if(def == null)
		{
			// Without a definition, a box with half-extents size centred at localTransform is used
			// instead.
			Debug.LogWarning("VehicleAttachment Physics shape not found \"" + physicsDefName + "\"");
			PolygonShape pshape = new PolygonShape(density);
			pshape.SetAsBox(size.x, size.y, new FVector2(localTransform.x, localTransform.y), 0);
			shapeList.Add(pshape);
			fixtureList.Add(attachTo.CreateFixture(pshape));
		}
		else
		{
			if(def.fixtures.Count > 0)
			{
				ProGamesKit.Physics.PhysicsLoader.PhysicsFixtureDef fix = def.fixtures[0];
				// Only the first polygon of the first fixture is used. An empty fixtures list
				// leaves both returned arrays empty.
				ProGamesKit.Physics.PhysicsLoader.PhysicsPolygonDef poly = fix.polygons[0];
				List<Vector2> list = new List<Vector2>(poly.points);
				// Repeats the first point at the end of the outline before the points are scaled
				// and offset.
				list.Add(list[0]);
				for(int i=0;i<list.Count;i++)
				{
					list[i] *= scale;
				}

				Vertices verts = new Vertices();
				foreach(Vector2 v in list)
				{
					FVector2 vec = new FVector2(v.x + localTransform.x, v.y + localTransform.y);
					verts.Add(vec);
				}

				// Farseer polygon shapes must be convex, so the possibly concave outline is split
				// into convex pieces and each piece becomes one fixture.
				List<Vertices> convex = EarclipDecomposer.ConvexPartition(verts);
				foreach(Vertices v in convex)
				{
					PolygonShape pshape = new PolygonShape(v, density);
					shapeList.Add(pshape);
					fixtureList.Add(attachTo.CreateFixture(pshape));
				}
				attachTo.ResetMassData();
			}
		}
		polygonShapes = shapeList.ToArray();
		return fixtureList.ToArray();
	}
}
