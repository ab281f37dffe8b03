/*
 * Runs a boss fight as a timer-driven loop on top of BossController. Idle counts down, PickAttack
 * picks a weighted attack, and that state runs for its own cooldown before returning to idle.
 * Ghosts and spawn do their one-off setup here when chosen, while shotgun and bigshot only start a
 * timer. Once the inherited deathCheck turns true the state becomes die, and Die shakes, fades and
 * scatters explosions while destruction is scheduled. OnDestroy can then reveal a secret weapon
 * and leaves a final flash.
 */
using Unity.Cinemachine;
using UnityEngine;
using Random = UnityEngine.Random;

public class TrainController : BossController
{
    [Header("States")]
    public state currentState;
    public enum state { idle, ghosts, shotgun, spawn, bigshot, die }

    [Header("Sound References")]
    public SoundEffects laugh;
    public SoundEffects laugh2;
    public SoundEffects laugh3;
    public SoundEffects explosion;
    public SoundEffects death;

    [Header("Particle References")]
    public GameObject explosionPar;
    public GameObject thunderScreen;
    public GameObject thunderScreen2;
    public GameObject whiteScreen;
    public ParticleSystem smoke;

    [Header("Idle")]
    public float idleCooldown;
    /// <summary>
    /// Init sets this to 5.5, so the first attack comes 5.5 s in, whatever idleCooldown is.
    /// </summary>
    private float idleCooldownCount;

    [Header("Ghosts")]
    public GameObject ghosts;
    public float ghostsCooldown;
    private float ghostsCooldownCount;

    [Header("Shotgun")]
    public float shotgunCooldown;
    private float shotgunCooldownCount;

    [Header("Spawn")]
    public GameObject pumpwingAdd;
    public float spawnCooldown;
    private float spawnCooldownCount;

    [Header("Big Shot")]
    public float bigshotCooldown;
    private float bigshotCooldownCount;

    [Header("Death")]
    private Vector3 startPos;
    private float explosionTimer = 0;

    [Header("Secret")]
    public GameObject secretWeapon;
    public bool secretDrop = false;

    /// <summary>
    /// Defaults to idle, which PickAttack never weights, so the first pick can be any attack.
    /// </summary>
    private state lastAttack;

    /// <summary>
    /// Holds one counter per enum member, indexed by the state's integer value; only the attack
    /// slots ever grow.
    /// </summary>
    private int[] attackCounts = new int[System.Enum.GetValues(typeof(state)).Length];

    protected override void Start()
    {
        base.Start();
        Init();
    }

    protected override void Update()
    {
        base.Update();
        StateTransitions();
        Die();
    }

