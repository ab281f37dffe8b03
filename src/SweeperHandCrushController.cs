/*
 * Drives an attacking hand that hovers six units beside the player and, after handDuration, winds
 * back, lunges at where the player stood and lands with camera shake and rumble. While attackTimer
 * is -1 the hand follows; once it is set to 0, Crush advances it through windup, lunge and
 * landing, after which the hand blinks until it is destroyed after a delay. Without a player
 * reference the hand destroys itself.
 */
using Unity.Cinemachine;
using UnityEngine;

public class SweeperHandCrushController : MonoBehaviour
{
    [Header("References")]
    public SpriteRenderer sprite;
    public Sprite push;
    private PlayerController player;
    public CinemachineImpulseSource impulse;
    [Header("Sound References")]
    public SoundEffects crush;
    [Header("Hand")]
    public bool isRightHand;
    public float handDuration;
    [Header("Attack")]
    public float windupDuration;
    public float lungeDuration;
    public float windupPullDistance;
    private float attackTimer = -1f;
    private float idleTimer;
    private Vector3 attackStartPos;
    private Vector3 attackTarget;
    [Header("Check")]
    bool finishCheck;
    void Start()
    {
        Init();
    }

    void Update()
    {
        if (player != null)
        {
            Crush();
        }


        if (player == null)
        {
            Destroy(gameObject);
        }
    }
    void Crush()
    {
        if (finishCheck)
        {
            // Flooring Time.time * 5 changes parity every 0.2 s, so the landed hand toggles
            // visibility at that rate.
            bool visible = Mathf.FloorToInt(Time.time * 5f) % 2 == 0;
            sprite.enabled = visible;
            Destroy(gameObject, 1f);
            GetComponent<ConstantHitboxController>().enabled = false;
        }
        if (attackTimer >= 0f)
        {
            attackTimer += Time.deltaTime;

            // Example with windup 0.5 and lunge 0.2: from 0 to 0.5 s the hand eases back, from 0.5
            // to 0.7 s it eases to the target, and later frames land it.
            if (attackTimer < windupDuration)
            {
                float t = attackTimer / windupDuration;
                t = Mathf.SmoothStep(0f, 1f, t);

                Vector3 pullBackPos = GetPullBackPos();
                transform.position = Vector3.Lerp(attackStartPos, pullBackPos, t);
            }
            else if (attackTimer < windupDuration + lungeDuration)
            {
                float t = (attackTimer - windupDuration) / lungeDuration;
                t = Mathf.SmoothStep(0f, 1f, t);

                Vector3 pullBackPos = GetPullBackPos();
                transform.position = Vector3.Lerp(pullBackPos, attackTarget, t);
            }
            else
            {
                // finishCheck makes the landing effects run once, and it keeps the blink branch
                // above active on every later frame.
                if (!finishCheck)
                {
                    impulse.GenerateImpulse(2f);
                    sprite.sprite = push;
                    FindFirstObjectByType<GameController>().Rumble(0.03f, 0.06f, 0.04f);
                    if (isRightHand)
                    {
                        // Only the right hand is shifted 3.25 units right of the captured target,
                        // and only it plays the crush sound.
                        transform.position = new Vector3(attackTarget.x + 3.25f, attackTarget.y, attackTarget.z);
                        crush.PlaySound(0.05f, false);
                    }
                    if (!isRightHand)
                    {

                        transform.position = new Vector3(attackTarget.x, attackTarget.y, attackTarget.z);

                    }
                    finishCheck = true;
                }
            }

            // Returning here stops the idle countdown and Follow from moving the hand during or
            // after an attack.
            return;
        }




        idleTimer += Time.deltaTime;

        // flicker during countdown
        if (idleTimer < 0.35f)
        {
            sprite.enabled = Mathf.FloorToInt(Time.time * 18f) % 2 == 0;
        }
        else
        {
            sprite.enabled = true;
        }

        if (idleTimer >= handDuration)
        {
            // The target is captured once, so the lunge goes to where the player was at this
            // moment.
            attackStartPos = transform.position;
            attackTarget = player.transform.position;
            attackTimer = 0f;
            return;
        }

        Follow();
    }
    Vector3 GetPullBackPos()
    {
        Vector3 dir = (attackStartPos - attackTarget).normalized;

        // normalized gives zero when start and target coincide, so the hand's own side sets the
        // pull-back direction instead.
        if (dir == Vector3.zero)
        {
            dir = isRightHand ? Vector3.right : Vector3.left;
        }

        return attackStartPos + dir * windupPullDistance;
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>();
    }




    void Follow()
    {
        if (isRightHand == false)
        {
            Vector3 targetPos = new Vector3(player.transform.position.x - 6f, player.transform.position.y, transform.position.z);
            transform.position = targetPos + UnityEngine.Random.insideUnitSphere * 0.3f;
        }
        if (isRightHand == true)
        {
            Vector3 targetPos = new Vector3(player.transform.position.x + 6f, player.transform.position.y, transform.position.z);
            transform.position = targetPos + UnityEngine.Random.insideUnitSphere * 0.3f;

        }
    }



}
