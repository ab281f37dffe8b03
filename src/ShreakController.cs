/*
 * Homing projectile that steers toward the first PlayerController found at start and destroys
 * itself after ten seconds. It spawns an explosion whenever it is destroyed outside a scene
 * unload.
 */
using UnityEngine;

public class ShreakController : MonoBehaviour
{
    [Header("References")]
    public Rigidbody2D rb;
    Transform player;
    
    [Header("Particle References")]
    public GameObject explosion;

    [Header("Shreak")]
    public float shreakSpeed;
    
    void Start()
    {
        Init();
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>()?.transform;

        Destroy(gameObject, 10);
    }

    void Update()
    {
        Follow();
    }

    void Follow()
    {
        // If no player was found at start, player stays null and the velocity is left untouched,
        // so the projectile keeps its current motion.
        if (player != null)
        {
            Vector2 dirToPlayer = (player.position - transform.position).normalized;
            // The velocity changes by at most shreakSpeed per second, so turning from full speed
            // one way to full speed the other way takes about two seconds at any speed.
            rb.linearVelocity = Vector2.MoveTowards(rb.linearVelocity, dirToPlayer * shreakSpeed, shreakSpeed * Time.deltaTime);
        }
    }


    void OnDestroy()
    {
        if (!gameObject.scene.isLoaded) return;
        // Runs on every destroy but a scene unload, including the timeout, so it always explodes.
        Instantiate(explosion, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
    }
}
