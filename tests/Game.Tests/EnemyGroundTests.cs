/*
 * Drives the ground enemy controllers through small scripted scenes and checks, frame by frame,
 * their state machines, velocities, the player's health and how they die. Each test builds a scene
 * with Scene, usually an Arena holding a player. It places enemies through Enemy with a gravity
 * scale and a setup callback, then advances time with Engine.Step or Until and asserts on public
 * fields. The static Crab, Tomb and Treaslass helpers fix the tuning, so the numbers asserted
 * later follow from those values. Several tests then load a second named scene to check a variant
 * case on fresh objects.
 */
using System.Collections.Generic;
using static EnemyTests;
using Object = UnityEngine.Object;

/// <summary>The enemies that walk, lurk or leap from the ground.</summary>
public class EnemyGroundTests : TestBase
{
    /// <summary>
    /// The clam spawns at the origin with no gravity and a 3-unit lunge ray, so one frame is enough
    /// for it to enter lunge with an upward speed of 5. canHurtPlayer is set false at spawn, yet
    /// the player's health still drops from 4 to 3 between frames 13 and 23, and the flag reads
    /// false again after the bite.
    /// </summary>
    [Fact]
    public void ClamLeapsOnceAtAPlayerAboveAndBitesForAMoment()
    {
        PlayerController player = null;
        ClamController clam = null;
        Scene(() =>
        {
            player = Arena(0f);
            clam = Enemy<ClamController>(Vector3.zero, gravity: null, set: c => { c.lungeCastDistance = 3f; c.canHurtPlayer = false; });
        });
        Engine.Step(1);
        Rigidbody2D rb = clam.GetComponent<Rigidbody2D>();
        Assert.Equal(ClamController.state.lunge, clam.currentState);
        Assert.Equal(5f, rb.linearVelocity.y);
        Engine.Step(12);
        // Thirteen frames into the lunge it must be spinning faster than 150.
        Assert.True(rb.angularVelocity > 150f);
        Assert.Equal(4, player.healthPoints);
        Engine.Step(10);
        Assert.Equal(3, player.healthPoints);
        Assert.True(clam.jawsnap.sound.isPlaying);
        Assert.False(clam.canHurtPlayer);
        // Zeroing the player's invulnerability timer means any further contact could land, so
        // unchanged health over 60 frames shows the clam bites only once.
        player.iFrameTimeCount = 0f;
        Engine.Step(60);
        Assert.Equal(3, player.healthPoints);
        // A destroyed Unity object compares equal to null, which is how the kill is checked one
        // frame after a single point of damage.
        clam.TakeDamage(1f);
        Engine.Step(1);
        Assert.True(clam == null);
    }

    /// <summary>
    /// Shared crabhat tuning: a stop distance of 2 with 0.3 hysteresis, detection within 6 units, a
    /// hop every second, and 0.6-unit floor and wall probes against the Ground layer. Gravity scale
    /// 3 is the factor reused in the jump-speed check.
    /// </summary>
    static CrabhatController Crab(Vector3 pos) => Enemy<CrabhatController>(pos, gravity: 3f, set: c =>
    {
        c.walkSpeed = 3f; c.acceleration = 30f; c.stopDist = 2f; c.hysteresis = 0.3f; c.detectRange = 6f;
        c.castDistance = 0.6f; c.wallCastDistance = 0.6f; c.wallMask = LayerMask.GetMask("Ground"); c.jumpInterval = 1f;
    });

