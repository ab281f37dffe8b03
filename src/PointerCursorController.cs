/*
 * Drives a 2D rigidbody so that, while the pointer chases, it faces the player and is pulled by a
 * damped spring toward a point four units from the pointer, along the direction from this object
 * to the player; it is destroyed when the pointer dies and frozen once no player exists.
 */
using UnityEngine;

public class PointerCursorController : MonoBehaviour
{
    [Header("References")] 
    public PointerController pointer;
    public Rigidbody2D rb;
    private PlayerController player;

    [Header("Physics")] 
    public float springStrength = 50f;
    public float dampingFactor = 5f;

    // Start is called before the first frame update
    private void Start ()
    {
        Init();
    }

    private void FixedUpdate ()
    {
        LookAtPhysics();
        Die();
    }

    private void Init ()
    {
        player = FindAnyObjectByType<PlayerController>();
        rb = GetComponent<Rigidbody2D>();
        
        if (rb != null)
        {
            // Gravity and built-in damping are zeroed so only the spring force and its own
            // velocity term move the body.
            rb.gravityScale = 0;
            rb.linearDamping = 0;
            rb.angularDamping = 0;
        }
    }

    private void LookAtPhysics ()
    {
        if (player != null && pointer.currentState == PointerController.state.chase)
        {
            Vector3 aim = player.transform.position - transform.position;
            aim.Normalize();

            // Measuring from the up axis makes local up face the player; a player straight right
            // gives aim (1,0), so -90 degrees.
            float targetAngle = Mathf.Atan2(-aim.x, aim.y) * Mathf.Rad2Deg;
            Quaternion targetRotation = Quaternion.Euler(0f, 0f, targetAngle);
 
            // Quaternion.Lerp clamps t to 1, so this snaps straight to the target rotation.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, 20f);
            
            // define restorative force
            float restLengh = 4;
            // Pull is proportional to the distance from the target point, minus a drag
            // proportional to the current velocity, which keeps the body from oscillating around
            // that point.
            Vector2 springForce = ((Vector2)(pointer.transform.position + aim * restLengh) - rb.position) * springStrength - rb.linearVelocity * dampingFactor;
            rb.AddForce(springForce);
        }
    }

    private void Die()
    {
        if (pointer.currentState == PointerController.state.die)
        {
            Destroy(gameObject);
        }

        if (player == null)
        {
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
        }
    }
}
