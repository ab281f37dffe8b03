/*
 * Runs endless mode by cycling wave layouts in order and filling each with random enemies, gated
 * by highest level completed and the current wave. Waves are counted through each layout's
 * onWavesCompleted event. After every fourth wave an item wave shows two blessings and two curses,
 * and the player must take one of each, with limited rerolls, before the next layout starts. When
 * the upcoming wave is a multiple of ten, a boss layout is tried first. A layout finished without
 * a hit lights the fire, and when the player object disappears the wave count goes to the Steam
 * leaderboard before the scene fades out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.SceneManagement;
using Steamworks.Data;
using TMPro;

public class EndlessWaveController : MonoBehaviour
{
    [Header("Layouts")]
    public GameObject[] waveLayouts;                // Regular layouts
    
    [Header("Boss Layouts")]
    public BossLayoutEntry[] bossLayouts;           // Level‑gated boss layouts (with wave requirements)

    [Header("Item Waves")]
    public GameObject items;
    public Transform[] itemSpawnPoints;              // 4 spawn points where items appear
    public ItemPoolEntry[] blessingPool;             // Level‑gated blessing items
    public ItemPoolEntry[] cursePool;                // Level‑gated curse items

    /// <summary>
    /// Picks made in the current item wave. PickItem accepts at most one of each type, and both
    /// counters are reset when an item wave is activated.
    /// </summary>
    private int pickedBlessings = 0;
    private int pickedCurses = 0;
    /// <summary>
    /// True from the start of item spawning until one blessing and one curse are picked. PickItem
    /// and TryRerollItems refuse while it is false.
    /// </summary>
    private bool itemWaveActive = false;
    private int rerollsUsedThisWave = 0;
    
    [Header("Enemy Pool")]
    public EnemyEntry[] enemyPool;                  // Level‑gated enemy prefabs

    private WaveController activeWave;
    /// <summary>
    /// Set by OnPlayerHit and cleared whenever a layout starts or completes; OnLayoutCompleted
    /// reads it to decide whether to light the fire.
    /// </summary>
    private bool hasBeenHitThisWave;

    [Header("References")]
    public CinemachineImpulseSource impulse;
    public SceneController levelEnd;
    private PlayerController player;

    [Header("Sound References")]
    public SoundEffects cheer;
    public SoundEffects cheer2;
    public SoundEffects itemSpawn;
    public SoundEffects ignite;

    [Header("Particle References")]
    public GameObject whiteScreen;
    public GameObject explosion;

    [Header("Visuals")]
    public GameObject fire;

    [Header("Wave Sign")]
    public Animator waveAnim;
    public TMP_Text waveText;
    public GameObject itemSign;

    [Header("Item Track")]
    public float gunCooldownReduction;
    public int gunBulletCountIncrease;
    public float bulletDamageIncrease;
    /// <summary>
    /// Raised by PickItem for accepted Damocles curses and by IncrementDamoclesStacks.
    /// </summary>
    public int damoclesStacks;
    public bool enemiesLow;
    public bool homingCheck;

    [Header("Wave")]
    public int currentWave = 1;
    public int maxRerolls = 1;

    /// <summary>
    /// Item instances currently on display; they are destroyed on a reroll or when the item wave
    /// ends.
    /// </summary>
    private List<GameObject> spawnedItems = new List<GameObject>();
    /// <summary>
    /// The four prefabs chosen for the next spawn pass; it is emptied once all four have been
    /// spawned.
    /// </summary>
    private List<GameObject> chosenItemsForWave = new List<GameObject>();
    /// <summary>
    /// Handle to the spawn pass so a reroll can stop one still in progress.
    /// </summary>
    private Coroutine itemSpawnRoutine;

    [Header("Death")]
    private bool playerDeadTriggered = false;

    [Header("Cooldown")]
    public float layoutSwitchCooldown = 1.5f;

    [Header("Leaderboard")]
    public TMP_Text leaderboardText;                // optional UI text
    public string endlessLeaderboardName = "EndlessWave";

    [Header("State")]
    private int currentLayoutIndex = -1;             // -1 means first will be 0

    #region Core Lifecycle

    void Start()
    {
        Init();
    }

    void Update()
    {
        CheckDeath();
        CheckAchievement();
    }
    #endregion

    #region Death & Transition

    void CheckDeath()
    {
        if (!playerDeadTriggered)
        {
            // Death is detected by the player object no longer being found, not by a health value.
            // This lookup also refreshes the reference that OnLayoutCompleted uses for its health
            // bonus.
            player = FindAnyObjectByType<PlayerController>();
            if (player == null)
            {
                // Submit score before transitioning
                if (SteamController.Instance != null && SteamController.SteamAvailable)
                    SteamController.Instance.SubmitEndlessScore(endlessLeaderboardName, currentWave);
                
                StartCoroutine(PlayerDeathTransition());
                playerDeadTriggered = true;
            }
        }
    }
    void CheckAchievement()
    {
        // These checks run every frame, but UnlockAchievement is only called while
        // IsAchievementLocked reports the achievement as locked.
        if (currentWave >= 50 && SteamController.Instance.IsAchievementLocked("endless50"))
        {
            SteamController.Instance.UnlockAchievement("endless50");
        }
        if (currentWave >= 150 && SteamController.Instance.IsAchievementLocked("endless150"))
        {
            SteamController.Instance.UnlockAchievement("endless150");
        }
    }

    /// <summary>
    /// Waits 1.25 s, sets the transition controller to fade in, waits another 1.25 s and then
    /// switches scene, so the fade can play before the scene changes.
    /// </summary>
    IEnumerator PlayerDeathTransition()
    {
        yield return new WaitForSeconds(1.25f);
        FindFirstObjectByType<SceneTransitionController>().currentState =
            SceneTransitionController.state.fadein;
        yield return new WaitForSeconds(1.25f);
        levelEnd.SwitchScene();
    }
    #endregion

    #region Initialization

void Init()
{
    FetchAndDisplayLeaderboard();
    // With no layouts there is nothing to start, and the endless flag and fire state below are
    // left untouched.
    if (waveLayouts.Length == 0)
    {
        Debug.LogError("No wave layouts assigned to EndlessWaveController!");
        return;
    }

    // Always start with layout 0 (no randomness)
    currentLayoutIndex = 0;
    // Layout 0 is activated here directly; every later layout goes through GoToNextLayout.
    GameObject firstLayout = waveLayouts[currentLayoutIndex];
    firstLayout.SetActive(true);
    TallyController.endlessMode = true;
    activeWave = firstLayout.GetComponent<WaveController>();
    if (activeWave != null)
    {
        // Subscribing keeps progression chained: each completion calls OnLayoutCompleted, which
        // eventually activates and subscribes the next layout.
        activeWave.onWavesCompleted.AddListener(OnLayoutCompleted);
        PopulateWavesWithEnemies(activeWave);
    }
    else
    {
        Debug.LogError($"First layout '{firstLayout.name}' has no WaveController!");
    }
    hasBeenHitThisWave = false;
    fire.SetActive(false);
}
    #endregion

    #region Progression

    void OnLayoutCompleted()
    {
        if (!hasBeenHitThisWave)
        {
            fire.SetActive(true);
            ignite.PlaySound(0.4f, true);
        }
        hasBeenHitThisWave = false;

        // completedWave keeps the number before the increment. Finishing wave 8 sets currentWave
        // to 9, and since 8 % 4 == 0 an item wave starts instead of the wave sign.
        int completedWave = currentWave;
        currentWave++;

        if (Random.Range(0, 2) == 0)
        {
            cheer.PlaySound(0.1f, true);
        }
        else
        {
            cheer2.PlaySound(0.2f, true);
        }

        if (completedWave % 4 == 0)
        {
            items.SetActive(false);
            itemSign.SetActive(true);
            // Reaching an item wave heals the player by 2 through the reference cached in
            // CheckDeath.
            if (player != null) player.healthPoints += 2;
            StartCoroutine(ItemWaveAfterCooldown());
            // Returning skips the wave sign and the regular cooldown; ItemWaveAfterCooldown
            // decides what follows.
            return;
        }
        waveText.text = currentWave.ToString();
        waveAnim.Play("waveSign", -1, 0f);
        StartCoroutine(CooldownThenNextLayout());
    }

    IEnumerator CooldownThenNextLayout()
    {
        yield return new WaitForSeconds(layoutSwitchCooldown);
        GoToNextLayout();
    }
    /// <summary>
    /// When no item wave can start, because there are too few eligible items or spawn points, this
    /// moves straight on to the next layout so progression continues.
    /// </summary>
    IEnumerator ItemWaveAfterCooldown()
{
    yield return new WaitForSeconds(layoutSwitchCooldown);

    if (TryActivateItemWave())
    {
        itemSpawnRoutine = StartCoroutine(ItemWaveSpawnRoutine());
    }
    else
    {
        GoToNextLayout();
    }
}

    void GoToNextLayout()
    {
        items.SetActive(true);
        itemSign.SetActive(false);
        // Deactivate current
        if (activeWave != null)
        {
            // Unsubscribing matters because layouts are reused as the cycle wraps; a stale
            // listener would report the same completion twice.
            activeWave.onWavesCompleted.RemoveListener(OnLayoutCompleted);
            activeWave.gameObject.SetActive(false);
        }

        // Check if it's a boss time (every 10 waves)
        if (currentWave % 10 == 0 && TryActivateBossLayout())
        {
            return; // Boss layout activated, stop here
        }

        // Otherwise increment layout index (wrap around)
        currentLayoutIndex++;
        if (currentLayoutIndex >= waveLayouts.Length)
            currentLayoutIndex = 0;

        // This guard comes after the wrap; with an empty array the index has just been reset to 0,
        // and returning here avoids indexing it.
        if (waveLayouts.Length == 0)
        {
            Debug.LogError("No wave layouts assigned to EndlessWaveController!");
            return;
        }

        GameObject nextLayout = waveLayouts[currentLayoutIndex];
        nextLayout.SetActive(true);
        activeWave = nextLayout.GetComponent<WaveController>();

        if (activeWave == null)
        {
            Debug.LogError($"Layout '{nextLayout.name}' has no WaveController component!");
            return;
        }

        activeWave.onWavesCompleted.AddListener(OnLayoutCompleted);
        hasBeenHitThisWave = false;
        PopulateWavesWithEnemies(activeWave);
        activeWave.RestartWaves();
    }
    #endregion

    #region Boss Layout

    bool TryActivateBossLayout()
    {
        // The flash is spawned before eligibility is known, so it also appears when the method
        // falls back to a regular layout.
        Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        int latestLevel = SaveManager.Instance.GetHighestLevelCompleted();
        List<GameObject> eligibleBoss = new List<GameObject>();

        foreach (BossLayoutEntry entry in bossLayouts)
        {
            // An entry needs both its level and its wave requirement met. The chosen object is
            // activated in place rather than instantiated, and its enemies are not repopulated.
            if (entry.requiredLevelCompleted <= latestLevel &&
                entry.requiredWave <= currentWave &&
                entry.layoutPrefab != null)
            {
                eligibleBoss.Add(entry.layoutPrefab);
            }
        }

        if (eligibleBoss.Count == 0)
        {
            Debug.LogWarning($"No boss layout available for wave {currentWave} – falling back to regular layout.");
            return false;
        }

        // The integer Random.Range excludes the upper bound, so each eligible boss has an equal
        // chance.
        GameObject bossPrefab = eligibleBoss[Random.Range(0, eligibleBoss.Count)];
        bossPrefab.SetActive(true);
        activeWave = bossPrefab.GetComponent<WaveController>();

        if (activeWave == null)
        {
            Debug.LogError($"Boss layout '{bossPrefab.name}' has no WaveController component!");
            return false;
        }

        activeWave.onWavesCompleted.AddListener(OnLayoutCompleted);
        activeWave.RestartWaves();
        return true;
    }
    #endregion

    #region Item Wave

    /// <summary>Returns true if enough eligible items exist and wave can start.</summary>
bool TryActivateItemWave()
{
    // Needs at least two eligible blessings and two eligible curses, because selection draws
    // without replacement. It also needs at least four spawn points for the four items.
    int latestLevel = SaveManager.Instance.GetHighestLevelCompleted();

    // Gather all eligible blessings based on level/wave
    List<GameObject> eligibleBlessings = new List<GameObject>();
    foreach (var entry in blessingPool)
    {
        if (entry.requiredLevelCompleted <= latestLevel &&
            entry.requiredWave <= currentWave &&
            entry.prefab != null)
            eligibleBlessings.Add(entry.prefab);
    }

    List<GameObject> eligibleCurses = new List<GameObject>();
    foreach (var entry in cursePool)
    {
        if (entry.requiredLevelCompleted <= latestLevel &&
            entry.requiredWave <= currentWave &&
            entry.prefab != null)
            eligibleCurses.Add(entry.prefab);
    }

    if (eligibleBlessings.Count < 2 || eligibleCurses.Count < 2)
    {
        Debug.LogWarning("Not enough blessings/curses available for item wave – skipping.");
        return false;
    }

    if (itemSpawnPoints.Length < 4)
    {
        Debug.LogError("Need at least 4 item spawn points!");
        return false;
    }

    // Random selection: 2 blessings + 2 curses
    chosenItemsForWave = GenerateRandomItemSelection(eligibleBlessings, eligibleCurses);

    // Counters are reset here, not at spawn time, so a reroll respawns items without restoring its
    // used reroll.
    pickedBlessings = 0;
    pickedCurses = 0;
    rerollsUsedThisWave = 0;
    return true;
}

/// <summary>Picks 2 random blessings, 2 random curses, shuffles them.</summary>
List<GameObject> GenerateRandomItemSelection(List<GameObject> eligibleBlessings, List<GameObject> eligibleCurses)
{
    // Make copies to avoid duplicates when picking without replacement
    List<GameObject> availableBlessings = new List<GameObject>(eligibleBlessings);
    List<GameObject> availableCurses = new List<GameObject>(eligibleCurses);

    // Pick 2 random distinct blessings
    GameObject[] selectedBlessings = new GameObject[2];
    // Each draw removes its entry from the copy, so the two blessings are different list entries.
    // With exactly two eligible, both are taken.
    for (int i = 0; i < 2; i++)
    {
        int rand = Random.Range(0, availableBlessings.Count);
        selectedBlessings[i] = availableBlessings[rand];
        availableBlessings.RemoveAt(rand);
    }

    // Pick 2 random distinct curses
    GameObject[] selectedCurses = new GameObject[2];
    for (int i = 0; i < 2; i++)
    {
        int rand = Random.Range(0, availableCurses.Count);
        selectedCurses[i] = availableCurses[rand];
        availableCurses.RemoveAt(rand);
    }

    // Combine into 4-item list and shuffle randomly
    List<GameObject> combined = new List<GameObject> { selectedBlessings[0], selectedBlessings[1], selectedCurses[0], selectedCurses[1] };
    // Fisher-Yates shuffle
    for (int i = 0; i < combined.Count; i++)
    {
        // Drawing j from i to the end (upper bound exclusive) gives each of the 24 orderings of
        // the four items equal probability.
        int j = Random.Range(i, combined.Count);
        GameObject temp = combined[i];
        combined[i] = combined[j];
        combined[j] = temp;
    }
    return combined;
}
    IEnumerator ItemWaveSpawnRoutine()
    {
        // The flag is set before the first item appears, so a pick can arrive while later items
        // are still spawning.
        itemWaveActive = true;
        spawnedItems.Clear();

        for (int i = 0; i < 4; i++)
        {
            // Items go to spawn points 0 to 3 in order, 0.2 s apart, each with a shake, a sound
            // and an explosion when those are assigned.
            Vector3 spawnPos = itemSpawnPoints[i].position;
            GameObject instance = Instantiate(chosenItemsForWave[i], spawnPos, Quaternion.identity,
                GameObject.Find("TemporaryObjects").transform);
            spawnedItems.Add(instance);

            impulse.GenerateImpulse(1f);
            if (itemSpawn != null) itemSpawn.PlaySound(0.1f, true);
            if (explosion != null) Instantiate(explosion, spawnPos, Quaternion.identity,
                GameObject.Find("TemporaryObjects").transform);

            yield return new WaitForSeconds(0.2f);
        }

        // Because the list is emptied here, a reroll must generate a fresh selection before
        // respawning.
        chosenItemsForWave.Clear();
    }

    /// <summary>Called by EndlessItemController when the player picks it.</summary>
    public bool PickItem(EndlessItemController item)
    {
        Debug.Log($"PickItem called. isBlessing={item.isBlessing}, pickedBlessings={pickedBlessings}, pickedCurses={pickedCurses}, itemWaveActive={itemWaveActive}");
        // Returns true only for an accepted pick. A second pick of the same type, or any pick
        // outside an active item wave, returns false.
        if (!itemWaveActive) return false;

        // Check if player already picked this color
        bool alreadyPicked = false;
        if (item.isBlessing && pickedBlessings >= 1) alreadyPicked = true;
        if (!item.isBlessing && pickedCurses >= 1) alreadyPicked = true;

        if (!alreadyPicked)
        {
            // First pick of this type – accept
            if (item.isBlessing)
                pickedBlessings++;
            else
            {
                pickedCurses++;
                // Count Damocles further
                if (item.isDamoclesCurse) damoclesStacks++;
            }
        }
        else
        {
            return false;
        }

        // Once one blessing and one curse are taken, the item wave ends after the cooldown.
        if (pickedBlessings >= 1 && pickedCurses >= 1)
        {
            StartCoroutine(EndItemWaveCooldown());
        }
        return true;
    }

    IEnumerator EndItemWaveCooldown()
    {
        // Clearing the flag before the wait rejects further picks and rerolls during the cooldown.
        itemWaveActive = false;
        yield return new WaitForSeconds(layoutSwitchCooldown);

        foreach (GameObject item in spawnedItems)
        {
            if (item != null) Destroy(item);
        }
        spawnedItems.Clear();
        Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        GoToNextLayout();
    }
    public bool TryRerollItems()
    {
        // A reroll is allowed only while the item wave is active, before any pick, and while fewer
        // than maxRerolls have been used. With maxRerolls = 1, a second call in the same wave
        // returns false.
        if (!itemWaveActive || rerollsUsedThisWave >= maxRerolls) return false;
        if (pickedBlessings > 0 || pickedCurses > 0) return false;

        rerollsUsedThisWave++;

        // Destroy current item displays
        foreach (var item in spawnedItems)
        {
            if (item != null) Destroy(item);
        }
        spawnedItems.Clear();

        // Generate a fresh set
        int latestLevel = SaveManager.Instance.GetHighestLevelCompleted();
        List<GameObject> eligibleBlessings = new List<GameObject>();
        foreach (var entry in blessingPool)
        {
            if (entry.requiredLevelCompleted <= latestLevel &&
                entry.requiredWave <= currentWave && entry.prefab != null)
                eligibleBlessings.Add(entry.prefab);
        }
        List<GameObject> eligibleCurses = new List<GameObject>();
        foreach (var entry in cursePool)
        {
            if (entry.requiredLevelCompleted <= latestLevel &&
                entry.requiredWave <= currentWave && entry.prefab != null)
                eligibleCurses.Add(entry.prefab);
        }

        if (eligibleBlessings.Count < 2 || eligibleCurses.Count < 2)
        {
            rerollsUsedThisWave--; // undo the reroll
            return false;
        }

        chosenItemsForWave = GenerateRandomItemSelection(eligibleBlessings, eligibleCurses);
        // The respawn coroutine clears and refills spawnedItems, so the destroyed displays are not
        // tracked twice; a spawn still running is stopped so its end does not clear the new items.
        if (itemSpawnRoutine != null) StopCoroutine(itemSpawnRoutine);
        itemSpawnRoutine = StartCoroutine(ItemWaveSpawnRoutine()); // respawn with new items
        return true;
    }
    #endregion

    #region Populate Enemies

    /// <summary>
    /// Replaces each wave's enemyPrefabs with one random eligible enemy per spawn point, so the
    /// array length matches spawnPoints. Waves whose spawnPoints or enemyPrefabs are null are left
    /// unchanged.
    /// </summary>
    void PopulateWavesWithEnemies(WaveController controller)
    {
        int latestLevel = SaveManager.Instance.GetHighestLevelCompleted();
        List<GameObject> eligible = new List<GameObject>();

        foreach (var entry in enemyPool)
        {
            if (entry.requiredLevelCompleted <= latestLevel &&
                entry.requiredWave <= currentWave &&
                entry.enemyPrefab != null)
            {
                eligible.Add(entry.enemyPrefab);
            }
        }

        if (eligible.Count == 0)
        {
            // If nothing meets the requirements, every non-null entry in the pool is used
            // regardless of its gates.
            Debug.LogWarning("No enemies available for current wave/level – using pool anyway.");
            foreach (var entry in enemyPool)
                if (entry.enemyPrefab != null) eligible.Add(entry.enemyPrefab);
        }

        foreach (var wave in controller.waves)
        {
            if (wave.spawnPoints == null || wave.enemyPrefabs == null) continue;
            int count = wave.spawnPoints.Length;
            wave.enemyPrefabs = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                // Each slot draws independently, so repeats are possible: with 3 eligible enemies
                // and 5 spawn points, all 5 slots pick from the same 3.
                wave.enemyPrefabs[i] = eligible[Random.Range(0, eligible.Count)];
            }
        }
    }
    #endregion

    #region Public Debug Helpers

    [ContextMenu("Skip to Next Layout")]
    public void SkipToNextLayout()
    {
        // Stops the active layout's coroutines before hiding it, then advances without
        // incrementing currentWave, so item and boss timing stay where they were.
        if (activeWave != null)
        {
            activeWave.StopAllCoroutines();
            activeWave.gameObject.SetActive(false);
        }
        GoToNextLayout();
    }

    /// <summary>Call this when the player takes damage.</summary>
    public void OnPlayerHit()
    {
        // Marks this layout as hit so its completion won't light the fire, and puts out a fire lit
        // by an earlier flawless layout.
        hasBeenHitThisWave = true;
        if (fire != null)
        {
            fire.SetActive(false);
        }
    }
    #endregion

    #region Leaderboard
    void FetchAndDisplayLeaderboard()
    {
        if (leaderboardText == null) return;
        leaderboardText.text = "Loading leaderboard...";

        if (SteamController.Instance == null || !SteamController.SteamAvailable)
        {
            leaderboardText.text = "Steam not available.";
            return;
        }

        // 1. Fetch top 10
        SteamController.Instance.FetchTopScores(endlessLeaderboardName, 10, (topEntries) =>
        {
            // 2. Fetch player's own rank (around self with 0 radius)
            SteamController.Instance.FetchScoresAroundPlayer(endlessLeaderboardName, 0, (playerEntries) =>
            {
                UpdateLeaderboardText(topEntries, playerEntries);
            }, Steamworks.Data.LeaderboardSort.Descending,
               Steamworks.Data.LeaderboardDisplay.Numeric);
        }, Steamworks.Data.LeaderboardSort.Descending,
           Steamworks.Data.LeaderboardDisplay.Numeric);
    }
    void UpdateLeaderboardText(Steamworks.Data.LeaderboardEntry[] top, Steamworks.Data.LeaderboardEntry[] player)
{
    string display = "<b>TOP 10 WAVES</b>\n\n";
    if (top != null && top.Length > 0)
    {
        foreach (var entry in top)
            display += $"{entry.GlobalRank,2}. {entry.User.Name,-20} Wave {entry.Score}\n";
    }
    else
    {
        display += "No entries yet.\n";
    }

    display += "\n";
    if (player != null && player.Length > 0)
    {
        // Only the first entry of the around-player result is shown as the player's best.
        var e = player[0];
        display += $"<b>Your Best</b>: Wave {e.Score}  (Rank {e.GlobalRank})\n";
    }
    else
    {
        display += "You have no score yet.\n";
    }

    leaderboardText.text = display;
}
    #endregion

    #region Damocles Tracking
    public void IncrementDamoclesStacks()
    {
        damoclesStacks++;
    }
    #endregion

    #region Inner Classes
    /// <summary>
    /// All requirement fields below are compared with &lt;= against the highest completed level and
    /// currentWave, so 0 means available from the start.
    /// </summary>
    [System.Serializable]
    public class EnemyEntry
    {
        public GameObject enemyPrefab;
        public int requiredLevelCompleted;
        public int requiredWave;
    }

    [System.Serializable]
    public class BossLayoutEntry
    {
        public GameObject layoutPrefab;     // The boss wave layout (empty parent with WaveController)
        public int requiredLevelCompleted;
        public int requiredWave;
    }

    [System.Serializable]
    public class ItemPoolEntry
    {
        public GameObject prefab;                    // Blessing or curse item prefab
        public int requiredLevelCompleted;
        public int requiredWave;
    }
    #endregion
}
