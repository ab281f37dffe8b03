/*
 * Scrolls layers of repeating background segments sideways and moves each segment that leaves the
 * view to the far end of its row, so the strip never runs out. Awake gathers each layer's children
 * into a list sorted by world X. When startWhenVisible is set, scrolling waits until a frustum
 * test finds a segment in view. Each Update then shifts every segment of a layer by speed ×
 * parallax × layerSpeedMult × frame time, and recycles segments against the camera's left or right
 * viewport edge. A segment's extent is the combined bounds of the renderers under it, recomputed
 * at every check, and Refresh Layers rebuilds the lists after children change.
 */
using System.Collections.Generic;
using UnityEngine;

public class SeamlessBackgroundController : MonoBehaviour
{
    [Header("Behavior")]
    [Tooltip("If true, scrolls left. If false, scrolls right.")]
    public bool scrollLeft = true;
    [Tooltip("If true, the scroller waits until any segment is visible to the camera before starting")]
    public bool startWhenVisible = true;
    [Tooltip("World-space padding on the camera bounds when deciding when to recycle segments")]
    public float viewPadding = 1.0f;
    [Header("Camera")]
    private Camera cam;

    [System.Serializable]
    public class Layer
    {
        [Tooltip("Parent transform that contains the repeating segments as children (left->right)")]
        public Transform parent;
        public string name = "Layer";

        /// <summary>
        /// Sign matters: a negative speed reverses the direction set by scrollLeft.
        /// </summary>
        [Tooltip("Base scrolling speed. Positive moves segments left (or right if scrollLeft is false).")]
        public float speed = 1f;
        [Tooltip("Parallax multiplier (1 = same speed, 0.5 = slower, 2 = faster)")]
        public float parallax = 1f;

        [Tooltip("Small gap added between segments when they are repositioned")]
        public float gap = 0.01f;

        /// <summary>
        /// Filled by SetupAllLayers and kept in left-to-right order by the recycle steps.
        /// </summary>
        [HideInInspector] public List<Transform> segments = new List<Transform>();
    }
    [Header("Layers")]
    public Layer[] layers;
    /// <summary>
    /// A global factor on every layer's speed; a value of 0 stops all layers.
    /// </summary>
    public float layerSpeedMult;

    private bool running = false;

    void Awake()
    {
        // default to main camera if not provided
        if (cam == null) cam = Camera.main;

        // Segment lists are built here, so the parents' children must exist by Awake.
        SetupAllLayers();

        // default to main camera
        cam = Camera.main;

        // find any camera in the scene
        cam = FindFirstObjectByType<Camera>();

        // With startWhenVisible false, scrolling begins on the first Update.
        running = !startWhenVisible;
    }

    void Start()
    {
        // default to main camera; with none tagged, the camera found in Awake stays
        if (Camera.main != null) cam = Camera.main;
    }

    void SetupAllLayers()
    {
        foreach (var layer in layers)
        {
            // Clearing first lets RefreshLayers call this again without duplicating segments.
            layer.segments.Clear();
            if (layer.parent == null) continue;
            // ensure consistent left->right order
            for (int i = 0; i < layer.parent.childCount; i++)
            {
                var child = layer.parent.GetChild(i);
                layer.segments.Add(child);
            }
            // sort left -> right by world X
            layer.segments.Sort(delegate (Transform a, Transform b) { return a.position.x.CompareTo(b.position.x); });
        }
    }

    /// <summary>
    /// Merges the world bounds of every renderer under t, inactive ones included through the true
    /// argument, into one box; with no renderers it returns false and an empty box, and callers
    /// skip that segment.
    /// </summary>
    private bool TryGetCombinedBounds(Transform t, out Bounds bounds)
    {
        var rends = t.GetComponentsInChildren<Renderer>(true);
        if (rends == null || rends.Length == 0)
        {
            bounds = new Bounds();
            return false;
        }

        // Starting from the first renderer's bounds instead of an empty Bounds keeps the world
        // origin from being pulled into the box.
        bounds = rends[0].bounds;
        for (int i = 1; i < rends.Length; i++)
            bounds.Encapsulate(rends[i].bounds);

        return true;
    }

