/*
 * Keeps this object straight below the player at a distance that starts at -20 and grows by
 * distanceMult per second. It therefore begins 20 units above the player and sinks down past them;
 * enabling or disabling resets the distance.
 */
using UnityEngine;

public class DamoclesController : MonoBehaviour
{
    [Header("References")]
    private Transform player;

    [Header("Position")]
    public float distanceMult = 1;
    private float distanceFromPlayer = -20f;

    void Start()
    {
        player = FindFirstObjectByType<PlayerController>().transform;
    }

    void Update()
    {
        Damocles();
    }

    void Damocles()
    {
        if (player != null)
        {
            distanceFromPlayer += Time.deltaTime * distanceMult;
            Vector3 targetPos = player.position + Vector3.down * distanceFromPlayer;
            this.transform.position = targetPos;
        }
    }

    private void OnEnable()
    {
        distanceFromPlayer = -20f;
    }

    private void OnDisable()
    {
        distanceFromPlayer = -20f;
    }
}
