/*
 * Turns a gun into one of a pair of floating hands that circle the owner in opposite directions
 * and take turns firing by writing each other's cooldown. A right hand given a big bullet prefab
 * can also charge a big shot. Holding the trigger past a windup starts a charge that mutes normal
 * fire, tints the sprite and grows the shake, and a full charge fires BigShot on the next Shoot.
 * Each shot also kicks a spring that wobbles the hand's Z rotation, which Recoil settles after the
 * base recoil.
 */
using UnityEngine;

public class HandGunController : GunController
{
    [Header("References")]
    public HandGunController otherHand;
    public SpriteRenderer sprite;

    [Header("Hand")]
    public bool isRightHand;

    [Header("Big Shot")]
    public GameObject bigBulletType;
    public float bigShotChargeTime = 3f;
    public float bigShotWindupTime = 3.5f;
    private float bigShotChargeCount;
    private float shootHeldCount;
    private bool isCharging;

    [Header("Rotation")]
    private float rotVel;
    private float currentRot;

    public override void Init()
    {
        base.Init();

        // Staggers the two hands' first shots: the right waits one cooldown and the left two, so
        // the right fires first.
        shootCooldownCount = isRightHand ? shootCooldown : shootCooldown * 2f;
    }

    public override void GetInput()
    {
        // Counts down at real time, not at the doubled base rate.
        shootCooldownCount -= Time.deltaTime;

        bool shootHeld = false;

        if (!tunaWield && player != null)
        {
            shootHeld = player.input.GunMap.shootCheck.ReadValue<float>() > 0.5f;
            hasShotCheck = shootHeld && shootCooldownCount < 0;
            recoilDir = Mathf.Sign(-offsetX);
        }
        else if (tunaWield && tuna != null)
        {
            shootHeld = tuna.ShouldShoot() && !tuna.deathCheck;
            hasShotCheck = shootHeld && shootCooldownCount < 0;
            recoilDir = tuna.isFacingRight ? -1f : 1f;
        }

        // Held time is tracked only on a right hand with a big bullet prefab. Releasing the
        // trigger clears the windup, the charge and the tint.
        if (isRightHand && bigBulletType != null)
        {
            if (shootHeld)
            {
                shootHeldCount += Time.deltaTime;
            }
            else
            {
                shootHeldCount = 0f;
                bigShotChargeCount = 0f;
                isCharging = false;
            }

            // With the defaults, 3.5 s of held normal fire is followed by 3 s of silent charging,
            // so the big shot lands about 6.5 s after the trigger is first held. Once the charge
            // is full, Shoot fires the big shot first and returns, so no normal shot goes out with
            // it.
            if (shootHeld && shootHeldCount >= bigShotWindupTime)
            {
                bigShotChargeCount += Time.deltaTime;
                isCharging = bigShotChargeCount < bigShotChargeTime;
                if (isCharging) 
                {
                    hasShotCheck = false;
                }
            }

            if (sprite != null)
            {
                // Progress runs from 0 to 1 over the charge, fading from white to a light red.
                // Outside charging the sprite is set to white every frame.
                float chargeProgress = bigShotChargeCount / bigShotChargeTime;
                sprite.color = isCharging
                    ? Color.Lerp(Color.white, new Color(1f, 0.5f, 0.5f), chargeProgress)
                    : Color.white;
            }
        }
    }

