using System.Collections;
using UnityEngine;

public class ReaperController : EnemyController {
    [Header("References")]
    public Rigidbody2D rb;
    public Animator anim;
    public AfterImageController afterImage;
    public GameObject reaperDead;
	
	[Header("Sound References")]
	public SoundEffects flutter;
	public SoundEffects scythe;
	public SoundEffects death;

    [Header("States")]
    public state currentState;
    public enum state {
        idle,
        chase,
        attack,
        die
    };

    [Header("Chase")]
    public float chaseRadius;
    public float chaseSpeed;
    private bool chaseDetect;
    private bool detectedSticky;
    private Vector3 moveDir;
    
    [Header("Steering")]
	public float separationWeight = 2f;
	public float separationRadius = 1.5f;
	public float steeringForce = 5f;
    
    [Header("Attack")]
    public float attackSpeedMultiplier = 2f;
    public float attackForce = 80f;
    public float attackDrag = 0.5f;
    public float attackDurationMin = 0.6f;
    public float attackDurationMax = 1.2f;
    public float attackIntervalMin = 0.8f;
    public float attackIntervalMax = 1.6f;
    public float attackAccel = 40f;
    public float attackInitialDelayMin = 0.6f;
    public float attackInitialDelayMax = 1.2f;
    private bool attackRoutineRunning;
    private Coroutine attackCoroutine;
    private float originalDrag;
    private float maxSafeSpeed = 40f;

    [Header("Flip")]
    public float flipSmoothTime = 0.08f;
    private float baseLocalScaleX = 1f;

    [Header("Death")]
    private bool applyVelCheck;
    
    // smoothing for flip rotation
    private float flipSmoothVelocity = 0f;

    // cached separation and throttle to reduce the cost of the overlap scan
    private Vector2 cachedSeparation = Vector2.zero;
    private int separationTick = 0;

    // throttle for pitch jitter update
    private float pitchTimer = 0f;

    protected override void Update() {
        base.Update();
        GetInput();
        Animations();
        StateTransitions();
        Death();
        Flip();
    }

    protected override void Start() {
        base.Start();
        Init();
    }

    void FixedUpdate(){
        SanitizeVelocity();
        Chase();
        AttackBehavior();
        // safety clamp
        if (rb != null){
            // Chase and AttackBehavior write velocity after SanitizeVelocity, so the cap is
            // applied again here.
            if (rb.linearVelocity.magnitude > maxSafeSpeed){
                rb.linearVelocity = rb.linearVelocity.normalized * maxSafeSpeed;
            }
        }
    }

    private void Init() { 
        // Applied once per instance so reapers drift apart in speed. A base of 5 gives a value
        // between 4 and 6.
        chaseSpeed = Random.Range(chaseSpeed - 1, chaseSpeed + 1);
        scythe.sound.enabled = false;
        if (rb != null) {
            originalDrag = rb.linearDamping;
            // reapers float, they never fall
            rb.gravityScale = 0f;
        }
        // cache base scale magnitude so we can preserve original sprite size during flips
        baseLocalScaleX = Mathf.Abs(transform.localScale.x);
        // A zero scale would make both flip targets 0 and the sprite would vanish.
        if (baseLocalScaleX <= 0.0001f) {
            baseLocalScaleX = 1f;
        }
    }

    //overrides enemy controller
    public override void TakeDamage(float damageAmount)
    {
        base.TakeDamage(damageAmount);
        // Damage wakes an idle reaper into chase before it detects the player. The attack loop
        // still waits for detection.
        if (currentState == state.idle) {
            currentState = state.chase;
        }
    }

