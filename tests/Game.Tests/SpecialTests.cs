/*
 * Spawns each special (knife, scissors, shield, turret) into small arenas and checks whom it
 * picks, the damage it deals, its effects and when it goes away. Prefab builders wire every field
 * the controllers read, and the shared helpers from WeaponTests supply the arena, foes, spawning
 * and counts of temporary objects. Further tests drive WeaponController through key presses for
 * the special cooldown, weapon switching and the thorny trigger. Pickup tests build an inventory
 * with held weapons, a weapon wall and a giver, and then read the PersistentWeapons children and
 * the save file to check the swap.
 */
using System.IO;
using System.Linq;
using Unity.Cinemachine;
using static WeaponTests;

/// <summary>The specials (knife, scissors, shield, turret), weapon switching, pickups and the remove trigger.</summary>
public class SpecialTests : TestBase
{
    /// <summary>
    /// Builds a bullet-layer trigger with gravity off and every reference the knife uses; 4 damage,
    /// speed 20, spin 50.
    /// </summary>
    static GameObject KnifePrefab() => Engine.Prefab("Knife", go =>
    {
        go.layer = L("Bullet");
        var k = go.AddComponent<KnifeThrowController>();
        k.sprite = go.AddComponent<SpriteRenderer>();
        k.sprite.sprite = new Sprite();
        k.newPivot = new Sprite();
        k.rb = go.AddComponent<Rigidbody2D>();
        k.rb.gravityScale = 0f;
        Trigger(go, 0.5f, 0.5f);
        k.impulse = go.AddComponent<CinemachineImpulseSource>();
        k.afterimage = go.AddComponent<AfterImageController>();
        k.afterimage.toCreateFrom = go;
        k.afterimage.timeBetweenAfterImage = 0.05f;
        k.blood = Engine.Prefab("Blood");
        k.swing = Snd(go, "Swing");
        k.hit = Snd(go, "Hit");
        k.taunt = Snd(go, "Taunt");
        k.knifeDamage = 4f;
        k.knifeSpeed = 20f;
        k.rotationSpeed = 50f;
    });

    [Fact]
    public void KnifeMarksTheNearestFoeItWillKillHitsItOnceAndGoesWhenItDies()
    {
        GameObject prefab = KnifePrefab();
        EnemyController weak = null, other = null;
        // The weak foe has 3 health, so the 4-damage knife can kill it, and it is nearer (about
        // 5.4) than the other foe at 7.
        Scene(() => { Arena(); weak = Enemy(new Vector3(5f, 2f), 3f); other = Enemy(new Vector3(-7f, 0f)); });
        Engine.Step(2);
        KnifeThrowController knife = Spawn<KnifeThrowController>(prefab, Vector3.zero);
        Engine.Step(1);
        // One step after spawning, the knife has already marked the foe it is going to kill.
        Assert.True(weak.knifeThrowDeathCheck);
        Engine.Step(32);
        Assert.True(weak.deathCheck);
        // On the kill, the knife's sprite is swapped to the new pivot sprite and one blood effect
        // appears; afterimages trail it in flight.
        Assert.Same(knife.newPivot, knife.sprite.sprite);
        Assert.Equal(1, TempCount("Blood"));
        Assert.InRange(TempCount("afterImage"), 5, 33);
        Engine.Step(40);
        // The knife destroys itself some time after the kill, and the other foe is never touched.
        Assert.True(knife == null);
        Assert.Equal(10f, other.healthPoints);
        NoErrors();
    }

    [Fact]
    public void KnifeSticksToAToughFoeAndFliesOffRandomlyWithNoFoe()
    {
        GameObject prefab = KnifePrefab();
        EnemyController tough = null;
        // A full-health foe takes 10 − 4 = 6, so it survives and is not marked.
        Scene(() => { Arena(); tough = Enemy(new Vector3(4f, 1f)); });
        Engine.Step(2);
        KnifeThrowController knife = Spawn<KnifeThrowController>(prefab, Vector3.zero);
        Engine.Step(60);
        Assert.Equal(6f, tough.healthPoints);
        Assert.False(tough.knifeThrowDeathCheck);
        // The knife then stays exactly on the foe's position.
        Assert.Equal(tough.transform.position, knife.transform.position);
        Object.Destroy(tough.gameObject);
        Engine.Step(1);
        // With no foe left, a second knife still flies off, and both knives are gone within 90
        // steps.
        KnifeThrowController loose = Spawn<KnifeThrowController>(prefab, Vector3.zero);
        Engine.Step(90);
        Assert.True(knife == null && loose == null);
        NoErrors();
    }

