using Unity.Cinemachine;
using UnityEngine;

/// <summary>
/// Controls shield behavior, dash movement, parry mechanics, and bullet deflection.
/// Handles collision detection and visual effects.
/// </summary>
public class ShieldController : MonoBehaviour {
    // ═══════════════════════════════════════════════════════════════════════════
    // REFERENCES
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("References")]
    public CinemachineImpulseSource impulse;
    public SpriteRenderer sprite;
    private PlayerController player;

    // ═══════════════════════════════════════════════════════════════════════════
    // SOUND REFERENCES
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Sound References")]
    public SoundEffects dash;
    public SoundEffects ricochet;
    public SoundEffects parry;
    public SoundEffects wow;

    // ═══════════════════════════════════════════════════════════════════════════
    // PARTICLE REFERENCES
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Particle References")]
    public GameObject shieldHit;
    public GameObject whiteScreen;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // STATIC HIT PARTICLE OPTIMIZATION
    // ═══════════════════════════════════════════════════════════════════════════
    private static float lastHitTime = -999f; // Track last hit time across all shield instances
    private static Vector2 lastHitPosition = Vector2.zero; // Cache last hit position as Vector2
    public float hitParticleTimeThreshold = 0.1f; // Minimum time between hit particles (in seconds)
    public float hitParticleRadius = 0.3f; // Minimum distance between hit particles to spawn a new one
    private bool shieldHitPlayed = false;

    // ═══════════════════════════════════════════════════════════════════════════
    // SMOOTH FOLLOW
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Follow")] public float dampSpeed;

    // ═══════════════════════════════════════════════════════════════════════════
    // POSITION OFFSETS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Offset")]
    public float offsetX;
    public float offsetY;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // RICOCHET MECHANICS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Ricochet")]
    public float ricochetForceX = 10f;
    public float ricochetForceY = 5f;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // DASH MECHANICS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Dash")]
    public float contactDamage;
    public float dashSpeed;
    private bool hasHitCheck;
    private bool isParry;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // PARRY MECHANICS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Parry")] public LayerMask parryLayers;

    // ═══════════════════════════════════════════════════════════════════════════
    // FADE SETTINGS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Fade")]
    private float timeAlive;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // BULLET DEFLECTION (INDEPENDENT OF COLLISION)
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Bullet Deflection")]
    public LayerMask bulletLayer;
    public float bulletDetectionRadius = 0.5f;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // CHECKS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Checks")]
    public bool disableHandSpawn = true;
    public float bulletDetectionDistance = 1f;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // INITIALIZATION
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Initializes shield and triggers dash on instantiation.
    /// </summary>
    void Start() {
        // Init runs before Dash, because Dash reads player.rb and would throw if no
        // PlayerController had been found.
        Init();
        Dash();
    }
    
    /// <summary>
    /// Handles shield movement, direction flip, continuous bullet detection during parry, and fade-out.
    /// Only uses deltaTime-based logic (no fixed update).
    /// </summary>
    void Update() {
        Follow();
        Flip();
        
        // Continuous bullet detection during parry (only uses Update, no FixedUpdate)
        if (isParry) {
            DetectAndDeflectBullets();
        }
        
        // The fade starts once a hit has landed or after half a second alive. The object is still
        // destroyed by the timers set in Dash or ResetScale, whether or not the fade has finished.
        if (hasHitCheck || timeAlive > 0.5f) {
            FadeOut();
        }
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // INITIALIZATION METHODS
    // ═══════════════════════════════════════════════════════════════════════════
    
    private void Init() {
        player = FindAnyObjectByType<PlayerController>();
        if (player != null) {
            Vector3 playerPos = player.transform.position;
            Vector2 startPos = new Vector2(playerPos.x + offsetX, playerPos.y + offsetY);
            transform.position = playerPos;
        }
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // DASH MECHANICS
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Applies dash force if moving fast enough, or triggers parry if slow.
    /// Plays appropriate sound effects and screen shake.
    /// </summary>
    public void Dash() {
        Rigidbody2D pRb = player.rb;
        
        // A horizontal speed under 6 counts as nearly still and turns this shield into a parry.
        // Speeds above 6 dash instead, so the sound choice below depends on which branch set
        // isParry.
        if (Mathf.Abs(pRb.linearVelocityX) < 6f) {
            isParry = true;
            parry.PlaySound(0.3f);
        }

        // Exactly 6 matches neither branch: no parry and no dash force, but the dash sound still
        // plays because isParry stays false.
        if (Mathf.Abs(pRb.linearVelocityX) > 6f) {
            // The impulse is added on top of the current velocity. For example, with dashSpeed 20
            // while facing left, the push is (-20, 0).
            Vector2 dashMotion = new Vector2(dashSpeed * (player.isFacingRight ? 1 : -1), 0);
            pRb.AddForce(dashMotion, ForceMode2D.Impulse);
        }

        if (!isParry) {
            dash.PlaySound(0.1f);
        }

        impulse.GenerateImpulse(0.3f);
        FindFirstObjectByType<GameController>().Rumble(0.08f, 0.15f, 0.1f);
        // This is the hard lifetime cap. ScaleImpact can schedule an earlier destroy after a hit,
        // and whichever timer comes first removes the object.
        Destroy(gameObject, 1.5f);
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // COLLISION DETECTION
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Handles collision with enemies or bosses for parry or ricochet effects.
    /// Prevents multiple hits from the same shield instance.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D collision) {
        // hasHitCheck makes each shield resolve only one enemy or boss contact. Any later trigger
        // enters are ignored entirely.
        if (!hasHitCheck) {
            // Particle effect - only on first hit per shield, with static caching to prevent spam
            if (!shieldHitPlayed) {
                float currentTime = Time.time;
                float timeSinceLastHit = currentTime - lastHitTime;
                
                // Check if enough time has passed since last particle effect globally
                bool timeOk = timeSinceLastHit > hitParticleTimeThreshold;
                
                // Check if this hit position is far enough from last hit position (using Vector2 directly)
                Vector2 currentHitPos2D = (Vector2)transform.position;
                // lastHitTime and lastHitPosition are static, so the throttle is shared by every
                // shield instance. A hit close in both time and position to any other shield's hit
                // shows no particle.
                float distance = Vector2.Distance(lastHitPosition, currentHitPos2D);
                // A particle spawns when either test passes. For example, a hit 0.05 s after the
                // last one still spawns if it is more than hitParticleRadius (0.3) away.
                bool positionOk = distance > hitParticleRadius;
                
                // Spawn particle if either condition is met
                if (timeOk || positionOk) {
                    GameObject temporaryObjectsContainer = GameObject.Find("TemporaryObjects");
                    if(shieldHit != null) {
                        Instantiate(shieldHit, transform.position, Quaternion.AngleAxis(Random.value * 360, Vector3.forward),
                            temporaryObjectsContainer != null ? temporaryObjectsContainer.transform : null);
                    }
                    
                    // Update static cache
                    lastHitTime = currentTime;
                    lastHitPosition = currentHitPos2D;
                }
                
                // This is set even when the throttle skipped the spawn, so a shield never retries
                // its particle on a later contact.
                shieldHitPlayed = true;
            }
            
            if (collision.gameObject.layer == LayerMask.NameToLayer("Enemy")) {
                // A parry needs both isParry and the collider's layer inside parryLayers. If Enemy
                // is missing from the mask, a parry-state shield falls through to the
                // damage-and-ricochet path.
                if (isParry && (parryLayers.value & (1 << collision.gameObject.layer)) != 0) {
                    Parry(collision);
                    return;
                }
                // The damage is applied here before Ricochet sets hasHitCheck. Ricochet's own
                // guard therefore cannot stop this damage.
                collision.GetComponent<EnemyController>()?.TakeDamage(contactDamage);
                Ricochet();
            }
            else if (collision.gameObject.layer == LayerMask.NameToLayer("Boss")) {
                if (isParry && (parryLayers.value & (1 << collision.gameObject.layer)) != 0) {
                    Parry(collision);
                    return;
                }
                collision.GetComponent<TrashBossSegmentController>()?.TakeDamage(contactDamage);
                // Both component types are tried because a Boss-layer collider may carry either
                // one. A missing component just skips that call through the null-conditional.
                collision.GetComponent<BossController>()?.TakeDamage(contactDamage);
                Ricochet();
            }
        }
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // COMBAT MECHANICS
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Executes a successful parry: damages target, grants invincibility,
    /// and triggers screen effects.
    /// </summary>
    private void Parry(Collider2D collision) {
        if (player == null || hasHitCheck) {
            return;
        }
        
        collision.GetComponent<EnemyController>()?.TakeDamage(contactDamage);
        collision.GetComponent<TrashBossSegmentController>()?.TakeDamage(contactDamage);
        collision.GetComponent<BossController>()?.TakeDamage(contactDamage);

        // Doubles the usual invincibility window, counted from this moment.
        player.iFrameTimeCount = player.iFrameTime * 2;
        
        if (ricochet != null) {
            ricochet.PlaySound(0.3f, true);
        }

        impulse?.GenerateImpulse(2);
        wow.PlaySound(0.8f);

        Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        // hasHitCheck is set before ScaleImpact, so any later trigger, bullet deflection or
        // ricochet on this shield becomes a no-op.
        hasHitCheck = true;
        ScaleImpact();
        GameController gc = FindFirstObjectByType<GameController>();
        gc.HitStop(0.25f);
        gc.Rumble(0.2f, 0.4f, 0.2f);
    }

    /// <summary>
    /// Applies ricochet effect: bounces player away and damages target.
    /// Generates screen shake and hit stop.
    /// </summary>
    private void Ricochet() {
        if (player == null || hasHitCheck) {
            return;
        }
        
        // The player is bounced away from the facing direction. For example, facing right with
        // forces 10 and 5 sets velocity to (-10, 5), and then an extra upward impulse of 2.5 is
        // added.
        Vector2 bouncevelocity = new Vector2(-(player.isFacingRight ? 1 : -1) * ricochetForceX, ricochetForceY);
        // linearVelocity is overwritten, not added to, so any dash momentum is discarded before
        // the bounce.
        player.rb.linearVelocity = bouncevelocity;
        player.rb.AddForce(new Vector2(0, ricochetForceY * 0.5f), ForceMode2D.Impulse);

        if (ricochet != null) {
            ricochet.PlaySound(0.3f, true);
        }

        impulse?.GenerateImpulse(1);

        hasHitCheck = true;
        ScaleImpact();

        GameController gc = FindFirstObjectByType<GameController>();
        gc.HitStop(0.1f);
        gc.Rumble(0.2f, 0.4f, 0.2f);
        
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // BULLET DEFLECTION (DETECTION RAYON INDÉPENDANTE DE LA COLLISION)
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Detects incoming bullets ahead of shield and deflects them.
    /// Uses BoxCast to detect bullets within a radius independent of collision detection.
    /// </summary>
    private void DetectAndDeflectBullets() {
        // Detect bullets ahead of the shield
        Vector2 shieldDirection = player.isFacingRight ? Vector2.right : Vector2.left;
        // This method runs only while isParry is true. It uses player, which Follow has already
        // checked this frame before it destroys a shield with no player.
        Vector2 shieldPosition = transform.position;
        
        // Perform BoxCast ahead of shield to detect bullets (independent of collider)
        Vector2 boxCenter = shieldPosition + (shieldDirection * (bulletDetectionDistance * 0.5f));
        Vector2 boxSize = new Vector2(bulletDetectionRadius, bulletDetectionRadius);
        RaycastHit2D[] hits = Physics2D.BoxCastAll(
            boxCenter,
            boxSize,
            0f,
            shieldDirection,
            bulletDetectionDistance,
            bulletLayer
        );
        
        // Flag to ensure parry effects only apply once per shield instance
        bool hasProcessedParryEffects = false;
        
        foreach (RaycastHit2D hit in hits) {
            Collider2D bulletCollider = hit.collider;
            
            BulletController bullet = bulletCollider.GetComponent<BulletController>();
            
            if (bullet != null && bullet.CanBeDeflected()) {
                // Get shield direction (horizontal for deflection calculation)
                Vector2 deflectDirection = shieldDirection;
                
                // Normalize deflection direction
                deflectDirection = new Vector2(deflectDirection.x, 0.2f).normalized;
                
                // Increase bullet speed
                float newSpeed = bullet.bulletSpeed * 1.5f;
                
                // Increase damage
                bullet.bulletDamage *= 1.5f;

                // Deflect the bullet
                bullet.Deflect(deflectDirection, newSpeed);
                
                // Check achievement
                if (bulletCollider.GetComponent<TrainBulletController>() && 
                    SteamController.Instance.IsAchievementLocked("deflectBullet")) {
                    SteamController.Instance.UnlockAchievement("deflectBullet");
                }
                
                // Apply parry effects only once when first bullet is deflected
                if (!hasProcessedParryEffects && !hasHitCheck) {
                    // The local flag limits the effects to one per cast. hasHitCheck limits them
                    // to one per shield, and also stops them once an enemy contact has already
                    // resolved.
                    ApplyParryEffectsForBullet();
                    hasProcessedParryEffects = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Applies screen effects for bullet deflection (hitstop, screenshake, invincibility).
    /// </summary>
    private void ApplyParryEffectsForBullet() {
        if (player == null || hasHitCheck) {
            return;
        }
        
        player.iFrameTimeCount = player.iFrameTime * 2;
        
        if (ricochet != null) {
            ricochet.PlaySound(0.3f, true);
        }

        impulse?.GenerateImpulse(2);
        wow.PlaySound(0.8f);

        Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        hasHitCheck = true;
        ScaleImpact();
        GameController gc = FindFirstObjectByType<GameController>();
        gc.HitStop(0.25f);
        gc.Rumble(0.2f, 0.4f, 0.2f);
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // FOLLOW & MOVEMENT
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Smoothly follows player position with offset.
    /// Applies an impact shake that fades out over the shield's lifetime.
    /// </summary>
    void Follow() {
        if (player != null) {
            Vector3 playerPos = player.transform.position;
            
            // Shake d'impact (diminue avec timeAlive)
            float shakeAmount = 0.7f * Mathf.Clamp01(1f - (timeAlive / 0.5f));
            Vector3 shakeOffset = Random.insideUnitSphere * shakeAmount;
            
            Vector2 originalTarget = new Vector2(playerPos.x + offsetX, playerPos.y + offsetY);
            
            // Position smooth follow normale
            Vector3 smoothFollow = Vector3.Lerp(transform.position, originalTarget, Time.deltaTime * dampSpeed);
            // The shake is added after the lerp, so it feeds into next frame's start position
            // rather than only being drawn.
            transform.position = smoothFollow + shakeOffset;
        }

        // Without a player the shield removes itself. The return also keeps the after-image call
        // below from dereferencing a null player.
        if (player == null) {
            Destroy(gameObject);
            return;
        }

        // Only dash shields leave after-images, and only during their first 0.2 seconds.
        if (!isParry && timeAlive < 0.2f) { player.afterImages.CreateAfterImages(); }
        timeAlive += Time.deltaTime;
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // VISUAL EFFECTS
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Flips shield sprite based on player facing direction.
    /// </summary>
    private void Flip() {
        if (player != null) {
            Vector3 flipScale = transform.localScale;
            // offsetX is rewritten every frame so that its sign follows facing. Only its magnitude
            // from the inspector is kept.
            if (player.isFacingRight) { offsetX = Mathf.Abs(offsetX); flipScale.x = Mathf.Abs(flipScale.x);  } 
            else if (!player.isFacingRight) { offsetX = -Mathf.Abs(offsetX); flipScale.x = -Mathf.Abs(flipScale.x); }
            // Only the sign of scale x follows facing, so the 2.5 scale from ScaleImpact stays
            // uniform until ResetScale.
            transform.localScale = flipScale;
        }
    }

    /// <summary>
    /// Gradually fades shield sprite transparency over time.
    /// </summary>
    private void FadeOut() {
        // Each frame removes a share of the remaining alpha proportional to 3 × deltaTime. This
        // makes the fade exponential, and it approaches zero rather than ever reaching it.
        sprite.color = Color.Lerp(sprite.color, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0), 3f * Time.deltaTime);
    }

    /// <summary>
    /// Scales shield up on successful hit, then resets and destroys after delay.
    /// </summary>
    private void ScaleImpact() {
        transform.localScale = Vector3.one * 2.5f;
        // Alpha is restored to full so that the impact shows even if FadeOut had already started.
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
        // ResetScale is invoked by name, so renaming that method silently stops the reset and the
        // delayed destroy.
        Invoke("ResetScale", 0.2f);
    }

    private void ResetScale() {
        transform.localScale = Vector3.one;
        // This may shorten the 1.5 s lifetime set in Dash, but it never extends it.
        Destroy(gameObject, 1f);
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // ONENABLE
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Resets shield position when re-enabled.
    /// </summary>
    private void OnEnable() {
        // On first enable, player is still null because Init has not yet run, so this only applies
        // when the object is re-enabled.
        if (player != null) {
            Vector3 playerPos = player.transform.position;
            Vector2 startPos = new Vector2(playerPos.x + offsetX, playerPos.y + offsetY);
            transform.position = playerPos;
        }
    }
}
