// Stand-in for the Farseer physics Unity port: bodies, fixtures, categories and collision events.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Dynamics
{
	public enum BodyType
	{
		Static,
		Kinematic,
		Dynamic
	}

	[Flags]
	public enum Category
	{
		None = 0, Cat1 = 1, Cat2 = 1 << 1, Cat3 = 1 << 2, Cat4 = 1 << 3, Cat5 = 1 << 4, Cat6 = 1 << 5, Cat7 = 1 << 6,
		Cat8 = 1 << 7, Cat9 = 1 << 8, Cat10 = 1 << 9, Cat11 = 1 << 10, Cat12 = 1 << 11, Cat13 = 1 << 12, Cat14 = 1 << 13,
		Cat15 = 1 << 14, Cat16 = 1 << 15, Cat17 = 1 << 16, Cat18 = 1 << 17, Cat19 = 1 << 18, Cat20 = 1 << 19, Cat21 = 1 << 20,
		Cat22 = 1 << 21, Cat23 = 1 << 22, Cat24 = 1 << 23, Cat25 = 1 << 24, Cat26 = 1 << 25, Cat27 = 1 << 26, Cat28 = 1 << 27,
		Cat29 = 1 << 28, Cat30 = 1 << 29, Cat31 = 1 << 30, All = int.MaxValue
	}

	// Two fixtures start touching; fixtureA is the raising body's. Return false to ignore the contact.
	public delegate bool OnCollisionEventHandler(FSFixture fixtureA, FSFixture fixtureB, Contact contact);

	// Raised when two fixtures stop touching.
	public delegate void OnSeparationEventHandler(FSFixture fixtureA, FSFixture fixtureB);

	// A shape attached to a body, with its material and collision filter.
	public class FSFixture
	{
		internal float Radius; // circles only
		internal FVector2[] Verts, Normals; // polygons only, body frame
		internal FVector2[] WorldVerts, WorldNormals;
		internal FVector2 WorldCenter;
		internal AABB Box;
		internal float MassValue, Inertia; // inertia about the body origin
		internal FVector2 Centroid;
		internal int Id;
		internal bool Destroyed;

		internal FSFixture(FSBody body, Shape shape, int id)
		{
			Body = body;
			Shape = shape.Clone();
			Id = id;
			float density = shape.Density;
			if (Shape is CircleShape circle)
			{
				Radius = circle.Radius;
				MassValue = density * MathF.PI * Radius * Radius;
				Inertia = MassValue * Radius * Radius * 0.5f;
				return;
			}
			Vertices pts = ((PolygonShape)Shape).Vertices; // the fixture's own copy
			if (EarclipDecomposer.SignedArea(pts) < 0)
			{
				pts.Reverse();
			}
			Verts = pts.ToArray();
			Normals = new FVector2[Verts.Length];
			WorldVerts = new FVector2[Verts.Length];
			WorldNormals = new FVector2[Verts.Length];
			FVector2 s = new FVector2(0, 0), sum = new FVector2(0, 0);
			foreach (FVector2 v in Verts)
			{
				s += v / Verts.Length;
			}
			float totalArea = 0, inertiaS = 0;
			for (int i = 0; i < Verts.Length; i++)
			{
				FVector2 edge = Verts[(i + 1) % Verts.Length] - Verts[i];
				Normals[i] = FVector2.Normalize(new FVector2(edge.Y, -edge.X));
				// Triangle (s, v[i], v[i+1]): area, centroid and inertia about s.
				FVector2 a = Verts[i] - s, b = Verts[(i + 1) % Verts.Length] - s;
				float d = FVector2.Cross(a, b);
				totalArea += d * 0.5f;
				sum += (d * 0.5f / 3f) * (a + b);
				inertiaS += d / 12f * (FVector2.Dot(a, a) + FVector2.Dot(a, b) + FVector2.Dot(b, b));
			}
			if (totalArea > 1e-9f)
			{
				FVector2 offset = sum / totalArea;
				Centroid = s + offset;
				MassValue = density * totalArea;
				// Move the inertia from s to the centroid, then to the body origin.
				Inertia = density * inertiaS - MassValue * offset.LengthSquared() + MassValue * Centroid.LengthSquared();
			}
		}

		public FSBody Body { get; private set; }
		public Shape Shape { get; private set; }
		public object UserData { get; set; }
		public Category CollisionCategories { get; set; } = Category.Cat1;
		public Category CollidesWith { get; set; } = Category.All;
		public float Friction { get; set; } = 0.2f;
		public float Restitution { get; set; }

		// Places the shape in the world and updates its bounding box (with a small margin).
		internal void Synchronize(FVector2 origin, float c, float s)
		{
			FVector2 lo = origin, hi = origin, pad = new FVector2(Radius + 0.02f, Radius + 0.02f);
			WorldCenter = origin;
			for (int i = 0; Verts != null && i < Verts.Length; i++)
			{
				FVector2 p = origin + FVector2.Rotate(Verts[i], c, s);
				WorldVerts[i] = p;
				WorldNormals[i] = FVector2.Rotate(Normals[i], c, s);
				lo = i == 0 ? p : new FVector2(MathF.Min(lo.X, p.X), MathF.Min(lo.Y, p.Y));
				hi = i == 0 ? p : new FVector2(MathF.Max(hi.X, p.X), MathF.Max(hi.Y, p.Y));
			}
			Box.LowerBound = lo - pad;
			Box.UpperBound = hi + pad;
		}
	}

	// A rigid body: its origin Position and Rotation, mass from its fixtures, and velocities.
	public class FSBody
	{
		public OnCollisionEventHandler OnCollision;
		public OnSeparationEventHandler OnSeparation;

		internal FSWorld World;
		internal List<FSFixture> Fixtures = new List<FSFixture>();
		internal List<FSJoint> Joints = new List<FSJoint>();
		internal AABB Box;
		internal FVector2 C; // world centre of mass
		internal float A; // angle in radians
		internal FVector2 Lc; // centre of mass in body coordinates
		internal FVector2 V;
		internal float W;
		internal FVector2 Force;
		internal float Torque;
		internal float InvMass, InvI;
		float mass;
		bool fixedRotation;
		BodyType type = BodyType.Static;

		public FSBody(FSWorld world)
		{
			World = world;
			world.AddBody(this);
		}

		public FVector2 Position
		{
			get { return C - FVector2.Rotate(Lc, A); }
			set
			{
				C = value + FVector2.Rotate(Lc, A);
				Synchronize();
			}
		}

		public float Rotation
		{
			get { return A; }
			set
			{
				FVector2 origin = Position;
				A = value;
				Position = origin;
			}
		}

		public BodyType BodyType
		{
			get { return type; }
			set
			{
				type = value;
				ResetMassData();
				if (type == BodyType.Static)
				{
					V = new FVector2(0, 0);
					W = 0;
				}
				Force = new FVector2(0, 0);
				Torque = 0;
			}
		}

		public float Mass { get { return mass; } }
		public FVector2 WorldCenter { get { return C; } }

		// Moving the centre of mass keeps the origin in place.
		public FVector2 LocalCenter
		{
			get { return Lc; }
			set
			{
				FVector2 origin = Position, old = C;
				Lc = value;
				Position = origin;
				V += FVector2.Cross(W, C - old);
			}
		}

		// Static bodies ignore velocities.
		public FVector2 LinearVelocity
		{
			get { return V; }
			set { V = type == BodyType.Static ? V : value; }
		}

		public float AngularVelocity
		{
			get { return W; }
			set { W = type == BodyType.Static ? W : value; }
		}

		public bool FixedRotation
		{
			set
			{
				fixedRotation = value;
				W = 0;
				ResetMassData();
			}
		}

		// Body-level material and filter setters apply to the fixtures present now.
		public float Friction { set { Fixtures.ForEach(f => f.Friction = value); } }
		public float Restitution { set { Fixtures.ForEach(f => f.Restitution = value); } }
		public Category CollisionCategories { set { Fixtures.ForEach(f => f.CollisionCategories = value); } }
		public Category CollidesWith { set { Fixtures.ForEach(f => f.CollidesWith = value); } }

		public FSFixture CreateFixture(Shape shape)
		{
			FSFixture fixture = new FSFixture(this, shape, World != null ? World.NextFixtureId() : 0);
			Fixtures.Add(fixture);
			ResetMassData();
			return fixture;
		}

		public void DestroyFixture(FSFixture fixture)
		{
			if (!Fixtures.Remove(fixture))
			{
				return;
			}
			fixture.Destroyed = true;
			World?.RemoveContacts(fixture);
			ResetMassData();
		}

		// Mass, centre and inertia from the fixture densities; keeps the origin in place.
		public void ResetMassData()
		{
			FVector2 origin = Position, old = C;
			float inertia = 0;
			mass = 0;
			Lc = new FVector2(0, 0);
			InvMass = 0;
			InvI = 0;
			if (type == BodyType.Dynamic)
			{
				foreach (FSFixture f in Fixtures)
				{
					mass += f.MassValue;
					Lc += f.MassValue * f.Centroid;
					inertia += f.Inertia;
				}
				if (mass > 0)
				{
					Lc /= mass;
					inertia -= mass * Lc.LengthSquared();
				}
				else
				{
					mass = 1;
				}
				InvMass = 1 / mass;
				InvI = inertia > 0 && !fixedRotation ? 1 / inertia : 0;
			}
			Position = origin;
			V += FVector2.Cross(W, C - old);
		}

		public void ResetDynamics()
		{
			V = new FVector2(0, 0);
			W = 0;
			Force = new FVector2(0, 0);
			Torque = 0;
		}

		public void ApplyForce(FVector2 force)
		{
			Force += force;
		}

		public void ApplyForce(FVector2 force, FVector2 worldPoint)
		{
			Force += force;
			Torque += FVector2.Cross(worldPoint - C, force);
		}

		public void ApplyLinearImpulse(FVector2 impulse)
		{
			V += InvMass * impulse;
		}

		public void ApplyTorque(float torque)
		{
			Torque += torque;
		}

		public FVector2 GetLinearVelocityFromWorldPoint(FVector2 worldPoint) { return V + FVector2.Cross(W, worldPoint - C); }

		internal bool IsDynamic { get { return type == BodyType.Dynamic; } }

		// Updates the fixtures' world geometry and the body's bounding box.
		internal void Synchronize()
		{
			float c = MathF.Cos(A), s = MathF.Sin(A);
			FVector2 origin = C - FVector2.Rotate(Lc, c, s);
			for (int i = 0; i < Fixtures.Count; i++)
			{
				Fixtures[i].Synchronize(origin, c, s);
				Box = i == 0 ? Fixtures[0].Box : Box.Union(Fixtures[i].Box);
			}
		}
	}
}