    [Fact]
    public void KnifeSticksToTheFoeItHitsNotTheOneItAimedAt()
    {
        GameObject prefab = KnifePrefab();
        EnemyController aimed = null, hit = null;
        // The aimed foe is nearer at 6 than the other at about 7.6; the other is then moved into
        // the knife's path.
        Scene(() => { Arena(); aimed = Enemy(new Vector3(6f, 0f)); hit = Enemy(new Vector3(3f, 7f)); });
        Engine.Step(2);
        KnifeThrowController knife = Spawn<KnifeThrowController>(prefab, Vector3.zero);
        Engine.Step(2);
        hit.transform.position = new Vector3(3f, 0f);
        Engine.Step(60);
        Assert.Equal(6f, hit.healthPoints);
        Assert.Equal(10f, aimed.healthPoints);
        // Damage and sticking follow the foe actually hit; the aimed foe keeps its full 10.
        Assert.Equal(hit.transform.position, knife.transform.position);
        NoErrors();
    }

    /// <summary>
    /// A kinematic trigger with a paper particle child: speed 15, 2 damage per cut, steering 10.
    /// </summary>
    static GameObject ScissorsPrefab() => Engine.Prefab("Scissors", go =>
    {
        go.layer = L("Bullet");
        var s = go.AddComponent<ScissorsController>();
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Trigger(go, 0.6f, 0.6f);
        s.scissorDead = Engine.Prefab("ScissorDead");
        s.impulse = go.AddComponent<CinemachineImpulseSource>();
        s.cut = Snd(go, "Cut");
        s.paper = Scenes.Object("Paper", Vector3.zero, go.transform).AddComponent<ParticleSystem>();
        s.scissorSpeed = 15f;
        s.scissorDamage = 2f;
        s.steerStrength = 10f;
    });

    [Fact]
    public void ScissorsCutEachVisibleFoeInTurnAndLeaveDebrisAtTheEnd()
    {
        GameObject prefab = ScissorsPrefab();
        EnemyController a = null, b = null;
        Scene(() => { Arena(); a = Enemy(new Vector3(4f, 2f)); b = Enemy(new Vector3(-4f, 2f)); });
        Engine.Step(2);
        ScissorsController scissors = Spawn<ScissorsController>(prefab, Vector3.zero);
        // last tracks the summed health of both foes, and minGap is the shortest time between two
        // drops.
        float last = 20f, lastHit = -1f, minGap = 9f;
        for (int i = 0; i < 170; i++)
        {
            Engine.Step(1);
            float hp = a.healthPoints + b.healthPoints;
            // Each drop in total health counts as one cut, and the gap since the previous cut is
            // kept.
            if (hp < last) { if (lastHit >= 0f) minGap = Mathf.Min(minGap, Time.time - lastHit); lastHit = Time.time; }
            last = hp;
        }
        Assert.True(a.healthPoints < 10f && b.healthPoints < 10f);
        // Cuts are at least 0.2 apart, so the scissors do not hit every frame.
        Assert.InRange(minGap, 0.2f, 9f);
        Assert.True(scissors == null);
        Assert.Equal(1, TempCount("ScissorDead"));
        NoErrors();
    }

    /// <summary>
    /// A kinematic 1×2 trigger that parries Enemy and Boss layers and deflects Bullet layer hits.
    /// </summary>
    static GameObject ShieldPrefab() => Engine.Prefab("Shield", go =>
    {
        var s = go.AddComponent<ShieldController>();
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Trigger(go, 1f, 2f);
        s.impulse = go.AddComponent<CinemachineImpulseSource>();
        s.sprite = go.AddComponent<SpriteRenderer>();
        s.dash = Snd(go, "Dash");
        s.ricochet = Snd(go, "Ricochet");
        s.parry = Snd(go, "Parry");
        s.wow = Snd(go, "Wow");
        s.shieldHit = Engine.Prefab("ShieldHit");
        s.whiteScreen = Engine.Prefab("WhiteScreen");
        s.dampSpeed = 10f;
        s.offsetX = 2f;
        s.contactDamage = 3f;
        s.dashSpeed = 30f;
        s.parryLayers = LayerMask.GetMask("Enemy", "Boss");
        s.bulletLayer = LayerMask.GetMask("Bullet");
    });

