/*
 * Drives the endless-mode arena through whole runs and checks what the run controller does at each
 * stage. BuildArena assembles a scene with two regular layouts, two boss layouts, a level-gated
 * enemy pool, blessing and curse item pools and the UI objects the controller writes to. Each test
 * starts it through Arena, then steps the engine frame by frame. ClearLayout stands in for the
 * player's shooting, so waves advance without aiming. Many tests set currentWave or pool
 * requirements in the setup callback to land directly on an item wave, a boss wave or an
 * achievement threshold. The itemEvents counter is shared by every item prefab built here.
 */
using System;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

/// <summary>The endless run, its items and upgrade hooks, settings, custom media and companions.</summary>
public partial class EndlessTests : TestBase
{
    // ---- the endless arena as its scene holds it ----
    EndlessWaveController endless;
    /// <summary>
    /// These fields hold the pieces BuildArena creates so assertions can reach them. Each
    /// BuildArena call overwrites them, including the reload after death.
    /// </summary>
    PlayerController player;
    /// <summary>
    /// The two regular layouts, in the order given to waveLayouts. The tests expect the run to
    /// start on index 0 and alternate between the two.
    /// </summary>
    GameObject[] layouts;
    /// <summary>
    /// boss is gated by requiredWave and gatedBoss by requiredLevelCompleted 2. With no completed
    /// levels, no test expects gatedBoss to activate.
    /// </summary>
    GameObject boss, gatedBoss;
    SceneTransitionController fade;
    /// <summary>
    /// Incremented by the onDestroy listener that every Item prefab carries. It counts item
    /// destructions across the whole run, not per item.
    /// </summary>
    int itemEvents;

    /// <summary>
    /// Gives the enemy 1 health point, so the single 5-damage hit from ClearLayout always kills it.
    /// </summary>
    static GameObject Enemy(string name) => Engine.Prefab(name, go =>
    {
        var e = go.AddComponent<EnemyController>();
        e.sprite = go.AddComponent<SpriteRenderer>();
        e.collider = go.AddComponent<BoxCollider2D>();
        e.impulse = go.AddComponent<CinemachineImpulseSource>();
        e.flashMaterial = new Material();
        e.healthPoints = 1f;
        e.contactDamage = 1;
    });

    /// <summary>
    /// Builds a layout with one wave of three copies of the given enemy at x offsets 12, 14 and 16.
    /// The boss test counts exactly these three spawned children.
    /// </summary>
    static GameObject Layout(string name, GameObject enemy) => Engine.Prefab(name, go =>
    {
        var w = go.AddComponent<WaveController>();
        w.collider = go.AddComponent<BoxCollider2D>();
        w.collider.isTrigger = true;
        w.collider.size = new Vector2(0.5f, 20f);
        w.spawn = Scenes.Sound("Spawn", go.transform);
        w.impulse = go.AddComponent<CinemachineImpulseSource>();
        w.waveImage = new GameObject("Wave Image", typeof(RectTransform));
        w.waveImage.transform.SetParent(go.transform, false);
        w.bounds = Scenes.Object("Bounds", Vector3.zero, go.transform);
        w.enemies = Scenes.Object("Enemies", Vector3.zero, go.transform);
        // Each spawn point is made a child of the layout, so it moves with whichever instance is
        // activated.
        w.waves = new[]
        {
            new WaveController.Wave { enemyPrefabs = new[] { enemy, enemy, enemy }, spawnPoints = new[] { 12f, 14f, 16f }.Select(dx => Scenes.Object("Point", new Vector3(dx, 0f, 0f), go.transform).transform).ToArray() }
        };
        w.onWavesCompleted = new UnityEvent();
    });

