using System.Collections;
using UnityEngine;

/// <summary>
/// The player: walks by force toward moveX × walkSpeed, jumps, double-jumps, turns and taunts
/// from its input, takes hits and destroys itself at zero health.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public enum state { idle, walk, jump, fall, djump, turn, taunt }

    [Header("States")]
    public state currentState;

    [Header("References")]
    public Rigidbody2D rb;
    public PlayerSprites sprites;
    public AfterImageController afterImages;
    [HideInInspector] public PlayerInputController input;
    private BoxCollider2D col;

    [Header("Movement")]
    public float walkSpeed = 10f;
    public float jumpSpeed = 20f;
    public float accelRate = 10f;
    public int extraJumps;
    private int airJumpsLeft;

    [Header("Movement Input")]
    public float moveX;
    public float jumpBufferTime = 0.1f;
    private float jumpBufferCount;

    [Header("Checks")]
    public bool isFacingRight = true;
    public bool groundCheck;
    private bool turnCheck;
    public float castDistance = 0.1f;

    [Header("Gravity")]
    public float baseGravity = 8f;
    public float lowGravityMultiplier = 0.3f;
    public float termVel = 30f;
    public bool lowGravity;
    private bool wasLowGravity;

    [Header("Health")]
    public int healthPoints = 4;
    public int maxHealthPoints = 4;
    public float iFrameTime = 1f;
    public float iFrameTimeCount;
    public Vector2 knockback = new Vector2(10f, 10f);
    private bool deathPending;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        col = GetComponent<BoxCollider2D>();
        rb.gravityScale = baseGravity;

        // Game start puts the saved key bindings on the player's own input asset.
        input = new PlayerInputController();
        OptionsController.ApplySavedBindingsTo(input.asset);
        input.Enable();
    }

    private void Update()
    {
        GroundCheck();
        ReadInput();
        Jumping();
        StateTransitions();
        Fall();

        iFrameTimeCount -= Time.deltaTime;
        // Health never sits above the maximum (heals, one-shot curse).
        healthPoints = Mathf.Min(healthPoints, maxHealthPoints);
    }

    private void FixedUpdate()
    {
        Move();
    }

    private void LateUpdate()
    {
        // Zero health kills only if it still holds in the next frame's LateUpdate, so a hit undone
        // in any Update before then (card mantle) does not kill. Callers take a missing player as
        // death; the tally's money penalty and scoreboard count it.
        if (healthPoints <= 0 && deathPending)
        {
            TallyController.deathValue++;
            Destroy(gameObject);
        }
        deathPending = healthPoints <= 0;
    }

    private void OnDestroy()
    {
        input?.Disable();
    }

    private void GroundCheck()
    {
        // Rising counts as airborne, so the first frames of a jump don't land again.
        Bounds b = col.bounds;
        groundCheck = rb.linearVelocity.y <= 0.2f
            && Physics2D.OverlapBox(new Vector2(b.center.x, b.min.y), new Vector2(b.size.x * 0.9f, castDistance), 0f, LayerMask.GetMask("Ground")) != null;

        if (groundCheck)
        {
            airJumpsLeft = 1 + extraJumps;
        }
    }

    private void ReadInput()
    {
        moveX = input.BaseMap.moveX.ReadValue<float>();

        if (input.BaseMap.jumpBuffer.WasPressedThisFrame())
        {
            jumpBufferCount = jumpBufferTime;
        }
        jumpBufferCount -= Time.deltaTime;

        // Turning flips the facing at once; on the ground it also plays the short turn state.
        if ((moveX > 0.1f && !isFacingRight) || (moveX < -0.1f && isFacingRight))
        {
            isFacingRight = !isFacingRight;
            if (groundCheck)
            {
                StartCoroutine(Turn());
            }
        }
    }

    private void Jumping()
    {
        if (jumpBufferCount <= 0f)
            return;

        // A buffered press jumps from the ground, or spends one air jump (1 + extraJumps per airtime).
        if (groundCheck)
        {
            Jump();
            currentState = state.jump;
        }
        else if (airJumpsLeft > 0)
        {
            airJumpsLeft--;
            Jump();
            currentState = state.djump;
        }
    }

    private void Jump()
    {
        jumpBufferCount = 0f;
        groundCheck = false;
        rb.linearVelocityY = jumpSpeed;
    }

    private void StateTransitions()
    {
        if (groundCheck)
        {
            if (turnCheck)
                currentState = state.turn;
            else if (Mathf.Abs(moveX) > 0.1f)
                currentState = state.walk;
            else if (input.BaseMap.tauntCheck.IsPressed())
                currentState = state.taunt;
            else
                currentState = state.idle;
        }
        // In the air a double jump keeps its state until landing.
        else if (currentState != state.djump)
        {
            if (rb.linearVelocity.y > 0f)
                currentState = state.jump;
            else if (rb.linearVelocity.y < 0f)
                currentState = state.fall;
        }

        if (!groundCheck && currentState == state.djump && afterImages != null)
        {
            afterImages.CreateAfterImages();
        }
    }

    private void Move()
    {
        // The force grows with the gap to the target speed, so the player eases toward it.
        float velPower = (moveX * walkSpeed - rb.linearVelocity.x) * accelRate;
        rb.AddForce(velPower * Vector2.right);
    }

    private void Fall()
    {
        // Gravity is written while low gravity lasts and once when it ends, so other outside changes
        // (a boss's zero gravity) hold until the caller restores baseGravity.
        if (lowGravity)
            rb.gravityScale = baseGravity * lowGravityMultiplier;
        else if (wasLowGravity)
            rb.gravityScale = baseGravity;
        wasLowGravity = lowGravity;

        rb.linearVelocityY = Mathf.Max(rb.linearVelocity.y, -termVel);
    }

    private IEnumerator Turn()
    {
        turnCheck = true;
        yield return new WaitForSecondsRealtime(0.09f);
        turnCheck = false;
    }

    /// <summary>
    /// Ignored while iFrameTimeCount > 0; otherwise loses damage health and starts the i-frames.
    /// shouldBounce sends the player up, shouldKnockback pushes it back against its facing.
    /// </summary>
    public void TakeDamage(int damage, bool shouldBounce, bool shouldKnockback)
    {
        if (iFrameTimeCount > 0f)
            return;

        healthPoints -= damage;
        iFrameTimeCount = iFrameTime;

        if (shouldKnockback)
            rb.linearVelocity = new Vector2((isFacingRight ? -1f : 1f) * knockback.x, knockback.y);
        if (shouldBounce)
            rb.linearVelocityY = jumpSpeed;

        // The endless fire and the thorny special react to every hit.
        EndlessWaveController endless = FindAnyObjectByType<EndlessWaveController>();
        if (endless != null)
            endless.OnPlayerHit();
        WeaponController weapons = FindAnyObjectByType<WeaponController>();
        if (weapons != null)
            weapons.ThornySpecial();
    }

    public void DisableInput(float duration)
    {
        StartCoroutine(DisableInputCoroutine(duration));
    }

    private IEnumerator DisableInputCoroutine(float duration)
    {
        input.Disable();
        yield return new WaitForSeconds(duration);
        input.Enable();
    }

    /// <summary>Hides the sprite for duration seconds (run by StartCoroutine on the player).</summary>
    public IEnumerator DisableSprite(float duration)
    {
        sprites.sprite.enabled = false;
        yield return new WaitForSeconds(duration);
        sprites.sprite.enabled = true;
    }
}
