using UnityEngine;

/// <summary>
/// Sways a plant sideways about its start point, facing the way it is moving out from centre.
/// </summary>
public class FlytrapController : MonoBehaviour
{
    [Header("References")]
    public SpriteRenderer sprite;

    [Header("Animation")]
    Vector3 startPos;
    float phaseOffset;

    void Start()
    {
        Init();
    }

    void Update()
    {
        MoveAround();
    }

    void Init()
    {
        startPos = transform.position;
        phaseOffset = Random.Range(0f, Mathf.PI * 2f); // random start, not synced to stem
    }

    void MoveAround()
    {
        // only move around if there isn't a rigidbody attached to the stem
        if (gameObject.GetComponent<Rigidbody2D>() == null)
        {
            float speed = 0.7f;      // slower than stem swing
            float amplitude = 0.7f;  // wider motion

            // Example: speed 0.7 gives one full swing every 1/0.7 ≈ 1.43 seconds, reaching 0.7
            // units either side.
            float offset = Mathf.Sin(Time.time * Mathf.PI * 2f * speed + phaseOffset) * amplitude;
            transform.position = startPos + new Vector3(offset, 0f, 0f);

            if (offset < 0)
            {
                sprite.flipX = true;
            }
            else if (offset > 0)
            {
                sprite.flipX = false;
            }
        }
    }
}