    //////////////////////////////////////////////////////////////////////////////////
    // checks for input //////////////////////////////////////////////////////////////
    private void GetInput() {
        // Centred on the collider bounds, matching the gizmo drawn below.
        bool detectedNow = Physics2D.OverlapCircle(collider.bounds.center, chaseRadius, LayerMask.GetMask("Player")) != null;
        // respect global wave hit cooldown so reaper doesn't re-engage immediately after being hit
        if (waveHitCooldown) {
            // A single frame of cooldown also latches detectedSticky below.
            detectedNow = true; // treat as actively engaged
        }
        // Detection latches: once the player is seen it stays true until the player reference is
        // null, so leaving chaseRadius never clears it by itself.
        if (detectedNow) detectedSticky = true;
        if (player == null) detectedSticky = false;
        chaseDetect = detectedSticky;

        if (PauseMenuController.gamePaused) {
            flutter.sound.mute = true;
            flutter.sound.Pause();
            scythe.sound.mute = true;
            scythe.sound.Pause();
        }
        else if (!PauseMenuController.gamePaused) {
            flutter.sound.mute = false;
			flutter.sound.UnPause();
            scythe.sound.mute = false;
			scythe.sound.UnPause();
        }

        // enable sounds depending on the current state
        if (currentState == state.chase || currentState == state.attack) {
            flutter.sound.enabled = true;
        }
        else {
            flutter.sound.enabled = false;
        }
        if (currentState == state.attack) {
            scythe.sound.enabled = true;
        }
        else {
            scythe.sound.enabled = false;
        }

        // only update pitch periodically (reduces CPU load when many enemies are active)
        pitchTimer -= Time.deltaTime;
        if (pitchTimer <= 0f){
            // 0.05 s gives 20 updates per second, but each one waits for a frame.
            pitchTimer = 0.05f; // 20 Hz jitter
            flutter.sound.pitch = Mathf.Clamp(flutter.sound.pitch, 0.8f, 1.2f);
            scythe.sound.pitch = Mathf.Clamp(scythe.sound.pitch, 0.8f, 1.2f);
            // The integer Range excludes its upper bound, so this yields 0 or 1. Clamping before
            // the ±0.2 step keeps pitch within 0.6 to 1.4.
            int pitchChance = Random.Range(0, 2);
            if (pitchChance == 0){
                flutter.sound.pitch += 0.2f;
                scythe.sound.pitch += 0.2f;
            }
            else if (pitchChance == 1){
                flutter.sound.pitch -= 0.2f;
                scythe.sound.pitch -= 0.2f;
            }
        }

        // Afterimages are spawned every frame while alive and outside the cooldown. Otherwise
        // their timer is held reset.
        if (currentState != state.die && !waveHitCooldown){
            if (afterImage != null){
                afterImage.CreateAfterImages();
            }
        }
        else if (afterImage != null){
            afterImage.ResetTimer();
        }
    }

    //////////////////////////////////////////////////////////////////////////////////
    // state logic ///////////////////////////////////////////////////////////////////
    private void StateTransitions() {
        if (!deathCheck){
            if (chaseDetect){
                
                if (currentState == state.idle || currentState == state.chase) {
                    currentState = state.chase;
                }
                // ensure attack routine runs when engaged
                if (!attackRoutineRunning) {
                    // StartCoroutine runs the coroutine up to its first yield before returning, so
                    // attackRoutineRunning is already true and no second loop stacks on the next
                    // frame.
                    attackCoroutine = StartCoroutine(AttackToggleLoop());
                }
            }
            else {
                // if no chase AND attack routine running then stop
                if (attackRoutineRunning && attackCoroutine != null) {
                    // A stopped coroutine never reaches its own cleanup, so the flag and handle
                    // are reset here instead.
                    StopCoroutine(attackCoroutine);
                    attackCoroutine = null;
                    attackRoutineRunning = false;
                    currentState = state.idle;
                }
            }
        }
        else if (deathCheck){
            // ensure attack routine stopped
            if (attackRoutineRunning && attackCoroutine != null) {
                StopCoroutine(attackCoroutine);
                attackCoroutine = null;
                attackRoutineRunning = false;
            }
            // Death overrides every other state each frame.
            currentState = state.die;
        }
        
    }

    private void Chase(){
        // only run steering while chasing (not during attack)
        if (currentState == state.chase && player != null){
            Vector2 seekForce = CalculateSeekForce();
            Vector2 separationForce = CalculateSeparationForce();
            Vector2 finalForce = (seekForce + separationForce) * steeringForce;

            // use forces so physics handles collisions
            rb.AddForce(finalForce);

            // clamp speed
            if (rb.linearVelocity.magnitude > chaseSpeed){
                rb.linearVelocity = rb.linearVelocity.normalized * chaseSpeed;
            }
        }

        // With no player, an alive reaper is held still.
        if (player == null && currentState != state.die){
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0;
        }
    }

    // attack
    private void AttackBehavior(){
        // Drag is restored whenever the body is not attacking. This also covers a loop stopped
        // mid-dash, which never reaches its own restore.
        if (currentState != state.attack || player == null){
            if (rb != null && rb.linearDamping != originalDrag) {
                rb.linearDamping = originalDrag;
            }
            return;
        }

        Vector2 toPlayer = (Vector2)player.transform.position - (Vector2)transform.position;
        // This avoids normalizing a near-zero vector when overlapping the player.
        if (toPlayer.sqrMagnitude < 0.0001f) return;

        Vector2 targetVel = toPlayer.normalized * (chaseSpeed * attackSpeedMultiplier);

        // This caps the velocity change per physics step. With attackAccel 40 and a 0.02 s fixed
        // step, that is 0.8 units/s per step, so going from rest to 10 units/s takes about 13
        // steps (0.25 s).
        float maxDelta = attackAccel * Time.fixedDeltaTime;
        Vector2 newVel = Vector2.MoveTowards(rb.linearVelocity, targetVel, maxDelta);
        rb.linearVelocity = newVel;

        // clamp overall attack speed to practical caps (based on base chaseSpeed) to prevent extreme spikes
        float maxAttackSpeed = chaseSpeed * attackSpeedMultiplier;
        // MoveTowards never overshoots its target, so this only trims speed that was already above
        // the cap when the step started.
        if (rb.linearVelocity.magnitude > maxAttackSpeed){
            rb.linearVelocity = rb.linearVelocity.normalized * maxAttackSpeed;
        }
    }

