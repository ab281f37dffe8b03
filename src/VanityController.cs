/*
 * Moves an object that trails the player at an offset, tilts while jumping or falling, orbits and
 * spins during a double jump, and hides while the player taunts. Each frame Follow places it using
 * currentOffsetX and currentOffsetY from the previous frame. Flip then sets signed offsets for the
 * facing, Air eases the offsets toward the targets for the current state, and Spin overwrites them
 * with orbit values in a double jump. For one second after Start or enabling, the object snaps
 * straight to the player before smoothing takes over. With no player it destroys itself.
 */
using UnityEngine;

public class VanityController : MonoBehaviour {
    [Header("References")]
    private PlayerController player;

    [Header("Follow")]
    public float dampSpeed;
    public bool smoothOut = true;
    /// <summary>
    /// Seconds of hard snapping left; set to hardFollowDuration on Start and on enable, so the
    /// object doesn't glide in from an old position.
    /// </summary>
    private float hardFollowTimer = 0f;
    private float hardFollowDuration = 1f;

    [Header("Offset")]
    public float offsetX;
    public float offsetY;
    public float jumpOffsetX;
    public float jumpOffsetY;
    private float baseOffsetY;
    private float baseOffsetX;
    private float currentOffsetX;
    private float currentOffsetY;
    /// <summary>
    /// SmoothDamp's running velocity; zeroed whenever the position is snapped, so smoothing
    /// restarts from rest.
    /// </summary>
    private Vector3 followVelocity;
    public float offsetLerpSpeed = 10f;
    public float jumpRotationOffset;
    private float currentRotation;
    // Jump offset and rotation offset signed for the players direction
    private float signedJumpOffsetX;
    private float signedBaseOffsetX;
    private float signedJumpRotationOffset;

    [Header("Orbit")]
    private float orbitRadius = 0.5f;
    /// <summary>
    /// Degrees per second, so 2000 is about 5.6 turns per second around the offset point.
    /// </summary>
    private float orbitSpeed = 2000f;
    private float orbitAngle = 0;

    private void Start() {
        Init();
    }

    private void Update() {
        Follow();
        Flip();
        Air();
        DisableOnTaunt();
        Spin();
    }

    private void Init() {
        // OnEnable runs before Start, so on the first enable player is still null and the snap
        // there is skipped; the snap here covers that case.
        player = FindAnyObjectByType<PlayerController>();
        baseOffsetY = offsetY;
        baseOffsetX = offsetX;
        currentOffsetX = offsetX;
        currentOffsetY = offsetY;
        currentRotation = 0;
        orbitAngle = 0f;
        hardFollowTimer = hardFollowDuration;

        // Snap to initial position so it doesn't lerp in from elsewhere
        if (player != null) {
            Vector3 playerPos = player.transform.position;
            transform.position = new Vector3(playerPos.x + offsetX, playerPos.y + offsetY, playerPos.z);
            followVelocity = Vector3.zero;
        }
    }

    private void Follow() {
        if (player != null) {
            // While snapping, the timer counts down; once it reaches zero, smoothOut decides
            // between SmoothDamp and the plain snap below.
            if (hardFollowTimer > 0f) {
                Vector3 playerPos = player.transform.position;
                Vector2 pos = new Vector2(playerPos.x + currentOffsetX, playerPos.y + currentOffsetY);
                transform.position = pos;
                followVelocity = Vector3.zero;
                hardFollowTimer -= Time.deltaTime;
            } else if (smoothOut) {
                Vector3 playerPos = player.transform.position;
                Vector3 pos = new Vector3(playerPos.x + currentOffsetX, playerPos.y + currentOffsetY, transform.position.z);
                // smoothTime is 1/dampSpeed, so dampSpeed 10 gives roughly 0.1 seconds to catch
                // up.
                transform.position = Vector3.SmoothDamp(transform.position, pos, ref followVelocity, 1f / dampSpeed);
            }
            if (hardFollowTimer <= 0f && !smoothOut) {
                Vector3 playerPos = player.transform.position;
                Vector2 pos = new Vector2(playerPos.x + currentOffsetX, playerPos.y + currentOffsetY);
                transform.position = pos;
            }
        }
        // If Init found no player, the object removes itself on its first Update.
        if (player == null) {
            Destroy(gameObject);
        }
    }

