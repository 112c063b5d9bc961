/*
 * Marks a warp target position and the orthographic size for it.
 */
using UnityEngine;

public class CameraWarpPoint : MonoBehaviour
{
    public float targetOrthoSize = 11f;
}
