/*
 * Makes the camera shake and plays the rise sound 0.2 seconds after the cactus starts, and removes
 * the cactus two seconds after it starts.
 */
using System.Collections;
using Unity.Cinemachine;
using UnityEngine;

public class CactusController : MonoBehaviour
{
    [Header("References")]
    public CinemachineImpulseSource impulse;

    [Header("Sound References")]
    public SoundEffects rise;

    void Start()
    {
        StartCoroutine(Rise());
    }

    IEnumerator Rise()
    {
        Destroy(gameObject, 2);
        yield return new WaitForSeconds(0.2f);
        impulse.GenerateImpulse(5);
        rise.PlaySound(0.1f);
    }
}
