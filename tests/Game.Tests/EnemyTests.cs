/*
 * Builds enemy test scenes the way the game's prefabs lay them out, then checks the enemy base,
 * corpses and contact hazards against them. Arena sets up the level and player. Enemy adds an
 * enemy's components and inspector values, and Wire then uses reflection to fill each public
 * reference field that is still empty, choosing what to make from the field's type. Spawnable and
 * BulletPrefab build the prefabs that those fields and the tests instantiate. Each test builds its
 * scene inside Scene, advances it with Engine.Step or Until, and reads the results from the enemy,
 * the player, the tally statics and Time.timeScale.
 */
using System;
using System.Linq;
using System.Reflection;
using Unity.Cinemachine;
using Object = UnityEngine.Object;

/// <summary>The enemy base, corpses and contact hazards, and the builders the enemy tests share.</summary>
public class EnemyTests : TestBase
{
    // A level: managers (TemporaryObjects, tally, pause), the main camera at the origin, a long floor with its top at
    // y = -0.5 and the player standing on it; as in the project's layer matrix, enemies and corpses pass through the player.
    internal static PlayerController Arena(float playerX, float floor = 200f)
    {
        // Collisions between these layers are turned off before anything spawns, so an enemy moved
        // onto the player overlaps it instead of being pushed out; the contact tests rely on that
        // overlap.
        Scenes.IgnoreLayers("Player", "Enemy", "Dead");
        // The floor is centred one unit below the player and is 1 high, so its top sits at y =
        // -0.5; the default width of 200 spans x from -100 to 100.
        return GroundLevel(new Vector3(playerX, 0f, 0f), new Vector3(playerX, -1f, 0f), new Vector2(floor, 1f));
    }

    // An enemy as its prefab holds it: Enemy layer, body (none if gravity is null), box collider, impulse source,
    // sprite child; then `set` gives its inspector values and Wire fills the references left empty.
    internal static T Enemy<T>(Vector3 pos, float hp = 1f, float? gravity = 0f, Action<T> set = null, Transform parent = null) where T : EnemyController
    {
        GameObject go = Scenes.Object(typeof(T).Name, pos, parent);
        go.layer = LayerMask.NameToLayer("Enemy");
        // A null gravity leaves the enemy with no Rigidbody2D, so Wire later finds no body for a
        // Rigidbody2D field. Any number becomes the body's gravity scale, and the default of 0
        // keeps the enemy from falling.
        if (gravity is float g) go.AddComponent<Rigidbody2D>().gravityScale = g;
        T e = go.AddComponent<T>();
        e.collider = go.AddComponent<BoxCollider2D>();
        e.impulse = go.AddComponent<CinemachineImpulseSource>();
        e.sprite = Scenes.Object("Sprite", pos, go.transform).AddComponent<SpriteRenderer>();
        e.sprite.sharedMaterial = new Material { name = "Sprite" };
        // Two distinct materials let tests tell the normal sprite material from the flash material
        // by reference, as the damage test does with Assert.Same.
        e.flashMaterial = new Material { name = "Flash" };
        e.healthPoints = hp;
        // contactDamage defaults to 1 here and `set` runs afterwards, so a test can raise it, as
        // the contact test does with 2.
        e.contactDamage = 1;
        set?.Invoke(e);
        // Wire runs last, so references that `set` assigned, such as the eye's eyeDead corpse, are
        // kept and only the fields still empty are filled.
        Wire(e);
        return e;
    }

    // Fills the empty references of a script as its prefab holds them: sounds, body, animator and after images on the
    // sprite, particles, and spawned objects (corpses, flashes) as prefabs with a body, sprite, audio and impulse.
    internal static void Wire(MonoBehaviour m)
    {
        GameObject go = m.gameObject;
        // The Animator and the after image go on the sprite child. If no SpriteRenderer is found,
        // the null-conditional chain falls back to the root object.
        GameObject art = go.GetComponentInChildren<SpriteRenderer>()?.gameObject ?? go;
        // GetFields with no binding flags returns public instance and static fields only, so
        // private references are never filled here.
        foreach (FieldInfo f in m.GetType().GetFields())
        {
            // Unity's overloaded != treats a destroyed or never-assigned UnityEngine.Object as
            // empty; any live reference is left as the test or `set` gave it.
            if (f.GetValue(m) is Object o && o != null) continue;
            Type t = f.FieldType;
            // The field's type decides what is made: a sound named after the field, the existing
            // body, an Animator (reused if the art already has one), an after-image controller, a
            // particle-system child, or a Spawnable prefab carrying the field's name.
            object v = t == typeof(SoundEffects) ? Scenes.Sound(f.Name, go.transform)
                : t == typeof(Rigidbody2D) ? go.GetComponent<Rigidbody2D>()
                : t == typeof(Animator) ? art.GetComponent<Animator>() ?? art.AddComponent<Animator>()
                : t == typeof(AfterImageController) ? After(art)
                : t == typeof(ParticleSystem) ? Scenes.Object(f.Name, go.transform.position, go.transform).AddComponent<ParticleSystem>()
                : t == typeof(GameObject) ? Spawnable(f.Name)
                : null;
            // A null result leaves the field as it was. That happens for an unmatched type, or for
            // a Rigidbody2D field when the object has no body.
            if (v != null) f.SetValue(m, v);
        }
    }

