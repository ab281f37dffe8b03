/*
 * Points this object's Canvas at Camera.main on Start, so the canvas renders through the main
 * camera.
 */
using UnityEngine;

public class CameraCanvasController : MonoBehaviour
{
    [Header("References")]
    private Canvas canvas;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        canvas = GetComponent<Canvas>();
        canvas.worldCamera = Camera.main;
    }
}
