/*
 * Drives the level flow end to end: a checkpoint death that reloads the level, room triggers that
 * fade, swap camera bounds and move the player, additive loading around a persistent scene, and a
 * wave arena. Scenes are registered by name with builder lambdas and loaded through SceneManager.
 * The engine is then stepped a fixed number of frames before each check, so the asserts pin down
 * timing as well as outcome. Room() fills the shared player, cam and log fields.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>Checkpoints and respawn, room transitions, additive scene loading, the wave arena.</summary>
public class LevelFlowTests : TestBase
{
    /// <summary>
    /// Returns the first child under a named root, or null when the root is missing or empty. This
    /// is how the tests see what the persistent holders carry across a reload.
    /// </summary>
    static GameObject Held(string root) => GameObject.Find(root)?.transform.Cast<Transform>().FirstOrDefault()?.gameObject;

    // The virtual camera as the level holds it: following the player, confined to "CameraConfiner".
    static CameraController Rig(Transform follow)
    {
        new GameObject("CameraConfiner").AddComponent<CompositeCollider2D>();
        return Scenes.CameraRig(follow);
    }

    [Fact]
    public void DeathReloadsTheLevelAtTheCheckpointWithWeaponsAndCosmetics()
    {
        GameObject gun = Engine.Prefab("Pistol", g => g.AddComponent<GunController>());
        GameObject hat = Engine.Prefab("Hat", g => { g.AddComponent<SpriteRenderer>(); g.AddComponent<VanityController>().dampSpeed = 4f; });
        InventoryWeaponController weapon = null;
        InventoryCosmeticController cosmetic = null;
        SceneTransitionController fade = null;
        // The checkpoint scene holds the checkpoint, its fade, and one inventory entry each
        // pointing at the gun and hat prefabs.
        Engine.RegisterScene("LevelCheckpoint", () =>
        {
            new GameObject("Checkpoints").AddComponent<CheckpointController>();
            fade = Scenes.Fade<SceneTransitionController>("CheckpointTransition");
            (weapon = new GameObject("Pistol").AddComponent<InventoryWeaponController>()).weapon = gun;
            (cosmetic = new GameObject("Hat").AddComponent<InventoryCosmeticController>()).cosmetic = hat;
        });
        Scene(() =>
        {
            Scenes.Player(Vector3.zero);
            Scenes.Ground(new Vector3(0, -1, 0), new Vector2(40, 1));
            Trigger<CheckpointTriggerController>(new Vector3(10, 0, 0));
        }, "Level");
        SceneManager.LoadSceneAsync("LevelCheckpoint", LoadSceneMode.Additive);
        Engine.Step(3);
        weapon.SpawnWeapon();
        cosmetic.SetOppositeEquipped();
        PlayerController player = Object.FindAnyObjectByType<PlayerController>();
        // Moving onto the checkpoint trigger at x 10 with gravity off keeps the player there. It
        // also lets the respawn be checked for restoring baseGravity.
        player.transform.position = new Vector3(10, 0, 0);
        player.rb.gravityScale = 0f;
        Engine.Step(5);
        player.TakeDamage(4, false, false);
        // 120 frames after death the checkpoint fade is fading in and the weapon holder is already
        // empty.
        Engine.Step(120);
        Assert.Equal(SceneTransitionController.state.fadein, fade.currentState);
        Assert.Null(Held("PersistentWeapons"));
        Engine.Step(120);
        // After 120 more frames the old player is destroyed and a new one stands at the
        // checkpoint's x. The fade is running out, and a respawned gun is bound to the new player.
        PlayerController respawned = Object.FindAnyObjectByType<PlayerController>();
        Assert.True(player == null && respawned != null && respawned.rb.gravityScale == respawned.baseGravity);
        Assert.Equal(10f, respawned.transform.position.x, 3);
        Assert.Equal(SceneTransitionController.state.fadeout, fade.currentState);
        Assert.Same(respawned, Held("PersistentWeapons").GetComponent<GunController>().player);
        Assert.NotNull(Held("PersistentCosmetics"));
    }

    PlayerController player;
    CameraController cam;
    /// <summary>
    /// Filled by Room(). xUnit builds a new instance per test, so log starts empty in each one.
    /// </summary>
    readonly List<string> log = new List<string>();

    SceneTriggerController Room()
    {
        SceneTriggerController room = null;
        Scene(() =>
        {
            player = Scenes.Player(Vector3.zero);
            Scenes.Ground(new Vector3(0, -1, 0), new Vector2(60, 1));
            cam = Rig(player.transform);
            Scenes.Fade<SceneTransitionController>("Fade");
            new GameObject("RoomB").AddComponent<CompositeCollider2D>();
            // The trigger at x 3 sends the player to x 20 and names RoomB, created just above, as
            // the new camera bounds.
            room = Trigger<SceneTriggerController>(new Vector3(3, 0, 0));
            (room.transitionEnter, room.newPos, room.confinerName) = (Scenes.Sound("Whoosh"), new Vector2(20, 0), "RoomB");
            // Inspector wiring: each UnityEvent logs its name.
            foreach (var f in typeof(SceneTriggerController).GetFields().Where(f => f.FieldType == typeof(UnityEvent)))
            {
                // Each field gets its own listener capturing f, so log shows exactly which events
                // fired and in what order.
                var e = new UnityEvent();
                e.AddListener(() => log.Add(f.Name));
                f.SetValue(room, e);
            }
        });
        Engine.Step(2);
        return room;
    }

    [Fact]
    public void RoomTriggerFadesSwapsBoundsTeleportsAndHoldsInput()
    {
        SceneTriggerController room = Room();
        room.launchPlayer = true;
        var fade = Object.FindAnyObjectByType<SceneTransitionController>();
        Collider2D roomA = cam.confiner.BoundingShape2D;
        player.transform.position = new Vector3(3, 0, 0);
        // One frame on the trigger raises the first four events in order and starts the fade in
        // with the whoosh playing.
        Engine.Step(1);
        Assert.Equal(new[] { "onEnter", "onTransitionStart", "onFreeze", "onBeforeMove" }, log);
        Assert.True(fade.currentState == SceneTransitionController.state.fadein && room.transitionEnter.sound.isPlaying);
        InputHost.Press("<Keyboard>/d");
        // Frame timing after entry: bounds are still room A after 13 frames and RoomB by 19. By 33
        // the player is at x 20 with about 2 of invulnerability just granted.
        Engine.Step(12);
        Assert.Same(roomA, cam.confiner.BoundingShape2D);
        Engine.Step(6);
        Assert.Same(GameObject.Find("RoomB").GetComponent<CompositeCollider2D>(), cam.confiner.BoundingShape2D);
        Engine.Step(14);
        Assert.Equal(20f, player.transform.position.x, 3);
        Assert.InRange(player.iFrameTimeCount, 1.9f, 2f);
        // At 83 frames the held key still does nothing. By 93 the fade is going out, d moves the
        // player, and launchPlayer has thrown it upward faster than 40.
        Engine.Step(50);
        Assert.True(player.moveX == 0f && fade.currentState == SceneTransitionController.state.fadein);
        Engine.Step(10);
        Assert.True(player.moveX == 1f && fade.currentState == SceneTransitionController.state.fadeout);
        Assert.True(player.rb.linearVelocityY > 40f);
        Assert.Equal(new[] { "onEnter", "onTransitionStart", "onFreeze", "onBeforeMove", "onBoundsChanged", "onAfterMove", "onTransitionEnd", "onUnfreeze" }, log);
        // A second pass through the trigger runs the whole sequence again, and by then the upward
        // speed is under 40.
        player.transform.position = new Vector3(3, 0, 0);
        Engine.Step(95);
        Assert.Equal(2, log.Count(n => n == "onUnfreeze"));
        Assert.True(player.rb.linearVelocityY < 40f);
    }

    [Fact]
    public void LoadSceneWaitsItsDelayAndFastLoadOnlySwapsAndTeleports()
    {
        SceneTriggerController room = Room();
        room.teleportPlayer = false;
        // With teleportPlayer off, FastLoad still moves the player to x 20 and swaps bounds. It
        // raises only onTransitionEnd and leaves input enabled.
        room.FastLoad(0.5f);
        Engine.Step(32);
        Assert.Equal(new[] { "onTransitionEnd" }, log);
        Assert.Equal(20f, player.transform.position.x, 3);
        Assert.True(cam.confiner.BoundingShape2D.name == "RoomB" && player.input.BaseMap.enabled);
        Assert.Equal(SceneTransitionController.state.fadeout, Object.FindAnyObjectByType<SceneTransitionController>().currentState);
        log.Clear();
        player.transform.position = new Vector3(-5, 0, 0);
        // LoadScene(1f) raises nothing for 55 frames and the full opening sequence by 65, then
        // disables input. With teleportPlayer off the player stays at x -5.
        room.LoadScene(1f);
        Engine.Step(55);
        Assert.Empty(log);
        Engine.Step(10);
        Assert.Equal(new[] { "onSceneLoadStart", "onTransitionStart", "onFreeze", "onBeforeMove" }, log);
        Assert.False(player.input.BaseMap.enabled);
        Engine.Step(40);
        Assert.Equal(-5f, player.transform.position.x, 1);
    }

    // slowLoad: a load queued before the level's holds it back for a second, as a slow disk would.
    [Theory, InlineData(true, false), InlineData(false, false), InlineData(false, true)]
    public void LevelScenesLoadAdditivelyBesideThePersistentScene(bool persistentLoaded, bool slowLoad)
    {
        SceneController loader = null;
        Engine.RegisterScene("Persistent", () => player = Scenes.Player(Vector3.zero));
        Engine.RegisterScene("Room2", () => Scenes.Ground(new Vector3(0, -3, 0), new Vector2(20, 1)));
        Engine.RegisterScene("Slow", () => { });
        Scene(() =>
        {
            Scenes.Ground(new Vector3(0, -1, 0), new Vector2(20, 1));
            loader = new GameObject("Loader").AddComponent<SceneController>();
            (loader.persistentScene, loader.newScenes) = ("Persistent", new[] { "Room2", "Persistent" });
        }, "Room1");
        if (persistentLoaded) SceneManager.LoadSceneAsync("Persistent", LoadSceneMode.Additive);
        // allowSceneActivation false holds this load before activation, and Unity queues later
        // async loads behind it.
        AsyncOperation slow = SceneManager.LoadSceneAsync("Slow", LoadSceneMode.Additive);
        slow.allowSceneActivation = !slowLoad;
        Engine.Step(30);
        // If Persistent is already loaded, the player's physics is switched off straight away.
        loader.LoadScenesAdditive();
        Assert.False(persistentLoaded && player.rb.simulated);
        Engine.Step(60);
        slow.allowSceneActivation = true;
        Engine.Step(60);
        // The sorted names show each scene loaded once, even though newScenes repeats Persistent,
        // and Room1 gone. Room2 becomes the active scene.
        Assert.Equal("Persistent,Room2,Slow", string.Join(",", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).OrderBy(n => n)));
        Assert.Equal("Room2", SceneManager.GetActiveScene().name);
        Assert.True(loader == null && player.rb.simulated);
        // The loader went with Room1, physics is back on, and the player rests near y -2 on
        // Room2's ground at y -3 rather than Room1's at -1.
        Assert.Equal(-2f, player.transform.position.y, 1);
    }

    /// <summary>
    /// One foe prefab per x, each with a new spawn object at (x, 0, 0), so both arrays have the
    /// same length and pair by index.
    /// </summary>
    static WaveController.Wave Wave(GameObject foe, params float[] xs) => new WaveController.Wave
    {
        enemyPrefabs = xs.Select(_ => foe).ToArray(),
        spawnPoints = xs.Select(x => Scenes.Object("Spawn", new Vector3(x, 0, 0)).transform).ToArray()
    };

    [Fact]
    public void WaveArenaRunsItsWavesInOrderAndReleasesTheCamera()
    {
        GameObject foe = Engine.Prefab("Foe", g =>
        {
            var e = g.AddComponent<EnemyController>();
            (e.sprite, e.collider, e.impulse) = (g.AddComponent<SpriteRenderer>(), g.AddComponent<BoxCollider2D>(), g.AddComponent<CinemachineImpulseSource>());
            (e.flashMaterial, e.healthPoints, e.canHurtPlayer) = (new Material(), 1f, false);
        });
        WaveController arena = null;
        int completed = 0;
        Scene(() =>
        {
            Scenes.Managers();
            player = Scenes.Player(new Vector3(-8, 0, 0));
            Scenes.Ground(new Vector3(0, -1, 0), new Vector2(40, 1));
            cam = Rig(player.transform);
            // The arena's 1 by 10 box around y 2 spans y -3 to 7, so the player at x -8 stays
            // outside it until moved to the origin.
            arena = Trigger<WaveController>(new Vector3(0, 2, 0));
            (arena.collider = arena.GetComponent<BoxCollider2D>()).size = new Vector2(1, 10);
            (arena.spawn, arena.bounds, arena.enemies) = (Scenes.Sound("Spawn"), new GameObject("Bounds"), new GameObject("Enemies"));
            arena.waveImage = new GameObject("Banner", typeof(RectTransform));
            arena.waveImage.AddComponent<SpriteRenderer>().sharedMaterial = new Material();
            arena.waveImage.AddComponent<WaveImageController>().animSpeed = 2f;
            arena.waveSpawnPar = Engine.Prefab("Poof");
            arena.waves = new[] { Wave(foe, -3, 3), Wave(foe, 0) };
            arena.onWavesCompleted = new UnityEvent();
            arena.onWavesCompleted.AddListener(() => completed++);
        });
        Transform enemies = arena.enemies.transform;
        EnemyController Foe(int i) => enemies.GetChild(i).GetComponent<EnemyController>();
        Vector2 Banner() => arena.waveImage.GetComponent<RectTransform>().anchoredPosition;
        Engine.Step(5);
        Assert.False(arena.bounds.activeSelf || arena.waveImage.activeSelf);
        player.transform.position = Vector3.zero;
        Engine.Step(1);
        Assert.Same(arena.transform, cam.main.Follow);
        Assert.True(arena.bounds.activeSelf && arena.waveImage.activeSelf && enemies.childCount == 1);
        // Six frames after entry both first-wave foes stand at their spawn x and still have
        // waveHitCooldown set.
        Engine.Step(6);
        Assert.Equal(new[] { -3f, 3f }, new[] { enemies.GetChild(0).position.x, enemies.GetChild(1).position.x });
        Assert.True(Foe(0).waveHitCooldown && Foe(1).waveHitCooldown);
        Foe(0).TakeDamage(5f);
        float low = 1f, high = 0f;
        // Between waves the banner's alpha is tracked for 60 frames, and it must dip below 0.1 and
        // rise above 0.9.
        for (int i = 0; i < 60; i++)
        {
            Engine.Step(1);
            float a = arena.waveImage.GetComponent<SpriteRenderer>().sharedMaterial.GetColor("_Color").a;
            (low, high) = (Mathf.Min(low, a), Mathf.Max(high, a));
        }
        Assert.True(low < 0.1f && high > 0.9f && enemies.childCount == 2);
        Foe(1).TakeDamage(5f);
        Engine.Step(60);
        // Index 2 is expected to be the second wave's single foe, at x 0.
        Assert.Equal(0f, enemies.GetChild(2).position.x);
        Engine.Step(130);
        Assert.True(!Foe(2).waveHitCooldown && Foe(2).sprite.enabled);
        Foe(2).TakeDamage(5f);
        // Steps until onWavesCompleted has fired, at most 60 frames, then 15 more so the banner
        // can slide down.
        for (int i = 0; i < 60 && completed == 0; i++) Engine.Step(1);
        Engine.Step(15);
        Assert.True(completed == 1 && !arena.bounds.activeSelf && Banner().y < -10f);
        Assert.Same(player.transform, cam.main.Follow);
        Engine.Step(30);
        Assert.True(!arena.waveImage.activeSelf && Banner() == Vector2.zero);
        (arena.teleportPlayer, arena.teleportOverride) = (true, new Vector3(0, 1, 0));
        // Worked numbers: the arena at (0, 2) plus teleportOverride (0, 1) puts the player at (0,
        // 3) with iFrameTimeCount 3. One frame later the first wave has started over.
        arena.RestartWaves();
        Assert.True(player.transform.position == new Vector3(0, 3, 0) && player.iFrameTimeCount == 3f);
        Engine.Step(1);
        Assert.Equal(1, enemies.childCount);
        Assert.Same(arena.transform, cam.main.Follow);
    }
}