    /// <summary>
    /// Points the new after-image controller at the art object it sits on, so its toCreateFrom is
    /// that same sprite object.
    /// </summary>
    static AfterImageController After(GameObject art)
    {
        AfterImageController a = art.AddComponent<AfterImageController>();
        a.toCreateFrom = art;
        return a;
    }

    /// <summary>
    /// Builds a prefab named `name` with a body, a trigger box, a sprite, an audio source and an
    /// impulse source, then lets `more` add or change parts. The corpse test uses `more` to make
    /// the box solid and to add EnemyDeadController.
    /// </summary>
    internal static GameObject Spawnable(string name, Action<GameObject> more = null) => Engine.Prefab(name, g =>
    {
        g.AddComponent<Rigidbody2D>();
        g.AddComponent<BoxCollider2D>().isTrigger = true;
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<AudioSource>();
        g.AddComponent<CinemachineImpulseSource>();
        more?.Invoke(g);
    });

    // The gun's bullet prefab: a trigger on the Bullet layer flying along its right.
    internal static GameObject BulletPrefab(float damage = 1f) => Engine.Prefab("Bullet", g =>
    {
        g.layer = LayerMask.NameToLayer("Bullet");
        // The Bullet layer and a 0.2 scale give a small box; gravity is off, so the bullet keeps a
        // straight path at bulletSpeed 30.
        g.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
        BulletController b = g.AddComponent<BulletController>();
        b.rb = g.AddComponent<Rigidbody2D>();
        b.rb.gravityScale = 0f;
        b.collider = g.AddComponent<BoxCollider2D>();
        b.sprite = g.AddComponent<SpriteRenderer>();
        b.ricochet = Scenes.Sound("Ricochet", g.transform);
        b.bulletHit = Engine.Prefab("BulletHit");
        b.bulletDamage = damage;
        b.bulletSpeed = 30f;
    });

    /// <summary>
    /// Counts direct children of TemporaryObjects named `name` plus the "(Clone)" suffix Unity
    /// gives instantiated copies, so "Bullet" matches only "Bullet(Clone)".
    /// </summary>
    internal static int Count(string name) => GameObject.Find("TemporaryObjects").transform.Cast<Transform>().Count(t => t.name == name + "(Clone)");

    [Fact]
    public void BulletsDamageFlashAndKillOnceWithHitStopAndTally()
    {
        EnemyController e = null;
        // With 2 health, the enemy at x = 3 needs two one-damage bullets fired from the origin,
        // while the player waits at -6, behind the firing point.
        Scene(() => { Arena(-6f); e = Enemy<EnemyController>(new Vector3(3f, 0f, 0f), hp: 2f); });
        GameObject bullet = BulletPrefab();
        // A gamepad is attached so the death rumble can be read back from its motor speeds.
        var pad = InputHost.AddGamepad();
        Engine.Step(2);
        // The material is captured after two frames of startup, so the comparison uses whatever
        // the running enemy holds.
        Material original = e.sprite.sharedMaterial;
        Object.Instantiate(bullet, Vector3.zero, Quaternion.identity);
        // The first hit must land within 15 frames. The flash material is then expected to be
        // swapped in, _FlashAmount to be partway through its fade two frames later, and the
        // original material to be back nine frames after the hit, with the enemy still alive.
        Until(() => e.healthPoints == 1f, 15);
        Assert.Same(e.flashMaterial, e.sprite.sharedMaterial);
        Engine.Step(2);
        Assert.InRange(e.flashMaterial.GetFloat("_FlashAmount"), 0.01f, 0.99f);
        Engine.Step(7);
        Assert.Same(original, e.sprite.sharedMaterial);
        Assert.False(e.deathCheck);

        // The second bullet kills the enemy. The test expects the Dead layer, one tally kill, time
        // stopped for hit stop, an impulse of 2, a rumble of 0.1 low and 0.2 high a frame later,
        // and normal time back after ten more frames.
        Object.Instantiate(bullet, Vector3.zero, Quaternion.identity);
        Until(() => e.deathCheck, 15);
        Assert.Equal(LayerMask.NameToLayer("Dead"), e.gameObject.layer);
        Assert.Equal(1, TallyController.killValue);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(2f, e.impulse.lastImpulseForce);
        Engine.Step(1);
        Assert.Equal((0.1f, 0.2f), (pad.LowFrequency, pad.HighFrequency));
        Engine.Step(10);
        Assert.Equal(1f, Time.timeScale);
        // Damage dealt to an enemy that is already dead must not count a second kill.
        e.TakeDamage(1f);
        Engine.Step(2);
        Assert.Equal(1, TallyController.killValue);
    }

