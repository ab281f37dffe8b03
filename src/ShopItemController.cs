using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections;
/// <summary>
/// One purchasable slot, matched to an inventory object by itemName and to save data by the same
/// name.
/// </summary>
public class ShopItemController : MonoBehaviour
{   
    // World sprite to spin
    [Header("References")]
    public GameObject objSprite; 
    private InventoryWeaponController weaponController;
    private InventorySpecialController specialController;
    public Image highlight;
    private InventoryCosmeticController cosmeticController;
    public TextSequenceController dialogue;
    public TMP_Text costText;
    private Coroutine shakeCoroutine;
    private Vector3 spriteRestPos;
    private Vector3 highlightRestPos;
    private GameObject selectableChild;

    [Header("Sound References")]
    public SoundEffects purchaseSound;
    public SoundEffects errorSound;

    [Header("Item Type")]
    public bool isWeapon = true;
    /// <summary>
    /// When isCosmetic is true it wins over isWeapon; when both are false the item is treated as a
    /// special.
    /// </summary>
    public bool isCosmetic = false;
    // For weapons, set this to the exact weapon name (e.g., "Basic Pistol", "Multigun")
    // For cosmetics, use the filename without folder (e.g., "Amelia", "Agent", "Bee")
    // For specials, set this to the exact special name (e.g., "Item 1", "Item 2")
    public string itemName;
    public int cost = 100;
    public string itemInfo;


    [Header("Rotation")]
    public float rotationSpeed = 90f;
    private float rotationPhase;

    [Header("Checks")]
    private bool isPurchased;
    private bool wasSelected;
    private bool canShowInfo = true;
    private void Awake()
    {
        // A random phase keeps several items on screen from spinning in lockstep.
        rotationPhase = Random.Range(0f, Mathf.PI * 2f);

        if (costText != null)
        {
            costText.text = "$" + cost;
        }
        
        // Cache the button child for selection checking
        selectableChild = GetComponentInChildren<Button>()?.gameObject;
        
        // Enable info after a short delay to prevent canceling level init
        StartCoroutine(EnableInfoAfterDelay(1.0f));
    }
    
    private void Start()
    {
        InitializeItem();
        // Purchase state is read a frame late so SaveManager and the inventory objects have run
        // their own Start first.
        StartCoroutine(LateUpdatePurchaseState());
    }
    
    private void Update()
    {
        Rotate();
        UpdateHighlight();
        DialogueInfo();
    }
    private void DialogueInfo()
    {
        // Update dialogue text on selection
        if (dialogue != null && selectableChild != null && 
            EventSystem.current != null && canShowInfo)
        {
            bool isSelected = EventSystem.current.currentSelectedGameObject == selectableChild;
            
            // Only set text when transitioning from unselected to selected
            if (isSelected && !wasSelected)
            {
                dialogue.SetMessage(itemInfo);
            }
            
            // wasSelected is not updated while canShowInfo is false, so an item already selected
            // when info comes back shows its text at that point.
            wasSelected = isSelected;
        }
    }
    private IEnumerator EnableInfoAfterDelay(float delay)
    {
        canShowInfo = false;
        yield return new WaitForSecondsRealtime(delay);
        canShowInfo = true;
    }
    
