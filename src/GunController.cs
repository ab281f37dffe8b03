/*
 * Keeps a gun attached to either the player or a tuna owner, turns trigger input into shots on a
 * cooldown, and drives the visual recoil, camera shake, player knockback and walk bob. Each Update
 * runs Follow, GetInput, Flip, Recoil, Shoot, DeathCheck and Bob in that order. The fire flag that
 * GetInput sets is therefore read by Recoil and Shoot in the same frame, and Flip fixes the offset
 * signs that Recoil and the next Follow use. LateUpdate snaps the gun back onto its owner and then
 * adds the recoil displacement, so recoil does not build up across frames. Subclasses override the
 * virtual steps and reuse the rest.
 */
using Unity.Cinemachine;
using UnityEngine;

public class GunController : MonoBehaviour
{
    [Header("Owner")]
    public bool tunaWield;
    [HideInInspector] public PlayerController player;
    [HideInInspector] public TunaController tuna;

    [Header("References")]
    public CinemachineImpulseSource impulse;

    [Header("Sound References & Settings")]
    public SoundEffects shoot;
    public float shootVolume;

    [Header("Particle References")]
    public GameObject bulletCase;
    public GameObject muzzleFlash;

    [Header("Bullet")]
    public GameObject bulletType;
    public Transform bulletPos;
    [Header("Shoot")]
    public int bulletsPerShot = 1;
    public float shootCooldown;
    /// <summary>
    /// Counts down toward the next allowed shot. A shot is possible only once it is below zero, and
    /// GetInput resets it whenever a shot fires.
    /// </summary>
    [HideInInspector] public float shootCooldownCount;
    /// <summary>
    /// True only in frames where a shot fires. GetInput sets it, and Recoil and Shoot read it in
    /// the same Update.
    /// </summary>
    public bool hasShotCheck;

    [Header("Recoil")]
    public float recoilSpeed;
    public float recoilForce;
    public bool playerRecoilWhileMoving;
    public float playerRecoilForce;
    /// <summary>
    /// Sign of the recoil push, opposite to where the gun faces: -1 when facing right and 1 when
    /// facing left.
    /// </summary>
    [HideInInspector] public float recoilDir;
    /// <summary>
    /// Only x is written. ApplyRecoil adds it, scaled by fixedDeltaTime, to the position that
    /// Follow has just set.
    /// </summary>
    [HideInInspector] public Vector3 recoilOffset;

    [Header("Follow")]
    public float followSpeed;

    [Header("Offset")]
    public float offsetX, offsetY, muzzleOffsetX;

    [Header("Screen Shake")]
    public float shakeIntensity;

    [Header("Rotation")]
    protected Quaternion setRotation = Quaternion.identity;

    [Header("Size")]
    public float muzzleSize;

    [Header("Bob")]
    public float bobSpeed = 1f;
    public float bobAmount = 0.15f;
    private float bobOffset;
    private float bobPhase;
    private float bobOffsetX;

    [Header("Cache")]
    private static GameController cachedGame;
    private static Transform cachedTempObjectsParent;

    private static GameController Game
    {
        get
        {
            if (cachedGame == null)
            {
                cachedGame = FindFirstObjectByType<GameController>();
            }
            return cachedGame;
        }
    }
    private static Transform TempObjectsParent
    {
        get
        {
            if (cachedTempObjectsParent == null)
            {
                // When no object has this name, Shoot returns without firing, and the search
                // repeats on each later access.
                GameObject tempObjects = GameObject.Find("TemporaryObjects");
                cachedTempObjectsParent = tempObjects != null ? tempObjects.transform : null;
            }
            return cachedTempObjectsParent;
        }
    }


