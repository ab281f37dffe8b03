/*
 * Builds the level's UI the way the scene lays it out, then drives it with held keys, engine steps
 * and direct calls to check menus, equipping, buying and saved progress. The UI covers an
 * inventory panel with weapon, special and cosmetic tabs, a shop with one offer and a dialogue
 * box, a typewriter, and the glyph manager. Level assembles a scene into the fields player, inv,
 * shop and offer, so it must run before a test reads any of them. Money reaches the save only
 * through the tally, via AddMoney. Calling Engine.Start between two Level calls checks what the
 * save keeps across a restart. Equipped items are read back as children of the PersistentWeapons
 * and PersistentCosmetics roots.
 */
using System.Linq;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>Inventory, shop, saved progress, typewriter dialogue and input glyphs.</summary>
public class InventoryShopSaveTests : TestBase
{
    // ---- what the level scene holds: inventory panel, shop, dialogue ----

    internal static GameObject Ui(string name, Transform parent, float x = 0f, float y = 0f) => Scenes.Ui(name, parent, new Vector2(x, y)).gameObject;

    /// <summary>
    /// An Image plus a Button, so the EventSystem can select the object and the cursor and scroll
    /// tests can target it.
    /// </summary>
    internal static GameObject Button(string name, Transform parent, float x = 0f, float y = 0f)
    {
        GameObject go = Ui(name, parent, x, y);
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        return go;
    }

    // An inventory entry as its button holds it: sprite, highlight, equip sound, the prefab it equips.
    static T Entry<T>(string name, Transform tab, bool owned = true) where T : MonoBehaviour
    {
        // Whichever of the three entry types T is, the switch fills the same four references on
        // it; any other type gets only the button.
        GameObject go = Button(name, tab);
        T item = go.AddComponent<T>();
        GameObject sprite = Ui("Sprite", go.transform);
        Image highlight = Ui("Highlight", go.transform).AddComponent<Image>();
        SoundEffects equip = Scenes.Sound("Equip", go.transform);
        GameObject prefab = Engine.Prefab(name + " Prefab");
        switch (item)
        {
            case InventoryWeaponController w: w.objSprite = sprite; w.highlight = highlight; w.equip = equip; w.weapon = prefab; break;
            case InventoryCosmeticController c: c.objSprite = sprite; c.highlight = highlight; c.equip = equip; c.cosmetic = prefab; break;
            case InventorySpecialController s: s.objSprite = sprite; s.highlight = highlight; s.equip = equip; s.special = prefab; break;
        }
        // An unowned entry starts inactive. That is how the unbought shotgun stays hidden until
        // the purchase test expects it to be active.
        go.SetActive(owned);
        return item;
    }

    /// <summary>
    /// Holds the panel and the entries tests reach directly; of these, only gun and shotgun are
    /// also given to the panel as its weapon references.
    /// </summary>
    sealed class Inv
    {
        public InventoryController panel;
        public InventoryWeaponController gun, shotgun;
        public InventorySpecialController dash;
        public InventoryCosmeticController crown;
    }

    static Inv Inventory()
    {
        var inv = new Inv();
        GameObject root = Scenes.Object("Inventory", Vector3.zero);
        InventoryController c = inv.panel = root.AddComponent<InventoryController>();
        c.anim = root.AddComponent<Animator>();
        c.open = Scenes.Sound("Open", root.transform);
        c.childCanvas = Ui("Canvas", root.transform);
        c.childCanvas.AddComponent<Canvas>();
        c.weaponsTab = Ui("Weapons", c.childCanvas.transform);
        c.specialsTab = Ui("Specials", c.childCanvas.transform);
        c.cosmeticsTab = Ui("Cosmetics", c.childCanvas.transform);
        inv.gun = Entry<InventoryWeaponController>("Gun", c.weaponsTab.transform);
        inv.shotgun = Entry<InventoryWeaponController>("Shotgun", c.weaponsTab.transform, owned: false);
        inv.dash = Entry<InventorySpecialController>("Dash", c.specialsTab.transform);
        inv.crown = Entry<InventoryCosmeticController>("Crown", c.cosmeticsTab.transform);
        c.gun = inv.gun.gameObject;
        c.shotgun = inv.shotgun.gameObject;
        // The first entry of each tab is the button the panel is given to select when that tab is
        // shown: the gun, the dash and the crown.
        c.firstSelectWeapon = c.gun;
        c.firstSelectSpecial = inv.dash.gameObject;
        c.firstSelectCosmetic = inv.crown.gameObject;
        return inv;
    }