    [Fact]
    public void StandingShieldParriesAFoeWithIFramesAndAHitStop()
    {
        GameObject prefab = ShieldPrefab();
        PlayerController player = null;
        EnemyController enemy = null;
        Scene(() => { player = Arena(); enemy = Enemy(new Vector3(6f, 0f)); });
        Engine.Step(2);
        ShieldController shield = Spawn<ShieldController>(prefab, Vector3.zero);
        Engine.Step(1);
        // It starts on the player and eases toward offsetX in front (a 0.7 shake on top).
        Assert.InRange(shield.transform.position.x, -0.4f, 1.1f);
        Assert.True(shield.parry.sound.isPlaying && !shield.dash.sound.isPlaying);
        // The foe is put right next to the shield to trigger the parry.
        enemy.transform.position = new Vector3(1.5f, 0f);
        Engine.Step(2);
        // Contact damage 3 takes the foe from 10 to 7.
        Assert.Equal(7f, enemy.healthPoints);
        // The parry grants the player about two seconds of i-frames, freezes time for a hit stop,
        // adds one white screen and stretches the shield to 2.5 tall.
        Assert.InRange(player.iFrameTimeCount, 1.9f, 2f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1, TempCount("WhiteScreen"));
        Assert.Equal(2.5f, shield.transform.localScale.y);
        Engine.Step(90);
        Assert.True(shield == null);
        // Facing left mirrors the easing: the shield ends on the negative side.
        player.isFacingRight = false;
        shield = Spawn<ShieldController>(prefab, Vector3.zero);
        Engine.Step(1);
        Assert.InRange(shield.transform.position.x, -1.1f, 0.4f);
        NoErrors();
    }

    [Fact]
    public void RunningShieldDashesAndRicochetsThePlayerOffAFoe()
    {
        GameObject prefab = ShieldPrefab();
        PlayerController player = null;
        EnemyController enemy = null;
        Scene(() => { player = Arena(); enemy = Enemy(new Vector3(9f, 0f)); });
        // Holding right for 40 steps makes the player run, so this shield dashes instead of
        // standing.
        InputHost.Press("<Keyboard>/d");
        Engine.Step(40);
        Spawn<ShieldController>(prefab, player.transform.position);
        Engine.Step(1);
        // The dash pushes the player above 25 toward the 30 dash speed.
        Assert.True(player.rb.linearVelocity.x > 25f);
        InputHost.Release("<Keyboard>/d");
        for (int i = 0; i < 30 && enemy.healthPoints == 10f; i++) Engine.Step(1);
        Assert.Equal(7f, enemy.healthPoints);
        // Hitting the foe throws the player back up and away at (-10, 7.5), with a hit stop again.
        Assert.Equal(new Vector2(-10f, 7.5f), player.rb.linearVelocity);
        Assert.Equal(0f, Time.timeScale);
        NoErrors();
    }

    [Fact]
    public void ParryShieldDeflectsAnIncomingBulletFasterAndHarderOnce()
    {
        GameObject shieldPrefab = ShieldPrefab(), bulletPrefab = BulletPrefab<BulletController>(2f, 10f);
        Scene(() => Arena());
        Engine.Step(2);
        Spawn<ShieldController>(shieldPrefab, Vector3.zero);
        Engine.Step(20);
        BulletController bullet = Spawn<BulletController>(bulletPrefab, new Vector3(6f, 0f));
        // Turned 180 degrees, the bullet flies left at the shield sitting at the origin.
        bullet.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        Engine.Step(40);
        Assert.Equal(15f, bullet.bulletSpeed);
        Assert.Equal(3f, bullet.bulletDamage);
        // After the parry it flies right at speed 15 with damage 3 and can no longer be deflected.
        Assert.True(bullet.rb.linearVelocity.x > 0f && !bullet.CanBeDeflected());
        // A further Deflect call leaves the speed at 15, so a bullet is only ever boosted once.
        bullet.Deflect(Vector2.left, 50f);
        Assert.Equal(15f, bullet.bulletSpeed);
        NoErrors();
    }

