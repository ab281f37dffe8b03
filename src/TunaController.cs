/*
 * Runs a boss enemy's AI, movement, animation state and death sequence on top of BossController.
 * Update works in a fixed order each frame: it probes the ground, probes the walls, checks for
 * being stuck, lets the AI write targetMoveX and jumpBuffer, lets StateTransitions use that buffer
 * to jump, and then shapes gravity. FixedUpdate turns moveX into a horizontal force and records
 * position for stuck detection. The decision methods talk through shared timers and flags
 * (jumpBuffer, jumpCooldownTimer, cornerStuckTimer, positionStuckTimer, shouldDoubleJump,
 * isCrossingOver), not through calls, so a step later in the frame can override an earlier one.
 * Weapons in guns are cycled on a timer, when idle, when turning and when hit; on death a
 * coroutine throws the body off screen and destroys it.
 */
using System.Collections;
using UnityEngine;

public class TunaController : BossController
{
    [Header("States")]
    public state currentState;
    /// <summary>
    /// When true, the death sequence leaves the music volume alone.
    /// </summary>
    public bool isWave;

    [Header("AI Behavior")]
    public float aggroRange = 20f;
    public float preferredDistance = 5f;
    public float reactionTime = 0.1f;
    public float jumpCooldown = 0.8f; // Shorter jump cooldown
    /// <summary>
    /// Rolled again every grounded frame in HandleJumping, so the last roll before leaving the
    /// ground decides whether a second jump is queued.
    /// </summary>
    public float doubleJumpChance = 0.3f;
    /// <summary>
    /// Applied only after a cross-over jump has already triggered, which itself has a 60% roll.
    /// </summary>
    public float crossOverChance = 0.7f;
    public float weaponSwapInterval = 4f;

    [Header("References")]
    public Rigidbody2D rb;
    public TunaSprites sprites;
    public AfterImageController afterImages;
    /// <summary>
    /// Found by type in Init; only DeathCoroutine uses it.
    /// </summary>
    MusicController music;

    [Header("Particle References")]
    public GameObject whiteScreen;
    public GameObject explosionPar;

    [Header("Weapons")]
    public GunController[] guns;
    /// <summary>
    /// Index of the one gun kept active; SwapWeapon advances it and wraps to 0.
    /// </summary>
    public int currentGunIndex;

    [Header("Sound Reference")]
    public SoundEffects jump;
    public SoundEffects land;
    public SoundEffects hurt;
    public SoundEffects walk;
    public SoundEffects turn;
    public SoundEffects djump;
    public SoundEffects explosion;
    public SoundEffects taunt;

    [Header("Particle References")]
    public GameObject landPar;
    public GameObject doubleJumpPar;

    [Header("Movement")]
    public float walkSpeed;
    public float jumpSpeed;
    public float jumpBufferSpeed;
    public float accelRate;

    [Header("Checks")]
    public bool isFacingRight = true;

    [Header("Movement Input")]
    public float moveX;
    float moveSpeed;
    float targetMoveX;

    [Header("Gravity")]
    public float baseGravity;
    public float jumpReleaseGravity;
    public float gravityAdd;
    public float termVel;

    [Header("Timers")]
    float coyoteTimer;
    public float coyoteTime;
    /// <summary>
    /// Set to 1 to request a jump and decays at 24 per second, so a request lasts about 0.042 s
    /// unless StateTransitions uses it first.
    /// </summary>
    float jumpBuffer;
    float jumpRelease;
    /// <summary>
    /// Counts down; the AI starts a new jump only once it is at or below zero, and each jump branch
    /// refills it with a multiple of jumpCooldown.
    /// </summary>
    float jumpCooldownTimer;
    float decisionTimer;
    float lastJumpTime;
    float crossOverTimer;
    /// <summary>
    /// Grows while in idle or walk state and is cleared by any other state, by Jump and by landing,
    /// so it measures time spent on the ground.
    /// </summary>
    float idleWalkTimer;
    float wallStuckTimer; // Track when stuck against walls
    float cornerStuckTimer; // Track corner trapping
    /// <summary>
    /// Cooldown between forced corner escapes, refilled with cornerEscapeForceTimer.
    /// </summary>
    float forceEscapeTimer; // Force escape from stuck positions
    float weaponSwapTimer;

    // State flags
    public bool turnCheck;
    public bool landCheck;

    public bool hasJumped;
    public bool hasDoubleJumped;
    public bool groundCheck;
    public bool shouldDoubleJump;

    // Cross-over behavior
    public bool isCrossingOver;
    /// <summary>
    /// True for 0.1 s of real time after each jump, so the upward launch is not read as a landing.
    /// </summary>
    bool ignoreGroundCheck;
    bool justLanded;
    /// <summary>
    /// Holds justLanded true for 0.03 s after touchdown.
    /// </summary>
    float justLandedTimer;
    bool wasGroundedLastFrame;
    float playerHeightDiff;

    // AI decision making
    float playerDistance;
    float playerMoveSpeed;
    Vector3 crossOverTarget;

    // Special behaviors
    bool forceDecision;
    /// <summary>
    /// Latch so the death effects in StateTransitions run only once.
    /// </summary>
    bool shouldDie;
    /// <summary>
    /// Set 3 s after death; it mutes the land and turn sounds and keeps the stretched double-jump
    /// look.
    /// </summary>
    [HideInInspector] public bool fleeCheck;
    /// <summary>
    /// Ensures the taunt in GoIdle plays only once for each instance.
    /// </summary>
    bool hasTaunted;

