/*
 * Loads scenes asynchronously, either replacing everything with one scene or adding a list of
 * level scenes plus an optional persistent scene, while publishing a 0–1 loadProgress and keeping
 * the player's Rigidbody2D frozen. Update starts the additive sequence once when shouldLoadInstant
 * is set, and SwitchScene and LoadScenesAdditive start the same coroutines on demand. The additive
 * coroutine works in phases: queue loads with activation held, release the level scenes, make
 * newScenes[0] active, activate the persistent scene, unload the scene that was active at the
 * start, then wait for ground under the player before unfreezing. Every wait has a real-time or
 * physics-step limit, and the component destroys its own GameObject at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class SceneController : MonoBehaviour
{
    [Header("Single Scene")]
    public string newScene;

    [Header("Additive Scenes")]
    public string[] newScenes;

    [Header("Persistent")]
    public string persistentScene;

    [Header("Checks")]
    public bool shouldLoadInstant;
    /// <summary>
    /// Set once the instant load has started, so Update, which polls every frame, does not launch
    /// the coroutine again.
    /// </summary>
    private bool hasLoadedScene;
    [Header("Progress")]
    public float loadProgress;

    [Header("Safety")]
    public float maxSafetyWaitSeconds = 3f;
    

    private void Update()
    {
        LoadSceneInstant();
    }

    private void LoadSceneInstant()
    {
        if (shouldLoadInstant && !hasLoadedScene)
        {
            StartCoroutine(LoadAndSwitchScenes());
            hasLoadedScene = true;
        }
    }

    public void SwitchScene()
    {
        StartCoroutine(SwitchSingleSceneAsync());
    }

    private IEnumerator SwitchSingleSceneAsync()
    {
        loadProgress = 0f;
        // With activation held, Unity stops this load at progress 0.9, so the value is rescaled to
        // make 0.9 read as 1; for example, a raw 0.45 shows as 0.5.
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(newScene, LoadSceneMode.Single);
        asyncLoad.allowSceneActivation = false;

        while (asyncLoad.progress < 0.9f)
        {
            loadProgress = Mathf.Clamp01(asyncLoad.progress / 0.9f);
            yield return null;
        }

        loadProgress = 1f;
        // Releasing activation lets the load finish and replace the current scenes; the loop below
        // waits for that to complete.
        asyncLoad.allowSceneActivation = true;

        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }

    public void LoadScenesAdditive()
    {
        StartCoroutine(LoadAndSwitchScenes());
    }

    private void FreezePlayer(Rigidbody2D prb)
    {
        if (prb == null) return;
        // Turning off simulation takes the body out of physics so it neither falls nor collides
        // while scenes change; zeroing velocity stops old momentum from carrying over when it
        // resumes.
        prb.simulated = false;
        prb.linearVelocity = Vector2.zero;
    }

    public IEnumerator LoadAndSwitchScenes()
    {
        loadProgress = 0f;

        // Captured before any load so the starting scene can still be unloaded after other scenes
        // become active.
        Scene currentScene = SceneManager.GetActiveScene();

        // --- Player ref (grabbed once; do NOT assume it persists) ---
        PlayerController player = FindFirstObjectByType<PlayerController>();
        // A missing player leaves prb null, which FreezePlayer and every later unfreeze step
        // ignore.
        Rigidbody2D prb = player != null ? player.rb : null;
        FreezePlayer(prb);

        // --- Build op list ---
        List<AsyncOperation> ops = new List<AsyncOperation>();
        List<string> opSceneNames = new List<string>();
        AsyncOperation persistentOp = null;
        bool hasPersistent = false;
        int persistentIndex = -1;

        // Limits in seconds, measured with realtimeSinceStartup so they do not depend on
        // timeScale.
        float perOpLoadTimeout = 1f;
        float activationTimeout = 0.5f;

        for (int i = 0; i < newScenes.Length; i++)
        {
            string sceneName = newScenes[i];
            // The persistent scene is skipped here so it is not queued twice; it is handled below
            // and activated last.
            if (!string.IsNullOrEmpty(persistentScene) && sceneName == persistentScene) continue;

            AsyncOperation op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            // A load that cannot be started returns null and is dropped from both lists, which
            // keeps ops and opSceneNames at matching indexes.
            if (op == null) { Debug.LogWarning($"[SceneController] Failed to start load for '{sceneName}'."); continue; }
            op.allowSceneActivation = false;
            ops.Add(op);
            opSceneNames.Add(sceneName);
        }

        if (!string.IsNullOrEmpty(persistentScene))
        {
            // The persistent scene is loaded only if it is not already present, so one kept from
            // an earlier transition is reused instead of duplicated.
            Scene loaded = SceneManager.GetSceneByName(persistentScene);
            if (!loaded.IsValid() || !loaded.isLoaded)
            {
                persistentOp = SceneManager.LoadSceneAsync(persistentScene, LoadSceneMode.Additive);
                if (persistentOp != null)
                {
                    persistentOp.allowSceneActivation = false;
                    hasPersistent = true;
                }
                else { Debug.LogWarning($"[SceneController] Failed to start persistent load for '{persistentScene}'."); }
            }
        }

        if (hasPersistent && persistentOp != null)
        {
            // Appended last and its index recorded so phases 1 and 2 can skip it while the level
            // scenes activate.
            persistentIndex = ops.Count;
            ops.Add(persistentOp);
            opSceneNames.Add(persistentScene);
        }

        // The start scene is unloaded only when level scenes are listed and it is not the
        // persistent scene; totalOps counts that unload as one step, so two levels, a persistent
        // load and an unload give 4.
        bool willUnloadCurrent = newScenes.Length > 0 && currentScene.name != persistentScene;
        int totalOps = ops.Count + (willUnloadCurrent ? 1 : 0);

        // Nothing to load or unload: newScenes[0] is made active if it is already loaded, and the
        // player is unfrozen at once.
        if (totalOps == 0)
        {
            if (newScenes.Length > 0)
            {
                Scene target = SceneManager.GetSceneByName(newScenes[0]);
                if (target.IsValid() && target.isLoaded) SceneManager.SetActiveScene(target);
            }
            loadProgress = 1f;
            if (prb != null) { prb.linearVelocity = Vector2.zero; prb.simulated = true; }
            yield break;
        }

        // --- Phase 1: hold at 0.9, track progress ---
        for (int i = 0; i < ops.Count; i++)
        {
            // Levels are released one at a time, each after it reaches 0.9 or its timeout, while
            // the persistent op stays held.
            if (i == persistentIndex) continue;
            AsyncOperation op = ops[i];
            if (op == null) continue;

            string sName = i < opSceneNames.Count ? opSceneNames[i] : "index_" + i;
            float start = Time.realtimeSinceStartup;
            while (op.progress < 0.9f)
            {
                if (Time.realtimeSinceStartup - start > perOpLoadTimeout)
                    { Debug.LogWarning($"[SceneController] Level scene '{sName}' timed out at 0.9f. Activating anyway."); break; }

                float progressSum = 0f; int loadedCount = 0;
                for (int k = 0; k < ops.Count; k++)
                {
                    if (k == persistentIndex) continue;
                    AsyncOperation o = ops[k];
                    if (o != null) { progressSum += Mathf.Clamp01(o.progress / 0.9f); loadedCount++; }
                }
                // Averages the level ops over their count plus one slot for a pending unload; for
                // example, levels at raw 0.45 and 0.9 with an unload give (0.5 + 1) / 3 = 0.5.
                loadProgress = loadedCount > 0 ? progressSum / (loadedCount + (willUnloadCurrent ? 1 : 0)) : 0f;
                yield return null;
            }
            op.allowSceneActivation = true;
        }

        // --- Phase 2: wait for level additives to finish (bounded) ---
        float actStart = Time.realtimeSinceStartup;
        bool levelsDone = false;
        while (!levelsDone)
        {
            // After activationTimeout, every unfinished level op is pushed to activate, then six
            // frames pass and the level ops are waited for, so newScenes[0] is loaded when phase 3
            // makes it active.
            if (Time.realtimeSinceStartup - actStart > activationTimeout)
            {
                
                // Names of level scenes that were still unfinished when the timeout hit, used only
                // for the warning.
                List<string> stuck = new List<string>();
                for (int i = 0; i < ops.Count; i++)
                {
                    if (i == persistentIndex) continue;
                    AsyncOperation op = ops[i];
                    if (op != null && !op.isDone)
                    {
                        stuck.Add(i < opSceneNames.Count ? opSceneNames[i] : "index_" + i);
                        op.allowSceneActivation = true;
                    }
                }
                Debug.LogWarning(stuck.Count > 0
                    ? $"[SceneController] Forced activation for: {string.Join(", ", stuck)}"
                    : "[SceneController] Activation timeout — no non-persistent ops found to force.");
                for (int i = 0; i < 6; i++) yield return null;
                // Yielding an AsyncOperation suspends until that load completes, so these level
                // ops are awaited one by one in list order.
                for (int i = 0; i < ops.Count; i++) if (i != persistentIndex && ops[i] != null) yield return ops[i];
                break;
            }

            // Assumes done, then clears the flag if any level op is still running; finished ops
            // count as 1 and the rest as progress / 0.9.
            levelsDone = true;
            float sum = 0f;
            for (int i = 0; i < ops.Count; i++)
            {
                if (i == persistentIndex) continue;
                AsyncOperation op = ops[i];
                if (op != null) { if (!op.isDone) levelsDone = false; sum += op.isDone ? 1f : Mathf.Clamp01(op.progress / 0.9f); }
            }
            // The held persistent op adds its progress to the sum, but its activation waits for
            // phase 3.
            if (persistentIndex >= 0 && persistentIndex < ops.Count) { AsyncOperation bg = ops[persistentIndex]; sum += bg != null ? Mathf.Clamp01(bg.progress / 0.9f) : 0f; }
            // The unload slot stays empty here; for example, one finished level, a persistent op
            // at 0.9 and a pending unload give (1 + 1) / 3 ≈ 0.67.
            loadProgress = totalOps > 0 ? sum / totalOps : 1f;
            yield return null;
        }

        // --- Phase 3: activate target scene, then the persistent scene ---
        if (newScenes.Length > 0)
        {
            // The active scene changes only if newScenes[0] has finished loading; otherwise it
            // stays as it was.
            Scene target = SceneManager.GetSceneByName(newScenes[0]);
            if (target.IsValid() && target.isLoaded) SceneManager.SetActiveScene(target);
        }

        if (persistentIndex >= 0 && persistentIndex < ops.Count)
        {
            AsyncOperation op = ops[persistentIndex];
            if (op != null)
            {
                string sName = persistentIndex < opSceneNames.Count ? opSceneNames[persistentIndex] : persistentScene;
                float start = Time.realtimeSinceStartup;
                // Waits up to perOpLoadTimeout for the persistent load to reach 0.9, and unlike
                // phase 1, the progress sum here includes every op.
                while (op.progress < 0.9f && Time.realtimeSinceStartup - start < perOpLoadTimeout)
                {
                    float sum = 0f;
                    for (int i = 0; i < ops.Count; i++) { AsyncOperation o = ops[i]; if (o != null) sum += o.isDone ? 1f : Mathf.Clamp01(o.progress / 0.9f); }
                    if (totalOps > 0) loadProgress = sum / totalOps;
                    yield return null;
                }
                if (op.progress < 0.9f) { Debug.LogWarning($"[SceneController] Persistent scene '{sName}' did not reach 0.9f. Activating anyway."); }

                // --- yield ONE FRAME before activating the persistent scene ---
                yield return null;

                op.allowSceneActivation = true;
                float pActStart = Time.realtimeSinceStartup;
                while (!op.isDone)
                {
                    // On timeout the wait ends but activation stays allowed, so the scene can
                    // still finish loading after the coroutine moves on.
                    if (Time.realtimeSinceStartup - pActStart > activationTimeout) { Debug.LogWarning("[SceneController] Persistent activation timed out. Forcing."); op.allowSceneActivation = true; break; }
                    float sum = 0f;
                    for (int i = 0; i < ops.Count; i++) { AsyncOperation o = ops[i]; sum += o != null ? (o.isDone ? 1f : Mathf.Clamp01(o.progress / 0.9f)) : 0f; }
                    loadProgress = totalOps > 0 ? sum / totalOps : 1f;
                    yield return null;
                }
                // After one physics step the player is looked up again, so the body frozen from
                // here on is the PlayerController found after the persistent scene activated.
                yield return new WaitForFixedUpdate();
                player = FindFirstObjectByType<PlayerController>();
                prb = player != null ? player.rb : null;
                FreezePlayer(prb);
            }
        }

        // --- Phase 3b: protect transition script from object it's about to destroy; unload old scene ---
        if (willUnloadCurrent) DontDestroyOnLoad(gameObject);

        if (willUnloadCurrent)
        {
            // Progress adds the unload's own progress as the last totalOps slot, and the wait ends
            // after activationTimeout plus 5 seconds, which is 5.5 s with the defaults.
            AsyncOperation op = SceneManager.UnloadSceneAsync(currentScene);
            float pActStart = Time.realtimeSinceStartup;
            while (op != null && !op.isDone)
            {
                if (Time.realtimeSinceStartup - pActStart > activationTimeout + 5f) { Debug.LogWarning("[SceneController] Unload timed out. Continuing."); break; }
                float sum = 0f;
                for (int i = 0; i < ops.Count; i++) { AsyncOperation o = ops[i]; if (o != null) sum += o.isDone ? 1f : Mathf.Clamp01(o.progress / 0.9f); }
                float unloadP = op != null ? op.progress : 0f;
                if (totalOps > 0) loadProgress = (sum + unloadP) / totalOps;
                yield return null;
            }
        }

        // --- Phase 4: safety — wait (bounded) for ground under the player before unfreezing ---
        if (player == null || prb == null)
        {
            // Re-acquire if lost
            player = FindFirstObjectByType<PlayerController>();
            prb = player != null ? player.rb : null;
            FreezePlayer(prb);
        }

        if (player == null || prb == null)
        {
            Debug.LogWarning("[SceneController] Player or Rigidbody missing before safety check. Unfreezing immediately.");
            if (prb != null) { prb.linearVelocity = Vector2.zero; prb.simulated = true; }
        }
        else
        {
            int playerLayer = player.gameObject.layer;

            // Sets every layer bit except the player's, so the downward ray skips the player's own
            // colliders; for example, player layer 3 gives ~8.
            int raycastMask = ~(1 << playerLayer);
            float safetyElapsed = 0f;
            float maxWait = Mathf.Min(maxSafetyWaitSeconds, 6f); // hard cap at 6s

            while (safetyElapsed < maxWait)
            {
                yield return new WaitForFixedUpdate(); // wait for at least one physics step
                // Elapsed time is counted in physics steps of fixedDeltaTime, not wall-clock time.
                safetyElapsed += Time.fixedDeltaTime;

                // Re-validate references every iteration; stop the wait loop early if they are gone.
                if (player == null || prb == null)
                {
                    Debug.LogWarning("[SceneController] Player or Rigidbody lost during ground check. Breaking.");
                    break;
                }

                // Any collider within 200 units straight below the body's position ends the wait
                // early.
                RaycastHit2D hit = Physics2D.Raycast(prb.position, Vector2.down, 200f, raycastMask);
                if (hit.collider != null) break;
            }

            // Reached only when no ground was hit within maxWait; an early break leaves
            // safetyElapsed below maxWait.
            if (safetyElapsed >= maxWait)
            {
                Debug.LogWarning($"[SceneController] Ground raycast timed out for '{SceneManager.GetActiveScene().name}'. Proceeding anyway.");
            }
        }

        // The body found last is unfrozen whether or not ground was found.
        if (prb != null)
        {
            prb.linearVelocity = Vector2.zero;
            prb.simulated = true;
        }

        loadProgress = 1f;
        // Ends the sequence by destroying this object; when the start scene was unloaded, the
        // object was first moved to DontDestroyOnLoad so it lived long enough to get here.
        Destroy(gameObject);
    }
}