    /// <summary>
    /// A head with a muzzle 0.6 ahead, range 8, rotation 60, and a shot every 0.5.
    /// </summary>
    static GameObject TurretPrefab() => Engine.Prefab("Turret", go =>
    {
        var t = go.AddComponent<TurretController>();
        t.turretHead = Scenes.Object("Head", Vector3.zero, go.transform).transform;
        t.bulletPos = Scenes.Object("BulletPos", Vector3.zero, t.turretHead).transform;
        t.bulletPos.localPosition = new Vector3(0.6f, 0f);
        t.impulse = go.AddComponent<CinemachineImpulseSource>();
        t.turretDie = Engine.Prefab("TurretDie");
        t.shoot = Snd(go, "Shoot");
        t.bulletCase = CasePrefab();
        t.muzzleFlash = Engine.Prefab("MuzzleFlash");
        t.bulletType = BulletPrefab<BulletController>(1f);
        t.turretRadius = 8f;
        t.rotateSpeed = 60f;
        t.shootCooldown = 0.5f;
        t.recoilSpeed = 10f;
        t.recoilForce = 2f;
        t.muzzleSize = 1f;
    });

    [Fact]
    public void TurretShootsTheNearestFoeInRangeAndDiesAfterTenSeconds()
    {
        GameObject prefab = TurretPrefab();
        EnemyController near = null, far = null;
        // The near foe is about 5.8 away, inside range 8; the far one at 9 is outside. Both have
        // 100 health.
        Scene(() => { Arena(); near = Enemy(new Vector3(5f, 3f), 100f); far = Enemy(new Vector3(-9f, 0f), 100f); });
        Engine.Step(2);
        TurretController turret = Spawn<TurretController>(prefab, Vector3.zero);
        Engine.Step(62);
        // The head aims at atan2(3, 5), about 31 degrees, within 4, and four shells show that four
        // shots were fired.
        Near(Mathf.Atan2(3f, 5f) * Mathf.Rad2Deg, turret.turretHead.eulerAngles.z, 4f);
        Assert.Equal(4, Temp<BulletCaseController>().Length);
        Engine.Step(560);
        Assert.True(turret == null);
        Assert.Equal(1, TempCount("TurretDie"));
        Assert.InRange(near.healthPoints, 55f, 65f);
        // The out-of-range foe is never shot.
        Assert.Equal(100f, far.healthPoints);
        NoErrors();
    }

    /// <summary>
    /// A bare inventory with the canvas, animator and sound it touches when it opens.
    /// </summary>
    static InventoryController Inventory()
    {
        var inv = Scenes.Object("Inventory", Vector3.zero).AddComponent<InventoryController>();
        inv.childCanvas = Scenes.Object("Canvas", Vector3.zero, inv.transform);
        inv.anim = inv.gameObject.AddComponent<Animator>();
        inv.open = Snd(inv.gameObject, "Open");
        return inv;
    }

    /// <summary>The level's weapon controller beside the inventory and the PersistentWeapons holder.</summary>
    static WeaponController Weapons(GameObject special)
    {
        Inventory();
        var w = Scenes.Object("WeaponController", Vector3.zero).AddComponent<WeaponController>();
        // Reuses a PersistentWeapons holder if one exists, so held weapons and this controller
        // share one parent.
        w.persistentWeapons = (GameObject.Find("PersistentWeapons") ?? new GameObject("PersistentWeapons")).transform;
        w.playerHand = Engine.Prefab("PlayerHand");
        w.swap = Snd(w.gameObject, "Swap");
        w.currentSpecial = special;
        // The special cooldown is 4, checked against specialCooldownCount below.
        w.specialCooldown = 4f;
        return w;
    }