    /// <summary>
    /// Two crabs flank the player at x = 5 and x = −5, both inside the detect range of 6. One is
    /// followed through walk, stretch, jump and back to walk, the other is killed mid-stretch, and
    /// a camera move then checks the idle case.
    /// </summary>
    [Fact]
    public void CrabhatWalksToThePlayerHopsAtItIdlesOffScreenAndTumblesDeadEvenMidStretch()
    {
        CrabhatController crab = null, other = null;
        Scene(() => { Arena(0f); crab = Crab(new Vector3(5f, 0f, 0f)); other = Crab(new Vector3(-5f, 0f, 0f)); });
        // A leftward speed beyond 1 shows the crab at x = 5 has begun walking toward the player at
        // the origin.
        Until(() => crab.rb.linearVelocity.x < -1f, 60);
        Until(() => crab.currentState == CrabhatController.state.stretch);
        Until(() => crab.currentState == CrabhatController.state.jump, 30);
        // dx is the signed gap from the crab to the player at take-off, so it is negative while
        // the crab is to the right.
        float dx = Object.FindAnyObjectByType<PlayerController>().transform.position.x - crab.transform.position.x;
        Assert.True(crab.rb.linearVelocity.y > 25f);
        // The expected horizontal speed is dx divided by 60 / (9.81 × 3), about 2.04 seconds. For
        // example, a gap of −3 gives about −1.47, and the check allows 0.2 either way.
        Assert.Equal(dx / (60f / (9.81f * 3f)), crab.rb.linearVelocity.x, 0.2f);
        Until(() => crab.currentState == CrabhatController.state.walk, 240);

        Until(() => other.currentState == CrabhatController.state.stretch);
        // Damage during stretch still kills: the collider is off after one frame and the body is
        // flung sideways at 15.
        other.TakeDamage(1f);
        Engine.Step(1);
        Assert.False(other.collider.enabled);
        Assert.Equal(15f, Mathf.Abs(other.rb.linearVelocity.x));
        Engine.Step(40);
        Assert.Equal(CrabhatController.state.die, other.currentState);
        // After 40 more frames it is in die, and its vertical speed has fallen below 10 under
        // gravity. It is destroyed within the next 90 frames.
        Assert.True(other.rb.linearVelocity.y < 10f);
        Engine.Step(90);
        Assert.True(other == null);

        Until(() => crab.currentState == CrabhatController.state.walk);
        // Moving the camera 50 units away leaves the crab off screen, which must drop it to idle
        // within one frame.
        Camera.main.transform.position = new Vector3(50f, 0f, -10f);
        Engine.Step(1);
        Assert.Equal(CrabhatController.state.idle, crab.currentState);

        // Two crabs a unit apart: the front one is pushed on past its walk speed.
        Scene(() => { Arena(0f); crab = Crab(new Vector3(4f, 0f, 0f)); other = Crab(new Vector3(5f, 0f, 0f)); crab.jumpInterval = 100f; }, "Pair");
        float push = 0f;
        // push keeps the largest ratio of leftward speed to walkSpeed. Above 1.15 means faster
        // than 3.45 units a second against a walk speed of 3.
        for (int i = 0; i < 30; i++) { Engine.Step(1); push = Mathf.Max(push, -crab.rb.linearVelocity.x / crab.walkSpeed); }
        Assert.True(push > 1.15f);
    }