    // Initialize which weapon/cosmetic this shop item corresponds to
    private void InitializeItem()
    {
        if (isCosmetic)
        {
            // Initialize cosmetic controller
            InventoryCosmeticController[] cosmetics = FindObjectsByType<InventoryCosmeticController>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var cosmetic in cosmetics)
            {
                // Matching is by exact GameObject name, so a misspelt itemName leaves the
                // controller null and the purchase unlocks nothing.
                if (cosmetic.gameObject.name == itemName)
                {
                    cosmeticController = cosmetic;
                    break;
                }
            }
        }
        else if (isWeapon)
        {
            // Initialize weapon controller via inventory system
            InventoryController inventory = FindAnyObjectByType<InventoryController>();
            if (inventory != null)
            {
                GameObject weaponObj = inventory.GetWeaponByName(itemName);
                if (weaponObj != null)
                {
                    weaponController = weaponObj.GetComponent<InventoryWeaponController>();
                }
            }
        }
        else
        {
            // Initialize special controller
            InventorySpecialController[] specials = FindObjectsByType<InventorySpecialController>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var special in specials)
            {
                if (special.gameObject.name == itemName)
                {
                    specialController = special;
                    break;
                }
            }
        }
    }    
    /// <summary>
    /// Waits a single frame before reading purchase state.
    /// </summary>
    private IEnumerator LateUpdatePurchaseState()
    {
        yield return null; // Wait one frame
        UpdatePurchaseState(); // Safe to read state
    }
    private void Rotate()
    {
        float x = Mathf.Sin(Time.time + rotationPhase);
        float y = Mathf.Cos(Time.time + rotationPhase);

        // The angles swing between -rotationSpeed and +rotationSpeed degrees, for example -90 to
        // 90 with the default, instead of spinning all the way round.
        Quaternion targetRotation = Quaternion.Euler(
            x * rotationSpeed,
            y * rotationSpeed,
            transform.eulerAngles.z
        );

        if (objSprite != null)
        {
            objSprite.transform.rotation = targetRotation;
        }
    }
    private void UpdateHighlight()
    {
        if (highlight == null)
        {
            return;
        }

        Color c = highlight.color;
        if (isPurchased)
        {
            // Alpha is never lowered again, which is fine because isPurchased never returns to
            // false.
            c.a = 0.8f; // darker when purchased
        }
        highlight.color = c;
    }
    
    public void PurchaseItem()
    {
        // If already owned, play error feedback and return
        if (isPurchased)
        {
            errorSound?.PlaySound(0.1f, false);
            if (shakeCoroutine != null) StopCoroutine(shakeCoroutine);
            shakeCoroutine = StartCoroutine(ShakeFeedback());
            return;
        }

        // Check if purchase is affordable
        if (SaveManager.Instance == null)
        {
            Debug.LogError("SaveManager.Instance is null!");
            return;
        }

        // This is checked before the dialogue changes; SpendMoney is still checked below in case
        // it refuses anyway.
        if (SaveManager.Instance.GetMoney() < cost)
        {
            errorSound?.PlaySound(0.1f, false);
            if (shakeCoroutine != null) StopCoroutine(shakeCoroutine);
            shakeCoroutine = StartCoroutine(ShakeFeedback());
            return;
        }

        // Set dialogue message to instruct purchase
        if (dialogue != null) dialogue.SetMessage("good choice! EQUIP in INVENTORY");

        // Spend money
        bool ok = SaveManager.Instance.SpendMoney(cost);
        if (!ok)
        {
            errorSound?.PlaySound(0.1f, false);
            if (shakeCoroutine != null) StopCoroutine(shakeCoroutine);
            shakeCoroutine = StartCoroutine(ShakeFeedback());
            return;
        }

        // Play purchase sound
        purchaseSound?.PlaySound(0.25f, false);
        
        // Unlock shop achievement
        if (SteamController.Instance.IsAchievementLocked("buyWeapon"))
        {
            SteamController.Instance.UnlockAchievement("buyWeapon");
        }
        
        GameController gc = FindFirstObjectByType<GameController>();
        if (gc != null) gc.Rumble(0.005f, 0.01f, 0.035f);
        
        // Mark as purchased regardless of whether it's weapon or special
        isPurchased = true;
        
        // Enable the corresponding item in inventory
        if (isCosmetic)
        {
            // A lookup can fail at Start if the inventory was not in the scene yet, so it is tried
            // again here.
            if (cosmeticController == null)
            {
                InitializeItem();
            }
            if (cosmeticController != null)
            {
                cosmeticController.gameObject.SetActive(true);
            }
        }
        else if (isWeapon)
        {
            if (weaponController == null)
            {
                InitializeItem();
            }
            if (weaponController != null)
            {
                weaponController.gameObject.SetActive(true);
            }
        }
        else
        {
            if (specialController == null)
            {
                InitializeItem();
            }
            if (specialController != null)
            {
                specialController.gameObject.SetActive(true);
            }
        }

        // Feedback + optional persistence
        if (shakeCoroutine != null) StopCoroutine(shakeCoroutine);
        shakeCoroutine = StartCoroutine(ShakeFeedback());
        // Saving comes after the inventory object is activated, so whatever is persisted includes
        // the newly active item.
        SaveManager.Instance?.Save();
        
        // Temporarily disable and then re-enable can show info after purchase
        StartCoroutine(TemporarilyDisableInfo(1.5f));
    }
    
    private IEnumerator TemporarilyDisableInfo(float duration)
    {
        canShowInfo = false;
        yield return new WaitForSecondsRealtime(duration);
        canShowInfo = true;
    }

    /// <summary>
    /// Reads ownership from save data, and also from an inventory object already active at runtime;
    /// it only ever sets isPurchased, never clears it.
    /// </summary>
    private void UpdatePurchaseState()
    {
        // Handle case where SaveManager might not be ready yet
        if (SaveManager.Instance == null)
        {
            return;
        }

        if (isCosmetic)
        {
            var data = SaveManager.Instance.GetCosmeticData(itemName);
            if (data != null && data.isActive)
            {
                // Mark as purchased if it's active in save data
                isPurchased = true;
                
                // Ensure it's enabled in inventory (only if data says it should be active)
                if (cosmeticController == null)
                {
                    InitializeItem();
                }
                if (cosmeticController != null)
                {
                    cosmeticController.gameObject.SetActive(true);
                }
            }
            // DON'T disable active cosmetics - respect runtime activation!
            else if (cosmeticController != null && cosmeticController.gameObject.activeSelf)
            {
                // Item is already active at runtime, keep it active
                isPurchased = true;
            }
        }
        else if (isWeapon)
        {
            var data = SaveManager.Instance.GetWeaponData(itemName);
            if (data != null && data.isActive)
            {
                // Mark as purchased if it's active in save data
                isPurchased = true;
                
                // Ensure it's enabled in inventory (only if data says it should be active)
                if (weaponController == null)
                {
                    InitializeItem();
                }
                if (weaponController != null)
                {
                    weaponController.gameObject.SetActive(true);
                }
            }
            else if (weaponController != null && weaponController.gameObject.activeSelf)
            {
                // Item is already active at runtime, keep it active
                isPurchased = true;
            }
        }
        else
        {
            var data = SaveManager.Instance.GetSpecialData(itemName);
            if (data != null && data.isActive)
            {
                // Mark as purchased if it's active in save data
                isPurchased = true;
                
                // Ensure it's enabled in inventory (only if data says it should be active)
                if (specialController == null)
                {
                    InitializeItem();
                }
                if (specialController != null)
                {
                    specialController.gameObject.SetActive(true);
                }
            }
            else if (specialController != null && specialController.gameObject.activeSelf)
            {
                // Item is already active at runtime, keep it active
                isPurchased = true;
            }
        }
    }
    
    private IEnumerator ShakeFeedback()
    {
        // With no sprite there is no shake, and shakeCoroutine keeps its old handle; StopCoroutine
        // on a finished coroutine does no harm.
        if (objSprite == null) yield break;
        // A shake that stopped an unfinished one (its handle is still set here) left the sprite and
        // highlight offset, so the rest positions are taken only when no shake was cut short.
        if (shakeCoroutine == null)
        {
            spriteRestPos = objSprite.transform.localPosition;
            highlightRestPos = highlight != null ? highlight.rectTransform.localPosition : Vector3.zero;
        }
        Vector3 spriteStartPos = spriteRestPos;
        Vector3 highlightStartPos = highlightRestPos;

        float duration = 0.2f;
        float strength = 6f;
        float t = 0f;
        while (t < duration)
        {
            float dx = Random.Range(-strength, strength);
            float dy = Random.Range(-strength, strength);
            Vector3 offset = new Vector3(dx, dy, 0f);
            objSprite.transform.localPosition = spriteStartPos + offset;
            if (highlight != null)
            {
                highlight.rectTransform.localPosition = highlightStartPos + offset;
            }
            // Unscaled time lets the 0.2 s shake finish while timeScale is zero.
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        objSprite.transform.localPosition = spriteStartPos;
        if (highlight != null)
        {
            highlight.rectTransform.localPosition = highlightStartPos;
        }
        // Positions are reset before the handle is cleared, so a new shake always starts from the
        // true rest position.
        shakeCoroutine = null;
    }
    
}
