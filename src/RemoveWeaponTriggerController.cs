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

            GameObject[] gunList = GameObject.FindGameObjectsWithTag("Guns");

            foreach (GameObject gun in gunList)
            {
                Destroy(gun);
            }
        }
    }
}