    [Fact]
    public void BurningTicksTwiceThenGoesOutImmuneTakesNothingAndEndlessEnemiesLowDieToAnyHit()
    {
        EnemyController burning = null, immune = null, low = null;
        Scene(() =>
        {
            Arena(-6f);
            // fireDamage 1 every 0.25 seconds: one tick is expected within 20 frames (5 to 4) and
            // a second within the next 60 (4 to 3), after which the fire is out.
            burning = Enemy<EnemyController>(new Vector3(3f, 0f, 0f), hp: 5f, set: x => { x.fireDamage = 1f; x.onFireTickInterval = 0.25f; });
            immune = Enemy<EnemyController>(new Vector3(6f, 0f, 0f), hp: 5f, set: x => x.immuneToDamage = true);
        }, "Story");
        Engine.Step(2);
        // Setting onFire directly after startup starts the burn without any hit.
        burning.onFire = true;
        Engine.Step(20);
        Assert.Equal(4f, burning.healthPoints);
        Engine.Step(60);
        Assert.Equal(3f, burning.healthPoints);
        Assert.False(burning.onFire);
        // The immune enemy keeps all 5 health even against 9 damage.
        immune.TakeDamage(9f);
        Assert.Equal(5f, immune.healthPoints);

        Scene(() =>
        {
            Arena(-6f);
            // With enemiesLow set in the Endless scene, a 50-health enemy is expected to start at
            // 0.1, so half a point of damage kills it.
            Scenes.Object("Endless", Vector3.zero).AddComponent<EndlessWaveController>().enemiesLow = true;
            low = Enemy<EnemyController>(new Vector3(6f, 0f, 0f), hp: 50f);
        }, "Endless");
        Engine.Step(2);
        Assert.Equal(0.1f, low.healthPoints);
        low.TakeDamage(0.5f);
        Engine.Step(1);
        Assert.True(low.deathCheck);
    }

    [Fact]
    public void ContactDamagesThePlayerThroughTheOverlapBoxUnlessWaveCooldownOrDead()
    {
        PlayerController player = null;
        EnemyController e = null;
        // The player stands at the origin and a 2-damage enemy 5 units away is out of reach, so
        // the player keeps the 4 health it starts with.
        Scene(() => { player = Arena(0f); e = Enemy<EnemyController>(new Vector3(5f, 0f, 0f), hp: 1f, set: x => x.contactDamage = 2); });
        Engine.Step(10);
        Assert.Equal(4, player.healthPoints);
        // waveHitCooldown blocks contact even when the enemy is placed on the player. Clearing it
        // lets the next frame deal 2 damage, taking the player from 4 to 2.
        e.waveHitCooldown = true;
        e.transform.position = player.transform.position;
        Engine.Step(3);
        Assert.Equal(4, player.healthPoints);
        e.waveHitCooldown = false;
        Engine.Step(1);
        Assert.Equal(2, player.healthPoints);

        // Once the enemy is dead it deals no contact damage, even after the player's invincibility
        // timer is cleared.
        e.TakeDamage(1f);
        Engine.Step(1);
        player.iFrameTimeCount = 0f;
        Engine.Step(3);
        Assert.Equal(2, player.healthPoints);

        // A prefab scaled ×4 reaches the player from 2.2 away.
        Enemy<EnemyController>(new Vector3(2.2f, 0f, 0f), set: x => x.transform.localScale = new Vector3(4f, 4f, 1f));
        Engine.Step(2);
        // The player drops from 2 to 1, because this enemy keeps the default contactDamage of 1.
        Assert.Equal(1, player.healthPoints);
    }

    [Fact]
    public void BulletLayerBodiesPassThroughAfterTheFirstTouchOthersAreBlocked()
    {
        Rigidbody2D bullet = null, crate = null;
        // Each lane holds a bodiless enemy at x = 3 and a zero-gravity shard at x = 1 moving right
        // at 10 units per second on the given layer.
        Rigidbody2D Shard(float y, string layer)
        {
            Enemy<EnemyController>(new Vector3(3f, y, 0f), hp: 5f, gravity: null);
            GameObject s = Scenes.Object("Shard", new Vector3(1f, y, 0f));
            s.layer = LayerMask.NameToLayer(layer);
            s.AddComponent<BoxCollider2D>();
            Rigidbody2D rb = s.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            rb.linearVelocity = new Vector2(10f, 0f);
            return rb;
        }
        // The player waits at -20, out of the shards' way, and the lanes at y = 0 and y = 3 keep
        // the two shards apart.
        Scene(() => { Arena(-20f); bullet = Shard(0f, "Bullet"); crate = Shard(3f, "Default"); });
        Engine.Step(30);
        // The Bullet-layer shard is expected past the enemy. The Default shard stops against the
        // enemy near x = 2: the enemy's unit box at 3 reaches back to 2.5, and the shard's
        // half-width of 0.5 leaves its centre at 2.
        Assert.True(bullet.position.x > 4f);
        Assert.InRange(crate.position.x, 1.9f, 2.1f);
    }

