/*
 * Each frame, moves the object around orbitCenter on a circle of the given radius in the local XY
 * plane, with orbitSpeed in degrees per second.
 */
using UnityEngine;

public class OrbitEffectController : MonoBehaviour
{
    [Header("Orbit")]
    public float orbitSpeed = 30f;
    public float radius = 2f;
    public Vector3 orbitCenter = Vector3.zero;
    public bool counterclockwise;
    private float currentAngle;

    [Header("Animation")]
    Vector3 startPos;

    void Start()
    {
        Init();
    }

    void Update()
    {
        Orbit();
    }

    private void Init()
    {
        // Cache original position
        startPos = transform.localPosition;
    }

    private void Orbit()
    {
        float dir = counterclockwise ? 1f : -1f;
        // The angle builds up in radians; at 30 degrees per second a full turn takes 12 seconds,
        // and dir sets the direction.
        currentAngle += orbitSpeed * Mathf.Deg2Rad * Time.deltaTime * dir;

        Vector3 offset = new Vector3(Mathf.Cos(currentAngle), Mathf.Sin(currentAngle), 0f) * radius;

        // Z is taken from orbitCenter; since the angle starts at 0, the first frame puts the
        // object near center plus radius on X.
        transform.localPosition = new Vector3(orbitCenter.x + offset.x, orbitCenter.y + offset.y, orbitCenter.z);
    }
}
