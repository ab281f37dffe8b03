/*
 * Moves a boss bullet in the direction set by its spawn rotation, and damages the player while its
 * overlap box touches the Player layer. The first trigger contact turns it into a falling
 * ricochet. That contact sets hasHitCheck, which switches FixedUpdate from steady flight to
 * gravity and spin, makes the collider solid and moves the object to the Particle layer. A later
 * solid collision sets hasCollidedCheck, and from then on Update fades the sprite. Two static
 * fields throttle hit particles across all bullets, and the object destroys itself ten seconds
 * after Init.
 */
using UnityEngine;

public class SmrogBulletController : MonoBehaviour
{
    [Header("References")]
    public Rigidbody2D rb;
    public SpriteRenderer sprite;
    public AfterImageController afterImage;
    public BoxCollider2D collider;

    [Header("Sound References")]
    public SoundEffects ricochet;

    [Header("Particle References")]
    public GameObject bulletHit;

    [Header("Bullet Properties")]
    public int bulletDamage;
    public float bulletSpeed;
    public float bulletRotation;
    public float hitParticleTimeThreshold = 0.1f;
    public float hitParticleRadius = 0.3f;
    /// <summary>
    /// Static, so every bullet shares it. It holds the time of the last hit particle spawned by any
    /// bullet, and -999 makes sure the very first hit passes the time test.
    /// </summary>
    private static float lastHitTime = -999f;

    [Header("Direction")]
    Vector2 bulletDir;

    [Header("Checks")]
    private bool hasHitCheck;
    bool hasCollidedCheck;
    private static Vector2 lastHitPosition;

    [Header("Hitbox")]
    public bool hitboxDetect;

    //Start Methods
    protected virtual void Start()
    {
        Init();
    }

    void FixedUpdate()
    {
        if (!hasHitCheck)
        {
            MoveBullet();
        }
        else
        {
            OnBulletHit();
        }
    }

    //Update Methods
    protected virtual void Update()
    {
        Hitbox();

        if (hasCollidedCheck)
        {
            FadeOut();
        }
    }

    //Initialize
    void Init()
    {
        collider.isTrigger = true;

        float angleInRadians = transform.eulerAngles.z * Mathf.Deg2Rad;

        // The direction is the negated cosine and sine of the z rotation, so the bullet flies
        // against the transform's right axis. For example, z = 0 gives (-1, 0), which moves left.
        float x = -Mathf.Cos(angleInRadians);
        float y = -Mathf.Sin(angleInRadians);
        bulletDir = new Vector2(x, y);

        Destroy(gameObject, 10f);
    }

    void MoveBullet()
    {
        // Velocity is set again on every physics step, so speed stays fixed no matter what
        // contacts occur before the first trigger hit.
        rb.linearVelocity = bulletDir * bulletSpeed;
        rb.angularVelocity = 1500;
        afterImage.CreateAfterImages();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        hasHitCheck = true;

        float currentTime = Time.time;

        // A particle spawns if more than the threshold time has passed since any bullet's last
        // particle, or if this hit is far enough from that last position. Two hits 0.05 s and 0.1
        // units apart give only one particle.
        if (currentTime - lastHitTime > hitParticleTimeThreshold ||
            Vector2.Distance(lastHitPosition, transform.position) > hitParticleRadius)
        {
            GameObject particleContainer = GameObject.Find("TemporaryObjects");
            Instantiate(
                bulletHit,
                transform.position,
                Quaternion.AngleAxis(Random.value * 360, Vector3.forward),
                particleContainer != null ? particleContainer.transform : null
            );
            lastHitTime = currentTime;
            lastHitPosition = transform.position;
        }

        // Horizontal speed falls between 0.8 and 1.25 times the reversed travel x, scaled by 3 to
        // 6, and upward speed is 0 to 15. For a bullet moving left (x = -1), it bounces right at
        // 2.4 to 7.5.
        Vector2 ricochetForce = new Vector2(
            Random.Range(-bulletDir.x * 0.8f, -bulletDir.x / 0.8f) * Random.Range(3f, 6f),
            5 * Random.Range(0f, 3f)
        );

        rb.linearVelocity = ricochetForce;

        // Once the collider is solid, the falling bullet can land on surfaces and raise
        // OnCollisionEnter2D, which starts the fade.
        collider.isTrigger = false;

        gameObject.layer = LayerMask.NameToLayer("Particle");
    }

    public void OnBulletHit()
    {
        rb.gravityScale = 4.5f;
        if (!hasCollidedCheck)
        {
            // Spin is forced only until the first solid collision, after which physics alone
            // governs rotation.
            rb.angularVelocity = bulletRotation * 10;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        hasCollidedCheck = true;
    }

    void FadeOut()
    {
        // Each frame moves alpha a small fraction (0.5 × deltaTime) of the remaining gap toward
        // zero, so the fade slows as it goes and never quite hits zero. The ten-second Destroy
        // from Init removes the object.
        sprite.color = Color.Lerp(sprite.color, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0), 0.5f * Time.deltaTime);
    }

    void Hitbox()
    {
        // Overlap uses the collider's bounds size, so scaling the bullet grows this hitbox.
        hitboxDetect = Physics2D.OverlapBox(collider.bounds.center, collider.bounds.size, 0f, LayerMask.GetMask("Player"));

        // TakeDamage is called on each Update that the box overlaps, but only before the first
        // trigger contact. The player is found by a scene search, not taken from the overlapped
        // collider.
        if (hitboxDetect && !hasHitCheck)
        {
            PlayerController player = FindAnyObjectByType<PlayerController>();
            if (player != null)
            {
                player.TakeDamage(bulletDamage, false, true);
            }
        }
    }
}