    void Update()
    {
        // If configured to start when visible, check visibility
        if (startWhenVisible && !running)
        {
            // Until a segment is seen, Update returns before moving anything.
            if (AnySegmentVisible()) running = true;
            else return;
        }

        // default to main camera; with none tagged, the camera found in Awake stays
        if (Camera.main != null) cam = Camera.main;

        if (!running) return;

        MoveLayers();
        // Moving before recycling means the edge test uses this frame's positions.
        RecycleSegmentsIfNeeded();
    }

    bool AnySegmentVisible()
    {
        // if no camera assigned, treat as always visible
        if (cam == null) return true;

        // The frustum planes are computed once per call and tested against each segment's combined
        // bounds; the first hit returns true.
        var planes = GeometryUtility.CalculateFrustumPlanes(cam);

        foreach (var layer in layers)
        {
            foreach (var t in layer.segments)
            {
                if (t == null) continue;

                if (!TryGetCombinedBounds(t, out var bounds))
                    continue;

                if (GeometryUtility.TestPlanesAABB(planes, bounds))
                    return true;
            }
        }
        return false;
    }

    void MoveLayers()
    {
        float dt = Time.deltaTime;
        for (int i = 0; i < layers.Length; i++)
        {
            var layer = layers[i];
            if (layer.parent == null) continue;

            // world-space amount to translate each segment this frame
            float amount = layer.speed * layer.parallax * layerSpeedMult * dt;
            Vector3 delta = scrollLeft ? Vector3.left * amount : Vector3.right * amount;

            for (int k = 0; k < layer.segments.Count; k++)
            {
                if (layer.segments[k] == null) continue;
                // Segments are moved one by one in world space, so the parent transform itself
                // stays where it is.
                layer.segments[k].position += delta;
            }
        }
    }

    void RecycleSegmentsIfNeeded()
    {
        // Without a camera there is no edge to test, so segments keep moving but are not recycled.
        if (cam == null) return;

        if (scrollLeft)
        {
            RecycleLeftScroll();
        }
        else
        {
            RecycleRightScroll();
        }
    }

    // Scrolling left: left edge is where segments disappear
    private void RecycleLeftScroll()
    {
        // Viewport point (0, 0.5) is the left edge at mid height, converted at near-clip distance
        // to get a world X.
        Vector3 viewport = new Vector3(0f, 0.5f, cam.nearClipPlane);
        float leftEdgeX = cam.ViewportToWorldPoint(viewport).x - viewPadding;

        foreach (var layer in layers)
        {
            if (layer.parent == null || layer.segments.Count == 0) continue;

            // recycle leftmost / rightmost segments as needed
            bool recycled;
            // Passes are capped at the segment count plus 2, and each pass moves at most one
            // segment, so the loop ends even if every segment stays outside the edge.
            int safety = 0;
            do
            {
                recycled = false;
                safety++;
                if (safety > layer.segments.Count + 2) break;

                // find leftmost (min center x)
                int leftIndex = -1;
                // The leftmost segment is found by bounds center, not list position, so the choice
                // follows the actual positions.
                float minCenterX = float.PositiveInfinity;
                float leftmostSegmentRightEdge = 0f;

                for (int i = 0; i < layer.segments.Count; i++)
                {
                    var testTransform = layer.segments[i];
                    if (testTransform == null) continue;
                    if (!TryGetCombinedBounds(testTransform, out var bTest)) continue;

                    float centerX = bTest.center.x;
                    float rightEdge = bTest.center.x + bTest.extents.x;

                    if (centerX < minCenterX)
                    {
                        minCenterX = centerX;
                        leftmostSegmentRightEdge = rightEdge;
                        leftIndex = i;
                    }
                }

                if (leftIndex == -1) break;

                // If the leftmost segment's right edge is left of the viewport edge -> move it to the right end
                if (leftmostSegmentRightEdge < leftEdgeX)
                {
                    // compute the rightmost segment's right edge
                    float rightmostSegmentRightEdge = float.NegativeInfinity;
                    for (int i = 0; i < layer.segments.Count; i++)
                    {
                        var testTransform = layer.segments[i];
                        if (testTransform == null) continue;
                        if (!TryGetCombinedBounds(testTransform, out var bTest)) continue;
                        float rightEdge = bTest.center.x + bTest.extents.x;
                        if (rightEdge > rightmostSegmentRightEdge) rightmostSegmentRightEdge = rightEdge;
                    }

                    var seg = layer.segments[leftIndex];
                    if (seg == null) break;
                    if (!TryGetCombinedBounds(seg, out var b)) break;
                    // Example: a rightmost right edge of 30 and gap 0.01 give targetLeft 30.01, so
                    // a segment whose left edge is -12 shifts by 42.01.
                    float targetLeft = rightmostSegmentRightEdge + layer.gap;
                    float segmentCurrentLeft = b.center.x - b.extents.x;
                    float shiftX = targetLeft - segmentCurrentLeft;

                    // apply new position (keep y and z)
                    seg.position = new Vector3(seg.position.x + shiftX, seg.position.y, seg.position.z);

                    // rotate list so it remains ordered left->right
                    layer.segments.RemoveAt(leftIndex);
                    // Moving the segment to the end of the list keeps list order matching
                    // left-to-right position.
                    layer.segments.Add(seg);

                    // Another pass follows, since more than one segment may need moving in one
                    // frame at high speed or with large padding.
                    recycled = true;
                }
            }
            while (recycled);
        }
    }