    internal static TextSequenceController Dialogue(Transform parent, params string[] messages)
    {
        GameObject go = Ui("Dialogue", parent);
        go.AddComponent<TextMeshProUGUI>();
        var d = go.AddComponent<TextSequenceController>();
        // textSpeed 20 and a 0.5 end delay, with no message events. The shop passes no messages at
        // all and sets its text later through the shop.
        d.textSpeed = 20f;
        d.endDelay = 0.5f;
        d.messages = messages;
        d.messageEvents = new MessageEvent[0];
        return d;
    }

    static ShopController ShopMenu(float x)
    {
        GameObject go = Scenes.Object("Shop", new Vector3(x, 0f, 0f));
        var area = go.AddComponent<BoxCollider2D>();
        area.isTrigger = true;
        // The 4 by 4 trigger is centred at x, so the player counts as inside within 2 units on
        // either side. The canvas starts hidden until the shop opens.
        area.size = new Vector2(4f, 4f);
        ShopController shop = go.AddComponent<ShopController>();
        shop.childCanvas = Ui("ShopCanvas", go.transform);
        shop.firstSelected = Button("Leave", shop.childCanvas.transform);
        shop.moneyText = Ui("Money", shop.childCanvas.transform).AddComponent<TextMeshProUGUI>();
        shop.moneyTextShadow = Ui("MoneyShadow", shop.childCanvas.transform).AddComponent<TextMeshProUGUI>();
        shop.dialogue = Dialogue(shop.childCanvas.transform);
        shop.hand = Ui("Hand", shop.childCanvas.transform).AddComponent<Animator>();
        shop.open = Scenes.Sound("Open", go.transform);
        shop.shopMusic = new AudioClip { name = "Shop Theme" };
        shop.childCanvas.SetActive(false);
        return shop;
    }

    static ShopItemController Offer(ShopController shop, string itemName, int cost)
    {
        GameObject go = Ui(itemName + " Offer", shop.childCanvas.transform);
        Button("Buy", go.transform);
        var item = go.AddComponent<ShopItemController>();
        item.itemName = itemName;
        item.cost = cost;
        // itemInfo is "a " plus the item name. The purchase test expects it in the shared shop
        // dialogue once the offer's Buy button is selected.
        item.itemInfo = "a " + itemName;
        item.objSprite = Ui("Sprite", go.transform);
        item.highlight = Ui("Highlight", go.transform).AddComponent<Image>();
        item.costText = Ui("Cost", go.transform).AddComponent<TextMeshProUGUI>();
        item.dialogue = shop.dialogue;
        item.purchaseSound = Scenes.Sound("Buy", go.transform);
        item.errorSound = Scenes.Sound("Error", go.transform);
        return item;
    }

    PlayerController player;
    Inv inv;
    ShopController shop;
    ShopItemController offer;
    readonly AudioClip levelTheme = new AudioClip { name = "Level Theme" };

    // The level: player on the ground, inventory panel, and with shopX a shop (and the level managers).
    void Level(float? shopX = null) => Scene(() =>
    {
        // Events supplies the scene's EventSystem, which the inventory and shop select their
        // buttons through.
        Events();
        Scenes.Ground(new Vector3(0f, -1f, 0f), new Vector2(40f, 1f));
        player = Scenes.Player(Vector3.zero);
        inv = Inventory();
        // Without a shop position, the scene stops here with no managers, theme or shop. shop and
        // offer then keep whatever an earlier Level call left in them.
        if (shopX == null) return;
        Scenes.Managers();
        AudioSource theme = Music;
        // The music source is given the level theme, so the shop tests can see it swapped for
        // shopMusic and then restored.
        theme.clip = levelTheme;
        shop = ShopMenu(shopX.Value);
        offer = Offer(shop, "shotgun", 100);
    });

    static void AddMoney(int amount)
    {
        // The tally value is set, not added to, and then moved into the save, the same route a
        // level's earnings take.
        TallyController.moneyValue = amount;
        SaveManager.Instance.TransferMoneyFromTally();
    }

    /// <summary>
    /// Returns the names of the root's direct children in order; tests use it to read which prefabs
    /// an equip spawned.
    /// </summary>
    static string[] Children(string root) => GameObject.Find(root).transform.Cast<Transform>().Select(t => t.name).ToArray();

    PlayerInputController Input => player.input;
    /// <summary>
    /// True only when the base, gun, shop and pause maps are all on. It leaves the inventory map
    /// out, which tests check separately.
    /// </summary>
    bool OtherMapsOn => Input.BaseMap.enabled && Input.GunMap.enabled && Input.ShopMap.enabled && Input.PauseMap.enabled;
    static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    // ---- inventory panel ----

