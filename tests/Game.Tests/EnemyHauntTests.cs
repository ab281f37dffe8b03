/*
 * Exercises haunt controllers that react to where the player is, what they face or which keys they
 * press, plus a secret wall broken by bullets. Each test builds the controller's objects by hand
 * through small static factories: sprites, sounds, text and hitboxes. It then steps the engine and
 * drives the keyboard through Hold and InputHost, checking health, visibility and spawned objects.
 * The Simon Says and Taunthater tests spawn two instances to check that only one acts at a time.
 */
using TMPro;
using Unity.Cinemachine;
using static EnemyTests;
using Object = UnityEngine.Object;

/// <summary>The haunts that test the player (peekaboo, Simon says, watcher, taunthater) and the secret wall.</summary>
public class EnemyHauntTests : TestBase
{
    [Fact]
    public void PeekabooCreepsUpWhileThePlayerLooksAwayAndBacksOffWhenLookedAt()
    {
        PeekabooController p = null;
        GameObject dark = null;
        Scene(() =>
        {
            Arena(0f);
            GameObject go = Scenes.Object("Peekaboo", Vector3.zero);
            p = go.AddComponent<PeekabooController>();
            p.hitbox = Hazard(Vector3.zero);
            p.hitbox.transform.SetParent(go.transform, false);
            p.blackScreen = dark = Obj("BlackScreen", go.transform, false);
            p.sprite = go.AddComponent<SpriteRenderer>();
            p.peekabooIdle = new Sprite();
            p.peekabooChase = new Sprite();
            p.peekaboo = Scenes.Sound("Peekaboo", go.transform);
            p.moveSpeed = 6f;
        });
        // After one frame the peekaboo has moved from the origin to a height of 5 with x between
        // −23 and −17.
        Engine.Step(1);
        Assert.InRange(p.transform.position.x, -23f, -17f);
        Assert.Equal(5f, p.transform.position.y);
        // Between frames 26 and 36 it switches to chase: the black screen, hitbox and sound all
        // turn on, along with the chase sprite.
        Engine.Step(25);
        Assert.False(dark.activeSelf);
        Engine.Step(10);
        Assert.True(dark.activeSelf && p.hitbox.enabled && p.peekaboo.sound.isPlaying);
        Assert.Same(p.peekabooChase, p.sprite.sprite);
        Engine.Step(120);
        // After 120 more frames of chasing it has closed in past x = −15.
        float near = p.transform.position.x;
        Assert.True(near > -15f);

        // Holding the left key for 60 frames turns the player toward it. The black screen and
        // hitbox drop, the idle sprite returns, and it retreats more than 3 units.
        Hold("<Keyboard>/a", 1, 60);
        Assert.False(dark.activeSelf || p.hitbox.enabled);
        Assert.Same(p.peekabooIdle, p.sprite.sprite);
        Assert.True(p.transform.position.x < near - 3f);
    }

    /// <summary>
    /// An active simonText marks a real command. The cooldown values set how often a Simon appears
    /// and how long it lingers.
    /// </summary>
    static SimonSaysController Simon()
    {
        GameObject go = Scenes.Object("Simon", Vector3.zero);
        SimonSaysController s = go.AddComponent<SimonSaysController>();
        s.simonText = Obj("SimonText", go.transform);
        s.actionText = Obj("ActionText", go.transform).AddComponent<TextMeshPro>();
        s.body = Obj("Body", go.transform);
        s.simon = Scenes.Sound("Simon", go.transform);
        s.simonCooldown = 1f; s.appearCooldown = 3f; s.lingerDuration = 0.5f;
        return s;
    }

