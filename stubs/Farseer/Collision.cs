// Stand-in for the Farseer physics Unity port: narrow-phase collision and the contact constraint.
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Collision
{
	internal struct ManifoldPoint
	{
		public FVector2 P;
		public float Separation;
		public int Id;
		public bool Corner; // a circle against a polygon's vertex
	}

	// Contact points between circles and convex polygons, in world space; the normal points from a to b.
	internal static class Narrowphase
	{
		public const float Skin = 0.01f; // shapes closer than this count as touching

		public static int Collide(FSFixture a, FSFixture b, ManifoldPoint[] m, out FVector2 normal)
		{
			normal = new FVector2(0, 1);
			if (a.Verts?.Length < 3 || b.Verts?.Length < 3)
			{
				return 0; // an unfinished polygon touches nothing
			}
			if (a.Verts == null && b.Verts == null)
			{
				return Circles(a.WorldCenter, a.Radius, b.WorldCenter, b.Radius, m, out normal);
			}
			if (a.Verts == null)
			{
				int count = PolygonCircle(b, a.WorldCenter, a.Radius, m, out normal);
				normal = -normal;
				return count;
			}
			if (b.Verts == null)
			{
				return PolygonCircle(a, b.WorldCenter, b.Radius, m, out normal);
			}
			return Polygons(a, b, m, out normal);
		}

		static int Circles(FVector2 ca, float ra, FVector2 cb, float rb, ManifoldPoint[] m, out FVector2 normal)
		{
			FVector2 d = cb - ca;
			float dist = d.Length();
			normal = dist > 1e-6f ? d / dist : new FVector2(0, 1);
			float sep = dist - ra - rb;
			// Circles up to Skin apart still give a point with positive separation here; Farseer's
			// circle test gives no point unless the circles overlap.
			if (sep > Skin)
			{
				return 0;
			}
			m[0] = new ManifoldPoint { P = ca + (ra + 0.5f * sep) * normal, Separation = sep };
			return 1;
		}

		static int PolygonCircle(FSFixture p, FVector2 c, float r, ManifoldPoint[] m, out FVector2 normal)
		{
			int len = p.WorldVerts.Length, e = 0;
			float best = float.MinValue;
			for (int i = 0; i < len; i++)
			{
				float s = FVector2.Dot(p.WorldNormals[i], c - p.WorldVerts[i]);
				if (s > best)
				{
					best = s;
					e = i;
				}
			}
			normal = p.WorldNormals[e];
			if (best > r + Skin)
			{
				return 0;
			}
			FVector2 v1 = p.WorldVerts[e], v2 = p.WorldVerts[(e + 1) % len], closest;
			if (best > 0 && FVector2.Dot(c - v1, v2 - v1) < 0)
			{
				closest = v1;
			}
			else if (best > 0 && FVector2.Dot(c - v2, v1 - v2) < 0)
			{
				closest = v2;
			}
			else
			{
				closest = c - best * normal;
			}
			float dist = (c - closest).Length();
			if (best > 0 && dist > 1e-6f)
			{
				normal = (c - closest) / dist;
			}
			float sep = FVector2.Dot(c - closest, normal) - r;
			if (sep > Skin)
			{
				return 0;
			}
			m[0] = new ManifoldPoint { P = 0.5f * (closest + c - r * normal), Separation = sep, Corner = best > 0 && dist > 1e-6f && FVector2.Dot(normal, p.WorldNormals[e]) < 0.99999f };
			return 1;
		}

		// Separating-axis test, then the incident edge clipped against the reference edge.
		static int Polygons(FSFixture a, FSFixture b, ManifoldPoint[] m, out FVector2 normal)
		{
			normal = new FVector2(0, 1);
			float sa = MaxSeparation(a, b, out int ea), sb = MaxSeparation(b, a, out int eb);
			if (sa > Skin || sb > Skin)
			{
				return 0;
			}
			bool flip = sb > sa + 0.1f * Skin;
			FSFixture refPoly = flip ? b : a, inc = flip ? a : b;
			int e = flip ? eb : ea, len = refPoly.WorldVerts.Length, j = 0;
			FVector2 n = refPoly.WorldNormals[e], v1 = refPoly.WorldVerts[e], v2 = refPoly.WorldVerts[(e + 1) % len];
			float min = float.MaxValue;
			for (int i = 0; i < inc.WorldNormals.Length; i++)
			{
				float d = FVector2.Dot(n, inc.WorldNormals[i]);
				if (d < min)
				{
					min = d;
					j = i;
				}
			}
			FVector2 p0 = inc.WorldVerts[j], p1 = inc.WorldVerts[(j + 1) % inc.WorldVerts.Length];
			FVector2 t = FVector2.Normalize(v2 - v1);
			if (!Clip(ref p0, ref p1, t, FVector2.Dot(t, v1)) || !Clip(ref p0, ref p1, -t, -FVector2.Dot(t, v2)))
			{
				return 0;
			}
			int count = 0;
			for (int k = 0; k < 2; k++)
			{
				FVector2 p = k == 0 ? p0 : p1;
				float sep = FVector2.Dot(n, p - v1);
				if (sep <= Skin)
				{
					m[count++] = new ManifoldPoint { P = p - 0.5f * sep * n, Separation = sep, Id = (flip ? 4096 : 0) + e * 64 + j * 2 + k };
				}
			}
			normal = flip ? -n : n;
			return count;
		}

		// Largest separation of q's vertices from one of p's edges.
		static float MaxSeparation(FSFixture p, FSFixture q, out int edge)
		{
			edge = 0;
			float best = float.MinValue;
			for (int i = 0; i < p.WorldVerts.Length; i++)
			{
				float s = float.MaxValue;
				foreach (FVector2 v in q.WorldVerts)
				{
					s = MathF.Min(s, FVector2.Dot(p.WorldNormals[i], v - p.WorldVerts[i]));
				}
				if (s > best)
				{
					best = s;
					edge = i;
				}
			}
			return best;
		}

		// Keeps the part of segment p0-p1 where dot(t, p) >= offset.
		static bool Clip(ref FVector2 p0, ref FVector2 p1, FVector2 t, float offset)
		{
			float d0 = FVector2.Dot(t, p0) - offset, d1 = FVector2.Dot(t, p1) - offset;
			if (d0 < 0 && d1 < 0)
			{
				return false;
			}
			if (d0 < 0)
			{
				p0 += d0 / (d0 - d1) * (p1 - p0);
			}
			else if (d1 < 0)
			{
				p1 += d1 / (d1 - d0) * (p0 - p1);
			}
			return true;
		}
	}
}