    [Fact]
    public void InventoryOpensOnItsKeyCyclesTabsAndClosesOnBack()
    {
        Level();
        Engine.Step(2);
        Hold("<Keyboard>/i");
        Assert.True(inv.panel.childCanvas.activeSelf);
        Assert.True(inv.panel.anim.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.inventoryOpen"));
        Assert.False(Input.BaseMap.enabled || Input.GunMap.enabled || Input.ShopMap.enabled || Input.PauseMap.enabled);
        Assert.True(Input.InventoryMap.enabled);
        Assert.Same(inv.gun.gameObject, Selected);

        // E moves one tab right and Q one tab left, wrapping around. E goes from weapons to
        // specials, two Qs go from specials to weapons to cosmetics, and E from cosmetics returns
        // to weapons.
        Hold("<Keyboard>/e");
        Assert.True(inv.panel.specialsTab.activeSelf && !inv.panel.weaponsTab.activeSelf);
        Assert.Same(inv.dash.gameObject, Selected);
        Hold("<Keyboard>/q");
        Hold("<Keyboard>/q");
        Assert.True(inv.panel.cosmeticsTab.activeSelf && !inv.panel.weaponsTab.activeSelf);
        Assert.Same(inv.crown.gameObject, Selected);
        Hold("<Keyboard>/e");
        Assert.True(inv.panel.weaponsTab.activeSelf && !inv.panel.cosmeticsTab.activeSelf);

        Hold("<Keyboard>/escape");
        Assert.False(inv.panel.childCanvas.activeSelf);
        Assert.True(OtherMapsOn);
    }

    [Fact]
    public void InventoryIgnoresItsKeyUnderTheOverlayAndItsCloseButtonRestoresEveryMap()
    {
        Level();
        // With no cosmetics tab at all, opening and closing the panel is still expected to log no
        // errors.
        inv.panel.cosmeticsTab = null;
        Engine.Step(2);
        // While the overlay is up the inventory key does nothing. Once it is gone, Tab opens the
        // panel as a second binding.
        SteamHost.SetOverlay(true);
        Hold("<Keyboard>/i");
        Assert.False(inv.panel.childCanvas.activeSelf);

        SteamHost.SetOverlay(false);
        Hold("<Keyboard>/tab");
        Assert.True(inv.panel.childCanvas.activeSelf);
        // Closing through CloseInventory, as the close button does, must turn every other map back
        // on.
        inv.panel.CloseInventory();
        Assert.False(inv.panel.childCanvas.activeSelf);
        Assert.True(OtherMapsOn);
        NoErrors();
    }

    // ---- restore at start, weapon lookup ----

    [Fact]
    public void InventoryStartsClosedAndSpawnsTheSavedEquipment()
    {
        Level();
        Engine.Step(2);
        Hold("<Keyboard>/i");
        // The gun is equipped on the weapons tab, then Q moves to cosmetics and the crown is
        // equipped there.
        inv.gun.SetOppositeEquipped();
        Hold("<Keyboard>/q");
        inv.crown.SetOppositeEquipped();

        // Engine.Start restarts with the save. The rebuilt level is expected to start closed on
        // its weapons tab, with the gun marked equipped and spawned, and with one gun prefab and
        // one crown prefab under the persistent roots.
        Engine.Start();
        Level();
        Engine.Step(2);
        Assert.False(inv.panel.childCanvas.activeSelf);
        Assert.True(inv.panel.weaponsTab.activeSelf && !inv.panel.specialsTab.activeSelf);
        Assert.True(inv.gun.isEquipped && inv.gun.hasSpawnedWeapon);
        Assert.Equal(new[] { "Gun Prefab" }, Children("PersistentWeapons"));
        Assert.Equal(new[] { "Crown Prefab" }, Children("PersistentCosmetics"));
    }

    [Fact]
    public void WeaponLookupIgnoresCaseAndCloneSuffix()
    {
        Level();
        Engine.Step(2);
        // Lookup ignores case and a trailing "(Clone)" with or without a space, and returns null
        // for an unknown name. The saved entry for "shotgun" keeps the entry's own name,
        // "Shotgun".
        Assert.Same(inv.shotgun.gameObject, inv.panel.GetWeaponByName("SHOTGUN (Clone)"));
        Assert.Same(inv.gun.gameObject, inv.panel.GetWeaponByName("gun(Clone)"));
        Assert.Null(inv.panel.GetWeaponByName("laser"));
        SaveManager.Instance.Save();
        Assert.Equal("Shotgun", SaveManager.Instance.GetWeaponData("shotgun").name);
    }

    // ---- equipping weapons, cosmetics and specials ----

    [Fact]
    public void EquippedWeaponSpawnsUnderPersistentWeaponsAndUnequipRemovesIt()
    {
        InventoryWeaponController gun = null, ak = null, rpg = null;
        Scene(() =>
        {
            // The entries sit under a bare tab with no inventory panel, so equipping is tested on
            // the entries alone.
            Transform tab = Ui("Weapons", null).transform;
            gun = Entry<InventoryWeaponController>("Gun", tab);
            ak = Entry<InventoryWeaponController>("Ak", tab);
            rpg = Entry<InventoryWeaponController>("Rpg", tab);
        });
        Engine.Step(1);
        gun.SetOppositeEquipped();
        GameObject root = GameObject.Find("PersistentWeapons");
        // PersistentWeapons is expected in the DontDestroyOnLoad scene, where spawned weapons
        // outlive scene loads.
        Assert.Equal("DontDestroyOnLoad", root.scene.name);
        Assert.Equal(new[] { "Gun Prefab" }, Children("PersistentWeapons"));
        Assert.Same(gun.spawnedWeapon, root.transform.GetChild(0).gameObject);

        ak.SetOppositeEquipped();
        rpg.SetOppositeEquipped();
        // Three equips leave only two equipped, and the latest, Rpg, is among them, so an equip
        // beyond two displaces an earlier one.
        Assert.Equal(2, new[] { gun, ak, rpg }.Count(w => w.isEquipped));
        Assert.Equal(2, root.transform.childCount);
        Assert.Contains("Rpg Prefab", Children("PersistentWeapons"));

        // Unequipping removes the spawned prefab at once. The highlight alpha of 0 is checked a
        // frame later, and the save records the weapon as unequipped.
        rpg.SetOppositeEquipped();
        Assert.DoesNotContain("Rpg Prefab", Children("PersistentWeapons"));
        Assert.False(rpg.hasSpawnedWeapon);
        Engine.Step(1);
        Assert.Equal(0f, rpg.highlight.color.a);
        Assert.False(SaveManager.Instance.GetWeaponData("Rpg").isEquipped);
    }

    [Fact]
    public void EquippingCosmeticsKeepsTwoSpawnedAndSaves()
    {
        InventoryCosmeticController crown = null, cap = null, bow = null;
        Scene(() =>
        {
            Transform tab = Ui("Cosmetics", null).transform;
            crown = Entry<InventoryCosmeticController>("Crown", tab);
            cap = Entry<InventoryCosmeticController>("Cap", tab);
            bow = Entry<InventoryCosmeticController>("Bow", tab);
        });
        Engine.Step(1);
        crown.SetOppositeEquipped();
        cap.SetOppositeEquipped();
        bow.SetOppositeEquipped();
        // Cosmetics follow the same two-equipped rule. An equipped entry's highlight sits at alpha
        // 0.3 and an unequipped one at 0, and the save follows each change.
        Assert.Equal(2, new[] { crown, cap, bow }.Count(c => c.isEquipped));
        Assert.True(bow.isEquipped);
        Assert.Equal(2, Children("PersistentCosmetics").Length);
        Assert.Contains("Bow Prefab", Children("PersistentCosmetics"));
        Assert.Equal(0.3f, bow.highlight.color.a, 3);
        Assert.True(SaveManager.Instance.GetCosmeticData("Bow").isEquipped);

        bow.SetOppositeEquipped();
        Assert.DoesNotContain("Bow Prefab", Children("PersistentCosmetics"));
        Assert.Equal(0f, bow.highlight.color.a);
        Assert.False(SaveManager.Instance.GetCosmeticData("Bow").isEquipped);
    }

    [Fact]
    public void EquippingASpecialHandsItToTheWeaponControllerOneAtATime()
    {
        InventorySpecialController dash = null, bomb = null;
        WeaponController weapons = null;
        Scene(() =>
        {
            Scenes.Player(Vector3.zero);
            weapons = Scenes.Object("Weapons", Vector3.zero).AddComponent<WeaponController>();
            weapons.persistentWeapons = Scenes.Object("Hand", Vector3.zero).transform;
            Transform tab = Ui("Specials", null).transform;
            dash = Entry<InventorySpecialController>("Dash", tab);
            bomb = Entry<InventorySpecialController>("Bomb", tab);
        });
        Engine.Step(2);
        // Specials are exclusive: equipping bomb unequips dash and replaces the weapon
        // controller's currentSpecial, and unequipping the last special leaves currentSpecial
        // null.
        dash.SetOppositeEquipped();
        Assert.Same(dash.special, weapons.currentSpecial);
        bomb.SetOppositeEquipped();
        Assert.False(dash.isEquipped);
        Assert.Same(bomb.special, weapons.currentSpecial);
        Engine.Step(1);
        Assert.Equal(0.3f, bomb.highlight.color.a, 3);
        Assert.Equal(0f, dash.highlight.color.a);
        Assert.True(SaveManager.Instance.GetSpecialData("Bomb").isEquipped);

        bomb.SetOppositeEquipped();
        Assert.Null(weapons.currentSpecial);
        Assert.False(SaveManager.Instance.GetSpecialData("Bomb").isEquipped);

        // A loaded save can mark a second special equipped; unequipping it keeps the one the weapon holds.
        dash.SetOppositeEquipped();
        bomb.isEquipped = true;
        bomb.SetOppositeEquipped();
        Assert.Same(dash.special, weapons.currentSpecial);
    }

    // ---- selection cursor and scroll ----

    [Fact]
    public void SelectionCursorFollowsTheSelectedButton()
    {
        InventorySelectionController cursor = null;
        GameObject a = null, b = null;
        EventSystem events = null;
        Scene(() =>
        {
            events = Events();
            GameObject canvas = Ui("Canvas", null);
            canvas.AddComponent<Canvas>();
            Transform grid = Ui("Grid", canvas.transform).transform;
            a = Button("A", grid, 0f, 0f);
            b = Button("B", grid, 200f, -100f);
            cursor = Ui("Cursor", grid).AddComponent<InventorySelectionController>();
            // The cursor moves a separate Highlight rect rather than its own transform.
            cursor.highlight = Ui("Highlight", grid).GetComponent<RectTransform>();
            cursor.click = Scenes.Sound("Click", cursor.transform);
            cursor.click.sound.clip = new AudioClip();
            cursor.lerpSpeed = 10f;
            cursor.orbitRadius = 5f;
            cursor.orbitSpeed = 2f;
            // With xOffset -40, the highlight should settle 40 units left of the selected button:
            // (-40, 0) for A at the origin and (160, -100) for B at (200, -100). The 6-unit
            // tolerance leaves room for the 5-unit orbit.
            cursor.xOffset = -40f;
            events.firstSelectedGameObject = a;
        });
        Engine.Step(60);
        Assert.True(Vector2.Distance(new Vector2(-40f, 0f), cursor.highlight.anchoredPosition) < 6f);

        events.SetSelectedGameObject(b);
        Engine.Step(60);
        Assert.True(Vector2.Distance(new Vector2(160f, -100f), cursor.highlight.anchoredPosition) < 6f);
        // Two clicks are expected, one for the first selection and one for the move to B.
        Assert.Equal(2, cursor.click.sound.oneShotCount);

        // Once the selection is cleared, A is expected to be selected again within one frame.
        events.SetSelectedGameObject(null);
        Engine.Step(1);
        Assert.Same(a, events.currentSelectedGameObject);
    }

    [Fact]
    public void ScrollBringsTheSelectedRowIntoViewPastAnEmptyRow()
    {
        InventoryScrollController scroll = null;
        GameObject first = null, second = null, pinned = null;
        EventSystem events = null;
        Scene(() =>
        {
            events = Events();
            Transform content = Ui("Content", Ui("Viewport", null).transform).transform;
            first = Button("First", content, 0f, -50f);
            second = Button("Second", content, 0f, -250f);
            pinned = Button("Pinned", content, 0f, -450f);
            scroll = Ui("Scroll", null).AddComponent<InventoryScrollController>();
            scroll.contentRoot = (RectTransform)content;
            // The rows in order are First, an empty row, Second, and Pinned with a manual offset
            // of 777.
            scroll.rows.Add(new RowData { buttons = { first } });
            scroll.rows.Add(new RowData());
            scroll.rows.Add(new RowData { buttons = { second } });
            scroll.rows.Add(new RowData { buttons = { pinned }, manualContentOffsetY = 777f });
        });
        events.SetSelectedGameObject(first);
        Engine.Step(1);
        events.SetSelectedGameObject(second);
        Engine.Step(120);
        // Selecting Second at y = -250 scrolls the content to 200, which puts it where First
        // started: -250 + 200 = -50. The empty row between them does not stop the scroll.
        Assert.Equal(200f, scroll.contentRoot.anchoredPosition.y, 1);

        events.SetSelectedGameObject(pinned);
        Engine.Step(120);
        // A row's manualContentOffsetY overrides the computed position. SnapTo returns the content
        // to 0 at once, without stepping the engine.
        Assert.Equal(777f, scroll.contentRoot.anchoredPosition.y, 1);
        scroll.SnapTo(first);
        Assert.Equal(0f, scroll.contentRoot.anchoredPosition.y);
    }

    // ---- shop menu, buying, saved progress ----

    [Fact]
    public void ShopOpensOnUpInsideItsTriggerShowsSavedMoneyAndClosesOnAHit()
    {
        Level(shopX: 0f);
        // The 300 saved is expected on both money texts as "$300" once the shop is open.
        AddMoney(300);
        Engine.Step(3);
        Music.Play();
        // The theme is left playing at 12.5 seconds, so the test can check that closing the shop
        // resumes the level theme at the same time.
        Music.time = 12.5f;
        // W inside the trigger opens the shop with the Leave button selected and only the shop map
        // on. The shop theme is expected at volume 0.15, and the dialogue shows its money line.
        Hold("<Keyboard>/w");
        Assert.True(shop.childCanvas.activeSelf);
        Assert.Same(shop.firstSelected, Selected);
        Assert.False(Input.BaseMap.enabled || Input.GunMap.enabled || Input.InventoryMap.enabled || Input.PauseMap.enabled);
        Assert.True(Input.ShopMap.enabled);
        Engine.Step(30);
        Assert.Equal("$300", shop.moneyText.text);
        Assert.Equal("$300", shop.moneyTextShadow.text);
        Assert.Equal("money..?", shop.dialogue.GetComponent<TMP_Text>().text);
        AudioSource theme = Music;
        Assert.Same(shop.shopMusic, theme.clip);
        Assert.Equal(0.15f, theme.volume, 3);

        // A positive iFrameTimeCount, as after a hit, closes the shop within 30 frames. Every map
        // comes back on, and the level theme resumes at 12.5 seconds.
        player.iFrameTimeCount = 1f;
        Engine.Step(30);
        Assert.False(shop.childCanvas.activeSelf);
        Assert.True(OtherMapsOn && Input.InventoryMap.enabled);
        Assert.Same(levelTheme, theme.clip);
        Assert.True(theme.isPlaying && theme.time == 12.5f);
    }

    [Fact]
    public void ShopStaysShutOutsideItsTriggerOrWhileHitAndClosesOnPause()
    {
        // The shop's trigger at x = 10 spans 8 to 12, so W from the origin opens nothing.
        Level(shopX: 10f);
        Engine.Step(3);
        Hold("<Keyboard>/w");
        Assert.False(shop.childCanvas.activeSelf);

        player.transform.position = new Vector3(10f, 0f, 0f);
        Engine.Step(3);
        // Standing inside the trigger with 0.5 invincibility still running, W is also ignored.
        player.iFrameTimeCount = 0.5f;
        Hold("<Keyboard>/w");
        Assert.False(shop.childCanvas.activeSelf);

        // After 40 frames the timer has run out and the up arrow opens the shop; the overlay then
        // closes it within a frame.
        Engine.Step(40);
        Hold("<Keyboard>/upArrow");
        Assert.True(shop.childCanvas.activeSelf);
        SteamHost.SetOverlay(true);
        Engine.Step(1);
        Assert.False(shop.childCanvas.activeSelf);
    }

    [Fact]
    public void BuyingSpendsSavedMoneyMarksTheItemOwnedAndSaves()
    {
        Level(shopX: 0f);
        // 150 against a cost of 100. The cost text reads "$100", and buying leaves 50, activates
        // the shotgun entry, saves it as active, unlocks buyWeapon and sets the highlight alpha to
        // 0.8.
        AddMoney(150);
        Engine.Step(3);
        Hold("<Keyboard>/w");
        Engine.Step(2);
        Assert.Equal("$100", offer.costText.text);
        EventSystem.current.SetSelectedGameObject(offer.GetComponentInChildren<Button>().gameObject);
        Engine.Step(70);
        Assert.Equal("a shotgun", shop.dialogue.GetComponent<TMP_Text>().text);

        offer.PurchaseItem();
        Engine.Step(1);
        Assert.Equal(50, SaveManager.Instance.GetMoney());
        Assert.True(inv.shotgun.gameObject.activeSelf);
        Assert.True(SaveManager.Instance.GetWeaponData("shotgun").isActive);
        Assert.True(SteamHost.IsAchieved("buyWeapon"));
        Assert.Equal("good choice! EQUIP in INVENTORY", shop.dialogue.GetComponent<TMP_Text>().text);
        Assert.Equal(0.8f, offer.highlight.color.a, 3);
        Assert.True(offer.purchaseSound.sound.isPlaying);

        // A second purchase of an owned item spends nothing and plays the error sound.
        offer.PurchaseItem();
        Assert.Equal(50, SaveManager.Instance.GetMoney());
        Assert.True(offer.errorSound.sound.isPlaying);
    }

    [Fact]
    public void BuyingWithTooLittleMoneySpendsNothing()
    {
        Level(shopX: 0f);
        // 60 is short of 100, so two tries spend nothing, play only the error sound, and leave the
        // item sprite back at its rest position after 20 frames. SpendMoney itself refuses 61 when
        // 60 is saved.
        AddMoney(60);
        Engine.Step(3);
        Hold("<Keyboard>/w");
        Engine.Step(2);
        Vector3 rest = offer.objSprite.transform.localPosition;
        offer.PurchaseItem();
        Engine.Step(1);
        offer.PurchaseItem();
        Engine.Step(20);
        Assert.Equal(rest, offer.objSprite.transform.localPosition);
        Assert.Equal(60, SaveManager.Instance.GetMoney());
        Assert.False(inv.shotgun.gameObject.activeSelf);
        Assert.True(offer.errorSound.sound.isPlaying);
        Assert.False(offer.purchaseSound.sound.isPlaying);
        Assert.False(SaveManager.Instance.SpendMoney(61));
        Assert.Equal(60, SaveManager.Instance.GetMoney());
    }

    [Fact]
    public void SavedMoneyLevelsAndOwnedItemsSurviveAnEngineRestart()
    {
        Level(shopX: 0f);
        AddMoney(300);
        SaveManager.Instance.MarkTutorialComplete();
        SaveManager.Instance.CompleteCurrentLevel();
        Engine.Step(3);
        Hold("<Keyboard>/w");
        Engine.Step(2);
        // Even with no dialogue the purchase still goes through: 300 minus 100 for the shotgun and
        // 50 for the direct spend leaves the 150 read after the restart.
        offer.dialogue = null;
        offer.PurchaseItem();
        Assert.True(SaveManager.Instance.SpendMoney(50));

        Engine.Start();
        Assert.Equal(150, SaveManager.Instance.GetMoney());
        // Completing the level once is expected to leave the current level and the highest reached
        // at 2, and the highest completed at 1.
        Assert.Equal(2, SaveManager.Instance.GetCurrentLevel());
        Assert.Equal(2, SaveManager.Instance.GetHighestLevelReached());
        Assert.Equal(1, SaveManager.Instance.GetHighestLevelCompleted());
        Level(shopX: 0f);
        Engine.Step(3);
        Assert.True(inv.shotgun.gameObject.activeSelf);
        Hold("<Keyboard>/w");
        Engine.Step(2);
        // The shotgun stays owned after the restart, so buying it again is refused and the money
        // stays at 150.
        offer.PurchaseItem();
        Assert.Equal(150, SaveManager.Instance.GetMoney());
        Assert.True(offer.errorSound.sound.isPlaying);
    }

    // ---- shopkeeper ----

    [Fact]
    public void ShopkeeperFloatsOrbitsAndPulsesOnlyWhenPlayingOnStart()
    {
        ShopkeeperController idle = null, still = null;
        Scene(() =>
        {
            idle = Scenes.Object("Shopkeeper", new Vector3(2f, 1f, 0f)).AddComponent<ShopkeeperController>();
            idle.hand = idle.gameObject.AddComponent<Animator>();
            still = Scenes.Object("Still", new Vector3(-2f, 1f, 0f)).AddComponent<ShopkeeperController>();
            still.hand = still.gameObject.AddComponent<Animator>();
            // With playOnStart false, Still is expected to keep scale 1 and stay within 0.05 of
            // where it started. The idle shopkeeper plays shopkeeperIdle, floats up and changes
            // its scale.
            still.playOnStart = false;
        });
        Engine.Step(16);
        Assert.True(idle.hand.GetCurrentAnimatorStateInfo(0).IsName("shopkeeperIdle"));
        // A quarter second in, the float (+0.08 at its top) outweighs the jitter (±0.05).
        Assert.InRange(idle.transform.localPosition.y - 1f, 0.025f, 0.17f);
        Assert.NotEqual(1f, idle.transform.localScale.x);
        Assert.Equal(1f, still.transform.localScale.x);
        Assert.True(Mathf.Abs(still.transform.localPosition.x + 2f) <= 0.05f);
        Assert.True(Mathf.Abs(still.transform.localPosition.y - 1f) <= 0.05f);
    }

    // ---- typewriter and input glyphs ----

    // The options object as the game's scene holds it: its inputActionsAsset is the player's input asset.
    internal static void Glyphs()
    {
        var options = Scenes.Object("Options", Vector3.zero).AddComponent<OptionsController>();
        options.inputActionsAsset = new PlayerInputController().asset;
        Scenes.Object("Glyph Manager", Vector3.zero).AddComponent<GlyphManager>();
    }

    [Fact]
    public void TypewriterRevealsTheFormattedMessageAndFiresItsEvents()
    {
        TextSequenceController typer = null;
        int started = 0, ended = 0;
        Scene(() =>
        {
            Glyphs();
            Scenes.Ground(new Vector3(0f, -1f, 0f), new Vector2(10f, 1f));
            Scenes.Player(Vector3.zero);
            // The token is expected to be replaced at once by the keyboard binding, giving "Jump:
            // Space", 11 characters.
            typer = Dialogue(null, "Jump: {bind:BaseMap/jumpBuffer}");
            var ev = new MessageEvent { messageIndex = 0, onMessageStart = new UnityEvent(), onMessageEnd = new UnityEvent() };
            ev.onMessageStart.AddListener(() => started++);
            ev.onMessageEnd.AddListener(() => ended++);
            typer.messageEvents = new[] { ev };
        });
        TMP_Text text = typer.GetComponent<TMP_Text>();
        Engine.Step(1);
        Assert.Equal("Jump: Space", text.text);
        Assert.Equal(1, started);
        Engine.Step(15);
        // Sixteen frames in, 4 to 6 characters show, so typing is under way but not done. Sixty
        // frames later all 11 show, hasFinishedText is set and the end event has fired once.
        Assert.InRange(text.maxVisibleCharacters, 4, 6);
        Assert.False(typer.hasFinishedText);
        Engine.Step(60);
        Assert.Equal(11, text.maxVisibleCharacters);
        Assert.True(typer.hasFinishedText);
        Assert.Equal(1, ended);
    }

    /// <summary>
    /// Steps one frame at a time and returns the highest maxVisibleCharacters seen, which shows
    /// whether typing restarted from near zero.
    /// </summary>
    static int Peak(TMP_Text text, int frames)
    {
        int most = 0;
        for (int i = 0; i < frames; i++)
        {
            Engine.Step(1);
            most = Mathf.Max(most, text.maxVisibleCharacters);
        }
        return most;
    }

    [Fact]
    public void ANewMessageStopsTheOldTypewriterAndHeldTauntRaces()
    {
        TextSequenceController typer = null;
        Scene(() =>
        {
            Scenes.Ground(new Vector3(0f, -1f, 0f), new Vector2(10f, 1f));
            Scenes.Player(Vector3.zero);
            typer = Dialogue(null, new string('x', 60));
        });
        TMP_Text text = typer.GetComponent<TMP_Text>();
        Engine.Step(12);
        // After 12 frames of the 60 x's, RestartSequence must stop the running typewriter, so at
        // most 2 characters show over the next 6 frames; SetMessage is held to the same rule.
        typer.RestartSequence();
        Assert.True(Peak(text, 6) <= 2);
        Engine.Step(6);
        typer.SetMessage(new string('y', 60));
        Assert.True(Peak(text, 6) <= 2);
        Assert.Equal(new string('y', 60), text.text);

        // Pressing S is expected to make the typing race: more than 40 of the 60 characters within
        // 60 frames.
        InputHost.Press("<Keyboard>/s");
        Engine.Step(60);
        Assert.True(text.maxVisibleCharacters > 40);
    }

    [Fact]
    public void GlyphTokensNameTheBoundControlForTheLastUsedDevice()
    {
        int changes = 0;
        // Counts input-mode changes. The handler is removed at the end because the event is static
        // and outlives the test.
        System.Action<GlyphManager.InputMode> count = m => changes++;
        Scene(Glyphs);
        GlyphManager.OnInputModeChanged += count;
        Engine.Step(1);
        GlyphManager glyphs = GlyphManager.Instance;
        // Map and action names match regardless of case, an action given without its map still
        // resolves, and a token for an unknown action is left as written.
        Assert.Equal("Jump: Space", glyphs.FormatMessage("Jump: {bind:BaseMap/jumpBuffer}"));
        Assert.Equal("W", glyphs.FormatMessage("{bind:shopmap/UPCHECK}"));
        Assert.Equal("{bind:BaseMap/fly}", glyphs.FormatMessage("{bind:BaseMap/fly}"));

        // Adding a gamepad switches the mode at once and tokens name gamepad controls. A K press
        // later brings back keyboard mode, for two changes in all.
        InputHost.AddGamepad();
        Assert.Equal(GlyphManager.InputMode.Gamepad, glyphs.CurrentMode);
        Assert.Equal("Button South", glyphs.FormatMessage("{bind:jumpBuffer}"));
        Assert.Equal("D-Pad/Up", glyphs.FormatMessage("{bind:ShopMap/upCheck}"));

        Engine.Step(10);
        Hold("<Keyboard>/k");
        Assert.Equal(GlyphManager.InputMode.Keyboard, glyphs.CurrentMode);
        Assert.Equal("K", glyphs.FormatMessage("{bind:GunMap/specialCheck}"));
        Assert.Equal(2, changes);
        GlyphManager.OnInputModeChanged -= count;
    }
}
