using Unity.Cinemachine;
using UnityEngine;

/// <summary>
/// Controls turret shooting, targeting, and recoil mechanics.
/// Rotates towards enemies or returns to origin rotation when idle.
/// </summary>
public class TurretController : MonoBehaviour {
    // ═══════════════════════════════════════════════════════════════════════════
    // REFERENCES
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("References")] public Transform turretHead;
    public CinemachineImpulseSource impulse;
    public GameObject turretDie;
    private Transform temporaryObjectsParent;
    private GameController game;

    // ═══════════════════════════════════════════════════════════════════════════
    // SOUND REFERENCES & SETTINGS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Sound References & Settings")]
    public SoundEffects shoot;
    public float shootVolume;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // PARTICLE REFERENCES
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Particle References")] public GameObject bulletCase;
    public GameObject muzzleFlash;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // BULLET SETTINGS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Bullet")] public GameObject bulletType;
    public Transform bulletPos;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // TURRET SETTINGS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Turret")]
    public float turretRadius;
    public float rotateSpeed;
    [HideInInspector] public Transform currentTarget;
    [HideInInspector] public Vector3 turretHeadOriginPos;
    [HideInInspector] public Quaternion turretHeadOriginRot;
    public float shootCooldown;
    public float muzzleOffsetX;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // SHOOTING
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Shoot")] public int bulletsPerShot = 1;
    [HideInInspector] public float shootCooldownCount;
    [HideInInspector] public bool hasShotCheck;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // RECOIL
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Recoil")] public float recoilSpeed;
    public float recoilForce;
    [HideInInspector] public Vector3 recoilOffset;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // SCREEN SHAKE
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Screen Shake")] public float shakeIntensity;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // SIZE
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Size")] public float muzzleSize;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // REFRESH
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Refresh")]
    private static EnemyController[] cachedEnemies = new EnemyController[0];
    private static BossController[] cachedBosses = new BossController[0];
    private static float nextRefreshTime;
    private static float targetRefreshRate = 1f;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // INITIALIZATION
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Initializes turret on instantiation.
    /// </summary>
    void Start() {
        Init();
    }
    
    /// <summary>
    /// Sets up turret timer, origin rotation, and temporary objects parent reference.
    /// </summary>
    public virtual void Init() {
        // Every turret lives for a fixed 10 seconds. OnDestroy then spawns the death effect.
        Destroy(gameObject, 10);
        impulse.GenerateImpulse();
        game = FindFirstObjectByType<GameController>();
        
        if (game != null) {
            game.Rumble(0.1f, 0.2f, 0.1f);
        }
        
        // The first shot comes sooner. GetInput drains the cooldown at twice deltaTime, so the
        // first shot arrives after shootCooldown/4 seconds and later shots every shootCooldown/2
        // seconds.
        shootCooldownCount = shootCooldown/2;
        
        if (turretHead != null) {
            turretHeadOriginPos = turretHead.localPosition;
            // The world rotation is stored, so Aim returns the head to its spawn-time world angle
            // even if the turret's parent later rotates.
            turretHeadOriginRot = turretHead.rotation;
        }
        
        GameObject temporaryObjectsContainer = GameObject.Find("TemporaryObjects");
        // When the container is absent, temporaryObjectsParent stays null and Shoot returns early
        // on every frame, so the turret never fires.
        if (temporaryObjectsContainer != null) {
            temporaryObjectsParent = temporaryObjectsContainer.transform;
        }
    }
    
    /// <summary>
    /// Handles targeting, aiming, shooting, and recoil each frame.
    /// </summary>
    void Update() {
        // The order matters: the target is chosen before aiming, cooldown is checked before Shoot
        // reads hasShotCheck, and Recoil reads the same flag this frame.
        FindTarget();
        Aim();
        GetInput();
        Shoot();
        Recoil();
    }
    
    /// <summary>
    /// Applies recoil offset during LateUpdate to ensure it executes after PlayerController.
    /// </summary>
    private void LateUpdate() {
        ApplyRecoil();
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // TARGETING SYSTEM (WITH REFRESH SYSTEM LIKE TRAINHANDLER)
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Finds nearest enemy or boss within turret radius and sets as current target.
    /// </summary>
    public virtual void FindTarget() {
        // The target is cleared every frame, so a target that leaves the radius or is destroyed is
        // dropped right away.
        currentTarget = null;
        
        // Refresh target cache only every targetRefreshRate seconds (like TrainHandler)
        if (Time.time >= nextRefreshTime) {
            // The caches are static and shared by all turrets, so only the first turret to pass
            // nextRefreshTime rescans the scene each second. Enemies spawned after a scan stay
            // untargetable until the next one.
            cachedEnemies = FindObjectsByType<EnemyController>(FindObjectsSortMode.None);
            cachedBosses = FindObjectsByType<BossController>(FindObjectsSortMode.None);
            nextRefreshTime = Time.time + targetRefreshRate;
        }
        
        // Distance calculations - use squared distance
        float closestSqrDist = turretRadius * turretRadius;
        Vector2 turretPos = transform.position;
        
        // Check cached enemies
        for (int i = 0; i < cachedEnemies.Length; i++) {
            EnemyController enemy = cachedEnemies[i];
            
            // Null check in case enemy was destroyed since cache refresh
            if (enemy == null) {
                continue;
            }
            
            float sqrDist = ((Vector2)enemy.transform.position - turretPos).sqrMagnitude;
            if (sqrDist < closestSqrDist) {
                closestSqrDist = sqrDist;
                currentTarget = enemy.transform;
            }
        }

        // Check cached bosses
        for (int i = 0; i < cachedBosses.Length; i++) {
            BossController boss = cachedBosses[i];
            
            // Null check in case boss was destroyed since cache refresh
            if (boss == null) {
                continue;
            }
            
            float sqrDist = ((Vector2)boss.transform.position - turretPos).sqrMagnitude;
            if (sqrDist < closestSqrDist) {
                closestSqrDist = sqrDist;
                currentTarget = boss.transform;
            }
        }
    }
    
    /// <summary>
    /// Smoothly rotates turret head towards target or returns to origin if no target.
    /// </summary>
    public virtual void Aim() {
        if (turretHead == null) {
            return;
        }
        
        if (currentTarget != null) {
            Vector2 directionToEnemy = (currentTarget.position - turretHead.position).normalized;
            float angle = Mathf.Atan2(directionToEnemy.y, directionToEnemy.x) * Mathf.Rad2Deg;
            Quaternion targetRot = Quaternion.Euler(0f, 0f, angle);
            // The turn rate is rotateSpeed × deltaTime per frame, as a Lerp fraction. Values of 1
            // or more per frame snap straight to the angle.
            turretHead.rotation = Quaternion.Lerp(turretHead.rotation, targetRot, rotateSpeed * Time.deltaTime);
        } else {
            turretHead.rotation = Quaternion.Lerp(turretHead.rotation, this.turretHeadOriginRot, rotateSpeed * Time.deltaTime);
        }
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // SHOOTING
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Manages shooting cooldown and sets shoot flag when ready with a target.
    /// </summary>
    public virtual void GetInput() {
        shootCooldownCount -= 2.0f * Time.deltaTime;
        
        // Firing needs a current target. Without one, the cooldown keeps counting below zero, so
        // the turret fires on the first frame a target appears.
        if (currentTarget != null && shootCooldownCount < 0) {
            hasShotCheck = true;
            shootCooldownCount = shootCooldown;
        } else {
            hasShotCheck = false;
        }
    }
    
    /// <summary>
    /// Instantiates bullet(s), bullet case, and muzzle flash effects.
    /// Uses dedicated TemporaryObjects container for clean hierarchy.
    /// Supports multiple bullets per shot.
    /// </summary>
    public virtual void Shoot() {
        if (!hasShotCheck) {
            return;
        }
        
        if (temporaryObjectsParent == null || bulletPos == null) {
            return;
        }
        
        Vector3 pos = new Vector3(turretHead.position.x, turretHead.position.y);
        
        // Shoot multiple bullets if bulletsPerShot > 1
        for (int i = 0; i < bulletsPerShot; i++) {
            // Add small random spread for multiple bullets
            Vector3 eulerAngles = turretHead.eulerAngles;
            // Each bullet gets its own ±4° spread around the head's angle, including when
            // bulletsPerShot is 1.
            float randomZ = Random.Range(eulerAngles.z - 4f, eulerAngles.z + 4f);
            Quaternion bulletRotation = Quaternion.Euler(eulerAngles.x, eulerAngles.y, randomZ);
            
            Instantiate(bulletType, bulletPos.position, bulletRotation, temporaryObjectsParent);
        }
        
        Instantiate(bulletCase, pos, Quaternion.identity, temporaryObjectsParent);
        
        GameObject muzzle = Instantiate(muzzleFlash, bulletPos.position, turretHead.rotation, temporaryObjectsParent);
        muzzle.transform.localScale = Vector3.one * muzzleSize;
        
        if(shoot != null) {
            shoot.PlaySoundOneShot(shootVolume, true);
        }

        if (game != null) {
            game.Rumble(0.005f, 0.01f, 0.035f);
        }
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // RECOIL MECHANICS
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Updates recoil offset based on shooting state.
    /// Applies backward recoil and screen shake on shoot, snaps back when idle.
    /// </summary>
    public virtual void Recoil() {
        if (game == null) {
            return;
        }
        
        // Recoil is frozen during hit stop and while the game is paused, so the offset is held
        // until play resumes.
        if (!game.hitStopWaitCheck && Time.timeScale != 0) {
            if (hasShotCheck) {
                Vector3 recoilDirection = -turretHead.right;
                // The shot frame eases toward recoilForce using fixedDeltaTime, while the return
                // eases with deltaTime. The two rates differ whenever the frame time differs from
                // the physics step.
                recoilOffset = Vector3.Lerp(recoilOffset, recoilDirection * recoilForce, recoilSpeed * Time.fixedDeltaTime);
                
                if (impulse != null) {
                    // DefaultVelocity is set before the impulse is generated, so each shot's shake
                    // follows its own direction.
                    impulse.DefaultVelocity = new Vector2(-turretHead.right.x / 2, -turretHead.right.y / 2);
                    impulse.GenerateImpulseWithForce(shakeIntensity);
                }
            } else if (!hasShotCheck) {
                recoilOffset = Vector3.Lerp(recoilOffset, Vector3.zero, recoilSpeed * Time.deltaTime);
            }
        }
    }
    
    /// <summary>
    /// Applies recoil offset to turretHead position, capped at small maximum.
    /// Called in LateUpdate so it executes after PlayerController's root transform updates.
    /// </summary>
    private void ApplyRecoil() {
        if (turretHead == null) {
            return;
        }
        
        // recoilOffset is scaled by fixedDeltaTime here. For example, an offset of 5 at a 0.02
        // step moves the head by 0.1 before the cap is applied.
        Vector3 targetPos = turretHeadOriginPos + recoilOffset * Time.fixedDeltaTime;
        
        // Cap recoil distance at maximum 10% of recoilForce (small recoil)
        float maxRecoilDistance = recoilForce * 0.1f;
        // The clamp keeps the head within 10% of recoilForce of its origin. For example, a force
        // of 3 allows at most 0.3 of displacement.
        Vector3 recoilPos = turretHeadOriginPos + Vector3.ClampMagnitude(targetPos - turretHeadOriginPos, maxRecoilDistance);
        turretHead.localPosition = recoilPos;
    }
    
    // ═══════════════════════════════════════════════════════════════════════════
    // LIFECYCLE CALLBACKS
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Triggers impulse and spawns death VFX to TemporaryObjects container when turret is destroyed.
    /// </summary>
    private void OnDestroy() {
        if (!gameObject.scene.isLoaded) return;
        // This runs at the 10-second expiry, but not when the scene unloads.
        impulse.GenerateImpulse();
        if (turretDie != null && temporaryObjectsParent != null) {
            Instantiate(turretDie, transform.position, Quaternion.identity, temporaryObjectsParent);
        }
    }
    
    /// <summary>
    /// Draws turret targeting radius in editor gizmos.
    /// </summary>
    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, turretRadius);
    }
}
