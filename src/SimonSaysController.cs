/*
 * Runs a "Simon says" minigame of timed commands that the player must obey, or ignore when the
 * command is fake. Update moves the body onto the player, runs the Cooldown timers, then lets
 * TrackAction watch the player's state for the chosen action. A command lasts simonCooldown
 * seconds. A real command left undone, or a fake one not yet acted on, then opens a linger window
 * of lingerDuration, during which acting still settles the outcome. The static isAnySimonActive
 * flag lets only one instance hold a command or linger window at a time.
 */
using Steamworks;
using TMPro;
using UnityEngine;

public class SimonSaysController : MonoBehaviour
{
    [Header("References")]
    public GameObject simonText;
    public TMP_Text actionText;
    public GameObject body;

    PlayerController player;

    [Header("Sound References")]
    public SoundEffects simon;

    [Header("Simon")]
    bool isFake;

    SimonAction currentAction;
    public float simonCooldown;
    public float appearCooldown;
    public float lingerDuration;

    float simonCooldownCount;
    float appearCooldownCount;
    bool simonVisible;
    bool actionPerformed;
    bool prevJumping;

    PlayerController.state stateAtCommandStart;
    bool lingerActive;
    float lingerTimer;

    enum SimonAction { Jump, Stand, Walk, Taunt }

    /// <summary>
    /// Shared by all instances. It is set when a command appears and cleared when a command ends
    /// without a linger window, when a linger window closes, or when the holder is disabled.
    /// </summary>
    static bool isAnySimonActive;

    void Start()
    {
        Init();
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>();
        ResetState();
    }

    void OnEnable()
    {
        player = FindFirstObjectByType<PlayerController>();
        ResetState();
    }

    void OnDisable()
    {
        if (simonVisible || lingerActive)
        {
            isAnySimonActive = false;
        }
        simonVisible = false;
        lingerActive = false;
        simonText.SetActive(true);
        body.SetActive(false);
    }

    void ResetState()
    {
        simonVisible = false;
        lingerActive = false;
        simonText.SetActive(true);
        body.SetActive(false);
        simonCooldownCount = simonCooldown;
        appearCooldownCount = Mathf.Max(0.5f, appearCooldown + Random.Range(-2f, 2f));
    }

    void Update()
    {
        Move();
        Cooldown();
        // TrackAction runs after Cooldown. On the frame a command appears, it compares against the
        // state just recorded and cannot count yet. On the frame a linger window opens, it can
        // already close it.
        TrackAction();
    }

    void Move()
    {
        if (player != null)
        {
            body.transform.position = player.transform.position;
        }
    }

    void TrackAction()
    {
        if ((!simonVisible && !lingerActive) || player == null)
        {
            return;
        }

        switch (currentAction)
        {
            case SimonAction.Jump:
                // Jump counts only on the frame the player enters jump or double jump, judged
                // against the previous frame's prevJumping.
                bool isJumping = player.currentState == PlayerController.state.jump || player.currentState == PlayerController.state.djump;
                if (isJumping && !prevJumping)
                {
                    actionPerformed = true;
                }
                prevJumping = isJumping;
                break;

            case SimonAction.Stand:
                // Stand, Walk and Taunt count only on a change into the state (stateAtCommandStart
                // follows the player's state after the command starts), so a player who was
                // already doing the action gets credit only for doing it anew.
                if (player.currentState == PlayerController.state.idle && stateAtCommandStart != PlayerController.state.idle)
                {
                    actionPerformed = true;
                }
                break;

            case SimonAction.Walk:
                if ((player.currentState == PlayerController.state.walk || player.currentState == PlayerController.state.turn)
                    && stateAtCommandStart != player.currentState)
                {
                    actionPerformed = true;
                }
                break;

            case SimonAction.Taunt:
                if (player.currentState == PlayerController.state.taunt && stateAtCommandStart != PlayerController.state.taunt)
                {
                    actionPerformed = true;
                }
                break;
        }
        stateAtCommandStart = player.currentState;

        // Acting during a linger window closes it at once: it costs damage for a fake command and
        // nothing for a real one.
        if (lingerActive && actionPerformed)
        {
            if (isFake)
            {
                player.TakeDamage(1, false, true);
            }
            actionPerformed = false;
            lingerActive = false;
            isAnySimonActive = false;
        }
    }

    void Cooldown()
    {
        if (player == null)
        {
            return;
        }

        if (!simonVisible)
        {
            if (lingerActive)
            {
                lingerTimer -= Time.deltaTime;
                // The linger window has expired: a real command still undone costs 1 damage, while
                // a fake one that was resisted costs nothing.
                if (lingerTimer <= 0f)
                {
                    if (!isFake && !actionPerformed)
                    {
                        player.TakeDamage(1, false, true);
                    }
                    lingerActive = false;
                    actionPerformed = false;
                    isAnySimonActive = false;
                }
                return;
            }

            appearCooldownCount -= Time.deltaTime;

            if (appearCooldownCount <= 0f)
            {
                // Another instance holds the turn. The countdown is left at or below zero, so this
                // retries every frame until the flag clears.
                if (isAnySimonActive)
                {
                    return;
                }

                isFake = Random.value < 0.4f;

                string[] commands = { "Jump", "Stand", "Walk", "Taunt" };
                int index = Random.Range(0, commands.Length);
                currentAction = (SimonAction)index;

                actionText.text = commands[index] + "!";
                stateAtCommandStart = player.currentState;
                actionPerformed = false;

                // Seeding prevJumping from the current state stops a jump already in progress from
                // counting.
                prevJumping = stateAtCommandStart == PlayerController.state.jump || stateAtCommandStart == PlayerController.state.djump;

                body.transform.position = player.transform.position;
                body.SetActive(true);
                simon.PlaySound(0.1f, true);
                simonText.SetActive(!isFake);
                simonVisible = true;
                isAnySimonActive = true;
                appearCooldownCount = Mathf.Max(0.5f, appearCooldown + Random.Range(-2f, 2f));
            }
        }
        else
        {
            simonCooldownCount -= Time.deltaTime;

            if (simonCooldownCount <= 0f)
            {
                // The command has ended. A fake command that was obeyed costs 1 damage at once. A
                // fake command not obeyed, or a real command not done, opens the linger window. A
                // real command that was done ends with no effect.
                if (isFake)
                {
                    if (actionPerformed)
                    {
                        player.TakeDamage(1, false, false);
                    }
                    else
                    {
                        lingerActive = true;
                        lingerTimer = lingerDuration;
                    }
                }
                else
                {
                    if (!actionPerformed)
                    {
                        lingerActive = true;
                        lingerTimer = lingerDuration;
                    }
                }

                simonText.SetActive(true);
                body.SetActive(false);
                simonVisible = false;
                simonCooldownCount = simonCooldown;
                // While a linger window is open, the shared flag stays set until that window
                // closes.
                if (!lingerActive)
                {
                    isAnySimonActive = false;
                }
            }
        }
    }
}