    public LayerMask wallLayer;
    public bool leftWallBlocked;
    public bool rightWallBlocked;
    [Header("Corner/Wall Detection")]
    public float wallCheckDistance = 0.5f;
    public float cornerCheckDistance = 0.3f;
    public bool isInCorner;
    public float stuckTimeThreshold = 1.5f; // How long before considering "stuck"
    public float wallStuckThreshold = 0.8f;
    public float cornerStuckThreshold = 0.5f;

    Vector2 lastPosition;
    float positionStuckTimer;
    public float minMovementThreshold = 0.1f; // Minimum movement to not be "stuck"

    [Header("Escape Behavior")]
    public float cornerEscapeJumpChance = 0.8f;
    public float wallEscapeJumpChance = 0.6f;
    public float cornerEscapeForceTimer = 1f;
    public float cornerEscapeJumpMultiplier = 1.2f;
    public float cornerEscapeDoubleJumpChance = 0.9f;

    [Header("Ground Check")]
    public LayerMask groundLayer;
    public float castDistance;
    /// <summary>
    /// The running scale tween, kept so a new tween can stop the old one.
    /// </summary>
    Coroutine scaleTweenCoroutine;

    protected override void Start()
    {
        base.Start();
        Init();
        lastPosition = transform.position;
    }

    protected override void Update()
    {
        base.Update();

        // With no player the boss stands still and skips all AI, physics shaping and timers;
        // GoIdle runs again every frame for as long as this lasts.
        if (player == null)
        {
            GoIdle();
            return;
        }

        // The ground and wall probes come first because the AI reads groundCheck and the wall
        // flags from this frame, and StateTransitions follows AIUpdate so a jump requested this
        // frame starts this frame.
        GroundCheck();
        CheckWalls(); // Constant wall checking
        CheckIfStuck(); // Check if character is stuck
        AIUpdate();
        StateTransitions();
        Fall();

        // Timers
        jumpBuffer -= Time.deltaTime * 24f;
        jumpRelease -= Time.deltaTime * 30f;
        jumpCooldownTimer -= Time.deltaTime;
        decisionTimer -= Time.deltaTime;
        crossOverTimer -= Time.deltaTime;
        wallStuckTimer -= Time.deltaTime;
        cornerStuckTimer -= Time.deltaTime;
        forceEscapeTimer -= Time.deltaTime;
        // Counts up rather than down; it is compared with weaponSwapInterval below and reset by
        // every SwapWeapon call, whatever caused the swap.
        weaponSwapTimer += Time.deltaTime;

        if (justLandedTimer > 0f)
        {
            justLandedTimer -= Time.deltaTime;
            if (justLandedTimer <= 0f)
            {
                justLanded = false;
            }
        }

        // Idle detection for weapon swapping
        if (currentState == state.idle || currentState == state.walk)
        {
            idleWalkTimer += Time.deltaTime;
        }
        else
        {
            idleWalkTimer = 0f;
        }

        // Only swap weapons when grounded
        if (weaponSwapTimer >= weaponSwapInterval && groundCheck && !deathCheck)
        {
            SwapWeapon();
            weaponSwapTimer = 0f;
        }
    }

    /// <summary>
    /// Movement force and stuck tracking run at physics rate and stop once deathCheck is set,
    /// leaving DeathCoroutine free to set the velocity directly.
    /// </summary>
    void FixedUpdate()
    {
        if (!deathCheck)
        {
            Move();
            UpdatePositionTracking();
        }
    }

    /// <summary>
    /// positionStuckTimer grows only while the boss is grounded, has horizontal speed under 0.1 and
    /// moved less than minMovementThreshold since the last physics step; otherwise it decays at
    /// twice that rate and never goes below 0. With a 0.02 s step, the default 1.5 s threshold
    /// needs 75 still steps in a row.
    /// </summary>
    void UpdatePositionTracking()
    {
        // Track position changes for stuck detection
        float distance = Vector2.Distance(transform.position, lastPosition);
        if (distance < minMovementThreshold && groundCheck && Mathf.Abs(rb.linearVelocity.x) < 0.1f)
        {
            positionStuckTimer += Time.fixedDeltaTime;
        }
        else
        {
            positionStuckTimer = Mathf.Max(0f, positionStuckTimer - Time.fixedDeltaTime * 2f);
        }
        lastPosition = transform.position;
    }

    void Init()
    {
        // moveSpeed starts at walkSpeed; MakeDecision later scales it (0.8x, 1.1x) and
        // HandleJumping resets it on the ground.
        moveSpeed = walkSpeed;
        decisionTimer = 0.3f; // Super reduced
        weaponSwapTimer = 0f;
        music = FindFirstObjectByType<MusicController>();
        forceDecision = false;
        wallStuckTimer = 0f;
        cornerStuckTimer = 0f;
        forceEscapeTimer = 0f;
        djump.sound.enabled = false;
        walk.sound.enabled = false;

        // Setup weapons
        if (guns != null && guns.Length > 0)
        {
            for (int i = 0; i < guns.Length; i++)
            {
                if (guns[i] != null)
                {
                    guns[i].tunaWield = true;
                    guns[i].gameObject.SetActive(false);
                }
            }
            currentGunIndex = 0;
            guns[currentGunIndex].gameObject.SetActive(true);
        }

        // Disable sound implicitly at the beginning
        if (walk != null)
        {
            walk.sound.enabled = false;
        }
        if (djump != null)
        {
            djump.sound.enabled = false;
        }
    }