    IEnumerator AttackToggleLoop() {
        attackRoutineRunning = true;

        // small randomized initial delay so mobs don't all dash together
        float initialDelay = Random.Range(attackInitialDelayMin, attackInitialDelayMax);
        float warmElapsed = 0f;
        // Warm-up is counted in frame time and ends early on disengage or death.
        while (warmElapsed < initialDelay && chaseDetect && !deathCheck){
            warmElapsed += Time.deltaTime;
            yield return null;
        }

        // disengaged during the warm-up: leave state untouched
        if (!chaseDetect || deathCheck) {
            attackRoutineRunning = false;
            attackCoroutine = null;
            yield break;
        }

        while (chaseDetect && !deathCheck) {
            // scatter: start a quick attack
            currentState = state.attack;
            if (rb != null) {
                rb.linearDamping = attackDrag;
                // freeze rotation so reaper can't spin during attack
                rb.constraints = RigidbodyConstraints2D.FreezeRotation;
                // make sure gravity doesn't pull the body during attack
                rb.gravityScale = 0f;
            }

            // immediate kick for punchy dash
            if (player != null && rb != null){
                Vector2 dir = ((Vector2)player.transform.position - (Vector2)transform.position).normalized;
                if (dir.sqrMagnitude > 0.0001f){
                    // The kick is half of the attack speed (chaseSpeed 5 × 2 × 0.5 = 5 units/s).
                    // AttackBehavior then ramps it toward the full 10.
                    rb.linearVelocity = dir * (chaseSpeed * attackSpeedMultiplier * 0.5f);
                }
            }

            float dashDuration = Random.Range(attackDurationMin, attackDurationMax);
            float elapsed = 0f;
            while (elapsed < dashDuration && !deathCheck && chaseDetect) {
                elapsed += Time.deltaTime;
                yield return null;
            }

            // briefly return to chase and let steering take over
            currentState = state.chase;
            if (rb != null) {
                rb.linearDamping = originalDrag;
                // keep rotation frozen so the reaper stays upright even between dashes
                // do not restore gravity here
            }

            float pause = Random.Range(attackIntervalMin, attackIntervalMax);
            float waitElapsed = 0f;
            while (waitElapsed < pause && !deathCheck && chaseDetect) {
                waitElapsed += Time.deltaTime;
                yield return null;
            }
        }

        // end attack loop and settle into idle/chase depending on death
        currentState = deathCheck ? state.die : state.idle;
        if (rb != null) {
            rb.linearDamping = originalDrag;
        }

        attackRoutineRunning = false;
        attackCoroutine = null;
    }

    // seek steering towards the player
    private Vector2 CalculateSeekForce(){
        // The result is desired velocity (chaseSpeed toward the player) minus current velocity, so
        // it shrinks to zero once the body already moves that way.
        return ((player.transform.position - transform.position).normalized * chaseSpeed) - (Vector3)rb.linearVelocity;
    }

    private Vector2 CalculateSeparationForce(){
        // don't apply separation while attacking (prevents pushing while dashing)
        if (currentState == state.attack) return Vector2.zero;

        // throttle the overlap scan by only computing it on certain ticks
        separationTick++;
        // The scan runs on every fourth call only, and the calls in between reuse the last result.
        // The counter advances only while chasing.
        if (separationTick % 4 != 0) {
            return cachedSeparation;
        }

        Vector2 steer = Vector2.zero;
        // use an overlap circle against the Enemy layer for performance and safety
        // note: careful! your enemies must be on the "Enemy" layer in inspector for this to work
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, separationRadius, LayerMask.GetMask("Enemy"));
        var enemies = new System.Collections.Generic.List<GameObject>();
        foreach (var c in colliders) {
            if (c == null) continue;
            GameObject go = c.gameObject;
            if (go == gameObject) continue;
            // An enemy with several colliders in range is added once per collider and weighs that
            // many times.
            enemies.Add(go); // Physics2D returns Colliders, not GameObjects, so we store GameObjects for clarity
        }