    private void Flip() {
        // Always check if the player is available
        if (player != null) {
            Vector3 scale = transform.localScale;

            // When facing right
            if (player.isFacingRight) {
                // The signed values are written here each frame before Air reads them in the same
                // Update.
                signedBaseOffsetX = offsetX;
                signedJumpOffsetX = jumpOffsetX;
                signedJumpRotationOffset = jumpRotationOffset;
                scale.x = 1f;
            }

            // When facing left
            else if (!player.isFacingRight) {
                signedBaseOffsetX = -offsetX;
                signedJumpOffsetX = -jumpOffsetX;
                signedJumpRotationOffset = -jumpRotationOffset;
                scale.x = -1f;
            }

            // Assign the scale variable
            transform.localScale = scale;
        }
    }

    private void Air() {
        // Always check if the player is available
        if (player != null) {
            // Re-read every frame, so a changed offsetY takes effect without a restart.
            baseOffsetY = offsetY;

            float targetOffsetY = baseOffsetY;
            float targetOffsetX = signedBaseOffsetX;
            float targetRotation = 0;

            // Jumping or falling uses the jump offsets and the signed tilt; every other state
            // eases back to the base offset and zero rotation.
            if (player.currentState == PlayerController.state.jump || player.currentState == PlayerController.state.fall) {
                targetOffsetY = jumpOffsetY;
                targetOffsetX = signedJumpOffsetX;
                targetRotation = signedJumpRotationOffset;
            }

            // A double jump keeps the jump X offset but returns Y to base, and Spin then replaces
            // both with orbit values.
            if (player.currentState == PlayerController.state.djump) {
                targetOffsetX = signedJumpOffsetX;
                targetOffsetY = baseOffsetY;
            }

            // Moves a fixed fraction of the gap each frame: at 60 fps with offsetLerpSpeed 10 that
            // is about 0.17 of the remaining distance.
            currentOffsetY = Mathf.Lerp(currentOffsetY, targetOffsetY, Time.deltaTime * offsetLerpSpeed);
            currentOffsetX = Mathf.Lerp(currentOffsetX, targetOffsetX, Time.deltaTime * offsetLerpSpeed);

            // Rotation is left to Spin during a double jump; otherwise the tilt jumps straight to
            // its target with no easing.
            if (player.currentState != PlayerController.state.djump) {
                currentRotation = targetRotation;
                transform.rotation = Quaternion.Euler(0, 0, currentRotation);
            }
        }
    }

    private void DisableOnTaunt() {
        if (player != null) {
            // When in taunt animation
            if (player.currentState == PlayerController.state.taunt) {
                // Disable the sprite renderer component
                GetComponent<SpriteRenderer>().enabled = false;
            } else {
                // Enable the sprite renderer component
                GetComponent<SpriteRenderer>().enabled = true;
            }
        }
    }

    private void Spin() {
        // Always check if the player is available
        if (player != null && player.currentState == PlayerController.state.djump) {
            orbitAngle += orbitSpeed * Time.deltaTime;

            float orbitX = Mathf.Cos(orbitAngle * Mathf.Deg2Rad) * orbitRadius;
            float orbitY = Mathf.Sin(orbitAngle * Mathf.Deg2Rad) * orbitRadius;

            // Spin runs after Air, so in a double jump these orbit values replace Air's eased ones
            // outright; when the jump ends, Air eases back from them.
            currentOffsetX = signedJumpOffsetX + orbitX;
            currentOffsetY = baseOffsetY + orbitY;

            // Adds 1800 degrees per second, five full turns, to currentRotation; Air resets it
            // once the double jump ends.
            currentRotation += 360f * Time.deltaTime * 5f;
            transform.rotation = Quaternion.Euler(0f, 0f, currentRotation);
        }
    }

    private void OnEnable() {
        // Snap to player position before doing anything else,
        // so the smooth follow doesn't lerp it in from wherever it was
        if (player != null) {
            Vector3 playerPos = player.transform.position;
            transform.position = new Vector3(playerPos.x + offsetX, playerPos.y + offsetY, playerPos.z);
            followVelocity = Vector3.zero;
        }
        hardFollowTimer = hardFollowDuration;
    }
}
