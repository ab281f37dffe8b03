using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// This script handles movement, animation, and state transitions for the Clam.
public class ClamController : EnemyController
{
    // The list of states for the Clam
    public enum state { idle, lunge, die}

    [Header("States")]
    public state currentState; // The current state of the Clam

    [Header("References")]
    public Animator anim; // The animator of the Clam

    [Header("Sound References")]
        public SoundEffects jawsnap;
        public SoundEffects whoosh;

    [Header("Lunge")]
    public float lungeCastDistance; // The distance of the ray casted to check if the Clam can lunge
    private bool lungeCheck; // Bool to tell the Clam if its close to the player or not
    private bool hasLunged;

    protected override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
        GetInput();
        // Transitions run before Death, so a clam marked dead is destroyed in the same frame.
        StateTransitions();
        Animations();
        Death();
    }

    // This method casts a raycast for the Clam and gets the outputs of said raycast
    private void GetInput()
    {
        // Ray to see if the Clam can lunge 
        lungeCheck = Physics2D.Raycast(new Vector2(collider.bounds.center.x, collider.bounds.min.y), Vector2.up, lungeCastDistance, LayerMask.GetMask("Player"));
    }

    // This method handles the Clam's state transitions
    private void StateTransitions()
    {
        if (!deathCheck)
        {
            // Switches the Clam to its lunge state and adjusts its gravity while it is in the air
            if (lungeCheck)
            {
                currentState = state.lunge;
                
                // hasLunged is never reset, so the clam leaps and bites only once per lifetime,
                // even if the player passes over it again.
                if (!hasLunged)
                {
                    Lunge();
                    StartCoroutine(LungeAnimation());
                    hasLunged = true;
                }
                
                if (this.GetComponent<Rigidbody2D>() == null)
                {
                    this.gameObject.AddComponent<Rigidbody2D>();
                }
                Rigidbody2D rb = this.GetComponent<Rigidbody2D>();
                // Heavier gravity while rising (6) than while falling (2.5) gives a quick snap up
                // and a slower drop. This only runs while the ray still sees the player.
                if (rb.linearVelocity.y > 0)
                {
                    rb.gravityScale = 6;
                }
                if (rb.linearVelocity.y < 0)
                {
                    rb.gravityScale = 2.5f;
                }
            }
            // The state never returns to idle, so torque keeps being added every frame after the
            // lunge, even once the player has left the ray.
            if (currentState == state.lunge)
            {
                this.GetComponent<Rigidbody2D>().AddTorque(6f);
            }
        }
        else if (deathCheck) { currentState = state.die;}
    }

    private void Lunge()
    {
        if (this.GetComponent<Rigidbody2D>() == null)
        {
            this.gameObject.AddComponent<Rigidbody2D>();
        }
        Rigidbody2D rb = this.GetComponent<Rigidbody2D>(); 
        // Keeps any horizontal velocity and sets an upward speed of 5.
        rb.linearVelocity = new Vector2(rb.linearVelocityX, 5f);
        rb.interpolation = RigidbodyInterpolation2D.Interpolate;
    }
    
    IEnumerator LungeAnimation()
    {
        // The bite lands 0.3 s after the leap and can hurt the player for only 0.05 s after that.
        yield return new WaitForSeconds(0.3f);
        impulse.GenerateImpulse(1f);
        jawsnap.PlaySound(0.035f);
        canHurtPlayer = true;
        FindFirstObjectByType<GameController>().Rumble(0.03f, 0.06f, 0.04f);
        yield return new WaitForSeconds(0.05f);
        canHurtPlayer = false;
    }

    // This method handles deleting the Clam game object
    private void Death()
    {
        if (currentState == state.die)
        {
            Destroy(this.gameObject);
        }
    }

    // This method determines which animation the Clam should play based off of its state
    private void Animations()
    {
        switch (currentState)
        {
            case state.idle:
                Play("Base Layer.clamIdle");
                break;
            case state.lunge:
                Play("Base Layer.clamShut");
                break;
        }
    }

    // This method plays the new animation
    private void Play(string newanimation)
    {
        anim.Play(newanimation);
    }

    // This method draws the debug ray used for the Clam's lunge check
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // This must match the ray origin and length in GetInput.
        Gizmos.DrawRay(new Vector2(collider.bounds.center.x, collider.bounds.min.y), Vector2.up * lungeCastDistance);
    }
}