    [Fact]
    public void SpecialSpawnsAtThePlayerWithAHandOnlyOffCooldown()
    {
        GameObject knife = KnifePrefab();
        WeaponController weapons = null;
        Scene(() => { Arena(); weapons = Weapons(knife); });
        Engine.Step(50);
        InputHost.Press("<Keyboard>/k");
        Engine.Step(1);
        // Pressing sets both flags at once, but the knife only spawns when the key is released.
        Assert.True(weapons.hasUsedSpecial && weapons.specialCheck);
        InputHost.Release("<Keyboard>/k");
        Engine.Step(1);
        Assert.Single(Temp<KnifeThrowController>());
        // The knife comes with one player-hand object.
        Assert.Equal(1, TempCount("PlayerHand"));
        Engine.Step(60);
        Hold("<Keyboard>/k");
        // A press 60 steps later is still inside the cooldown, so no new hand appears.
        Assert.Equal(1, TempCount("PlayerHand"));
        Engine.Step(60);
        Hold("<Keyboard>/k");
        Assert.Equal(2, TempCount("PlayerHand"));
        // The second use restarts the cooldown count at 4.
        Assert.Equal(4f, weapons.specialCooldownCount, 1);
        NoErrors();
    }

    [Fact]
    public void HandlessSpecialSpawnsAloneAndThornySpawnsItWhenThePlayerIsHit()
    {
        GameObject shield = ShieldPrefab();
        WeaponController weapons = null;
        EnemyController enemy = null;
        // The shield special has no hand. The foe deals 1 on contact and is later moved onto the
        // player.
        Scene(() => { Arena(); weapons = Weapons(shield); enemy = Enemy(new Vector3(-6f, 0f)); enemy.contactDamage = 1; });
        Engine.Step(50);
        Hold("<Keyboard>/k");
        Assert.Single(Temp<ShieldController>());
        Assert.Equal(0, TempCount("PlayerHand"));
        Engine.Step(100);
        enemy.transform.position = new Vector3(-0.8f, 0f);
        Engine.Step(1);
        // After the contact the first shield is gone.
        Assert.Empty(Temp<ShieldController>());
        // With thorns, the player being hit spawns the shield without any key press.
        weapons.isThorny = true;
        Engine.Step(70);
        enemy.transform.position = new Vector3(-0.8f, 0f);
        Engine.Step(1);
        Assert.Single(Temp<ShieldController>());
        NoErrors();
    }

    [Fact]
    public void TabsSwitchTheActiveWeaponWrappingUnlessTheInventoryIsOpen()
    {
        GameObject bullet = BulletPrefab<BulletController>(1f);
        GunController gun = GunPrefab<GunController>("Gun", bullet), ak = GunPrefab<GunController>("AK", bullet);
        WeaponController weapons = null;
        GameObject a = null, b = null;
        // Two guns held, with only the first one active.
        Scene(() => { Arena(); weapons = Weapons(null); a = Held(gun.gameObject); b = Held(ak.gameObject); });
        Engine.Step(2);
        Assert.True(a.activeSelf && !b.activeSelf);
        // E moves to the next weapon, plays the swap sound and punches the holder's scale, which
        // settles back to 1.
        Hold("<Keyboard>/e", 1, 0);
        Assert.True(!a.activeSelf && b.activeSelf);
        Assert.True(weapons.swap.sound.isPlaying);
        Assert.InRange(weapons.persistentWeapons.localScale.x, 1.5f, 2f);
        Engine.Step(60);
        Near(1f, weapons.persistentWeapons.localScale.x, 0.01f);
        Hold("<Keyboard>/e");
        Assert.True(a.activeSelf && !b.activeSelf);
        // Q moves back; with two weapons, both keys wrap.
        Hold("<Keyboard>/q");
        Assert.True(!a.activeSelf && b.activeSelf);
        Hold("<Keyboard>/i");
        Hold("<Keyboard>/q");
        Assert.True(!a.activeSelf && b.activeSelf);
        NoErrors();
    }

    static InventoryWeaponController Item(InventoryController inv, GameObject weapon, bool equipped)
    {
        var item = Scenes.Object(weapon.name, Vector3.zero, inv.transform).AddComponent<InventoryWeaponController>();
        item.weapon = weapon;
        item.isEquipped = equipped;
        return item;
    }