    /// <summary>
    /// Not static, because the onDestroy listener captures this instance's itemEvents. When create
    /// is null, a fresh effect named after the item is used; the Sword passes a Damocles prefab
    /// instead, with damocles set.
    /// </summary>
    GameObject Item(string name, bool blessing, GameObject create = null, bool damocles = false) => Engine.Prefab(name, go =>
    {
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var it = go.AddComponent<EndlessItemController>();
        it.impulse = go.AddComponent<CinemachineImpulseSource>();
        it.item = Scenes.Sound("Item Sound", go.transform);
        it.whiteScreen = Fx("White Screen");
        it.explosionPar = Fx("Item Explosion");
        it.itemCreate = create ?? Fx(name + " Create");
        it.isBlessing = blessing;
        it.isDamoclesCurse = damocles;
        it.onDestroy = new UnityEvent();
        it.onDestroy.AddListener(() => itemEvents++);
    });

    static GameObject DamoclesPrefab() => Engine.Prefab("Damocles", go => go.AddComponent<DamoclesController>());

    /// <summary>
    /// Zero level and wave requirements leave an entry eligible from the first wave, as the item
    /// tests rely on for Jump, Speed, Sword and Eye.
    /// </summary>
    static EndlessWaveController.ItemPoolEntry Pool(GameObject prefab, int level = 0, int wave = 0)
        => new EndlessWaveController.ItemPoolEntry { prefab = prefab, requiredLevelCompleted = level, requiredWave = wave };

    /// <summary>
    /// Managers, camera, fade and player are created before the layouts and the controller that
    /// refers to them. setup runs last, so its overrides win over every value assigned here.
    /// </summary>
    void BuildArena(Action<EndlessWaveController> setup = null)
    {
        Scenes.Managers();
        Scenes.CameraRig();
        Scenes.Camera(Vector3.zero);
        Events();
        fade = Scenes.Fade<SceneTransitionController>("Fade");
        Scenes.Ground(new Vector3(0f, -1f, 0f), new Vector2(80f, 1f));
        player = Scenes.Player(Vector3.zero);
        // The pickup test later finds this container by name and counts its children.
        Scenes.Object("Endless Items", Vector3.zero);

        GameObject enemyA = Enemy("EnemyA"), enemyB = Enemy("EnemyB");
        // The layouts are instantiated copies, so the controller toggles scene objects that the
        // assertions can inspect.
        layouts = new[] { Object.Instantiate(Layout("Layout0", enemyA)), Object.Instantiate(Layout("Layout1", enemyA)) };
        boss = Object.Instantiate(Layout("Boss", enemyA));
        gatedBoss = Object.Instantiate(Layout("Gated Boss", enemyA));
        // Every layout starts inactive; the start test expects the controller itself to activate
        // the first one.
        foreach (GameObject l in layouts.Append(boss).Append(gatedBoss)) l.SetActive(false);

        var go = Scenes.Object("Endless Wave", Vector3.zero);
        endless = go.AddComponent<EndlessWaveController>();
        endless.waveLayouts = layouts;
        // gatedBoss is listed first, so the wave-ten test shows that an ineligible entry is
        // skipped rather than taken by position.
        endless.bossLayouts = new[]
        {
            new EndlessWaveController.BossLayoutEntry { layoutPrefab = gatedBoss, requiredLevelCompleted = 2 },
            new EndlessWaveController.BossLayoutEntry { layoutPrefab = boss, requiredWave = 10 },
        };
        // EnemyB needs one completed level. The start and wrap tests expect only EnemyA clones in
        // the layouts.
        endless.enemyPool = new[]
        {
            new EndlessWaveController.EnemyEntry { enemyPrefab = enemyA },
            new EndlessWaveController.EnemyEntry { enemyPrefab = enemyB, requiredLevelCompleted = 1 },
        };
        endless.items = Scenes.Object("Items", Vector3.zero, go.transform);
        // Four spawn points at x −6, −3, 3 and 6. The item test expects one item at each.
        endless.itemSpawnPoints = new[] { -6f, -3f, 3f, 6f }.Select(x => Scenes.Object("Item Point", new Vector3(x, 0f, 0f), go.transform).transform).ToArray();
        // Gated needs level 3, so an item wave offers exactly Jump and Speed as blessings.
        endless.blessingPool = new[] { Pool(Item("Jump", true)), Pool(Item("Speed", true)), Pool(Item("Gated", true), level: 3) };
        endless.cursePool = new[] { Pool(Item("Sword", false, DamoclesPrefab(), true)), Pool(Item("Eye", false)) };
        endless.impulse = go.AddComponent<CinemachineImpulseSource>();
        endless.levelEnd = go.AddComponent<SceneController>();
        // Death reloads this same scene, which is how the death test finds a second controller
        // after the fade.
        endless.levelEnd.newScene = "Endless";
        endless.cheer = Scenes.Sound("Cheer", go.transform);
        endless.cheer2 = Scenes.Sound("Cheer2", go.transform);
        endless.itemSpawn = Scenes.Sound("Item Spawn", go.transform);
        endless.ignite = Scenes.Sound("Ignite", go.transform);
        endless.whiteScreen = Fx("White Screen");
        endless.explosion = Fx("Explosion");
        endless.fire = Scenes.Object("Fire", Vector3.zero, go.transform);
        endless.waveAnim = Scenes.Object("Wave Sign", Vector3.zero, go.transform).AddComponent<Animator>();
        endless.waveText = Scenes.Object("Wave Text", Vector3.zero, go.transform).AddComponent<TextMeshProUGUI>();
        endless.itemSign = Scenes.Object("Item Sign", Vector3.zero, go.transform);
        // Kept hidden until an item wave shows it.
        endless.itemSign.SetActive(false);
        endless.leaderboardText = Scenes.Object("Leaderboard", Vector3.zero, go.transform).AddComponent<TextMeshProUGUI>();
        setup?.Invoke(endless);
    }

