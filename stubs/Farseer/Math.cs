// Stand-in for the Farseer physics Unity port: vector, vertex list and bounding box types.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
	// 2D vector used by the physics engine.
	public struct FVector2
	{
		public float X;
		public float Y;

		public FVector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float Length() { return MathF.Sqrt(X * X + Y * Y); }
		public float LengthSquared() { return X * X + Y * Y; }

		public static float Dot(FVector2 a, FVector2 b) { return a.X * b.X + a.Y * b.Y; }
		public static float Cross(FVector2 a, FVector2 b) { return a.X * b.Y - a.Y * b.X; }

		// Cross of a scalar (angular velocity) with a vector.
		public static FVector2 Cross(float w, FVector2 v) { return new FVector2(-w * v.Y, w * v.X); }

		public static FVector2 operator +(FVector2 a, FVector2 b) { return new FVector2(a.X + b.X, a.Y + b.Y); }
		public static FVector2 operator -(FVector2 a, FVector2 b) { return new FVector2(a.X - b.X, a.Y - b.Y); }
		public static FVector2 operator -(FVector2 a) { return new FVector2(-a.X, -a.Y); }
		public static FVector2 operator *(FVector2 a, float s) { return new FVector2(a.X * s, a.Y * s); }
		public static FVector2 operator *(float s, FVector2 a) { return new FVector2(a.X * s, a.Y * s); }
		public static FVector2 operator /(FVector2 a, float s) { return new FVector2(a.X / s, a.Y / s); }

		// Rotates by an angle given as cosine and sine.
		internal static FVector2 Rotate(FVector2 v, float c, float s) { return new FVector2(c * v.X - s * v.Y, s * v.X + c * v.Y); }
		internal static FVector2 Rotate(FVector2 v, float angle) { return Rotate(v, MathF.Cos(angle), MathF.Sin(angle)); }
		/// <summary>
		/// A vector shorter than 1e-9 normalizes to zero in this stub, whereas XNA's
		/// Vector2.Normalize divides by the length and gives NaN components for a zero vector.
		/// </summary>
		internal static FVector2 Normalize(FVector2 v)
		{
			float len = v.Length();
			return len > 1e-9f ? v / len : new FVector2(0, 0);
		}
	}
}

namespace FarseerPhysics.Common
{
	using Microsoft.Xna.Framework;

	// A polygon's points.
	public class Vertices : List<FVector2>
	{
	}
}

namespace FarseerPhysics.Collision
{
	using Microsoft.Xna.Framework;

	// Axis-aligned bounding box.
	public struct AABB
	{
		public FVector2 LowerBound;
		public FVector2 UpperBound;

		public bool Overlaps(AABB o)
		{
			return LowerBound.X <= o.UpperBound.X && o.LowerBound.X <= UpperBound.X && LowerBound.Y <= o.UpperBound.Y && o.LowerBound.Y <= UpperBound.Y;
		}

		internal AABB Union(AABB o)
		{
			return new AABB
			{
				LowerBound = new FVector2(MathF.Min(LowerBound.X, o.LowerBound.X), MathF.Min(LowerBound.Y, o.LowerBound.Y)),
				UpperBound = new FVector2(MathF.Max(UpperBound.X, o.UpperBound.X), MathF.Max(UpperBound.Y, o.UpperBound.Y))
			};
		}
	}
}
