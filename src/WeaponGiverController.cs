/*
 * A floating pickup that gives the player a named weapon once. On first contact it plays a sound,
 * hides its sprites, spawns a text popup under "TemporaryObjects" and flags a WeaponWallController
 * to destroy itself. It then takes the weapon from the inventory, falling back to the default gun.
 * If a child of "PersistentWeapons" already matches, that inventory entry is marked equipped and
 * its slot selected. Otherwise, with two or more weapons held, one is removed before the new
 * weapon spawns and is selected. Both paths use WeaponController's non-public members by
 * reflection, save, and destroy the pickup after the sound's clip length.
 */
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

public class WeaponGiverController : MonoBehaviour
{
    [Header("References")]
    public GameObject textPopup;
    public SpriteRenderer sprite;
    public SpriteRenderer spriteShadow;
    PlayerController player;

    [Header("Sound References")]
    public SoundEffects weaponAcquire;

    [Header("Weapon Index")]
    public string weaponRef;

    [Header("Animation")]
    Vector3 startPos;

    [Header("Checks")]
    bool hasGaveWeapon = false;

    void Start()
    {
        Init();
    }

    void Init()
    {
        player = FindAnyObjectByType<PlayerController>();
        startPos = transform.position;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player" && !hasGaveWeapon)
        {
            GiveWeapon();
            hasGaveWeapon = true;
        }
    }

    void Update()
    {
        BobUpAndDown();
    }

