using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Opens a shop menu while the player stands inside this trigger, and closes it when the player is
/// hit or the game pauses.
/// </summary>
public class ShopController : MonoBehaviour
{
    [Header("References")]
    public GameObject childCanvas;
    public Animator hand;
    public GameObject firstSelected;
    public TMPro.TMP_Text moneyText;
    public TMPro.TMP_Text moneyTextShadow;
    public TextSequenceController dialogue;
    private PlayerController player;
    private EventSystem eventSystem;
    private MusicController music;

    // Shop music
    [Header("Sounds")]
    public AudioClip shopMusic;
    public SoundEffects open;

    [Header("Checks")]
    private bool inShop;
    public void Start()
    {
        Init();
    }

    private void Init()
    {
        player = FindFirstObjectByType<PlayerController>();
        eventSystem = EventSystem.current;
        
        music = FindFirstObjectByType<MusicController>();
    }

    public void Update()
    {
        // Opening is checked before auto-close, so a frame that opens the shop can close it again
        // in the same Update if iframes or pause are already active.
        OpenShop();
        UpdateMoneyDisplay();
        AutoCloseShop();
    }


    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            // inShop is only a flag, and the menu never closes on exit, so walking out with the
            // menu open leaves it open.
            inShop = true;
        }
    }
        public void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            inShop = false;
        }
    }

    // Update money display
    private void UpdateMoneyDisplay()
    {
        if (moneyText != null && SaveManager.Instance != null)
        {
            // Both labels take the same value so the shadow text stays in step with the main text.
            moneyText.text = "$" + SaveManager.Instance.GetMoney().ToString();
            moneyTextShadow.text = "$" + SaveManager.Instance.GetMoney().ToString();
        }
        else if (moneyText != null)
        {
            // Fallback to tally controller
            moneyText.text = "$" + TallyController.GetMoney().ToString();
            // This branch also assumes moneyTextShadow is assigned, since only moneyText is
            // null-checked.
            moneyTextShadow.text = "$" + TallyController.GetMoney().ToString();
        }
    }

    // Open Shop
    private void OpenShop()
    {
        if (player == null || player.input == null)
        {
            return;
        }
        PlayerInputController.ShopMapActions shopMap = player.input.ShopMap;
        PlayerInputController pIC = player.input;

        // If key pressed and no other menus open (including tab menu)
        if (!childCanvas.activeSelf && player.iFrameTimeCount < 0.1f && 
            inShop &&  shopMap.upCheck.WasPressedThisFrame())
        {
            open.PlaySound(0.1f, false);

            // Activate menu
            childCanvas.SetActive(true);

            // Play idle
            if (hand != null)
            {
                hand.Play("Base Layer.shopkeeperIdle", 0 ,0.5f);
            }

            // Highlight first button
            eventSystem.SetSelectedGameObject(firstSelected);

            // Text
            StartCoroutine(dialogue.TypeText("money..?"));

            // Disable other maps to prevent input conflicts
            pIC.BaseMap.Disable();
            pIC.GunMap.Disable();
            pIC.InventoryMap.Disable();
            pIC.PauseMap.Disable();

            // Play shop music as temporary override (don't load as current track)
            if (music != null && shopMusic != null)
            {
                // A temporary track here lets CloseShop return to the level music with
                // RestorePreviousMusic.
                music.PlayTemporaryMusic(shopMusic, 0.15f);
            }
        }

    }

    // Close the shop when HUD is activated (P1 takes damage)
    private void AutoCloseShop()
    {
        // Close only when the shop is open and the player's iframes started (took damage)
        if ((childCanvas.activeSelf && player.iFrameTimeCount > 0.1f) ||
            (childCanvas.activeSelf && PauseMenuController.gamePaused))
        {
            CloseShop();
        }
    }

    /// <summary>
    /// Public so a UI button can close the menu; this assumes player and player.input are set,
    /// because no null check is made here.
    /// </summary>
    public void CloseShop()
    {
        PlayerInputController pIC = player.input;

        // Deactivate menu
        childCanvas.SetActive(false);

        // Return map controls to normal
        pIC.BaseMap.Enable();
        pIC.GunMap.Enable();
        pIC.InventoryMap.Enable();
        pIC.PauseMap.Enable();

        // Stop shop music and restore previous game music
        if (music != null)
        {
            music.RestorePreviousMusic();
        }
    }


}
