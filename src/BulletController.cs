using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Moves straight or homing until the first trigger hit, then turns into a falling solid debris
/// piece that spins and fades.
/// </summary>
public class BulletController : MonoBehaviour
{
    [Header("References")]
    public Rigidbody2D rb;
    public SpriteRenderer sprite;
    public BoxCollider2D collider;

    [Header("Sound References")]
    public SoundEffects ricochet;

    [Header("Particle References")]
    public GameObject bulletHit;

    [Header("Bullet Properties")]
    public float bulletDamage;
    public float bulletSpeed, bulletRotation;
    public bool destroyOnHit;
    public UnityEvent onDestroyHit;
    public bool isHoming;
    public float homingSpeed;
    public bool homeOnPlayer;
    public bool dontDestroyFromCamera;
    public bool shouldHitStop;
    // Minimum time between producing hit particles to avoid spamming
    public float hitParticleTimeThreshold = 0.1f;
    public float hitParticleRadius = 0.3f;
    /// <summary>
    /// Static, so the particle throttle is shared by all bullets rather than kept per bullet.
    /// </summary>
    private static float lastHitTime = -999f;

    [Header("Direction")]
    private Vector2 bulletDir;

    [Header("Checks")]
    private bool hasHitCheck;
    private bool hasCollidedCheck;
    private bool destroyedByCamera;
    protected bool hasBeenDeflected;
    private static Vector2 lastHitPosition;

    [Header("Cache")]
    private static GameController cachedGame;
    private static GameObject cachedTempObjects;
    private static EndlessWaveController cachedEndlessWave;
    private ParticleSystem[] cachedParticleSystems;

    // Simple static cache of active homing targets (EnemyController/BossController)
    private static readonly List<Transform> homingTargets = new List<Transform>();
    private static float homingCacheTime = -999f;
    private const float homingCacheInterval = 1f;

    private Transform playerTarget;

    protected virtual void Start()
    {
        Init();
    }

    private void FixedUpdate()
    {
        // After a hit the bullet stops steering and only gets gravity and spin.
        if (!hasHitCheck)
        {
            MoveBullet();
        }
        else
        {
            OnBulletHit();
        }
    }

    protected virtual void Update()
    {
        if (hasCollidedCheck)
        {
            FadeOut();
        }

        CheckOffScreen();
    }

    private void Init()
    {
        if (cachedEndlessWave == null)
        {
            cachedEndlessWave = FindFirstObjectByType<EndlessWaveController>();
        }

        // Endless wave upgrades are applied once at spawn, so a later change affects new bullets
        // only.
        if (cachedEndlessWave != null && cachedEndlessWave.homingCheck)
        {
            isHoming = true;
        }

        if (cachedEndlessWave != null && cachedEndlessWave.bulletDamageIncrease > 0)
        {
            // Bullet will now do more damage
            bulletDamage += cachedEndlessWave.bulletDamageIncrease;

            // Bullet will now get bigger
            Vector3 newSize = new Vector3(
                transform.localScale.x * (1 + cachedEndlessWave.bulletDamageIncrease),
                transform.localScale.y * (1 + cachedEndlessWave.bulletDamageIncrease),
                transform.localScale.z
            );

            transform.localScale = newSize;
        }

        // Cache core scene references once at startup to avoid per-hit scene searches
        if (cachedGame == null)
        {
            cachedGame = FindFirstObjectByType<GameController>();
        }

        if (cachedTempObjects == null)
        {
            cachedTempObjects = GameObject.Find("TemporaryObjects");
        }

        // Cache this bullet's particle systems so we do not GetComponentsInChildren on every hit
        cachedParticleSystems = GetComponentsInChildren<ParticleSystem>();

        // Starts as a trigger so it passes through targets; a hit switches it to a solid collider
        // so the debris can land.
        collider.isTrigger = true;

        // Flight direction comes from the spawn rotation.
        bulletDir = transform.right;

        // Destroy Bullet after 10 seconds
        Destroy(gameObject, 10f);

        // Cache player transform for homing bullets
        PlayerController playerController = FindFirstObjectByType<PlayerController>();
        GameObject playerObj = playerController != null ? playerController.gameObject : null;
        if (playerObj != null)
        {
            playerTarget = playerObj.transform;
        }
    }

