using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Handles automatic vertical scrolling of a Content panel based on selection.
/// Stores the original anchored positions of the Content root and all its child RectTransforms
/// so they can be restored later.
/// </summary>
public class InventoryScrollController : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The RectTransform of the Content panel (the one that moves). It must be a child of the scroll view's viewport.")]
    public RectTransform contentRoot;

    [Header("Row Bundles")]
    [Tooltip("List of row definitions. The first row must be the row containing the first selected button.")]
    public List<RowData> rows = new List<RowData>();

    [Header("Speed")]
    public float slideSpeed = 5f;

    // Store the original local positions of all child RectTransforms (keyed by RectTransform reference)
    private Dictionary<RectTransform, Vector2> originalChildPositions = new Dictionary<RectTransform, Vector2>();

    // Row mapping
    private GameObject firstSelected;
    private Vector2 originalContentPos;          // anchoredPosition of contentRoot when first button selected
    private Dictionary<RectTransform, int> buttonToRowIndex = new Dictionary<RectTransform, int>();
    private List<float> rowTargetY = new List<float>(); // Y offset for each row (relative to first button)
    private Vector2 targetAnchoredPos;

    // Previous selection for detection
    private GameObject lastSelected;
    private Vector2 firstButtonLocalPos; // local position of first button inside contentRoot

    private void Awake()
    {
        // Without a content root nothing can scroll, so the component turns itself off.
        if (contentRoot == null)
        {
            enabled = false;
            return;
        }

        // Store original anchored position of Content root
        originalContentPos = contentRoot.anchoredPosition;
        targetAnchoredPos = originalContentPos;

        // Store original anchored positions of all children (including grandchildren, etc.)
        RectTransform[] allChildren = contentRoot.GetComponentsInChildren<RectTransform>();
        foreach (RectTransform child in allChildren)
        {
            if (child == contentRoot) continue; // skip root itself
            originalChildPositions[child] = child.anchoredPosition;
        }
        
    }

    /// <summary>
    /// Builds the row mapping using the first selected button as reference for spacing.
    /// </summary>
    private void BuildRowMapping()
    {
        // The first selected button is the reference for all row offsets, so mapping waits for the
        // first selection.
        if (firstSelected == null)
        {
            Debug.LogWarning("Cannot build row mapping: firstSelected not set yet.");
            return;
        }

        RectTransform firstRT = firstSelected.GetComponent<RectTransform>();
        if (firstRT == null) return;

        // Get the local position of the first selected button inside contentRoot
        firstButtonLocalPos = GetLocalPositionRelativeTo(firstRT, contentRoot);

        // Clear mappings
        buttonToRowIndex.Clear();
        rowTargetY.Clear();

        if (rows == null || rows.Count == 0)
        {
            Debug.LogWarning("InventoryScrollController: No rows defined.");
            return;
        }

        // For each row, compute the target Y offset
        for (int i = 0; i < rows.Count; i++)
        {
            // A placeholder keeps rowTargetY indexed by row even when a row is skipped below.
            rowTargetY.Add(0f);
            RowData row = rows[i];
            if (row.buttons == null || row.buttons.Count == 0)
            {
                Debug.LogWarning($"Row {i} has no buttons.");
                continue;
            }

            // Determine anchor button (override or first button)
            GameObject anchorGo = row.anchorOverride != null ? row.anchorOverride : row.buttons[0];
            if (anchorGo == null)
            {
                Debug.LogError($"Row {i} anchor is null.");
                continue;
            }
            RectTransform rowAnchorRT = anchorGo.GetComponent<RectTransform>();
            if (rowAnchorRT == null)
                continue;

            // Map all buttons of this row to the same row index (for selection lookup)
            foreach (GameObject btnGo in row.buttons)
            {
                if (btnGo == null) continue;
                RectTransform btnRT = btnGo.GetComponent<RectTransform>();
                if (btnRT != null)
                    buttonToRowIndex[btnRT] = i;
            }

            // Compute the target Y offset
            float targetY;
            // A manual offset of zero, or within 0.001 of it, counts as unset, so a row cannot be
            // pinned to exactly 0 this way.
            if (Mathf.Abs(row.manualContentOffsetY) > 0.001f)
            {
                // Use manual override
                targetY = row.manualContentOffsetY;
            }
            else
            {
                // Automatic: keep the same spacing as the first selected button
                Vector2 rowAnchorLocalPos = GetLocalPositionRelativeTo(rowAnchorRT, contentRoot);
                // Example: first button at local y -50, row anchor at y -250, content at y 0;
                // offset -200, target 200, which moves content up so the row sits where the first
                // button was.
                float offsetFromFirstButton = rowAnchorLocalPos.y - firstButtonLocalPos.y;
                // We want the anchor button to appear at the same relative place as the first button was.
                // Since contentRoot has scrolled by -offsetFromFirstButton, the new anchor y = originalContentPos.y - offsetFromFirstButton.
                targetY = originalContentPos.y - offsetFromFirstButton;
            }

            rowTargetY[i] = targetY;
        }
    }

    /// <summary>
    /// Computes the local position of a RectTransform relative to a parent RectTransform.
    /// </summary>
    private Vector2 GetLocalPositionRelativeTo(RectTransform rt, RectTransform root)
    {
        // Use the pivot of rt as its position in root's space
        Vector3 worldPos = rt.position;
        // Result is the pivot of rt in root's local space, unaffected by how far root has
        // scrolled.
        return root.InverseTransformPoint(worldPos);
    }

    private void Update()
    {
        TrackSelection();
        SlideContent();
    }

    /// <summary>
    /// Checks for selection changes and updates target scroll position.
    /// </summary>
    private void TrackSelection()
    {
        GameObject current = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
        // Reacts only to changes, so holding a selection does not reset the target each frame.
        if (current == null || current == lastSelected)
            return;

        // Only react to buttons that are children of contentRoot
        if (!current.transform.IsChildOf(contentRoot))
            return;

        // If first selection, record it and build mapping
        if (firstSelected == null)
        {
            firstSelected = current;
            BuildRowMapping();
        }

        lastSelected = current;

        RectTransform rt = current.GetComponent<RectTransform>();
        if (rt == null) return;

        // Special case: first button selected → target = original position
        if (current == firstSelected)
        {
            targetAnchoredPos = originalContentPos;
            return;
        }

        // Look up row index for this button
        if (buttonToRowIndex.TryGetValue(rt, out int rowIdx) && rowIdx < rowTargetY.Count)
        {
            float targetY = rowTargetY[rowIdx];
            // Vertical scrolling only: X stays as is
            targetAnchoredPos = new Vector2(contentRoot.anchoredPosition.x, targetY);
            return;
        }

        Debug.LogWarning($"Button {current.name} not assigned to any row.");
    }

    /// <summary>
    /// Smoothly moves the Content root towards the target position.
    /// </summary>
    private void SlideContent()
    {
        // Frame-rate dependent ease on unscaled time: each frame covers deltaTime*slideSpeed of
        // the remaining gap, e.g. 5 at 60 fps is about 8%.
        contentRoot.anchoredPosition = Vector2.Lerp(
            contentRoot.anchoredPosition,
            targetAnchoredPos,
            Time.unscaledDeltaTime * slideSpeed
        );
    }

    /// <summary>
    /// Immediately snaps the Content root to the target position without lerping.
    /// </summary>
    /// <param name="button">The currently selected button.</param>
    public void SnapTo(GameObject button)
    {
        if (button == null) return;
        RectTransform rt = button.GetComponent<RectTransform>();
        if (rt == null) return;
        
        // Ensure firstSelected is set (in case SnapTo is called before any selection changes)
        if (firstSelected == null)
        {
            // Calling SnapTo before any selection makes this button the reference for the whole
            // mapping.
            firstSelected = button;
            BuildRowMapping();
        }
        
        if (button == firstSelected)
        {
            targetAnchoredPos = originalContentPos;
            contentRoot.anchoredPosition = targetAnchoredPos;
            lastSelected = button;
            return;
        }
        
        if (buttonToRowIndex.TryGetValue(rt, out int rowIdx) && rowIdx < rowTargetY.Count)
        {
            float targetY = rowTargetY[rowIdx];
            targetAnchoredPos = new Vector2(contentRoot.anchoredPosition.x, targetY);
            contentRoot.anchoredPosition = targetAnchoredPos; // instant snap
        }

        // Recording it stops TrackSelection from treating the same button as a new selection next
        // frame.
        lastSelected = button;
    }

    /// <summary>
    /// Restores the anchored positions of all child RectTransforms under contentRoot
    /// to their original values (as stored at Awake) without resetting the root position.
    /// </summary>
    public void RestoreChildPositions()
    {
        foreach (var kvp in originalChildPositions)
        {
            if (kvp.Key != null)
                kvp.Key.anchoredPosition = kvp.Value;
        }
    }

    /// <summary>
    /// Restores the anchored position of Content root and all child RectTransforms to their original values.
    /// Also resets the current scroll target and selection state.
    /// </summary>
    public void RestoreAll()
    {
        // Restore root
        contentRoot.anchoredPosition = originalContentPos;
        targetAnchoredPos = originalContentPos;
        // Reset selection state so that the next selection will re-establish first button as reference
        lastSelected = null;
        // Clearing firstSelected makes the next selection rebuild the row mapping from scratch.
        firstSelected = null;
   
        // Restore all children
        RestoreChildPositions();

    }
}
