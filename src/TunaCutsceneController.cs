/*
 * Cutscene actor that, on start, locks the player's input for lockInputDuration and switches off
 * its own after-image effect. The public TunaJump turns its body into a dynamic, falling body
 * launched up and to the right.
 */
using UnityEngine;

public class TunaCutsceneController : MonoBehaviour
{
    [Header("References")]
    public Rigidbody2D rb;

    // References
    PlayerController player;
    [Header("Lock Input")]
    public float lockInputDuration;

    // Methods
    void Init()
    {
        // Sets Variables
        player = FindFirstObjectByType<PlayerController>();

        LockInput();
    }

    void Start()
    {
        Init();
    }

    public void TunaJump()
    {
        rb.bodyType = RigidbodyType2D.Dynamic;
        rb.interpolation = RigidbodyInterpolation2D.Interpolate;
        rb.gravityScale = 8;
        // Launches at 15 units per second right and 20 up, with gravity scaled by 8 so the arc is
        // short and steep.
        rb.linearVelocity = new Vector3(15, 20);
    }

    public void LockInput()
    {
        player.DisableInput(lockInputDuration);
        GetComponent<AfterImageController>().enabled = false;
    }
}
