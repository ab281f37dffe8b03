/*
 * Spinning seed projectile: it spins at a fixed rate until it first touches the Ground layer, then
 * stops. When it is destroyed outside a scene unload, it spawns a cactus below itself and a hit
 * effect.
 */
using UnityEngine;

public class SeedController : MonoBehaviour
{
    [Header("References")]
    public GameObject cactus;
    public Rigidbody2D rb;

    [Header("Particle References")]
    public GameObject hitParticle;

    [Header("Checks")]
    bool hasLanded;
    
    void Start()
    {
        Init();
    }

    void Init()
    {
        Destroy(gameObject, 8);
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (!hasLanded && collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            // Only the first Ground contact counts. Once hasLanded is set, Rotate stops reapplying
            // the 1250 spin each frame, so this zero sticks.
            rb.angularVelocity = 0;
            hasLanded = true;
        }
    }

    void Update()
    {
        Rotate();
    }

    void Rotate()
    {
        if (!hasLanded)
            rb.angularVelocity = 1250;
    }

    void OnDestroy()
    {
        if (!gameObject.scene.isLoaded) return;
        // The cactus is placed 35 units straight below wherever the seed ends up.
        Vector3 spawnPos = transform.position + (Vector3.down * 35);
        // Runs on any destroy but a scene unload, including the 8-second timeout, so every seed
        // leaves a cactus and a hit effect.
        Instantiate(cactus, spawnPos, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        Instantiate(hitParticle, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
    }
}
