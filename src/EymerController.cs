/*
 * Makes a figure appear on the player now and then, and keeps it there for a set time. Each frame,
 * Update first keeps the square transform on the player. It then runs a two-phase timer. While
 * hidden, a random appear countdown runs down; at zero the body is placed at the player, shown,
 * its animation restarted from the start and a sound played. While shown, a separate countdown
 * hides the body again. ResetState (run from Start and OnEnable) and OnDisable both leave the body
 * hidden.
 */
using Steamworks;
using UnityEngine;

public class EymerController : MonoBehaviour
{
    [Header("References")]
    public Animator anim;
    public GameObject body;
    public Transform square;
    Transform player;

    [Header("Sound Effects")]
    public SoundEffects count;

    [Header("Eymer")]
    public float eymerCooldown;
    public float appearCooldown;

    float eymerCooldownCount;
    float appearCooldownCount;
    bool eymerVisible;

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
        eymerVisible = false;
        body.SetActive(false);
    }

    void ResetState()
    {
        eymerVisible = false;
        body.SetActive(false);
        eymerCooldownCount = eymerCooldown;
        // The appear delay is appearCooldown plus up to 2 s either way, floored at 0.5 s; with
        // appearCooldown 1 it falls between 0.5 and 3 s.
        appearCooldownCount = Mathf.Max(0.5f, appearCooldown + Random.Range(-2f, 2f));
    }

    void Update()
    {
        Move();
        Cooldown();
    }

    void Move()
    {
        if (player != null)
        {
            square.position = player.position;
        }
    }

    void Cooldown()
    {
        if (player == null)
        {
            return;
        }

        if (!eymerVisible)
        {
            appearCooldownCount -= Time.deltaTime;

            if (appearCooldownCount <= 0f)
            {
                // The body is placed once here and not moved while shown, unlike the square, which
                // follows the player every frame.
                body.transform.position = player.position;
                body.SetActive(true);
                eymerVisible = true;
                anim.Play("Base Layer.Eymer", -1, 0f);
                count.PlaySound(0.3f, false);
                appearCooldownCount = Mathf.Max(0.5f, appearCooldown + Random.Range(-2f, 2f));
            }
        }
        else
        {
            eymerCooldownCount -= Time.deltaTime;

            if (eymerCooldownCount <= 0f)
            {
                body.SetActive(false);
                eymerVisible = false;
                eymerCooldownCount = eymerCooldown;
            }
        }
    }
}
