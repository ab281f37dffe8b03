/*
 * Wraps the Cinemachine camera: Awake takes the confiner from this object, and Start records the
 * initial follow target so RevertFollow can restore it after ChangeFollow. Bounds fills in an
 * unset confiner shape.
 */
using Unity.Cinemachine;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [Header("References")]
    public CinemachineCamera main;
    public CinemachinePositionComposer posComposer;
    public CinemachineConfiner2D confiner;

    [Header("Lock")]
    private Transform originalFollow;

    private void Start()
    {
        Init();
        Bounds();
    }

    private void Update()
    {
        Bounds();
    }

    private void Awake()
    {
        confiner = GetComponent<CinemachineConfiner2D>();
    }

    private void Init()
    {
        originalFollow = main.Follow;
    }

    private void Bounds()
    {
        // Runs every frame but only searches while no shape is set, so a CameraConfiner object
        // that appears later is still picked up.
        if (confiner.BoundingShape2D == null)
        {
            GameObject confinerObj = GameObject.Find("CameraConfiner");

            if (confinerObj != null)
            {
                confiner.BoundingShape2D = confinerObj.GetComponent<Collider2D>();
            }
        }
    }

    public void ChangeFollow(Transform newfollow)
    {
        main.Follow = newfollow;
    }

    public void RevertFollow()
    {
        main.Follow = originalFollow;
    }
}
