/*
 * Shakes the object around a rest position for a time that also sets the strength, then puts it
 * back at that position.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{

    public float magnitude;
    private Vector3 originalPos;

    // Use this for initialization
    void Start()
    {
        magnitude = 0;
        originalPos = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (magnitude > 0)
        {
            // Magnitude counts down in seconds and also sets the strength.
            magnitude -= Time.deltaTime;
            Vector3 shake = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0).normalized;
            // Length falls between (magnitude/2)^2 and magnitude^2, so magnitude 1 gives 0.25 to
            // 1.
            shake *= Random.Range(magnitude * 0.5f * (magnitude * 0.5f),
                                  magnitude * magnitude);

            transform.position = originalPos + shake;

            if (magnitude <= 0)
            {
                transform.position = originalPos;
            }
        }
    }

    public void StartShake(float mag)
    {
        // Rest position is taken at each call, not only in Start.
        originalPos = transform.position;
        magnitude = mag;
    }

}
