/*
 * Eases the camera toward a chosen warp point, moving both its position and its orthographic size
 * a fixed fraction of the remaining gap each frame. Movement per frame is capped by maxSpeed, and
 * the warp ends once the camera is within 0.1 units of the point.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraWarpController : MonoBehaviour
{
    private CameraWarpPoint currentWarpPoint;
    public float warpSpeedDivisor = 16f;
    public float maxSpeed = 8f;

	// Use this for initialization
	void Start ()
	{
	    currentWarpPoint = null;
	    // Divisor 1 would jump instantly and 0 would divide by zero, so it is limited to 2..64.
	    warpSpeedDivisor = Mathf.Clamp(warpSpeedDivisor, 2, 64);
	}
	
	// Update is called once per frame
	void Update ()
	{
        if (currentWarpPoint != null)
        {
            // Each frame closes 1/divisor of the gap: with 16, size 7 toward 11 becomes 7.25.
            camera.orthographicSize = (camera.orthographicSize * (warpSpeedDivisor - 1) + currentWarpPoint.targetOrthoSize) / warpSpeedDivisor;

            Vector3 newPosition = (transform.position * (warpSpeedDivisor - 1) + currentWarpPoint.transform.position) / warpSpeedDivisor;
            // Caps the step so distant points are approached at no more than maxSpeed units per
            // second.
            if (Vector3.Distance(transform.position, newPosition) > maxSpeed * Time.deltaTime)
            {
                Vector3 diff = newPosition - transform.position;
                diff = Vector3.ClampMagnitude(diff, maxSpeed * Time.deltaTime);
                newPosition = transform.position + diff;
            }
            transform.position = newPosition;

            // Ending depends only on position, so size easing stops there even if not yet reached.
            if (Vector3.Distance(transform.position, currentWarpPoint.transform.position) < 0.1f)
                currentWarpPoint = null;
        }
	}

    public void WarpToPoint(CameraWarpPoint warpPoint)
    {
        currentWarpPoint = warpPoint;
    }
}