    /// <summary>
    /// Called every frame while there is no player, so it clears movement and AI flags and restarts
    /// the scale tween each time; idle is set only once the boss is grounded.
    /// </summary>
    void GoIdle()
    {
        moveX = 0;
        targetMoveX = 0;

        if (groundCheck && currentState != state.idle)
        {
            ChangeState(state.idle);
        }

        isCrossingOver = false;
        forceDecision = false;
        djump.sound.enabled = false;
        walk.sound.enabled = false;
        StartScaleTween(Vector3.one, 0.1f);

        // Play one time thing after killing player
        if (!hasTaunted)
        {
            taunt.PlaySound(0.18f, false);
            hasTaunted = true;
        }
    }

    /// <summary>
    /// Gathers distance and height difference to the player, handles idle weapon swaps and stuck
    /// escapes, and then either steers toward the cross-over target or runs decide, execute, wall
    /// avoidance, facing and jump logic in that order. Each later step may overwrite targetMoveX or
    /// jumpBuffer from an earlier one, and only the final targetMoveX reaches moveX.
    /// </summary>
    void AIUpdate()
    {
        if (player == null) return;

        // Calculate player information
        playerDistance = Vector2.Distance(transform.position, player.transform.position);
        playerHeightDiff = player.transform.position.y - transform.position.y;
        playerMoveSpeed = Mathf.Abs(player.rb.linearVelocity.x) + Mathf.Abs(player.rb.linearVelocity.y);

        // Swap weapons when doing nothing
        if (idleWalkTimer > 1.5f && groundCheck && !isCrossingOver)
        {
            forceDecision = true;
            SwapWeapon();
            idleWalkTimer = 0f;
        }
        // Emergency escape for corners
        if (cornerStuckTimer > cornerStuckThreshold || positionStuckTimer > stuckTimeThreshold)
        {
            if (groundCheck) // Only when grounded
            {
                ForceEscapeFromCorner();
                cornerStuckTimer = 0f;
                positionStuckTimer = 0f;
            }
        }

        if (isCrossingOver)
        {
            HandleCrossOver();
        }
        else
        {
            // Super fast decision making
            if (decisionTimer <= 0f || forceDecision)
            {
                MakeDecision();
                decisionTimer = 0.2f; // Consistent fast reactions
                forceDecision = false;
            }

            ExecuteDecision();
            HandleWallAvoidance(); // Additional wall avoidance
            FacePlayer();
            HandleJumping();
        }

        // Update moveX for movement
        moveX = targetMoveX;
    }

    /// <summary>
    /// Casts one ray left and one right from the collider's side edges at mid-height, each
    /// wallCheckDistance long on wallLayer. isInCorner compares the walls with the intended
    /// direction targetMoveX, while the wall timer uses moveX, which still holds last frame's value
    /// because AIUpdate runs after this method.
    /// </summary>
    void CheckWalls()
    {
        // More robust wall detection using actual collider bounds
        Vector2 leftSide = new Vector2(collider.bounds.center.x - collider.bounds.extents.x, collider.bounds.center.y);
        Vector2 rightSide = new Vector2(collider.bounds.center.x + collider.bounds.extents.x, collider.bounds.center.y);

        RaycastHit2D leftHit = Physics2D.Raycast(leftSide, Vector2.left, wallCheckDistance, wallLayer);
        RaycastHit2D rightHit = Physics2D.Raycast(rightSide, Vector2.right, wallCheckDistance, wallLayer);

        leftWallBlocked = leftHit.collider != null;
        rightWallBlocked = rightHit.collider != null;

        // Detect being crammed in a corner
        isInCorner = (leftWallBlocked && targetMoveX < 0) || (rightWallBlocked && targetMoveX > 0);

        // Track corner stuck time
        if (isInCorner && groundCheck)
        {
            cornerStuckTimer += Time.deltaTime;
        }
        else
        {
            // Stuck timers decay twice as fast as they grow, so short contacts with a wall do not
            // add up across frames.
            cornerStuckTimer = Mathf.Max(0f, cornerStuckTimer - Time.deltaTime * 2f);
        }

        // Track wall stuck time
        if ((leftWallBlocked && moveX < 0) || (rightWallBlocked && moveX > 0))
        {
            wallStuckTimer += Time.deltaTime;
        }
        else
        {
            wallStuckTimer = Mathf.Max(0f, wallStuckTimer - Time.deltaTime * 2f);
        }
    }

    /// <summary>
    /// After pushing into a wall for wallStuckThreshold seconds while grounded and off cooldown,
    /// each frame rolls wallEscapeJumpChance; jumpCooldownTimer is not changed, so a failed roll is
    /// simply tried again next frame.
    /// </summary>
    void CheckIfStuck()
    {
        // Check if stuck long enough to force escape
        if (wallStuckTimer > wallStuckThreshold && groundCheck && jumpCooldownTimer <= 0f)
        {
            if (UnityEngine.Random.value < wallEscapeJumpChance)
            {
                jumpBuffer = 1f;
                wallStuckTimer = 0f; // Reset after forced jump

                // Change direction after escape jump
                if (leftWallBlocked && targetMoveX < 0)
                {
                    targetMoveX = 1f; // Turn around
                }
                else if (rightWallBlocked && targetMoveX > 0)
                {
                    targetMoveX = -1f; // Turn around
                }
            }
        }
    }

