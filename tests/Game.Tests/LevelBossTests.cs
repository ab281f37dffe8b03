/*
 * Exercises the shared boss base and Buckiter. Each test builds a wide ground arena, creates a
 * boss through Boss<T> and fills the public fields a boss prefab would carry by reflection. It
 * then steps the engine by frames or seconds and asserts on health, materials, time scale, rumble
 * and spawned objects. Arena has to run before the boss is placed. Spawned is how the tests see
 * what a boss instantiates.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>The boss base and Buckiter (Smrog, Sponger, Mourite and the fights' flow in the other parts).</summary>
public partial class LevelBossTests : TestBase
{
    // Project settings: bosses (layer Enemy) overlap the player without pushing it.
    static PlayerController Arena(Vector3 playerPos)
    {
        Scenes.IgnoreLayers("Enemy", "Player");
        // The ground is passed as centre (0, -1) and size 200 by 1, so positions far to either
        // side of the origin still have floor under them.
        return GroundLevel(playerPos, new Vector3(0f, -1f, 0f), new Vector2(200f, 1f));
    }

    // Named fields get a child SoundEffects / a plain effect prefab each, as the boss prefabs hold them.
    static void Sounds(Component c, params string[] fields)
    {
        // GetField finds only public instance fields, so a misspelt or non-public name returns
        // null and SetValue then throws. The field name is also used as the sound's name.
        foreach (string f in fields) c.GetType().GetField(f).SetValue(c, Scenes.Sound(f, c.transform));
    }

    static void Prefabs(Component c, params string[] fields)
    {
        foreach (string f in fields) c.GetType().GetField(f).SetValue(c, Engine.Prefab(f));
    }

    /// <summary>
    /// Only direct children of TemporaryObjects count, matched by the prefab name plus Unity's
    /// "(Clone)" suffix. If that root is missing, Find returns null and this throws.
    /// </summary>
    static List<GameObject> Spawned(string prefab)
        => GameObject.Find("TemporaryObjects").transform.Cast<Transform>().Where(t => t.name == prefab + "(Clone)").Select(t => t.gameObject).ToList();

    static BuckiterController Buckiter(Vector3 pos)
    {
        BuckiterController b = Boss<BuckiterController>(pos);
        b.anim = b.gameObject.AddComponent<Animator>();
        Sounds(b, "spin", "attack");
        Prefabs(b, "bucketierDead", "blackScreen", "diamondPar");
        // Zero gravity keeps a launched bucket at its spawn velocity, which is why the alternation
        // test can expect v.y to be exactly 25.
        b.bucket = Engine.Prefab("bucket", go => go.AddComponent<Rigidbody2D>().gravityScale = 0f);
        // Short timings let the 60 * 20 frame loop see several state changes.
        b.idleCooldown = 1f; b.spinCooldown = 2f; b.bucketSpawnInterval = 0.5f; b.attackCooldown = 2f;
        b.attackWarningTime = 0.5f; b.attackTeleportInterval = 0.6f; b.attackDamageDelay = 0.3f; b.contactDamage = 1;
        return b;
    }

    [Fact]
    public void BossDiesOnceWithItsHitStopKillImpulseAndKeepsItsLayer()
    {
        BossController boss = null;
        GameController game = null;
        Scene(() =>
        {
            Arena(new Vector3(-20f, 0f, 0f));
            game = Object.FindFirstObjectByType<GameController>();
            // The second argument gives the boss 2 health, as the assert of 1 after a single hit
            // shows.
            boss = Boss<BossController>(Vector3.zero, 2f);
        });
        var pad = InputHost.AddGamepad();
        Engine.Step(2);
        // Recorded before any damage so the last assert proves dying does not change the boss's
        // layer.
        int layer = boss.gameObject.layer;
        boss.TakeDamage(1f);
        Assert.Equal(1f, boss.healthPoints);
        Assert.Same(boss.flashMaterial, boss.sprite.sharedMaterial);
        Engine.Step(10);
        Assert.NotSame(boss.flashMaterial, boss.sprite.sharedMaterial);
        boss.TakeDamage(1f);
        Engine.Step(1);
        // The hit that reaches 0 triggers death within one frame: time scale 0 for the hit stop, a
        // kill impulse of force 5 and both gamepad motors at full.
        Assert.True(boss.deathCheck);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(game.hitStopWaitCheck);
        Assert.Equal(5f, boss.impulse.lastImpulseForce);
        Assert.Equal((1f, 1f), (pad.LowFrequency, pad.HighFrequency));
        Seconds(1f);
        // A hit on an already dead boss must not count again. After the hit stop the tally shows
        // one kill and one impulse, and time scale is back to 1.
        boss.TakeDamage(1f);
        Seconds(1f);
        Assert.Equal(1, TallyController.killValue);
        Assert.Equal(1, boss.impulse.impulseCount);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(layer, boss.gameObject.layer);
        NoErrors();
    }

    [Fact]
    public void BossContactHurtsOnlyWhileCanHurtPlayerAndNoWaveCooldown()
    {
        BossController boss = null;
        PlayerController player = null;
        Scene(() =>
        {
            player = Arena(Vector3.zero);
            boss = Boss<BossController>(Vector3.zero);
            boss.contactDamage = 1;
        });
        // canHurtPlayer starts false, so 1.5 seconds of overlap leaves the player at its full 4
        // health.
        Seconds(1.5f);
        Assert.False(boss.canHurtPlayer);
        Assert.Equal(4, player.healthPoints);
        boss.canHurtPlayer = true;
        // Both flags are needed: with waveHitCooldown set, the armed contact still does nothing.
        boss.waveHitCooldown = true;
        Seconds(1.5f);
        Assert.Equal(4, player.healthPoints);
        boss.waveHitCooldown = false;
        Engine.Step(1);
        Assert.Equal(3, player.healthPoints);
        // A scaled-up boss hurts with its whole scaled box.
        boss.transform.localScale = new Vector3(4f, 4f, 1f);
        boss.transform.position = new Vector3(1f, 0f, 0f);
        Seconds(1.5f);
        Assert.Equal(2, player.healthPoints);
        boss.healthPoints = 0f;
        Seconds(1.5f);
        Assert.Equal(2, player.healthPoints);
        NoErrors();
    }

    [Fact]
    public void BossBurnsForItsMaxFireHitsThenStops()
    {
        BossController boss = null;
        Scene(() =>
        {
            Arena(new Vector3(-20f, 0f, 0f));
            boss = Boss<BossController>(Vector3.zero);
            boss.fireDamage = 1f; boss.onFireTickInterval = 0.5f;
        });
        Engine.Step(1);
        boss.onFire = true;
        // Worked numbers: ticks of 1 damage come every 0.5 s. None has landed by 0.45 s and two by
        // 1.45 s (10 to 8). Then onFire is cleared, so the next second adds nothing.
        Seconds(0.45f);
        Assert.Equal(10f, boss.healthPoints);
        Seconds(1f);
        Assert.Equal(8f, boss.healthPoints);
        Assert.False(boss.onFire);
        Seconds(1f);
        Assert.Equal(8f, boss.healthPoints);
    }

    [Fact]
    public void BossIgnoresABulletAfterItsFirstTouch()
    {
        BossController boss = null;
        Rigidbody2D bullet = null;
        Scene(() =>
        {
            Arena(new Vector3(-20f, 0f, 0f));
            boss = Boss<BossController>(new Vector3(0f, 5f, 0f));
            GameObject b = Scenes.Object("Bullet", new Vector3(-1.5f, 5f, 0f));
            b.layer = LayerMask.NameToLayer("Bullet");
            b.AddComponent<BoxCollider2D>();
            bullet = b.AddComponent<Rigidbody2D>();
            bullet.gravityScale = 0f;
            bullet.linearVelocity = new Vector2(10f, 0f);
        });
        // The bullet starts 1.5 units left of the boss at 10 units per second, and within ten
        // frames the first touch has stopped it.
        Engine.Step(10);
        Assert.Equal(0f, bullet.linearVelocity.x);
        bullet.position = new Vector2(0.2f, 5f);
        bullet.linearVelocity = Vector2.zero;
        // Placed inside the boss and still, it must stay where it is, because the boss ignores the
        // same bullet after that first touch.
        Engine.Step(3);
        Assert.Equal(0.2f, bullet.position.x, 3);
        NoErrors();
    }

    [Fact]
    public void BuckiterAlternatesSpinAndTeleportAttackAroundThePlayer()
    {
        BuckiterController b = null;
        PlayerController player = null;
        Scene(() =>
        {
            player = Arena(Vector3.zero);
            b = Buckiter(new Vector3(30f, 20f, 0f));
        });
        var picks = new List<BuckiterController.state>();
        bool hurtSeen = false, teleportSeen = false;
        float lift = 0f;
        // Runs until the frame limit or until the player is destroyed. It records each new
        // non-idle state, whether an attack ever sits exactly on the player's 2D position, whether
        // contact damage was ever armed, and the first bucket's height above the boss.
        for (int f = 0; f < 60 * 20 && player != null; f++)
        {
            BuckiterController.state before = b.currentState;
            Engine.Step(1);
            if (b.currentState != before && b.currentState != BuckiterController.state.idle) picks.Add(b.currentState);
            if (b.currentState == BuckiterController.state.attack && (Vector2)b.transform.position == (Vector2)player.transform.position) teleportSeen = true;
            hurtSeen |= b.canHurtPlayer;
            if (lift == 0f && Spawned("bucket").Count == 1) lift = Spawned("bucket")[0].transform.position.y - b.transform.position.y;
        }
        Assert.True(picks.Count >= 4);
        // Consecutive picks must differ, so the boss never picks the same non-idle state twice
        // running.
        for (int i = 1; i < picks.Count; i++) Assert.NotEqual(picks[i - 1], picks[i]);
        Assert.True(teleportSeen && hurtSeen);
        Assert.NotEmpty(Spawned("blackScreen"));
        Assert.NotEmpty(Spawned("diamondPar"));
        Assert.True(player == null || player.healthPoints < 4);
        GameObject bucket = Spawned("bucket")[0];
        Vector2 v = bucket.GetComponent<Rigidbody2D>().linearVelocity;
        Assert.Equal(25f, v.y);
        Assert.InRange(v.x, -20f, 20f);
        Assert.InRange(lift, 4.5f, 6f);
        NoErrors();
    }

    [Fact]
    public void BuckiterIdleEasesOntoTheEllipseAbovePlayerAndDeathLeavesItsCorpse()
    {
        BuckiterController b = null;
        Scene(() =>
        {
            Arena(new Vector3(5f, 0f, 0f));
            b = Buckiter(new Vector3(40f, 30f, 0f));
            b.idleCooldown = 100f;
        });
        Seconds(6f);
        // Starting at (40, 30), the boss must have eased in to within 10 units of the player's x
        // of 5.
        Assert.InRange(b.transform.position.x, -5f, 15f);
        Assert.InRange(b.transform.position.y, -1f, 7f);
        Vector3 at = b.transform.position;
        // 20 damage exceeds the default health of 10. Two frames later Unity's null check reports
        // the boss destroyed, and one corpse sits at its last x to one decimal.
        b.TakeDamage(20f);
        Engine.Step(2);
        Assert.True(b == null);
        GameObject corpse = Assert.Single(Spawned("bucketierDead"));
        Assert.Equal(at.x, corpse.transform.position.x, 1);
        NoErrors();
    }
}
