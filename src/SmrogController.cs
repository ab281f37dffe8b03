/*
 * Runs a boss through an idle hover, three attacks (tail, smoke, minigun) and a death sequence.
 * Update calls every state routine each frame, and each routine acts only when currentState
 * matches it. StateTransitions moves between states. Every state counter drops by two per second,
 * and a state ends when its counter goes negative, which resets the counter and returns to idle.
 * An attack never repeats the previous one and avoids the one before that when it can. Death
 * starts from the inherited deathCheck flag, which this class never sets. Init starts two
 * coroutines: an opening laugh, and a delayed camera damping change with a white flash.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class SmrogController : BossController
{
    //Enums
    public enum state
    {
        idle,
        tail,
        smoke,
        minigun,
        die
    }
    [Header("References")]
    public Animator anim;
    CameraController cam;

    [Header("Sound References")]
    public SoundEffects laugh;
    public SoundEffects laugh2;
    public SoundEffects smoke;
    public SoundEffects shoot;
    public SoundEffects shock;
    public SoundEffects revup;
    public SoundEffects explosion;
    public SoundEffects fullLaugh;
    public SoundEffects overheat;

    [Header("Particle References")]
    public GameObject whiteScreen;

    [Header("States")]
    public state currentState;
    /// <summary>
    /// -1 means no attack has been chosen yet, which StateTransitions treats as the first pick.
    /// </summary>
    private int lastAttack = -1;
    private int secondLastAttack = -1;
    public bool isWave;

    [Header("Idle")]
    public float idleCooldown;
    private float idleCooldownCount;
    Vector3 startPos;

    [Header("Tail")]
    public GameObject tail;
    public float tailEndTime;
    private float tailEndCount;

    [Header("Smoke")]
    public ParticleSystem puff;
    public GameObject puffFollow;
    public float smokeEndTime;
    private float smokeEndCount;
    private bool smokePlayCheck;

    [Header("Minigun")]
    public bool miniGunStart;
    public CinemachineImpulseSource impulse2;
    public GameObject smrogBullet;
    public GameObject bulletPos;
    public GameObject bulletCase;
    public GameObject muzzlePar;
    public GameObject muzzlePos;
    public GameObject muzzleLight;
    public GameObject muzzleLightPos;
    public GameObject minigunWarning;
    public float shootCooldown;
    private float shootCooldownCount;
    public float recoilForce;
    public float recoilRecoverySpeed;
    /// <summary>
    /// Added to startPos while firing. Each shot pushes it away from the player, and MiniGun eases
    /// it back to zero every frame.
    /// </summary>
    private Vector3 recoilOffset;
    public float miniGunTime;
    private float miniGunCount;

    [Header("Death")]
    public GameObject smrogDead;
    public GameObject explosionPar;
    public bool shouldJitter;
    private float jitterIncrease;
    bool hasDiedCheck;
    float explosionTimer;

    [Header("Laugh")]
    bool laughCheck;
    bool hasPlayedLaugh;

    //Start Methods
    protected override void Start()
    {
        base.Start();
        Init();
    }

    protected override void Update()
    {
        // Order matters here. Tail runs before StateTransitions, so a tail counter that goes
        // negative returns to idle in the same frame. Animations runs after the transitions, so it
        // plays the newly chosen state's clip. Die runs last, so its position and rotation win
        // over the other routines.
        base.Update();
        Idle();
        Tail();
        StateTransitions();
        Animations();
        Smoke();
        MiniGun();
        Die();
    }

    void Init()
    {
        // The first attack waits twice the normal cooldown. With idleCooldown = 3, the counter
        // starts at 6 and falls by 2 per second, so the wait is 3 s.
        idleCooldownCount = idleCooldown * 2;
        startPos = transform.position;
        cam = FindFirstObjectByType<CameraController>();
        StartCoroutine(Laugh());
        StartCoroutine(ConfinerDampDelay());
        // The looping gunfire sound stays off until the minigun actually fires.
        shoot.sound.enabled = false;
    }

    //Constant States
    private void StateTransitions()
    {
        //Subtract
        if (currentState == state.idle)
        {
            // Dropping by two per second means a cooldown value of N lasts N/2 seconds.
            idleCooldownCount -= 2 * Time.deltaTime;
        }

        //Reset After Cooldown
        if (idleCooldownCount < 0 && currentState == state.idle && idleCooldownCount < 0 && currentState == state.idle)
        {
            sprite.flipX = false;

            laugh2.PlaySound(0.2f, true);
            int chosenAttack = -1;
            float randomChance = Random.value;
            // With no history yet, any of the three attacks can be chosen.
            if (lastAttack < 0)
            {
                chosenAttack = Random.Range(0, 3);
            }
            else if (randomChance < 0f)
            {
                chosenAttack = lastAttack;
            }
            else
            {
                // The previous attack is always excluded, and the one before it is excluded too.
                // For example, last = 0 and second-last = 2 leaves only 1. After the first attack,
                // second-last is still -1, so both other attacks stay possible.
                List<int> possibleAttacks = new List<int>();
                for (int attack = 0; attack < 3; attack++)
                {
                    if (attack != lastAttack)
                        possibleAttacks.Add(attack);
                }

                List<int> filteredAttacks = new List<int>();
                foreach (int attack in possibleAttacks)
                {
                    if (attack != secondLastAttack)
                        filteredAttacks.Add(attack);
                }

                List<int> finalAttacks = (filteredAttacks.Count > 0) ? filteredAttacks : possibleAttacks;
                chosenAttack = finalAttacks[Random.Range(0, finalAttacks.Count)];
            }

            // The history shifts before the new choice is stored, so the two most recent picks are
            // always known.
            secondLastAttack = lastAttack;
            lastAttack = chosenAttack;

            //Move To State
            if (chosenAttack == 0)
            {
                tailEndCount = tailEndTime;
                currentState = state.tail;
            }
            else if (chosenAttack == 1)
            {
                smokeEndCount = smokeEndTime;
                currentState = state.smoke;
            }
            else
            {
                miniGunCount = miniGunTime;
                currentState = state.minigun;
                revup.PlaySound(0.1f, false);
            }
        }

        //Tail End
        if (tailEndCount < 0)
        {
            // Idle resumes with the base cooldown plus or minus 0.2, so attack timing varies
            // slightly.
            idleCooldownCount = Random.Range(idleCooldown - 0.2f, idleCooldown + 0.2f);
            currentState = state.idle;
            tailEndCount = tailEndTime;

            laugh.PlaySound(0.2f, true);
        }

        //Smoke End
        if (smokeEndCount < 0)
        {
            // After smoke, the idle wait is shortened by 2 to 4. If that makes it negative, the
            // next attack is picked on the very next frame.
            idleCooldownCount = idleCooldown - Random.Range(2f, 4f);

            puff.Stop();
            smokePlayCheck = false;

            if (player != null)
            {
                //Parent
                GameObject par = GameObject.Find("TemporaryObjects");

                // Two times in three, one chasing puff spawns 33 units to the left. Otherwise one
                // spawns on each side. Each spawns 4 to 8 units below the boss.
                int rand = Random.Range(0, 3);
                //Spawn puff
                if (rand == 0 || rand == 1)
                {
                    Instantiate(puffFollow, new Vector2(transform.position.x - 33, transform.position.y - Random.Range(4f, 8f)), Quaternion.identity, par.transform);
                }
                if (rand == 2)
                {
                    Instantiate(puffFollow, new Vector2(transform.position.x + 33, transform.position.y - Random.Range(4f, 8f)), Quaternion.identity, par.transform);
                    Instantiate(puffFollow, new Vector2(transform.position.x - 33, transform.position.y - Random.Range(4f, 8f)), Quaternion.identity, par.transform);
                }
            }

            smokeEndCount = smokeEndTime;
            currentState = state.idle;

            laugh.PlaySound(0.2f, true);
        }

        //Minigun End
        if (miniGunCount < 0)
        {
            // MiniGun turned the boss toward the player, so its rotation is reset before the idle
            // hover resumes.
            transform.rotation = Quaternion.Euler(0, 0, 0);
            minigunWarning.SetActive(false);
            idleCooldownCount = Random.Range(idleCooldown - 0.2f, idleCooldown + 0.2f);
            currentState = state.idle;
            miniGunCount = miniGunTime;
            shoot.sound.enabled = false;
            laugh.PlaySound(0.2f, true);
            overheat.PlaySound(0.1f, false);
        }
    }

    public override void TakeDamage(float damageAmount)
    {
        base.TakeDamage(damageAmount);
    }

    void Animations()
    {
        switch (currentState)
        {
            case state.idle:
                // During the opening laugh window set by the Laugh coroutine, idle shows the laugh
                // clip instead of the idle clip.
                if (!laughCheck)
                {
                    anim.Play("Base Layer.smrogIdle");
                    break;
                }
                else if (laughCheck)
                {
                    anim.Play("Base Layer.smrogLaugh");
                    break;
                }
                break;
            case state.tail:
                anim.Play("Base Layer.smrogAngry2");
                break;
            case state.smoke:
                anim.Play("Base Layer.smrogAngry");
                break;
            case state.minigun:
                anim.Play("Base Layer.smrogMinigun");
                break;
            case state.die:
                anim.Play("Base Layer.smrogDie");
                break;
        }
    }

    void Idle()
    {
        if (currentState == state.idle)
        {
            //Slow Animation Cycle
            float timeScale = 0.6f;
            // Both angles are the same, so the cosine and sine trace a circle of radius 0.5, one
            // lap every 1/0.6 ≈ 1.67 s.
            float angleCos = Time.time * timeScale * Mathf.PI * 2;
            float angleSin = Time.time * timeScale * Mathf.PI * 2;

            //Circular Motion Offset
            float circularX = Mathf.Cos(angleCos) * 0.5f;
            float circularY = Mathf.Sin(angleSin) * 0.5f;

            //Random Perlin Noise Motion Offset
            float noiseScale = 0.3f;
            // Perlin output is recentred around zero and scaled to about ±0.2, adding slow drift.
            // Position is rebuilt from startPos each frame, so offsets never pile up.
            float newX = (Mathf.PerlinNoise(Time.time * noiseScale, 0f) - 0.5f) * 2f * 0.2f;
            float newY = (Mathf.PerlinNoise(0f, Time.time * noiseScale) - 0.5f) * 2f * 0.2f;

            //Apply Position Offset
            transform.position = startPos + new Vector3(circularX + newX, circularY + newY, 0);
        }
    }

    void Tail()
    {
        if (currentState == state.tail)
        {
            //Slow Animation Cycle
            float timeScale = 0.6f;
            float angleCos = Time.time * timeScale * Mathf.PI * 2;
            float angleSin = Time.time * timeScale * Mathf.PI * 2;

            //Circular Motion Offset
            float circularX = Mathf.Cos(angleCos) * 0.5f;
            float circularY = Mathf.Sin(angleSin) * 0.5f;

            //Random Perlin Noise Motion Offset
            float noiseScale = 0.3f;
            float newX = (Mathf.PerlinNoise(Time.time * noiseScale, 0f) - 0.5f) * 2f * 0.2f;
            float newY = (Mathf.PerlinNoise(0f, Time.time * noiseScale) - 0.5f) * 2f * 0.2f;

            Vector3 shakeOffset = Random.insideUnitSphere * 0.2f;
            // While time is paused the shake is still computed but not applied, so the boss holds
            // still.
            if(Time.timeScale != 0)
            {
                //Apply Position Offset
                transform.position = startPos + new Vector3(circularX + newX, circularY + newY, 0) + shakeOffset;
            }
            
            //Constant Count
            tailEndCount -= 2 * Time.deltaTime;

            //Tail Behaviour
            if (tailEndCount > 0)
            {
                tail.SetActive(true);
            }

            //Bob Tail
            if (tailEndCount < 0)
            {
                tail.SetActive(false);
            }
        }
    }

    void Smoke()
    {
        if (currentState == state.smoke)
        {
            //Constant Count
            smokeEndCount -= 2 * Time.deltaTime;

            //Play Smoke
            if (!smokePlayCheck)
            {
                puff.Play();

                smoke.PlaySound(0.4f, false);
                smokePlayCheck = true;
            }
        }
    }

    void MiniGun()
    {
        // The warning and the shake around startPos apply as soon as the state begins. Counting,
        // aiming and firing run only while a player exists.
        if (currentState == state.minigun)
        {
            //Start Minigun
            minigunWarning.SetActive(true);

            Vector3 randomPos = Random.insideUnitSphere * 0.2f;
            if(Time.timeScale != 0.0f)
            {
                //Shake
                transform.position = startPos + randomPos;
            }

            if (player != null)
            {
                //Constant Count
                miniGunCount -= 2 * Time.deltaTime;

                //Find Direction
                Vector3 direction = player.transform.position - transform.position;
                direction.Normalize();
                // Negating the direction points the boss's -x axis at the player, which matches
                // the bullet's travel. With the player straight left, the direction is (-1, 0),
                // the angle is 0, and the bullet moves along (-1, 0).
                float angle = Mathf.Atan2(-direction.y, -direction.x) * Mathf.Rad2Deg;

                //Rotate Boss
                Quaternion targetRotation = Quaternion.Euler(0, 0, angle);
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, 5f * Time.deltaTime);

                //Find Temporary Parent
                GameObject par = GameObject.Find("TemporaryObjects");
                //Find GameController
                GameController game = FindFirstObjectByType<GameController>();

                //Constantly Shoot
                if (miniGunStart)
                {
                    shoot.sound.enabled = true;

                    //Jitter
                    Vector3 jitter = Random.insideUnitSphere * 0.4f;
                    if(Time.timeScale != 0.0f)
                    {
                        //Shake
                        transform.position = startPos + recoilOffset + jitter;
                    }
                    //Constant Count
                    shootCooldownCount -= 2 * Time.deltaTime;

                    //Shoot
                    if (shootCooldownCount < 0)
                    {
                        //Rotation
                        Quaternion randomRot = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, transform.eulerAngles.z + (int)Random.Range(-5f, 5f));

                        //Instantiate Bullet
                        Instantiate(smrogBullet, bulletPos.transform.position, randomRot, par.transform);

                        //Recoil
                        recoilOffset = -direction * recoilForce;

                        //Impulse Source
                        impulse2.GenerateImpulse(0.5f);

                        //Rumble
                        game.Rumble(0.01f, 0.02f, 0.03f);

                        //Instantiate Muzzle
                        GameObject muzzle = Instantiate(muzzlePar, muzzlePos.transform.position, randomRot, par.transform);
                        SpriteRenderer renderer = muzzle.GetComponent<SpriteRenderer>();
                        muzzle.transform.localScale = Vector3.one * 3;
                        renderer.flipX = true;

                        //Instantiate Muzzle
                        Instantiate(muzzleLight, muzzleLightPos.transform.position, muzzleLightPos.transform.rotation, par.transform);

                        //Instantiate Scrap
                        GameObject cases = Instantiate(bulletCase, transform.position, Quaternion.identity, par.transform);
                        cases.transform.localScale = Vector3.one * 2;

                        //Reset Shoot Cooldown
                        shootCooldownCount = shootCooldown;
                    }


                }

                //Reduce Recoil
                recoilOffset = Vector3.Lerp(recoilOffset, Vector3.zero, recoilRecoverySpeed * Time.deltaTime);
            }

            if (player == null)
            {
                shoot.sound.enabled = false;
            }

            // The looping shot sound is muted while the pause menu is open and unmuted otherwise,
            // each frame of this state.
            if (PauseMenuController.gamePaused)
            {
                shoot.sound.mute = true;
            } else
            {
                shoot.sound.mute = false;
            }
        }
    }

    void Die()
    {
        // Once deathCheck is true, this block runs every frame and forces the die state over any
        // attack in progress.
        if (deathCheck)
        {
            //Death State
            currentState = state.die;

            transform.rotation = Quaternion.Euler(0, 0, 0);

            //Find GameController
            GameController game = FindFirstObjectByType<GameController>();

            shoot.sound.enabled = false;

            //Disable Tail
            tail.SetActive(false);

            //Destroy After 7 seconds
            Destroy(gameObject, 7);

            //Play Shock And Achievement
            if (!hasDiedCheck)
            {
                shock.PlaySound(0.2f, false);

                //Defeat Boss
                if (SteamController.Instance.IsAchievementLocked("defeatSmrog"))
                {
                    SteamController.Instance.UnlockAchievement("defeatSmrog");
                }

                hasDiedCheck = true;

                explosionTimer = 0.2f;
            }

            if (shouldJitter)
            {
                // Jitter grows by 0.4 per second. Reaching the 1.5 limit takes about 3.75 s, well
                // inside the 7-second delayed destroy.
                jitterIncrease += 0.2f * Time.deltaTime * 2;

                //Destroy Wave
                if (isWave)
                {
                    // In wave mode the parent object is destroyed, and this boss goes with it as
                    // its child.
                    Destroy(transform.parent.gameObject);
                }
                Vector3 jitter = Random.insideUnitSphere * jitterIncrease;
                if(Time.timeScale != 0.0f)
                {
                    //Shake
                    transform.position = startPos + jitter;
                }
                explosionTimer += Time.deltaTime;
                // About every 0.2 s, the boss turns a quarter turn and an explosion of random
                // scale spawns up to 5 units to either side.
                if (explosionTimer > 0.2f)
                {
                    //Rotate Boss
                    transform.Rotate(0, 0, 90);

                    Vector3 randomPos = new Vector3(transform.position.x + Random.Range(-5f, 5f), transform.position.y + Random.Range(-0.5f, 0.5f));
                    //Find Temporary Parent
                    GameObject particleContainer = GameObject.Find("TemporaryObjects");

                    //Rumble
                    game.Rumble(0.03f, 0.06f, 0.05f);

                    //Instantiate Explosion
                    GameObject expl = Instantiate(explosionPar, randomPos,
                    Quaternion.AngleAxis(Random.rotation.z * 360, Vector3.forward),
                    particleContainer.transform);

                    float scale = Random.Range(0.5f, 2f);
                    expl.transform.localScale = new Vector3(scale, scale, 1);

                    explosion.PlaySound(0.2f, true);

                    //Impulse Source
                    impulse.GenerateImpulse(0.5f);

                    explosionTimer = 0;
                }
            }

            // Past 1.5 jitter, the dead body spawns in place and the boss is removed at once.
            if (jitterIncrease > 1.5f)
            {
                //Find Temporary Parent
                GameObject par = GameObject.Find("TemporaryObjects");

                //Instantiate Dead Smrog
                Instantiate(smrogDead, transform.position, Quaternion.identity, par.transform);

                //Rumble
                game.Rumble(1.5f, 2, 0.08f);

                Destroy(gameObject);
            }
        }
    }

    IEnumerator Laugh()
    {
        // laughCheck is on from 2 to 4 seconds after Init, which covers the opening laugh clip and
        // sound.
        yield return new WaitForSeconds(2f);

        laughCheck = true;

        if (!hasPlayedLaugh)
        {
            fullLaugh.PlaySound(0.2f, false);
            hasPlayedLaugh = true;
        }

        yield return new WaitForSeconds(2f);

        laughCheck = false;
    }

    IEnumerator ConfinerDampDelay()
    {
        // After 1.5 s, camera confiner damping is set and a white screen effect spawns at the
        // boss.
        yield return new WaitForSeconds(1.5f);

        cam.confiner.Damping = 0.1f;

        //Find Temporary Parent
        GameObject par = GameObject.Find("TemporaryObjects");
        Instantiate(whiteScreen, transform.position, Quaternion.identity, par.transform);
    }
}