        foreach (var enemy in enemies) {
            if (enemy != null && enemy != gameObject) {
                Vector2 repelForce = (transform.position - enemy.transform.position);
                float distance = repelForce.magnitude;
                // inverse distance weighting, avoid division by zero
                steer += repelForce.normalized / Mathf.Max(distance, 0.1f);
            }
        }

        // just use a small multiplier
        cachedSeparation = steer.normalized * separationWeight;
        return cachedSeparation;
    }

    private void Death() {
        if (currentState == state.die){
            // Everything except the block below runs every frame while dying.
            Destroy(gameObject, 2f);
            collider.enabled = false;
            // keep the reaper upright while dying
            transform.rotation = Quaternion.Euler(0, 0, 0);
            // applyVelCheck makes the fall, sound and launch happen once.
            if (!applyVelCheck) {
                // Gravity is zero everywhere else. This lets the corpse fall.
                rb.gravityScale = 4.5f;
				if (death != null){
					death.PlaySound(0.2f, true);
				}
                // A scene object named TemporaryObjects must exist to parent the weapon copy.
                GameObject tempObjects = GameObject.Find("TemporaryObjects");
                GameObject swing = Instantiate(reaperDead,transform.position, Quaternion.identity, tempObjects.transform);
                Destroy(swing, 1f);
                swing.GetComponentInChildren<Rigidbody2D>().angularVelocity = 2000;
                // Body and weapon fly apart in opposite horizontal directions, 15 sideways and 10
                // up.
                int launchVal = Random.Range(0, 2);
                if (launchVal == 0) {
                    rb.linearVelocity = new Vector2(15, 10);
                    swing.GetComponentInChildren<Rigidbody2D>().linearVelocity = new Vector2(-15, 10);
                }
                else if (launchVal == 1) {
                    rb.linearVelocity = new Vector2(-15, 10);
                    swing.GetComponentInChildren<Rigidbody2D>().linearVelocity = new Vector2(15, 10);
                }
                applyVelCheck = true;
            }
        }
    }

    /////////////////////////////////////////////////////////
    //animations/////////////////////////////////////////////
    private void Animations() {
        switch (currentState) {
            case state.idle:
                Play("Base Layer.reaperIdle");
                break;

            case state.chase:
                Play("Base Layer.reaperChase");
                break;

            case state.attack:
                Play("Base Layer.reaperAttack");
                break;

            case state.die:
                Play("Base Layer.reaperDead");
                break;
        }
    }

    private void Flip() {
        if (sprite == null || rb == null) return;

        bool wantsFlip = false;
        float xVel = rb.linearVelocity.x;
        // The 0.05 dead zone stops jitter from flipping the sprite. With no clear direction it
        // faces right.
        if (Mathf.Abs(xVel) > 0.05f) {
            // moving left -> wants flip
            wantsFlip = xVel < 0f;
        } else if (player != null) {
            // no movement: face the player horizontally
            float toPlayer = player.transform.position.x - transform.position.x;
            if (Mathf.Abs(toPlayer) > 0.05f) {
                wantsFlip = toPlayer < 0f;
            }
        }

        // compute target localScale.x (magnitude preserved from baseLocalScaleX)
        float targetScaleX = wantsFlip ? -Mathf.Abs(baseLocalScaleX) : Mathf.Abs(baseLocalScaleX);

        // smoothly interpolate the localScale using SmoothDamp to avoid sudden Z-axis rotation
        Vector3 currentScale = transform.localScale;
        // Scale x passes through 0 while turning, so the sprite narrows briefly. 0.08 s is roughly
        // how long the turn takes.
        float newScaleX = Mathf.SmoothDamp(currentScale.x, targetScaleX, ref flipSmoothVelocity, flipSmoothTime);
        transform.localScale = new Vector3(newScaleX, currentScale.y, currentScale.z);
    }

    void Play(string newanimation) {
        anim.Play(newanimation);
    }

    void OnDrawGizmos() {
        // visual debug w gizmos
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(collider.bounds.center, chaseRadius);
    }

    // cleanup when entering idle state: avoid abrupt physics changes while frame-critical

    void EnterIdleCleanup() {
        if (rb == null) return;
        rb.linearVelocity = Vector2.zero;
        rb.angularVelocity = 0f;
        rb.linearDamping = originalDrag;
        rb.gravityScale = 0f; // keep floating
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
    }

    // helper: prevent NaNs or extreme velocities from building up

    void SanitizeVelocity(){
        if (rb == null) return;
        Vector2 v = rb.linearVelocity;
        // NaN fails every comparison, so the magnitude clamp below would let it through; it has to
        // be caught first.
        if (float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsInfinity(v.x) || float.IsInfinity(v.y)) {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0;
            return;
        }
        if (v.magnitude > maxSafeSpeed) {
            rb.linearVelocity = v.normalized * maxSafeSpeed;
        }
    }
}
