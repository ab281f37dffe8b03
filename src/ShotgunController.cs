/*
 * Drives a shotgun that spawns a spread of bullets per shot and spins its rigidbody while the
 * inherited shootCooldownCount is in a middle range. Base Update runs first each frame, then the
 * swing sound is muted or unmuted to follow the pause state. FixedUpdate reads shootCooldownCount
 * to choose between spinning the gun and settling it back upright. The shotgunReady flag links
 * these two phases, so the ready sound plays once, on the step the spinning ends.
 */
using UnityEngine;

public class ShotgunController : GunController {
    [Header("References")]
    public Rigidbody2D rb;

    [Header("Sound References")]
    public SoundEffects ready;
    public SoundEffects swing;

    [Header("Checks")]
    private bool shotgunReady = true;

    protected override void Start() {
        base.Start();
    }

    protected override void Update() {
        base.Update();
        MuteSwing();
    }

    private void FixedUpdate() {
        ReloadAnim();
    }

    private void MuteSwing() {
        if (PauseMenuController.gamePaused) {
            swing.sound.mute = true;
            return;
        }
        if (!PauseMenuController.gamePaused) {
            swing.sound.mute = false;
        }
    }

    private void ReloadAnim() {
        // Spin only while shootCooldownCount is strictly between 0.5 and 1.5; outside that window
        // the gun eases back upright.
        if (shootCooldownCount > 0.5f && shootCooldownCount < 1.5f) {
            rb.AddTorque(80f);
            // Capping angular velocity at ±3500 stops the torque added every physics step from
            // building up without limit, and zero damping lets the spin run freely.
            rb.angularVelocity = Mathf.Clamp(rb.angularVelocity, -3500f, 3500f);
            rb.angularDamping = 0f;
            shotgunReady = false;
            swing.sound.enabled = true;

            // Random walk of the swing pitch: each physics step moves it up or down by 0.1 and
            // then clamps it, so from 1.0 it can reach 1.1 in one step and always stays within
            // 0.9–1.1.
            int dir = Random.Range(0, 2);
            if (dir == 0) {
                swing.sound.pitch += 0.1f;
            } else if (dir == 1) {
                swing.sound.pitch -= 0.1f;
            }
            swing.sound.pitch = Mathf.Clamp(swing.sound.pitch, 0.9f, 1.1f);
        } else {
            rb.AddTorque(0);
            swing.sound.enabled = false;
            // Eases the z angle toward 0 while keeping x and y; the high damping kills leftover
            // spin so the lerp can settle it.
            transform.rotation = Quaternion.Lerp(transform.rotation,
                Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, 0f),
                15f * Time.deltaTime);
            rb.angularDamping = 50f;
            // Plays the ready sound once on the first step after the spin window, then re-arms for
            // the next spin.
            if (!shotgunReady) {
                float pitch = Random.Range(0.7f, 0.8f);
                ready.PlaySoundPitch(0.2f, pitch);
                shotgunReady = true;
            }
        }
    }

    public override void Shoot() {
        GameObject TemporaryObjects = GameObject.Find("TemporaryObjects");

        Vector3 casePos = new Vector3(transform.position.x, transform.position.y - offsetY);
        Vector3 muzzlePos = new Vector3(transform.position.x + muzzleOffsetX, transform.position.y - offsetY / 1.5f);

        GameController gameLogic = FindFirstObjectByType<GameController>();
        if (hasShotCheck && TemporaryObjects != null) {
            if (bulletPos != null) {
                for (int i = 0; i < bulletsPerShot; i++) {
                    Vector3 baseRot = transform.eulerAngles;
                    // Each bullet gets its own z angle within 4 degrees of the gun's, so with the
                    // gun at 30 degrees the bullets fly between 26 and 34.
                    float zspreadrot = Random.Range(baseRot.z - 4f, baseRot.z + 4f);
                    Quaternion spreadRot = Quaternion.Euler(baseRot.x, baseRot.y, zspreadrot);
                    Instantiate(bulletType, bulletPos.position, spreadRot, TemporaryObjects.transform);
                }
                Instantiate(bulletCase, casePos, Quaternion.identity, TemporaryObjects.transform);
                Instantiate(muzzleFlash, muzzlePos, transform.rotation, TemporaryObjects.transform)
                    .transform.localScale = Vector3.one * muzzleSize;
            }
            // Sound and rumble play for every registered shot, even when no bullet spawn point is
            // set and nothing spawned.
            shoot.PlaySoundOneShot(shootVolume, true);
            gameLogic.Rumble(0.07f, 0.1f, 0.05f);
        }
    }
}
