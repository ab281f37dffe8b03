/*
 * Drives a Unity enemy that waits, launches upward when the player is over it, lands, then walks
 * toward the player while keeping apart from other tombsters. On death it is knocked away and
 * replaced by a dead prefab. Each frame Update runs GetInput, StateTransitions, Animations, Death
 * and Walk in that order, and all of them read or write currentState. GetInput refreshes the
 * ground and lunge ray results that the later steps use in the same frame. The Land coroutine is
 * the only path from the lunge state to walk: it passes through land for 0.3 seconds.
 */
using System.Collections;
using UnityEngine;

public class TombsterController : EnemyController
{
    #region Variables

    /// <summary>
    /// Animations maps each value to a clip. idle is the enum's default value.
    /// </summary>
    public enum state
    {
        idle,
        lunge,
        walk,
        land,
        die
    }

    [Header("States")]
    public state currentState;

    [Header("References")]
    public GameObject tombDead;
    public Animator anim;
    public AfterImageController afterImage;

    [Header("Sound References")]
    public SoundEffects whoosh;
    public SoundEffects hop;
    public SoundEffects land;
    public SoundEffects walk;
    public SoundEffects crack;

    [Header("Particle References")]
    public ParticleSystem dustwalk;

    [Header("Lunge")]
    public float lungeCastDistance;
    /// <summary>
    /// Written only by GetInput. While manualLungeCheck is true it keeps its last value.
    /// </summary>
    bool lungeCheck;

    public bool manualLungeCheck;
    /// <summary>
    /// One-shot guard checked by StateTransitions and TriggerLungeFromWave. Nothing in this class
    /// sets it back to false, so each tombster launches at most once.
    /// </summary>
    bool hasLunged;

    [Header("Ground Check")]
    public float castDistance;
    bool groundCheck;

    [Header("Walk")]
    public float walkSpeed;
    public float accelRate;

    [Header("Separation")]
    public float separationRadius;
    public float separationStrength;

    /// <summary>
    /// Speed factor reached at full crowd density. Walk blends toward it from 1.
    /// </summary>
    public float crowdSpeedMultiplier;

    [Header("Death")]
    bool applyVelCheck;

    // Stores nearby zombies
    TombsterController[] allTombsters;

    // Limit how often we search (performance boost)
    float tombRefreshTimer;

    /// <summary>
    /// Counts down to the next random step in walking pitch.
    /// </summary>
    float pitchTimer;


    #endregion



    #region Core Methods

    protected override void Start()
    {
        base.Start();
        Init();
    }

    protected override void Update()
    {
        base.Update();

        GetInput();
        StateTransitions();
        Animations();
        Death();
        Walk();
    }

    void Init()
    {
        // Each value is jittered by up to 1 either way and truncated toward zero. For example,
        // walkSpeed 5 draws from 4 to 6, so the result is usually 4 or 5.
        walkSpeed = (int)Random.Range(walkSpeed - 1f, walkSpeed + 1f);
        accelRate = (int)Random.Range(accelRate - 1f, accelRate + 1f);

        // Cache tombsters once
        allTombsters = FindObjectsByType<TombsterController>(FindObjectsSortMode.None);
    }

    #endregion






    #region Utility Methods

    /// <summary>
    /// Idle tombsters ignore damage entirely. Every other state, die included, passes the damage to
    /// the base class.
    /// </summary>
    public override void TakeDamage(float damageAmount)
    {
        if (currentState != state.idle)
        {
            base.TakeDamage(damageAmount);
        }
    }

    public override void HitboxDetect()
    {
        if (!deathCheck)
        {
            // Uses the collider's bounds, unrotated, as the box and tests only the Player layer.
            hitboxDetect =
                Physics2D.OverlapBox(
                    collider.bounds.center,
                    collider.bounds.size,
                    0f,
                    LayerMask.GetMask("Player"));

            if (hitboxDetect && !waveHitCooldown)
            {
                // ✅ ONLY damage if actually moving (walk state)
                if (currentState == state.walk)
                {
                    // Contact damage applies only while walking, so a lunging or landing tombster
                    // touching the player does no damage.
                    player.TakeDamage(contactDamage, false, true);
                }
            }
        }
    }