    /// <summary>
    /// The floor is 8 wide around x = 0, so its left edge is at −4, and a 1-wide block at x = 3.5
    /// stands as a wall. With autoFlipInterval 100 and no flip cooldown, only that wall and the
    /// ledge turn the watcher during the 480 sampled frames.
    /// </summary>
    [Fact]
    public void DockWatcherPatrolsBetweenWallAndLedgeSweepingItsCameraAndLeavesARandomPitchedCorpse()
    {
        DockWatcherController dw = null;
        GameObject corpse = null;
        Scene(() =>
        {
            Scenes.Managers();
            Scenes.Camera(Vector3.zero);
            Scenes.Ground(new Vector3(0f, -1f, 0f), new Vector2(8f, 1f));
            Scenes.Ground(new Vector3(3.5f, 0.5f, 0f), new Vector2(1f, 2f));
            dw = Enemy<DockWatcherController>(Vector3.zero, gravity: 3f, set: d =>
            {
                d.moveSpeed = 2f; d.autoFlipInterval = 100f; d.flipCooldownDuration = 0f; d.groundLayer = LayerMask.GetMask("Ground");
                // The camera and light are children of the watcher, so their local rotation and
                // enabled flag can be sampled. corpse keeps the prefab so its pitch can be
                // compared with the spawned copy.
                d.watchCamera = Scenes.Object("Camera", Vector3.zero, d.transform).transform;
                d.sensorLight = Scenes.Object("Light", Vector3.zero, d.transform).AddComponent<SpriteRenderer>();
                d.dockWatcherDead = corpse = Spawnable("DockWatcherDead");
            });
        });
        float min = 0f, max = 0f, angle = 0f;
        var lights = new HashSet<bool>();
        for (int i = 0; i < 480; i++)
        {
            Engine.Step(1);
            min = Mathf.Min(min, dw.transform.position.x);
            max = Mathf.Max(max, dw.transform.position.x);
            // DeltaAngle folds the local z angle into −180..180, so a sweep to 345 degrees counts
            // as 15. The peak must land between 14 and 15.01.
            angle = Mathf.Max(angle, Mathf.Abs(Mathf.DeltaAngle(0f, dw.watchCamera.localEulerAngles.z)));
            // The set reaches two entries only if the sensor light was seen both on and off.
            lights.Add(dw.sensorLight.enabled);
        }
        // Turns happen between x = 2 and 2.51 against the wall and between −4 and −3 at the
        // floor's left edge.
        Assert.InRange(max, 2f, 2.51f);
        Assert.InRange(min, -4f, -3f);
        Assert.InRange(angle, 14f, 15.01f);
        Assert.Equal(2, lights.Count);

        dw.TakeDamage(1f);
        Engine.Step(1);
        Assert.True(dw == null);
        // The corpse is found by its clone name under TemporaryObjects. Its pitch falls in [0.8,
        // 1) while the prefab stays at 1, so only the instance is changed.
        AudioSource spawned = GameObject.Find("TemporaryObjects").transform.Find("DockWatcherDead(Clone)").GetComponent<AudioSource>();
        Assert.InRange(spawned.pitch, 0.8f, 0.9999f);
        Assert.Equal(1f, corpse.GetComponent<AudioSource>().pitch);

        // On open floor it still turns every autoFlipInterval (once the kill's hit stop is over).
        Engine.Step(30);
        // On a plain arena it starts at x = 5, moves at 2 and turns every 0.5 seconds, covering
        // about one unit per leg. It must stay between 3.5 and 6.5 after 120 frames.
        Scene(() => { Arena(0f); dw = Enemy<DockWatcherController>(new Vector3(5f, 0f, 0f), gravity: 3f, set: d =>
        {
            d.moveSpeed = 2f; d.autoFlipInterval = 0.5f; d.groundLayer = LayerMask.GetMask("Ground");
            d.watchCamera = Scenes.Object("Camera", Vector3.zero, d.transform).transform;
            d.sensorLight = Scenes.Object("Light", Vector3.zero, d.transform).AddComponent<SpriteRenderer>();
        }); }, "Open");
        Engine.Step(120);
        Assert.InRange(dw.transform.position.x, 3.5f, 6.5f);
    }

    /// <summary>
    /// The mrog sits at x = 4 with the player at the origin, inside its 5-unit lunge ray. It is
    /// followed through lunge, idle, fall and idle, then must stay idle for 30 frames once the
    /// player is placed 2 units to its right.
    /// </summary>
    [Fact]
    public void MrogLungesAtAPlayerInItsSideRayAndBurstsWhereItLandsDead()
    {
        PlayerController player = null;
        MrogController mrog = null;
        GameObject corpse = null;
        Scene(() =>
        {
            player = Arena(0f);
            mrog = Enemy<MrogController>(new Vector3(4f, 0f, 0f), gravity: 3f, set: m =>
            {
                m.castDistance = 1f; m.lungeCastDistance = 5f; m.lungeDir = new Vector2(6f, 12f); m.lungeCooldown = 3f;
                m.mrogDead = corpse = Spawnable("MrogDead");
            });
        });
        Engine.Step(1);
        // The cooldown is raised to 6 only after the first frame has run with the value of 3.
        mrog.lungeCooldown = 6f;
        Until(() => mrog.currentState == MrogController.state.lunge, 120);
        // lungeDir (6, 12) comes out as (−6, 12), pointing left toward the player, with flipX
        // false as the matching facing.
        Assert.Equal(new Vector2(-6f, 12f), mrog.rb.linearVelocity);
        Assert.False(mrog.sprite.flipX);
        Until(() => mrog.currentState == MrogController.state.idle, 120);
        Until(() => mrog.currentState == MrogController.state.fall, 120);
        Until(() => mrog.currentState == MrogController.state.idle, 120);
        player.transform.position = mrog.transform.position + Vector3.right * 2f;
        Engine.Step(30);
        Assert.Equal(MrogController.state.idle, mrog.currentState);

        mrog.TakeDamage(1f);
        Engine.Step(1);
        // The death launch is a fixed (15, 10), unrelated to lungeDir. The corpse burst is checked
        // once the object has deactivated.
        Assert.Equal(new Vector2(15f, 10f), mrog.rb.linearVelocity);
        Until(() => !mrog.gameObject.activeSelf, 120);
        Transform temp = GameObject.Find("TemporaryObjects").transform;
        GameObject spawned = temp.Find("MrogDead(Clone)").gameObject;
        // A hit particle and the MrogDead clone appear under TemporaryObjects. The clone fires an
        // impulse of 0.3 and gets a pitch in [0.8, 1), while the prefab itself never fires.
        Assert.NotNull(temp.Find("hitParticle(Clone)"));
        Assert.Equal(0.3f, spawned.GetComponent<Unity.Cinemachine.CinemachineImpulseSource>().lastImpulseForce);
        Assert.InRange(spawned.GetComponent<AudioSource>().pitch, 0.8f, 0.9999f);
        Assert.Equal(0, corpse.GetComponent<Unity.Cinemachine.CinemachineImpulseSource>().impulseCount);
    }

