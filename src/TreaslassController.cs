/*
 * Drives a ground enemy through a fixed attack routine once the player comes within detectRange.
 * Each Update reads the surroundings, then advances a timed sequence of walks, pauses and hops
 * that ends in two dashes toward the player. After that it applies walking velocity, facing and
 * death handling, in that order. sequenceStep picks the step in NextSequence and stateTimer times
 * it, while coroutines run the attack and the landing and pass control back to NextSequence when
 * they finish. Leaving the screen partway through drops the enemy back to idle at step 0.
 */
using System.Collections;
using UnityEngine;

public class TreaslassController : EnemyController
{
    [Header("References")]
    public Rigidbody2D rb;
    public Animator anim;
    public AfterImageController afterImage;
    
    [Header("Sound References")]
    public SoundEffects walk;
    public SoundEffects land;
    public SoundEffects strafe;
    public SoundEffects ready;
    public SoundEffects attack;
    public SoundEffects death;

    [Header("Particle References")]
    public ParticleSystem dustWalk;
    public ParticleSystem dust;

    [Header("States")]
    public state currentState;
    /// <summary>
    /// The current value picks the animation clip and which parts of Move, Flip and
    /// StateTransitions act. land and attack are entered only through their coroutines.
    /// </summary>
    public enum state
    {
        idle,
        attack,
        strafe,
        walk,
        land,
        die
    }

    [Header("Detect")]
    public float detectRange = 6f;
    bool detectCheck;
    /// <summary>
    /// Counts down each frame while alive. Walk and hop steps move on when it reaches zero, and
    /// idle uses it only after the sequence has started.
    /// </summary>
    float stateTimer;
    /// <summary>
    /// Index into NextSequence's steps 0 to 8. A value of 0 while idle means it is waiting for the
    /// player.
    /// </summary>
    int sequenceStep;
    /// <summary>
    /// Keeps its last value while player is null, and is 0 before any player has been seen.
    /// </summary>
    int dirToPlayer;

    [Header("Movement")]
    public float walkSpeed;
    public float strafeSpeed;
    public float acceleration;
    public float stopDist;

    [Header("Ground Check")]
    public float castDistance;
    bool groundCheck;

    public float wallCastDistance;
    public LayerMask wallMask;

    [Header("Death")]
    bool applyVelCheck;

    protected override void Start()
    {
        base.Start();
        Init();
    }

    protected override void Update()
    {
        base.Update();

        // Animations runs before the state updates, so each frame's clip follows the state left by
        // the previous frame.
        Animations();

        GetInput();
        StateTransitions();
        Move();
        Flip();
        Death();
    }

    void Init()
    {
        walk.sound.enabled = false;
        stateTimer = Random.Range(0f, 1.5f);
    }

    void GetInput()
    {
        // True while any collider on the Player layer overlaps the circle around this enemy's
        // collider center.
        detectCheck = Physics2D.OverlapCircle(collider.bounds.center, detectRange, LayerMask.GetMask("Player"));

        if (player != null)
        {
            dirToPlayer = player.transform.position.x > transform.position.x ? 1 : -1;
        }

        groundCheck = Physics2D.Raycast(collider.bounds.center, Vector2.down, castDistance, LayerMask.GetMask("Ground"));
    }

    /// <summary>
    /// Casts from the collider center toward the given side, for wallCastDistance against wallMask.
    /// Hops use it to skip a jump into a wall.
    /// </summary>
    bool WallCheck(int dir)
    {
        return Physics2D.Raycast(collider.bounds.center, Vector2.right * dir, wallCastDistance, wallMask);
    }

    /// <summary>
    /// Casts down from a point 0.1 past the collider's side edge in the given direction. It returns
    /// false when no ground lies just ahead, which means a ledge.
    /// </summary>
    bool EdgeCheck(int dir)
    {
        return Physics2D.Raycast((Vector2)collider.bounds.center + (Vector2.right * dir * (collider.bounds.extents.x + 0.1f)), Vector2.down, castDistance, LayerMask.GetMask("Ground"));
    }

    void ResetToIdle()
    {
        sequenceStep = 0;
        currentState = state.idle;
        rb.linearVelocity = Vector2.zero;
        immuneToDamage = false;
        walk.sound.enabled = false;
        dustWalk.Stop();
        // Stopping coroutines cancels an attack or a landing in progress, so neither can call
        // NextSequence after the reset.
        StopAllCoroutines();
    }

