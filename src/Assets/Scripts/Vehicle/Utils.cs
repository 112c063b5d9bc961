using UnityEngine;
using FarseerPhysics.Dynamics;

public static class Utils
{
	// Moves a transform to where its physics body is
	public static void ApplyPhysicsTransform(Transform transform, FSBody body)
	{
		transform.position = new Vector3(body.Position.X, body.Position.Y, transform.position.z);
		transform.rotation = Quaternion.Euler(0.0f, 0.0f, body.Rotation * Mathf.Rad2Deg);
	}
}