    void BobUpAndDown()
    {
        // sin(π·t) × 0.5 gives one full bob every 2 s, moving up to 0.5 units above and below
        // startPos.
        float yOffset = Mathf.Sin(Time.time * Mathf.PI * 2 * 0.5f) * 0.5f;
        transform.position = startPos + new Vector3(0, yOffset, 0);
    }
    void GiveWeapon()
    {
        weaponAcquire.PlaySound(0.1f);

        sprite.enabled = false;
        spriteShadow.enabled = false;

        // The popup appears 1 unit left of and 1 unit above the pickup. The two-argument
        // constructor sets z to 0.
        Vector3 textPopupPos = new Vector3(transform.position.x-1f, transform.position.y+1f);
        GameObject parent = GameObject.Find("TemporaryObjects");

        Instantiate(textPopup, textPopupPos, Quaternion.identity, parent.transform);

        // Only the first WeaponWallController found is flagged. It destroys itself on its next
        // Update.
        if(FindFirstObjectByType<WeaponWallController>() != null)
        {
            FindFirstObjectByType<WeaponWallController>().shouldDestroy = true;
        }

        var inven = FindFirstObjectByType<InventoryController>();
        GameObject selectedWeaponGO = inven.GetWeaponByName(weaponRef);
        if (selectedWeaponGO == null)
        {
            Debug.LogWarning($"Weapon '{weaponRef}' not found, defaulting to gun.");
            selectedWeaponGO = inven.gun;
        }
        var selectedInven = selectedWeaponGO.GetComponent<InventoryWeaponController>();

        GameObject persistentParent = GameObject.Find("PersistentWeapons");

        // A snapshot of the currently held weapons, so the indices below stay fixed while one of
        // them is destroyed.
        List<GameObject> children = new List<GameObject>();
        if (persistentParent != null)
        {
            foreach (Transform child in persistentParent.transform)
            {
                children.Add(child.gameObject);
            }
        }

        if (selectedInven != null && selectedInven.weapon != null && children.Count > 0)
        {
            var weaponName = selectedInven.weapon.name;
            bool found = false;
            int foundIndex = -1;
            
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i] == null) continue;
                // After "(Clone)" is stripped, names match by prefix in either direction. For
                // example, child "Shotgun" matches a weapon named "Shotgun" or "ShotgunMk2".
                var childName = children[i].name.Replace("(Clone)", "").Trim();
                if (childName.StartsWith(weaponName) || weaponName.StartsWith(childName))
                {
                    found = true;
                    foundIndex = i;
                    break;
                }
            }

            if (found)
            {
                // FindObjectsOfTypeAll also returns inactive objects. Every entry whose weapon
                // name equals or starts with the selected one is marked spawned and equipped.
                foreach (var invW in Resources.FindObjectsOfTypeAll<InventoryWeaponController>())
                {
                    if (invW == null || invW.weapon == null) continue;
                    if (invW.weapon.name == selectedInven.weapon.name || invW.weapon.name.StartsWith(selectedInven.weapon.name))
                    {
                        invW.hasSpawnedWeapon = true;
                        invW.isEquipped = true;
                    }
                }

                var weaponController = FindAnyObjectByType<WeaponController>();
                if (weaponController != null)
                {
                    System.Type wcType = typeof(WeaponController);
                    // These strings must match WeaponController's non-public members. A missing
                    // method is skipped through ?., but a missing field makes the following
                    // GetValue or SetValue call throw.
                    var methodInfo = wcType.GetMethod("RefreshEquippedList", BindingFlags.NonPublic | BindingFlags.Instance);
                    methodInfo?.Invoke(weaponController, null);

                    var equippedField = wcType.GetField("equippedWeapons", BindingFlags.NonPublic | BindingFlags.Instance);
                    List<GameObject> equipped = (List<GameObject>)equippedField.GetValue(weaponController);
                    // The child index is used directly as the equipped-list index, and only when
                    // it is in range for that list.
                    if (equipped != null && foundIndex >= 0 && foundIndex < equipped.Count)
                    {
                        var curIdxField = wcType.GetField("currentWeaponIndex", BindingFlags.NonPublic | BindingFlags.Instance);
                        curIdxField.SetValue(weaponController, foundIndex);
                    }

                    var setActiveMethod = wcType.GetMethod("UpdateWeaponActiveStates", BindingFlags.NonPublic | BindingFlags.Instance);
                    setActiveMethod?.Invoke(weaponController, null);
                }

                selectedInven.hasSpawnedWeapon = true;
                selectedInven.isEquipped = true;
                SaveManager.Instance.Save();

                // Delaying the destroy by the clip length lets the acquire sound finish playing.
                Destroy(this.gameObject, weaponAcquire.sound.clip.length);

                return;
            }
        }

        GameObject weaponToDestroy = null;

        // With two or more weapons held, one is removed before the new weapon spawns.
        if (children.Count >= 2)
        {
            int lastIndex = -1;
            var weaponControllerExisting = FindAnyObjectByType<WeaponController>();
            if (weaponControllerExisting != null)
            {
                var fi = typeof(WeaponController).GetField("currentWeaponIndex", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fi != null)
                {
                    object val = fi.GetValue(weaponControllerExisting);
                    if (val is int idxVal)
                    {
                        // The current index is clamped to the snapshot. For example, 5 with two
                        // children becomes 1.
                        lastIndex = Mathf.Clamp(idxVal, 0, children.Count - 1);
                    }
                }
            }

            // If WeaponController or its field can't be read, the first active child is used, and
            // index 0 after that.
            if (lastIndex == -1)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    if (children[i].activeSelf)
                    {
                        lastIndex = i;
                        break;
                    }
                }
            }

            if (lastIndex == -1)
            {
                lastIndex = 0;
            }

            int indexToRemove = lastIndex;
            if (children[lastIndex] != null && selectedInven != null && selectedInven.weapon != null)
            {
                // If the current slot already holds the selected weapon by name, the other of the
                // first two slots is removed instead. For example, a current slot of 0 removes
                // slot 1.
                if (children[lastIndex].name.Contains(selectedInven.weapon.name))
                {
                    indexToRemove = (lastIndex == 0) ? 1 : 0;
                }
                else
                {
                    indexToRemove = lastIndex;
                }
            }

            weaponToDestroy = children[indexToRemove];

            InventoryWeaponController inventoryWeapon = null;
            // Two passes, both skipping the selected entry. The first prefers an entry that is
            // equipped and spawned and whose weapon name appears in the removed object's name. The
            // second accepts any entry whose name matches.
            var allInvW = Resources.FindObjectsOfTypeAll<InventoryWeaponController>();
            foreach (var w in allInvW)
            {
                if (w == null || w.weapon == null) continue;
                if (w == selectedInven) continue;
                if (weaponToDestroy.name.Contains(w.weapon.name))
                {
                    if (w.isEquipped && w.hasSpawnedWeapon)
                    {
                        inventoryWeapon = w;
                        break;
                    }

                    continue;
                }
            }

            if (inventoryWeapon == null)
            {
                foreach (var w in allInvW)
                {
                    if (w == null || w.weapon == null) continue;
                    if (w == selectedInven) continue;
                    if (weaponToDestroy.name.Contains(w.weapon.name))
                    {
                        inventoryWeapon = w;
                        break;
                    }
                }
            }

            if (inventoryWeapon != null)
            {
                inventoryWeapon.hasSpawnedWeapon = false;
                inventoryWeapon.isEquipped = false;
            }

            if (parent != null && weaponToDestroy != null)
            {
                // The weapon is moved out of "PersistentWeapons" and deactivated at once, because
                // Destroy only takes effect at the end of the frame.
                weaponToDestroy.transform.SetParent(parent.transform);
            }

            if (weaponToDestroy != null)
            {
                weaponToDestroy.SetActive(false);
                Destroy(weaponToDestroy);
                weaponToDestroy = null;
            }
        }

        // Activated before SpawnWeapon so the spawn runs on an active object.
        selectedInven.gameObject.SetActive(true);
        selectedInven.isEquipped = true;
        selectedInven.SpawnWeapon();

        var weaponControllerAfter = FindAnyObjectByType<WeaponController>();
        if (weaponControllerAfter != null)
        {
            System.Type wcType = typeof(WeaponController);
            var methodInfo = wcType.GetMethod("RefreshEquippedList", BindingFlags.NonPublic | BindingFlags.Instance);
            methodInfo?.Invoke(weaponControllerAfter, null);

            var equippedField = wcType.GetField("equippedWeapons", BindingFlags.NonPublic | BindingFlags.Instance);
            List<GameObject> equipped = (List<GameObject>)equippedField.GetValue(weaponControllerAfter);

            int idx = 0;
            int foundIdx = -1;

            if (equipped != null)
            {
                // Finds the first equipped entry whose name contains the new weapon's name.
                for (int i = 0; i < equipped.Count; i++)
                {
                    if (equipped[i] == null) continue;
                    if (selectedInven != null && selectedInven.weapon != null && equipped[i].name.Contains(selectedInven.weapon.name))
                    {
                        foundIdx = i;
                        break;
                    }
                }
            }

            if (foundIdx != -1)
            {
                idx = foundIdx;
            }
            else
            {
                // Falls back to the last index: count 3 gives 2, and an empty list gives 0.
                idx = Mathf.Clamp(Mathf.Max(0, equipped.Count - 1), 0, Mathf.Max(0, equipped.Count - 1));
            }

            var curIdxField = wcType.GetField("currentWeaponIndex", BindingFlags.NonPublic | BindingFlags.Instance);
            curIdxField.SetValue(weaponControllerAfter, idx);

            var setActiveMethod = wcType.GetMethod("UpdateWeaponActiveStates", BindingFlags.NonPublic | BindingFlags.Instance);
            setActiveMethod?.Invoke(weaponControllerAfter, null);
        }

        // The flags are set before Save, so the saved state records the new weapon as equipped.
        selectedInven.hasSpawnedWeapon = true;
        selectedInven.isEquipped = true;
        SaveManager.Instance.Save();

        Destroy(this.gameObject, weaponAcquire.sound.clip.length);
    }

}
