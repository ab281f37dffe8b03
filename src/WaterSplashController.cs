/*
 * Spawns a splash effect and sound where a rigidbody crosses the water's trigger, downward on
 * entry or upward on exit. A ready flag, set 0.1 seconds after Start and re-armed 0.3 seconds
 * after each splash, throttles splashes.
 */
using UnityEngine;

public class WaterSplashController : MonoBehaviour
{
    [Header("References")]
    public GameObject waterSplash;
    private Transform temporaryObjects;
    [Header("Surface")]
    public float surfaceLevel;
    [Header("Sound References")]
    public SoundEffects splash2;
    [Header("Checks")]
    private bool splashReady;
    void Start()
    {
        Init();
    }
    void Init()
    {
        // Splashes are parented under TemporaryObjects if it exists; otherwise the null parent
        // leaves them at the scene root.
        temporaryObjects = GameObject.Find("TemporaryObjects")?.transform;
        Invoke("SetReady",0.1f);
    }
    void SetReady()
    {
        splashReady = true;
    }
    void OnTriggerEnter2D(Collider2D collision)
    {
        if(!splashReady) return;
        
        Rigidbody2D rb = collision.attachedRigidbody;
        if(rb == null) return;

        if(rb.linearVelocity.y < 0)
        {
            SpawnSplash(collision);
        }
    }
     void OnTriggerExit2D(Collider2D collision)
    {
        if(!splashReady) return;

        Rigidbody2D rb = collision.attachedRigidbody;
        if(rb == null) return;

        if(rb.linearVelocity.y > 0)
        {
            SpawnSplash(collision);
        }
    }
    void SpawnSplash(Collider2D collision)
    {
        // X follows the crossing object, and Y is the water's position plus surfaceLevel, so
        // splashes sit on the surface line.
        Vector2 spawnPosition = new Vector2(collision.transform.position.x,transform.position.y + surfaceLevel);
        Instantiate(waterSplash,spawnPosition,Quaternion.identity,temporaryObjects).hideFlags = HideFlags.DontSave;
        splash2.PlaySoundOneShot(0.125f,true);
        splashReady = false;
        Invoke("SetReady",0.3f);
    }
}
