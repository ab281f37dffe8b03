/*
 * Moves a smoke puff that steers toward the player, pushes away from nearby Enemy-layer colliders,
 * bobs up and down and shrinks until it is destroyed. Chase adds steering force each frame. Hover
 * then overwrites y with a sine around the spawn height, so vertical chase motion is replaced by
 * the bob. Shrink turns off the hitbox and particles once the puff is small, then destroys it. A
 * hit reported by the hitbox slows shrinking and disables the hitbox.
 */
using System;
using UnityEngine;

public class SmrogPuffController : MonoBehaviour
{
    [Header("References")]
    public Rigidbody2D rb;
    public ConstantHitboxController hitbox;
    public ParticleSystem smoke;
    Transform player;

    [Header("Sound References")]
    public SoundEffects puff;

    [Header("Hover")]
    public float hoverAmplitude = 0.5f;
    public float hoverSpeed = 2f;
    private Vector3 startPos;
    private float hoverTimer;

    [Header("Shrink")]
    public float shrinkSpeed = 0.5f;
    Vector3 startScale;

    private void Start()
    {
        Init();
    }

    // Update is called once per frame
    void Update()
    {
        Chase();
        Hover();
        Shrink();
    }

    void Init()
    {
        player = FindAnyObjectByType<PlayerController>().transform;
        startPos = transform.position;
        startScale = transform.localScale;
        // A random starting phase keeps puffs spawned together from bobbing in step.
        hoverTimer = UnityEngine.Random.Range(0f, Mathf.PI * 2);

        puff.PlaySound(0.2f, true);
    }

    void Hover()
    {
        hoverTimer += Time.deltaTime * hoverSpeed;

        float yOffset = Mathf.Sin(hoverTimer) * hoverAmplitude;

        // x follows the rigidbody, but y is always rebuilt from the spawn height plus the sine
        // offset.
        Vector3 newPos = new Vector3(rb.position.x, startPos.y + yOffset, transform.position.z);
        transform.position = newPos;
    }

    void Shrink()
    {
        Vector3 newSize = transform.localScale;

        // With shrinkSpeed 0.5 and starting scale 2, x passes 0.5 after 3 s (hitbox and smoke off)
        // and y passes 0.2 after 3.6 s.
        newSize -= Vector3.one * shrinkSpeed * Time.deltaTime;

        newSize = new Vector3(
            Mathf.Max(newSize.x, 0),
            Mathf.Max(newSize.y, 0),
            Mathf.Max(newSize.z, 0)
        );

        transform.localScale = newSize;

        if (newSize.x < 0.5f)
        {
            hitbox.enabled = false;

            smoke.Stop(true);
        }

        if(newSize.y < 0.2f)
        {
            // The high speed shrinks the remainder to nothing within the 0.2 s destroy delay.
            shrinkSpeed = 15;
            Destroy(this.gameObject, 0.2f);
        }
    }

    void Chase()
    {
        if (player != null)
        {
            Vector2 seekForce = CalculateSeekForce();
            Vector2 separationForce = CalculateSeparationForce();

            Vector2 totalForce = (seekForce + separationForce) * 4f;
            rb.AddForce(totalForce);

            if (rb.linearVelocity.magnitude > 3f)
                rb.linearVelocity = rb.linearVelocity.normalized * 5f;

            Vector3 direction = player.transform.position - transform.position;
            direction.Normalize();
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            Quaternion targetRot = Quaternion.Euler(0, 0, angle);
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, 5f * Time.deltaTime);
        }

        if (player == null)
        {
            // Without a player, every rigidbody motion is frozen, while Hover and Shrink still
            // run.
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
        }

        if (hitbox.hitboxDetect)
        {
            shrinkSpeed = 0.3f;
            hitbox.enabled = false;
        }
    }

    Vector2 CalculateSeekForce()
    {
        // This is a steering force: the desired velocity (5 toward the player) minus the current
        // velocity, so it also brakes overshoot.
        Vector2 force = ((Vector2)(player.position - transform.position).normalized * 5f) - rb.linearVelocity;
        return force;
    }

    Vector2 CalculateSeparationForce()
    {
        float separationRadius = 2f;
        Vector2 separationForce = Vector2.zero;

        Collider2D[] neighbors = Physics2D.OverlapCircleAll(transform.position, separationRadius, LayerMask.GetMask("Enemy"));
        foreach (Collider2D neighbor in neighbors)
        {
            if (neighbor != null && neighbor.gameObject != this.gameObject)
            {
                Vector2 diff = transform.position - neighbor.transform.position;
                float distance = diff.magnitude;
                // Closer neighbours push harder because of the 1/distance weight. The 0.1 floor
                // keeps very close or overlapping ones from producing a huge push.
                separationForce += diff.normalized / Mathf.Max(distance, 0.1f);
            }
        }
        // The sum is normalized to strength 2. With no neighbours it stays zero.
        return separationForce.normalized * 2f;
    }
}