    void GetInput()
    {
        if (!manualLungeCheck)
        {
            // Casts upward from the bottom centre of the collider, so it fires when the player is
            // in the column directly above, within lungeCastDistance.
            lungeCheck = Physics2D.Raycast(new Vector2(collider.bounds.center.x, collider.bounds.min.y), Vector2.up, lungeCastDistance, LayerMask.GetMask("Player"));
        }

        // Casts down from the collider centre, so castDistance must reach past the bottom of the
        // collider to hit Ground.
        groundCheck = Physics2D.Raycast(collider.bounds.center, Vector2.down, castDistance, LayerMask.GetMask("Ground"));

        // The whoosh is audible only in the two spinning states, lunge and die.
        if (currentState == state.lunge || currentState == state.die)
        {
            whoosh.sound.enabled = true;
        }
        else
        {
            whoosh.sound.enabled = false;
        }

        if (PauseMenuController.gamePaused)
        {
            whoosh.sound.mute = true;
        }
        else if (!PauseMenuController.gamePaused)
        {
            whoosh.sound.mute = false;
        }
    }

    void StateTransitions()
    {
        if (!deathCheck)
        {
            // Launches the tombster, plays feedback and sets gravity from its current vertical
            // velocity. Because hasLunged blocks re-entry, gravity is chosen only once, right
            // after launch, and is not changed again during the fall.
            if (lungeCheck && !hasLunged)
            {
                currentState = state.lunge;
                Lunge();
                GameController gameController = FindFirstObjectByType<GameController>();
                hop.PlaySound(0.2f);
                impulse.GenerateImpulse();
                gameController.Rumble(.03f, .05f, .04f);
                hasLunged = true;

                if (GetComponent<Rigidbody2D>() == null)
                {
                    gameObject.AddComponent<Rigidbody2D>();
                }

                Rigidbody2D rb = GetComponent<Rigidbody2D>();

                if (rb.linearVelocity.y > 0)
                {
                    rb.gravityScale = 6f;
                }

                if (rb.linearVelocity.y < 0)
                {
                    rb.gravityScale = 2.5f;
                }
            }

            // Landing needs the lunge state, a ground hit and downward motion. Land sets the state
            // to land before its first yield, so this test does not pass again on the next frame.
            if (currentState == state.lunge && groundCheck && GetComponent<Rigidbody2D>().linearVelocityY < 0)
            {
                StartCoroutine(Land());

                
            }
        }
        else if (deathCheck)
        {
            // Once the base class sets deathCheck, the state is forced to die every frame and no
            // other transition runs.
            currentState = state.die;
        }
    }

    /// <summary>
    /// Adds a Rigidbody2D if one is missing, then sets a fixed upward speed of 25. Horizontal
    /// velocity is left unchanged.
    /// </summary>
    void Lunge()
    {
        // ✅ ensure rigidbody exists
        if (GetComponent<Rigidbody2D>() == null)
        {
            gameObject.AddComponent<Rigidbody2D>();
        }

        Rigidbody2D rb = GetComponent<Rigidbody2D>();

        // ✅ consistent launch velocity (NO velocity boost based on player)
        rb.linearVelocityY = 25f;

        // optional but recommended for fast jumps (fixes "teleport-like" arcs)
        rb.interpolation = RigidbodyInterpolation2D.Interpolate;
    }

    /// <summary>
    /// Same launch as the ray-triggered branch in StateTransitions, started from outside without
    /// the raycast. It does nothing if the tombster is dead or has already launched.
    /// </summary>
    public void TriggerLungeFromWave()
    {
        if (deathCheck) return;
        if (hasLunged) return;

        currentState = state.lunge;

        Lunge();

        GameController gameController = FindFirstObjectByType<GameController>();

        hop.PlaySound(0.2f);
        impulse.GenerateImpulse();
        gameController.Rumble(.03f, .05f, .04f);

        hasLunged = true;

        if (GetComponent<Rigidbody2D>() == null)
        {
            gameObject.AddComponent<Rigidbody2D>();
        }

        Rigidbody2D rb = GetComponent<Rigidbody2D>();

        if (rb.linearVelocity.y > 0)
        {
            rb.gravityScale = 6f;
        }

        if (rb.linearVelocity.y < 0)
        {
            rb.gravityScale = 2.5f;
        }
    }

