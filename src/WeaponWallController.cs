/*
 * A barrier that destroys itself on the first Update after its public shouldDestroy flag is set,
 * which WeaponGiverController does when a weapon is picked up.
 */
using UnityEngine;

public class WeaponWallController : MonoBehaviour
{
    [Header("Checks")]
    public bool shouldDestroy;

    void Update()
    {
        CheckIfDestroy();
    }

    void CheckIfDestroy()
    {
        if(shouldDestroy == true)
        {
            Destroy(gameObject);
        }
    }
}
