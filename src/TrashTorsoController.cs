/*
 * Drives a boss segment that hops toward the player. Each frame, GetInput samples ground contact
 * and ticks the lunge cooldown. StateTransitions then launches a lunge when the segment is
 * grounded and ready, and plays the landing effects on the first grounded frame after being
 * airborne.
 */
using Unity.Cinemachine;
using UnityEngine;

public class TrashTorsoController : TrashBossSegmentController
{
    public enum state
    {
        idle,
        lunge
    }

    [Header("References")]
    public Rigidbody2D rb;
    public CinemachineImpulseSource landshake;
    Transform playerTransform;

    [Header("Sound References")]
    public SoundEffects land;
    public SoundEffects jump;

    [Header("States")]
    public state currentState;

    [Header("Lunge")]
    public Vector2 lungeDir;
    float lungeCooldownCount;
    public float lungeCooldown;

    [Header("Ground Check")]
    public float castDistance;
    /// <summary>
    /// Starting true means a segment that begins on the ground does not register a landing on its
    /// first frame.
    /// </summary>
    bool groundCheck = true;
    bool wasGroundedLastFrame;
    bool landCheck;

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
    }

    void Init()
    {
        // Starting at a third of the full cooldown and counting down at twice real time, the first
        // lunge comes after lungeCooldown / 6 seconds; a cooldown of 3 gives half a second.
        lungeCooldownCount = lungeCooldown / 3;
        if (playerTransform == null)
        {
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            if (playerObject != null) playerTransform = playerObject.transform;
        }
    }

    void GetInput()
    {
        wasGroundedLastFrame = groundCheck;

        // The probe sits at the bottom middle of the collider's bounds and only hits the Ground
        // layer.
        Vector2 origin = collider.bounds.center;
        origin.y -= collider.bounds.extents.y;
        groundCheck = Physics2D.OverlapCircle(origin, castDistance, LayerMask.GetMask("Ground"));

        lungeCooldownCount -= 2 * Time.deltaTime;
        // True only on the frame the segment goes from airborne to grounded.
        landCheck = groundCheck && !wasGroundedLastFrame;
    }

    void StateTransitions()
    {
        if (groundCheck) 
        { 
            currentState = state.idle;
            if (lungeCooldownCount < 0 && !deathCheck) 
            { 
                Lunge();
                jump.sound.enabled = true;
                jump.PlaySound(0.2f, false);
                landshake.GenerateImpulse(0.5f);

                currentState = state.lunge;
            }
        }
        else
        {
            currentState = state.lunge;
        }

        if (landCheck)
        {
            land.PlaySound(0.1f, false);
            jump.sound.enabled = false;
            landshake.GenerateImpulseWithForce(2);
        }
    }

    void Lunge()
    {
        if (playerTransform == null) return;

        // Sign yields 1 when the player is directly above, so the lunge then goes right.
        float direction = Mathf.Sign(playerTransform.position.x - transform.position.x);

        rb.linearVelocity = new Vector2(lungeDir.x * direction, lungeDir.y);
        Vector3 scale = transform.localScale;
        scale.x = -Mathf.Abs(scale.x) * direction;
        transform.localScale = scale;

        // The next wait varies by 0.4 either way, which is 0.2 seconds at the doubled countdown
        // rate.
        lungeCooldownCount = Random.Range(lungeCooldown - 0.4f, lungeCooldown + 0.4f);
    }

    void OnDrawGizmos()
    {
        if (collider == null) return;

        Gizmos.color = Color.cyan;

        Vector2 origin = collider.bounds.center;
        origin.y -= collider.bounds.extents.y;
        Gizmos.DrawWireSphere(origin, castDistance);
    }
}
