using UnityEngine;

/// <summary>
/// Moves the sprite by a fraction of the camera's per-frame movement and can jump it by its own
/// size to tile endlessly.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class ParallaxController : MonoBehaviour
{
    [Header("References")]
    private Transform target;
    public bool infiniteHorizontal = false;
    public bool infiniteVertical = false;

    [Header("Parallax")]
    public Vector2 parallaxMultiplier = new Vector2(0.5f, 0.5f);
    public bool smoothCheck = true;
    public float smoothSpeed = 5f;
    public bool followX = true;
    public bool followY = true;
    private Vector3 previousTargetPos;
    private float spriteWorldWidth;
    private float spriteWorldHeight;
    private SpriteRenderer sprite;

    void Start()
    {
        Init();
    }

    void OnEnable()
    {
        // A layer switched off by a parallax trigger skips the camera motion made while it was off.
        if (target != null)
            previousTargetPos = target.position;
    }

    void LateUpdate()
    {
        Parallax();
    }

    private void Init()
    {
        if (target == null)
        {
            if (Camera.main != null)
                target = Camera.main.transform;
            else
                Debug.LogError("Parallax: No target assigned and no Camera.main found.");
        }

        sprite = GetComponent<SpriteRenderer>();
        if (target != null)
            previousTargetPos = target.position;

        // The size is read once at start, so later changes to scale or sprite are not picked up by
        // the wrapping.
        Vector2 bounds = sprite.bounds.size;
        spriteWorldWidth = bounds.x;
        spriteWorldHeight = bounds.y;
    }

    private void Parallax()
    {
        if (target == null) return;

        // How much the target moved this frame.
        Vector3 deltaPos = target.position - previousTargetPos;

        // Follow axes only if enabled
        float tx = followX ? deltaPos.x * parallaxMultiplier.x : 0f;
        float ty = followY ? deltaPos.y * parallaxMultiplier.y : 0f;

        Vector3 targetPosition = transform.position + new Vector3(tx, ty, 0f);

        if (smoothCheck)
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * smoothSpeed);
        else
            transform.position = targetPosition;

        // if we leave the camera, reset its position
        if (infiniteHorizontal && spriteWorldWidth > 0f)
        {
            float dx = (target.position.x - transform.position.x);

            // Once the camera is a full sprite width away, the sprite jumps that width toward it;
            // with width 20 and dx of 21, it moves 20 toward the camera.
            if (Mathf.Abs(dx) >= spriteWorldWidth)
            {
                float wrapAmount = Mathf.Sign(dx) * spriteWorldWidth;
                transform.position += new Vector3(wrapAmount, 0f, 0f);
            }
        }

        if (infiniteVertical && spriteWorldHeight > 0f)
        {
            float dy = (target.position.y - transform.position.y);

            if (Mathf.Abs(dy) >= spriteWorldHeight)
            {
                float wrapAmount = Mathf.Sign(dy) * spriteWorldHeight;
                transform.position += new Vector3(0f, wrapAmount, 0f);
            }
        }

        // Stored after moving so the next frame's delta counts only camera motion not yet applied;
        // with smoothing, the part the Lerp left out carries into the next frames.
        previousTargetPos = smoothCheck ? Vector3.Lerp(previousTargetPos, target.position, Time.deltaTime * smoothSpeed) : target.position;
    }
}
