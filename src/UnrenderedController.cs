/*
 * Runs a boss fight as a timer-driven state machine. After an idle pause the boss picks a weighted
 * random attack, plays that attack's cues and spawns, and goes back to idle when the attack's
 * countdown runs out. Each frame, Update lets the base class update, then StateTransitions
 * advances the countdowns and switches state, and then each behaviour method acts only in its own
 * state, moving the boss around the player and spawning objects on its own timer. Coroutines run
 * the timed visuals alongside those countdowns. The split and death paths darken the global 2D
 * light, and the split exit and OnDestroy restore it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class UnrenderedController : BossController
{
    [Header("States")]
    public state currentState;
    /// <summary>
    /// PickAttack walks these members by integer value from 1 and skips die, so idle must stay at
    /// 0, and every other member can be drawn as an attack.
    /// </summary>
    public enum state
    {
        idle,
        missiles,
        arrows,
        split,
        vines,
        shreak,
        seeds,
        shield,
        die
    }
    /// <summary>
    /// Starts as idle, the default value, so the first pick excludes no attack. After that it keeps
    /// the same attack from being chosen twice in a row.
    /// </summary>
    private state lastAttack;
    /// <summary>
    /// Holds one counter per enum member, indexed by its integer value. PickAttack increments the
    /// chosen entry and nothing in this class lowers it, so weights keep falling across the whole
    /// fight.
    /// </summary>
    private int[] attackCounts = new int[System.Enum.GetValues(typeof(state)).Length];

    [Header("References")]
    public GameObject creepyEye;
    public Transform clockPos;
    public GameObject snap;
    public GameObject leftArm;
    /// <summary>
    /// Shown in place of body during the split attack and the death sequence. Restoring swaps the
    /// two back.
    /// </summary>
    public GameObject split;
    public GameObject body;
    /// <summary>
    /// Its visibility follows immuneToDamage and is set from Shield every frame.
    /// </summary>
    public GameObject bubble;
    [Header("Sound References")]
    public SoundEffects scream;
    public SoundEffects clock;
    public SoundEffects crack;
    [Header("Particle References")]
    public GameObject clockPar;
    public GameObject splitScreen;
    public GameObject whiteScreen;
    [Header("Scenery")]
    public GameObject redBG;
    public GameObject rain;
    public GameObject bossBG;
    /// <summary>
    /// Found by object name in Init. The color saved with it is put back when a split ends, when
    /// death starts and in OnDestroy.
    /// </summary>
    private Light2D globalLight;
    private Color originalGlobalColor;

    [Header("Idle")]
    public float idleCooldown;
    /// <summary>
    /// Init seeds the first pause with a fixed 4 seconds. Every later return to idle uses
    /// idleCooldown instead.
    /// </summary>
    private float idleCooldownCount;
    /// <summary>
    /// Recorded once in Init and used as the anchor for the rain during the split.
    /// </summary>
    private Vector3 startPos;

    [Header("Missiles")]
    public GameObject missile;
    public float missilesCooldown;
    private float missilesCooldownCount;
    public float missileSpawnInterval;
    /// <summary>
    /// Not reset when a missile phase starts, so the first missile of a later phase comes after
    /// whatever time was left over. The very first phase fires at once because the timer starts at
    /// 0.
    /// </summary>
    private float missileSpawnTimer;

    [Header("Arrows")]
    public GameObject arrowDown;
    public GameObject arrowDiagonal;
    public GameObject arrowSide;
    public float arrowCooldown;
    private float arrowCooldownCount;
    public float arrowSpawnInterval;
    private float arrowSpawnTimer;

    [Header("Split")]
    public GameObject hands;
    public GameObject wegaFalling;
    public float splitCooldown;
    private float splitCooldownCount;
    private float handSpawnTimer;
    /// <summary>
    /// Gates Hands. It is false until the Split coroutine finishes its 0.5 s lead-in, and it is
    /// cleared when the split ends or the boss dies.
    /// </summary>
    private bool hasSplit;

    [Header("Vines")]
    public GameObject vines;
    public float vineCooldown;
    private float vineCooldownCount;

    [Header("Shreak")]
    public GameObject shreak;
    public float shreakCooldown;
    private float shreakCooldownCount;

    [Header("Seeds")]
    public GameObject seed;
    public float seedCooldown;
    private float seedCooldownCount;
    /// <summary>
    /// Set to 1.5 when seeds starts, then to 0.2 between drops.
    /// </summary>
    private float seedSpawnTimer;

    [Header("Shield")]
    public GameObject shield;
    public float shieldCooldown;
    private float shieldCooldownCount;
    /// <summary>
    /// Carries over between phases the same way as the missile timer.
    /// </summary>
    private float shieldSpawnTimer;

    protected override void Start()
    {
        base.Start();
        Init();
    }

    protected override void Update()
    {
        base.Update();
        // StateTransitions runs first so that a state entered this frame already moves and spawns
        // in the same frame. Only one movement method applies to each state. Split and die have
        // none, so the boss keeps its position while in them.
        StateTransitions();
        Idle();
        Missiles();
        Arrows();
        Hands();
        Seeds();
        Shield();
    }

    private void Init()
    {
        scream.PlaySound(0.05f, false);
        impulse.GenerateImpulse(15);
        idleCooldownCount = 4;
        startPos = transform.position;
        // The original color is stored here, before any attack can change the light.
        globalLight = GameObject.Find("Global Light 2D").GetComponent<Light2D>();
        originalGlobalColor = globalLight.color;
    }

    private void StateTransitions()
    {
        // While death is not flagged, the blocks below run in sequence within one frame. The idle
        // block may start an attack, and that attack's own block then takes its first countdown
        // step at once.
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
                    // lastAttack is set right after the pick so that the next PickAttack excludes
                    // it.
                    currentState = PickAttack();
                    lastAttack = currentState;
                    scream.PlaySound(0.05f, true);
                    // Each branch sets its countdown to the configured duration. Most also spawn
                    // the clock particle under clockPos, shake and play the clock sound; arrows
                    // instead plays that cue with each arrow.
                    if (currentState == state.missiles)
                    {
                        Instantiate(clockPar, clockPos.position, Quaternion.identity, clockPos.transform);
                        impulse.GenerateImpulse(1);
                        clock.PlaySound(0.1f, true);
                        missilesCooldownCount = missilesCooldown;
                        StartCoroutine(Snap(missilesCooldown));
                    }
                    if (currentState == state.arrows)
                    {
                        arrowCooldownCount = arrowCooldown;
                        StartCoroutine(LeftArm(arrowCooldown));
                        // The arm and the shrink both last arrowCooldown, which is the phase
                        // length; Shrink uses 0.5 s at each end for scaling.
                        StartCoroutine(Shrink(arrowCooldown));
                    }
                    if (currentState == state.split)
                    {
                        Instantiate(clockPar, clockPos.position, Quaternion.identity, clockPos.transform);
                        impulse.GenerateImpulse(1);
                        clock.PlaySound(0.1f, true);
                        splitCooldownCount = splitCooldown;
                        StartCoroutine(Split());
                    }
                    if (currentState == state.vines)
                    {
                        Instantiate(clockPar, clockPos.position, Quaternion.identity, clockPos.transform);
                        impulse.GenerateImpulse(1);
                        clock.PlaySound(0.1f, true);
                        vineCooldownCount = vineCooldown;
                        StartCoroutine(Vines());
                        StartCoroutine(Snap(vineCooldown));
                    }
                    if (currentState == state.shreak)
                    {
                        Instantiate(clockPar, clockPos.position, Quaternion.identity, clockPos.transform);
                        impulse.GenerateImpulse(1);
                        clock.PlaySound(0.1f, true);
                        shreakCooldownCount = shreakCooldown;
                        StartCoroutine(Snap(shreakCooldown));
                        // Placed 50 above and 25 left of the boss, under TemporaryObjects.
                        Instantiate(shreak, transform.position + Vector3.up * 50 + Vector3.left * 25, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                    }
                    if (currentState == state.seeds)
                    {
                        Instantiate(clockPar, clockPos.position, Quaternion.identity, clockPos.transform);
                        impulse.GenerateImpulse(1);
                        clock.PlaySound(0.1f, true);
                        seedCooldownCount = seedCooldown;
                        // Uses no Snap; the first seed falls 1.5 s into the phase.
                        seedSpawnTimer = 1.5f;
                    }
                    if (currentState == state.shield)
                    {
                        Instantiate(clockPar, clockPos.position, Quaternion.identity, clockPos.transform);
                        impulse.GenerateImpulse(1);
                        clock.PlaySound(0.1f, true);
                        shieldCooldownCount = shieldCooldown;
                        StartCoroutine(Snap(shieldCooldown));
                    }
                }
            }
            // Every attack block follows the same pattern: count down by frame time, and once the
            // count is at or below zero, return to idle and restart the pause. For example, with
            // missilesCooldown 5 and idleCooldown 2, the boss fires for 5 s and then rests for 2 s
            // before the next pick.
            if (currentState == state.missiles)
            {
                if (missilesCooldownCount > 0)
                {
                    missilesCooldownCount -= Time.deltaTime;
                }
                if (missilesCooldownCount <= 0)
                {
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown;
                }
            }
            if (currentState == state.arrows)
            {
                if (arrowCooldownCount > 0)
                {
                    arrowCooldownCount -= Time.deltaTime;
                }
                if (arrowCooldownCount <= 0)
                {
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown;
                }
            }
            if (currentState == state.split)
            {
                if (splitCooldownCount > 0)
                {
                    splitCooldownCount -= Time.deltaTime;
                }
                if (splitCooldownCount <= 0)
                {
                    // Undoes what Split set up: it stops the hands, brings back the body, hides
                    // the red backdrop, restores the light and spawns a white flash.
                    hasSplit = false;
                    split.SetActive(false);
                    body.SetActive(true);
                    redBG.SetActive(false);
                    globalLight.color = originalGlobalColor;
                    Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown;
                }
            }
            if (currentState == state.vines)
            {
                if (vineCooldownCount > 0)
                {
                    vineCooldownCount -= Time.deltaTime;
                }
                if (vineCooldownCount <= 0)
                {
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown;
                }
            }
            if (currentState == state.shreak)
            {
                if (shreakCooldownCount > 0)
                {
                    shreakCooldownCount -= Time.deltaTime;
                }
                if (shreakCooldownCount <= 0)
                {
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown;
                }
            }
            if (currentState == state.seeds)
            {
                if (seedCooldownCount > 0)
                {
                    seedCooldownCount -= Time.deltaTime;
                }
                if (seedCooldownCount <= 0)
                {
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown;
                }
            }
            if (currentState == state.shield)
            {
                if (shieldCooldownCount > 0)
                {
                    shieldCooldownCount -= Time.deltaTime;
                }
                if (shieldCooldownCount <= 0)
                {
                    currentState = state.idle;
                    idleCooldownCount = idleCooldown;
                }
            }
        }
        // Runs in the first frame that deathCheck is true, and setting die at the end keeps it
        // from repeating. It first clears any active split so that the death sequence starts from
        // the normal body.
        if (deathCheck && currentState != state.die)
        {
            hasSplit = false;
            split.SetActive(false);
            body.SetActive(true);
            redBG.SetActive(false);
            globalLight.color = originalGlobalColor;
            Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
            // The lock check means UnlockAchievement is only called while the achievement is still
            // locked.
            if (SteamController.Instance.IsAchievementLocked("defeatUnrendered"))
            {
                SteamController.Instance.UnlockAchievement("defeatUnrendered");
            }
            StartCoroutine(Die());
            currentState = state.die;
        }
    }

    /// <summary>
    /// Scales the boss to half size over transitionTime, holds it there, then scales it back, so
    /// the whole run takes about duration. For example, duration 4 with the default 0.5 gives 0.5 s
    /// shrinking, a 3 s hold and 0.5 s growing. The scale is set exactly after each loop because
    /// the last step can overshoot t.
    /// </summary>
    private IEnumerator Shrink(float duration, float transitionTime = 0.5f)
    {
        Vector3 originalScale = transform.localScale;
        Vector3 shrunkScale = originalScale * 0.5f;
        float t = 0;
        while (t < transitionTime)
        {
            t += Time.deltaTime;
            transform.localScale = Vector3.Lerp(originalScale, shrunkScale, t / transitionTime);
            yield return null;
        }
        transform.localScale = shrunkScale;
        yield return new WaitForSeconds(duration - transitionTime * 2);
        t = 0;
        while (t < transitionTime)
        {
            t += Time.deltaTime;
            transform.localScale = Vector3.Lerp(shrunkScale, originalScale, t / transitionTime);
            yield return null;
        }
        transform.localScale = originalScale;
    }

    /// <summary>
    /// Callers pass the phase length, so the snap object hides when the phase ends.
    /// </summary>
    private IEnumerator Snap(float duration)
    {
        snap.SetActive(true);
        yield return new WaitForSeconds(duration);
        snap.SetActive(false);
    }

    private IEnumerator LeftArm(float duration)
    {
        leftArm.SetActive(true);
        yield return new WaitForSeconds(duration);
        leftArm.SetActive(false);
    }

    /// <summary>
    /// Swaps to the split visuals at once. After 0.5 s it shakes the camera, plays the crack,
    /// spawns the split flash and the rain, darkens the scene and arms the hand spawner. The rain
    /// lives splitCooldown - 1 seconds from its spawn at 0.5 s, so it disappears 0.5 s before the
    /// phase countdown ends.
    /// </summary>
    private IEnumerator Split()
    {
        split.SetActive(true);
        body.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        impulse.GenerateImpulse(8);
        crack.PlaySound(0.2f, false);
        Instantiate(splitScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        Destroy(Instantiate(rain, startPos + Vector3.up * 20, Quaternion.identity, GameObject.Find("TemporaryObjects").transform), splitCooldown - 1);
        globalLight.color = Color.black;
        redBG.SetActive(true);
        // The first hand wave comes 1 s after this point, and later waves come every 0.5 s from
        // Hands.
        handSpawnTimer = 1;
        hasSplit = true;
    }

    /// <summary>
    /// Waits 1 s, starts a temporary music fade and switches to the split visuals. After another
    /// 0.5 s it gives the strongest shake, plays crack and scream, blacks out the light, shows the
    /// red backdrop tinted white and hides bossBG if one is set. The object is destroyed 1.5 s
    /// later, which runs OnDestroy.
    /// </summary>
    private IEnumerator Die()
    {
        yield return new WaitForSeconds(1);
        FindFirstObjectByType<MusicController>().FadeVolumeTemporarily(6);
        split.SetActive(true);
        body.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        impulse.GenerateImpulse(20);
        crack.PlaySound(1, false);
        scream.PlaySound(0.5f, false);
        globalLight.color = Color.black;
        redBG.GetComponent<SpriteRenderer>().color = Color.white;
        redBG.SetActive(true);
        if (bossBG != null) bossBG.SetActive(false);
        Destroy(gameObject, 1.5f);
    }

    /// <summary>
    /// Used for idle, vines and shreak. The boss chases a point that swings 14 units to either side
    /// of the player, 4 units below the player, with a vertical swing of 14 × 0.2 = 2.8 units.
    /// Time.time × 2.5 makes one lap take 2π / 2.5 ≈ 2.5 s.
    /// </summary>
    private void Idle()
    {
        if (currentState == state.idle || currentState == state.vines || currentState == state.shreak)
        {
            if (player != null)
            {
                float time = Time.time * 2.5f;
                float radius = 14f;
                Vector3 target = new Vector3(
                    player.transform.position.x + Mathf.Cos(time) * radius,
                    player.transform.position.y - 4 + Mathf.Sin(time) * radius * 0.2f,
                    0f);

                // Moves a fixed fraction of the remaining distance each frame, about 5% at 60 fps,
                // so the boss trails the orbit point rather than sitting on it.
                transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * 3f);

                Vector3 dir = (player.transform.position - transform.position).normalized;
                // Blending only 10% of the player direction into forward keeps the rotation close
                // to facing forward, giving a slight tilt toward the player.
                Quaternion lookRot = Quaternion.LookRotation(Vector3.Lerp(Vector3.forward, dir, 0.1f).normalized);
                // 1 − 0.001^deltaTime makes the turn frame-rate independent: 99.9% of the
                // remaining angle is covered per second of frames. At 60 fps this is about 0.11
                // per frame.
                float smoothFactor = 1 - Mathf.Pow(0.001f, Time.deltaTime);
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, smoothFactor);
            }
        }
    }

    /// <summary>
    /// Uses the same orbit and tilt as Idle, plus a missile 25 above the boss every
    /// missileSpawnInterval seconds, with a small shake and controller rumble.
    /// </summary>
    private void Missiles()
    {
        if (currentState == state.missiles && player != null)
        {
            float time = Time.time * 2.5f;
            float radius = 14f;
            Vector3 target = new Vector3(
                player.transform.position.x + Mathf.Cos(time) * radius,
                player.transform.position.y - 4 + Mathf.Sin(time) * radius * 0.2f,
                0f);

            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * 3f);

            Vector3 dir = (player.transform.position - transform.position).normalized;
            Quaternion lookRot = Quaternion.LookRotation(Vector3.Lerp(Vector3.forward, dir, 0.1f).normalized);
            float smoothFactor = 1 - Mathf.Pow(0.001f, Time.deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, smoothFactor);

            missileSpawnTimer -= Time.deltaTime;
            if (missileSpawnTimer <= 0)
            {
                Vector3 spawnPos = transform.position + Vector3.up * 25f;
                // Spawned objects are parented under the object named TemporaryObjects, which is
                // looked up by name on each spawn.
                Instantiate(missile, spawnPos, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                impulse.GenerateImpulse(0.75f);
                FindFirstObjectByType<GameController>().Rumble(0.01f, 0.02f, 0.03f);
                missileSpawnTimer = missileSpawnInterval;
            }
        }
    }

    /// <summary>
    /// Orbits 1 above the player instead of 4 below. Each spawn tick plays the clock cue and picks
    /// one of three arrow types.
    /// </summary>
    private void Arrows()
    {
        if (currentState == state.arrows && player != null)
        {
            float time = Time.time * 2.5f;
            float radius = 14f;
            Vector3 target = new Vector3(
                player.transform.position.x + Mathf.Cos(time) * radius,
                player.transform.position.y + 1 + Mathf.Sin(time) * radius * 0.2f,
                0f);

            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * 3f);

            Vector3 dir = (player.transform.position - transform.position).normalized;
            Quaternion lookRot = Quaternion.LookRotation(Vector3.Lerp(Vector3.forward, dir, 0.1f).normalized);
            float smoothFactor = 1 - Mathf.Pow(0.001f, Time.deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, smoothFactor);

            arrowSpawnTimer -= Time.deltaTime;
            if (arrowSpawnTimer <= 0)
            {
                Instantiate(clockPar, clockPos.position, Quaternion.identity, clockPos.transform);
                clock.PlaySoundOneShot(0.1f, true);
                // Uses two separate random draws: down with chance 0.33, otherwise diagonal with
                // 0.67 × 0.5 ≈ 0.335, otherwise side with the same ≈ 0.335. The offsets from the
                // player are: down 10 above; diagonal 15 left and 10 above; side 15 right and 15
                // above.
                if (Random.value < 0.33f)
                {
                    Vector3 spawnPos = player.transform.position + Vector3.up * 10;
                    Instantiate(arrowDown, spawnPos, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                }
                else if (Random.value < 0.5f)
                {
                    Vector3 spawnPos = player.transform.position + Vector3.left * 15 + Vector3.up * 10;
                    Instantiate(arrowDiagonal, spawnPos, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                }
                else
                {
                    Vector3 spawnPos = player.transform.position + Vector3.right * 15 + Vector3.up * 15;
                    Instantiate(arrowSide, spawnPos, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                }
                impulse.GenerateImpulse(0.75f);
                FindFirstObjectByType<GameController>().Rumble(0.01f, 0.02f, 0.03f);
                arrowSpawnTimer = arrowSpawnInterval;
            }
        }
    }

    /// <summary>
    /// Does not move the boss. When the timer drops below zero, it spawns a white flash at the
    /// boss, hands 50 above the boss and a falling object 20 above the player shifted by up to 10
    /// either way, then waits 0.5 s.
    /// </summary>
    private void Hands()
    {
        if (currentState == state.split && player != null && hasSplit)
        {
            handSpawnTimer -= Time.deltaTime;
            if (handSpawnTimer < 0)
            {
                Vector3 spawnPos = transform.position + Vector3.up * 50;
                Vector3 wegaPos = player.transform.position + Vector3.up * 20;
                Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                Instantiate(hands, spawnPos, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                Instantiate(wegaFalling, wegaPos + Vector3.right * Random.Range(-10f, 10f), Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                handSpawnTimer = 0.5f;
            }
        }
    }

    private IEnumerator Vines()
    {
        yield return new WaitForSeconds(0.5f);
        // The vines take the boss's x, but y and z are 0, so they appear at world height 0 rather
        // than at the boss's height.
        Instantiate(vines, new Vector3(transform.position.x, 0), Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
    }

    /// <summary>
    /// Orbits 20 above the player. After the 1.5 s entry delay it drops a seed every 0.2 s from 25
    /// above the player, shifted sideways by up to 5 units.
    /// </summary>
    private void Seeds()
    {
        if (currentState == state.seeds && player != null)
        {
            float time = Time.time * 2.5f;
            float radius = 14f;
            Vector3 target = new Vector3(
                player.transform.position.x + Mathf.Cos(time) * radius,
                player.transform.position.y + 20 + Mathf.Sin(time) * radius * 0.2f,
                0f);

            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * 3f);

            Vector3 dir = (player.transform.position - transform.position).normalized;
            Quaternion lookRot = Quaternion.LookRotation(Vector3.Lerp(Vector3.forward, dir, 0.1f).normalized);
            float smoothFactor = 1 - Mathf.Pow(0.001f, Time.deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, smoothFactor);

            seedSpawnTimer -= Time.deltaTime;
            if (seedSpawnTimer <= 0)
            {
                Vector3 spawnPos = player.transform.position + Vector3.up * 25f + Vector3.right * Random.Range(-5f, 5f);
                Instantiate(seed, spawnPos, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                impulse.GenerateImpulse(0.75f);
                FindFirstObjectByType<GameController>().Rumble(0.01f, 0.02f, 0.03f);
                seedSpawnTimer = 0.2f;
            }
        }
    }

    /// <summary>
    /// Uses the same orbit as Idle and spawns a shield object 25 above the boss every 0.5 s.
    /// </summary>
    private void Shield()
    {
        if (currentState == state.shield && player != null)
        {
            float time = Time.time * 2.5f;
            float radius = 14f;
            Vector3 target = new Vector3(
                player.transform.position.x + Mathf.Cos(time) * radius,
                player.transform.position.y - 4 + Mathf.Sin(time) * radius * 0.2f,
                0f);

            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * 3f);

            Vector3 dir = (player.transform.position - transform.position).normalized;
            Quaternion lookRot = Quaternion.LookRotation(Vector3.Lerp(Vector3.forward, dir, 0.1f).normalized);
            float smoothFactor = 1 - Mathf.Pow(0.001f, Time.deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, smoothFactor);

            shieldSpawnTimer -= Time.deltaTime;
            if (shieldSpawnTimer <= 0)
            {
                Vector3 spawnPos = transform.position + Vector3.up * 25f;
                Instantiate(shield, spawnPos, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
                impulse.GenerateImpulse(0.75f);
                FindFirstObjectByType<GameController>().Rumble(0.01f, 0.02f, 0.03f);
                shieldSpawnTimer = 0.5f;
            }
        }
        // Sits outside the state check, so the bubble follows immuneToDamage every frame and in
        // every state.
        if (immuneToDamage)
        {
            bubble.SetActive(true);
        }
        else
        {
            bubble.SetActive(false);
        }
    }

    /// <summary>
    /// Makes a weighted random choice that excludes idle, die and the previous attack. The weight
    /// is max(1, 10 − 4 × times picked): 10, 6, 2, then 1 from the fourth pick on, so repeats
    /// become rare but never impossible.
    /// </summary>
    private state PickAttack()
    {
        int stateCount = System.Enum.GetValues(typeof(state)).Length;
        float[] weights = new float[stateCount];
        float totalWeight = 0f;

        for (int i = 1; i < stateCount; i++)
        {
            if (i == (int)lastAttack || i == (int)state.die)
                continue;

            weights[i] = Mathf.Max(1, 10 - attackCounts[i] * 4);
            totalWeight += weights[i];
        }

        // Example: on the first pick all counts are 0, so seven attacks have weight 10 for a total
        // of 70. With r = 23.5 the pick passes missiles (10) and arrows (20) and lands in split
        // (30).
        float r = Random.Range(0f, totalWeight);
        float cumulative = 0f;

        for (int i = 1; i < stateCount; i++)
        {
            // Excluded entries keep weight 0 and are skipped, so this loop never returns them.
            if (weights[i] == 0) continue;
            cumulative += weights[i];
            if (r < cumulative)
            {
                attackCounts[i]++;
                return (state)i;
            }
        }

        // Reached only if r equals totalWeight, since a float Random.Range can return its maximum;
        // it then returns the first eligible attack.
        for (int i = 1; i < stateCount; i++)
        {
            if (i == (int)lastAttack || i == (int)state.die) continue;
            attackCounts[i]++;
            return (state)i;
        }

        // With seven attacks and at most one excluded, the enum as declared always leaves an
        // eligible attack.
        return state.idle;
    }

    private void OnDestroy()
    {
        // Runs on every destroy, including scene unload, so the light never stays black.
        globalLight.color = originalGlobalColor;
        // The eye is spawned only while the scene is still loaded, so nothing is created during
        // teardown.
        if (!gameObject.scene.isLoaded) return;
        Instantiate(creepyEye, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
    }
}
