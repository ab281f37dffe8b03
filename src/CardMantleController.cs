/*
 * A companion object that trails the player at a random offset and absorbs one hit. The offset is
 * re-rolled every half second. Each frame it compares the player's health with the previous
 * frame's value. On a drop it restores the lost health and destroys itself with hit-stop, a sound,
 * a camera shake and a white flash. Init must run before Update, because every per-frame step
 * reads the cached player.
 */
using UnityEngine;
using Unity.Cinemachine;

public class CardMantleController : MonoBehaviour
{
    [Header("References")]
    public CinemachineImpulseSource impulse;
    private PlayerController player;

    [Header("Sound References")]
    public SoundEffects mantle;

    [Header("Particle References")]
    public GameObject whiteScreen;

    [Header("Wander")]
    private Vector3 wanderTarget;
    private float wanderTimer;
    /// <summary>
    /// Seconds between new offsets; Wander adds deltaTime and re-rolls once the sum reaches this.
    /// </summary>
    private float wanderInterval = 0.5f;
    private float wanderRadius = 5f;

    [Header("Shield")]
    private bool alive = true;
    private int previousHealth;
    void Start()
    {
        Init();
    }

    void Update()
    {
        Wander();
        Follow();
        ShieldCheck();
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>();
        previousHealth = player.healthPoints;
        PickWanderTarget();
    }

    void Follow()
    {
        Vector3 targetPos = player.transform.position + wanderTarget;
        // A lerp factor of deltaTime * 10 covers about a sixth of the remaining distance per frame
        // at 60 fps, so the object eases toward each new offset instead of jumping.
        transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * 10f);
    }

    void Wander()
    {
        wanderTimer += Time.deltaTime;
        if (wanderTimer >= wanderInterval)
        {
            wanderTimer = 0f;
            PickWanderTarget();
        }
    }

    void PickWanderTarget()
    {
        Vector2 randomPoint = Random.insideUnitCircle * wanderRadius;
        wanderTarget = new Vector3(randomPoint.x, randomPoint.y, 0f);
    }

    void ShieldCheck()
    {
        if (!alive) return;
        // Only a drop below the last recorded value triggers the shield; health gains just raise
        // the baseline below.
        if (player.healthPoints < previousHealth)
        {
            player.healthPoints = previousHealth;
            Die();
        }
        previousHealth = player.healthPoints;
    }

    void Die()
    {
        FindFirstObjectByType<GameController>().HitStop(0.2f);
        mantle.PlaySound(0.35f, false);
        this.GetComponent<SpriteRenderer>().enabled = false;
        impulse.GenerateImpulse(1f);
        Instantiate(whiteScreen, this.transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        // Clearing alive keeps ShieldCheck from absorbing more hits during the second before
        // Destroy runs.
        alive = false;
        Destroy(gameObject, 1f);
    }
}