    [Fact]
    public void CorpseIsFlungSpinsUntilGroundFadesFromFourteenAndGoesAtFifteen()
    {
        EyeController eye = null;
        Scene(() =>
        {
            Arena(-6f);
            Transform parent = Scenes.Object("EyeRoot", Vector3.zero).transform;
            // The corpse prefab is solid and on the Dead layer, with EnemyDeadController wired to
            // its body and sprite. The eye has its own parent, so the test can see the corpse
            // placed under TemporaryObjects instead.
            eye = Enemy<EyeController>(new Vector3(3f, 2f, 0f), set: x => x.eyeDead = Spawnable("EyeDead", g =>
            {
                g.layer = LayerMask.NameToLayer("Dead");
                g.GetComponent<BoxCollider2D>().isTrigger = false;
                EnemyDeadController d = g.AddComponent<EnemyDeadController>();
                d.rb = g.GetComponent<Rigidbody2D>();
                d.sprite = g.GetComponent<SpriteRenderer>();
            }), parent: parent);
        });
        Engine.Step(2);
        eye.TakeDamage(1f);
        Engine.Step(1);
        EnemyDeadController corpse = Object.FindAnyObjectByType<EnemyDeadController>();
        Assert.Equal("TemporaryObjects", corpse.transform.parent.name);
        Engine.Step(1);
        // Timing starts one frame after the corpse appears. The test expects an upward fling of 9
        // to 27 and a sideways one of 4 to 12 in either direction, spin while airborne, and spin
        // that does not grow after landing.
        float t0 = Time.time;
        Vector2 v = corpse.rb.linearVelocity;
        Assert.InRange(v.y, 9f, 27f);
        Assert.InRange(Mathf.Abs(v.x), 4f, 12f);
        Engine.Step(10);
        Assert.True(corpse.rb.angularVelocity > 0f);
        Engine.Step(600);
        float spin = corpse.rb.angularVelocity;
        Engine.Step(60);
        Assert.True(corpse.rb.angularVelocity <= spin);
        Assert.Equal(1f, corpse.sprite.color.a);
        while (Time.time < t0 + 14.5f) Engine.Step(1);
        // Half alpha at 14.5 seconds fits a linear fade from 14 to 15 seconds: halfway through a
        // one-second fade leaves 0.5.
        Assert.InRange(corpse.sprite.color.a, 0.45f, 0.55f);
        Engine.Step(32);
        Assert.True(corpse == null);
    }

    [Fact]
    public void ContactHazardHurtsEveryFrameAndIgnoresIFramesWhenAsked()
    {
        PlayerController player = null;
        ConstantHitboxController plain = null, piercing = null;
        Scene(() =>
        {
            player = Arena(0f);
            plain = Hazard(new Vector3(0f, 0f, 0f));
            piercing = Hazard(new Vector3(20f, 0f, 0f));
            // The plain hazard overlaps the player from the start; the piercing one waits 20 units
            // away with ignoreIFrames and shouldBounce set.
            piercing.ignoreIFrames = piercing.shouldBounce = true;
        });
        Engine.Step(5);
        Assert.True(plain.hitboxDetect);
        // Five frames on the plain hazard take just one point, 4 to 3, because the invincibility
        // after that first hit blocks the rest.
        Assert.Equal(3, player.healthPoints);
        // After the hazards swap places, the piercing one takes two points in two frames despite
        // the invincibility, and its bounce throws the player upward faster than 15.
        plain.transform.position = new Vector3(-20f, 0f, 0f);
        piercing.transform.position = player.transform.position;
        Engine.Step(2);
        Assert.Equal(1, player.healthPoints);
        Assert.True(player.rb.linearVelocity.y > 15f);
    }

    /// <summary>
    /// A trigger box dealing 1 contact damage, with ignoreIFrames and shouldBounce left unset for
    /// tests to switch on.
    /// </summary>
    internal static ConstantHitboxController Hazard(Vector3 pos)
    {
        GameObject go = Scenes.Object("Hitbox", pos);
        ConstantHitboxController h = go.AddComponent<ConstantHitboxController>();
        h.collider = go.AddComponent<BoxCollider2D>();
        h.collider.isTrigger = true;
        h.contactDamage = 1;
        return h;
    }
}