    void StateTransitions()
    {
        if (deathCheck == false)
        {
            // Any active step is dropped while the sprite is off camera but enabled, so the
            // routine starts over from waiting for the player.
            if (currentState != state.idle && currentState != state.die && sprite.isVisible == false && sprite.enabled)
            {
                ResetToIdle();
                return;
            }

            stateTimer -= Time.deltaTime;
            if (currentState == state.idle)
            {
                // At step 0 the idle state waits for detection. At any later step it is a timed
                // pause that moves on when stateTimer runs out.
                if (sequenceStep > 0 && stateTimer <= 0)
                {
                    sequenceStep++;
                    NextSequence();
                }
                else if (sequenceStep == 0 && detectCheck)
                {
                    // Runs step 0 without incrementing, so the first step is the opening walk.
                    NextSequence();
                }
            }
            else if (currentState == state.walk)
            {
                walk.sound.enabled = true;
                if (!dustWalk.isPlaying)
                {
                    dustWalk.Play();
                }

                if (stateTimer <= 0)
                {
                    sequenceStep++;
                    NextSequence();
                }
            }
            else if (currentState == state.strafe)
            {
                // A hop that is falling onto ground lands before the timer is checked. Land
                // changes the state at once, so it starts only once per hop. If the 0.3 s timer
                // runs out first, the next step begins while still in the air.
                if (groundCheck && rb.linearVelocity.y < 0)
                {
                    StartCoroutine(Land());
                }
                else if (stateTimer <= 0)
                {
                    sequenceStep++;
                    NextSequence();
                }
            }

            if (currentState != state.walk)
            {
                walk.sound.enabled = false;
                dustWalk.Stop();
            }

            if (currentState == state.attack)
            {
                afterImage.CreateAfterImages();
            }
        }
        else if (deathCheck)
        {
            currentState = state.die;
        }
    }

    void NextSequence()
    {
        // Each case sets a state and its duration. The order is a walk, a pause, two hops away
        // from the player, a pause, a short walk, a pause, one hop toward the player, then the
        // attack.
        switch (sequenceStep)
        {
            // Walk Away
            case 0:
                currentState = state.walk;
                stateTimer = 1.5f;
                break;
            
            // Idle Away
            case 1:
                currentState = state.idle;
                stateTimer = 0.1f;
                break;
            
            // Strafe Away 1
            case 2:
                // A wall on the hop side skips the hop by advancing and recursing. With a wall
                // behind the enemy, both hops away are skipped and it lands on the pause at step
                // 4.
                if (WallCheck(-dirToPlayer))
                {
                    sequenceStep++;
                    NextSequence();
                }
                else
                {
                    currentState = state.strafe;
                    Strafe(-dirToPlayer * strafeSpeed);
                    stateTimer = 0.3f;
                }
                break;
            
            // Strafe Away 2
            case 3:
                if (WallCheck(-dirToPlayer))
                {
                    sequenceStep++;
                    NextSequence();
                }
                else
                {
                    currentState = state.strafe;
                    Strafe(-dirToPlayer * strafeSpeed);
                    stateTimer = 0.3f;
                }
                break;
            
            // Idle
            case 4:
                currentState = state.idle;
                stateTimer = 0.1f;
                break;
            
            // Walk
            case 5:
                currentState = state.walk;
                stateTimer = 0.5f;
                break;

            // Idle
            case 6:
                currentState = state.idle;
                stateTimer = 0.1f;
                break;

            // Strafe 1
            case 7:
                if (WallCheck(dirToPlayer))
                {
                    sequenceStep++;
                    NextSequence();
                }
                else
                {
                    currentState = state.strafe;
                    Strafe(dirToPlayer * strafeSpeed);
                    stateTimer = 0.3f;
                }
                break;
            
            // Attack
            case 8:
                StartCoroutine(Attack());
                break;
            
            // Reset
            default:
                // Any step past 8 starts over, waiting for detection.
                sequenceStep = 0;
                currentState = state.idle;
                break;
        }
    }

    void Strafe(float vel)
    {
        // Mathf.Sign returns 1 for 0, so a zero velocity checks the right side.
        int dir = (int)Mathf.Sign(vel);
        
        // Edge check
        if (!EdgeCheck(dir))
        {
            // With no ground ahead, the hop goes straight up instead of over the ledge.
            vel = 0;
        }

        // The fixed upward speed of 8 makes every strafe a hop. Move leaves velocity alone during
        // strafe, so the arc continues until landing.
        rb.linearVelocity = new Vector2(vel, 8);
        strafe.PlaySound(0.2f, true);
        dust.Play();
    }