    /// <summary>
    /// Runs after ExecuteDecision, so any choice to move into a blocked side is flipped before
    /// moveX is set; while the cooldown is ready, each frame against the wall has a 40% chance to
    /// queue a jump.
    /// </summary>
    void HandleWallAvoidance()
    {
        // Immediately change direction if wall blocks movement
        if (leftWallBlocked && targetMoveX < 0)
        {
            targetMoveX = 1f; // Change to move right instead

            // Try to escape with a jump if grounded
            if (groundCheck && jumpCooldownTimer <= 0f && UnityEngine.Random.value < 0.4f)
            {
                jumpBuffer = 1f;
            }
        }
        else if (rightWallBlocked && targetMoveX > 0)
        {
            targetMoveX = -1f; // Change to move left instead

            // Try to escape with a jump if grounded
            if (groundCheck && jumpCooldownTimer <= 0f && UnityEngine.Random.value < 0.4f)
            {
                jumpBuffer = 1f;
            }
        }
    }

    /// <summary>
    /// Queues a jump, rolls the double jump with cornerEscapeDoubleJumpChance and sends the boss
    /// away from the blocked wall (the left wall is checked first). A random direction is used when
    /// neither side is blocked, as when only positionStuckTimer triggered the escape.
    /// </summary>
    void ForceEscapeFromCorner()
    {
        // Only force escape if we haven't done it recently
        if (forceEscapeTimer > 0f)
            return;
        forceEscapeTimer = cornerEscapeForceTimer;

        // Force jump
        jumpBuffer = 1f;
        shouldDoubleJump = UnityEngine.Random.value < cornerEscapeDoubleJumpChance;

        // Change direction - move away from stuck position
        if (leftWallBlocked)
        {
            targetMoveX = 1f; // Move right
        }
        else if (rightWallBlocked)
        {
            targetMoveX = -1f; // Move left
        }
        else
        {
            // Random direction if not against a specific wall
            targetMoveX = UnityEngine.Random.Range(0, 2) == 0 ? -1f : 1f;
        }

        // Add some urgency to the escape
        if (Random.value < 0.7f)
        {
            jumpSpeed *= cornerEscapeJumpMultiplier; // Higher jump for escape
            // Reset jump speed after a moment
            StartCoroutine(ResetJumpSpeed(0.5f));
        }
    }

    /// <summary>
    /// Undoes the multiplier applied in ForceEscapeFromCorner after the given delay in scaled time.
    /// </summary>
    IEnumerator ResetJumpSpeed(float delay)
    {
        yield return new WaitForSeconds(delay);
        jumpSpeed /= cornerEscapeJumpMultiplier;
    }

    /// <summary>
    /// Cycles round-robin through guns and does nothing with fewer than two. A null slot still
    /// takes up an index, so with three guns and index 2 the next index is 0.
    /// </summary>
    void SwapWeapon()
    {
        if (guns == null || guns.Length <= 1)
            return;

        // Disable current weapon
        if (guns[currentGunIndex] != null)
        {
            guns[currentGunIndex].gameObject.SetActive(false);
        }

        // Move to next weapon
        currentGunIndex++;
        if (currentGunIndex >= guns.Length)
        {
            currentGunIndex = 0;
        }

        // Enable new weapon
        if (guns[currentGunIndex] != null)
        {
            guns[currentGunIndex].gameObject.SetActive(true);
        }

        weaponSwapTimer = 0f;
    }

    /// <summary>
    /// Beyond aggroRange it returns without touching targetMoveX, so the boss keeps its last
    /// heading. Otherwise it heads toward the player unless a wall blocks that side, and picks
    /// speed and direction from three distance bands around preferredDistance.
    /// </summary>
    void MakeDecision()
    {
        // SUPER SIMPLE: Just follow and jump more
        if (playerDistance > aggroRange)
            return;

        float playerDirection = Mathf.Sign(player.transform.position.x - transform.position.x);
        if (Mathf.Abs(playerDirection) < 0.1f)
        {
            playerDirection = isFacingRight ? 1f : -1f;
        }

        // Avoid walls - if wall is in the direction we want to move, don't go that way
        if (leftWallBlocked && playerDirection < 0)
        {
            playerDirection = 1f; // Go right instead
        }
        else if (rightWallBlocked && playerDirection > 0)
        {
            playerDirection = -1f; // Go left instead
        }

        // Simple distance-based movement
        bool shouldAdvance = playerDistance < 3f && UnityEngine.Random.value < 0.4f;

        // With the default preferredDistance of 5 the bands are: farther than 7 means chase,
        // closer than 3 means back off or advance, and anything from 3 to 7 means follow at
        // reduced speed.
        if (playerDistance > preferredDistance + 2f)
        {
            // Too far - chase aggressively
            targetMoveX = playerDirection;
            moveSpeed = walkSpeed;
        }
        else if (playerDistance < preferredDistance - 2f)
        {
            // Too close - either back off or surprise advance
            if (shouldAdvance)
            {
                targetMoveX = playerDirection;
                moveSpeed = walkSpeed * 1.1f;
            }
            else
            {
                // A magnitude of 1.5 makes Move aim for 1.5 times moveSpeed, so backing off is
                // faster than chasing.
                targetMoveX = -playerDirection * 1.5f;
                moveSpeed = walkSpeed;
            }

            // Jump when too close sometimes
            if (playerDistance < 2.5f && groundCheck && UnityEngine.Random.value > 0.3f)
            {
                jumpBuffer = 1f;
            }
        }
        else
        {
            // Good distance - maintain and chase
            float speedMultiplier = 0.7f;
            // When nearly stopped or idle longer than 0.5 s, the follow speed is rerolled between
            // 0.8 and 1.2; otherwise it is 0.7. Together with moveSpeed at 0.8 times walkSpeed,
            // the usual follow speed is 0.56 times walkSpeed.
            if (Mathf.Abs(targetMoveX) < 0.1f || idleWalkTimer > 0.5f)
            {
                speedMultiplier = UnityEngine.Random.Range(0.8f, 1.2f);
                targetMoveX = playerDirection * speedMultiplier;
            }
            else
            {
                targetMoveX = playerDirection * speedMultiplier;
            }
            moveSpeed = walkSpeed * 0.8f;
        }

        // Don't stop moving
        if (Mathf.Abs(targetMoveX) < 0.1f)
        {
            targetMoveX = playerDirection != 0 ? playerDirection : (isFacingRight ? 1f : -1f);
        }
    }