    void Init()
    {
        startPos = transform.position;
        laugh.PlaySound(0.1f, false);
        idleCooldownCount = 5.5f;

        GameObject openingFlash = Instantiate(thunderScreen2, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        SpriteRenderer flashSprite = openingFlash.GetComponent<SpriteRenderer>();
        // Only the opening flash is forced fully opaque and given fadeValue 5; later flashes keep
        // the prefab's values.
        openingFlash.GetComponent<FadeOutController>().fadeValue = 5f;
        flashSprite.color = new Color(flashSprite.color.r, flashSprite.color.g, flashSprite.color.b, 1f);
    }

    void StateTransitions()
    {
        if (!deathCheck)
        {
            if (currentState == state.idle)
            {
                if (idleCooldownCount > 0)
                {
                    idleCooldownCount -= Time.deltaTime;
                }

                if (idleCooldownCount <= 0)
                {
                    // Recording lastAttack here keeps the next pick from repeating this attack.
                    currentState = PickAttack();
                    lastAttack = currentState;

                    if (currentState == state.ghosts)
                    {
                        Instantiate(thunderScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                        ghosts.SetActive(true);
                        // Playing from normalized time 0 restarts the clip even if the ghosts are
                        // still finishing a previous run.
                        ghosts.GetComponent<Animator>().Play("ghostMove", 0, 0f);
                        ghostsCooldownCount = ghostsCooldown;
                    }

                    if (currentState == state.shotgun)
                    {
                        shotgunCooldownCount = shotgunCooldown;
                    }

                    if (currentState == state.spawn)
                    {
                        Instantiate(thunderScreen2, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                        Instantiate(pumpwingAdd, new Vector3(transform.position.x + 10, transform.position.y), Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                        spawnCooldownCount = spawnCooldown;
                    }

                    if (currentState == state.bigshot)
                    {
                        bigshotCooldownCount = bigshotCooldown;
                    }

                    laugh2.PlaySound(0.1f, true);
                }
            }

            // After the ghost attack ends, the ghosts stay visible until ghostMove has played
            // through once, and are then hidden. While the animator is in any other state they
            // stay active.
            if (currentState != state.ghosts && ghosts.activeSelf)
            {
                var anim = ghosts.GetComponent<Animator>();

                if (anim.GetCurrentAnimatorStateInfo(0).IsName("ghostMove"))
                {
                    if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                    {
                        ghosts.SetActive(false);
                    }
                }
            }

            // These checks run in the same frame as the pick, so a new attack's timer starts
            // counting at once, and a cooldown of 0 returns to idle that same frame.
            if (currentState == state.ghosts)
            {
                if (ghostsCooldownCount > 0) ghostsCooldownCount -= Time.deltaTime;

                if (ghostsCooldownCount <= 0)
                {
                    currentState = state.idle;
                    // Ghosts and spawn wait a third of idleCooldown before the next pick, while
                    // shotgun and bigshot wait the full value; with idleCooldown 3 that is 1 s
                    // against 3 s.
                    idleCooldownCount = idleCooldown / 3;
                    laugh3.PlaySound(0.1f, true);
                }
            }

            if (currentState == state.shotgun)
            {
                if (shotgunCooldownCount > 0) shotgunCooldownCount -= Time.deltaTime;
                if (shotgunCooldownCount <= 0)
                {
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown;
                    laugh3.PlaySound(0.1f, true);
                }
            }

            if (currentState == state.spawn)
            {
                if (spawnCooldownCount > 0) spawnCooldownCount -= Time.deltaTime;
                if (spawnCooldownCount <= 0)
                {
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown / 3;
                    laugh3.PlaySound(0.1f, true);
                }
            }

            if (currentState == state.bigshot)
            {
                if (bigshotCooldownCount > 0) bigshotCooldownCount -= Time.deltaTime;
                if (bigshotCooldownCount <= 0)
                {
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown;
                    laugh3.PlaySound(0.1f, true);
                }
            }
        }

        // This sits outside the !deathCheck block, so death abandons any running attack. Comparing
        // against die makes the flash and death sound happen only once.
        if (deathCheck && currentState != state.die)
        {
            Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
            death.PlaySound(0.1f, false);
            currentState = state.die;
        }
    }

    void Die()
    {
        if (currentState == state.die)
        {
            // Everything in this block repeats on every frame of die, including the achievement
            // check.
            Destroy(gameObject, 5f);
            ghosts.SetActive(false);
            smoke.Stop();

            if (SteamController.Instance.IsAchievementLocked("defeatTrain"))
            {
                SteamController.Instance.UnlockAchievement("defeatTrain");
            }

            Color fadeColor = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f);
            // Lerping by 0.8 * deltaTime each frame fades alpha exponentially, removing about 55%
            // of what remains each second at a steady frame rate.
            sprite.color = Color.Lerp(sprite.color, fadeColor, 0.8f * Time.deltaTime);

            Vector3 shake = Random.insideUnitSphere * 0.3f;
            // The shake is built around the position saved in Init, so the boss jitters in place
            // instead of wandering.
            transform.position = startPos + shake;

            explosionTimer += Time.deltaTime;
            // Gives about five explosions a second, each within 5 units sideways and 0.5 units
            // vertically, scaled between 0.5 and 2.
            if (explosionTimer > 0.2f)
            {
                GameController gc = FindAnyObjectByType<GameController>();
                Vector3 spawnPos = new Vector3(transform.position.x + Random.Range(-5f, 5f), transform.position.y + Random.Range(-0.5f, 0.5f));
                GameObject temporaryParent = GameObject.Find("TemporaryObjects");
                gc.Rumble(0.03f, 0.06f, 0.05f);
                // Random.rotation.z is a quaternion component between -1 and 1, so the angle lands
                // between -360 and 360 degrees.
                var explode = Instantiate(explosionPar, spawnPos, Quaternion.AngleAxis(Random.rotation.z * 360, Vector3.forward), temporaryParent.transform);
                float sizeRange = Random.Range(0.5f, 2f);
                explode.transform.localScale = new Vector3(sizeRange, sizeRange, 1);
                explosion.PlaySound(0.2f, true);
                impulse.GenerateImpulse(0.5f);
                explosionTimer = 0f;
            }
        }
    }

    /// <summary>
    /// Weighted pick that favours unused attacks. Index 0 (idle) is skipped by starting at 1, and die is
    /// never picked. Weight = max(1, 10 - 4*count): 10, 6, 2, then 1. Example: last was shotgun,
    /// ghosts used once, spawn never, bigshot twice, giving 6+10+2 = 18.
    /// </summary>
    state PickAttack()
    {
        int totalAttacks = System.Enum.GetValues(typeof(state)).Length;

        float[] weights = new float[totalAttacks];
        float totalWeight = 0f;

        // Weights start at 0, so idle, die and lastAttack keep weight 0, and the loop below skips
        // them.
        for (int i = 1; i < totalAttacks; i++)
        {
            if (i != (int)state.die && i != (int)lastAttack) // avoid dying and last attack
            {
                weights[i] = Mathf.Max(1f, 10f - attackCounts[i] * 4f);
                totalWeight += weights[i];
            }
        }

        // Float Random.Range can return its maximum. A roll equal to totalWeight passes no test
        // below and falls through to the next loop.
        float roll = Random.Range(0f, totalWeight);
        float cumulative = 0f;

        for (int i = 1; i < totalAttacks; i++)
        {
            if (weights[i] == 0) continue;

            cumulative += weights[i];
            if (roll < cumulative)
            {
                attackCounts[i]++;
                return (state)i;
            }
        }

        // fallback if maybe all last attacks
        for (int i = 1; i < totalAttacks; i++)
        {
            // Takes the first eligible attack in enum order: ghosts, or shotgun if ghosts was
            // last.
            if (i != (int)lastAttack && i != (int)state.die)
            {
                attackCounts[i]++;
                return (state)i;
            }
        }

        return state.idle; // very safe fallback
    }

    void OnDestroy()
    {
        // Skips the drop and the flash when the scene is no longer loaded, such as during unload,
        // so nothing is spawned during teardown.
        if (!gameObject.scene.isLoaded) return;
        if (secretDrop)
        {
            // secretWeapon is an existing object that gets switched on, not a new instance.
            secretWeapon.SetActive(true);
            Debug.Log("ENABLEE");
        }
        if (thunderScreen2 != null)
        {
            Instantiate(thunderScreen2, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        }

    }
}
