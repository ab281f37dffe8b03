using UnityEngine;

/// <summary>
/// Destroys every object tagged "Guns" when the player enters.
/// </summary>
public class RemoveWeaponTriggerController : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {

            // Inactive guns (held but switched away) go too; FindGameObjectsWithTag sees active ones only.
            foreach (Transform gun in FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (gun.CompareTag("Guns")) Destroy(gun.gameObject);
            }
        }
    }
}
