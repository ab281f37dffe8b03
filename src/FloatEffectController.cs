using UnityEngine;

/// <summary>
/// Bobs the object up and down around its starting local y and, unless disabled, wobbles its
/// rotation.
/// </summary>
public class FloatEffectController : MonoBehaviour
{

    [Header("Float")]
    public float floatSpeed;
    public float floatDuration;
    private float phaseOffset;
    [Header("Rotation")]
    public bool disableRotation;
    public float rotDamp = 1;
    [Header("Animation")]
    Vector3 startPos;
    Quaternion startRot;
    private float floatTimer;

    void Start()
    {
        Init();
    }

    void Update()
    {
        Float();

        if (!disableRotation)
        {
            Rotate();
        }
    }

    private void Init()
    {
        // Cache original position
        startPos = transform.localPosition;
        startRot = transform.rotation;
        
        // Offset the phase of the oscillation so it doesn't oscillate synchronously
        phaseOffset = Random.Range(0f, Mathf.PI * 8f);

        floatTimer = 0;
    }

    private void Float()
    {
        floatTimer += Time.deltaTime;

        // Uses a sine wave to float for an indefinite amount of time.
        float newY = Mathf.Sin(floatTimer * Mathf.PI * 2f * floatSpeed + phaseOffset) * floatDuration;

        // Only y is overwritten, so x and z stay free for other movement.
        transform.localPosition = new Vector3(transform.localPosition.x, startPos.y + newY, transform.localPosition.z);
    }

    private void Rotate()
    {
        // Get offset for rotations.
        float xOffset = Mathf.Sin(Time.time + phaseOffset);
        float yOffset = Mathf.Cos(Time.time + phaseOffset);

        // Apply xy-axis rotation ([10,10] max rotation, adjust with rotDamp).
        Quaternion target = startRot * Quaternion.Euler(xOffset * 10f/rotDamp, yOffset * 10f/rotDamp, 0f);
        transform.rotation = target;
    }
}