    // The inventory holding Gun and AK (equipped, so it spawns them), a Shotgun item, a weapon wall and the pickup at x 3.
    static InventoryWeaponController[] PickupLevel(string weaponRef)
    {
        // The three guns share one bullet prefab; only the first two items are marked equipped.
        GameObject bullet = BulletPrefab<BulletController>(1f);
        GameObject[] guns = new[] { "Gun", "AK", "Shotgun" }.Select(n => GunPrefab<GunController>(n, bullet).gameObject).ToArray();
        InventoryWeaponController[] items = null;
        Scene(() =>
        {
            Arena();
            Weapons(null);
            InventoryController inv = Object.FindAnyObjectByType<InventoryController>();
            items = guns.Select((g, i) => Item(inv, g, i < 2)).ToArray();
            inv.gun = items[0].gameObject;
            inv.shotgun = items[2].gameObject;
            Scenes.Object("Wall", new Vector3(10f, 0f)).AddComponent<WeaponWallController>();
            var giver = Scenes.Object("Pickup", new Vector3(3f, 0.5f)).AddComponent<WeaponGiverController>();
            Trigger(giver.gameObject, 1f, 1f);
            giver.sprite = giver.gameObject.AddComponent<SpriteRenderer>();
            giver.spriteShadow = Scenes.Object("Shadow", Vector3.zero, giver.transform).AddComponent<SpriteRenderer>();
            giver.textPopup = Engine.Prefab("TextPopup");
            giver.weaponAcquire = Snd(giver.gameObject, "Acquire");
            giver.weaponRef = weaponRef;
        });
        Engine.Step(3);
        return items;
    }

    /// <summary>
    /// Lists the holder's children in order, with * after the active one, e.g. "Gun*,AK".
    /// </summary>
    static string HeldNames() => string.Join(",", GameObject.Find("PersistentWeapons").transform.Cast<Transform>().Select(t => t.name + (t.gameObject.activeSelf ? "*" : "")));

    [Fact]
    public void PickupSwapsOutTheCurrentOfTwoHeldWeaponsOpensItsWallAndSaves()
    {
        InventoryWeaponController[] items = PickupLevel("shotgun");
        Assert.Equal("Gun*,AK", HeldNames());
        // Walking right runs into the pickup at x 3.
        Hold("<Keyboard>/d", 30, 2);
        // The active Gun is swapped for the Shotgun, which becomes active, while AK stays.
        Assert.Equal("AK,Shotgun*", HeldNames());
        // The swapped-out item loses both flags and the Shotgun item gains them.
        Assert.False(items[0].isEquipped || items[0].hasSpawnedWeapon);
        Assert.True(items[2].isEquipped && items[2].hasSpawnedWeapon);
        // The pickup opens the weapon wall, and both the wall and the giver are destroyed.
        Assert.Null(Object.FindAnyObjectByType<WeaponWallController>());
        Assert.Null(Object.FindAnyObjectByType<WeaponGiverController>());
        Assert.Equal(1, TempCount("TextPopup"));
        // The save file records the Shotgun as active and equipped.
        Assert.Contains("\"Shotgun\",\"isActive\":true,\"isEquipped\":true", File.ReadAllText(Path.Combine(dataPath, "save.json")));
        NoErrors();
    }

    [Fact]
    public void UnknownPickupFallsBackToTheGunAndReselectsItWhenHeld()
    {
        PickupLevel("laser");
        // Switch to AK first, so reselecting Gun can be seen.
        Hold("<Keyboard>/e");
        Assert.Equal("Gun,AK*", HeldNames());
        Hold("<Keyboard>/d", 30, 2);
        Assert.Equal("Gun*,AK", HeldNames());
        // The unknown name is logged, and the pickup falls back to the already-held Gun and makes
        // it active.
        Assert.Contains(Engine.Logs, l => l.Contains("'laser' not found"));
        NoErrors();
    }

    [Fact]
    public void RemoveWeaponsTriggerDestroysEveryGunWhenThePlayerEnters()
    {
        GameObject bullet = BulletPrefab<BulletController>(1f);
        GunController gun = GunPrefab<GunController>("Gun", bullet), ak = GunPrefab<GunController>("AK", bullet);
        GameObject a = null, b = null;
        Scene(() =>
        {
            Arena();
            a = Held(gun.gameObject);
            b = Held(ak.gameObject);
            // A 1×2 trigger at x 3 in the player's path.
            Trigger(Scenes.Object("NoGuns", new Vector3(3f, 0f)), 1f, 2f).gameObject.AddComponent<RemoveWeaponTriggerController>();
        });
        Engine.Step(2);
        Assert.True(a != null && b != null);
        // Deactivating one gun checks that inactive weapons are removed too.
        b.SetActive(false);
        InputHost.Press("<Keyboard>/d");
        Engine.Step(30);
        Assert.True(a == null && b == null);
        NoErrors();
    }
}
