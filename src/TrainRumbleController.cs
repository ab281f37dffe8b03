/*
 * While a "Player"-tagged collider is inside the trigger, shakes the camera through a Cinemachine
 * impulse. The first shake comes on the first Update after entry, then shakes repeat at random
 * intervals of about 1.5 s.
 */
using Unity.Cinemachine;
using UnityEngine;

public class TrainRumbleController : MonoBehaviour
{
    [Header("References")]
    public CinemachineImpulseSource impulse;

    [Header("Cooldown")]
    float rumbleCooldown = 1.5f;

    bool isPlayerInside = false;
    float nextRumbleTime;

    void Update()
    {
        CheckRumble();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerInside = true;
            nextRumbleTime = Time.time;
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if(collision.CompareTag("Player"))
        {
            isPlayerInside = false;
        }
    }

    public void TriggerRumble()
    {
        // The impulse force is picked at random between 2 and 3.
        impulse.GenerateImpulse(Random.Range(2f, 3f));
    }

    void CheckRumble()
    {
        if (isPlayerInside && Time.time >= nextRumbleTime)
        {
            TriggerRumble();
            // The next shake comes 1.5 s later, plus or minus up to 0.5 s, so intervals run from
            // 1.0 s to 2.0 s.
            nextRumbleTime = Time.time + rumbleCooldown + Random.Range(-0.5f, 0.5f);
        }
    }
}