    [Fact]
    public void SimonSaysHurtsForRealCommandsNotObeyedAndFakeOnesObeyedOneAtATime()
    {
        PlayerController player = null;
        SimonSaysController a = null, b = null;
        // Twenty health points leave room for twelve penalties, and zero knockback keeps hits from
        // moving the player.
        Scene(() => { player = Arena(0f); player.maxHealthPoints = player.healthPoints = 20; player.knockback = Vector2.zero; a = Simon(); b = Simon(); });
        int expected = 20, rounds = 0, fakes = 0, jumps = 0, stands = 0;
        SimonSaysController shown = null;
        // The loop runs until 12 rounds have been seen and no Simon is still showing, so the last
        // round is not cut off.
        while (rounds < 12 || shown != null)
        {
            Engine.Step(1);
            Assert.False(a.body.activeSelf && b.body.activeSelf);
            SimonSaysController s = a.body.activeSelf ? a : b.body.activeSelf ? b : null;
            // A round starts when a body becomes visible or the visible body switches to the other
            // Simon.
            if (s != null && s != shown)
            {
                rounds++;
                bool real = s.simonText.activeSelf, jump = s.actionText.text == "Jump!", stand = real && s.actionText.text == "Stand!";
                fakes += real ? 0 : 1;
                jumps += jump ? 1 : 0;
                stands += stand ? 1 : 0;
                // The test only ever jumps, or walks for a real Stand. A real non-Jump command
                // therefore costs a point, and so does a fake Jump. Example: a fake "Jump!" gives
                // jump true and real false, so expected drops by one.
                if (jump != real && !stand) expected--;
                if (jump) Hold("<Keyboard>/space", 1, 0);
                // Each body appears at the player's position.
                Assert.Equal(player.transform.position, s.body.transform.position);
                // Stepping and stopping again obeys a Stand given while idle.
                if (stand) Hold("<Keyboard>/d", 5, 0);
            }
            shown = s;
        }
        // Both Simons are switched off once the last penalty has had time to land, and health must
        // then equal expected.
        Engine.Step(40);
        a.gameObject.SetActive(false);
        b.gameObject.SetActive(false);
        Engine.Step(60);
        Assert.True(fakes > 0 && fakes < rounds && jumps > 0 && stands > 0);
        Assert.Equal(expected, player.healthPoints);
    }

    /// <summary>
    /// The weapon prefab carries a WatcherWeaponController with its own impulse source. It is
    /// handed out through weapon for callers that want it.
    /// </summary>
    static WatcherController Watcher(out GameObject weapon)
    {
        GameObject go = Scenes.Object("Watcher", Vector3.zero);
        WatcherController w = go.AddComponent<WatcherController>();
        w.sprite = go.AddComponent<SpriteRenderer>();
        w.textIndicator = Obj("Text", go.transform);
        w.watcher = Scenes.Sound("Watcher", go.transform);
        w.watcherCooldown = 2f; w.appearCooldown = 3f;
        w.watcherWeapon = weapon = Engine.Prefab("WatcherWeapon", g => g.AddComponent<WatcherWeaponController>().impulse = g.AddComponent<CinemachineImpulseSource>());
        return w;
    }

    [Fact]
    public void WatcherAppearsOnThePlayerWithAWeaponThatMustBeHeldOrItHurts()
    {
        PlayerController player = null;
        WatcherController w = null;
        Transform held = null;
        Scene(() =>
        {
            player = Arena(0f);
            // PersistentWeapons starts with a single Pistol child, so a second child is the
            // watcher's weapon.
            held = Scenes.Object("PersistentWeapons", Vector3.zero).transform;
            Scenes.Object("Pistol", Vector3.zero, held);
            WeaponController weapons = Scenes.Object("Weapons", Vector3.zero).AddComponent<WeaponController>();
            weapons.persistentWeapons = held;
            weapons.swap = Scenes.Sound("Swap");
            Scenes.Object("Inventory", Vector3.zero).AddComponent<InventoryController>().childCanvas = Scenes.Object("Canvas", Vector3.zero);
            w = Watcher(out _);
        });
        // On appearance the watcher adds its weapon under held, and two frames later it sits
        // within 0.5 of the player with that weapon inactive.
        Until(() => w.sprite.enabled, 360);
        Assert.True(w.textIndicator.activeSelf);
        Assert.Equal(2, held.childCount);
        Engine.Step(2);
        Assert.True(Vector3.Distance(player.transform.position, w.transform.position) < 0.5f);
        Assert.False(held.GetChild(1).gameObject.activeSelf);
        Until(() => !w.sprite.enabled, 130);
        // Left unheld, its vanishing costs 2 of the player's 4 points, and the weapon is removed
        // the next frame.
        Assert.Equal(2, player.healthPoints);
        Engine.Step(1);
        Assert.Equal(1, held.childCount);

        player.maxHealthPoints = player.healthPoints = 4;
        Until(() => w.sprite.enabled, 360);
        // Pressing e makes the watcher's weapon the active child. Held through the vanish, it
        // costs nothing, while the next round without input costs 2 again.
        InputHost.Press("<Keyboard>/e");
        // At 4 frames a second the held weapon still lives in the frame the watcher hides.
        Engine.Step(1, 0.25f);
        Assert.True(held.GetChild(1).gameObject.activeSelf);
        Engine.Step(7, 0.25f);
        Assert.False(w.sprite.enabled);
        Assert.Equal(4, player.healthPoints);
        Until(() => w.sprite.enabled, 360);
        Until(() => !w.sprite.enabled, 130);
        Assert.Equal(2, player.healthPoints);
    }