    public virtual void MoveBullet()
    {
        if (isHoming)
        {
            Transform targetTransform = FindHomingTarget();
            if (targetTransform != null)
            {
                Vector2 toTarget = ((Vector2)targetTransform.position - (Vector2)transform.position).normalized;

                // Hemingway bullets (home on player) should turn more slowly
                // than regular homing bullets. We adjust homingSpeed at runtime
                // based on homeOnPlayer so there is no need to tune it in the
                // inspector per object.
                float effectiveHomingSpeed = homeOnPlayer ? homingSpeed * 0.2f : homingSpeed;
                // Turn rate is in full turns per second, so homingSpeed 1 at a 0.02 second step
                // allows 7.2 degrees per step.
                float maxAngleDeg = effectiveHomingSpeed * Time.fixedDeltaTime * 360f;
                // A max magnitude delta of 0 keeps the direction length unchanged and only rotates
                // it.
                bulletDir = Vector3.RotateTowards(bulletDir, toTarget, maxAngleDeg * Mathf.Deg2Rad, 0f);

                transform.right = bulletDir;
            }
        }

        rb.linearVelocity = bulletDir * bulletSpeed;
    }

    private Transform FindHomingTarget()
    {
        // If this bullet is a Hemingway bullet that should home on the player,
        // ignore general enemy targets and always use the cached player transform.
        if (homeOnPlayer)
        {
            return playerTarget;
        }
        // Refresh cache if needed
        if (Time.time - homingCacheTime > homingCacheInterval)
        {
            homingTargets.Clear();

            // Cache EnemyControllers
            EnemyController[] enemies = FindObjectsByType<EnemyController>(FindObjectsSortMode.None);
            foreach (var e in enemies)
            {
                // Special case: ShreaperController only counts as a target when visible
                var shreaper = e as ShreaperController;
                if (shreaper != null)
                {
                    // A ShreaperController with its sprite hidden is never targeted, even when
                    // alive.
                    if (!shreaper.sprite.enabled)
                    {
                        continue;
                    }

                    if (!shreaper.deathCheck)
                    {
                        homingTargets.Add(shreaper.transform);
                    }
                    continue;
                }

                // Default behaviour for all other EnemyControllers
                if (e.deathCheck) continue;
                homingTargets.Add(e.transform);
            }

            // Cache BossControllers
            BossController[] bosses = FindObjectsByType<BossController>(FindObjectsSortMode.None);
            foreach (var b in bosses)
            {
                if (b.deathCheck) continue;
                homingTargets.Add(b.transform);
            }

            homingCacheTime = Time.time;
        }

        Transform bestTarget = null;
        float bestDistance = Mathf.Infinity;

        for (int i = 0; i < homingTargets.Count; i++)
        {
            Transform t = homingTargets[i];

            // Unity's overloaded null check also catches destroyed objects still in the cache.
            if (t == null)
            {
                continue;
            }

            float distance = Vector2.Distance(transform.position, t.position);

            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestTarget = t;
            }
        }