    /// <summary>
    /// Places the hand on a circle of radius 0.8 around the owner offset, turning at 1.8π rad/s,
    /// about one lap per 1.1 s. The right hand turns clockwise and the left counterclockwise, and
    /// slow Perlin drift of up to 0.3 per axis is added. The base walk bob is not used here.
    /// </summary>
    public override void Follow()
    {
        Vector3 targetPos;
        if (!tunaWield && player != null)
        {
            targetPos = player.transform.position + new Vector3(offsetX, offsetY);
        }
        else if (tunaWield && tuna != null)
        {
            targetPos = tuna.transform.position + new Vector3(offsetX, offsetY);
        }
        else return;

        float sign = isRightHand ? -1f : 1f;
        float circularFreq = 0.6f * Mathf.PI;
        float phase = sign * Time.time * circularFreq * 3f;
        float lissOffsetX = Mathf.Cos(phase) * 0.8f;
        float lissOffsetY = Mathf.Sin(phase) * 0.8f;

        float noiseFreq = 0.4f;
        float noiseAmp = 0.3f;
        float noiseX = (Mathf.PerlinNoise(Time.time * noiseFreq, 0f) - 0.5f) * 2f * noiseAmp;
        float noiseY = (Mathf.PerlinNoise(0f, Time.time * noiseFreq) - 0.5f) * 2f * noiseAmp;

        float shakePower = bigShotChargeCount / bigShotChargeTime;
        // The shake radius grows from 0.1 to 1 while charging, is 0.5 in a firing frame and is 0
        // otherwise. A fresh random offset each frame makes the hand jitter.
        float shakeRange = isCharging ? Mathf.Lerp(0.1f, 1f, shakePower) : hasShotCheck ? 0.5f : 0f;

        Vector3 shake = Random.insideUnitSphere * shakeRange;

        transform.position = targetPos - new Vector3(lissOffsetX + noiseX, lissOffsetY + noiseY) + shake;
    }

    public override void Shoot()
    {
        // A full charge takes priority over a normal shot. The big shot fires, all charge state
        // resets so another full windup is needed, and this hand waits two cooldowns.
        if (isRightHand && bigShotChargeCount >= bigShotChargeTime)
        {
            BigShot();
            bigShotChargeCount = 0f;
            shootHeldCount = 0f;
            isCharging = false;

            shootCooldownCount = shootCooldown * 2f;

            if (sprite != null) sprite.color = Color.white;
            return;
        }

        if (!hasShotCheck) return;

        // Turn-taking example: with shootCooldown 0.2 this hand waits 0.4 s and the other hand 0.2
        // s, so the hands fire in turn every 0.2 s while the trigger is held.
        shootCooldownCount = shootCooldown * 2f;

        if (otherHand != null)
            otherHand.shootCooldownCount = shootCooldown;

        // Kicks the rotation spring that Recoil settles.
        rotVel += 2000f;
        base.Shoot();
    }

    /// <summary>
    /// Fires a single big bullet straight along the gun's rotation, with no spread and no casing.
    /// It adds a doubled flash, six times the camera shake, a stronger rumble and twice the normal
    /// rotation kick.
    /// </summary>
    private void BigShot()
    {
        GameObject tempObjects = GameObject.Find("TemporaryObjects");
        if (tempObjects == null || bulletPos == null) return;

        Vector3 flashPos = new Vector3(transform.position.x + muzzleOffsetX, transform.position.y - offsetY / 1.5f);

        Instantiate(bigBulletType, bulletPos.position, transform.rotation, tempObjects.transform);
        Instantiate(muzzleFlash, flashPos, transform.rotation, tempObjects.transform).transform.localScale = Vector3.one * muzzleSize * 2f;

        if (shoot != null) shoot.PlaySoundPitch(0.1f, 0.8f);

        impulse.GenerateImpulseWithForce(shakeIntensity * 6f);
        GameController game = FindFirstObjectByType<GameController>();
        if (game != null) game.Rumble(0.2f, 0.4f, 0.25f);

        rotVel += 4000f;
    }

    public override void Recoil()
    {
        base.Recoil();

        const float spring = 350f;
        const float damping = 0.85f;

        // Spring toward zero rotation: each frame the pull is proportional to the current angle,
        // then 15% of the velocity is removed, so a shot's kick swings the hand and then settles.
        // This replaces the Z angle that Flip kept, because Recoil runs after Flip in Update.
        rotVel += -currentRot * Time.deltaTime * spring;
        rotVel *= damping;
        currentRot += rotVel * Time.deltaTime;

        transform.rotation = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, currentRot);
    }
}
