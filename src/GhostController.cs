/*
 * Bobs the object up and down on a sine wave around its starting local height, with a random
 * phase, amplitude and speed per instance so copies move out of step.
 */
using Unity.Cinemachine;
using UnityEngine;

public class GhostController : MonoBehaviour
{
    [Header("Hover")]
    public float hoverHeight = 0.5f;  // Height of hover
    public float hoverSpeed = 2f;     // Speed of hover

    [Header("Animation")]
    private Vector3 startPos;   // Original position

    private float offset;       // For randomness

    void Start()
    {
        Init();
    }

    void Init()
    {
        startPos = transform.localPosition;
        offset = Random.Range(0f, Mathf.PI * 2f);
        // Both values shift by a random amount between -0.5 and 1, so a default height of 0.5 ends
        // up anywhere from 0 to 1.5.
        hoverHeight = hoverHeight + Random.Range(-0.5f, 1f);
        hoverSpeed = hoverSpeed + Random.Range(-0.5f, 1f);
    }
    void Update()
    {
        Hover();
    }


    void Hover()
    {
        float newY = startPos.y + Mathf.Sin(Time.time * hoverSpeed + offset) * hoverHeight;
        transform.localPosition = new Vector3(transform.localPosition.x, newY, transform.localPosition.z);
    }
}