        return bestTarget;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only the first trigger counts; later triggers from the falling debris deal no damage.
        if (!hasHitCheck)
        {
            // Spawn bullet hit particle only if we aren't spamming; check cached time per invocation
            float nowTime = Time.time;
            if (nowTime - lastHitTime > hitParticleTimeThreshold || (Vector2.Distance(lastHitPosition, transform.position) > hitParticleRadius))
            {
                Instantiate(bulletHit, transform.position, Quaternion.AngleAxis(Random.value * 360, Vector3.forward), cachedTempObjects != null ? cachedTempObjects.transform : null);
                lastHitTime = nowTime;
                lastHitPosition = transform.position;
            }

            // Hit the enemy
            if (collision.gameObject.layer == LayerMask.NameToLayer("Enemy"))
            {
                collision.GetComponent<EnemyController>()?.TakeDamage(bulletDamage);
            }
            // Hit the boss
            else if (collision.gameObject.layer == LayerMask.NameToLayer("Boss"))
            {
                collision.GetComponent<TrashBossSegmentController>()?.TakeDamage(bulletDamage);
                collision.GetComponent<BossController>()?.TakeDamage(bulletDamage);
            }
            else if (collision.gameObject.layer == LayerMask.NameToLayer("Ground") && Random.Range(0, 8) == 0)
            {
                // 1 in 8 chances to play the bullet sound
                ricochet.PlaySound(0.1f, true);
            }

            // The horizontal part points opposite to the travel direction and the vertical part is
            // 0 to 15 upward, making the debris bounce back.
            Vector2 debrisVelocity = new Vector2(Random.Range(-bulletDir.x * 0.8f, -bulletDir.x / 0.8f) * Random.Range(3f, 6f), 5f * Random.Range(0f, 3f));

            rb.linearVelocity = debrisVelocity;
            collider.isTrigger = false;
            // On the Particle layer the debris stops counting as a bullet for other layer-based
            // checks.
            gameObject.layer = LayerMask.NameToLayer("Particle");

            // Use cached particle systems instead of querying children again
            if (cachedParticleSystems != null)
            {
                for (int i = 0; i < cachedParticleSystems.Length; i++)
                {
                    cachedParticleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }

            if (shouldHitStop)
            {
                // Do not search the whole scene for GameController every time
                cachedGame?.HitStop(0.05f);
            }

            // Set before the optional Destroy, so FixedUpdate switches to OnBulletHit on the next
            // step.
            hasHitCheck = true;

            if (destroyOnHit)
            {
                Destroy(gameObject);
            }
        }
    }

    public void OnBulletHit()
    {
        // Drop the bullet to the ground
        rb.gravityScale = 4.5f;

        // Spin is reapplied on each step until the debris touches something solid, then left to
        // physics.
        if (!hasCollidedCheck)
        {
            // Make the bullet spin at hit (if not already)
            rb.angularVelocity = bulletRotation * 10;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        hasCollidedCheck = true;
    }

    private void FadeOut()
    {
        Color tempColor = sprite.color;
        // A frame-rate dependent lerp toward zero, so alpha gets closer to 0 over time without a
        // fixed end point.
        tempColor.a = Mathf.Lerp(tempColor.a, 0, 0.5f * Time.deltaTime);
        sprite.color = tempColor;
    }

    private bool IsOnScreen(Vector3 pos)
    {
        Camera mainCam = Camera.main;

        // With no main camera every position counts as on screen, so nothing is culled.
        if (mainCam == null)
        {
            return true;
        }

        Vector3 viewportPos = mainCam.WorldToViewportPoint(pos);
        return (viewportPos.x > -0.0f && viewportPos.x < 1f && viewportPos.y > -0.0f && viewportPos.y < 1f);
    }

    public virtual void CheckOffScreen()
    {
        if (!IsOnScreen(transform.position) && !dontDestroyFromCamera)
        {
            // Called every frame while off screen; destroyedByCamera makes OnDestroy spawn a hit
            // particle where it vanished.
            Destroy(gameObject, 0.1f);
            destroyedByCamera = true;
        }
    }

    public void Deflect(Vector2 newDirection, float newSpeed)
    {
        // A bullet can be deflected only once, and never after it has hit.
        if (hasBeenDeflected || hasHitCheck)
        {
            return;
        }

        hasBeenDeflected = true;
        bulletDir = newDirection.normalized;
        bulletSpeed = newSpeed;

        // Rotate the bullet to face the new direction
        transform.right = bulletDir;

        // Syncs the body rotation with the transform and stops any spin.
        rb.rotation = transform.rotation.eulerAngles.z;
        rb.angularVelocity = 0;
        rb.linearVelocity = bulletDir * bulletSpeed;
    }

    public bool CanBeDeflected()
    {
        return !hasBeenDeflected && !hasHitCheck;
    }

    private void OnDestroy()
    {
        // onDestroyHit fires on any destruction when destroyOnHit is set, including the 10 second
        // timeout and camera culling.
        if (destroyOnHit)
        {
            onDestroyHit.Invoke();
        }

        if (destroyedByCamera)
        {// Create Particles
            Instantiate(bulletHit, transform.position, Quaternion.AngleAxis(Random.value * 360, Vector3.forward), cachedTempObjects != null ? cachedTempObjects.transform : null);
        }
    }
}