    /// <summary>
    /// A 2 by 20 hazard strip under the taunthater is what hurts the player. It charges at 40 and
    /// retreats 10 units at 30.
    /// </summary>
    static TaunthaterController Taunthater(float y)
    {
        GameObject go = Scenes.Object("Taunthater", new Vector3(0f, y, 0f));
        TaunthaterController t = go.AddComponent<TaunthaterController>();
        t.impulse = go.AddComponent<CinemachineImpulseSource>();
        t.scream = Scenes.Sound("Scream", go.transform);
        t.counter = Scenes.Sound("Counter", go.transform);
        t.whiteScreen = Spawnable("WhiteScreen");
        t.taunthaterCooldown = 1f; t.chargeSpeed = 40f; t.retreatSpeed = 30f; t.returnSpeed = 5f; t.retreatDistance = 10f;
        ConstantHitboxController h = Hazard(Vector3.zero);
        h.transform.SetParent(go.transform, false);
        h.collider.size = new Vector2(2f, 20f);
        return t;
    }

    [Fact]
    public void TaunthatersChargeOneAtATimeFromFarLeftAndATauntSendsThemBack()
    {
        PlayerController player = null;
        TaunthaterController a = null, b = null;
        Scene(() => { player = Arena(0f); a = Taunthater(0f); b = Taunthater(0f); });
        Engine.Step(1);
        // On the first frame both taunthaters park at x = −75.
        Assert.Equal(-75f, a.transform.position.x);
        // Whichever moves first is the charger. The other must still be at −75 twenty frames
        // later.
        Until(() => a.transform.position.x > -74f || b.transform.position.x > -74f, 150);
        TaunthaterController charger = a.transform.position.x > -74f ? a : b, other = charger == a ? b : a;
        Engine.Step(20);
        Assert.Equal(-75f, other.transform.position.x);

        // Holding s during the charge spawns one WhiteScreen, freezes time with timeScale 0 and
        // plays the counter sound.
        InputHost.Press("<Keyboard>/s");
        Until(() => Count("WhiteScreen") == 1, 10);
        InputHost.Release("<Keyboard>/s");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(charger.counter.sound.isPlaying);
        float back = charger.transform.position.x;
        // The charger retreats to −85, 10 units past its rest spot, then returns to −75. A taunt
        // position past −70 shows it had already closed in.
        Until(() => charger.transform.position.x == -85f, 600);
        Until(() => charger.transform.position.x == -75f, 240);
        Assert.True(back > -70f);

        // Without further taunts, a later charge must eventually hurt the player.
        Until(() => player.healthPoints < 4, 600);
    }

    [Fact]
    public void SecretWallShakesAtEveryBulletAndRevealsItselfOnceBroken()
    {
        SecretWallController wall = null;
        Scene(() =>
        {
            Arena(-6f);
            wall = Enemy<SecretWallController>(new Vector3(3f, 0f, 0f), hp: 2f, gravity: null);
            // The found sound is given a clip before the wall breaks.
            wall.found.sound.clip = new AudioClip();
        });
        GameObject bullet = BulletPrefab();
        Engine.Step(2);
        // A bullet from the origin reaches the wall at x = 3. Each hit costs 1 point, shakes the
        // camera with force 0.2 and plays the hit sound.
        Object.Instantiate(bullet, Vector3.zero, Quaternion.identity);
        Until(() => wall.healthPoints == 1f, 20);
        Assert.Equal(0.2f, wall.impulse.lastImpulseForce);
        Assert.True(wall.hit.sound.isPlaying);
        Engine.Step(60);
        Object.Instantiate(bullet, Vector3.zero, Quaternion.identity);
        // One frame after deathCheck, found has played once and one whiteScreen exists. The wall,
        // sprite and collider are all disabled, and the object is destroyed 130 frames later.
        Until(() => wall.deathCheck, 20);
        Engine.Step(1);
        Assert.Equal(1, wall.found.sound.oneShotCount);
        Assert.Equal(1, Count("whiteScreen"));
        Assert.False(wall.enabled || wall.sprite.enabled || wall.collider.enabled);
        Engine.Step(130);
        Assert.True(wall == null);
    }
}