namespace FarseerPhysics.Dynamics.Contacts
{
	using FarseerPhysics.Collision;

	// Two touching fixtures; Normal points from FixtureA to FixtureB.
	public class Contact
	{
		const float Slop = 0.002f, MaxPush = 3f, BounceSpeed = 1f;
		static readonly ManifoldPoint[] scratch = new ManifoldPoint[2];

		internal bool Enabled = true;
		internal bool Shadowed; // skipped this sub-step, see Shadows
		readonly Row[] normalRows = { new Row { Lo = 0 }, new Row { Lo = 0 } };
		readonly Row[] tangentRows = { new Row(), new Row() };
		readonly ManifoldPoint[] points = new ManifoldPoint[2];
		int count;
		float friction;

		internal Contact(FSFixture a, FSFixture b)
		{
			FixtureA = a;
			FixtureB = b;
		}

		public FSFixture FixtureA { get; private set; }
		public FSFixture FixtureB { get; private set; }
		public FVector2 Normal { get; private set; }

		// New contact points, keeping the impulses of matching ones; false when apart.
		internal bool Update()
		{
			int n = Narrowphase.Collide(FixtureA, FixtureB, scratch, out FVector2 normal);
			float[] acc = { normalRows[0].Acc, normalRows[1].Acc, tangentRows[0].Acc, tangentRows[1].Acc };
			for (int i = 0; i < n; i++)
			{
				int j = count > 0 && points[0].Id == scratch[i].Id ? 0 : count > 1 && points[1].Id == scratch[i].Id ? 1 : -1;
				normalRows[i].Acc = j < 0 ? 0 : acc[j];
				tangentRows[i].Acc = j < 0 ? 0 : acc[j + 2];
				points[i] = scratch[i];
			}
			count = n;
			Normal = normal;
			return n > 0;
		}

