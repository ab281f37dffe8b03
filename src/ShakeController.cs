/*
 * Each frame while shakeCheck is set, places the object at a random point within shakeAmount of
 * the local position cached at Start; clearing shakeCheck leaves it wherever the last shake put
 * it.
 */
using UnityEngine;

public class ShakeController : MonoBehaviour
{
    [Header("Shake")]
    public float shakeAmount;
    public bool shakeCheck;

    [Header("Animation")]
    Vector3 startPos;

    void Start()
    {
        Init();
    }

    void Update()
    {
        Shake();
    }

    private void Init()
    {
        // Cache original position
        startPos = transform.localPosition;
    }

    private void Shake()
    {
        if (shakeCheck)
        {
            transform.localPosition = startPos + Random.insideUnitSphere * shakeAmount;
        }
    }
}