    /// <summary>
    /// Both mreaches sit one unit below floor level. One is under the player, the other 9 units
    /// away, beyond its 4-unit lunge ray.
    /// </summary>
    [Fact]
    public void MreachLungesUpOnceThroughTheFloorSnapsAfterRealTimeAndLeavesACorpseDead()
    {
        MreachController m = null, other = null;
        PlayerController player = null;
        Scene(() =>
        {
            player = Arena(0f);
            m = Enemy<MreachController>(new Vector3(0f, -1f, 0f), gravity: null, set: x => x.lungeCastDistance = 4f);
            other = Enemy<MreachController>(new Vector3(9f, -1f, 0f), gravity: null, set: x => x.lungeCastDistance = 4f);
        });
        Engine.Step(2);
        Rigidbody2D rb = m.GetComponent<Rigidbody2D>();
        Assert.Equal(MreachController.state.lunge, m.currentState);
        // While rising it moves faster than 20 upward, its collider is a trigger and its gravity
        // scale is 6.
        Assert.True(rb.linearVelocity.y > 20f && m.collider.isTrigger && rb.gravityScale == 6f);
        Assert.Equal(0, m.impulse.impulseCount);
        // The camera impulse fires exactly once, 24 frames into the lunge, together with the jaw
        // snap sound.
        Engine.Step(24);
        Assert.Equal(1, m.impulse.impulseCount);
        Assert.True(m.jawsnap.sound.isPlaying);
        Engine.Step(10);
        // With the player 2 units above it, the gravity scale reads 2.5 one frame later. It is
        // destroyed 89 frames after that without taking damage.
        player.transform.position = m.transform.position + Vector3.up * 2f;
        Engine.Step(1);
        Assert.Equal(2.5f, rb.gravityScale);
        Engine.Step(89);
        Assert.True(m == null);

        // Killing the mreach that never lunged leaves exactly one object counted as mrogDead.
        other.TakeDamage(1f);
        Engine.Step(1);
        Assert.True(other == null);
        Assert.Equal(1, Count("mrogDead"));
    }

    /// <summary>
    /// manual decides whether the tombster waits for TriggerLungeFromWave instead of its own 3-unit
    /// ray. The separation and crowd values drive the neighbour checks in the test.
    /// </summary>
    static TombsterController Tomb(Vector3 pos, bool manual) => Enemy<TombsterController>(pos, gravity: null, set: t =>
    {
        t.manualLungeCheck = manual; t.lungeCastDistance = 3f; t.castDistance = 1f; t.walkSpeed = 3f; t.accelRate = 20f;
        t.separationRadius = 1f; t.separationStrength = 1f; t.crowdSpeedMultiplier = 0.5f;
    });

