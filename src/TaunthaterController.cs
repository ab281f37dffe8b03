/*
 * Drives a charger that waits off to the player's left, rushes along x until the player taunts,
 * then backs off and returns to its start. Each frame, CheckCharge picks one of four states:
 * charging, retreating, returning, or idle with a cooldown. A taunt is the only thing that ends a
 * charge; it also spawns the white screen, triggers a hit stop and shakes the camera hard. The
 * static someoneCharging flag lets only one instance charge at a time.
 */
using Steamworks;
using Unity.Cinemachine;
using UnityEngine;

public class TaunthaterController : MonoBehaviour
{
    [Header("References")]
    public CinemachineImpulseSource impulse;

    PlayerController player;

    [Header("Sound References")]
    public SoundEffects scream;
    public SoundEffects counter;

    [Header("Particle References")]
    public GameObject whiteScreen;

    [Header("Taunthater")]
    public float taunthaterCooldown;
    public float chargeSpeed;
    public float retreatSpeed;
    public float returnSpeed;
    /// <summary>
    /// The sign of the charge along x; the retreat point lies retreatDistance in the opposite
    /// direction from the origin.
    /// </summary>
    public float chargeDirection = 1f;
    public float retreatDistance;

    Vector2 originPosition;
    Vector2 retreatPosition;
    float cooldownTimer;
    bool charging = false;
    bool retreating = false;
    bool returning = false;

    static bool someoneCharging = false;

    void Start()
    {
        Init();
    }

    void Update()
    {
        CheckCharge();
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>();

        if (player != null)
        {
            Vector3 pos = new Vector3(player.transform.position.x + -75f, transform.position.y);
            transform.position = pos;
        }

        originPosition = transform.position;
        // With an origin x of -75, chargeDirection 1 and retreatDistance 10, the retreat point is
        // at x -85.
        retreatPosition = new Vector2(originPosition.x - chargeDirection * retreatDistance, originPosition.y);
        cooldownTimer = taunthaterCooldown + Random.Range(-1f, 1f);
    }

    void OnEnable()
    {
        if (player == null)
        {
            return;
        }

        charging = false;
        retreating = false;
        returning = false;

        // OnEnable runs before Start on the first enable, so player is null then and Init does
        // this setup instead.
        Vector3 pos = new Vector3(player.transform.position.x - 75f, transform.position.y);
        transform.position = pos;

        originPosition = transform.position;
        retreatPosition = new Vector2(originPosition.x - chargeDirection * retreatDistance, originPosition.y);
        cooldownTimer = taunthaterCooldown + Random.Range(-1f, 1f);
    }

    void OnDisable()
    {
        if (charging)
        {
            // Releases the shared flag so that a disabled charger does not keep other instances
            // from charging.
            someoneCharging = false;
        }

        if (player != null)
        {
            Vector3 pos = new Vector3(player.transform.position.x + -75f, transform.position.y);
            transform.position = pos;
        }
    }

    void CheckCharge()
    {
        if (charging)
        {
            Charge();
        }
        else if (retreating)
        {
            Retreat();
        }
        else if (returning)
        {
            Return();
        }
        else
        {
            cooldownTimer -= Time.deltaTime;

            // While another instance charges, this timer keeps counting down past zero, so this
            // one starts as soon as the flag clears.
            if (cooldownTimer <= 0f && !someoneCharging)
            {
                scream.sound.enabled = true;
                scream.PlaySound(0.2f, true);
                someoneCharging = true;
                charging = true;
            }
        }
    }

    void Charge()
    {
        // Moves along x at chargeSpeed and shifts y by a random amount of up to half a unit each
        // frame.
        transform.position = new Vector2(transform.position.x + chargeDirection * chargeSpeed * Time.deltaTime,transform.position.y + Random.insideUnitSphere.y * 0.5f);

        impulse.GenerateImpulse(2);

        if (player.currentState == PlayerController.state.taunt)
        {
            Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
            scream.sound.enabled = false;
            counter.PlaySound(0.2f, true);
            FindFirstObjectByType<GameController>().HitStop(0.2f);
            impulse.GenerateImpulse(10f);
            someoneCharging = false;
            charging = false;
            retreating = true;
        }
    }

    void Retreat()
    {
        transform.position = Vector2.MoveTowards(transform.position, retreatPosition, retreatSpeed * Time.deltaTime) + (Vector2)Random.insideUnitSphere * 0.5f;

        // Snaps into place once within 0.05 of the retreat point, then hands over to Return.
        if (Vector2.Distance(transform.position, retreatPosition) < 0.05f)
        {
            transform.position = retreatPosition;
            retreating = false;
            returning = true;
        }
    }

    void Return()
    {
        // Lerp closes a returnSpeed times deltaTime fraction of the remaining gap each frame, so
        // it slows near the origin; the snap at 0.05 ends the return and restarts the cooldown.
        transform.position = Vector2.Lerp(transform.position, originPosition, returnSpeed * Time.deltaTime) + (Vector2)Random.insideUnitSphere * 0.02f;

        if (Vector2.Distance(transform.position, originPosition) < 0.05f)
        {
            transform.position = originPosition;
            returning = false;
            cooldownTimer = taunthaterCooldown + Random.Range(-1f, 1f);
        }
    }
}
