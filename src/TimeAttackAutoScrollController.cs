/*
 * Scrolls a content panel so the currently selected child button moves to the panel's origin along
 * one axis, and scales the selected button up. Each frame Update reads the selection, eases the
 * panel toward its target position and, if enabled, eases every button's scale. The first button
 * selected inside the panel becomes the home button, which always returns the panel to its
 * starting position. SnapTo applies the same target with no easing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TimeAttackAutoScrollController : MonoBehaviour
{
    public enum ScrollAxis { Horizontal, Vertical }

    [Header("References")]
    public RectTransform contentRoot; // assign level panel (not viewport!)
    [Header("Layout")]
    public ScrollAxis scrollAxis = ScrollAxis.Horizontal;
    [Header("Speed")]
    public float slideSpeed = 8f;

    [Header("Scale Pulse")]
    public bool usePulse = true;
    public float focusedScale = 1.1f;
    public float normalScale = 1.0f;
    public float pulseSpeed = 10f;

    private GameObject lastSelected;
    private GameObject firstSelected;
    private Vector2 originalAnchoredPos;

    private Vector2 targetAnchoredPos;

    void Awake()
    {
        // Disabling the component here means Update never runs without a panel.
        if (contentRoot == null)
        {
            Debug.LogError("[LevelScroll] contentRoot is not assigned!", this);
            enabled = false;
            return;
        }

        targetAnchoredPos = contentRoot.anchoredPosition;
        // This starting position is what the home button scrolls back to.
        originalAnchoredPos = contentRoot.anchoredPosition;
    }


    void Update()
    {
        TrackSelection();
        SlideContent();
        if (usePulse) AnimatePulse();
    }

    private void TrackSelection()
    {
        GameObject currentSelected = EventSystem.current?.currentSelectedGameObject;
        // Work is done only when the selection changes; a selection outside the panel leaves the
        // previous target in place.
        if (currentSelected == null || currentSelected == lastSelected)
            return;

        if (!currentSelected.transform.IsChildOf(contentRoot))
            return;

        if (firstSelected == null)
            firstSelected = currentSelected;

        // Recorded before the RectTransform check, so a selected object without one is not retried
        // every frame.
        lastSelected = currentSelected;

        RectTransform buttonRT = currentSelected.GetComponent<RectTransform>();
        if (buttonRT == null)
            return;

        if (currentSelected == firstSelected)
        {
            targetAnchoredPos = originalAnchoredPos;
            return;
        }

        // Forces a layout update so the button's world position is current before it is read.
        Canvas.ForceUpdateCanvases();

        Vector3 localPos = contentRoot.InverseTransformPoint(buttonRT.position);

        // Negating the button's local offset brings it to the origin, e.g. a button at local x =
        // 300 gives a target x of -300; the other axis keeps its current value.
        if (scrollAxis == ScrollAxis.Horizontal)
            targetAnchoredPos = new Vector2(-localPos.x, contentRoot.anchoredPosition.y);
        else
            targetAnchoredPos = new Vector2(contentRoot.anchoredPosition.x, -localPos.y);
    }

    void SlideContent()
    {
        // Each frame moves unscaledDeltaTime × slideSpeed of the remaining gap, about 13% at 60
        // fps with speed 8; Lerp clamps t, so a long frame lands exactly on the target.
        contentRoot.anchoredPosition = Vector2.Lerp(
            contentRoot.anchoredPosition,
            targetAnchoredPos,
            Time.unscaledDeltaTime * slideSpeed
        );
    }

    private void AnimatePulse()
    {
        GameObject selected = EventSystem.current?.currentSelectedGameObject;

        // Collected every frame and includes the panel itself, but only objects with a Button are
        // scaled.
        RectTransform[] levels = contentRoot.GetComponentsInChildren<RectTransform>();
        foreach (RectTransform level in levels)
        {
            if (level.GetComponent<Button>() == null)
                continue;

            float targetScale = (selected != null && level.gameObject == selected)
                ? focusedScale
                : normalScale;

            // Uses the current X scale as the start value and writes a uniform scale.
            level.localScale = Vector3.one * Mathf.Lerp(
                level.localScale.x,
                targetScale,
                Time.unscaledDeltaTime * pulseSpeed
            );
        }
    }

    /// <summary>
    /// Updates lastSelected as well, so TrackSelection does not recompute the target for the same
    /// button on the next frame.
    /// </summary>
    public void SnapTo(GameObject button)
    {
        if (button == null) return;
        RectTransform buttonRT = button.GetComponent<RectTransform>();
        if (buttonRT == null) return;

        if (button == firstSelected)
        {
            targetAnchoredPos = originalAnchoredPos;
            contentRoot.anchoredPosition = targetAnchoredPos;
            lastSelected = button;
            return;
        }

        Canvas.ForceUpdateCanvases();
        Vector3 localPos = contentRoot.InverseTransformPoint(buttonRT.position);

        if (scrollAxis == ScrollAxis.Horizontal)
            targetAnchoredPos = new Vector2(-localPos.x, contentRoot.anchoredPosition.y);
        else
            targetAnchoredPos = new Vector2(contentRoot.anchoredPosition.x, -localPos.y);

        contentRoot.anchoredPosition = targetAnchoredPos;
        lastSelected = button;
    }
}