    void Arena(Action<EndlessWaveController> setup = null)
    {
        // Three frames give the new scene time to start before any assertion runs.
        Scene(() => BuildArena(setup), "Endless");
        Engine.Step(3);
    }

    /// <summary>Kills the live enemies as the player's shots would and waits out the layout's completion poll (up to 1 s).</summary>
    static void ClearLayout()
    {
        // Only enemies not yet marked dead are damaged, so no enemy takes a second hit.
        Engine.Step(15);
        foreach (EnemyController e in Object.FindObjectsByType<EnemyController>(FindObjectsSortMode.None).Where(e => !e.deathCheck))
            e.TakeDamage(5f);
        Engine.Step(75);
    }

    /// <summary>
    /// Finds every live item in the scene, whatever layout or pool it came from.
    /// </summary>
    static EndlessItemController[] Items() => Object.FindObjectsByType<EndlessItemController>(FindObjectsSortMode.None);

    // ---- start: the first layout and the leaderboard ----
    [Fact]
    public void StartActivatesFirstLayoutWithGatedEnemiesAndShowsTopWaves()
    {
        // Ann's 30 ranks above the player's 12, so the player's best shows as rank 2.
        SteamHost.AddEntry("EndlessWave", "Ann", 30);
        SteamHost.AddEntry("EndlessWave", "Player", 12);
        Arena();
        Assert.True(layouts[0].activeSelf);
        Assert.False(layouts[1].activeSelf);
        Assert.True(TallyController.endlessMode);
        Assert.False(endless.fire.activeSelf);
        // Both checks pass only when the enemies drawn for the layout come from entries eligible
        // with no completed levels, leaving EnemyB out.
        Assert.All(layouts[0].GetComponent<WaveController>().waves[0].enemyPrefabs, p => Assert.Equal("EnemyA", p.name));
        Assert.Equal("EnemyA(Clone)", layouts[0].GetComponent<WaveController>().enemies.transform.GetChild(0).name);
        string text = endless.leaderboardText.text;
        Assert.StartsWith("<b>TOP 10 WAVES</b>", text);
        Assert.Contains(" 1. Ann                  Wave 30", text);
        Assert.Contains("Your Best</b>: Wave 12  (Rank 2)", text);
    }

