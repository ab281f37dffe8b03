/*
 * Adds a heat mechanic to the base gun. Holding the trigger for 5 s tints the sprite toward red
 * and raises recoil, then switches to a 2 s mega mode with faster fire, larger recoil and shake, a
 * bigger gun and its own firing sound. Mega mode ends in a 2 s overheat during which the gun
 * cannot fire, after which a ready sound plays. Update runs this heat logic before the base Update
 * chain, so GetInput and Shoot see the current mode. Firing sound comes from switching sound
 * components on and off each frame, and Follow jitters the gun and plays smoke while recoil is
 * non-zero.
 */
using UnityEngine;

public class MinigunController : GunController
{
    [Header("References")]
    private SpriteRenderer sprite;

    [Header("Sounds")]
    public SoundEffects shootmega;
    public SoundEffects overheat;
    public SoundEffects ready;

    [Header("Particle References")]
    public ParticleSystem smoke;
    public GameObject whiteScreen;

    /// <summary>
    /// Tuning values saved once by Initalize. Warm-up, mega mode and overheat all scale from these
    /// saved values, so repeated changes do not compound.
    /// </summary>
    [Header("Mega Mode")]
    private Color originalColor;
    private Vector3 originalScale;
    private float originalShootCooldown;
    private float originalRecoilForce;
    private float originalMuzzleOffsetXAbs;
    private float originalPlayerRecoil;
    /// <summary>
    /// Seconds the trigger has been held outside mega mode and overheat. It resets on release and
    /// on entering mega mode.
    /// </summary>
    private float continuousFireTime;
    private bool isMegaMode;
    private bool isMegaCooldown;
    private float megaModeTimer;
    private float megaCooldownTimer;
    private float originalShake;
    private Vector3 targetScale;
    private bool readyPlayed;
    protected override void Start()
    {
        // Initalize runs after base.Start, so the saved originals already include the endless-wave
        // cooldown reduction applied by Init.
        base.Start();
        Initalize();
    }
    protected override void Update()
    {
        bool shootHeld = IsShootHeld();

        if (!isMegaMode && !isMegaCooldown && shootHeld)
        {
            continuousFireTime += Time.deltaTime;

            // Reaching 5 s enters mega mode and spawns a white screen effect under
            // TemporaryObjects.
            if (continuousFireTime >= 5f && !isMegaMode)
            {
                EnterMegaMode();
                GameObject s = Instantiate(whiteScreen, gameObject.transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                s.GetComponent<FadeOutController>().fadeValue = 2f;
            }
            else
            {
                // Warm-up below 5 s: warmth runs from 0 to 1, so at 2.5 s held the sprite is
                // halfway to red and recoilForce is 1.25 times its original value.
                float warmth = continuousFireTime / 5f;
                if (sprite != null)
                {
                    sprite.color = Color.Lerp(originalColor, Color.red, warmth);
                }
                recoilForce = originalRecoilForce * (1f + warmth * 0.5f);
            }
        }
        else if(!isMegaMode && !isMegaCooldown && !shootHeld)
        {
            continuousFireTime = 0f;
            if (sprite != null)
            {
                sprite.color = originalColor;
            }
            recoilForce = originalRecoilForce;
        }

        if (isMegaMode)
        {
            megaModeTimer -= Time.deltaTime;
            if (megaModeTimer <= 0f)
            {
                ExitMegaMode();
            }
            // While mega mode lasts the gun grows toward 1.5 times its size and the muzzle flash
            // moves 1.75 times further out. The sign comes from the current muzzleOffsetX, which
            // Flip keeps in line with facing.
            targetScale = originalScale * 1.5f;
            muzzleOffsetX = originalMuzzleOffsetXAbs * 1.75f * Mathf.Sign(muzzleOffsetX);
        }
        else
        {
            targetScale = originalScale;
            muzzleOffsetX = originalMuzzleOffsetXAbs * Mathf.Sign(muzzleOffsetX);
        }

        // Eases the scale toward the target at rate 10 per second instead of jumping.
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.deltaTime * 10f);

        if (isMegaCooldown)
        {
            megaCooldownTimer -= Time.deltaTime;
            // Overheat ends once the timer runs out, and readyPlayed limits the ready sound to one
            // play per overheat.
            if (megaCooldownTimer <= 0f && !readyPlayed)
            {
                isMegaCooldown = false;
                readyPlayed = true;
                if (ready != null)
                {
                    ready.PlaySoundOneShot(0.08f, false);
                }
            }
        }

        base.Update();
    }

