/*
 * Keeps a gun attached to a ShrimpiteController and turns an outside shoot request into a shot
 * signal that lasts one frame. The overridden GunController hooks check the request against a
 * cooldown, mirror the gun and its offsets to the shrimp's horizontal velocity, push it back as
 * recoil after a shot, and destroy the gun once the shrimp is gone.
 */
using UnityEngine;

public class ShrimpiteGunController : GunController
{
    [Header("References")]
    public ShrimpiteController shrimp;
    public Rigidbody2D rb;
    
    /// <summary>
    /// Set from outside. It stays true through the cooldown and is cleared only when a shot fires,
    /// so a request made early fires as soon as the cooldown runs out.
    /// </summary>
    public bool shootRequest;

    [Header("Checks")]
    bool lastFacingRight = true;

    public override void Init()
    {
        if (shrimp == null)
        {
            shrimp = GetComponentInParent<ShrimpiteController>();
        }
        if (shrimp != null)
        {
            transform.position = shrimp.transform.position + new Vector3(offsetX, offsetY);
        }
    }

    public override void GetInput()
    {
        // Counts down at twice real time, so a shootCooldown of 1 allows one shot every 0.5
        // seconds.
        shootCooldownCount -= 2f * Time.deltaTime;
        if (shootRequest && shootCooldownCount < 0 && shrimp != null && shrimp.deathCheck == false)
        {
            // hasShotCheck is true only on the frame the shot fires, and every other frame clears
            // it.
            hasShotCheck = true;
            shootCooldownCount = shootCooldown;
            shootRequest = false;
        }
        else
        {
            hasShotCheck = false;
        }
        // Recoil pushes against the facing: -1 when facing right and 1 when facing left.
        recoilDir = lastFacingRight ? -1 : 1;
    }

    public override void Follow()
    {
        if (shrimp != null)
        {
            transform.position = shrimp.transform.position + new Vector3(offsetX, offsetY);
        }
    }

    public override void Flip()
    {
        if (shrimp == null || shrimp.rb == null)
        {
            return;
        }

        // Speeds of 0.1 or less leave the facing as it was, so small drift doesn't flip the gun.
        if (Mathf.Abs(shrimp.rb.linearVelocity.x) > 0.1f)
        {
            lastFacingRight = shrimp.rb.linearVelocity.x > 0;
        }

        // Rebuilding the offsets from absolute values keeps their signs correct however often Flip
        // runs, instead of toggling them on each call.
        float absOffset = Mathf.Abs(offsetX);
        float absMuzzleOffset = Mathf.Abs(muzzleOffsetX);
        if (!lastFacingRight)
        {
            transform.rotation = Quaternion.Euler(0, 180, transform.eulerAngles.z);
            offsetX = -absOffset;
            muzzleOffsetX = -absMuzzleOffset;
        }
        else
        {
            transform.rotation = Quaternion.Euler(0, 0, transform.eulerAngles.z);
            offsetX = absOffset;
            muzzleOffsetX = absMuzzleOffset;
        }
    }

    public override void Recoil()
    {
        GameController gc = FindFirstObjectByType<GameController>();
        // Recoil movement pauses during hit-stop and while time is frozen.
        if (gc != null && !gc.hitStopWaitCheck && Time.timeScale != 0)
        {
            if (hasShotCheck)
            {
                recoilOffset.x = Mathf.Lerp(recoilOffset.x, (recoilDir * recoilForce), recoilSpeed * Time.fixedDeltaTime);
                if (impulse != null)
                {
                    impulse.GenerateImpulseWithForce(shakeIntensity);
                }
            }
            else
            {
                // With no shot this frame, the offset eases back toward zero.
                recoilOffset.x = Mathf.Lerp(recoilOffset.x, 0, recoilSpeed * Time.deltaTime);
            }
            transform.position += recoilOffset * Time.fixedDeltaTime;
        }
        if (impulse != null)
        {
            impulse.DefaultVelocity = new Vector2(recoilDir / 2, 0);
        }
    }

    public override void DeathCheck()
    {
        if (shrimp == null)
        {
            // A destroyed shrimp compares equal to null in Unity, so the gun is removed along with
            // it.
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        // Starting at half the cooldown brings the first shot after enabling sooner. With the
        // doubled decay, a shootCooldown of 2 gives a count of 1 and a first shot after 0.5
        // seconds.
        shootCooldownCount = shootCooldown / 2;
        if (shrimp != null)
        {
            transform.position = shrimp.transform.position + new Vector3(offsetX, offsetY);
        }
    }
}