    [Theory]
    [InlineData(false, "<b>TOP 10 WAVES</b>\n\nNo entries yet.\n\nYou have no score yet.\n")]
    [InlineData(true, "Steam not available.")]
    public void LeaderboardTextWhenEmptyOrOffline(bool offline, string expected)
    {
        // Restarts the engine with Steam reported as not running. The leaderboard then holds one
        // short line instead of the table.
        if (offline) Engine.Start(steamRunning: false);
        Arena();
        Assert.Equal(expected, endless.leaderboardText.text);
    }

    // ---- cleared layouts: fire, next wave, boss layouts, achievement ----
    [Fact]
    public void ClearedLayoutLightsFireShowsWaveAndRestartsTheNextWrapping()
    {
        Arena();
        ClearLayout();
        Assert.True(endless.fire.activeSelf);
        // Clearing wave 1 raises currentWave to 2 at once, but the next layout only appears after
        // a delay. That is why layouts[1] is still inactive here and active after 100 more frames.
        Assert.Equal(2, endless.currentWave);
        Assert.Equal("2", endless.waveText.text);
        Assert.True(endless.waveAnim.GetCurrentAnimatorStateInfo(0).IsName("waveSign"));
        Assert.False(layouts[1].activeSelf);
        Engine.Step(100);
        Assert.False(layouts[0].activeSelf);
        Assert.True(layouts[1].activeSelf);
        Assert.Equal("EnemyA(Clone)", layouts[1].GetComponent<WaveController>().enemies.transform.GetChild(0).name);
        // With only two layouts, clearing the second one wraps back to index 0 at wave 3.
        ClearLayout();
        Engine.Step(100);
        Assert.True(layouts[0].activeSelf);
        Assert.Equal(3, endless.currentWave);
    }

    [Fact]
    public void EnemyHitDuringALayoutPutsTheFireOutForThatLayout()
    {
        Arena();
        ClearLayout();
        Assert.True(endless.fire.activeSelf);
        // Waits until the second layout is active and its enemies have spawned.
        Engine.Step(230);
        EnemyController foe = layouts[1].GetComponentInChildren<EnemyController>();
        // Placing the enemy on the player forces a contact hit during this layout.
        foe.transform.position = player.transform.position;
        Engine.Step(2);
        Assert.Equal(3, player.healthPoints);
        Assert.False(endless.fire.activeSelf);
        ClearLayout();
        // The fire stays out for the rest of the layout in which the player was hit. It relights
        // after the next layout is cleared without a hit.
        Assert.False(endless.fire.activeSelf);
        Engine.Step(100);
        ClearLayout();
        Assert.True(endless.fire.activeSelf);
    }

    [Theory]
    [InlineData(10, true)]
    [InlineData(20, false)]
    public void TenthWaveTakesAnEligibleBossLayoutElseTheNextLayout(int bossWave, bool bossShown)
    {
        // Clearing from wave 9 makes wave 10. A requiredWave of 10 makes the boss eligible, while
        // 20 falls back to the next regular layout, layouts[1].
        Arena(e => { e.currentWave = 9; e.bossLayouts[1].requiredWave = bossWave; });
        ClearLayout();
        Engine.Step(100);
        Assert.Equal(bossShown, boss.activeSelf);
        Assert.Equal(!bossShown, layouts[1].activeSelf);
        Assert.False(gatedBoss.activeSelf);
        Assert.False(layouts[0].activeSelf);
        // The white-screen effect is expected whether or not a boss layout was chosen.
        Assert.NotNull(GameObject.Find("White Screen(Clone)"));
        Assert.Equal(3, (bossShown ? boss : layouts[1]).GetComponent<WaveController>().enemies.transform.childCount);
    }