    private void Initalize()
    {
        sprite = GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            originalColor = sprite.color;
        }
        originalScale = transform.localScale;
        targetScale = originalScale;
        originalShootCooldown = shootCooldown;
        originalRecoilForce = recoilForce;
        originalPlayerRecoil = playerRecoilForce;
        originalShake = shakeIntensity;
        originalMuzzleOffsetXAbs = Mathf.Abs(muzzleOffsetX);
    }
    public override void GetInput()
    {
        base.GetInput();

        if (isMegaCooldown)
        {
            // No shots during overheat, even though the cooldown keeps counting down.
            hasShotCheck = false;
        }
    }

    /// <summary>
    /// Raw trigger state, without the cooldown or the dead-tuna check that GetInput uses, so heat
    /// builds from holding the trigger, not from shots that actually fire.
    /// </summary>
    private bool IsShootHeld()
    {
        if (!tunaWield && player != null)
        {
            return player.input.GunMap.shootCheck.ReadValue<float>() > 0.5f;
        }

        if (tunaWield && tuna != null)
        {
            return tuna.ShouldShoot();
        }

        return false;
    }

    private void EnterMegaMode()
    {
        isMegaMode = true;
        megaModeTimer = 2f;
        continuousFireTime = 0f;
        // Halving the cooldown doubles the fire rate. Player knockback drops to 35% while gun
        // recoil and shake triple.
        shootCooldown = originalShootCooldown * 0.5f;
        recoilForce = originalRecoilForce * 3f;
        playerRecoilForce = originalPlayerRecoil * 0.35f;
        shakeIntensity = originalShake * 3f;

        if (sprite != null)
        {
            sprite.color = Color.red;
        }
    }
    private void ExitMegaMode()
    {
        isMegaMode = false;
        isMegaCooldown = true;
        readyPlayed = false;
        megaCooldownTimer = 2f;

        shootCooldown = originalShootCooldown;
        recoilForce = originalRecoilForce;
        playerRecoilForce = originalPlayerRecoil;
        shakeIntensity = originalShake;
        overheat.PlaySoundOneShot(0.15f, false);

        if (sprite != null)
        {
            sprite.color = originalColor;
        }
    }
    /// <summary>
    /// Destroys the gun when its owner is gone; the destroy takes effect at frame end, and the
    /// position branches below skip the missing owner. While recoilOffset.x is non-zero the gun is
    /// moved by a random offset of radius 0.2 (0.4 in mega mode) and smoke plays. Once recoil is
    /// exactly zero the gun sits on its offset and smoke stops. The base walk bob is not used.
    /// </summary>
    public override void Follow()
    {
        if (player == null && !tunaWield)
        {
            Destroy(gameObject);
        }
        if(tuna == null && tunaWield)
        {
            Destroy(gameObject);
        }

        float smokeBehaviorRate = isMegaMode ? 0.4f : 0.2f;

        if (!tunaWield && player != null)
        {
            if (recoilOffset.x != 0)
            {
                Vector3 smokeRandomBehavior = Random.insideUnitSphere * smokeBehaviorRate;
                transform.position = player.transform.position + new Vector3(offsetX, offsetY) + smokeRandomBehavior;
                if (!smoke.isPlaying)
                {
                    smoke.Play();
                }
            }
            else
            {
                transform.position = player.transform.position + new Vector3(offsetX, offsetY);
                smoke.Stop();
            }
        }
        else if (tunaWield && tuna != null)
        {
            if (recoilOffset.x != 0)
            {
                Vector3 smokeRandomBehavior = Random.insideUnitSphere * smokeBehaviorRate;
                transform.position = tuna.transform.position + new Vector3(offsetX, offsetY) + smokeRandomBehavior;
                if (!smoke.isPlaying)
                {
                    smoke.Play();
                }
            }
            else
            {
                transform.position = tuna.transform.position + new Vector3(offsetX, offsetY);
                smoke.Stop();
            }
        }
    }
    /// <summary>
    /// Handles firing sound by enabling one of two sound components each frame instead of playing a
    /// clip per shot. During overheat both are switched off and nothing fires.
    /// </summary>
    public override void Shoot()
    {
        if (isMegaCooldown)
        {
            if (shoot != null)
            {
                shoot.sound.enabled = false;
            }
            if (shootmega != null)
            {
                shootmega.sound.enabled = false;
            }
            return;
        }

        bool megaShootHeld = IsShootHeld();
        // Below 0.5 of recoil the sound follows the trigger. While recoil is larger the sound
        // stays on, so it trails off with the recoil after release.
        bool playShootSound = Mathf.Abs(recoilOffset.x) < 0.5f ? megaShootHeld : true;

        if (isMegaMode)
        {
            if (shoot != null)
            {
                shoot.sound.enabled = false;
            }
            if (shootmega != null)
            {
                shootmega.sound.enabled = playShootSound;
            }
        }
        else
        {
            if (shoot != null)
            {
                shoot.sound.enabled = playShootSound;
            }
            if (shootmega != null)
            {
                shootmega.sound.enabled = false;
            }
        }

        // The spawning below matches the base Shoot but plays no per-shot sound.
        if (!hasShotCheck) return;

        GameObject tempObjects = GameObject.Find("TemporaryObjects");
        if (tempObjects == null || bulletPos == null)
        {
            return;
        }

        Vector3 casePos = new Vector3(transform.position.x, transform.position.y - offsetY);
        Vector3 flashPos = new Vector3(transform.position.x + muzzleOffsetX, transform.position.y - offsetY / 1.5f);

        for (int i = 0; i < bulletsPerShot; i++)
        {
            Vector3 baseEuler = transform.eulerAngles;
            float randomZ = Random.Range(baseEuler.z - 4f, baseEuler.z + 4f);
            Quaternion bulletRotation = Quaternion.Euler(baseEuler.x, baseEuler.y, randomZ);
            Instantiate(bulletType, bulletPos.position, bulletRotation, tempObjects.transform);
        }
        Instantiate(bulletCase, casePos, Quaternion.identity, tempObjects.transform);
        Instantiate(muzzleFlash, flashPos, transform.rotation, tempObjects.transform).transform.localScale = Vector3.one * muzzleSize;


        GameController game = FindFirstObjectByType<GameController>();
        if (game != null)
        {
            game.Rumble(0.005f, 0.01f, 0.035f);
        }

    }
}
