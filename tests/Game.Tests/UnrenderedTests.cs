/*
 * Tests the Unrendered boss fight and the objects it spawns, inside a partial test class. Small
 * helpers assemble the boss, its shield and arrows from bare components with fixed numbers. Each
 * test builds a scene through Scene, advances time with Seconds, Engine.Step or StepUntil, then
 * checks state, spawned clones and the global light. The long boss test watches the state machine
 * step by step and files every new clone under the state that was active when it appeared. The
 * other tests cover arrows, shields and vines, wegas, cycling backgrounds and the end screen,
 * seeds and shreaks, and the shop-digit code that switches scenes.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;
using UState = UnrenderedController.state;

/// <summary>The Unrendered boss, its arrows, shield, vines, wegas, seeds and shreaks, its end and the secret code.</summary>
public partial class LateBossTests
{
    /// <summary>
    /// The light's starting color. Comparing against it shows that the boss restored the light
    /// after darkening it.
    /// </summary>
    static readonly Color SceneLight = new Color(0.4f, 0.4f, 0.5f, 1f);

    /// <summary>
    /// Looked up by name on every access rather than cached, so the scene object must carry exactly
    /// this name.
    /// </summary>
    static Light2D GlobalLight => GameObject.Find("Global Light 2D").GetComponent<Light2D>();

    /// <summary>
    /// A shield with 2 health points on the Enemy layer, so player weapons reach it. In the shield
    /// test a single 2-damage hit kills it and spawns its shieldFlash.
    /// </summary>
    static GameObject Shield() => Engine.Prefab("shield", g =>
    {
        UnrenderedShieldController s = g.AddComponent<UnrenderedShieldController>();
        (s.sprite, s.collider, s.impulse, s.flashMaterial, s.healthPoints) = (g.AddComponent<SpriteRenderer>(), g.AddComponent<BoxCollider2D>(), g.AddComponent<CinemachineImpulseSource>(), new Material(), 2f);
        (s.anim, s.death, s.whiteScreen, g.layer) = (g.AddComponent<Animator>(), Sfx(s), Fx("shieldFlash"), LayerMask.NameToLayer("Enemy"));
    });

    // The boss scene: the "Global Light 2D" the boss looks up, the red and boss backgrounds, and the boss with its poses.
    static UnrenderedController Unrendered()
    {
        // Created before the boss is built, so the light already exists when the boss starts.
        Obj("Global Light 2D").AddComponent<Light2D>().color = SceneLight;
        // The boss gets 50 health, which is exactly the damage the death test deals in one hit.
        UnrenderedController u = Boss<UnrenderedController>(V(10f, -4f), 50f);
        (u.clockPos, u.snap, u.leftArm, u.split, u.body, u.bubble) = (Obj("ClockPos", u).transform, Obj("Snap", u, false), Obj("LeftArm", u, false), Obj("Split", u, false), Obj("Body", u), Obj("Bubble", u, false));
        (u.scream, u.clock, u.crack, u.redBG, u.bossBG) = (Sfx(u), Sfx(u), Sfx(u), Obj("RedBG", null, false), Obj("BossBG"));
        // Starts red so the death check can tell that the boss repainted it white.
        u.redBG.AddComponent<SpriteRenderer>().color = Color.red;
        (u.creepyEye, u.clockPar, u.splitScreen, u.whiteScreen, u.rain) = (Fx("creepyEye"), Fx("clockPar"), Fx("splitScreen"), Fx("whiteScreen"), Fx("rain"));
        (u.missile, u.arrowDown, u.arrowDiagonal, u.arrowSide, u.hands, u.wegaFalling) = (Fx("missile"), Fx("arrowDown"), Fx("arrowDiagonal"), Fx("arrowSide"), Fx("hands"), Fx("wegaFalling"));
        (u.vines, u.shreak, u.seed, u.shield) = (Fx("vines"), Fx("shreak"), Fx("seed"), Shield());
        (u.idleCooldown, u.missilesCooldown, u.missileSpawnInterval, u.arrowCooldown, u.arrowSpawnInterval, u.splitCooldown) = (0.5f, 2f, 0.5f, 2f, 0.4f, 3f);
        (u.vineCooldown, u.shreakCooldown, u.seedCooldown, u.shieldCooldown) = (1.5f, 1f, 2.5f, 1.5f);
        return u;
    }

    [Fact]
    public void UnrenderedRunsWeightedAttacksThenDiesLeavingTheEyeAndLight()
    {
        PlayerController player = null;
        UnrenderedController boss = null;
        Scene(() => (player, boss) = (Arena(0f), Unrendered()));
        // A huge invulnerability timer keeps the boss's attacks from ending the run early.
        player.iFrameTimeCount = 999f;
        // By 3.9 seconds the intro must be over and the boss idle.
        Seconds(3.9f);
        Assert.Equal(UState.idle, boss.currentState);
        var attacks = new List<UState>();
        var spawns = new Dictionary<UState, SortedSet<string>>();
        // Seeded with everything already alive, so only objects spawned during the loop get
        // recorded.
        var seen = new HashSet<GameObject>(Engine.LiveObjects());
        float start = 0f;
        for (int i = 0; i < 60 * 60; i++)
        {
            var before = boss.currentState;
            Engine.Step(1);
            var now = boss.currentState;
            // Any change into a non-idle state counts as a new attack, and its start time is kept
            // for the timing checks below.
            if (now != before && now != UState.idle)
            {
                attacks.Add(now);
                start = Time.time;
            }
            // Where(seen.Add) filters and records in one pass, so each clone is filed once, under
            // the state of the step it first appeared in.
            foreach (GameObject g in Engine.LiveObjects().Where(seen.Add).Where(g => g.name.EndsWith("(Clone)")))
                (spawns.TryGetValue(now, out var names) ? names : spawns[now] = new SortedSet<string>()).Add(g.name.Replace("(Clone)", ""));
            // Darkness is expected only during split, and only after the first half second of it.
            bool dark = now == UState.split && Time.time - start > 0.5f;
            // Within 0.05 s of the half-second mark the switch may fall on either side, so the
            // check is skipped there. For example, at 0.47 s into split the light must still be
            // SceneLight and redBG hidden, and at 0.6 s it must be black with redBG shown.
            if (Mathf.Abs(Time.time - start - 0.5f) > 0.05f) Assert.True(GlobalLight.color == (dark ? Color.black : SceneLight) && boss.redBG.activeSelf == dark);
            // The split object is visible exactly while the boss is in split, in every step of the
            // loop.
            Assert.Equal(now == UState.split, boss.split.activeSelf);
            // Between 0.55 and 1.45 s into an arrows attack, the boss's x scale must be 0.5.
            if (now == UState.arrows && Mathf.Abs(Time.time - start - 1f) < 0.45f) Assert.Equal(0.5f, boss.transform.localScale.x);
        }
        Assert.Equal(7, attacks.Distinct().Count());
        // Attacks always pass through idle, so consecutive entries must differ, meaning no attack
        // repeats back to back.
        Assert.All(attacks.Zip(attacks.Skip(1)), p => Assert.NotEqual(p.First, p.Second));
        string Spawns(UState s) => string.Join(",", spawns[s]);
        // clockPar appears in every attack's set, alongside that attack's own effects.
        Assert.Equal("clockPar,missile", Spawns(UState.missiles));
        Assert.Equal("arrowDiagonal,arrowDown,arrowSide,clockPar", Spawns(UState.arrows));
        Assert.Equal("clockPar,hands,rain,splitScreen,wegaFalling,whiteScreen", Spawns(UState.split));
        Assert.Equal("clockPar,vines", Spawns(UState.vines));
        Assert.Equal("clockPar,shreak", Spawns(UState.shreak));
        Assert.Equal("clockPar,seed", Spawns(UState.seeds));
        // Checked with Contains rather than an exact list, so other clones in the shield state
        // don't fail the test.
        Assert.Contains("shield", spawns[UState.shield]);
        (Music.clip, boss.immuneToDamage) = (new AudioClip(), false);
        // 50 damage matches the 50 health given in Unrendered, which kills the boss.
        boss.TakeDamage(50f);
        Seconds(1f);
        // After one second the boss is dying, the defeat is recorded, and the split object is
        // still hidden.
        Assert.True(boss.currentState == UState.die && SteamHost.IsAchieved("defeatUnrendered") && !boss.split.activeSelf);
        Seconds(0.8f);
        // At 1.8 s the split view replaces the body, the light goes black, and the boss background
        // is hidden.
        Assert.True(boss.split.activeSelf && !boss.body.activeSelf && GlobalLight.color == Color.black && !boss.bossBG.activeSelf);
        Assert.True(boss.redBG.activeSelf && boss.redBG.GetComponent<SpriteRenderer>().color == Color.white && Music.clip != null);
        Seconds(0.2f);
        // Two seconds after the killing hit the music clip has been cleared.
        Assert.Null(Music.clip);
        Seconds(1.3f);
        // At 3.3 s the boss object is destroyed, the light is back to SceneLight, and exactly one
        // creepyEye was left behind.
        Assert.True(boss == null && GlobalLight.color == SceneLight && Spawned("creepyEye").Count == 1);
        NoErrors();
    }

    // The arrow prefab: its aimed child holds the controller, the warning line, a solid hitbox and a body without gravity.
    static GameObject Arrow() => Engine.Prefab("arrow", root =>
    {
        // The controller sits on a child of the prefab root.
        GameObject g = Obj("Arrow", root.transform);
        // A -90° turn about z points the child's right axis straight down, which is why the test
        // expects a negative y velocity at launch.
        g.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
        UnrenderedArrowController a = g.AddComponent<UnrenderedArrowController>();
        (a.lineIndicator, a.sprite, a.impulse, a.rb, a.hitbox) = (Obj("Line", g.transform), g.AddComponent<SpriteRenderer>(), g.AddComponent<CinemachineImpulseSource>(), g.AddComponent<Rigidbody2D>(), g.AddComponent<ConstantHitboxController>());
        (a.rb.gravityScale, a.hitbox.collider, a.hit, a.launch, a.arrowSpeed) = (0f, g.AddComponent<BoxCollider2D>(), Sfx(a), Sfx(a), 30f);
    });

    [Fact]
    public void UnrenderedArrowsPullBackLaunchInTurnAndStickInTheGround()
    {
        UnrenderedArrowController first = null, second = null;
        Scene(() => (_, first, second) = (Arena(-20f), Spawn<UnrenderedArrowController>(Arrow(), V(0f, 10f)), Spawn<UnrenderedArrowController>(Arrow(), V(5f, 10f))));
        Engine.Step(1);
        // On the first step the arrow is almost transparent and harmless.
        Assert.True(first.sprite.color.a < 0.1f && !first.hitbox.enabled);
        Seconds(0.5f);
        // After half a second it is fully opaque and has been pulled back more than 2.9 units
        // above its spawn height of 10.
        Assert.True(first.sprite.color.a == 1f && first.transform.position.y > 12.9f);
        // The hitbox switching on marks the launch, which must come within 0.2 s.
        StepUntil(() => first.hitbox.enabled, 0.2f);
        float launched = Time.time;
        Assert.True(!first.lineIndicator.activeSelf && first.rb.linearVelocity.y < -29.9f);
        StepUntil(() => second.hitbox.enabled, 0.3f);
        // The second arrow launches 0.14 to 0.2 s after the first, so the two fire in turn rather
        // than together.
        Assert.InRange(Time.time - launched, 0.14f, 0.2f);
        Seconds(0.3f);
        // Landing stops the arrow, freezes its body and fires one camera impulse.
        Assert.True(first.rb.linearVelocity == Vector2.zero && first.rb.constraints == RigidbodyConstraints2D.FreezeAll && first.impulse.impulseCount == 1);
        // It sticks near ground level and stays dangerous for a while.
        Assert.True(first.transform.position.y is > -0.1f and < 1f && first.hitbox.enabled);
        Seconds(0.35f);
        // 0.35 s later the hitbox is off, and one second after that the arrow has partly faded.
        Assert.False(first.hitbox.enabled);
        Seconds(1f);
        Assert.InRange(first.sprite.color.a, 0.1f, 0.6f);
        NoErrors();
    }

    [Fact]
    public void UnrenderedShieldKeepsTheBossImmuneUntilGoneAndVinesArmInTurn()
    {
        UnrenderedController boss = null;
        Scene(() => (_, boss) = (Arena(-20f), Unrendered()));
        // A very long idle cooldown keeps the boss from attacking during the test.
        boss.idleCooldown = 99f;
        Engine.Step(1);
        UnrenderedShieldController shield = Spawn<UnrenderedShieldController>(boss.shield, Vector3.zero);
        // Two shields are spawned, so immunity has to survive the loss of one of them.
        UnrenderedShieldController other = Spawn<UnrenderedShieldController>(boss.shield, Vector3.zero);
        Seconds(0.5f);
        Assert.True(boss.immuneToDamage && boss.bubble.activeSelf);
        // The shield is held exactly 8 units from a point 3 right of and 9 above the boss.
        Assert.Equal(8f, Vector3.Distance(shield.transform.position, boss.transform.position + V(3f, 9f)), 3);
        // This hit lands while shielded. Health later reads 40, not 30, which shows it was
        // ignored.
        boss.TakeDamage(10f);
        // 2 damage equals the shield's 2 health, so this shield dies while the first still stands.
        other.TakeDamage(2f);
        Seconds(0.2f);
        Assert.True(boss.immuneToDamage);
        shield.TakeDamage(2f);
        Seconds(0.2f);
        // Killing the last shield lifts immunity as soon as its death animation starts.
        Assert.True(Playing(shield.anim, "unrenderedShieldDie") && !boss.immuneToDamage);
        Seconds(0.5f);
        Assert.True(shield == null && !boss.immuneToDamage && !boss.bubble.activeSelf);
        // Each of the two shield deaths spawned one flash.
        Assert.Equal(2, Spawned("shieldFlash").Count);
        boss.TakeDamage(10f);
        // 50 − 10 = 40, so only this hit counted.
        Assert.Equal(40f, boss.healthPoints);
        GameObject prefab = Engine.Prefab("vine", g =>
        {
            UnrenderedVineController v = g.AddComponent<UnrenderedVineController>();
            (v.sprite, v.collider, v.impulse, v.flashMaterial, v.healthPoints) = (g.AddComponent<SpriteRenderer>(), g.AddComponent<BoxCollider2D>(), g.AddComponent<CinemachineImpulseSource>(), new Material(), 2f);
            (v.hitbox, v.spawn, v.hit, v.die, v.whiteScreen) = (g.AddComponent<ConstantHitboxController>(), Sfx(v), Sfx(v), Sfx(v), Fx("whiteScreen"));
            v.hitbox.collider = v.collider;
        });
        // Three vines spaced 3 units apart, so they can arm one after another.
        var vines = Enumerable.Range(0, 3).Select(i => Spawn<UnrenderedVineController>(prefab, V(i * 3f, 0f))).ToArray();
        Seconds(0.5f);
        // Half a second in, every vine is still immune, with no hitbox and unable to hurt the
        // player.
        Assert.All(vines, v => Assert.True(v.immuneToDamage && !v.hitbox.enabled && !v.canHurtPlayer));
        vines[0].TakeDamage(5f);
        // Damage taken while immune is ignored, so health stays at 2.
        Assert.Equal(2f, vines[0].healthPoints);
        StepUntil(() => !vines[0].immuneToDamage, 2f);
        // The first vine arms while the third is still immune, which shows they arm in turn.
        Assert.True(vines[0].hitbox.enabled && vines[2].immuneToDamage);
        Seconds(0.15f);
        // 0.15 s later all three are armed and visible.
        Assert.All(vines, v => Assert.True(!v.immuneToDamage && v.hitbox.enabled && v.sprite.enabled));
        // 2 damage equals the vine's health and kills it.
        vines[1].TakeDamage(2f);
        Engine.Step(2);
        // Within two steps it stops hurting, drawing and colliding, and 2.2 s later the object is
        // gone.
        Assert.False(vines[1].hitbox.enabled || vines[1].sprite.enabled || vines[1].collider.enabled);
        Seconds(2.2f);
        Assert.True(vines[1] == null);
        NoErrors();
    }

    [Fact]
    public void WegaAimsAtALaggingTargetThenLungesWithItsHitbox()
    {
        PlayerController player = null;
        WegaController wega = null;
        GameObject prefab = Engine.Prefab("wega", g =>
        {
            WegaController w = g.AddComponent<WegaController>();
            (w.impulse, w.lineIndicator, w.lunge, w.lunge2, w.hitbox) = (g.AddComponent<CinemachineImpulseSource>(), g.AddComponent<LineRenderer>(), Sfx(w), Sfx(w), g.AddComponent<ConstantHitboxController>());
            (w.hitbox.collider, w.hitbox.contactDamage, w.shakeAmount, w.targetSmoothTime) = (g.AddComponent<BoxCollider2D>(), 1, 0.01f, 0.3f);
        });
        Scene(() => (player, wega) = (Arena(0f), Spawn<WegaController>(prefab, V(8f, 4f))));
        Seconds(1f);
        LineRenderer line = wega.lineIndicator;
        // While aiming, the line starts at the wega in translucent red and the hitbox is off.
        Assert.True(!wega.hitbox.enabled && line.enabled && line.GetPosition(0) == wega.transform.position && line.startColor == new Color(1f, 0f, 0f, 0.35f));
        // After one second the lagging aim point has caught up to within 0.5 of the player.
        Assert.True(Vector3.Distance(player.transform.position, line.GetPosition(1)) < 0.5f);
        var colors = new HashSet<Color>();
        Seconds(1.1f);
        // Sampling the line color over 50 steps: two distinct colors mean the line blinks before
        // the lunge.
        for (int i = 0; i < 50; i++)
        {
            Engine.Step(1);
            colors.Add(line.startColor);
        }
        // The aim point is captured just before the lunge so the landing spot can be compared with
        // it.
        Vector3 target = line.GetPosition(1);
        Seconds(0.1f);
        // 0.1 s later the wega is lunging: hitbox on, line hidden, and the player not yet hurt.
        Assert.True(colors.Count == 2 && wega.hitbox.enabled && !line.enabled && player.healthPoints == 4);
        Seconds(0.35f);
        // The wega ends within 0.1 of the captured target, the player has lost one health point,
        // and the line is back for the next aim.
        Assert.True(Vector2.Distance(wega.transform.position, target) < 0.1f && player.healthPoints == 3 && !wega.hitbox.enabled && line.enabled);
        NoErrors();
    }

    [Fact]
    public void UnrenderedBackgroundsCycleAndTheEndQuitsTheGame()
    {
        GameObject[] bgs = null;
        GameObject end = null;
        Scene(() =>
        {
            UnrenderedBackgroundController bg = Obj("Backgrounds").AddComponent<UnrenderedBackgroundController>();
            bgs = new[] { Obj("bg", bg), Obj("bg2", bg), Obj("bg3", bg), Obj("bg4", bg) };
            (bg.bg, bg.bg2, bg.bg3, bg.bg4) = (bgs[0], bgs[1], bgs[2], bgs[3]);
            end = Obj("UnrenderedDead");
            end.AddComponent<UnrenderedDeadController>();
        });
        var shown = new List<string>();
        // Samples at 0.5, 2.5, 4.5, 6.5 and 8.5 s. One background shows per two seconds, wrapping
        // from bg4 back to bg.
        for (int i = 0; i < 5; i++)
        {
            Seconds(i == 0 ? 0.5f : 2f);
            shown.Add(string.Join(",", bgs.Where(g => g.activeSelf).Select(g => g.name)));
        }
        Assert.Equal(new[] { "bg", "bg2", "bg3", "bg4", "bg" }, shown);
        Assert.False(Application.quitRequested);
        Object.Destroy(end);
        Engine.Step(1);
        // Destroying the end object requests an application quit within one step.
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void SeedLandsIntoACactusAndShreakSteersThenExplodes()
    {
        PlayerController player = null;
        SeedController seed = null;
        ShreakController shreak = null;
        GameObject seedPrefab = Engine.Prefab("seed", g =>
        {
            SeedController s = g.AddComponent<SeedController>();
            (s.rb, s.cactus, s.hitParticle) = (g.AddComponent<Rigidbody2D>(), Fx("cactus"), Fx("hitParticle"));
            g.AddComponent<BoxCollider2D>();
        });
        GameObject shreakPrefab = Engine.Prefab("shreak", g =>
        {
            ShreakController s = g.AddComponent<ShreakController>();
            (s.rb, s.explosion, s.shreakSpeed) = (g.AddComponent<Rigidbody2D>(), Fx("explosion"), 10f);
            // Without gravity, the shreak's velocity comes only from its steering.
            s.rb.gravityScale = 0f;
        });
        Scene(() => (player, seed, shreak) = (Arena(0f), Spawn<SeedController>(seedPrefab, V(-10f, 6f)), Spawn<ShreakController>(shreakPrefab, V(20f, 20f))));
        Seconds(0.5f);
        // The seed spins at 1250 while airborne.
        Assert.Equal(1250f, seed.rb.angularVelocity);
        Assert.True(Vector2.Dot(shreak.rb.linearVelocity.normalized, (player.transform.position - shreak.transform.position).normalized) > 0.99f);
        // At 0.5 s the shreak heads at the player at 4–6 units/s. By 2 s it has reached its
        // shreakSpeed of 10.
        Assert.InRange(shreak.rb.linearVelocity.magnitude, 4f, 6f);
        Seconds(1.5f);
        // The seed's spin stops once it lands.
        Assert.Equal(0f, seed.rb.angularVelocity);
        Assert.InRange(shreak.rb.linearVelocity.magnitude, 9.9f, 10.01f);
        Vector3 landed = seed.transform.position;
        Seconds(6.1f);
        // 6.1 s after landing the seed is gone, and a single cactus stands 35 units below the
        // landing spot.
        Assert.True(seed == null && Spawned("cactus").Single().transform.position == landed + Vector3.down * 35f);
        Assert.True(Spawned("hitParticle").Count == 1 && Spawned("explosion").Count == 0);
        Seconds(2f);
        // By about 10 s the shreak has exploded exactly once.
        Assert.True(shreak == null && Spawned("explosion").Count == 1);
        Spawn<ShreakController>(shreakPrefab, V(20f, 20f));
        Engine.RegisterScene("Next", () => { });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Next");
        Engine.Step(3);
        // A shreak alive during a scene load leaves no explosion behind.
        Assert.Empty(Spawned("explosion"));
        NoErrors();
    }

    /// <summary>
    /// The test uses these entries by position only: a code's index plus one is how many taunts its
    /// zone needs.
    /// </summary>
    static readonly string[] DigitCodes = { "MQ==", "Mg==", "Mw==", "NA==", "NQ==", "Ng==", "Nw==", "OA==", "OQ==" };

    [Fact]
    public void UnrenderedSecretCodeFromTheShopDigitsSwitchesScene()
    {
        PlayerController player = null;
        UnrenderedShopController shop = null;
        Scene(() =>
        {
            (player, shop) = (Arena(0f), Obj("Shop").AddComponent<UnrenderedShopController>());
            ShopItemController Item(string name)
            {
                ShopItemController item = Obj("Item" + name).AddComponent<ShopItemController>();
                (item.isWeapon, item.itemName) = (false, name);
                return item;
            }
            (shop.itemA, shop.itemB, shop.itemC) = (Item("A"), Item("B"), Item("C"));
            UnrenderedSecretController secret = Obj("Secret").AddComponent<UnrenderedSecretController>();
            (secret.scene, secret.zoneA, secret.zoneB, secret.zoneC) = (SceneSwitch(), Zone<UnrenderedSecretZoneController>(-10f), Zone<UnrenderedSecretZoneController>(10f), Zone<UnrenderedSecretZoneController>(20f));
        });
        Engine.Step(2);
        // After two steps, each shop item's info shows one of the shop's three static codes.
        string[] codes = { UnrenderedShopController.codeA, UnrenderedShopController.codeB, UnrenderedShopController.codeC };
        Assert.Equal(codes, new[] { shop.itemA.itemInfo, shop.itemB.itemInfo, shop.itemC.itemInfo });
        // IndexOf returns -1 for a code not in the table, which gives 0 and fails the 1–9 range
        // check.
        int[] counts = codes.Select(c => System.Array.IndexOf(DigitCodes, c) + 1).ToArray();
        Assert.All(counts, n => Assert.InRange(n, 1, 9));
        // Moves the player into a zone, waits two steps so the zone sees the player, then taunts
        // the given number of times.
        void TauntIn(float x, int times)
        {
            player.transform.position = V(x, 0f);
            Engine.Step(2);
            for (int i = 0; i < times; i++) Taunt();
        }
        // A single taunt in zone C at x 20, placed between A and B, breaks the sequence, so the
        // scene stays "Test".
        foreach (var (x, n) in new[] { (-10f, counts[0]), (20f, 1), (10f, counts[1]), (20f, counts[2]) }) TauntIn(x, n);
        Seconds(0.5f);
        Assert.Equal("Test", ActiveScene);
        // Two taunts at x 0, outside every zone, don't break the sequence. A, B and C with the
        // right counts switch to "Next".
        foreach (var (x, n) in new[] { (-10f, counts[0]), (0f, 2), (10f, counts[1]), (20f, counts[2]) }) TauntIn(x, n);
        Seconds(0.5f);
        Assert.Equal("Next", ActiveScene);
    }
}