    /// <summary>
    /// While grounded and off cooldown, tries jump reasons in priority order, and only the first
    /// branch whose condition holds runs; each roll is made again every frame, so low chances still
    /// fire often at 60+ frames per second. Each jump also sets its own cooldown and records
    /// lastJumpTime.
    /// </summary>
    void ExecuteDecision()
    {
        // EXTREMELY frequent and varied jumping
        if (groundCheck && jumpCooldownTimer <= 0f)
        {
            float playerDirection = Mathf.Sign(player.transform.position.x - transform.position.x);

            // Cross-over jump (most important)
            if (playerHeightDiff > 2f && UnityEngine.Random.value > 0.4f)
            {
                jumpBuffer = 1f;
                jumpCooldownTimer = jumpCooldown * 1.2f;
                lastJumpTime = Time.time;

                if (UnityEngine.Random.value < crossOverChance)
                {
                    shouldDoubleJump = true;
                    isCrossingOver = true;
                    crossOverTarget = player.transform.position + new Vector3(playerDirection * 4f, 2f, 0f);
                    crossOverTimer = 1.5f;
                }
            }
            // Close range hop
            else if (playerDistance < 3f && UnityEngine.Random.value > 0.6f)
            {
                jumpBuffer = 1f;
                jumpCooldownTimer = jumpCooldown * 0.8f;
                lastJumpTime = Time.time;
                targetMoveX = -playerDirection * 0.5f;
            }
            // Regular hop
            else if (Time.time - lastJumpTime > 2f && UnityEngine.Random.value > 0.8f)
            {
                jumpBuffer = 1f;
                jumpCooldownTimer = jumpCooldown;
                lastJumpTime = Time.time;
            }
            // Idle jump
            else if (idleWalkTimer > 1.2f && UnityEngine.Random.value > 0.5f)
            {
                jumpBuffer = 1f;
                jumpCooldownTimer = jumpCooldown * 0.9f;
                lastJumpTime = Time.time;
                idleWalkTimer = 0f;
            }
            // Corner escape jump
            else if (cornerStuckTimer > 0.3f || positionStuckTimer > 0.5f)
            {
                if (UnityEngine.Random.value > 0.3f)
                {
                    jumpBuffer = 1f;
                    jumpCooldownTimer = jumpCooldown * 0.7f;
                    lastJumpTime = Time.time;
                    shouldDoubleJump = UnityEngine.Random.value < 0.7f;

                    // Force change direction when jumping in corner
                    if (leftWallBlocked)
                    {
                        targetMoveX = 1f;
                    }
                    else if (rightWallBlocked)
                    {
                        targetMoveX = -1f;
                    }
                }
            }
        }

        // Extra: Jump when close to player regardless of height
        if (playerDistance < 2f && groundCheck && jumpCooldownTimer <= 0f && UnityEngine.Random.value > 0.7f)
        {
            jumpBuffer = 1f;
            jumpCooldownTimer = jumpCooldown * 0.7f;
            lastJumpTime = Time.time;

            // Small bounce away
            float playerDirection = Mathf.Sign(player.transform.position.x - transform.position.x);
            targetMoveX = -playerDirection * 1.2f;
        }
    }

    /// <summary>
    /// True when the player is within preferredDistance + 2 (7 units by default), whatever
    /// aggroRange is; false with no player.
    /// </summary>
    public bool ShouldShoot()
    {
        if (player == null)
            return false;
        return Vector2.Distance(transform.position, player.transform.position) < preferredDistance + 2f;
    }

    /// <summary>
    /// While active, this replaces all of the decision steps and only steers toward
    /// crossOverTarget. It ends when crossOverTimer runs out or when GroundCheck clears
    /// isCrossingOver on landing.
    /// </summary>
    void HandleCrossOver()
    {
        if (crossOverTimer <= 0f)
        {
            isCrossingOver = false;
            return;
        }

        // Head toward the cross-over target
        float targetDirection = Mathf.Sign(crossOverTarget.x - transform.position.x);
        if (Mathf.Abs(targetDirection) < 0.1f)
        {
            targetDirection = isFacingRight ? 1f : -1f;
        }
        targetMoveX = targetDirection;
    }

    /// <summary>
    /// Facing changes only while moving faster than a quarter of walkSpeed (more than 2 when
    /// walkSpeed is 8). The turn animation and the weapon swap need the boss grounded and not
    /// mid-turn, but isFacingRight is updated even in the air.
    /// </summary>
    void FacePlayer()
    {
        if (player == null) return;

        bool shouldFaceRight = player.transform.position.x > transform.position.x;

        if (shouldFaceRight != isFacingRight && Mathf.Abs(rb.linearVelocity.x) > walkSpeed / 4)
        {
            if (groundCheck && !turnCheck)
            {
                StartCoroutine(Turn());
                SwapWeapon();
            }
            isFacingRight = shouldFaceRight;
        }
    }

