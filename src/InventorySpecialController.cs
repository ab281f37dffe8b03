/*
 * Represents one inventory special, of which at most one may be equipped. Toggling it unequips any
 * other, pulses and wobbles its sprite, tints its highlight, and writes this special into the
 * WeaponController's currentSpecial slot or clears it. The WeaponController reference is found
 * only by RestoreEquipState, a coroutine started in Start that waits until one exists. Toggles
 * made before then change isEquipped but assign nothing. SaveManager saves after every toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

/// <summary>
/// This script is attached to each special object in the inventory.
/// Handles the selection (depressed) state visually and a temporary
/// scaling pump animation when selected.
/// </summary>
public class InventorySpecialController : MonoBehaviour
{
    [Header("References")]
    public GameObject objSprite; // The visual object to rotate and scale
    public Image highlight;

    /// <summary>
    /// Null until RestoreEquipState finds one. Until then, the assign and remove helpers return
    /// without doing anything.
    /// </summary>
    WeaponController weaponController;

    [Header("Sound References")]
    public SoundEffects equip;

    [Header("Special")]
    public GameObject special;

    [Header("Visual")]
    public float rotationSpeed = 90f;

    [Header("Equipped")]
    public bool isEquipped = false;
    /// <summary>
    /// Only one special may be equipped at a time.
    /// </summary>
    int equipLimit = 1;

    private float rotationPhase;
    private Coroutine pumpCoroutine;
    private Vector3 originalSpriteScale;

    void Awake()
    {
        rotationPhase = Random.Range(0f, Mathf.PI * 2);
        if (objSprite != null)
        {
            originalSpriteScale = objSprite.transform.localScale;
        }
    }

    void Start()
    {
        StartCoroutine(RestoreEquipState());
    }

    void Update()
    {
        Rotate();
        SetHighlightColor();
    }

    void Rotate()
    {
        // At the default speed of 90, each axis tilts between -90 and 90 degrees, with a random
        // per-item phase.
        float wobbleX = Mathf.Sin(Time.time + rotationPhase);
        float wobbleY = Mathf.Cos(Time.time + rotationPhase);

        Quaternion targetRotation = Quaternion.Euler(
            wobbleX * rotationSpeed,
            wobbleY * rotationSpeed,
            transform.eulerAngles.z
        );

        objSprite.transform.rotation = targetRotation;
    }

    public void SetOppositeEquipped()
    {
        if (!isEquipped)
        {
            var allSpecials = FindObjectsByType<InventorySpecialController>(FindObjectsSortMode.None);
            int currentEquipped = allSpecials.Count(s => s.isEquipped);
            // Unequips every other equipped special and clears each one's weapon assignment before
            // this one is equipped.
            if (currentEquipped >= equipLimit)
            {
                var equippedSpecials = allSpecials.Where(s => s.isEquipped && s != this).ToList();
                if (equippedSpecials.Count == 0)
                    return;
                foreach (var s in equippedSpecials)
                {
                    s.isEquipped = false;
                    // Refreshes the tint now rather than waiting for that object's next Update.
                    s.SetHighlightColor();
                    s.RemoveAssignmentFromWeaponController();
                }
            }
        }

        isEquipped = !isEquipped;
        // The pulse restarts from the original scale on every toggle, and only while the object is
        // active.
        equip.PlaySound(0.2f, true);

        if (pumpCoroutine != null)
            StopCoroutine(pumpCoroutine);

        if (gameObject.activeInHierarchy && objSprite != null)
            pumpCoroutine = StartCoroutine(PumpAnimation());

        if (isEquipped)
        {
            AssignToWeaponController();
        }
        else
        {
            RemoveAssignmentFromWeaponController();
        }

        // Persists the new equipped state after every toggle.
        SaveManager.Instance.Save();
    }

    private void AssignToWeaponController()
    {
        if (weaponController == null || special == null)
            return;

        // Overwrites whatever special the weapon previously held.
        weaponController.currentSpecial = special;
    }

    private void RemoveAssignmentFromWeaponController()
    {
        if (weaponController == null)
            return;

        // Clears the slot only if it still holds this special, so removing one item cannot erase
        // another's assignment.
        if (weaponController.currentSpecial == special)
        {
            weaponController.currentSpecial = null;
        }
    }

    private void SetHighlightColor()
    {
        Color targetColor = highlight.color;
        targetColor.a = isEquipped ? 0.3f : 0f;
        highlight.color = targetColor;
    }

    private IEnumerator RestoreEquipState()
    {
        // WaitUntil re-checks every frame until a WeaponController is loaded. It is then looked up
        // again to store the reference.
        yield return new WaitUntil(() => FindAnyObjectByType<WeaponController>() != null);
        weaponController = FindAnyObjectByType<WeaponController>();
        SetHighlightColor();
        // Re-applies a loaded equipped state now that the weapon exists.
        if (isEquipped)
        {
            AssignToWeaponController();
        }
    }

    private IEnumerator PumpAnimation()
    {
        if (objSprite == null)
            yield break;

        // Same three 0.05 s phases as the cosmetic pulse: up to 110%, down to 90%, then back to
        // the original scale, in unscaled time.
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
        // Snaps to the exact end scale, because the last lerp step stops short of a fraction of 1.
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
}
