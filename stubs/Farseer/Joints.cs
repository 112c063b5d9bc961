// Stand-in for the Farseer physics Unity port: revolute, prismatic and weld joints.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Joints
{
	// A constraint between two bodies, solved each sub-step by the world.
	public abstract class FSJoint
	{
		internal FSWorld World;

		protected FSJoint(FSBody bodyA, FSBody bodyB)
		{
			BodyA = bodyA;
			BodyB = bodyB;
		}

		public FSBody BodyA { get; private set; }
		public FSBody BodyB { get; private set; }
		public bool CollideConnected { get; set; }
		public bool Enabled { get; set; } = true;

		// The joint is removed from the world when its reaction force exceeds this.
		public float Breakpoint { get; set; } = float.MaxValue;

		// Builds the constraints for a sub-step of length h and reapplies the previous impulses.
		internal abstract void Prepare(float h, Softness soft);
		internal abstract void Solve(bool fix);

		// Linear impulse applied to B during the last sub-step.
		internal abstract FVector2 LinearImpulse { get; }

		internal static FVector2 Arm(FSBody b, FVector2 localAnchor) { return FVector2.Rotate(localAnchor - b.Lc, b.A); }
		internal static FVector2 LocalPoint(FSBody b, FVector2 worldPoint) { return FVector2.Rotate(worldPoint - b.Position, -b.A); }
	}

	// Pins two bodies together at a point, with an optional motor on the relative rotation.
	public class FSRevoluteJoint : FSJoint
	{
		/// <summary>
		/// Unlike Farseer's revolute joint, this one has no angle limits; only the pin and the
		/// motor are solved.
		/// </summary>
		readonly FVector2 localA, localB;
		readonly PointRow point = new PointRow();
		readonly Row motor = new Row();

		public FSRevoluteJoint(FSBody bodyA, FSBody bodyB, FVector2 worldAnchor) : base(bodyA, bodyB)
		{
			localA = LocalPoint(bodyA, worldAnchor);
			localB = LocalPoint(bodyB, worldAnchor);
		}

		public bool MotorEnabled { get; set; }
		public float MotorSpeed { get; set; }
		public float MaxMotorTorque { get; set; }
		public float JointSpeed { get { return BodyB.W - BodyA.W; } }

		// Motor impulse over the last step (sub-step impulse times sub-steps) times invDt.
		public float GetMotorTorque(float invDt) { return motor.Acc * FSWorld.SubSteps * invDt; }

		internal override void Prepare(float h, Softness soft)
		{
			FSBody a = BodyA, b = BodyB;
			motor.Hi = MotorEnabled ? MathF.Abs(MaxMotorTorque) * h : 0;
			motor.Lo = -motor.Hi;
			motor.Prepare(a, b, new FVector2(0, 0), 1, 1, -MotorSpeed, 0, soft);
			point.Setup(a, b, Arm(a, localA), Arm(b, localB), soft);
		}

		internal override void Solve(bool fix)
		{
			motor.Solve(BodyA, BodyB, fix);
			point.Solve(BodyA, BodyB, fix);
		}

		internal override FVector2 LinearImpulse { get { return point.Acc; } }
	}

	// Lets B slide along an axis fixed in A, with limits and a motor; no relative rotation.
	public class FSPrismaticJoint : FSJoint
	{
		readonly FVector2 localA, localB, localAxis;
		readonly float refAngle;
		const float AxisDamping = 20f; // N.s/m of sliding friction, so a motor-driven spring settles
		readonly Row perp = new Row(), angle = new Row(), motor = new Row(), damper = new Row();
		readonly Row lower = new Row { Lo = 0 }, upper = new Row { Lo = 0 };

		public FSPrismaticJoint(FSBody bodyA, FSBody bodyB, FVector2 localAnchorA, FVector2 localAnchorB, FVector2 axis) : base(bodyA, bodyB)
		{
			localA = localAnchorA;
			localB = localAnchorB;
			localAxis = FVector2.Normalize(axis);
			refAngle = bodyB.A - bodyA.A;
		}

		public float LowerLimit { get; set; }
		public float UpperLimit { get; set; }
		public bool LimitEnabled { get; set; }
		public bool MotorEnabled { get; set; }
		public float MotorSpeed { get; set; }
		public float MaxMotorForce { get; set; }

		public float JointTranslation
		{
			get
			{
				Geometry(out FVector2 ra, out FVector2 rb, out FVector2 d, out FVector2 axis);
				return FVector2.Dot(d, axis);
			}
		}

		// Arms, anchor separation and world axis.
		void Geometry(out FVector2 ra, out FVector2 rb, out FVector2 d, out FVector2 axis)
		{
			ra = Arm(BodyA, localA);
			rb = Arm(BodyB, localB);
			d = BodyB.C + rb - BodyA.C - ra;
			axis = FVector2.Rotate(localAxis, BodyA.A);
		}

		internal override void Prepare(float h, Softness soft)
		{
			FSBody a = BodyA, b = BodyB;
			Geometry(out FVector2 ra, out FVector2 rb, out FVector2 d, out FVector2 axis);
			FVector2 n = new FVector2(-axis.Y, axis.X);
			perp.Prepare(a, b, n, FVector2.Cross(d + ra, n), FVector2.Cross(rb, n), 0, soft.BiasRate * FVector2.Dot(d, n), soft);
			angle.Prepare(a, b, new FVector2(0, 0), 1, 1, 0, soft.BiasRate * (b.A - a.A - refAngle), soft);
			float axA = FVector2.Cross(d + ra, axis), axB = FVector2.Cross(rb, axis), t = FVector2.Dot(d, axis);
			// Farseer's prismatic joint has no such damping. Here sliding along the axis is always
			// resisted, even with the motor and limits off.
			damper.Gamma = 1 / (h * AxisDamping);
			damper.Prepare(a, b, axis, axA, axB, 0, 0, soft);
			motor.Hi = MotorEnabled ? MathF.Abs(MaxMotorForce) * h : 0;
			motor.Lo = -motor.Hi;
			motor.Prepare(a, b, axis, axA, axB, -MotorSpeed, 0, soft);
			// Limits "C >= 0": the gap may close within the sub-step; pushed back when past.
			float cl = t - LowerLimit, cu = UpperLimit - t;
			lower.Hi = upper.Hi = LimitEnabled ? float.MaxValue : 0;
			lower.Prepare(a, b, axis, axA, axB, MathF.Max(cl, 0) / h, MathF.Min(cl, 0) * soft.BiasRate, soft);
			upper.Prepare(a, b, -axis, -axA, -axB, MathF.Max(cu, 0) / h, MathF.Min(cu, 0) * soft.BiasRate, soft);
		}

		internal override void Solve(bool fix)
		{
			FSBody a = BodyA, b = BodyB;
			damper.Solve(a, b, fix);
			motor.Solve(a, b, fix);
			lower.Solve(a, b, fix);
			upper.Solve(a, b, fix);
			perp.Solve(a, b, fix);
			angle.Solve(a, b, fix);
		}

		internal override FVector2 LinearImpulse { get { return perp.Acc * perp.N + (damper.Acc + motor.Acc + lower.Acc - upper.Acc) * damper.N; } }
	}

	// Glues two bodies at a point, keeping their angle; m_frequencyHz > 0 makes the angle springy.
	public class FSWeldJoint : FSJoint
	{
		public float m_frequencyHz;

		/// <summary>
		/// This is fixed here, while Farseer's weld joint lets the damping ratio be set alongside
		/// the frequency.
		/// </summary>
		const float DampingRatio = 0.5f;
		readonly FVector2 localA, localB;
		readonly float refAngle;
		readonly PointRow point = new PointRow();
		readonly Row angle = new Row();

		public FSWeldJoint(FSBody bodyA, FSBody bodyB, FVector2 localAnchorA, FVector2 localAnchorB) : base(bodyA, bodyB)
		{
			localA = localAnchorA;
			localB = localAnchorB;
			refAngle = bodyB.A - bodyA.A;
		}

		internal override void Prepare(float h, Softness soft)
		{
			FSBody a = BodyA, b = BodyB;
			float c = b.A - a.A - refAngle, k = a.InvI + b.InvI;
			angle.Gamma = 0;
			if (m_frequencyHz > 0 && k > 0)
			{
				// Spring and damper on the angle, from the frequency and the effective inertia.
				float omega = 2 * MathF.PI * m_frequencyHz, stiffness = omega * omega / k, damping = 2 * DampingRatio * omega / k;
				angle.Gamma = 1 / (h * (damping + h * stiffness));
				angle.Prepare(a, b, new FVector2(0, 0), 1, 1, c * h * stiffness * angle.Gamma, 0, soft);
			}
			else
			{
				angle.Prepare(a, b, new FVector2(0, 0), 1, 1, 0, soft.BiasRate * c, soft);
			}
			point.Setup(a, b, Arm(a, localA), Arm(b, localB), soft);
		}

		internal override void Solve(bool fix)
		{
			angle.Solve(BodyA, BodyB, fix);
			point.Solve(BodyA, BodyB, fix);
		}

		internal override FVector2 LinearImpulse { get { return point.Acc; } }
	}
}
