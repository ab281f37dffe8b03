/*
 * Moves a shared highlight RectTransform each frame to whichever UI element the EventSystem has
 * selected. Selection resolves the target. When nothing active is selected, it falls back to the
 * EventSystem's first-selected object, or else to the first active Selectable on the highlight's
 * canvas. It then converts the target's position into the highlight parent's local space.
 * OrbitTimer, SmoothLerp and Rotate then circle the highlight around that point, ease it toward it
 * and wobble its tilt. Init runs in Start and must come first, because Selection converts
 * positions into the container set there.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script handles the selection controls for the inventory with the highlight object.
/// </summary>
public class InventorySelectionController : MonoBehaviour
{
    [Header("References")]
    public RectTransform highlight;
    /// <summary>
    /// The canvas holding the highlight. IsInSameCanvas uses it to keep fallback selections on this
    /// canvas.
    /// </summary>
    private Canvas rootCanvas;

    [Header("Sound References")]
    public SoundEffects click;

    [Header("Move")]
    public float lerpSpeed;
    /// <summary>
    /// The orbit is measured in container units, and orbitSpeed adds radians per unscaled second.
    /// </summary>
    public float orbitRadius;
    public float orbitSpeed;
    /// <summary>
    /// A horizontal shift added to the target centre, so the highlight can sit beside the element
    /// rather than on it.
    /// </summary>
    public float xOffset;

    RectTransform currentTarget;
    Vector2 targetAnchoredPos;
    RectTransform container;
    /// <summary>
    /// The orbit angle in radians. It advances only while a target exists.
    /// </summary>
    float orbitTimer;

    void Start()
    {
        Init();
    }

    void Init()
    {
        container = highlight.parent as RectTransform;
        rootCanvas = highlight.GetComponentInParent<Canvas>();
    }

    void Update()
    {
        Selection();
        OrbitTimer();
        SmoothLerp();
        Rotate();
    }

    private void Selection()
    {
        if (UnityEngine.EventSystems.EventSystem.current == null)
        {
            currentTarget = null;
            return;
        }

        GameObject selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

        // A missing or inactive selection is replaced so the highlight always has something to
        // track.
        if (selected == null || !selected.activeInHierarchy)
        {
            GameObject fallback = UnityEngine.EventSystems.EventSystem.current.firstSelectedGameObject;
            if (fallback != null && fallback.activeInHierarchy && IsInSameCanvas(fallback))
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(fallback);
                selected = fallback;
            }
            else
            {
                // The first entry in array order that is active and on this canvas wins.
                var selectables = UnityEngine.UI.Selectable.allSelectablesArray;
                GameObject validFallback = null;
                for (int i = 0; i < selectables.Length; i++)
                {
                    var sel = selectables[i];
                    if (sel != null && sel.gameObject.activeInHierarchy && IsInSameCanvas(sel.gameObject))
                    {
                        validFallback = sel.gameObject;
                        break;
                    }
                }

                if (validFallback != null)
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(validFallback);
                    selected = validFallback;
                }
                else
                {
                    currentTarget = null;
                    return;
                }
            }
        }

        if (selected == null)
        {
            currentTarget = null;
            return;
        }

        var rt = selected.GetComponent<RectTransform>();
        if (rt != null)
        {
            // On a target change, the highlight is reparented into the container and moved to
            // sibling index 0 so it draws behind its siblings. The click sound plays only on that
            // change, not every frame.
            if (currentTarget != rt)
            {
                highlight.SetParent(container, false);
                highlight.SetSiblingIndex(0);
                highlight.gameObject.SetActive(true);
                currentTarget = rt;
                click.PlaySoundOneShot(0.3f, false);
            }

            Vector2 localCenter;
            // Goes from world to screen to container-local space. The null cameras treat the
            // canvas as screen-space overlay.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                container,
                RectTransformUtility.WorldToScreenPoint(null, rt.position),
                null,
                out localCenter
            );

            // The orbit offset is added later in SmoothLerp, so this stores only the centre plus
            // xOffset.
            targetAnchoredPos = localCenter + new Vector2(xOffset, 0f);
        }
        else
        {
            highlight.gameObject.SetActive(false);
            currentTarget = null;
        }
    }

    void OrbitTimer()
    {
        if (currentTarget != null)
            orbitTimer += Time.unscaledDeltaTime * orbitSpeed;
    }

    void Rotate()
    {
        // Tilts up to 15 degrees on X and Y. Unscaled time keeps the highlight moving while the
        // game is paused.
        float wobbleX = Mathf.Sin(Time.unscaledTime);
        float wobbleY = Mathf.Cos(Time.unscaledTime);

        Quaternion targetRotation = Quaternion.Euler(
            wobbleX * 15f,
            wobbleY * 15f,
            highlight.transform.eulerAngles.z
        );

        highlight.transform.rotation = targetRotation;
    }

    void SmoothLerp()
    {
        // Example: with orbitRadius 10 and orbitTimer π/2, the offset is (0, 10), so the highlight
        // eases toward a point 10 units above the target centre.
        if (highlight.gameObject.activeSelf && currentTarget != null)
        {
            Vector2 orbitOffset = new Vector2(
                Mathf.Cos(orbitTimer),
                Mathf.Sin(orbitTimer)
            ) * orbitRadius;

            Vector2 finalTarget = targetAnchoredPos + orbitOffset;

            highlight.anchoredPosition = Vector2.Lerp(
                highlight.anchoredPosition,
                finalTarget,
                Time.unscaledDeltaTime * lerpSpeed
            );
        }
    }

    bool IsInSameCanvas(GameObject go)
    {
        // Without a canvas, every object is accepted as a fallback.
        if (rootCanvas == null)
            return true;
        return go.GetComponentInParent<Canvas>() == rootCanvas;
    }
}
