/*
 * Makes a watcher that appears on the player now and then with a weapon that can be grabbed; it
 * deals damage unless that weapon is grabbed before the watcher leaves. While hidden, Move keeps
 * it hovering 8 units left of the player. Cooldown counts down a random appear delay, then shows
 * the sprite and text and spawns a weapon that is linked back to this instance and destroyed after
 * watcherCooldown seconds. When the visible time runs out, isHeld, which the weapon sets, decides
 * whether the player takes 2 damage.
 */
using Steamworks;
using UnityEngine;

public class WatcherController : MonoBehaviour
{
    [Header("References")]
    public GameObject watcherWeapon;
    public SpriteRenderer sprite;
    public GameObject textIndicator;

    Transform player;

    [Header("Sound References")]
    public SoundEffects watcher;

    [Header("Watcher")]
    public bool isHeld;
    public float watcherCooldown;
    public float appearCooldown;

    float watcherCooldownCount;
    float appearCooldownCount;
    bool watcherVisible;

    void Start()
    {
        Init();
    }

    void Init()
    {
        PlayerController pc = FindFirstObjectByType<PlayerController>();
        if (pc != null)
        {
            player = pc.transform;
        }
        ResetState();
    }

    void OnEnable()
    {
        if (player == null)
        {
            PlayerController pc = FindFirstObjectByType<PlayerController>();
            if (pc != null)
            {
                player = pc.transform;
            }
        }
        ResetState();
    }

    void OnDisable()
    {
        watcherVisible = false;
        sprite.enabled = false;
        textIndicator.SetActive(false);
    }

    void ResetState()
    {
        watcherVisible = false;
        sprite.enabled = false;
        textIndicator.SetActive(false);
        watcherCooldownCount = watcherCooldown;
        // The appear delay is appearCooldown plus or minus up to 2 s, never below 0.5 s.
        appearCooldownCount = Mathf.Max(0.5f, appearCooldown + Random.Range(-2f, 2f));
    }

    void Update()
    {
        Move();
        Cooldown();
    }

    void Move()
    {
        // Movement stops while visible, so the watcher stays where it appeared.
        if (player != null && !watcherVisible)
        {
            Vector3 targetPosition = player.position + Vector3.left * 8;
            transform.position = targetPosition + Random.insideUnitSphere * 0.2f;
        }
    }

    void Cooldown()
    {
        if (player == null)
        {
            return;
        }

        if (!watcherVisible)
        {
            appearCooldownCount -= Time.deltaTime;

            if (appearCooldownCount <= 0f)
            {
                watcher.PlaySound(0.2f, false);
                transform.position = player.position;
                sprite.enabled = true;
                textIndicator.SetActive(true);
                watcherVisible = true;
                // Reset on appearing so that a grab counts only for the current appearance (the old
                // weapon lives to the end of the frame the watcher hides in, and may grab once more).
                isHeld = false;
                appearCooldownCount = Mathf.Max(0.5f, appearCooldown + Random.Range(-2f, 2f));

                GameObject w = Instantiate(watcherWeapon, transform.position, Quaternion.identity, GameObject.Find("PersistentWeapons").transform);
                w.GetComponent<WatcherWeaponController>().watcher = this;
                // The weapon's lifetime equals the visible time, so it goes away at about the time
                // the watcher hides.
                Destroy(w, watcherCooldown);
            }
        }
        else
        {
            watcherCooldownCount -= Time.deltaTime;

            if (watcherCooldownCount <= 0f)
            {
                sprite.enabled = false;
                textIndicator.SetActive(false);
                if (!isHeld)
                {
                    // Damage goes through the PlayerController on the player's transform; a weapon
                    // that was never grabbed costs 2.
                    player.GetComponent<PlayerController>().TakeDamage(2, false, false);
                }
                watcherVisible = false;
                watcherCooldownCount = watcherCooldown;
            }
        }
    }
}
