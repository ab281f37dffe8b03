/*
 * Tests weapons by building each one from bare components and then firing, swinging or throwing it
 * in a small arena. Arena sets the layer ignores before placing the player on a ground strip. Foe
 * fills the shared fields of enemies, bosses and trash-boss segments, and the prefab helpers give
 * every weapon fixed numbers that the assertions derive from. A weapon is either cloned under
 * PersistentWeapons with Held, as the player's equipped one, or spawned under TemporaryObjects.
 * Tests then drive key input and steps and inspect health, velocities and the clones under
 * TemporaryObjects through Temp and TempCount.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine.Events;

/// <summary>Guns, bullets, casings, bomb, explosion, hook, minigun, shotgun, RPG, sword.</summary>
public class WeaponTests : TestBase
{
    /// <summary>
    /// The J key is the fire input used by every test.
    /// </summary>
    internal const string Fire = "<Keyboard>/j";
    /// <summary>
    /// NameToLayer returns -1 for a name that isn't defined.
    /// </summary>
    internal static int L(string n) => LayerMask.NameToLayer(n);

    /// <summary>A level: managers (TemporaryObjects), camera, ground, the player standing at the origin; the project's layer
    /// matrix: bullets and debris pass through the player and each other; foes hurt by overlap, not by contact.</summary>
    internal static PlayerController Arena()
    {
        // The first name is paired with each of the others. Here Particle ignores Player,
        // Particle, Enemy and Bullet.
        Scenes.IgnoreLayers("Bullet", "Player", "Bullet");
        Scenes.IgnoreLayers("Particle", "Player", "Particle", "Enemy", "Bullet");
        Scenes.IgnoreLayers("Player", "Enemy", "Boss");
        // The ground is centered at y -1.5 and is 2 tall, so its top sits at y -0.5. That is the
        // height landing casings and bombs settle on.
        return GroundLevel(Vector3.zero, new Vector3(0f, -1.5f), new Vector2(60f, 2f));
    }

    /// <summary>
    /// Through dynamic, one builder sets the same-named fields on any of the three foe types.
    /// </summary>
    static dynamic Foe(System.Type type, Vector3 pos, float hp, string layer)
    {
        GameObject go = Scenes.Object(type.Name, pos);
        go.layer = L(layer);
        // A kinematic body is not moved by gravity or collisions, so foes stay where they are
        // placed unless code moves them.
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        dynamic f = go.AddComponent(type);
        f.collider = go.AddComponent<BoxCollider2D>();
        f.sprite = go.AddComponent<SpriteRenderer>();
        f.impulse = go.AddComponent<CinemachineImpulseSource>();
        f.flashMaterial = new Material();
        f.healthPoints = hp;
        return f;
    }
    internal static EnemyController Enemy(Vector3 pos, float hp = 10f) => Foe(typeof(EnemyController), pos, hp, "Enemy");
    internal static BossController Boss(Vector3 pos, float hp = 10f) => Foe(typeof(BossController), pos, hp, "Boss");
    internal static TrashBossSegmentController Segment(Vector3 pos, float hp = 10f)
    {
        // Segments also need a removal sound and two particle prefabs before they can take damage.
        TrashBossSegmentController s = Foe(typeof(TrashBossSegmentController), pos, hp, "Boss");
        s.partremove = Snd(s.gameObject, "PartRemove");
        s.boltPar = Engine.Prefab("Bolt");
        s.explosionPar = Engine.Prefab("Explosion");
        return s;
    }

    /// <summary>
    /// With zero gravity the bullet flies straight. The default speed of 30 is the (30, 0) velocity
    /// checked in the bullet test.
    /// </summary>
    internal static GameObject BulletPrefab<T>(float damage, float speed = 30f) where T : BulletController
        => Engine.Prefab("Bullet", go =>
        {
            go.layer = L("Bullet");
            T b = go.AddComponent<T>();
            b.rb = go.AddComponent<Rigidbody2D>();
            b.rb.gravityScale = 0f;
            b.collider = go.AddComponent<BoxCollider2D>();
            b.collider.size = new Vector2(0.4f, 0.2f);
            b.sprite = go.AddComponent<SpriteRenderer>();
            b.ricochet = Snd(go, "Ricochet");
            b.bulletHit = Engine.Prefab("BulletHit");
            b.bulletDamage = damage;
            b.bulletSpeed = speed;
            b.bulletRotation = 50f;
            b.homingSpeed = 2f;
            b.onDestroyHit = new UnityEvent();
        });

    internal static GameObject CasePrefab() => Engine.Prefab("BulletCase", go =>
    {
        // Casings live on the Particle layer, so they pass through the player, bullets and foes
        // but land on the ground.
        go.layer = L("Particle");
        var c = go.AddComponent<BulletCaseController>();
        c.rb = go.AddComponent<Rigidbody2D>();
        c.rb.gravityScale = 3f;
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.1f);
        c.sprite = go.AddComponent<SpriteRenderer>();
        c.caseFall = Snd(go, "CaseFall");
    });

    /// <summary>A gun prefab: sprite, impulse, sound, casing, flash, bullet and muzzle point.</summary>
    internal static T GunPrefab<T>(string name, GameObject bullet, float cooldown = 0.45f, GameObject root = null) where T : GunController
    {
        T gun = null;
        void Build(GameObject go)
        {
            go.tag = "Guns";
            gun = go.AddComponent<T>();
            go.AddComponent<SpriteRenderer>();
            gun.impulse = go.AddComponent<CinemachineImpulseSource>();
            gun.shoot = Snd(go, "Shoot");
            gun.shootVolume = 0.1f;
            gun.bulletCase = CasePrefab();
            gun.muzzleFlash = Engine.Prefab("MuzzleFlash");
            gun.bulletType = bullet;
            gun.bulletPos = Scenes.Object("BulletPos", Vector3.zero, go.transform).transform;
            // The muzzle point sits 0.6 units in front of the gun.
            gun.bulletPos.localPosition = new Vector3(0.6f, 0f);
            gun.shootCooldown = cooldown;
            gun.recoilSpeed = 10f;
            gun.recoilForce = 2f;
            gun.playerRecoilForce = 5f;
            gun.followSpeed = 20f;
            // offsetX 1 is why the follow test expects the gun one unit to the player's right, or
            // to the left after turning.
            gun.offsetX = 1f;
            gun.muzzleOffsetX = 0.6f;
            gun.shakeIntensity = 0.1f;
            gun.muzzleSize = 1f;
        }
        if (root != null) Build(root); else Engine.Prefab(name, Build);
        return gun;
    }

    /// <summary>A held weapon: a clone of the prefab under "PersistentWeapons", named as the prefab.</summary>
    internal static GameObject Held(GameObject prefab)
    {
        // The holder is created on first use, and every later weapon is put under it.
        GameObject root = GameObject.Find("PersistentWeapons") ?? new GameObject("PersistentWeapons");
        GameObject w = Object.Instantiate(prefab, root.transform);
        // Renaming drops the "(Clone)" suffix, so the held weapon carries the prefab's name.
        w.name = prefab.name;
        return w;
    }

    internal static T[] Temp<T>() => GameObject.Find("TemporaryObjects").GetComponentsInChildren<T>();
    /// <summary>
    /// Counts only direct children of TemporaryObjects by name prefix.
    /// </summary>
    internal static int TempCount(string name) => GameObject.Find("TemporaryObjects").transform.Cast<Transform>().Count(t => t.name.StartsWith(name));

    /// <summary>
    /// An inclusive range check: Near(1.2f, x) passes for x from 1.15 to 1.25.
    /// </summary>
    internal static void Near(float expected, float actual, float tol = 0.05f) => Assert.InRange(actual, expected - tol, expected + tol);

    /// <summary>
    /// Parenting under TemporaryObjects is what lets Temp and TempCount find the spawned object.
    /// </summary>
    internal static T Spawn<T>(GameObject prefab, Vector3 pos) => Object.Instantiate(prefab, pos, Quaternion.identity, GameObject.Find("TemporaryObjects").transform).GetComponent<T>();

    [Fact]
    public void GunFiresWhileHeldAtItsCadenceAndItsBulletsHurtTheEnemy()
    {
        EnemyController enemy = null;
        GunController gun = GunPrefab<GunController>("Gun", BulletPrefab<BulletController>(1f));
        GameObject held = null;
        Scene(() => { Arena(); enemy = Enemy(new Vector3(6f, 0f), 100f); held = Held(gun.gameObject); });
        Engine.Step(2);
        Hold(Fire, 60, 0);
        Engine.Step(30);
        // Each shot fires one camera impulse, so the count equals the number of shots.
        Assert.Equal(4, held.GetComponent<GunController>().impulse.impulseCount);
        // Cooldown 0.45 drains 2/s: half a cooldown after enabling, then a shot every 0.225 s.
        Assert.Equal(4, Temp<BulletCaseController>().Length);
        Assert.Equal(4, TempCount("MuzzleFlash"));
        // Four bullets of damage 1: 100 − 4 = 96.
        Assert.Equal(96f, enemy.healthPoints, 3);
    }

    [Fact]
    public void GunFollowsItsOwnerMirrorsWhenFacingLeftAndDiesWithIt()
    {
        PlayerController player = null;
        GameObject held = null;
        GunController prefab = GunPrefab<GunController>("Gun", BulletPrefab<BulletController>(1f));
        Scene(() => { player = Arena(); held = Held(prefab.gameObject); });
        Engine.Step(5);
        // Facing right, the gun follows one unit right of the player.
        Near(player.transform.position.x + 1f, held.transform.position.x);
        Hold("<Keyboard>/a", 10, 40);
        // Walking left flips the gun 180° about y and moves it to one unit left of the player.
        Near(180f, held.transform.eulerAngles.y);
        Near(player.transform.position.x - 1f, held.transform.position.x);
        GunController gun = held.GetComponent<GunController>();
        gun.shootCooldownCount = -1f;
        held.SetActive(false);
        // Disabling resets the cooldown from -1 to 0.225, which is 0.45 / 2.
        Assert.Equal(0.225f, gun.shootCooldownCount, 4);
        held.SetActive(true);
        Object.Destroy(player.gameObject);
        Engine.Step(2);
        // The held gun is destroyed along with its owner within two steps.
        Assert.True(held == null);
        NoErrors();
    }

    [Fact]
    public void CasingFliesUpLandsOnTheGroundAndFadesButStays()
    {
        GameObject prefab = CasePrefab();
        BulletCaseController c = null;
        Scene(() => { Arena(); c = Object.Instantiate(prefab, new Vector3(3f, 0f), Quaternion.identity).GetComponent<BulletCaseController>(); });
        Engine.Step(1);
        // On its first step the casing is flung upward at 7–9 units/s.
        Assert.InRange(c.rb.linearVelocity.y, 7f, 9f);
        Engine.Step(400);
        Assert.True(c != null);
        // Ground top at -0.5 plus half the casing's 0.1 height gives the -0.45 resting height.
        Near(-0.45f, c.transform.position.y);
        // After 400 steps the casing still exists but has faded below half alpha.
        Assert.True(c.sprite.color.a < 0.5f);
        NoErrors();
    }

    static GameObject HandGunsPrefab() => Engine.Prefab("Handgun", go =>
    {
        go.tag = "Guns";
        // The big bullet deals 10 damage and carries its own name, so TempCount can tell it apart
        // from normal bullets.
        GameObject bullet = BulletPrefab<BulletController>(1f), big = BulletPrefab<BulletController>(10f);
        big.name = "BigBullet";
        HandGunController[] hands = new[] { "LeftHand", "RightHand" }
            .Select(n => GunPrefab<HandGunController>(n, bullet, 0.3f, Scenes.Object(n, Vector3.zero, go.transform))).ToArray();
        for (int i = 0; i < 2; i++)
        {
            // Each hand holds a reference to the other, which lets them alternate.
            hands[i].otherHand = hands[1 - i];
            hands[i].sprite = hands[i].GetComponent<SpriteRenderer>();
            hands[i].bigBulletType = big;
        }
        // Only the right hand is marked right, and only it fires the big shot in this test.
        hands[1].isRightHand = true;
    });

    [Fact]
    public void HandGunsAlternateAndTheRightHandChargesTheBigShot()
    {
        GameObject prefab = HandGunsPrefab();
        HandGunController left = null, right = null;
        Scene(() => { Arena(); var h = Held(prefab).GetComponentsInChildren<HandGunController>(); left = h[0]; right = h[1]; });
        Engine.Step(2);
        InputHost.Press(Fire);
        string order = "";
        for (int i = 0; i < 120; i++)
        {
            Engine.Step(1);
            // A letter is added only on steps where a hand's hasShotCheck is set, so the string
            // records the firing order.
            order += right.hasShotCheck ? "R" : left.hasShotCheck ? "L" : "";
        }
        // Six shots alternate, starting with the right hand.
        Assert.Equal("RLRLRL", order);
        Engine.Step(180);
        // With fire still held after 300 steps, the right hand's green channel has dropped,
        // showing it is charging.
        Assert.True(right.sprite.color.g < 0.9f);
        // The range starts at 300, the steps already taken since the press, so bigAt is the step
        // count at which the big bullet first appears, expected near 390.
        int bigAt = Enumerable.Range(300, 120).First(_ => { Engine.Step(1); return TempCount("BigBullet") > 0; });
        Near(390f, bigAt, 3f);
        Assert.Equal(0.8f, right.shoot.sound.pitch);
        // The big shot plays at pitch 0.8, and the hand's tint returns to white.
        Assert.Equal(Color.white, right.sprite.color);
        NoErrors();
    }

    [Fact]
    public void BulletFliesAlongItsRightHurtsBossAndSegmentKillsAndFallsAsDebris()
    {
        GameObject prefab = BulletPrefab<BulletController>(1f);
        BossController boss = null;
        TrashBossSegmentController seg = null;
        EnemyController enemy = null;
        BulletController b = null;
        GameObject lost = null;
        Scene(() =>
        {
            Arena();
            boss = Boss(new Vector3(5f, 2f));
            seg = Segment(new Vector3(5f, 4f));
            enemy = Enemy(new Vector3(-5f, 2f), 1f);
            // This bullet flies right from (2, 2) into the boss at (5, 2). The next one goes from
            // (2, 4) into the segment at (5, 4).
            b = Object.Instantiate(prefab, new Vector3(2f, 2f), Quaternion.identity).GetComponent<BulletController>();
            Object.Instantiate(prefab, new Vector3(2f, 4f), Quaternion.identity);
            // Rotated 180°, this bullet flies left into the 1-health enemy at (-5, 2).
            Object.Instantiate(prefab, new Vector3(-2f, 2f), Quaternion.Euler(0f, 0f, 180f));
            // Rotated 90°, this bullet flies straight up and hits nothing.
            lost = Object.Instantiate(prefab, new Vector3(0f, 3f), Quaternion.Euler(0f, 0f, 90f));
        });
        Engine.Step(3);
        // Velocity equals bulletSpeed along the bullet's right axis.
        Assert.Equal(new Vector2(30f, 0f), b.rb.linearVelocity);
        Engine.Step(30);
        // One hit of damage 1 takes each from 10 to 9.
        Assert.Equal(9f, boss.healthPoints, 4);
        Assert.Equal(9f, seg.healthPoints, 4);
        Assert.True(enemy.deathCheck);
        Assert.Equal(1, TallyController.killValue);
        // After a hit the bullet becomes debris: Particle layer, a solid collider and gravity 4.5.
        Assert.Equal(L("Particle"), b.gameObject.layer);
        Assert.False(b.collider.isTrigger);
        Assert.Equal(4.5f, b.rb.gravityScale);
        // The upward bullet has removed itself within 33 steps.
        Assert.True(lost == null);
        NoErrors();
    }

    [Fact]
    public void EndlessUpgradesSpeedAndWidenGunsAndMakeBulletsHomeAndHitHarder()
    {
        GunController prefab = GunPrefab<GunController>("Gun", BulletPrefab<BulletController>(1f));
        prefab.bulletsPerShot = 4;
        EnemyController enemy = null;
        GunController gun = null;
        Scene(() =>
        {
            Arena();
            enemy = Enemy(new Vector3(5f, 3f), 100f);
            var endless = Scenes.Object("Endless", Vector3.zero).AddComponent<EndlessWaveController>();
            endless.enabled = false; // its waves belong to the endless tests; guns and bullets only read its upgrades
            // These upgrade values are read by the gun and its bullets while the wave controller
            // itself stays disabled.
            endless.gunCooldownReduction = 0.4f;
            endless.gunBulletCountIncrease = 1;
            endless.bulletDamageIncrease = 1f;
            endless.homingCheck = true;
            gun = Held(prefab.gameObject).GetComponent<GunController>();
        });
        Engine.Step(2);
        Assert.Equal(0.125f, gun.shootCooldown, 4);
        Hold(Fire, 6, 0);
        Engine.Step(60);
        BulletController[] shots = Temp<BulletController>();
        Assert.Equal(4, shots.Length);
        Assert.All(shots, s => Assert.Equal(2f, s.bulletDamage));
        // 92 = 100 − 4 × 2: each of the four bullets deals 1 + 1 damage. Homing brings them onto
        // the enemy at (5, 3), above the line of fire.
        Assert.Equal(92f, enemy.healthPoints, 3);
        NoErrors();
    }

    static GameObject ExplosionPrefab() => Engine.Prefab("Explosion", go =>
    {
        var e = go.AddComponent<ExplosionController>();
        // A 4 × 4 trigger that deals 5 damage.
        e.collider = Trigger(go, 4f, 4f);
        e.explode = Snd(go, "Explode");
        e.explosionDamage = 5f;
    });

    internal static GameObject BombPrefab() => Engine.Prefab("Bomb", go =>
    {
        go.layer = L("Bullet");
        var b = go.AddComponent<BombController>();
        b.rb = go.AddComponent<Rigidbody2D>();
        b.rb.gravityScale = 3f;
        b.collider = go.AddComponent<BoxCollider2D>();
        b.collider.size = new Vector2(0.5f, 0.5f);
        b.explosion = ExplosionPrefab();
        b.impulse = go.AddComponent<CinemachineImpulseSource>();
        b.hitParticle = Engine.Prefab("HitParticle");
        b.taunt = Snd(go, "Taunt");
        b.throwing = Snd(go, "Throw");
    });

    [Fact]
    public void BombIsThrownTowardTheFacingSideAndExplodesOnTheGround()
    {
        GameObject prefab = BombPrefab();
        Scene(() => Arena());
        Engine.Step(2);
        BombController bomb = Spawn<BombController>(prefab, Vector3.zero);
        Engine.Step(1);
        // The bomb is thrown right at 20 units/s and about 20 upward, with its collider still off.
        Assert.Equal(20f, bomb.rb.linearVelocity.x);
        Near(20f, bomb.rb.linearVelocity.y, 1f);
        Assert.False(bomb.collider.enabled);
        Engine.Step(3);
        Near(1500f, bomb.rb.angularVelocity, 5f);
        Engine.Step(120);
        // The bomb has landed and been replaced by exactly one explosion 15–40 units away, which
        // doesn't hurt the player, plus one hit particle.
        Assert.True(bomb == null);
        ExplosionController exp = Temp<ExplosionController>().Single();
        Assert.False(exp.hitPlayer);
        Assert.InRange(exp.transform.position.x, 15f, 40f);
        Assert.Equal(1, TempCount("HitParticle"));
        Hold("<Keyboard>/a");
        bomb = Spawn<BombController>(prefab, Vector3.zero);
        Engine.Step(1);
        // Holding A turns the player left, so the bomb is thrown at -20 units/s.
        Assert.Equal(-20f, bomb.rb.linearVelocity.x);
        NoErrors();
    }

    [Fact]
    public void ExplosionHurtsEachEnemyOnceAndLaunchesThePlayer()
    {
        GameObject prefab = ExplosionPrefab();
        PlayerController player = null;
        EnemyController enemy = null;
        BossController boss = null;
        // The explosion's 4 × 4 box at (1.5, 0) covers x -0.5 to 3.5 and y -2 to 2, so both the
        // enemy at x 2.5 and the boss at (2, 1.5) are inside.
        Scene(() => { player = Arena(); enemy = Enemy(new Vector3(2.5f, 0f)); boss = Boss(new Vector3(2f, 1.5f)); });
        Engine.Step(2);
        ExplosionController exp = Spawn<ExplosionController>(prefab, new Vector3(1.5f, 0f));
        Engine.Step(2);
        Assert.InRange((exp.transform.position - new Vector3(1.5f, 0f)).magnitude, 0f, 0.3f);
        // The player, also inside the box, is launched right and up.
        Assert.True(player.rb.linearVelocity.x > 40f && player.rb.linearVelocity.y > 15f);
        // The enemy leaves the box and comes back, yet ends at 10 − 5 = 5, so each foe is hurt
        // only once.
        enemy.transform.position = new Vector3(9f, 0f);
        Engine.Step(2);
        enemy.transform.position = new Vector3(2.5f, 0f);
        Engine.Step(2);
        Assert.Equal(5f, enemy.healthPoints);
        Assert.Equal(5f, boss.healthPoints);
        Assert.Equal(4, player.healthPoints);
        NoErrors();
    }

    [Fact]
    public void PlayerHittingExplosionHurtsOnlyThePlayerWithASmallerBox()
    {
        GameObject prefab = ExplosionPrefab();
        PlayerController player = null;
        EnemyController enemy = null;
        Scene(() => { player = Arena(); enemy = Enemy(new Vector3(1.6f, 0f)); });
        Engine.Step(2);
        var exp = Object.Instantiate(prefab).GetComponent<ExplosionController>();
        // Set before the explosion's first step runs, so its setup sees hitPlayer.
        exp.hitPlayer = true;
        Engine.Step(2);
        // The box shrinks to 3 × 3 and reaches only 1.5 from its center, short of the enemy 1.6
        // away, which keeps 10 health.
        Assert.Equal(new Vector2(3f, 3f), exp.collider.size);
        Assert.Equal(3, player.healthPoints);
        Assert.Equal(10f, enemy.healthPoints);
        NoErrors();
    }

    internal static GameObject HookPrefab() => Engine.Prefab("Hook", go =>
    {
        go.layer = L("Bullet");
        var h = go.AddComponent<HookController>();
        h.rb = go.AddComponent<Rigidbody2D>();
        h.rb.gravityScale = 0f;
        // Frozen rotation keeps the hook's facing fixed while it flies.
        h.rb.freezeRotation = true;
        Trigger(go, 0.5f, 0.5f);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite();
        h.impulse = go.AddComponent<CinemachineImpulseSource>();
        h.afterimage = go.AddComponent<AfterImageController>();
        h.afterimage.toCreateFrom = go;
        h.afterimage.timeBetweenAfterImage = 0.05f;
        h.blood = Engine.Prefab("Blood");
        h.swing = Snd(go, "Swing");
        h.hit = Snd(go, "Hit");
        h.taunt = Snd(go, "Taunt");
        // The hook flies at 25 units/s and deals 2 damage, which is the 10 → 8 checked below.
        h.hookSpeed = 25f;
        h.hookDamage = 2f;
    });

    [Fact]
    public void HookFliesToTheNearestEnemyHurtsItAndPullsItToThePlayer()
    {
        GameObject prefab = HookPrefab();
        PlayerController player = null;
        EnemyController near = null, far = null;
        // One enemy is 6 units away and the other 8, so the hook picks the nearer one.
        Scene(() => { player = Arena(); near = Enemy(new Vector3(6f, 0f)); far = Enemy(new Vector3(-8f, 0f)); });
        Engine.Step(2);
        HookController hook = Spawn<HookController>(prefab, Vector3.zero);
        Engine.Step(18);
        Assert.Equal(8f, near.healthPoints);
        // The hit also gives the player 1.5–2 seconds of invulnerability.
        Assert.InRange(player.iFrameTimeCount, 1.5f, 2f);
        Assert.Equal(1, TempCount("Blood"));
        Engine.Step(100);
        // The hooked enemy is dragged to 1.2 units in front of the player. The far one is
        // untouched.
        Near(1.2f, near.transform.position.x - player.transform.position.x);
        Assert.Equal(10f, far.healthPoints);
        Engine.Step(60);
        // The hook removes itself after the pull.
        Assert.True(hook == null);
        NoErrors();
    }

    [Fact]
    public void HookPullsTheFoeItHitsNotTheOneItAimedAt()
    {
        GameObject prefab = HookPrefab();
        PlayerController player = null;
        EnemyController aimed = null, hit = null;
        Scene(() => { player = Arena(); aimed = Enemy(new Vector3(6f, 0f)); hit = Enemy(new Vector3(3f, 7f)); });
        Engine.Step(2);
        Spawn<HookController>(prefab, Vector3.zero);
        Engine.Step(2);
        // After the hook has aimed at the enemy at x 6, another enemy is moved into its path. The
        // hook hurts and pulls that one instead.
        hit.transform.position = new Vector3(3f, 0f);
        Engine.Step(80);
        Assert.Equal(8f, hit.healthPoints);
        Assert.Equal(10f, aimed.healthPoints);
        Near(1.2f, hit.transform.position.x - player.transform.position.x);
        Near(6f, aimed.transform.position.x);
        NoErrors();
    }

    [Fact]
    public void HookOnABossPullsThePlayerOntoIt()
    {
        GameObject prefab = HookPrefab();
        PlayerController player = null;
        BossController boss = null;
        Scene(() => { player = Arena(); boss = Boss(new Vector3(6f, 1f)); });
        Engine.Step(2);
        Spawn<HookController>(prefab, Vector3.zero);
        Engine.Step(60);
        Assert.Equal(8f, boss.healthPoints);
        // A boss is not pulled. The player is pulled onto the boss at x 6 instead.
        Near(6f, player.transform.position.x, 0.1f);
        NoErrors();
    }

    [Fact]
    public void MinigunHeatsUpIntoMegaModeThenCoolsDownWithoutFiring()
    {
        // A 0.2 cooldown, which mega mode halves to the 0.1 checked later.
        MinigunController prefab = GunPrefab<MinigunController>("Minigun", BulletPrefab<BulletController>(1f), 0.2f);
        prefab.shootmega = Snd(prefab.gameObject, "ShootMega");
        prefab.overheat = Snd(prefab.gameObject, "Overheat");
        prefab.ready = Snd(prefab.gameObject, "Ready");
        prefab.smoke = Scenes.Object("Smoke", Vector3.zero, prefab.transform).AddComponent<ParticleSystem>();
        prefab.whiteScreen = Engine.Prefab("WhiteScreen", w => { w.AddComponent<SpriteRenderer>(); w.AddComponent<FadeOutController>(); });
        MinigunController gun = null;
        Scene(() => { Arena(); gun = Held(prefab.gameObject).GetComponent<MinigunController>(); });
        Engine.Step(2);
        InputHost.Press(Fire);
        Engine.Step(150);
        // After 150 steps of holding fire, the gun's green channel is near 0.5 and its recoil has
        // grown to 2.5.
        Near(0.5f, gun.GetComponent<SpriteRenderer>().color.g);
        Near(2.5f, gun.recoilForce);
        Engine.Step(155);
        Assert.Equal(0.1f, gun.shootCooldown, 4);
        // Entering mega mode spawns one white screen with a fade value of 2.
        Assert.Equal(2f, Temp<FadeOutController>().Single().fadeValue);
        Engine.Step(60);
        Near(1.5f, gun.transform.localScale.x);
        // In mega mode the gun is scaled to 1.5 and plays the mega shot sound instead of the
        // normal one.
        Assert.True(gun.shootmega.sound.enabled && !gun.shoot.sound.enabled);
        Engine.Step(70);
        Assert.Equal(0.2f, gun.shootCooldown, 4);
        int cases = Temp<BulletCaseController>().Length;
        Engine.Step(100);
        // While cooling down, no new casings appear even though fire is still held.
        Assert.Equal(cases, Temp<BulletCaseController>().Length);
        Assert.False(gun.shootmega.sound.enabled || gun.shoot.sound.enabled);
        Engine.Step(30);
        // When cooled, the ready sound plays once and firing resumes.
        Assert.Equal(1, gun.ready.sound.oneShotCount);
        Assert.True(Temp<BulletCaseController>().Length > cases);
        NoErrors();
    }

    [Fact]
    public void ShotgunFiresASpreadSpinsToReloadAndItsPelletsWeaken()
    {
        // Pellets deal 3 damage at a speed of 5. The gun has a 2-second cooldown and fires 3 per
        // shot.
        ShotgunController prefab = GunPrefab<ShotgunController>("Shotgun", BulletPrefab<ShotgunBulletController>(3f, 5f), 2f);
        prefab.bulletsPerShot = 3;
        // The body's zero gravity lets the reload spin turn the gun without letting it fall.
        prefab.rb = prefab.gameObject.AddComponent<Rigidbody2D>();
        prefab.rb.gravityScale = 0f;
        prefab.ready = Snd(prefab.gameObject, "Ready");
        prefab.swing = Snd(prefab.gameObject, "Swing");
        ShotgunController gun = null;
        EnemyController enemy = null;
        Scene(() => { Arena(); enemy = Enemy(new Vector3(6f, 0f), 100f); gun = Held(prefab.gameObject).GetComponent<ShotgunController>(); });
        Engine.Step(2);
        Hold(Fire, 40, 0);
        Engine.Step(10);
        Assert.Equal(3, Temp<ShotgunBulletController>().Length);
        // One press fires three pellets but drops a single casing.
        Assert.Single(Temp<BulletCaseController>());
        Assert.True(gun.swing.sound.enabled && gun.rb.angularVelocity > 0f);
        PauseMenuController.gamePaused = true;
        Engine.Step(1);
        // While the game is paused, the spinning sound is muted.
        Assert.True(gun.swing.sound.mute);
        PauseMenuController.gamePaused = false;
        Engine.Step(60);
        Assert.False(gun.swing.sound.enabled);
        Assert.True(gun.ready.sound.isPlaying);
        // After the reload the spin stops, the ready sound plays, and the gun is back at 0° within
        // 1°.
        Near(0f, Mathf.DeltaAngle(0f, gun.transform.eulerAngles.z), 1f);
        // At full strength three pellets would deal 3 × 3 = 9 (health 91). 93–95 means they lost
        // strength over the 6-unit flight.
        Assert.InRange(enemy.healthPoints, 93f, 95f);
        NoErrors();
    }

    [Fact]
    public void RpgFiresItsRocketLikeTheGun()
    {
        GameObject rocket = BulletPrefab<BulletController>(5f);
        rocket.GetComponent<BulletController>().destroyOnHit = true;
        int blasts = 0;
        // The listener counts how many times the rocket's on-hit event fires.
        rocket.GetComponent<BulletController>().onDestroyHit.AddListener(() => blasts++);
        RPGController prefab = GunPrefab<RPGController>("RPG", rocket, 1f);
        EnemyController enemy = null;
        Scene(() => { Arena(); enemy = Enemy(new Vector3(6f, 0f), 20f); Held(prefab.gameObject); });
        Engine.Step(2);
        Hold(Fire, 20, 0);
        Engine.Step(20);
        // 20 − 5 = 15. The rocket is gone after hitting and raised the event once.
        Assert.Equal(15f, enemy.healthPoints);
        Assert.Empty(Temp<BulletController>());
        Assert.Equal(1, blasts);
        NoErrors();
    }

    static SwordController SwordPrefab()
    {
        // The sword reuses the gun builder without a bullet and with a 0.3 cooldown.
        SwordController sword = GunPrefab<SwordController>("Sword", null, 0.3f);
        GameObject go = sword.gameObject;
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        // A 1.5 × 1 trigger on a kinematic body detects foes without pushing them.
        Trigger(go, 1.5f, 1f);
        sword.anim = go.AddComponent<Animator>();
        sword.afterImage = go.AddComponent<AfterImageController>();
        sword.afterImage.toCreateFrom = go;
        sword.swordhit = Snd(go, "SwordHit");
        sword.ready = Snd(go, "Ready");
        sword.swordspin = Snd(go, "SwordSpin");
        sword.bloodPar = Engine.Prefab("BloodPar");
        sword.bloodScreen = Engine.Prefab("BloodScreen");
        sword.swoon = Engine.Prefab("Swoon");
        sword.swordDamage = 3f;
        return sword;
    }

    [Fact]
    public void SwordSlashesOnAPressHittingEachFoeOncePerSwing()
    {
        SwordController prefab = SwordPrefab();
        EnemyController enemy = null;
        // A second collider on the foe (body and hurt box) must not double the hit.
        Scene(() => { Arena(); enemy = Enemy(new Vector3(-1.6f, 0f)); enemy.gameObject.AddComponent<BoxCollider2D>(); Held(prefab.gameObject); });
        Engine.Step(10);
        Assert.Equal(10f, enemy.healthPoints);
        // Holding A for one step turns the player toward the enemy at x -1.6 before the swing.
        InputHost.Press("<Keyboard>/a");
        InputHost.Press(Fire);
        Engine.Step(1);
        InputHost.Release("<Keyboard>/a");
        Engine.Step(20);
        // One swing of damage 3 takes the enemy to 7 and spawns one Swoon.
        Assert.Equal(7f, enemy.healthPoints);
        Assert.Equal(1, TempCount("Swoon"));
        // The foe still stands in the sword's reach: the next swing hits it without a new enter.
        InputHost.Release(Fire);
        Engine.Step(1);
        Hold(Fire, 1, 20);
        // The second swing takes it from 7 to 4.
        Assert.Equal(4f, enemy.healthPoints);
        NoErrors();
    }

    [Fact]
    public void SwordSpinsThroughNearbyFoesDuringTheDoubleJump()
    {
        SwordController prefab = SwordPrefab();
        PlayerController player = null;
        EnemyController enemy = null;
        Scene(() => { player = Arena(); enemy = Enemy(new Vector3(2f, 1f)); Held(prefab.gameObject); });
        Engine.Step(10);
        Hold("<Keyboard>/space", 1, 8);
        // The second space press within the jump enters the double jump.
        Hold("<Keyboard>/space", 1, 20);
        Assert.Equal(PlayerController.state.djump, player.currentState);
        // The spin deals 0.25–0.45 damage and grants the player 0.5–0.8 seconds of
        // invulnerability.
        Assert.InRange(10f - enemy.healthPoints, 0.25f, 0.45f);
        Assert.InRange(player.iFrameTimeCount, 0.5f, 0.8f);
        NoErrors();
    }

    [Fact]
    public void ExampleArenaGunFiresAndKillsTheEye()
    {
        // Builds the stock arena scene, which contains an eye.
        Scene(() => Scenes.Arena());
        Engine.Step(5);
        EyeController eye = Object.FindAnyObjectByType<EyeController>();
        Hold(Fire, 120, 0);
        Engine.Step(60);
        // Holding fire for 120 steps kills the eye and raises the kill tally to 1.
        Assert.True(eye == null || eye.deathCheck);
        Assert.Equal(1, TallyController.killValue);
        NoErrors();
    }
}
