// Stand-in for the Farseer physics Unity port: the world that owns bodies, joints and contacts and steps them.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Dynamics
{
	// Steps rigid bodies with semi-implicit Euler and a sequential-impulse solver.
	public class FSWorld
	{
		internal const int SubSteps = 2;
		const int Iterations = 8, RelaxIterations = 2; // correcting, then plain velocity passes

		readonly List<FSBody> bodies = new List<FSBody>();
		readonly List<FSJoint> joints = new List<FSJoint>();
		readonly List<FSJoint> activeJoints = new List<FSJoint>();
		readonly List<Contact> activeContacts = new List<Contact>();
		readonly List<Contact> began = new List<Contact>(), ended = new List<Contact>();
		Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
		Dictionary<long, Contact> nextContacts = new Dictionary<long, Contact>();
		int fixtureIds;

		public FVector2 Gravity { get; set; } = new FVector2(0, -9.8f);

		internal void AddBody(FSBody body) { bodies.Add(body); }
		internal int NextFixtureId() { return ++fixtureIds; }

		public void AddJoint(FSJoint joint)
		{
			if (joint.World != null)
			{
				return;
			}
			joint.World = this;
			joints.Add(joint);
			joint.BodyA.Joints.Add(joint);
			joint.BodyB.Joints.Add(joint);
		}

		public void RemoveJoint(FSJoint joint)
		{
			if (joint.World != this)
			{
				return;
			}
			joint.World = null;
			joints.Remove(joint);
			joint.BodyA.Joints.Remove(joint);
			joint.BodyB.Joints.Remove(joint);
		}

		// Removes a body with its joints and contacts; safe to call again.
		public void RemoveBody(FSBody body)
		{
			if (body == null || body.World != this)
			{
				return;
			}
			foreach (FSJoint joint in body.Joints.ToArray())
			{
				RemoveJoint(joint);
			}
			foreach (FSFixture fixture in body.Fixtures)
			{
				RemoveContacts(fixture);
			}
			bodies.Remove(body);
			body.World = null;
		}

		public void Step(float dt)
		{
			// A dt of zero or less returns before contacts are updated, unlike Farseer, whose Step
			// still runs collision and skips only the solver.
			if (dt <= 0)
			{
				return;
			}
			float h = dt / SubSteps;
			Softness jointSoft = new Softness(60, 2, h), contactSoft = new Softness(30, 10, h); // hertz, damping ratio
			for (int step = 0; step < SubSteps; step++)
			{
				UpdateContacts();
				foreach (FSBody b in bodies)
				{
					if (b.IsDynamic)
					{
						b.V += h * (Gravity + b.InvMass * b.Force);
						b.W += h * b.InvI * b.Torque;
					}
				}
				activeJoints.Clear();
				foreach (FSJoint joint in joints)
				{
					if (joint.Enabled)
					{
						joint.Prepare(h, jointSoft);
						activeJoints.Add(joint);
					}
				}
				activeContacts.Clear();
				foreach (Contact c in contacts.Values)
				{
					if (c.Enabled && !c.Shadowed && Alive(c))
					{
						c.Prepare(h, contactSoft);
						activeContacts.Add(c);
					}
				}
				SolveVelocities(Iterations, true);
				foreach (FSBody b in bodies)
				{
					if (b.BodyType != BodyType.Static)
					{
						b.C += h * b.V;
						b.A += h * b.W;
						b.Synchronize();
					}
				}
				SolveVelocities(RelaxIterations, false);
				foreach (FSJoint joint in activeJoints)
				{
					// A joint over its breakpoint is removed from the world here and no event is
					// raised, whereas Farseer disables the broken joint, keeps it in the world and
					// raises its Broke event.
					if (joint.Breakpoint < float.MaxValue && joint.LinearImpulse.Length() / h > joint.Breakpoint)
					{
						RemoveJoint(joint);
					}
				}
			}
			foreach (FSBody b in bodies)
			{
				b.Force = new FVector2(0, 0);
				b.Torque = 0;
			}
		}

		// Sequential impulses; "fix" also corrects positions (the plain passes then drop that velocity).
		void SolveVelocities(int iterations, bool fix)
		{
			for (int i = 0; i < iterations; i++)
			{
				foreach (FSJoint joint in activeJoints)
				{
					joint.Solve(fix);
				}
				foreach (Contact c in activeContacts)
				{
					c.Solve(fix);
				}
			}
		}

		// Finds touching fixture pairs, keeps existing contacts and raises begin/end events.
		void UpdateContacts()
		{
			nextContacts.Clear();
			began.Clear();
			ended.Clear();
			for (int i = 0; i < bodies.Count; i++)
			{
				FSBody a = bodies[i];
				if (!a.IsDynamic || a.Fixtures.Count == 0)
				{
					continue;
				}
				for (int j = 0; j < bodies.Count; j++)
				{
					FSBody b = bodies[j];
					if (j == i || (b.IsDynamic && j < i) || b.Fixtures.Count == 0 || !a.Box.Overlaps(b.Box) || !JointsAllow(a, b))
					{
						continue;
					}
					foreach (FSFixture fa in a.Fixtures)
					{
						foreach (FSFixture fb in b.Fixtures)
						{
							if ((fa.CollisionCategories & fb.CollidesWith) == 0 || (fb.CollisionCategories & fa.CollidesWith) == 0 || !fa.Box.Overlaps(fb.Box))
							{
								continue;
							}
							long key = fa.Id < fb.Id ? ((long)fa.Id << 32) | (uint)fb.Id : ((long)fb.Id << 32) | (uint)fa.Id;
							bool existed = contacts.TryGetValue(key, out Contact c);
							c ??= new Contact(fa, fb);
							if (c.Update())
							{
								nextContacts[key] = c;
								if (!existed)
								{
									began.Add(c);
								}
							}
						}
					}
				}
			}
			ended.AddRange(contacts.Where(p => !nextContacts.ContainsKey(p.Key)).Select(p => p.Value));
			(contacts, nextContacts) = (nextContacts, contacts);
			FindShadowed();
			foreach (Contact c in ended)
			{
				RaiseSeparation(c);
			}
			foreach (Contact c in began)
			{
				if (Alive(c))
				{
					bool keep = RaiseCollision(c.FixtureA, c.FixtureB, c);
					keep &= RaiseCollision(c.FixtureB, c.FixtureA, c);
					c.Enabled = keep;
				}
			}
		}

		// Marks contacts of a dynamic fixture that another of its contacts with static ground shadows.
		void FindShadowed()
		{
			activeContacts.Clear();
			activeContacts.AddRange(contacts.Values);
			foreach (Contact y in activeContacts)
			{
				y.Shadowed = false;
				FSFixture own = Grounded(y);
				foreach (Contact x in activeContacts)
				{
					if (own != null && x != y && !x.Shadowed && (x.FixtureA == own || x.FixtureB == own) && Grounded(x) == own && x.Shadows(y, own))
					{
						y.Shadowed = true;
						break;
					}
				}
			}
		}

		// The dynamic fixture of a contact between a dynamic and a non-dynamic body, else null.
		static FSFixture Grounded(Contact c)
		{
			bool a = c.FixtureA.Body.IsDynamic, b = c.FixtureB.Body.IsDynamic;
			return a && !b ? c.FixtureA : b && !a ? c.FixtureB : null;
		}

		bool JointsAllow(FSBody a, FSBody b)
		{
			foreach (FSJoint joint in a.Joints)
			{
				if (!joint.CollideConnected && (joint.BodyA == b || joint.BodyB == b))
				{
					return false;
				}
			}
			return true;
		}

		bool Alive(Contact c) { return !c.FixtureA.Destroyed && !c.FixtureB.Destroyed && c.FixtureA.Body.World == this && c.FixtureB.Body.World == this; }

		// Raises the body's OnCollision handlers; false if any returns false.
		static bool RaiseCollision(FSFixture own, FSFixture other, Contact c)
		{
			bool keep = true;
			foreach (OnCollisionEventHandler handler in own.Body.OnCollision?.GetInvocationList() ?? new Delegate[0])
			{
				keep &= handler(own, other, c);
			}
			return keep;
		}

		static void RaiseSeparation(Contact c)
		{
			c.FixtureA.Body.OnSeparation?.Invoke(c.FixtureA, c.FixtureB);
			c.FixtureB.Body.OnSeparation?.Invoke(c.FixtureB, c.FixtureA);
		}

		// Ends the contacts of a fixture that is being destroyed or removed.
		internal void RemoveContacts(FSFixture fixture)
		{
			foreach (long key in contacts.Where(p => p.Value.FixtureA == fixture || p.Value.FixtureB == fixture).Select(p => p.Key).ToList())
			{
				Contact c = contacts[key];
				contacts.Remove(key);
				RaiseSeparation(c);
			}
		}
	}
}
