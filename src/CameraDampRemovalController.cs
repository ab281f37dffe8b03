/*
 * On Start, sets the scene CameraController's confiner damping to zero, so the camera is held to
 * its bounds without easing.
 */
using UnityEngine;

public class CameraDampRemovalController : MonoBehaviour
{
    [Header("References")]
    private CameraController cam;

    private void Start()
    {
        Init();
        RemoveDamp();
    }

    private void Init()
    {
        cam = FindFirstObjectByType<CameraController>();
    }

    private void RemoveDamp()
    {
        cam.confiner.Damping = 0;
    }
}