    /// <summary>
    /// Active only in the walk state. Leaving that state stops the dust and the footstep sound.
    /// </summary>
    void Walk()
    {
        if (currentState == state.walk)
        {
            Rigidbody2D rb = GetComponent<Rigidbody2D>();

            if (player != null)
            {
                // refresh tombster list occasionally
                tombRefreshTimer -= Time.deltaTime;

                // tombRefreshTimer starts at 0, so the first walking frame re-scans the scene.
                // After that it re-scans every 3 seconds, which picks up spawned tombsters and
                // drops destroyed ones.
                if (tombRefreshTimer <= 0f)
                {
                    allTombsters = FindObjectsByType<TombsterController>(FindObjectsSortMode.None);
                    tombRefreshTimer = 3.0f;
                }

                Vector2 toPlayer = player.transform.position - transform.position;
                // Only the horizontal offset is kept, giving plus or minus walkSpeed. If the
                // player is directly above, x is 0 and the normalized vector is zero.
                Vector2 moveDir = new Vector2(toPlayer.x, 0).normalized * walkSpeed;

                // separation
                Vector2 separationForce = Vector2.zero;
                int neighborCount = 0;

                for (int i = 0; i < allTombsters.Length; i++)
                {
                    TombsterController other = allTombsters[i];

                    if (other == null || other == this) continue;

                    Vector2 diff = (Vector2)transform.position - (Vector2)other.transform.position;
                    float dist = diff.magnitude;

                    // Skipping a distance of zero avoids normalizing a zero vector. Weight shrinks
                    // linearly with distance: radius 2 and distance 0.5 give (2 − 0.5) / 2 = 0.75.
                    if (dist < separationRadius && dist > 0f)
                    {
                        separationForce += diff.normalized * ((separationRadius - dist) / separationRadius);
                        neighborCount++;
                    }
                }

                if (neighborCount > 0)
                {
                    // Averaging keeps the push between 0 and 1 however many neighbours there are.
                    separationForce /= neighborCount;

                    moveDir += separationForce.normalized * separationStrength * separationForce.magnitude;

                    // Each neighbour weight is at most 1, so the averaged push is at most 1 and
                    // serves as the density. For example, with push 0.75, speed leans 75% toward
                    // crowdSpeedMultiplier.
                    float density = Mathf.Clamp01(separationForce.magnitude);

                    float speedMultiplier = Mathf.Lerp(1f, crowdSpeedMultiplier, density);

                    // The chase and push directions are combined, then rescaled to walkSpeed times
                    // the crowd factor. Only the x part is used below.
                    moveDir = moveDir.normalized * (walkSpeed * speedMultiplier);
                }

                // The change in horizontal speed is limited to accelRate per second. Vertical
                // velocity is left to physics.
                rb.linearVelocityX = Mathf.MoveTowards(rb.linearVelocityX, moveDir.x, accelRate * Time.deltaTime);
                float toPlayerMagnitude = toPlayer.magnitude;
                // Footstep volume fades with distance. At 5 units, 1 − 5/20 = 0.75, scaled to
                // 0.075; at 20 units or more it is silent.
                float volume = Mathf.Clamp01((1f - (toPlayerMagnitude / 20)));
                walk.sound.volume = volume * 0.10f;

            }
            else
            {
                // With no player, horizontal speed drifts by a random step of up to 1 each frame.
                rb.linearVelocityX = Mathf.MoveTowards(rb.linearVelocityX, rb.linearVelocityX + Random.Range(-1f, 1f), accelRate * Time.deltaTime);
            }

            rb.freezeRotation = true;


            



            if (!dustwalk.isPlaying)
            {
                dustwalk.Play();
            }

            // The sprite is flipped when moving right; zero speed counts as facing left.
            if (rb.linearVelocityX > 0)
            {
                sprite.flipX = true;
            }
            else
            {
                sprite.flipX = false;
            }

            walk.sound.enabled = true;

            pitchTimer -= Time.deltaTime;

            // Every 0.05 seconds the pitch is clamped to 0.8–1.2 and then stepped by 0.2 either
            // way, so it can sit between 0.6 and 1.4. For example, 1.2 plus 0.2 gives 1.4.
            if (pitchTimer <= 0)
            {
                pitchTimer = 0.05f;

                walk.sound.pitch = Mathf.Clamp(walk.sound.pitch, 0.8f, 1.2f);

                int chance = Random.Range(0, 2);

                if (chance == 0)
                {
                    walk.sound.pitch += 0.2f;
                }
                else if (chance == 1)
                {
                    walk.sound.pitch -= 0.2f;
                }
            }
        }
        else
        {
            dustwalk.Stop();
            walk.sound.enabled = false;
        }

        if (PauseMenuController.gamePaused)
        {
            walk.sound.mute = true;
        }
        else if (!PauseMenuController.gamePaused)
        {
            walk.sound.mute = false;
        }
    }