		// True when x is on this face contact's plane, no deeper, and at a corner or tilted: an inner edge
		// between flush neighbours (terrain segments) that would snag.
		internal bool Shadows(Contact x, FSFixture own)
		{
			// Farseer's Contact has no such test between contacts. Here a contact it returns true
			// for is set aside as Shadowed for the sub-step, so flush terrain segments do not
			// catch a body on their shared edge.
			FVector2 n = own == FixtureA ? Normal : -Normal, nx = own == x.FixtureA ? x.Normal : -x.Normal;
			if (points[0].Corner || (!x.points[0].Corner && FVector2.Dot(n, nx) > 0.99f) || x.MinSeparation < MinSeparation - 0.002f)
			{
				return false;
			}
			for (int i = 0; i < x.count; i++)
			{
				if (MathF.Abs(FVector2.Dot(n, x.points[i].P - points[0].P)) > 0.01f)
				{
					return false;
				}
			}
			return true;
		}

		float MinSeparation { get { return count > 1 ? MathF.Min(points[0].Separation, points[1].Separation) : points[0].Separation; } }

		internal void Prepare(float h, Softness soft)
		{
			FSBody a = FixtureA.Body, b = FixtureB.Body;
			friction = MathF.Sqrt(FixtureA.Friction * FixtureB.Friction);
			float restitution = MathF.Max(FixtureA.Restitution, FixtureB.Restitution);
			FVector2 n = Normal, t = new FVector2(n.Y, -n.X);
			for (int i = 0; i < count; i++)
			{
				FVector2 ra = points[i].P - a.C, rb = points[i].P - b.C;
				float sep = points[i].Separation;
				Row row = normalRows[i];
				row.Setup(a, b, n, FVector2.Cross(ra, n), FVector2.Cross(rb, n));
				// Close a gap within the sub-step; push out of overlap beyond the slop.
				row.Bias = sep > 0 ? sep / h : 0;
				row.Soft = soft;
				row.Fix = MathF.Max(MathF.Min(0, soft.BiasRate * (sep + Slop)), -MaxPush);
				float vn = row.Velocity(a, b);
				if (restitution > 0 && vn < -BounceSpeed)
				{
					row.Bias = MathF.Min(row.Bias, restitution * vn);
				}
				tangentRows[i].Setup(a, b, t, FVector2.Cross(ra, t), FVector2.Cross(rb, t));
			}
			for (int i = 0; i < count; i++)
			{
				normalRows[i].WarmStart(a, b);
				tangentRows[i].Hi = friction * normalRows[i].Acc;
				tangentRows[i].Lo = -tangentRows[i].Hi;
				tangentRows[i].WarmStart(a, b);
			}
		}

		internal void Solve(bool fix)
		{
			FSBody a = FixtureA.Body, b = FixtureB.Body;
			for (int i = 0; i < count; i++)
			{
				tangentRows[i].Hi = friction * normalRows[i].Acc;
				tangentRows[i].Lo = -tangentRows[i].Hi;
				tangentRows[i].Solve(a, b, fix);
			}
			for (int i = 0; i < count; i++)
			{
				normalRows[i].Solve(a, b, fix);
			}
		}
	}
}
