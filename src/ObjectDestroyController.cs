/*
 * Destroys its object destroyTime seconds after Start. On destruction, any attached Animator's
 * playable graph is destroyed too if it is still valid.
 */
using UnityEngine;

public class ObjectDestroyController : MonoBehaviour
{
    [Header("Destroy")]
    public float destroyTime;
    void Start()
    {
        Remove();
    }
    void Remove()
    {
        Destroy(gameObject,destroyTime);
    }
    void OnDestroy()
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            if (animator.playableGraph.IsValid())
            {
                animator.playableGraph.Destroy();
            }
        }
    }
}
