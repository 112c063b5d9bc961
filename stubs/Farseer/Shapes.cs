// Stand-in for the Farseer physics Unity port: collision shapes and polygon decomposition.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace FarseerPhysics.Collision.Shapes
{
	// A shape and its density; fixtures take a copy of it.
	public abstract class Shape
	{
		protected Shape(float density)
		{
			Density = density;
		}

		public float Density { get; set; }

		internal abstract Shape Clone();
	}

	// A circle centred on the body origin.
	public class CircleShape : Shape
	{
		public CircleShape(float radius, float density) : base(density)
		{
			Radius = radius;
		}

		public float Radius { get; set; }

		internal override Shape Clone() { return new CircleShape(Radius, Density); }
	}

	// A convex polygon in body coordinates.
	public class PolygonShape : Shape
	{
		public PolygonShape(float density) : base(density)
		{
			Vertices = new Vertices();
		}

		public PolygonShape(Vertices vertices, float density) : this(density)
		{
			Vertices.AddRange(vertices);
		}

		public Vertices Vertices { get; private set; }

		public void SetAsBox(float hx, float hy)
		{
			SetAsBox(hx, hy, new FVector2(0, 0), 0);
		}

		public void SetAsBox(float hx, float hy, FVector2 center, float angle)
		{
			Vertices.Clear();
			float c = MathF.Cos(angle), s = MathF.Sin(angle);
			Vertices.Add(center + FVector2.Rotate(new FVector2(-hx, -hy), c, s));
			Vertices.Add(center + FVector2.Rotate(new FVector2(hx, -hy), c, s));
			Vertices.Add(center + FVector2.Rotate(new FVector2(hx, hy), c, s));
			Vertices.Add(center + FVector2.Rotate(new FVector2(-hx, hy), c, s));
		}

		internal override Shape Clone() { return new PolygonShape(Vertices, Density); }
	}
}

namespace FarseerPhysics.Common.Decomposition
{
	// Splits a simple polygon into convex pieces (triangles) by ear clipping.
	public static class EarclipDecomposer
	{
		public static List<Vertices> ConvexPartition(Vertices vertices)
		{
			List<FVector2> pts = Clean(vertices);
			List<Vertices> result = new List<Vertices>();
			if (SignedArea(pts) < 0)
			{
				pts.Reverse();
			}
			// Clip ears until one triangle is left, unless the polygon is convex already.
			while (pts.Count > 3 && !IsConvex(pts))
			{
				int n = pts.Count, ear = 0;
				while (ear < n && !IsEar(pts, ear))
				{
					ear++;
				}
				ear %= n; // no ear (not a simple polygon): clip anyway so the loop ends
				Vertices tri = new Vertices { pts[(ear + n - 1) % n], pts[ear], pts[(ear + 1) % n] };
				if (FVector2.Cross(tri[1] - tri[0], tri[2] - tri[1]) > 1e-6f)
				{
					result.Add(tri);
				}
				pts.RemoveAt(ear);
			}
			if (SignedArea(pts) > 1e-6f)
			{
				Vertices last = new Vertices();
				last.AddRange(pts);
				result.Add(last);
			}
			return result;
		}

		// Drops repeated and collinear points (including a repeated first point at the end).
		static List<FVector2> Clean(Vertices input)
		{
			List<FVector2> pts = new List<FVector2>();
			foreach (FVector2 v in input)
			{
				if (pts.Count == 0 || (v - pts[pts.Count - 1]).LengthSquared() > 1e-10f)
				{
					pts.Add(v);
				}
			}
			while (pts.Count > 1 && (pts[0] - pts[pts.Count - 1]).LengthSquared() <= 1e-10f)
			{
				pts.RemoveAt(pts.Count - 1);
			}
			for (int i = 0; i < pts.Count && pts.Count >= 3;)
			{
				FVector2 a = pts[(i + pts.Count - 1) % pts.Count], b = pts[i], c = pts[(i + 1) % pts.Count];
				if (MathF.Abs(FVector2.Cross(b - a, c - b)) <= 1e-6f * ((b - a).Length() + (c - b).Length()))
				{
					pts.RemoveAt(i);
					i = Math.Max(0, i - 1);
				}
				else
				{
					i++;
				}
			}
			return pts;
		}

		internal static float SignedArea(List<FVector2> pts)
		{
			float area = 0;
			for (int i = 0; i < pts.Count; i++)
			{
				area += FVector2.Cross(pts[i], pts[(i + 1) % pts.Count]);
			}
			return area * 0.5f;
		}

		static bool IsConvex(List<FVector2> pts)
		{
			for (int i = 0; i < pts.Count; i++)
			{
				FVector2 a = pts[i], b = pts[(i + 1) % pts.Count], c = pts[(i + 2) % pts.Count];
				if (FVector2.Cross(b - a, c - b) <= 0)
				{
					return false;
				}
			}
			return true;
		}

		// A convex corner whose triangle holds no other point.
		static bool IsEar(List<FVector2> pts, int i)
		{
			int n = pts.Count;
			FVector2 a = pts[(i + n - 1) % n], b = pts[i], c = pts[(i + 1) % n];
			if (FVector2.Cross(b - a, c - b) <= 0)
			{
				return false;
			}
			for (int j = 0; j < n; j++)
			{
				FVector2 p = pts[j];
				if (j == i || j == (i + 1) % n || j == (i + n - 1) % n || (p - a).LengthSquared() < 1e-10f || (p - c).LengthSquared() < 1e-10f)
				{
					continue;
				}
				if (FVector2.Cross(b - a, p - a) >= 0 && FVector2.Cross(c - b, p - b) >= 0 && FVector2.Cross(a - c, p - c) >= 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
