/*
 * Fits the camera's viewport to a 16:9 area centred in the window: a narrower window shrinks the
 * height, leaving bars top and bottom, and a wider one shrinks the width, leaving bars at the
 * sides. Adjust runs two end-of-frames after Start and again on each
 * OptionsController.OnResolutionChanged while enabled.
 */
using System.Collections;
using UnityEngine;

public class AspectRatioController : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(DelayedAdjust());
    }

    private IEnumerator DelayedAdjust()
    {
        // Wait 2 frames, sometimes needed for fullscreen toggle delay
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Adjust();
    }

    private void OnEnable()
    {
        OptionsController.OnResolutionChanged += Adjust;
    }

    private void OnDisable()
    {
        OptionsController.OnResolutionChanged -= Adjust;
    }

    public void Adjust()
    {
        float targetAspect = 16f / 9f;

        // current viewport ratio
        float windowAspect = (float)Screen.width / Screen.height;

        // current viewport height should be scaled by this amount
        float scaleHeight = windowAspect / targetAspect;

        Camera camera = GetComponent<Camera>();

        // scaleHeight is the window aspect over 16:9; a 4:3 window gives 1.333 / 1.778 = 0.75, so
        // the viewport uses 75% of the height starting at y 0.125.
        if (scaleHeight < 1f)
        {
            Rect rect = camera.rect;

            rect.width = 1f;
            rect.height = scaleHeight;
            rect.x = 0;
            rect.y = (1f - scaleHeight) / 2f;

            camera.rect = rect;
        }
        else
        {
            // Add pillarbox
            float scaleWidth = 1f / scaleHeight;

            Rect rect = camera.rect;

            rect.width = scaleWidth;
            rect.height = 1f;
            rect.x = (1f - scaleWidth) / 2f;
            rect.y = 0;

            camera.rect = rect;
        }
    }
}