    IEnumerator Attack()
    {
        // The timeline is a 0.4 s wind-up, a dash at 15 for 0.2 s, a dash at 20 for 0.3 s, then a
        // stop, 0.9 s in all. dirToPlayer is read again at each dash, so the second dash follows a
        // player who has crossed over.
        currentState = state.attack;
        ready.PlaySound(0.15f, false);
        yield return new WaitForSeconds(0.4f);

        rb.linearVelocity = new Vector2(dirToPlayer * 15, rb.linearVelocity.y);
        attack.PlaySoundOneShot(0.2f, true);
        yield return new WaitForSeconds(0.2f);

        rb.linearVelocity = new Vector2(dirToPlayer * 20, rb.linearVelocity.y);
        attack.PlaySoundOneShot(0.2f, true);
        yield return new WaitForSeconds(0.3f);

        rb.linearVelocityX = 0;

        // Going back to step 0 and calling NextSequence starts the opening walk at once, so after
        // an attack the cycle repeats without waiting for detection.
        sequenceStep = 0;
        NextSequence();
    }

    IEnumerator Land()
    {
        currentState = state.land;
        rb.linearVelocityX = 0;
        land.PlaySound(0.3f, true);
        yield return new WaitForSeconds(0.3f);
        // Moves past the hop step that led to this landing.
        sequenceStep++;
        NextSequence();
    }

    void Move()
    {
        if (player != null)
        {
            // These states set velocity themselves. Returning early keeps MoveTowards from
            // cancelling hops, dashes and the death launch.
            if (
                currentState == state.strafe || 
                currentState == state.land || 
                currentState == state.attack || 
                currentState == state.die
                )
            {
                return;
            }

            // Outside walking the target is 0, so idle eases the enemy to a stop at the
            // acceleration rate.
            float vel = 0;
            if (currentState == state.walk)
            {
                // Farther than stopDist it walks toward the player, and at or within stopDist it
                // walks away. For example, with stopDist 3 and the player 2 units to the right,
                // vel is -walkSpeed.
                vel = (Mathf.Abs(player.transform.position.x - transform.position.x) > stopDist) ? (dirToPlayer * walkSpeed) : (-dirToPlayer * walkSpeed);
                
                // Edge check
                if (!EdgeCheck((int)Mathf.Sign(vel)))
                {
                    // A ledge on the side it walks to turns it around, so it backs away from a
                    // ledge on the player's side even when the player is far off, and never backs
                    // off a ledge behind it.
                    vel = -vel;
                }
            }

            // Horizontal velocity moves toward the target by at most acceleration per second, and
            // vertical velocity is kept.
            float velX = Mathf.MoveTowards(rb.linearVelocity.x, vel, acceleration * Time.deltaTime);
            rb.linearVelocity = new Vector2(velX, rb.linearVelocity.y);
        }
    }

    void Flip()
    {
        // Facing stays fixed during hops and death.
        if (currentState == state.strafe || currentState == state.die)
        {
            return;
        }

        // flipX is set whenever the player is to the right.
        sprite.flipX = (dirToPlayer == 1);
    }

    void Death()
    {
        if (currentState == state.die)
        {
            // Runs every frame in the die state, so coroutines and effects stay stopped.
            // applyVelCheck makes sure the launch below happens only once.
            StopAllCoroutines();
            walk.sound.enabled = false;
            collider.enabled = false;
            dust.Stop();
            dustWalk.Stop();
            // The first of these calls removes the object two seconds after the die state begins.
            Destroy(gameObject, 2f);

            if (!applyVelCheck)
            {
                rb.gravityScale = 4.5f;
                death.PlaySound(0.2f, false);
                // The integer Random.Range excludes its upper bound, so dir is 0 or 1 and the body
                // is thrown right or left with equal odds.
                int dir = Random.Range(0, 2);
                if (dir == 0)
                {
                    rb.linearVelocity = new Vector2(15, 10);
                }
                else if (dir == 1)
                {
                    rb.linearVelocity = new Vector2(-15, 10);
                }
                applyVelCheck = true;
            }
        }
    }

    void Animations()
    {
        switch (currentState)
        {
            case state.idle:
                anim.Play("Base Layer.treasureIdle");
                break;
            case state.attack:
                anim.Play("Base Layer.treasureAttack");
                break;
            case state.strafe:
                anim.Play("Base Layer.treasureStrafe");
                break;
            case state.walk:
                anim.Play("Base Layer.treasureWalk");
                break;
            case state.land:
                anim.Play("Base Layer.treasureLand");
                break;
            case state.die:
                anim.Play("Base Layer.treasureDie");
                break;
        }
    }

    private void OnDrawGizmos()
    {
        // Detect Check
        Gizmos.color = Color.red;
        // The wall rays are drawn on both sides because WallCheck may cast either way.
        Gizmos.DrawWireSphere(collider.bounds.center, detectRange);

        // Ground Check
        Gizmos.color = Color.green;
        Gizmos.DrawRay(collider.bounds.center, Vector2.down * castDistance);
    
        // Wall Check
        Gizmos.color = Color.blue;
        Gizmos.DrawRay(collider.bounds.center, Vector2.right * wallCastDistance);
        Gizmos.DrawRay(collider.bounds.center, Vector2.left * wallCastDistance);
    }
}
