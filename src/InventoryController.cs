using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Controls item inventory panel with weapons, specials, and cosmetics.
/// Manages item equipping, inventory opening/closing, and navigation with left/right D-pad buttons.
/// </summary>
public class InventoryController : MonoBehaviour {
    // ═══════════════════════════════════════════════════════════════════════════
    // WEAPON INDEX
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Weapon Index")]
    public GameObject gun;
    public GameObject shotgun;
    public GameObject flamethrower;
    public GameObject sword;
    public GameObject ak;
    public GameObject minigun;
    public GameObject handgun;
    public GameObject rpg;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // TABS
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Tabs")]
    public GameObject weaponsTab;
    public GameObject specialsTab;
    public GameObject cosmeticsTab;
    private int currentTab = 0;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // EVENT SYSTEM
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Event System")]
    public GameObject firstSelectWeapon;
    public GameObject firstSelectSpecial;
    public GameObject firstSelectCosmetic;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // REFERENCES
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("References")]
    public GameObject childCanvas;
    public Animator anim;
    private PlayerController player;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // SOUND REFERENCES
    // ═══════════════════════════════════════════════════════════════════════════
    [Header("Sound References")]
    public SoundEffects open;
    
    // ═══════════════════════════════════════════════════════════════════════════
    // INITIALIZATION
    // ═══════════════════════════════════════════════════════════════════════════
    
    /// <summary>
    /// Initializes inventory on scene start.
    /// </summary>
    void Start() {
        Init();
    }
    
    /// <summary>
    /// Handles inventory open/close and input navigation.
    /// </summary>
    void Update() {
        OpenAndCloseInventory();
        // Tab input is only read while the panel is open, and only after the open or close check,
        // so the press that opens the panel cannot also switch tabs.
        if (childCanvas.activeSelf) {
            HandleTabInput();
        }
    }
    
    /// <summary>
    /// Finds player reference, applies saved values, and sets up initial inventory state.
    /// Immediately spawns equipped weapons and cosmetics after loading.
    /// </summary>
    private void Init() {
        player = FindAnyObjectByType<PlayerController>();
        // Saved values are applied before the coroutines start, so the equip flags the coroutines
        // read already reflect the save.
        SaveManager.Instance.ApplyLoadedValues();
        
        // The panel always starts closed, on the weapons tab.
        childCanvas.SetActive(false);
        currentTab = 0;
        UpdateTabVisuals();
        
        // Immediate spawn everything without waiting
        StartCoroutine(ImmediateWeaponCheck());
        StartCoroutine(ImmediateCosmeticCheck());
        StartCoroutine(DeferredSpawnCheck());
    }
    
    /// <summary>
    /// Immediately spawns weapons that are equipped after scene load.
    /// </summary>
    private IEnumerator ImmediateWeaponCheck() {
        // Waiting one frame lets child items run their own Start before the equip state is
        // reconciled.
        yield return null;
        
        // Passing true includes items on inactive tabs, which are hidden by UpdateTabVisuals.
        InventoryWeaponController[] allWeapons = GetComponentsInChildren<InventoryWeaponController>(true);
        foreach (InventoryWeaponController weapon in allWeapons) {
            if (weapon != null && weapon.isEquipped && !weapon.hasSpawnedWeapon) {
                weapon.SpawnWeaponImmediate();
            } else if (weapon != null && !weapon.isEquipped && weapon.hasSpawnedWeapon) {
                weapon.RemoveWeaponImmediate();
            }
        }
    }
    
    /// <summary>
    /// Immediately spawns cosmetics that are equipped after scene load.
    /// </summary>
    private IEnumerator ImmediateCosmeticCheck() {
        yield return null;
        
        InventoryCosmeticController[] allCosmetics = GetComponentsInChildren<InventoryCosmeticController>(true);
        foreach (InventoryCosmeticController cosmetic in allCosmetics) {
            if (cosmetic != null && cosmetic.isEquipped && !cosmetic.hasSpawnedCosmetic) {
                cosmetic.SpawnCosmeticImmediate();
            } else if (cosmetic != null && !cosmetic.isEquipped && cosmetic.hasSpawnedCosmetic) {
                cosmetic.RemoveCosmeticImmediate();
            }
        }
    }
    
    /// <summary>
    /// Fallback coroutine to spawn weapons and cosmetics if they weren't spawned immediately.
    /// </summary>
    private IEnumerator DeferredSpawnCheck() {
        // This waits four frames before retrying, and it only ever spawns. Nothing is removed on
        // this pass.
        for (int i = 0; i < 4; i++) {
            yield return null;
        }
        
        // Double-check weapons
        InventoryWeaponController[] allWeapons = GetComponentsInChildren<InventoryWeaponController>(true);
        foreach (InventoryWeaponController weapon in allWeapons) {
            if (weapon != null && weapon.isEquipped && !weapon.hasSpawnedWeapon) {
                weapon.SpawnWeaponImmediate();
            }
        }
        
        // Double-check cosmetics
        InventoryCosmeticController[] allCosmetics = GetComponentsInChildren<InventoryCosmeticController>(true);
        foreach (InventoryCosmeticController cosmetic in allCosmetics) {
            if (cosmetic != null && cosmetic.isEquipped && !cosmetic.hasSpawnedCosmetic) {
                cosmetic.SpawnCosmeticImmediate();
            }
        }
    }
    
    /// <summary>
    /// Opens and closes inventory panel with Inventory button or Back button to close.
    /// </summary>
    private void OpenAndCloseInventory() {
        // Don't process inventory if Steam overlay is open
        if (SteamController.OverlayOpen) {
            return;
        }
        
        PlayerInputController.InventoryMapActions inventoryActions = this.player.input.InventoryMap;
        PlayerInputController playerInputs = this.player.input;
        
        if (!childCanvas.activeSelf) {
            // Open inventory - press Inventory button
            if (inventoryActions.Inventory.WasPressedThisFrame()) {
                open.PlaySound(0.1f);
                childCanvas.SetActive(true);
                anim.Play("Base Layer.inventoryOpen");
                // Gameplay maps are switched off while the panel is open, but InventoryMap stays
                // active so that the close input can still be read.
                playerInputs.BaseMap.Disable();
                playerInputs.GunMap.Disable();
                playerInputs.ShopMap.Disable();
                playerInputs.PauseMap.Disable();
                UpdateTabVisuals();
                SelectFirstInCurrentTab();
            }
        } else {
            // Close inventory - press Inventory button OR Back button
            if (inventoryActions.Inventory.WasPressedThisFrame() || inventoryActions.Back.WasPressedThisFrame()) {
                childCanvas.SetActive(false);
                playerInputs.BaseMap.Enable();
                playerInputs.GunMap.Enable();
                playerInputs.ShopMap.Enable();
                playerInputs.PauseMap.Enable();
            }
        }
    }
    
    /// <summary>
    /// Closes inventory and returns control to gameplay.
    /// Re-enables the base, gun, shop and pause input maps.
    /// </summary>
    public void CloseInventory() {
        PlayerInputController.InventoryMapActions inventoryActions = this.player.input.InventoryMap;
        PlayerInputController playerInputs = this.player.input;
        
        childCanvas.SetActive(false);
        playerInputs.BaseMap.Enable();
        playerInputs.GunMap.Enable();
        playerInputs.ShopMap.Enable();
        playerInputs.PauseMap.Enable();
    }
    
    /// <summary>
    /// Handles navigation input between tabs (left/right D-pad).
    /// </summary>
    private void HandleTabInput() {
        PlayerInputController.InventoryMapActions inventoryActions = this.player.input.InventoryMap;
        
        if (inventoryActions.PreviousTab.WasPressedThisFrame()) {
            SwitchTabLeft();
        } else if (inventoryActions.NextTab.WasPressedThisFrame()) {
            SwitchTabRight();
        }
    }
    
    /// <summary>
    /// Switches to tab on the left.
    /// </summary>
    private void SwitchTabLeft() {
        currentTab--;
        if (currentTab < 0) {
            // Tabs wrap around the three indices, 0 to 2. For example, moving left from weapons
            // goes to cosmetics.
            currentTab = 2;
        }
        UpdateTabVisuals();
        SelectFirstInCurrentTab();
    }
    
    /// <summary>
    /// Switches to tab on the right.
    /// </summary>
    private void SwitchTabRight() {
        currentTab++;
        if (currentTab > 2) {
            currentTab = 0;
        }
        UpdateTabVisuals();
        SelectFirstInCurrentTab();
    }
    
    /// <summary>
    /// Updates tabs visibility based on selected tab.
    /// Only updates visibility if tabs exist (prepared but not required).
    /// </summary>
    private void UpdateTabVisuals() {
        // Only the weapons and specials tabs decide the branch; cosmeticsTab may be unset in both.
        if (weaponsTab != null && specialsTab != null) {
            weaponsTab.SetActive(currentTab == 0);
            specialsTab.SetActive(currentTab == 1);
            if (cosmeticsTab != null) cosmeticsTab.SetActive(currentTab == 2);
        } else {
            if (weaponsTab != null) weaponsTab.SetActive(true);
            if (specialsTab != null) specialsTab.SetActive(false);
            if (cosmeticsTab != null) cosmeticsTab.SetActive(false);
        }
    }
    
    /// <summary>
    /// Selects the first item of the current tab in EventSystem.
    /// </summary>
    private void SelectFirstInCurrentTab() {
        GameObject target = null;
        
        switch (currentTab) {
            case 0: target = firstSelectWeapon; break;
            case 1: target = firstSelectSpecial; break;
            case 2: target = firstSelectCosmetic; break;
        }
        
        if (target != null && EventSystem.current != null) {
            EventSystem.current.SetSelectedGameObject(target);
        }
    }
    
    /// <summary>
    /// Retrieves a weapon GameObject by its name.
    /// Cleans up prefab name artifacts like " (Clone)" or "(Clone)".
    /// </summary>
    public GameObject GetWeaponByName(string name) {
        // Matching ignores case and any clone suffix. For example, "Shotgun (Clone)" becomes
        // "shotgun". An unrecognized name logs a warning and returns null, so callers must handle
        // null.
        string cleanName = name.ToLower().Replace(" (clone)", "").Replace("(clone)", "").Trim();
        
        switch (cleanName) {
            case "gun": return gun;
            case "shotgun": return shotgun;
            case "flamethrower": return flamethrower;
            case "sword": return sword;
            case "ak": return ak;
            case "minigun": return minigun;
            case "handgun": return handgun;
            case "rpg": return rpg;
            default:
                Debug.LogWarning($"[InventoryController] Unknown weapon name: '{name}' (cleaned: '{cleanName}')");
                return null;
        }
    }
}
