/*
 * Keeps an orthographic camera trailing a followed object, leading it in the direction it moves
 * and zooming out as it speeds up. FixedUpdate estimates the object's velocity from its position
 * change since the last step and smooths it into a running average. That averaged velocity feeds
 * both the look-ahead offset and the target zoom. SnapToTarget resets this shared state and
 * replays 120 steps so the camera settles at once.
 */
using UnityEngine;

public class CameraFollow2 : MonoBehaviour
{
    public float followSpeed = 2f;
    public float camSize = 9f;
    public float minSize = 7f;
    public float maxSize = 15f;
    public float lookForward = 0.5f;
    public float velocityZoomFactor = 0.04f;
    public bool test;

    public GameObject objectToFollow;

    private Vector3 origOffset;

    private Camera _camera;

    private Vector3 _lastPosition;
    private Vector3 _averageVelocity;

    private void Start()
    {
        origOffset = new Vector3(7, 0, 0);
        _camera = GetComponent<Camera>();
        _averageVelocity = Vector3.zero;
        _lastPosition = transform.position;
    }

    void FixedUpdate()
    {
        if (objectToFollow == null)
        {
            return;
        }

        if( test )
        {
            float z = transform.position.z;
            transform.position = objectToFollow.transform.position;
            transform.position = new Vector3(transform.position.x, transform.position.y, z);
            _camera.orthographicSize = 4f;
            return;
        }

        // Velocity is the frame-to-frame displacement per fixed step, so it needs _lastPosition
        // from the previous call.
        Vector3 velocity = (objectToFollow.transform.position - _lastPosition) / Time.fixedDeltaTime;
        // Moving average weighting each new sample by 1/32: from rest, a steady 32 units/s first
        // gives an average of 1.
        _averageVelocity = ((_averageVelocity * 31) + velocity) / 32f;

        // With camSize 9 and factor 0.04, an average speed of 10 gives 9 * 1.4 = 12.6 before
        // clamping to minSize..maxSize.
        float targetSize = camSize * (_averageVelocity.magnitude * velocityZoomFactor + 1f);

        _lastPosition = objectToFollow.transform.position;

        float z2 = transform.position.z;
        // Moves a fixedDeltaTime * followSpeed fraction of the way toward the object plus the
        // fixed offset and the velocity lead; z is restored afterward.
        transform.position = Vector3.Lerp(transform.position,
                objectToFollow.transform.position + origOffset + _averageVelocity * lookForward,
                Time.fixedDeltaTime * followSpeed);
        transform.position = new Vector3(transform.position.x, transform.position.y, z2);

        targetSize = Mathf.Clamp(targetSize, minSize, maxSize);
        if (_camera.orthographicSize != targetSize)
        {
            _camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, targetSize, Time.fixedDeltaTime * 2f);
        }
    }

    public void SnapToTarget()
    {
        float z = transform.position.z;
        Vector3 objectPos = objectToFollow.transform.position;
        transform.position = new Vector3(objectPos.x, objectPos.y, z);
        _averageVelocity = Vector3.zero;
        _lastPosition = transform.position;

        // Replaying steps lets position and zoom converge without visible easing.
        for (int i = 0; i < 120; i++)
            FixedUpdate();
    }
}
