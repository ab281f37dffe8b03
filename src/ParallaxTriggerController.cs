/*
 * Switches which parallax layer runs as the player moves through trigger zones. At Start it
 * disables every active ParallaxController in the scene. When a "Player"-tagged collider enters,
 * it enables the controller found under the object named newParallax and disables the one under
 * previousParallax. A warning is logged when a name or component isn't found.
 */
using UnityEngine;

public class ParallaxTriggerController : MonoBehaviour
{
    [Header("Parallaxes")]
    public string newParallax;
    /// <summary>
    /// Both names are looked up with GameObject.Find, which only returns active objects. An empty
    /// name skips that half.
    /// </summary>
    public string previousParallax;
    void Start()
    {
        Init();
    }

    void Init()
    {
        // Each trigger does this in its own Start, so every controller begins disabled until a
        // trigger enables it.
        var allParallaxControllers = FindObjectsByType<ParallaxController>(FindObjectsSortMode.None);
        foreach (var parallaxController in allParallaxControllers)
        {
            if (parallaxController != null)
            {
                parallaxController.enabled = false;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
                // Enabling runs before disabling, so if both names point at the same object its
                // controller ends up disabled.
                if (!string.IsNullOrEmpty(newParallax))
                {
                    GameObject objectToActivate = GameObject.Find(newParallax);
                    if (objectToActivate != null)
                    {
                        // Takes the first ParallaxController on the object or its children, so
                        // only one controller is toggled per name.
                        ParallaxController pc = objectToActivate.GetComponentInChildren<ParallaxController>();
                        if (pc != null)
                        {
                            pc.enabled = true;
                        }
                        else
                        {
                            Debug.LogWarning($"ParallaxTriggerController: GameObject '{newParallax}' does not have a ParallaxController component.");
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"ParallaxTriggerController: Could not find GameObject '{newParallax}' to activate.");
                    }
                }

            if (!string.IsNullOrEmpty(previousParallax))
            {
                GameObject objectToDeactivate = GameObject.Find(previousParallax);
                if (objectToDeactivate != null)
                {
                    ParallaxController pc = objectToDeactivate.GetComponentInChildren<ParallaxController>();
                    if (pc != null)
                    {
                        pc.enabled = false;
                    }
                    else
                    {
                        Debug.LogWarning($"ParallaxTriggerController: GameObject '{previousParallax}' does not have a ParallaxController component.");
                    }
                }
                else
                {
                    Debug.LogWarning($"ParallaxTriggerController: Could not find GameObject '{previousParallax}' to deactivate.");
                }
            }
        }
    }
}