    [Fact]
    public void TombsterHidesImmuneUntilTheRayOrAWaveThenLandsAndWalksHurtingAndShattersDead()
    {
        PlayerController player = null;
        TombsterController ray = null, wave = null;
        // The ray tombster at the origin sees the player at once. The wave one at x = −8 is
        // manual.
        Scene(() => { player = Arena(0f); ray = Tomb(Vector3.zero, false); wave = Tomb(new Vector3(-8f, 0f, 0f), true); });
        Engine.Step(1);
        Rigidbody2D rb = ray.GetComponent<Rigidbody2D>();
        Assert.Equal(TombsterController.state.lunge, ray.currentState);
        Assert.Equal(25f, rb.linearVelocity.y);
        // While hidden, the wave tombster takes 5 damage yet still has 1 health point and no
        // Rigidbody2D. The body exists only once TriggerLungeFromWave has run, already rising at
        // 25.
        wave.TakeDamage(5f);
        Assert.Equal(1f, wave.healthPoints);
        Assert.Null(wave.GetComponent<Rigidbody2D>());
        wave.TriggerLungeFromWave();
        Assert.Equal(25f, wave.GetComponent<Rigidbody2D>().linearVelocity.y);

        // Landing costs the player nothing. Contact damage lands one frame after the tombster
        // switches to walk.
        Until(() => ray.currentState == TombsterController.state.land, 180);
        Assert.Equal(4, player.healthPoints);
        Until(() => ray.currentState == TombsterController.state.walk, 30);
        Engine.Step(1);
        Assert.Equal(3, player.healthPoints);
        Until(() => wave.currentState == TombsterController.state.walk, 60);
        Engine.Step(10);
        // A positive x speed shows the tombster from x = −8 walking right toward the player.
        Assert.True(wave.GetComponent<Rigidbody2D>().linearVelocity.x > 0f);
        // A strong push from a neighbour ahead outweighs the walk toward the player.
        wave.separationStrength = 10f; wave.separationRadius = 3f;
        // The neighbour is placed 1.5 ahead, inside the new separation radius of 3.
        ray.transform.position = wave.transform.position + new Vector3(1.5f, 0f, 0f);
        Engine.Step(15);
        Assert.True(wave.GetComponent<Rigidbody2D>().linearVelocity.x < 0f);
        // Without the push, a close neighbour behind slows it more than a far one.
        wave.separationStrength = 0f;
        // Speed re-places the neighbour at a fixed gap every frame for 30 frames, then reads the
        // wave tombster's speed. Both gaps lie inside the radius of 3 set above.
        float Speed(float gap)
        {
            for (int i = 0; i < 30; i++) { ray.transform.position = wave.transform.position + new Vector3(gap, 0f, 0f); Engine.Step(1); }
            return wave.GetComponent<Rigidbody2D>().linearVelocity.x;
        }
        Assert.True(Speed(-1.2f) < Speed(-2.7f));

        ray.TakeDamage(1f);
        Engine.Step(1);
        // rb still belongs to the ray tombster, and its death launch is (15, 10) before it
        // shatters into a single tombDead.
        Assert.Equal(new Vector2(15f, 10f), rb.linearVelocity);
        Until(() => !ray.gameObject.activeSelf, 180);
        Assert.Equal(1, Count("tombDead"));
    }

    /// <summary>
    /// Treaslass tuning: stop distance 3 within a detect range of 6, a strafe speed twice the walk
    /// speed, and gravity scale 6.
    /// </summary>
    static TreaslassController Treaslass(float posX) => Enemy<TreaslassController>(new Vector3(posX, 0f, 0f), gravity: 6f, set: x =>
    {
        x.detectRange = 6f; x.walkSpeed = 2f; x.strafeSpeed = 4f; x.acceleration = 20f; x.stopDist = 3f;
        x.castDistance = 0.6f; x.wallCastDistance = 0.6f; x.wallMask = LayerMask.GetMask("Ground");
    });

    [Fact]
    public void TreaslassWalksHopsAwayHopsInAndDashesThenIdlesOffScreenAndIsFlungDead()
    {
        TreaslassController t = null;
        Scene(() => { Arena(0f); t = Treaslass(4f); });
        // states records only changes, starting from the spawn state, so the list is the order of
        // distinct states.
        var states = new List<TreaslassController.state> { t.currentState };
        float dash = 0f, first = 0f;
        for (int i = 0; i < 360; i++)
        {
            Engine.Step(1);
            if (states[^1] != t.currentState) states.Add(t.currentState);
            // dash keeps the most negative x speed seen in attack, and first keeps the speed on
            // the first attack frame, with 0 doing double duty as "not yet set".
            if (t.currentState == TreaslassController.state.attack) dash = Mathf.Min(dash, t.rb.linearVelocity.x);
            if (t.currentState == TreaslassController.state.attack && first == 0f) first = t.rb.linearVelocity.x;
        }
        // The first 14 changes must follow this exact order: a walk, two strafe-and-land pairs, a
        // second approach, one more strafe-and-land, then the attack and a return to walk.
        Assert.Equal(new[] { "idle", "walk", "idle", "strafe", "land", "strafe", "land", "idle", "walk", "idle", "strafe", "land", "attack", "walk" },
            states.GetRange(0, 14).ConvertAll(x => x.ToString()));
        // The dash opens at −15 and reaches −20 at its fastest.
        Assert.Equal(-20f, dash);
        Assert.Equal(-15f, first);

        Camera.main.transform.position = new Vector3(50f, 0f, -10f);
        Engine.Step(1);
        Assert.Equal(TreaslassController.state.idle, t.currentState);
        t.TakeDamage(1f);
        Engine.Step(1);
        Assert.False(t.collider.enabled);
        Assert.Equal(15f, Mathf.Abs(t.rb.linearVelocity.x));
        Engine.Step(130);
        Assert.True(t == null);

        // Backing away from the near player, it stops at the ledge behind it.
        Scene(() => { Arena(0f, floor: 4f); t = Treaslass(1.2f); }, "Ledge");
        // It starts 1.2 to the right of the player and backs away rightward. Still being left of x
        // = 2 after 1.2 seconds is the ledge stop.
        Seconds(1.2f);
        Assert.True(t.transform.position.x < 2f);
    }