    /// <summary>
    /// On the ground (outside the short just-landed window) it refills coyote time, re-arms the
    /// double jump and rolls shouldDoubleJump again; being later in the frame than the rolls in
    /// ExecuteDecision and ForceEscapeFromCorner, this roll is the one in effect when
    /// StateTransitions jumps. A cross-over always keeps the double jump.
    /// </summary>
    void HandleJumping()
    {
        if (groundCheck && !justLanded)
        {
            coyoteTimer = coyoteTime;
            hasDoubleJumped = false;

            // Higher chance for double jump in corners
            if (isInCorner || cornerStuckTimer > 0.2f)
            {
                shouldDoubleJump = UnityEngine.Random.value < cornerEscapeDoubleJumpChance;
            }
            else
            {
                shouldDoubleJump = UnityEngine.Random.value < doubleJumpChance;
            }

            if (isCrossingOver)
            {
                shouldDoubleJump = true;
            }
            moveSpeed = walkSpeed;
        }
        else if (!groundCheck || justLanded)
        {
            coyoteTimer -= Time.deltaTime;

            // In the air, once vertical speed drops below a third of jumpSpeed (below 6 for a
            // jumpSpeed of 18), the second jump is queued and steered back toward the cross-over
            // target if one is active.
            if (rb.linearVelocity.y < jumpSpeed / 3 && !hasDoubleJumped && shouldDoubleJump)
            {
                jumpBuffer = 1f;
                shouldDoubleJump = false;

                if (isCrossingOver)
                {
                    float targetDirection = Mathf.Sign(crossOverTarget.x - transform.position.x);
                    targetMoveX = targetDirection;
                }
            }
        }
    }

    /// <summary>
    /// Picks idle, walk or turn on the ground and runs the buffered jump while coyote time remains.
    /// In the air it picks jump or fall from vertical speed and runs the second jump. After death
    /// it runs the death effects once.
    /// </summary>
    void StateTransitions()
    {
        if (!deathCheck)
        {
            if (groundCheck)
            {
                if (!turnCheck)
                {
                    if (Mathf.Abs(moveX) > 0.1f)
                    {
                        ChangeState(state.walk);
                    }
                    else if (Mathf.Abs(moveX) <= 0.1f)
                    {
                        ChangeState(state.idle);
                    }
                }
                else if (turnCheck)
                {
                    ChangeState(state.turn);
                }
            }

            if (coyoteTimer > 0f && jumpBuffer > 0f)
            {
                // In the 0.03 s just-landed window only a fresh request jumps: a buffer of 1 drops
                // to 0.5 after about 0.021 s at 24 per second.
                if (!justLanded || (justLanded && jumpBuffer > 0.5f))
                {
                    Jump();

                    GameObject temporaryObjects = GameObject.Find("TemporaryObjects");
                    // hasJumped stays true until landing, so the dust and jump sound play only for
                    // the first jump in each airtime.
                    if (!hasJumped)
                    {
                        if (groundCheck)
                        {
                            Instantiate(landPar, new Vector2(transform.position.x, transform.position.y + 1.2f), Quaternion.identity, temporaryObjects.transform);
                        }
                        float pitch = UnityEngine.Random.Range(1.08f, 1.1f);
                        if (jump != null)
                        {
                            jump.PlaySoundPitch(0.3f, pitch);
                        }
                        hasJumped = true;
                    }
                    ChangeState(state.jump);
                }
            }

            if (!groundCheck)
            {
                if (currentState != state.djump)
                {
                    if (rb.linearVelocity.y > 0f)
                    {
                        ChangeState(state.jump);
                    }
                    else if (rb.linearVelocity.y < 0f)
                    {
                        ChangeState(state.fall);
                    }
                }

                // Right after Jump the vertical speed equals jumpSpeed, so the second jump cannot
                // fire on the same launch; it waits until the boss slows to a third of jumpSpeed.
                if (rb.linearVelocity.y < jumpSpeed / 3 && jumpBuffer > 0f && !hasDoubleJumped)
                {
                    Jump();
                    GameObject temporaryObjects = GameObject.Find("TemporaryObjects");
                    Instantiate(doubleJumpPar, transform.position, Quaternion.identity, temporaryObjects.transform);
                    float pitch = UnityEngine.Random.Range(0.75f, 0.78f);
                    if (jump != null)
                    {
                        jump.PlaySoundPitch(0.3f, pitch);
                    }
                    hasDoubleJumped = true;
                    ChangeState(state.djump);
                }
            }
        }
        else if (deathCheck && !shouldDie)
        {
            ChangeState(state.die);
            rb.linearVelocity = Vector2.zero;
            djump.sound.enabled = false;
            walk.sound.enabled = false;
            Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
            var explosionParObj = Instantiate(explosionPar, transform.position, Quaternion.AngleAxis(UnityEngine.Random.rotation.z * 360f, Vector3.forward), GameObject.Find("TemporaryObjects").transform);
            // Both bounds are 2, so the explosion scale is always 2.
            float scale = UnityEngine.Random.Range(2f, 2f);
            explosionParObj.transform.localScale = new Vector3(scale, scale, 1f);
            explosion.PlaySound(0.1f, true);
            hurt.PlaySoundPitch(0.5f, 0.7f);
            StartCoroutine(DeathCoroutine());
            // The achievement is unlocked only if it is still locked.
            if (SteamController.Instance.IsAchievementLocked("defeatTuna"))
            {
                SteamController.Instance.UnlockAchievement("defeatTuna");
            }
            shouldDie = true;
        }
    }

    /// <summary>
    /// The music fades unless this is a wave fight; after 3 s the boss moves to the Dead layer, is
    /// launched at (-20, 30) with its stretch sound and taunt, and is destroyed 2 s later.
    /// </summary>
    public IEnumerator DeathCoroutine()
    {
        if (!isWave)
        {
            music.FadeVolumeTemporarily(6f);
        }
        yield return new WaitForSeconds(3f);
        fleeCheck = true;
        gameObject.layer = LayerMask.NameToLayer("Dead");
        djump.sound.enabled = true;
        rb.linearVelocityX = -20f;
        rb.linearVelocityY = 30f;
        taunt.PlaySound(0.14f, false);
        yield return new WaitForSeconds(2f);
        Destroy(gameObject);
    }

