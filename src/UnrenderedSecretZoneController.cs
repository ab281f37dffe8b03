/*
 * Tracks whether an object tagged Player is inside this 2D trigger, setting the flag on enter and
 * clearing it on exit.
 */
using UnityEngine;

public class UnrenderedSecretZoneController : MonoBehaviour
{
    [Header("Checks")]
    public bool playerInside = false;

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playerInside = true;
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playerInside = false;
        }
    }
}
