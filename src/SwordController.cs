/*
 * Runs a melee sword that swings on the shoot input and spins around the player during a double
 * jump. A swing opens a 0.133-second window in which trigger contacts with Enemy or Boss layer
 * objects deal swordDamage once per object, tracked through enemiesHitThisAttack. When the player
 * double-jumps with no swing in progress, Spin frees rotation and damages everything within 4
 * units every 0.1 seconds. spinCancelled ties the two together: a swing sets it and blocks the
 * spin, and only leaving the double jump clears it. Follow, Flip and the empty Shoot and Recoil
 * overrides replace the inherited gun behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwordController : GunController {
    [Header("References")]
    public Animator anim;
    public AfterImageController afterImage;

    [Header("Sound References")]
    public SoundEffects swordhit;
    public SoundEffects ready;
    public SoundEffects swordspin;

    [Header("Particle References")]
    public GameObject bloodPar;
    public GameObject bloodScreen;
    public GameObject swoon;

    /// <summary>
    /// isAttacking is true for one swing; it gates trigger damage, blocks a new swing and makes
    /// Spin return early.
    /// </summary>
    [Header("Attack")]
    private bool isAttacking;
    private float attackTimer;

    // Throttles how often the spin deals damage.
    private float spinDamageTimer;

    // Set the moment the sword starts attacking, which blocks the spin.
    // Cleared once the player leaves the double jump.
    private bool spinCancelled;
    /// <summary>
    /// Instance IDs of objects already damaged by the current swing; cleared when a swing starts,
    /// so each target takes swordDamage at most once per swing even though stay events repeat every
    /// physics step.
    /// </summary>
    private HashSet<int> enemiesHitThisAttack = new HashSet<int>();

    [Header("Damage")]
    public float swordDamage;

    protected override void Start() {
        base.Start();
    }

    protected override void Update() {
        base.Update();
        // Shoot is empty, so after the base update this frame only the spin handling adds work.
        Shoot();
        Spin();
    }

    private void OnTriggerEnter2D(Collider2D collision) {
        // Contacts outside a swing do nothing; spin damage comes from the overlap query in Spin
        // instead.
        if (!isAttacking) {
            return;
        }

        GameObject target = collision.gameObject;

        int targetID = target.GetInstanceID();
        if (enemiesHitThisAttack.Contains(targetID))
        {
            return;
        }

        // Objects on any other layer are ignored and never added to the hit set.
        if (target.layer == LayerMask.NameToLayer("Enemy") || target.layer == LayerMask.NameToLayer("Boss")) {
            TryDamage(target);
            GameController gameLogic = FindFirstObjectByType<GameController>();
            gameLogic.Rumble(0.09f, 0.15f, 0.15f);

            impulse.GenerateImpulse(1f);

            GameObject TemporaryObjects = GameObject.Find("TemporaryObjects");
            GameObject bloodParInstance = Instantiate(bloodPar, target.transform.position, transform.rotation, TemporaryObjects.transform);
            bloodParInstance.transform.localScale = new Vector3(1, 1, 1) * 2.5f;

            Instantiate(bloodScreen, target.transform.position, transform.rotation, TemporaryObjects.transform);

            GameObject swoonObj = Instantiate(swoon, target.transform.position, transform.rotation, TemporaryObjects.transform);
            Vector3 swoonScale = new Vector3(3.5f, 1.5f, 1f);
            swoonObj.transform.localScale = swoonScale;

            swordhit.PlaySound(0.2f, true);

            // Recording the ID after the hit means every later enter or stay event for this object
            // during the same swing returns early above.
            enemiesHitThisAttack.Add(targetID);
        }
    }

    // A target already inside the trigger when a swing starts sends no new enter, so it is hit
    // while it stays.
    private void OnTriggerStay2D(Collider2D collision) {
        OnTriggerEnter2D(collision);
    }

    /// <summary>
    /// Returns the sword to its resting state: spin audio off, ready sound, unit scale, and a snap
    /// beside the player so it doesn't drift in from an old position.
    /// </summary>
    public override void Init() {
        base.Init();
        swordspin.sound.enabled = false;
        ready.PlaySound(0.2f, false);
        transform.localScale = Vector3.one;
        if (player != null) {
            Vector3 playerPos = player.transform.position;
            Vector2 pos = new Vector2(playerPos.x + offsetX, playerPos.y + offsetY);
            transform.position = pos;
        }
    }
    public override void GetInput() {
        if (player != null) {
            shootCooldownCount -= Time.deltaTime;

            // A swing starts only on the press frame, with the cooldown spent and no swing
            // running, so holding the button doesn't repeat it.
            if (player.input.GunMap.shootCheck.WasPressedThisFrame() && shootCooldownCount <= 0f && !isAttacking) {
                hasShotCheck = true;
                isAttacking = true;
                // Setting spinCancelled here means a swing during a double jump ends the spin for
                // the rest of that jump.
                spinCancelled = true;
                enemiesHitThisAttack.Clear();
                // Swing length in seconds, counted down below even if the player is missing.
                attackTimer = 0.133f;
                anim.Play("swordAttack", -1, 0);
                swordspin.sound.enabled = false;
                transform.rotation = Quaternion.Euler(0, 0, 0);
                transform.position = new Vector2(player.transform.position.x + offsetX, player.transform.position.y + offsetY);
                // Rotation is frozen for the swing; Spin unfreezes it when a spin starts.
                GetComponent<Rigidbody2D>().freezeRotation = true;
                impulse.GenerateImpulse(0.05f);
                shoot.PlaySound(0.2f, true);
                GameController gameLogic = FindFirstObjectByType<GameController>();
                gameLogic.Rumble(0.05f, 0.1f, 0.08f);
                shootCooldownCount = shootCooldown;

            } else if (!isAttacking) {
                hasShotCheck = false;
                if (player.currentState != PlayerController.state.djump) {
                    transform.localScale = Vector3.one;
                    // Restarting idle only when it isn't already playing keeps the clip from
                    // resetting every frame.
                    if (!anim.GetCurrentAnimatorStateInfo(0).IsName("swordIdle")) {
                        anim.Play("swordIdle");
                        transform.rotation = Quaternion.Euler(0, 0, 0);
                    }
                }
            }

            // After Flip, offsetX is positive when facing right, so recoilDir is -1 then and +1
            // when facing left.
            recoilDir = Mathf.Sign(-offsetX);
        }

        // Ends the swing once 0.133 seconds of frame time have passed, about 8 frames at 60 fps,
        // returning to idle and upright.
        if (isAttacking) {
            attackTimer -= Time.deltaTime;
            if (attackTimer <= 0) {
                isAttacking = false;
                anim.Play("swordIdle");
                transform.rotation = Quaternion.Euler(0, 0, 0);
            }
        }
    }

    /// <summary>
    /// Damages through the first component found, checked in the order EnemyController,
    /// TrashBossSegmentController, BossController; an object with none of them takes no damage, but
    /// the caller still plays the hit effects.
    /// </summary>
    private void TryDamage(GameObject target) {
        if (target == null) {
            return;
        }

        EnemyController enemy = target.GetComponent<EnemyController>();
        if (enemy != null) {
            enemy.TakeDamage(swordDamage);
            return;
        }

        TrashBossSegmentController segment = target.GetComponent<TrashBossSegmentController>();
        if (segment != null) {
            segment.TakeDamage(swordDamage);
            return;
        }

        BossController boss = target.GetComponent<BossController>();
        if (boss != null) {
            boss.TakeDamage(swordDamage);
            return;
        }
    }

    /// <summary>
    /// Snaps beside the player during a swing, and otherwise moves a fraction Time.deltaTime *
    /// followSpeed of the gap each frame. During an active spin, a double jump with spinCancelled
    /// false, no branch runs and Spin moves the sword.
    /// </summary>
    public override void Follow() {
        if (player != null) {
            if (isAttacking) {
                Vector2 pos = new Vector2(player.transform.position.x + offsetX, player.transform.position.y + offsetY);
                transform.position = pos;
            } else if (player.currentState != PlayerController.state.djump) {
                Vector3 playerPos = player.transform.position;
                Vector2 pos = new Vector2(playerPos.x + offsetX, playerPos.y + offsetY);
                Vector3 lerpTarget = Vector3.Lerp(transform.position, pos, Time.deltaTime * followSpeed);
                transform.position = lerpTarget;
            } else if (player.currentState == PlayerController.state.djump && spinCancelled) {
                Vector3 playerPos = player.transform.position;
                Vector2 pos = new Vector2(playerPos.x + offsetX, playerPos.y + offsetY);
                Vector3 lerpTarget = Vector3.Lerp(transform.position, pos, Time.deltaTime * followSpeed);
                transform.position = lerpTarget;
            }
        }
    }

    /// <summary>
    /// The early return keeps spin state intact mid-swing; the else branch runs whenever the player
    /// is missing or isn't double-jumping.
    /// </summary>
    private void Spin() {
        if (isAttacking) {
            return;
        }

        if (player != null && player.currentState == PlayerController.state.djump) {
            if (!spinCancelled) {
                anim.Play("swordSpin");
                GetComponent<Rigidbody2D>().freezeRotation = false;

                Vector3 playerPos = player.transform.position;
                // Eases toward the player's own position with no offset, so the spinning sword
                // centres on the player.
                Vector3 lerpTarget = Vector3.Lerp(transform.position, playerPos, Time.deltaTime * followSpeed);
                transform.position = lerpTarget;
                swordspin.sound.enabled = true;
                afterImage.CreateAfterImages();

                // Damage ticks at most every 0.1 seconds: the timer counts down each frame and is
                // refilled on reaching zero. It is reset to zero outside the double jump, so the
                // first spin frame hits at once.
                spinDamageTimer -= Time.deltaTime;
                if (spinDamageTimer <= 0f) {
                    spinDamageTimer = 0.1f;

                    float spinHitboxRadius = 4f;
                    // Bit mask with one bit per layer index, so the overlap query returns only
                    // colliders on the Enemy or Boss layers.
                    int spinTargetLayerMask = (1 << LayerMask.NameToLayer("Enemy")) | (1 << LayerMask.NameToLayer("Boss"));

                    Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, spinHitboxRadius, spinTargetLayerMask);

                    // Every collider found gets rumble, shake, blood, swoon and sound, even when
                    // none of the three damage components is on it. An object with several
                    // colliders in range is handled once per collider.
                    foreach (Collider2D collider in hitColliders)
                    {
                        GameObject target = collider.gameObject;

                        EnemyController enemy = target.GetComponent<EnemyController>();
                        if (enemy != null) {
                            enemy.TakeDamage(0.1f);
                            // A damaging spin hit sets the player's iFrameTimeCount to 0.8.
                            player.iFrameTimeCount = 0.8f;
                        }
                        else {
                            TrashBossSegmentController segment = target.GetComponent<TrashBossSegmentController>();
                            if (segment != null) {
                                segment.TakeDamage(0.1f);
                                player.iFrameTimeCount = 0.8f;
                            }
                            else {
                                BossController boss = target.GetComponent<BossController>();
                                if (boss != null) {
                                    boss.TakeDamage(0.1f);
                                    player.iFrameTimeCount = 0.8f;
                                }
                            }
                        }

                        GameController gameLogic = FindFirstObjectByType<GameController>();
                        gameLogic.Rumble(0.05f, 0.1f, 0.08f);

                        impulse.GenerateImpulse(0.8f);

                        GameObject TemporaryObjects = GameObject.Find("TemporaryObjects");

                        GameObject bloodParInstance = Instantiate(bloodPar, target.transform.position, transform.rotation, TemporaryObjects.transform);
                        bloodParInstance.transform.localScale = new Vector3(1, 1, 1) * 1.5f;

                        Instantiate(bloodScreen, target.transform.position, transform.rotation, TemporaryObjects.transform);

                        GameObject swoonObj = Instantiate(swoon, target.transform.position, transform.rotation, TemporaryObjects.transform);
                        Vector3 swoonScale = new Vector3(3.5f, 1.5f, 1f);
                        swoonObj.transform.localScale = swoonScale;

                        swordhit.PlaySound(0.15f, true);
                    }
                }
            }
        } else {
            // Leaving the double jump resets the damage timer, silences the spin and clears
            // spinCancelled, so the next double jump can spin again.
            spinDamageTimer = 0f;
            swordspin.sound.enabled = false;
            spinCancelled = false;
        }
    }

    /// <summary>
    /// Swings start from GetInput instead, and these empty overrides give shooting and recoil no
    /// effect for the sword.
    /// </summary>
    public override void Shoot() {
    }
    public override void Recoil() {
    }

    public override void Flip() {
        // Always check if the player is available
        if (!tunaWield && player == null) {
            return;
        }
        // Always check if the player is available
        if (tunaWield && tuna == null) {
            return;
        }
        // tunaWield selects whose facing the sword follows.
        bool isFacingRight = tunaWield ? tuna.isFacingRight : player.isFacingRight;
        // Taking absolute values first lets each call rewrite the sign from the facing without
        // toggling back and forth, so offsetX 1.2 becomes -1.2 facing left and stays 1.2 facing
        // right.
        float baseOffsetX = Mathf.Abs(offsetX);
        float baseMuzzleOffsetX = Mathf.Abs(muzzleOffsetX);
        // When facing left
        if (!isFacingRight) {
            // Turning 180 degrees about y mirrors the sword while keeping its current z angle.
            setRotation = Quaternion.Euler(0, 180, transform.eulerAngles.z);
            offsetX = -baseOffsetX;
            GetComponent<SpriteRenderer>().flipX = true;
            muzzleOffsetX = -baseMuzzleOffsetX;
        }
        // When facing right
        else {
            setRotation = Quaternion.Euler(0, 0, transform.eulerAngles.z);
            offsetX = baseOffsetX;
            GetComponent<SpriteRenderer>().flipX = false;
            muzzleOffsetX = baseMuzzleOffsetX;
        }
        transform.rotation = setRotation;
    }

    /// <summary>
    /// Same setup as Init except the spin sound is left as it is, so a re-enabled sword also starts
    /// beside the player.
    /// </summary>
    private void OnEnable() {
        ready.PlaySound(0.2f, false);
        transform.localScale = Vector3.one;
        if (player != null) {
            Vector3 playerPos = player.transform.position;
            Vector2 pos = new Vector2(playerPos.x + offsetX, playerPos.y + offsetY);
            transform.position = pos;
        }
    }
}