    void ChangeState(state newstate)
    {
        currentState = newstate;
    }

    /// <summary>
    /// Reports not grounded while ignoreGroundCheck is on or while rising faster than 0.2.
    /// Otherwise it casts three rays down, castDistance long, from 0.05 above the collider bottom
    /// (left and right inset by 0.02, plus the center). A hit counts only on a surface whose normal
    /// has a y above 0.65, about 49 degrees from level or flatter, and one counting hit is enough.
    /// </summary>
    void GroundCheck()
    {
        if (ignoreGroundCheck)
        {
            groundCheck = false;
            wasGroundedLastFrame = groundCheck;
            return;
        }

        bool wasGrounded = groundCheck;

        if (rb.linearVelocity.y > 0.2f)
        {
            groundCheck = false;
        }
        else
        {
            float bottomOfCollider = collider.bounds.center.y - collider.bounds.extents.y + 0.05f;

            // Check multiple points along the collider bottom
            Vector2 leftPoint = new Vector2(collider.bounds.center.x - collider.bounds.extents.x + 0.02f, bottomOfCollider);
            Vector2 rightPoint = new Vector2(collider.bounds.center.x + collider.bounds.extents.x - 0.02f, bottomOfCollider);
            Vector2 centerPoint = new Vector2(collider.bounds.center.x, bottomOfCollider);

            RaycastHit2D leftHit = Physics2D.Raycast(leftPoint, Vector2.down, castDistance, groundLayer);
            RaycastHit2D rightHit = Physics2D.Raycast(rightPoint, Vector2.down, castDistance, groundLayer);
            RaycastHit2D centerHit = Physics2D.Raycast(centerPoint, Vector2.down, castDistance, groundLayer);

            int hitsCount = 0;
            if (leftHit.collider != null && leftHit.normal.y > 0.65f) hitsCount++;
            if (rightHit.collider != null && rightHit.normal.y > 0.65f) hitsCount++;
            if (centerHit.collider != null && centerHit.normal.y > 0.65f) hitsCount++;
            groundCheck = hitsCount >= 1;
        }

        // Landing is detected on the first grounded frame after an airborne one; it starts the
        // just-landed window, clears the jump flags and ends any cross-over.
        if (groundCheck && !wasGrounded && !wasGroundedLastFrame)
        {
            justLanded = true;
            justLandedTimer = 0.03f;

            // landCheck makes the land sound play once per touchdown and is re-armed as soon as
            // the boss is airborne.
            if (!landCheck)
            {
                if (land != null && !fleeCheck)
                {
                    land.PlaySoundOneShot(0.1f, true);
                }
                landCheck = true;
            }

            hasJumped = false;
            hasDoubleJumped = false;
            isCrossingOver = false;
            idleWalkTimer = 0f;

            // Reset position stuck timer when landing
            if (positionStuckTimer > 0.5f)
            {
                positionStuckTimer = 0f;
            }
        }
        else if (!groundCheck && landCheck)
        {
            landCheck = false;
        }

        wasGroundedLastFrame = groundCheck;
    }

    /// <summary>
    /// The force grows with the gap between target and current horizontal speed: for moveX 1,
    /// moveSpeed 8, a speed of 3 and accelRate 10 the force is 50 to the right, and it falls to 0
    /// at the target speed.
    /// </summary>
    void Move()
    {
        float velPower = (moveX * moveSpeed - rb.linearVelocity.x) * accelRate;
        rb.AddForce(velPower * Vector2.right);

        if (currentState == state.walk)
        {
            walk.sound.enabled = true;
            walk.sound.volume = 0.4f;
        }
        else if (currentState != state.walk || Time.timeScale == 0f)
        {
            if (walk.sound.volume > 0f)
            {
                // Fades the walk sound with unscaled time so it still fades when Time.timeScale is
                // 0.
                walk.sound.volume = Mathf.Lerp(walk.sound.volume, 0f, 50f * Time.unscaledDeltaTime);
            }
        }
    }

    /// <summary>
    /// Clears the buffer and coyote time so one request gives exactly one jump, resets gravity to
    /// baseGravity, sets the vertical speed directly to jumpSpeed, and blanks ground detection for
    /// 0.1 s.
    /// </summary>
    void Jump()
    {
        jumpBuffer = 0f;
        coyoteTimer = 0f;
        justLanded = false;
        justLandedTimer = 0f;
        idleWalkTimer = 0f;
        StartScaleTween(new Vector3(1.2f, 1f, 1f), 0.2f);
        rb.gravityScale = baseGravity;
        rb.linearVelocityY = jumpSpeed;
        StartCoroutine(IgnoreGroundCheck(0.1f));
        positionStuckTimer = 0f; // Reset stuck timer on jump
        cornerStuckTimer = 0f;
    }