    [Fact]
    public void FiftiethWaveUnlocksTheEndlessAchievement()
    {
        // Clearing from 49 reaches wave 50, the first threshold that unlocks an achievement; the
        // 150 one stays locked.
        Arena(e => e.currentWave = 49);
        Assert.False(SteamHost.IsAchieved("endless50"));
        ClearLayout();
        Assert.True(SteamHost.IsAchieved("endless50"));
        Assert.False(SteamHost.IsAchieved("endless150"));
    }

    // ---- item waves: spawning, picks and rerolls ----
    [Fact]
    public void FourthWaveSpawnsItemsAndTakesOneBlessingAndOneCurse()
    {
        // Clearing from wave 4 leads into an item wave, which restores the player from 1 to 3
        // health and skips the wave sign.
        Arena(e => e.currentWave = 4);
        player.healthPoints = 1;
        ClearLayout();
        Assert.True(endless.itemSign.activeSelf);
        Assert.Equal(3, player.healthPoints);
        Assert.False(endless.waveAnim.GetCurrentAnimatorStateInfo(0).IsName("waveSign"));
        Engine.Step(150);
        EndlessItemController[] items = Items();
        // All four eligible items spawn, one per spawn point; Gated is excluded.
        Assert.Equal(new[] { "Eye(Clone)", "Jump(Clone)", "Speed(Clone)", "Sword(Clone)" }, items.Select(i => i.name).OrderBy(n => n));
        Assert.Equal(endless.itemSpawnPoints.Select(t => t.position.x).OrderBy(x => x), items.Select(i => i.transform.position.x).OrderBy(x => x));
        EndlessItemController[] blessings = items.Where(i => i.isBlessing).ToArray();
        // Only one blessing and one curse may be taken per wave, so a second pick of either kind
        // returns false.
        Assert.True(endless.PickItem(blessings[0]));
        Assert.False(endless.PickItem(blessings[1]));
        Assert.True(endless.PickItem(items.First(i => i.isDamoclesCurse)));
        // Picking the Damocles curse raises the stack count from 0 to 1.
        Assert.Equal(1, endless.damoclesStacks);
        Assert.False(endless.PickItem(items.First(i => !i.isBlessing && !i.isDamoclesCurse)));
        // Once both picks are made, the items go away and the next regular layout starts.
        Engine.Step(100);
        Assert.Empty(Items());
        Assert.True(layouts[1].activeSelf);
        Assert.False(endless.itemSign.activeSelf);
    }

    [Fact]
    public void RerollOnlyBeforeAPickAndUpToMaxRerolls()
    {
        // Two rerolls are allowed, so the third attempt must fail.
        Arena(e => (e.currentWave, e.maxRerolls) = (4, 2));
        ClearLayout();
        // A reroll while the items still appear replaces the whole set.
        Until(() => Items().Length == 2);
        Assert.True(endless.TryRerollItems());
        Engine.Step(150);
        EndlessItemController[] first = Items();
        // A reroll draws again from the same eligible pool, so the full set of four distinct items
        // comes back.
        Assert.Equal(4, first.Select(i => i.name).Distinct().Count());
        NoErrors();
        Assert.True(endless.TryRerollItems());
        Engine.Step(60);
        // The earlier set is destroyed rather than kept alongside the new one.
        Assert.All(first, i => Assert.True(i == null));
        Assert.Equal(4, Items().Length);
        Assert.False(endless.TryRerollItems());
        // Raising the cap does not help: once any item is picked, rerolls are refused.
        endless.maxRerolls = 3;
        Assert.True(endless.PickItem(Items().First(i => i.isBlessing)));
        Assert.False(endless.TryRerollItems());
    }

    [Fact]
    public void ItemWaveWithTooFewEligibleItemsGoesToTheNextLayout()
    {
        // Pushing Eye to wave 9 leaves only one eligible curse, which the controller treats as too
        // few, so the item wave is skipped.
        Arena(e => { e.currentWave = 4; e.cursePool[1].requiredWave = 9; });
        ClearLayout();
        Engine.Step(150);
        Assert.Empty(Items());
        Assert.True(layouts[1].activeSelf);
        Assert.False(endless.itemSign.activeSelf);
    }

