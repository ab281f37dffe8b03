/*
 * Controls an enemy that stays still until the player enters a box above it, then leaps upward
 * with a random sideways speed, spinning and firing its gun on the way down. Update refreshes the
 * detection flag, then StateTransitions switches between idle and leap, or replaces the enemy with
 * a dead object once deathCheck is set. Idle freezes the body and counts down a cooldown. A leap
 * ends when the sprite falls below the camera's bottom edge, and the cooldown then restarts at a
 * third of its full length.
 */
using UnityEngine;

public class ShrimpiteController : EnemyController
{
    [Header("States")]
    public state currentState;
    public enum state { idle, leap, die };

    [Header("References")]
    public GameObject shrimpDead;
    public Rigidbody2D rb;
    public ShrimpiteGunController gun;

    [Header("Sound References")]
    public SoundEffects splash;

    [Header("Detect")]
    public float detectWidth;
    public float detectHeight;
    private bool detectCheck;

    [Header("Leap")]
    public float leapSpeed;
    public float leapCooldown;
    /// <summary>
    /// Starts at 2, so a fresh enemy waits 2 seconds before its first leap.
    /// </summary>
    private float leapCooldownCount = 2f;

    [Header("Gun")]
    public float shotDelay = 0.15f;
    private int shotsFired = 0;
    private float shotTimer = 0f;

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        GetInput();
        StateTransitions();
    }

    void GetInput()
    {
        // The box is centred half its height above the collider centre, so its bottom edge sits at
        // that centre and it only covers the space above.
        this.detectCheck = Physics2D.OverlapBox(
            this.collider.bounds.center + Vector3.up * detectHeight / 2,
            new Vector2(detectWidth, detectHeight),
            0f, LayerMask.GetMask("Player"));
    }

    void StateTransitions()
    {
        if (!this.deathCheck)
        {
            if (this.currentState == state.idle)
            {
                this.leapCooldownCount -= Time.deltaTime;

                // Freeze movement
                this.rb.gravityScale = 0;
                // Gravity and velocities are zeroed every idle frame, so the body hangs in place.
                this.rb.linearVelocity = Vector2.zero;
                this.rb.angularVelocity = 0;
                this.gun.rb.angularVelocity = 0;

                if (this.detectCheck && this.leapCooldownCount < 0)
                {
                    Leap();
                    this.currentState = state.leap;
                    this.leapCooldownCount = this.leapCooldown;
                }
            }
            else if (this.currentState == state.leap)
            {
                // Spin
                this.rb.AddTorque(1f);
                this.gun.rb.AddTorque(-1f);
                this.rb.gravityScale = 6f;

                // Checked only while falling, since a rising body starts below the camera edge as
                // well.
                if (this.rb.linearVelocityY < 0)
                {
                    float cameraBottomEdge = Camera.main.ViewportToWorldPoint(Vector3.zero).y;

                    if (GetComponent<Renderer>().bounds.max.y < cameraBottomEdge)
                    {
                        // With leapCooldown 3, the next leap can come after 1 s.
                        this.leapCooldownCount = leapCooldown / 3;
                        this.currentState = state.idle;
                    }
                }
            }
        }
        else if (this.deathCheck)
        {
            this.currentState = state.die;
            Death();
        }

        // Gun
        if (this.currentState == state.leap && !this.deathCheck)
        {
            // At most two shots per leap, spaced shotDelay apart and fired only while descending;
            // Leap sets the timer, so the first shot comes about shotDelay after the fall begins.
            if (this.rb.linearVelocityY <= 0f)
            {
                if (this.shotsFired < 2 && this.shotTimer <= 0f)
                {
                    if (this.gun != null)
                    {
                        this.gun.shootRequest = true;
                        this.shotsFired++;
                        this.shotTimer = this.shotDelay;
                    }
                }
                else
                {
                    this.shotTimer -= Time.deltaTime;
                }
            }
        }
        else
        {
            // The counters reset whenever the enemy is not leaping, ready for the next leap.
            this.shotsFired = 0;
            this.shotTimer = 0f;
        }
    }

    void Death()
    {
        // The dead object is parented under the scene object named TemporaryObjects, which is
        // looked up by name on each death.
        GameObject parentObject =
            GameObject.Find("TemporaryObjects");
        Instantiate(shrimpDead, transform.position,
            Quaternion.identity, parentObject.transform);
        Destroy(gameObject);
    }

    void Leap()
    {
        this.rb.linearVelocityY = 
            this.leapSpeed;
        this.rb.linearVelocityX =
            Random.Range(-6f, 6f);
        this.splash.PlaySound(0.3f, true);

        this.shotsFired = 0;
        this.shotTimer =
            this.shotDelay;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Draws the same box that GetInput tests.
        Gizmos.DrawWireCube(this.collider.bounds.center
            + Vector3.up * detectHeight / 2,
            new Vector3(detectWidth, detectHeight));
    }
}
