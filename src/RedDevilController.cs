/*
 * Moves a chaser straight at the player while it steers away from nearby chasers of the same type.
 * Each frame, UpdateSeparation first sums push-away vectors from overlapping RedDevilController
 * colliders into separationForce. Move then blends that push, scaled by separationStrength, with
 * the direction to the player, and advances at moveSpeed times a slow sine wobble. Init and the
 * enable and disable hooks place it 20 units left of the player at height 5. SetPlayer lets the
 * target be set from outside.
 */
using Steamworks;
using UnityEngine;

public class RedDevilController : MonoBehaviour
{
    [Header("References")]
    Transform player;

    [Header("Movement")]
    public float moveSpeed;

    [Header("Separation")]
    public float separationRadius;
    public float separationStrength;

    float phaseOffset;
    Vector3 separationForce;

    void Start()
    {
        Init();
    }

    void Update()
    {
        UpdateSeparation();
        Move();
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>()?.transform;

        // Without a PlayerController in the scene it stays where it is.
        if (player != null)
        {
            Vector3 pos = new Vector3(player.position.x + -20f, 5f);
            transform.position = pos;
        }

        // A random phase for each instance puts each chaser's speed wobble out of step with the
        // others.
        phaseOffset = Random.Range(0f, Mathf.PI * 2f);
    }

    void Move()
    {
        if (player == null)
        {
            return;
        }

        // The speed factor swings between 0.9 and 1.1, with a period of about 4.2 s.
        float wobble = 1f + 0.1f * Mathf.Sin(Time.time * 1.5f + phaseOffset);

        Vector3 dirToPlayer = (player.position - transform.position).normalized;

        Vector3 moveDir = (dirToPlayer + separationForce * separationStrength).normalized;

        transform.position += moveDir * moveSpeed * wobble * Time.deltaTime;
    }

    void UpdateSeparation()
    {
        separationForce = Vector3.zero;

        Collider2D[] overlapping = Physics2D.OverlapCircleAll(transform.position, separationRadius);

        foreach (Collider2D col in overlapping)
        {
            if (col.gameObject == gameObject)
            {
                continue;
            }
            if (!col.TryGetComponent(out RedDevilController other))
            {
                continue;
            }

            Vector3 diff = transform.position - col.transform.position;
            float dist = diff.magnitude;

            // Skips a neighbour at exactly the same spot, whose direction would be undefined.
            if (dist > 0f)
            {
                // The push weight falls linearly from 1 at zero distance to 0 at the radius; with
                // a radius of 2, a neighbour 0.5 away adds 0.75.
                float force = 1f - dist / separationRadius;
                separationForce += diff.normalized * force;
            }
        }

        // Caps the summed push at length 1, so after scaling it can add at most separationStrength
        // against the unit pull toward the player.
        if (separationForce.sqrMagnitude > 1f)
        {
            separationForce.Normalize();
        }
    }

    public void SetPlayer(Transform playerTransform)
    {
        player = playerTransform;
    }

    void OnEnable()
    {
        if (player != null)
        {
            Vector3 pos = new Vector3(player.position.x + -20f, 5f);
            transform.position = pos;
        }
    }

    void OnDisable()
    {
        if (player != null)
        {
            Vector3 pos = new Vector3(player.position.x + -20f, 5f);
            transform.position = pos;
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0.3f, 0.3f, 0.15f);
        Gizmos.DrawSphere(transform.position, separationRadius);

        Gizmos.color = new Color(1f, 0.3f, 0.3f, 0.9f);
        Gizmos.DrawWireSphere(transform.position, separationRadius);

        if (separationForce.sqrMagnitude > 0.001f)
        {
            Gizmos.color = Color.yellow;
            Vector3 target = transform.position + separationForce * separationStrength;
            Gizmos.DrawLine(transform.position, target);
            Gizmos.DrawSphere(target, 0.15f);
        }
    }
}
