/*
 * The first time an object tagged Player enters this trigger, the camera confiner switches to the
 * CompositeCollider2D on the active scene object named newConfiner and uses dampSpeed as its
 * damping.
 */
using UnityEngine;

public class CameraConfinerController : MonoBehaviour
{
    [Header("References")]
    private CameraController cam;

    [Header("New Confiner")]
    public string newConfiner;

    [Header("Damping")]
    public float dampSpeed;

    [Header("Checks")]
    private bool isConfined;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        cam = FindFirstObjectByType<CameraController>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player" && !isConfined)
        {
            CompositeCollider2D newBounds = GameObject.Find(newConfiner).GetComponent<CompositeCollider2D>();

            cam.confiner.BoundingShape2D = newBounds;
            cam.confiner.Damping = dampSpeed;

            // Later entries skip the swap, so it applies once per instance.
            isConfined = true;
        }
    }
}
