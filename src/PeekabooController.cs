/*
 * Drives a creature that holds still while the player faces it and chases once the player looks
 * away. Each frame, TrackHistory records its own position, then Peekaboo checks facing. Half a
 * second of looking away starts the chase: the black screen and looping sound turn on, the chase
 * sprite is shown and the hitbox is enabled. When the player faces it again, it drifts back to
 * where it stood about 1.5 s earlier, read from a two-second history, and the idle sprite returns.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class PeekabooController : MonoBehaviour
{
    [Header("References")]
    public ConstantHitboxController hitbox;
    public GameObject blackScreen;
    public SpriteRenderer sprite;
    public Sprite peekabooIdle;
    public Sprite peekabooChase;

    PlayerController player;

    [Header("Sound References")]
    public SoundEffects peekaboo;

    [Header("Peekaboo")]
    public float moveSpeed;

    /// <summary>
    /// Holds this object's own positions with timestamps; entries older than 2 s are dropped each
    /// frame right after the new one is added.
    /// </summary>
    List<(Vector2 pos, float time)> posHistory = new List<(Vector2, float)>();
    float chaseDelay;
    Vector2 retreatTarget;
    bool hasChased;

    void Start()
    {
        Init();
    }

    void Update()
    {
        TrackHistory();
        Peekaboo();
    }

    void OnEnable()
    {
        // On the first enable Start has not run yet, so player is still null and Init does the
        // placing instead.
        if (player != null)
        {
            Vector3 pos = new Vector3(player.transform.position.x + -20f + Random.Range(-3f, 3f), 5f);
            transform.position = pos;
            retreatTarget = pos;
        }
    }

    void OnDisable()
    {
        if (player != null)
        {
            Vector3 pos = new Vector3(player.transform.position.x + -20f + Random.Range(-3f, 3f), 5f);
            transform.position = pos;
        }
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>();

        chaseDelay = 1f;

        if (player != null)
        {
            Vector3 pos = new Vector3(player.transform.position.x + -20f + Random.Range(-3f, 3f), 5f);
            transform.position = pos;
            retreatTarget = pos;
        }
    }

    void TrackHistory()
    {
        posHistory.Add((transform.position, Time.time));
        posHistory.RemoveAll(e => Time.time - e.time > 2f);
    }

    void Peekaboo()
    {
        if (player == null)
        {
            return;
        }

        if (!IsPlayerFacingMe())
        {
            // Draining at twice real time from its reset value of 1, this starts the chase after
            // 0.5 s of the player looking away.
            chaseDelay -= Time.deltaTime * 2;

            if (chaseDelay <= 0f)
            {
                if (!hasChased)
                {
                    peekaboo.sound.enabled = true;
                    peekaboo.PlaySound(0.1f, true);
                    hasChased = true;
                    blackScreen.SetActive(true);
                }
                if (Time.timeScale != 0)
                {
                    transform.position = Vector2.MoveTowards(transform.position, player.transform.position, moveSpeed * Time.deltaTime);
                    transform.position += (Vector3)(Random.insideUnitCircle * 0.5f);
                }
                sprite.sprite = peekabooChase;
                hitbox.enabled = true;
            }
        }
        else
        {
            // This is true only if a chase had begun, so the retreat target, screen, sound and
            // hasChased are reset once per chase rather than every frame the player looks.
            if (chaseDelay <= 0f)
            {
                retreatTarget = GetOldPosition();
                blackScreen.SetActive(false);
                peekaboo.sound.enabled = false;
                hasChased = false;
            }

            chaseDelay = 1f;
            transform.position = Vector2.Lerp(transform.position, retreatTarget, 2f * Time.deltaTime);
            sprite.sprite = peekabooIdle;
            hitbox.enabled = false;
        }
    }

    Vector2 GetOldPosition()
    {
        // Picks the recorded entry whose time is nearest to 1.5 s ago; if the history is empty,
        // the current position is kept.
        float targetTime = Time.time - 1.5f;
        Vector2 closest = transform.position;
        float minDiff = float.MaxValue;

        foreach (var entry in posHistory)
        {
            float diff = Mathf.Abs(entry.time - targetTime);
            if (diff < minDiff)
            {
                minDiff = diff;
                closest = entry.pos;
            }
        }

        return closest;
    }

    bool IsPlayerFacingMe()
    {
        bool iAmToTheRight = transform.position.x > player.transform.position.x;
        // True when the player faces toward this object: either it is to the player's right and
        // the player faces right, or it is to the left and the player faces left.
        return iAmToTheRight && player.isFacingRight || !iAmToTheRight && !player.isFacingRight;
    }
}