    // ---- death and the next run ----
    [Fact]
    public void DeathSubmitsTheWaveFadesAndTheNextRunShowsTheBest()
    {
        Arena(e => e.currentWave = 7);
        EndlessWaveController first = endless;
        // Four damage is expected to be lethal, which starts the fade out and then the reload of
        // the Endless scene.
        player.TakeDamage(4, false, false);
        Engine.Step(60);
        Assert.True(player == null);
        Assert.Equal(SceneTransitionController.state.fadeout, fade.currentState);
        Engine.Step(20);
        Assert.Equal(SceneTransitionController.state.fadein, fade.currentState);
        Engine.Step(90);
        // The old controller is destroyed by the reload, and endless now points at the one the new
        // BuildArena created.
        Assert.True(first == null);
        Assert.NotNull(endless);
        // Wave 7 is submitted on an empty board, so it shows as rank 1 in the next run.
        Assert.Contains("Your Best</b>: Wave 7  (Rank 1)", endless.leaderboardText.text);
    }

    // ---- picking an item up ----
    [Fact]
    public void UpInsideAnItemPicksItOncePerDamoclesStack()
    {
        // Starting with one Damocles stack, a single pick is expected to apply twice: two children
        // under Endless Items and two onDestroy calls.
        Arena(e => { e.currentWave = 4; e.damoclesStacks = 1; });
        ClearLayout();
        Engine.Step(150);
        EndlessItemController jump = Items().First(i => i.name == "Jump(Clone)");
        Vector3 scale = jump.transform.localScale;
        player.transform.position = jump.transform.position;
        Engine.Step(20);
        // Standing inside an item enlarges it by more than 15% as a pickup cue.
        Assert.True(jump.transform.localScale.x > scale.x * 1.15f);
        Hold("<Keyboard>/w");
        // The collider is disabled on pickup, so the same item cannot be picked again before it is
        // destroyed.
        Assert.False(jump.GetComponent<Collider2D>().enabled);
        Assert.Equal(2, GameObject.Find("Endless Items").transform.childCount);
        Assert.Equal(2, itemEvents);
        Assert.NotNull(GameObject.Find("White Screen(Clone)"));
        Engine.Step(60);
        Assert.True(jump == null);
        Assert.NotNull(GameObject.Find("Item Explosion(Clone)"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DamoclesPickStacksOnAnExistingSword(bool existing)
    {
        DamoclesController old = null;
        // When existing is true, a sword is already in the scene before the pick.
        Arena(e => { e.currentWave = 4; if (existing) old = Object.Instantiate(DamoclesPrefab()).GetComponent<DamoclesController>(); });
        ClearLayout();
        Engine.Step(150);
        // The prefab's onDestroy calls its own EnableDamocles, as wired in the inspector.
        EndlessItemController sword = Items().First(i => i.isDamoclesCurse);
        sword.onDestroy.AddListener(sword.EnableDamocles);
        player.transform.position = sword.transform.position;
        Engine.Step(2);
        Hold("<Keyboard>/w");
        DamoclesController[] swords = Object.FindObjectsByType<DamoclesController>(FindObjectsSortMode.None);
        Assert.Single(swords);
        // Stacking onto an existing sword raises its distanceMult from 1 to 1.25 instead of
        // creating a second sword.
        Assert.Equal(existing ? 1.25f : 1f, swords[0].distanceMult);
        Assert.Equal(existing, swords[0] == old);
        // The stack count rises to 1 whether or not a sword already existed.
        Assert.Equal(1, endless.damoclesStacks);
    }

    // ---- upgrade hooks ----
    static GameObject GunPrefab() => Engine.Prefab("Gun", go =>
    {
        var g = go.AddComponent<GunController>();
        g.impulse = go.AddComponent<CinemachineImpulseSource>();
        // The base cooldown of 0.2 is what the upgrade test expects to become 0.125.
        g.shootCooldown = 0.2f;
    });

    static GameObject BulletPrefab() => Engine.Prefab("Bullet", go =>
    {
        var b = go.AddComponent<BulletController>();
        b.rb = go.AddComponent<Rigidbody2D>();
        b.sprite = go.AddComponent<SpriteRenderer>();
        b.collider = go.AddComponent<BoxCollider2D>();
        b.bulletHit = Fx("Bullet Hit");
        // The base damage of 1 is what the homing and damage upgrades are checked against.
        b.bulletDamage = 1f;
    });

    [Fact]
    public void UpgradeHooksChangeTheRunAndLaterSpawnsReadIt()
    {
        GunController gun = null;
        WeaponController weapons = null;
        GameObject gunPrefab = null;
        Scene(() =>
        {
            BuildArena();
            gunPrefab = GunPrefab();
            gun = Object.Instantiate(gunPrefab).GetComponent<GunController>();
            weapons = Scenes.Object("Weapons", Vector3.zero).AddComponent<WeaponController>();
            weapons.persistentWeapons = Scenes.Object("PersistentWeapons", Vector3.zero).transform;
            weapons.specialCooldown = 10f;
            weapons.currentSpecial = Fx("Special");
            weapons.playerHand = Fx("Hand");
        }, "Endless");
        Engine.Step(3);
        // The item is instantiated on its own, outside an item wave, just to call its upgrade
        // hooks directly.
        EndlessItemController item = Object.Instantiate(endless.blessingPool[0].prefab).GetComponent<EndlessItemController>();
        Engine.Step(1);
        item.DecreaseSpecial(2f);
        item.IncreaseJumps();
        item.ModifyWalkSpeed(2f);
        item.ModifyHealth(2);
        item.DecreaseShootCooldown(0.1f);
        item.IncreaseBulletCount(1);
        item.EnableThorny();
        item.IncreaseReroll(2);
        item.EnableHoming();
        item.IncreaseBulletDamage(0.5f);
        // The special cooldown drops from 10 to 8 after DecreaseSpecial(2).
        Assert.Equal(8f, weapons.specialCooldown);
        Assert.Equal(1, player.extraJumps);
        Assert.Equal((12f, 12f), (player.walkSpeed, player.accelRate));
        Assert.Equal((6, 6), (player.maxHealthPoints, player.healthPoints));
        Assert.Equal(3, endless.maxRerolls);
        Assert.Equal((0.125f, 2), (gun.shootCooldown, gun.bulletsPerShot));
        // A gun spawned after the upgrades gets the same values, so the changes are stored for the
        // run and not only applied to weapons already present.
        GunController later = Object.Instantiate(gunPrefab).GetComponent<GunController>();
        BulletController bullet = Object.Instantiate(BulletPrefab()).GetComponent<BulletController>();
        Engine.Step(1);
        Assert.Equal((0.125f, 2), (later.shootCooldown, later.bulletsPerShot));
        Assert.True(bullet.isHoming);
        // Bullet damage rises from 1 to 1.5, and the bullet's scale is expected to grow to the
        // same 1.5.
        Assert.Equal((1.5f, 1.5f), (bullet.bulletDamage, bullet.transform.localScale.x));
        // Taking a hit after these hooks is expected to spawn a clone of the current special.
        player.TakeDamage(1, false, false);
        Assert.NotNull(GameObject.Find("Special(Clone)"));
        // OneShot sets the player's maximum and current health to 1, and an enemy spawned
        // afterwards is expected to have 0.1 health.
        item.OneShot();
        EnemyController foe = Object.Instantiate(endless.enemyPool[0].enemyPrefab, new Vector3(20f, 0f, 0f), Quaternion.identity).GetComponent<EnemyController>();
        Engine.Step(1);
        Assert.Equal((1, 1), (player.maxHealthPoints, player.healthPoints));
        Assert.Equal(0.1f, foe.healthPoints);
    }
}