    // Scrolling right: right edge is where segments disappear
    private void RecycleRightScroll()
    {
        // Viewport x of 1 is the right edge, pushed outward by viewPadding.
        Vector3 viewport = new Vector3(1f, 0.5f, cam.nearClipPlane);
        float rightEdgeX = cam.ViewportToWorldPoint(viewport).x + viewPadding;

        foreach (var layer in layers)
        {
            if (layer.parent == null || layer.segments.Count == 0) continue;

            // recycle rightmost / leftmost segments as needed
            bool recycled;
            int safety = 0;
            do
            {
                recycled = false;
                safety++;
                // Same pass cap as in the left-scroll case.
                if (safety > layer.segments.Count + 2) break;

                // find rightmost (max center x)
                int rightIndex = -1;
                float maxCenterX = float.NegativeInfinity;
                float rightmostSegmentLeftEdge = 0f;

                for (int i = 0; i < layer.segments.Count; i++)
                {
                    var testTransform = layer.segments[i];
                    if (testTransform == null) continue;
                    if (!TryGetCombinedBounds(testTransform, out var bTest)) continue;

                    float centerX = bTest.center.x;
                    float leftEdge = bTest.center.x - bTest.extents.x;

                    if (centerX > maxCenterX)
                    {
                        maxCenterX = centerX;
                        rightmostSegmentLeftEdge = leftEdge;
                        rightIndex = i;
                    }
                }

                if (rightIndex == -1) break;

                // If the rightmost segment's left edge is right of the viewport edge -> move it to the left end
                if (rightmostSegmentLeftEdge > rightEdgeX)
                {
                    // compute the leftmost segment's left edge
                    float leftmostSegmentLeftEdge = float.PositiveInfinity;
                    for (int i = 0; i < layer.segments.Count; i++)
                    {
                        var testTransform = layer.segments[i];
                        if (testTransform == null) continue;
                        if (!TryGetCombinedBounds(testTransform, out var bTest)) continue;
                        float leftEdge = bTest.center.x - bTest.extents.x;
                        if (leftEdge < leftmostSegmentLeftEdge) leftmostSegmentLeftEdge = leftEdge;
                    }

                    var seg = layer.segments[rightIndex];
                    if (seg == null) break;
                    if (!TryGetCombinedBounds(seg, out var b)) break;
                    // Example: a leftmost left edge of -20 and gap 0.01 give targetRight -20.01,
                    // so a segment whose right edge is 15 shifts by -35.01.
                    float targetRight = leftmostSegmentLeftEdge - layer.gap;
                    float segmentCurrentRight = b.center.x + b.extents.x;
                    float shiftX = targetRight - segmentCurrentRight;

                    // apply new world-space position (keep y and z)
                    seg.position = new Vector3(seg.position.x + shiftX, seg.position.y, seg.position.z);

                    // rotate list so it remains ordered left->right
                    layer.segments.RemoveAt(rightIndex);
                    // Inserting at index 0 keeps the list ordered left to right.
                    layer.segments.Insert(0, seg);

                    recycled = true;
                }
            }
            while (recycled);
        }
    }

    /// <summary>
    /// Run from the component's context menu to rebuild the segment lists after children are added,
    /// removed or reordered.
    /// </summary>
    [ContextMenu("Refresh Layers")]
    void RefreshLayers()
    {
        SetupAllLayers();
    }
}