    /// <summary>
    /// Holds the land pose and sound for 0.3 seconds, then hands over to Walk.
    /// </summary>
    IEnumerator Land()
    {
        currentState = state.land;
        land.PlaySound(0.3f);
        yield return new WaitForSeconds(0.3f);
        currentState = state.walk;
    }

    /// <summary>
    /// Destroy is scheduled with a 2 second delay, in case the corpse never reaches the ground.
    /// </summary>
    void Death()
    {
        if (currentState == state.die)
        {
            Destroy(gameObject, 2);
            Rigidbody2D rb = GetComponent<Rigidbody2D>();
            // The knockback goes in the player's facing direction at 15 horizontally and 10
            // upward. Because of this upward push, the landing test below cannot pass until the
            // tombster is falling.
            if (!applyVelCheck)
            {
                rb.gravityScale = 4.5f;
                land.PlaySound(0.1f);
                if (player.isFacingRight)
                {
                    rb.linearVelocity = new Vector2(15f, 10f);
                }
                else if (!player.isFacingRight)
                {
                    rb.linearVelocity = new Vector2(-15f, 10f);
                }
                applyVelCheck = true;
                crack.PlaySound(0.1f, true);
            }

            // On the way down, once the ground ray hits, the tombster spawns the dead prefab under
            // TemporaryObjects and deactivates itself. The pitch and impulse are set on tombDead
            // before Instantiate, so the copy carries the new pitch.
            if (rb.linearVelocityY < 0 && groundCheck)
            {
                tombDead.GetComponent<AudioSource>().pitch = Random.Range(0.8f, 1);
                FindFirstObjectByType<GameController>().Rumble(.03f, .06f, .03f);
                GameObject temporaryObject = GameObject.Find("TemporaryObjects");
                tombDead.GetComponent<Unity.Cinemachine.CinemachineImpulseSource>().GenerateImpulseWithForce(.3f);
                Instantiate(tombDead, transform.position, Quaternion.identity, temporaryObject.transform);
                gameObject.SetActive(false);
            }
        }
    }

    void Animations()
    {
        // Lunge and die share the spin clip and both emit after-images.
        switch (currentState)
        {
            case state.idle:
                Play("Base Layer.idle");
                break;
            case state.lunge:
                Play("Base Layer.tombsterSpin");
                afterImage.CreateAfterImages();
                break;
            case state.walk:
                Play("Base Layer.tombsterWalk");
                break;
            case state.land:
                Play("Base Layer.tombsterLand");
                break;
            case state.die:
                Play("Base Layer.tombsterSpin");
                afterImage.CreateAfterImages();
                break;
        }
    }

    void Play(string newanimation)
    {
        anim.Play(newanimation);
    }

    /// <summary>
    /// Draws the lunge ray in red, the ground ray in green and the separation radius in cyan.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawRay(new Vector2(collider.bounds.center.x, collider.bounds.min.y), Vector2.up * lungeCastDistance);

        Gizmos.color = Color.green;
        Gizmos.DrawRay(collider.bounds.center, Vector2.down * castDistance);

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, separationRadius);
    }

    #endregion
}