    protected virtual void Start()
    {
        Init();
    }
    /// <summary>
    /// Finds the owner by type, snaps the gun to its offset, then applies any endless-wave
    /// upgrades. The upgrades change shootCooldown and bulletsPerShot in place, so each call to
    /// Init applies them again on top of the previous result.
    /// </summary>
    public virtual void Init()
    {
        if (!tunaWield)
        {
            player = FindAnyObjectByType<PlayerController>();
            if (player != null)
            {
                transform.position = player.transform.position + new Vector3(offsetX, offsetY);
            }
        }
        else
        {
            tuna = FindAnyObjectByType<TunaController>();
            if (tuna != null)
            {
                transform.position = tuna.transform.position + new Vector3(offsetX, offsetY);
            }
        }

        EndlessWaveController ewc = FindFirstObjectByType<EndlessWaveController>();
        if (ewc != null)
        {
            if (ewc.gunCooldownReduction > 0f)
            {
                // Cooldown never drops below 0.125 s. For example, 0.3 with a 0.2 reduction gives
                // 0.125, not 0.1.
                shootCooldown = Mathf.Max(shootCooldown - ewc.gunCooldownReduction, 0.125f);
            }
            if (ewc.gunBulletCountIncrease > 0)
            {
                // May exceed 4 here. GetInput clamps it to 0..4 before the first Shoot of each
                // frame, so 3 plus an increase of 2 fires 4 bullets.
                bulletsPerShot += ewc.gunBulletCountIncrease;
            }
        }
    }
    public virtual void GetInput()
    {
        // Counts down at twice real time, so the real wait between shots is half of shootCooldown.
        // A value of 0.5 gives a shot every 0.25 s while the trigger is held.
        shootCooldownCount -= 2 * Time.deltaTime;

        if (!tunaWield && player != null)
        {
            // The trigger counts as held above half its analog range.
            if (player.input.GunMap.shootCheck.ReadValue<float>() > 0.5f && shootCooldownCount < 0)
            {
                hasShotCheck = true;
                shootCooldownCount = shootCooldown;
            }
            else
            {
                hasShotCheck = false;
            }

            // The previous frame's Flip left offsetX positive when facing right, so this gives -1
            // then. Mathf.Sign(0) is 1, so a zero offset recoils toward +x.
            recoilDir = Mathf.Sign(-offsetX);
        }
        else if (tunaWield && tuna != null)
        {
            // A dead tuna does not fire, even while ShouldShoot is true.
            if (tuna.ShouldShoot() && shootCooldownCount < 0 && !tuna.deathCheck)
            {
                hasShotCheck = true;
                shootCooldownCount = shootCooldown;
            }
            else
            {
                hasShotCheck = false;
            }

            recoilDir = tuna.isFacingRight ? -1f : 1f;

        }

        bulletsPerShot = Mathf.Clamp(bulletsPerShot, 0, 4);
    }
    protected virtual void Update()
    {
        Follow();
        GetInput();
        Flip();
        Recoil();
        Shoot();
        DeathCheck();
        Bob();
    }
    protected virtual void LateUpdate()
    {
        Follow();
        ApplyRecoil();
    }
    public virtual void Shoot()
    {
        if (!hasShotCheck) return;

        Transform tempObjects = TempObjectsParent;
        // Without the TemporaryObjects parent or a muzzle transform the whole shot is skipped,
        // including casing, flash, sound and rumble. GetInput has already reset the cooldown by
        // then.
        if (tempObjects == null || bulletPos == null)
        {
            return;
        }

        // The casing spawns offsetY below the gun, which is the owner's height once Follow has
        // added offsetY. The flash sits at the mirrored muzzle X offset and a third of offsetY
        // above the owner.
        Vector3 casePos = new Vector3(transform.position.x, transform.position.y - offsetY);
        Vector3 flashPos = new Vector3(transform.position.x + muzzleOffsetX, transform.position.y - offsetY / 1.5f);

        for (int i = 0; i < bulletsPerShot; i++)
        {
            Vector3 baseEuler = transform.eulerAngles;
            // Each bullet gets its own random Z angle within 4 degrees either side of the gun's
            // aim, so multi-bullet shots spread into a small fan.
            float randomZ = Random.Range(baseEuler.z - 4f, baseEuler.z + 4f);
            Quaternion bulletRotation = Quaternion.Euler(baseEuler.x, baseEuler.y, randomZ);
            Instantiate(bulletType, bulletPos.position, bulletRotation, tempObjects);
        }
        Instantiate(bulletCase, casePos, Quaternion.identity, tempObjects);
        // The flash takes the gun's rotation, so it mirrors with Flip. Its scale is replaced by a
        // uniform muzzleSize.
        Instantiate(muzzleFlash, flashPos, transform.rotation, tempObjects).transform.localScale = Vector3.one * muzzleSize;

        if (shoot != null)
        {
            shoot.PlaySoundOneShot(shootVolume, true);
        }

        if (Game != null)
        {
            Game.Rumble(0.005f, 0.01f, 0.035f);
        }

    }
    public virtual void Follow()
    {

        if (!tunaWield && player != null)
        {
            // Only the player path adds the walk bob; the tuna path keeps the plain offset.
            transform.position = player.transform.position + new Vector3(offsetX + bobOffsetX, offsetY + bobOffset);
        }
        else if (tunaWield && tuna != null)
        {
            transform.position = tuna.transform.position + new Vector3(offsetX, offsetY);
        }
    }
    /// <summary>
    /// Reads the owner's facing and mirrors the gun by rotating 180 degrees about Y when facing
    /// left. It also forces offsetX and muzzleOffsetX to the matching sign. The current Z angle is
    /// kept, so a Z rotation set elsewhere survives the flip.
    /// </summary>
    public virtual void Flip()
    {
        if (!tunaWield && player == null) return;
        if (tunaWield && tuna == null) return;

        bool isFacingRight = !tunaWield ? player.isFacingRight : tuna.isFacingRight;

        float absOffsetX = Mathf.Abs(offsetX);
        float absMuzzleX = Mathf.Abs(muzzleOffsetX);

        if (isFacingRight == false)
        {
            setRotation = Quaternion.Euler(0, 180, transform.eulerAngles.z);
            offsetX = -absOffsetX;
            muzzleOffsetX = -absMuzzleX;
        }
        else
        {
            setRotation = Quaternion.Euler(0, 0, transform.eulerAngles.z);
            offsetX = absOffsetX;
            muzzleOffsetX = absMuzzleX;
        }

        transform.rotation = setRotation;
    }
    /// <summary>
    /// While a shot fires, eases recoilOffset.x toward recoilDir times recoilForce, shakes the
    /// camera and pushes the player against its facing; otherwise it eases the offset back to zero.
    /// Nothing changes during hit stop or while time is paused. Without a GameController the method
    /// returns before it updates the impulse direction.
    /// </summary>
    public virtual void Recoil()
    {

        GameController game = Game;
        if (game == null) return;

        if (!game.hitStopWaitCheck && Time.timeScale != 0)
        {
            if (hasShotCheck)
            {
                recoilOffset.x = Mathf.Lerp(recoilOffset.x, recoilDir * recoilForce, recoilSpeed * Time.fixedDeltaTime);
                impulse.GenerateImpulseWithForce(shakeIntensity);

                if (player != null)
                {
                    // Points opposite to the player's facing. Its size comes from the current
                    // recoil offset, so shots that build a larger offset push harder.
                    float recoilCompensateDir = -(player.isFacingRight ? 1f : -1f);
                    float playerRecoilValue = recoilCompensateDir * Mathf.Abs(recoilOffset.x);
                    // With playerRecoilWhileMoving on, the push is scaled by playerRecoilForce and
                    // applies in any state. Otherwise the unscaled push applies only when the
                    // player is not walking.
                    if (playerRecoilWhileMoving)
                    {
                        player.rb.AddForce(new Vector2(playerRecoilValue * playerRecoilForce, 0f) * Time.fixedDeltaTime, ForceMode2D.Impulse);
                    }
                    else if (player.currentState != PlayerController.state.walk && !playerRecoilWhileMoving)
                    {
                        player.rb.AddForce(new Vector2(playerRecoilValue, 0f) * Time.fixedDeltaTime, ForceMode2D.Impulse);
                    }
                }
            }
            else if (!hasShotCheck)
            {
                recoilOffset.x = Mathf.Lerp(recoilOffset.x, 0f, recoilSpeed * Time.deltaTime);
            }
        }

        // Points the camera impulse along half the recoil direction, for example (-0.5, 0) when
        // facing right. This runs even when the recoil step above was skipped.
        impulse.DefaultVelocity = new Vector2(recoilDir / 2f, 0);
    }
    private void ApplyRecoil()
    {
        transform.position += recoilOffset * Time.fixedDeltaTime;
    }
    /// <summary>
    /// Destroys the gun once its owner reference is null, which Unity also reports after the owner
    /// object has been destroyed.
    /// </summary>
    public virtual void DeathCheck()
    {
        if (!tunaWield && player == null)
        {
            Destroy(gameObject);
        }
        if (tunaWield && tuna == null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// While walking, advances a phase in proportion to the player's horizontal speed, so faster
    /// walking bobs faster. The vertical offset is -|sin|, dipping between 0 and -bobAmount, and
    /// the X sway runs at half that rate with 40% of the amplitude. With bobAmount 0.15 the gun
    /// dips up to 0.15 and sways 0.06 each way. Outside walking both offsets ease to zero at rate 5
    /// per second, and the phase is kept.
    /// </summary>
    private void Bob()
    {
        if (player != null && player.currentState == PlayerController.state.walk)
        {
            bobPhase += Mathf.Abs(player.rb.linearVelocity.x) * bobSpeed * Time.deltaTime;
            bobOffset = -Mathf.Abs(Mathf.Sin(bobPhase)) * bobAmount;
            bobOffsetX = Mathf.Sin(bobPhase * 0.5f) * bobAmount * 0.4f;
        }
        else
        {
            bobOffset = Mathf.Lerp(bobOffset, 0f, 5f * Time.deltaTime);
            bobOffsetX = Mathf.Lerp(bobOffsetX, 0f, 5f * Time.deltaTime);
        }
    }
    private void OnEnable()
    {
        // Starts each enable with half a cooldown still to wait. At the base class's doubled
        // countdown speed that is a quarter of shootCooldown in real time.
        shootCooldownCount = shootCooldown / 2f;
        // Stops hanging onto player Pos when disabling then re-enabling
        if (player != null)
        {
            Vector3 newPos = new Vector3(player.transform.position.x + offsetX, player.transform.position.y + offsetY);
            transform.position = newPos;
        }
        if (tuna != null && tunaWield)
        {
            Vector3 newPos = new Vector3(tuna.transform.position.x + offsetX, tuna.transform.position.y + offsetY);
            transform.position = newPos;
        }
    }
    private void OnDisable()
    {
        shootCooldownCount = shootCooldown / 2f;
    }
}