    /// <summary>
    /// While falling, gravityScale rises by gravityAdd each second (baseGravity 3 and gravityAdd 10
    /// reach 8 after 0.5 s) and is then clamped to the range 1 to 16; falling speed is capped at
    /// termVel.
    /// </summary>
    void Fall()
    {
        if (currentState == state.fall || rb.linearVelocity.y < 0f)
        {
            rb.gravityScale += gravityAdd * Time.deltaTime;
        }

        rb.linearVelocityY = Mathf.Max(rb.linearVelocity.y, -termVel);
        rb.gravityScale = Mathf.Clamp(rb.gravityScale, 1f, 16f);

        if (jumpRelease > 0f && (currentState == state.jump || currentState == state.djump))
        {
            rb.gravityScale = jumpReleaseGravity;
        }

        // Runs every frame during a double jump or flight, so each call restarts the tween from
        // the current scale and spawns more after-images.
        if ((!groundCheck && currentState == state.djump) || fleeCheck)
        {
            StartScaleTween(new Vector3(0.6f, 1.2f, 1f), 1f);
            afterImages.CreateAfterImages();
            djump.sound.enabled = true;
        }
        else if (groundCheck && !fleeCheck && !ignoreGroundCheck)
        {
            StartScaleTween(Vector3.one, 0.1f);
            djump.sound.enabled = false;
        }

        if (player == null)
        {
            StartScaleTween(Vector3.one, 0.1f);
        }
    }

    /// <summary>
    /// Holds turnCheck for 0.09 s of real time, during which StateTransitions shows the turn state
    /// and FacePlayer will not start another turn.
    /// </summary>
    IEnumerator Turn()
    {
        turnCheck = true;
        if (groundCheck && turn != null && !fleeCheck)
        {
            turn.PlaySound(0.6f, false);
        }
        yield return new WaitForSecondsRealtime(0.09f);
        turnCheck = false;
    }

    /// <summary>
    /// Keeps at most one scale tween running by stopping the previous one first.
    /// </summary>
    void StartScaleTween(Vector3 targetScale, float duration)
    {
        if (scaleTweenCoroutine != null)
        {
            StopCoroutine(scaleTweenCoroutine);
        }
        scaleTweenCoroutine = StartCoroutine(ScaleTween(targetScale, duration));
    }

    /// <summary>
    /// Lerps the sprite scale from its current value to the target over duration, holds for 0.05 s,
    /// lerps back to one over the same duration, and then snaps to one. A 0.2 s tween therefore
    /// takes about 0.45 s.
    /// </summary>
    IEnumerator ScaleTween(Vector3 targetScale, float duration)
    {
        Vector3 originalScale = sprites.transform.localScale;
        float timer = 0f;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            sprites.transform.localScale = Vector3.Lerp(originalScale, targetScale, timer / duration);
            yield return null;
        }

        yield return new WaitForSeconds(0.05f);

        timer = 0f;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            sprites.transform.localScale = Vector3.Lerp(targetScale, Vector3.one, timer / duration);
            yield return null;
        }

        sprites.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Uses real time, so the 0.1 s window is not stretched by a slowed timeScale.
    /// </summary>
    IEnumerator IgnoreGroundCheck(float duration)
    {
        ignoreGroundCheck = true;
        yield return new WaitForSecondsRealtime(duration);
        ignoreGroundCheck = false;
    }

    /// <summary>
    /// While alive it applies the base damage and then, with an 80% chance on the ground, queues a
    /// jump with a double jump and sets off away from the player at 1.3 speed. The weapon swap on a
    /// hit happens only when decisionTimer has run out, and it pushes the next decision back to 0.8
    /// s.
    /// </summary>
    public override void TakeDamage(float damageAmount)
    {
        // Super aggressive after taking damage
        if (!deathCheck)
        {
            base.TakeDamage(damageAmount);

            // IMMEDIATELY escape and attack
            if (groundCheck && UnityEngine.Random.value > 0.2f)
            {
                jumpBuffer = 1f;
                shouldDoubleJump = true;

                // Instant weapon swap
                if (decisionTimer <= 0f)
                {
                    decisionTimer = 0.8f;
                    SwapWeapon();
                }

                // Move away from player
                if (player != null)
                {
                    float playerDirection = Mathf.Sign(player.transform.position.x - transform.position.x);
                    targetMoveX = -playerDirection * 1.3f;
                }
            }
        }
    }

    /// <summary>
    /// Draws the aggro and preferred ranges, a 2.5-unit ring, the active cross-over target, and
    /// rays for the ground and wall probes.
    /// </summary>
    void OnDrawGizmos()
    {
        // Draw AI range
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, aggroRange);

        // Draw preferred distance
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, preferredDistance);

        // Draw cross-over zone
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, 2.5f);

        // Draw cross-over target
        if (isCrossingOver)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(transform.position, crossOverTarget);
            Gizmos.DrawWireSphere(crossOverTarget, 0.5f);
        }

        // Draw ground check rays
        if (collider != null)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawRay(new Vector2(collider.bounds.center.x - collider.bounds.extents.x, collider.bounds.center.y), Vector2.down * castDistance);
            Gizmos.DrawRay(new Vector2(collider.bounds.center.x + collider.bounds.extents.x, collider.bounds.center.y), Vector2.down * castDistance);
            Gizmos.DrawRay(collider.bounds.center, Vector2.down * castDistance);

            // Draw wall check rays
            Gizmos.color = Color.magenta;
            Vector2 leftSide = new Vector2(collider.bounds.center.x - collider.bounds.extents.x, collider.bounds.center.y);
            Vector2 rightSide = new Vector2(collider.bounds.center.x + collider.bounds.extents.x, collider.bounds.center.y);
            Gizmos.DrawRay(leftSide, Vector2.left * wallCheckDistance);
            Gizmos.DrawRay(rightSide, Vector2.right * wallCheckDistance);
        }
    }

    /// <summary>
    /// djump marks the double jump and die is set only by the death branch of StateTransitions.
    /// </summary>
    public enum state
    {
        idle, walk, jump, djump, fall, turn, die
    }
}
