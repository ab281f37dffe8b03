/*
 * Drives an enemy that shakes in place for three seconds, lunges over 0.3 s to where the player
 * was a moment before, and repeats. UpdateDelayedTarget smooths a lagging copy of the player's
 * position. LungeState runs the wait and lunge timers and enables the hitbox only while lunging.
 * DrawIndicator draws a line from the enemy to the lagging target, which flickers in the last
 * second of the wait.
 */
using Steamworks;
using Unity.Cinemachine;
using UnityEngine;

public class WegaController : MonoBehaviour
{
    [Header("References")]
    public ConstantHitboxController hitbox;
    public CinemachineImpulseSource impulse;
    public LineRenderer lineIndicator;

    PlayerController player;

    [Header("Sound References")]
    public SoundEffects lunge;
    public SoundEffects lunge2;

    [Header("Wega")]
    public float lungeSpeed;
    public float shakeAmount;
    public float targetSmoothTime;

    float waitTime = 3f, waitTimer;
    float lungeTime = 0.3f, lungeTimer;
    bool isLunging;

    Vector3 lungeStartPos;
    Vector3 targetPos;
    Vector3 delayedTargetPos;
    Vector3 delayVelocity;

    [Header("Flicker")]
    float flickerInterval = 0.1f;
    float flickerTimer;
    bool flickerState;

    void Start()
    {
        Init();
    }

    void Update()
    {
        UpdateDelayedTarget();
        LungeState();
        DrawIndicator();
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>();
        waitTimer = waitTime;
        isLunging = false;
        delayedTargetPos = player != null ? player.transform.position : transform.position;
        delayVelocity = Vector3.zero;
    }

    void UpdateDelayedTarget()
    {
        if (player == null)
        {
            return;
        }
        // targetSmoothTime sets the lag: larger values make the aim trail further behind a moving
        // player.
        delayedTargetPos = Vector3.SmoothDamp(delayedTargetPos, player.transform.position, ref delayVelocity, targetSmoothTime);
    }

    void LungeState()
    {
        if (isLunging)
        {
            // t runs from 0 to 1 over the lunge, and the ease-out 1-(1-t)² moves fastest at the
            // start; for example, t 0.5 gives 0.75 of the way.
            float t = 1f - lungeTimer / lungeTime;
            float easeOut = 1f - (1f - t) * (1f - t);

            Vector3 basePos = Vector3.Lerp(lungeStartPos, targetPos, easeOut);
            Vector3 shake = Random.insideUnitSphere * shakeAmount;
            transform.position = basePos + shake;

            hitbox.enabled = true;
            lungeTimer -= Time.deltaTime;
            if (lungeTimer <= 0f)
            {
                // Lands exactly on the target, dropping the last frame's shake offset.
                transform.position = targetPos;
                isLunging = false;
                if (lineIndicator != null)
                {
                    lineIndicator.enabled = true;
                }
                waitTimer = waitTime;
            }
        }
        else
        {
            Vector3 shake = Random.insideUnitSphere * shakeAmount;
            // While waiting, the shake adds to the position each frame, so the enemy drifts at
            // random instead of jittering around a fixed point.
            transform.position += shake;

            hitbox.enabled = false;
            waitTimer -= Time.deltaTime;
            if (waitTimer <= 0f)
            {
                Lunge();
            }
        }
    }

    void Lunge()
    {
        isLunging = true;
        lungeTimer = lungeTime;
        impulse.GenerateImpulse(2);
        FindFirstObjectByType<GameController>().Rumble(0.1f, 0.2f, 0.1f);

        int i = Random.Range(0, 2);

        if (i == 0)
        {
            lunge.PlaySound(0.2f, true);
        }

        if (i == 1)
        {
            lunge2.PlaySound(0.4f, true);
        }

        lungeStartPos = transform.position;
        // The target is fixed when the lunge starts, so the lunge ends where the lagging aim was,
        // not where the player is by then.
        targetPos = delayedTargetPos;

        if (lineIndicator != null)
        {
            lineIndicator.enabled = false;
        }
    }

    void DrawIndicator()
    {
        if (lineIndicator == null || player == null)
        {
            return;
        }

        // The line is left alone while lunging; Lunge hides it, and the end of the lunge shows it
        // again.
        if (!isLunging)
        {
            lineIndicator.SetPosition(0, transform.position);
            lineIndicator.SetPosition(1, delayedTargetPos);
            lineIndicator.enabled = true;

            // In the last second of the wait the colour toggles every 0.1 s; before that it stays
            // the constant red.
            if (waitTimer <= 1f)
            {
                flickerTimer -= Time.deltaTime;
                if (flickerTimer <= 0f)
                {
                    flickerState = !flickerState;
                    flickerTimer = flickerInterval;
                }

                Color c = flickerState
                    ? new Color(0.5f, 0.27f, 0f, 0.35f)
                    : new Color(1f, 0f, 0f, 0.35f);     // vermelho

                lineIndicator.startColor = c;
                lineIndicator.endColor = c;
            }
            else
            {
                lineIndicator.startColor = new Color(1f, 0f, 0f, 0.35f);
                lineIndicator.endColor = new Color(1f, 0f, 0f, 0.35f);
            }
        }
    }
}
