// Stand-in for the Farseer physics Unity port: the velocity constraints shared by joints and contacts.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
	// Soft position correction: the error is pulled back like a stiff, damped spring, which stays stable
	// with light bodies between heavy ones (the axles).
	internal struct Softness
	{
		public float BiasRate, MassScale, ImpulseScale;

		public Softness(float hertz, float dampingRatio, float h)
		{
			float omega = 2 * MathF.PI * hertz, a1 = 2 * dampingRatio + h * omega, a2 = h * omega * a1, a3 = 1 / (1 + a2);
			BiasRate = omega / a1;
			MassScale = a2 * a3;
			ImpulseScale = a3;
		}
	}

	// One scalar constraint with Jacobian [-n, -ra, n, rb] on bodies A and B. The solver drives J.v + Bias to zero;
	// in the correcting pass it also removes Fix (a position error rate) softly.
	internal class Row
	{
		public FVector2 N;
		public float Ra, Rb, Mass, Bias, Fix, Gamma, Acc;
		public float Lo = float.MinValue, Hi = float.MaxValue;
		public Softness Soft;

		public void Setup(FSBody a, FSBody b, FVector2 n, float ra, float rb)
		{
			N = n;
			Ra = ra;
			Rb = rb;
			float k = (a.InvMass + b.InvMass) * n.LengthSquared() + a.InvI * ra * ra + b.InvI * rb * rb;
			Mass = k > 0 ? 1 / (k + Gamma) : 0;
		}

		// Setup with a target bias and a position error rate, then warm start.
		public void Prepare(FSBody a, FSBody b, FVector2 n, float ra, float rb, float bias, float fix, Softness soft)
		{
			Setup(a, b, n, ra, rb);
			Bias = bias;
			Fix = fix;
			Soft = soft;
			WarmStart(a, b);
		}

		public float Velocity(FSBody a, FSBody b) { return FVector2.Dot(N, b.V - a.V) + Rb * b.W - Ra * a.W; }

		public void Apply(FSBody a, FSBody b, float impulse)
		{
			a.V -= (a.InvMass * impulse) * N;
			a.W -= a.InvI * Ra * impulse;
			b.V += (b.InvMass * impulse) * N;
			b.W += b.InvI * Rb * impulse;
		}

		// Reapplies last sub-step's impulse, clamped to the new bounds.
		public void WarmStart(FSBody a, FSBody b)
		{
			Acc = Math.Clamp(Acc, Lo, Hi);
			Apply(a, b, Acc);
		}

		public void Solve(FSBody a, FSBody b, bool fix)
		{
			float old = Acc, v = Velocity(a, b) + Bias;
			float impulse = fix && Fix != 0 ? -Mass * Soft.MassScale * (v + Fix) - Soft.ImpulseScale * old : -Mass * (v + Gamma * old);
			Acc = Math.Clamp(old + impulse, Lo, Hi);
			Apply(a, b, Acc - old);
		}
	}

	// Keeps two anchor points together (solved as one 2x2 block).
	internal class PointRow
	{
		public FVector2 Acc;
		FVector2 ra, rb, fix;
		float k11, k12, k22;
		Softness soft;

		public void Setup(FSBody a, FSBody b, FVector2 ra, FVector2 rb, Softness soft)
		{
			this.ra = ra;
			this.rb = rb;
			this.soft = soft;
			float m = a.InvMass + b.InvMass;
			k11 = m + a.InvI * ra.Y * ra.Y + b.InvI * rb.Y * rb.Y;
			k12 = -a.InvI * ra.X * ra.Y - b.InvI * rb.X * rb.Y;
			k22 = m + a.InvI * ra.X * ra.X + b.InvI * rb.X * rb.X;
			fix = soft.BiasRate * (b.C + rb - a.C - ra);
			Apply(a, b, Acc);
		}

		void Apply(FSBody a, FSBody b, FVector2 p)
		{
			a.V -= a.InvMass * p;
			a.W -= a.InvI * FVector2.Cross(ra, p);
			b.V += b.InvMass * p;
			b.W += b.InvI * FVector2.Cross(rb, p);
		}

		public void Solve(FSBody a, FSBody b, bool fix)
		{
			FVector2 cdot = b.V + FVector2.Cross(b.W, rb) - a.V - FVector2.Cross(a.W, ra);
			float det = k11 * k22 - k12 * k12, scale = 1;
			if (det <= 0)
			{
				return;
			}
			if (fix)
			{
				cdot += this.fix;
				scale = soft.MassScale;
			}
			det = scale / det;
			FVector2 p = new FVector2(-det * (k22 * cdot.X - k12 * cdot.Y), -det * (k11 * cdot.Y - k12 * cdot.X));
			if (fix)
			{
				p -= soft.ImpulseScale * Acc;
			}
			Acc += p;
			Apply(a, b, p);
		}
	}
}
