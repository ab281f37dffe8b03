/*
 * Drives one inventory cosmetic slot. It toggles the slot's equipped state, tints its highlight,
 * wobbles and pulses its sprite, and keeps a spawned copy of its cosmetic prefab under a
 * scene-surviving root object named PersistentCosmetics. SetOppositeEquipped is the toggle entry
 * point: it holds to a two-item limit by unequipping another controller, spawns or removes the
 * cosmetic, then asks SaveManager to save. SpawnCosmeticImmediate reuses a root child whose name
 * matches the prefab before it instantiates a new copy. TrySpawnCosmeticRoutine repeats that call
 * once per frame for up to ten frames. Start, OnEnable, ApplySavedState and PostCheckpointRecovery
 * each restart spawning for an equipped item whose cosmetic is missing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This script is attached to each cosmetic object in the inventory. Handles selection state, persistent spawning,
/// and immunity to cosmetic destruction on respawn/reload.
/// </summary>
public class InventoryCosmeticController : MonoBehaviour
{
    [Header("References")]
    public GameObject objSprite;
    public Image highlight;

    [Header("Sound References")]
    public SoundEffects equip;

    [Header("Cosmetic")]
    public GameObject cosmetic;
    /// <summary>
    /// Kept in step with spawnedCosmetic: both are set together on spawn and cleared together on
    /// removal.
    /// </summary>
    public bool hasSpawnedCosmetic = false;
    public GameObject spawnedCosmetic;

    [Header("Visual")]
    public float rotationSpeed = 40f;

    [Header("Equipped")]
    public bool isEquipped = false;
    /// <summary>
    /// Maximum number of cosmetics equipped at once. It is checked against equipped controllers in
    /// SetOppositeEquipped and against active children of the persistent root in
    /// SpawnCosmeticImmediate.
    /// </summary>
    int equipLimit = 2;

    /// <summary>
    /// A random phase per instance, so several items on screen do not wobble in sync.
    /// </summary>
    private float rotationPhase;
    private Coroutine pumpCoroutine;
    /// <summary>
    /// Holds the single retry routine for this controller. Every start site stops the previous
    /// routine first, and the routine sets this back to null when it ends.
    /// </summary>
    public Coroutine trySpawnCoroutine;

    /// <summary>
    /// Captured once here. PumpAnimation scales relative to this value and ends on it, so an
    /// interrupted pump cannot drift the base scale.
    /// </summary>
    private Vector3 originalSpriteScale;

    private void Awake()
    {
        rotationPhase = Random.Range(0f, Mathf.PI * 2);
        // Reset on creation so serialized values cannot report a spawned copy this instance does
        // not own.
        hasSpawnedCosmetic = false;
        spawnedCosmetic = null;

        if (objSprite != null)
        {
            originalSpriteScale = objSprite.transform.localScale;
        }

        SetHighlightColorImmediate();
    }

    void Start()
    {
        // Start and OnEnable both launch the retry routine. Stopping any running routine first
        // keeps only one active.
        if (isEquipped && !hasSpawnedCosmetic && cosmetic != null)
        {
            if (trySpawnCoroutine != null) StopCoroutine(trySpawnCoroutine);
            trySpawnCoroutine = StartCoroutine(TrySpawnCosmeticRoutine());
        }
    }

    void OnEnable()
    {
        if (isEquipped && !hasSpawnedCosmetic && cosmetic != null)
        {
            if (trySpawnCoroutine != null) StopCoroutine(trySpawnCoroutine);
            trySpawnCoroutine = StartCoroutine(TrySpawnCosmeticRoutine());
        }
    }

    void Update()
    {
        Rotate();
        SetHighlightColor();
    }

    void OnDestroy()
    {
        // Removing the inventory entry also destroys its worn copy under the persistent root.
        if (spawnedCosmetic != null)
            DestroyImmediate(spawnedCosmetic);
        hasSpawnedCosmetic = false;
    }

    void Rotate()
    {
        // Example: with phase 0 at time 0, wobbleX is 0 and wobbleY is 1, giving tilts of 0 and 40
        // degrees at the default speed. Each axis swings between ±rotationSpeed degrees over a
        // 2π-second cycle, and Z keeps this object's own angle.
        float wobbleX = Mathf.Sin(Time.time + rotationPhase);
        float wobbleY = Mathf.Cos(Time.time + rotationPhase);

        Quaternion targetRotation = Quaternion.Euler(
            wobbleX * rotationSpeed,
            wobbleY * rotationSpeed,
            transform.eulerAngles.z
        );

        if (objSprite != null)
            objSprite.transform.rotation = targetRotation;
    }

    public void SetOppositeEquipped()
    {
        if (!isEquipped)
        {
            // Counts the active, loaded controllers that are currently equipped.
            var allCosmetics = FindObjectsByType<InventoryCosmeticController>(FindObjectsSortMode.None);
            int currentEquipped = allCosmetics.Count(c => c.isEquipped);

            // With a limit of 2 and two already equipped, equipping a third unequips the first
            // other equipped controller returned. The order is unspecified with SortMode.None. If
            // no other controller is equipped, the method returns without toggling.
            if (currentEquipped >= equipLimit)
            {
                InventoryCosmeticController toUnequip = allCosmetics.FirstOrDefault(c => c.isEquipped && c != this);
                if (toUnequip != null)
                {
                    toUnequip.isEquipped = false;
                    toUnequip.SetHighlightColorImmediate();
                    toUnequip.RemoveCosmeticImmediate();
                }
                else
                {
                    return;
                }
            }
        }

        // When the slot was already equipped, the limit check is skipped and this simply unequips
        // it.
        isEquipped = !isEquipped;
        SetHighlightColorImmediate();
        equip?.PlaySound(0.2f, false);

        // Restarts the pulse so that repeated clicks begin again from the original scale.
        if (pumpCoroutine != null)
            StopCoroutine(pumpCoroutine);

        // StartCoroutine needs an active object, so inactive slots skip the pulse.
        if (gameObject.activeInHierarchy && objSprite != null)
            pumpCoroutine = StartCoroutine(PumpAnimation());

        if (isEquipped)
        {
            // Tries to spawn immediately, with the retry routine as a backup. If the spawn already
            // succeeded, the routine exits on its first pass.
            SpawnCosmeticImmediate();
            if (trySpawnCoroutine != null) StopCoroutine(trySpawnCoroutine);
            trySpawnCoroutine = StartCoroutine(TrySpawnCosmeticRoutine());
        }
        else
        {
            RemoveCosmeticImmediate();
        }

        // Persists the new equipped state. The null-conditional lets toggling work without a
        // SaveManager present.
        SaveManager.Instance?.Save();
    }

    public void SpawnCosmeticImmediate()
    {
        if (cosmetic == null) return;
        if (!isEquipped) return;
        if (hasSpawnedCosmetic && spawnedCosmetic != null) return;

        // The root is created once and marked DontDestroyOnLoad, so spawned cosmetics survive
        // scene loads.
        GameObject persistentRoot = GameObject.Find("PersistentCosmetics");
        if (persistentRoot == null)
        {
            persistentRoot = new GameObject("PersistentCosmetics");
            DontDestroyOnLoad(persistentRoot);
        }

        // Only active children count toward the limit.
        int persistentCount = 0;
        foreach (Transform child in persistentRoot.transform)
        {
            if (child != null && child.gameObject.activeSelf)
                persistentCount++;
        }

        // When the root already holds the limit or more active cosmetics, the method first adopts
        // an existing child with this prefab's name.
        if (persistentCount >= equipLimit)
        {
            bool foundInPersistent = false;
            foreach (Transform child in persistentRoot.transform)
            {
                if (child.name == cosmetic.name)
                {
                    spawnedCosmetic = child.gameObject;
                    spawnedCosmetic.SetActive(true);
                    hasSpawnedCosmetic = true;
                    foundInPersistent = true;
                    break;
                }
            }
            if (!foundInPersistent)
            {
                // With no name match, another controller is unequipped only when more than the
                // limit are equipped. For example, with three equipped and a limit of 2, one other
                // is removed. With exactly 2 equipped, nothing is unequipped.
                List<InventoryCosmeticController> equippedCosmetics = FindObjectsByType<InventoryCosmeticController>(FindObjectsSortMode.None)
                    .Where(c => c.isEquipped).ToList();
                if (equippedCosmetics.Count > equipLimit)
                {
                    foreach (var c in equippedCosmetics)
                    {
                        if (c != this)
                        {
                            c.isEquipped = false;
                            c.SetHighlightColorImmediate();
                            c.RemoveCosmeticImmediate();
                            break;
                        }
                    }
                }
            }
        }

        // The name comparison works because clones are renamed to the prefab name below, which
        // drops Unity's "(Clone)" suffix.
        string cosmeticName = cosmetic.name;
        foreach (Transform child in persistentRoot.transform)
        {
            if (child.name == cosmeticName)
            {
                spawnedCosmetic = child.gameObject;
                spawnedCosmetic.SetActive(true);
                hasSpawnedCosmetic = true;
                return;
            }
        }

        // Parenting under the persistent root makes the copy share that root's survival across
        // scene loads.
        spawnedCosmetic = Instantiate(cosmetic, persistentRoot.transform);
        spawnedCosmetic.name = cosmetic.name;
        hasSpawnedCosmetic = true;
    }

    public void RemoveCosmeticImmediate()
    {
        // Does nothing when nothing was spawned. Destroying the copy ensures a later spawn cannot
        // reuse it by name.
        if (!hasSpawnedCosmetic) return;
        if (spawnedCosmetic != null)
        {
            DestroyImmediate(spawnedCosmetic);
            spawnedCosmetic = null;
        }
        hasSpawnedCosmetic = false;
    }

    /// <summary>
    /// Runs every frame from Update, so alpha follows isEquipped even when another path changes it
    /// directly.
    /// </summary>
    private void SetHighlightColor()
    {
        if (highlight == null) return;

        Color targetColor = highlight.color;
        // Alpha becomes 0.3 when equipped and 0 otherwise. RGB is left unchanged.
        targetColor.a = isEquipped ? 0.3f : 0f;
        highlight.color = targetColor;
    }

    /// <summary>
    /// Same calculation, exposed publicly so other controllers can refresh the tint right after
    /// changing isEquipped.
    /// </summary>
    public void SetHighlightColorImmediate()
    {
        if (highlight == null) return;

        Color colorTarget = highlight.color;
        colorTarget.a = isEquipped ? 0.3f : 0f;
        highlight.color = colorTarget;
    }

    private IEnumerator PumpAnimation()
    {
        if (objSprite == null)
            yield break;

        // The pulse has three 0.05 s phases: 100% to 110%, 110% to 90%, then back to 100%, about
        // 0.15 s in total. Unscaled time keeps it playing when timeScale is 0.
        Vector3 upScale = originalSpriteScale * 1.1f;
        Vector3 downScale = originalSpriteScale * 0.9f;

        float singlePhase = 0.05f;
        float t;

        t = 0f;
        while (t < singlePhase)
        {
            objSprite.transform.localScale = Vector3.Lerp(originalSpriteScale, upScale, t / singlePhase);
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        // The last lerp step stops short of t/singlePhase = 1, so each phase snaps to its exact
        // end scale.
        objSprite.transform.localScale = upScale;

        t = 0f;
        while (t < singlePhase)
        {
            objSprite.transform.localScale = Vector3.Lerp(upScale, downScale, t / singlePhase);
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        objSprite.transform.localScale = downScale;

        t = 0f;
        while (t < singlePhase)
        {
            objSprite.transform.localScale = Vector3.Lerp(downScale, originalSpriteScale, t / singlePhase);
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        objSprite.transform.localScale = originalSpriteScale;

        pumpCoroutine = null;
    }

    public IEnumerator TrySpawnCosmeticRoutine()
    {
        if (cosmetic == null || !isEquipped)
        {
            trySpawnCoroutine = null;
            yield break;
        }

        int attempts = 0;
        // Makes up to ten attempts, one per frame. The loop stops early if the slot is unequipped
        // or the cosmetic is cleared.
        while (attempts < 10)
        {
            if (!isEquipped || cosmetic == null)
                break;

            SpawnCosmeticImmediate();

            if (hasSpawnedCosmetic && spawnedCosmetic != null)
            {
                trySpawnCoroutine = null;
                yield break;
            }

            attempts++;
            yield return null;
        }
        // After ten failed attempts the routine gives up without logging anything.
        trySpawnCoroutine = null;
    }

    /// <summary>
    /// Applies loaded save data. Activating the object runs OnEnable, which may already start the
    /// retry routine; the null check below then avoids launching a second one.
    /// </summary>
    public void ApplySavedState(bool equipped, bool active)
    {
        isEquipped = equipped;
        gameObject.SetActive(active);
        SetHighlightColorImmediate();

        if (isEquipped && !hasSpawnedCosmetic)
        {
            SpawnCosmeticImmediate();
            if (!hasSpawnedCosmetic && trySpawnCoroutine == null)
            {
                trySpawnCoroutine = StartCoroutine(TrySpawnCosmeticRoutine());
            }
        }
        else if (!isEquipped && hasSpawnedCosmetic)
        {
            RemoveCosmeticImmediate();
        }
    }

    /// <summary>
    /// Respawns the copy for an equipped slot whose spawned object is gone or never registered.
    /// Unequipped slots are left untouched.
    /// </summary>
    public void PostCheckpointRecovery()
    {
        if (isEquipped)
        {
            if (spawnedCosmetic == null || !hasSpawnedCosmetic)
            {
                SpawnCosmeticImmediate();
                if (!hasSpawnedCosmetic)
                {
                    if (trySpawnCoroutine != null) StopCoroutine(trySpawnCoroutine);
                    trySpawnCoroutine = StartCoroutine(TrySpawnCosmeticRoutine());
                }
            }
        }
    }
}