    /// <summary>
    /// The shrimpite waits at (8, −7), below the Arena floor, with a detection box 30 wide and 10
    /// tall. Its gun is built by hand on a separate object at the same spot and linked back to the
    /// shrimp.
    /// </summary>
    [Fact]
    public void ShrimpiteLeapsAtAPlayerAboveFiresTwiceFallingThenWaitsBelowTheScreen()
    {
        ShrimpiteController s = null;
        ShrimpiteGunController gun = null;
        Scene(() =>
        {
            Arena(0f, floor: 4f);
            s = Enemy<ShrimpiteController>(new Vector3(8f, -7f, 0f), set: x =>
            {
                x.sprite = x.gameObject.AddComponent<SpriteRenderer>();
                x.detectWidth = 30f; x.detectHeight = 10f; x.leapSpeed = 25f; x.leapCooldown = 3f;
                GameObject g = Scenes.Object("ShrimpGun", x.transform.position);
                gun = x.gun = g.AddComponent<ShrimpiteGunController>();
                gun.shrimp = x;
                gun.rb = g.AddComponent<Rigidbody2D>();
                gun.rb.gravityScale = 0f;
                gun.impulse = g.AddComponent<Unity.Cinemachine.CinemachineImpulseSource>();
                gun.bulletPos = g.transform;
                gun.bulletType = Spawnable("ShrimpBullet");
                gun.shootCooldown = 0.2f;
                Wire(gun);
            });
        });
        // It holds idle for 100 frames before its first leap, which rises at 25 with at most 6 of
        // sideways speed.
        Engine.Step(100);
        Assert.Equal(ShrimpiteController.state.idle, s.currentState);
        Until(() => s.currentState == ShrimpiteController.state.leap, 40);
        Assert.Equal(25f, s.rb.linearVelocity.y);
        Assert.InRange(Mathf.Abs(s.rb.linearVelocity.x), 0f, 6f);
        Engine.Step(1);
        // The gravity scale becomes 6 one frame after launch, and the body is spinning one frame
        // later.
        Assert.Equal(6f, s.rb.gravityScale);
        Engine.Step(1);
        Assert.True(s.rb.angularVelocity > 0f);
        Until(() => s.currentState == ShrimpiteController.state.idle, 180);
        // Each leap fires exactly two bullets, and it settles back below y = −5.
        Assert.Equal(2, Count("ShrimpBullet"));
        Assert.True(s.transform.position.y < -5f);
        // Idle lasts at least 50 frames after landing, and the next leap has begun within the
        // following 15.
        Engine.Step(50);
        Assert.Equal(ShrimpiteController.state.idle, s.currentState);
        Engine.Step(15);
        Assert.Equal(ShrimpiteController.state.leap, s.currentState);
        // With the gun's impulse source cleared, the second leap still fires its two bullets.
        gun.impulse = null;
        Until(() => s.currentState == ShrimpiteController.state.idle, 180);
        Assert.Equal(4, Count("ShrimpBullet"));

        // Killing the shrimp removes its gun too within two frames and leaves one shrimpDead.
        s.TakeDamage(1f);
        Engine.Step(2);
        Assert.True(s == null && gun == null);
        Assert.Equal(1, Count("shrimpDead"));
    }
}
