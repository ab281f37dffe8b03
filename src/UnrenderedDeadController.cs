/*
 * Quits the whole application as soon as this object is destroyed.
 */
using UnityEngine;

public class UnrenderedDeadController : MonoBehaviour
{
    private void OnDestroy()
    {
        Debug.Log("ded");
        Application.Quit();
    }
}
