/*
 * Checks how each flying enemy chases, reacts to hits, plays its sounds and dies, using the shared
 * Arena and Enemy helpers from EnemyTests. Each test builds a small scene, steps the engine frame
 * by frame and samples velocities, angles or positions inside loops to catch peaks that a single
 * frame would miss. A named Scene call starts a fresh scene within the same test, as in the eye
 * pair and the red devil case without a player. Death is checked through the named death effect
 * count and through the enemy and its parent being destroyed after about 130 frames.
 */
using static EnemyTests;
using Object = UnityEngine.Object;

/// <summary>The enemies that fly after the player.</summary>
public class EnemyFlyingTests : TestBase
{
    /// <summary>
    /// Each eye gets its own EyeRoot parent, so the test can check that the whole root is removed
    /// after death.
    /// </summary>
    static EyeController Eye(Vector3 pos) => Enemy<EyeController>(pos, hp: 3f, parent: Scenes.Object("EyeRoot", Vector3.zero).transform,
        set: e => { e.chaseRadius = 6f; e.chaseSpeed = 4f; });

    [Fact]
    public void EyeChasesForGoodOnceNearHitOrInAWaveCappedAtItsSpeedAndFreezesWithoutAPlayer()
    {
        PlayerController player = null;
        EyeController near = null, far = null, hit = null, wave = null;
        Scene(() =>
        {
            player = Arena(0f);
            near = Eye(new Vector3(4f, 2f, 0f)); far = Eye(new Vector3(40f, 2f, 0f));
            hit = Eye(new Vector3(-40f, 2f, 0f)); wave = Eye(new Vector3(0f, 40f, 0f));
        });
        Engine.Step(2);
        // This eye starts 40 units away, outside its 6-unit chase radius, so only the hit can make
        // it chase.
        hit.TakeDamage(1f);
        wave.waveHitCooldown = true;
        float top = 0f;
        // Records the highest speed over 90 frames, because the eye accelerates and its speed at
        // any single frame varies.
        for (int i = 0; i < 90; i++) { Engine.Step(1); top = Mathf.Max(top, near.rb.linearVelocity.magnitude); }
        Assert.Equal(EyeController.state.chase, near.currentState);
        Assert.InRange(top, 2.9f, 5.01f);
        // The near eye started at x 4 and must have moved toward the player at x 0.
        Assert.True(near.transform.position.x < 3f);
        Assert.Equal(EyeController.state.idle, far.currentState);
        // Nothing woke the far eye, so it has not moved at all.
        Assert.Equal(new Vector3(40f, 2f, 0f), far.transform.position);
        Assert.Equal(EyeController.state.chase, hit.currentState);
        Assert.Equal(EyeController.state.chase, wave.currentState);

        // Moving the eye 30 units away does not end the chase: once started, it lasts.
        near.transform.position = new Vector3(30f, 2f, 0f);
        Engine.Step(30);
        Assert.Equal(EyeController.state.chase, near.currentState);
        Object.Destroy(player.gameObject);
        Engine.Step(2);
        // With the player destroyed, the eye locks its body in place instead of chasing a missing
        // target.
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, near.rb.constraints);

        near.TakeDamage(3f);
        Engine.Step(1);
        // The death knockback is 15 units horizontally, in either direction, and 10 upward.
        Assert.Equal(new Vector2(15f, 10f), new Vector2(Mathf.Abs(near.rb.linearVelocity.x), near.rb.linearVelocity.y));
        Assert.Equal(1, Count("eyeDead"));
        Transform root = near.transform.parent;
        Engine.Step(130);
        Assert.True(root == null);

        // Two eyes stacked closely: separation drives the upper one up and the lower one down.
        Scene(() => { Arena(0f); near = Eye(new Vector3(5f, 2f, 0f)); far = Eye(new Vector3(5f, 3.2f, 0f)); }, "Pair");
        float spread = 0f;
        // Tracks how fast the upper eye moves up relative to the lower one. A gap above 1.5 shows
        // that the two are pushed apart.
        for (int i = 0; i < 30; i++) { Engine.Step(1); spread = Mathf.Max(spread, far.rb.linearVelocity.y - near.rb.linearVelocity.y); }
        Assert.True(spread > 1.5f);
    }

    [Fact]
    public void FlowerChasesTiltingAboveThePlayerPausesItsFlutterAndFlashesItsPupil()
    {
        PlayerController player = null;
        FlowerController f = null;
        SpriteRenderer pupil = null;
        Scene(() =>
        {
            player = Arena(0f);
            // The flower is told to stay at least 2 units above the player; the test allows 1.5 of
            // margin.
            f = Enemy<FlowerController>(new Vector3(5f, 0f, 0f), hp: 3f, set: x => { x.chaseRadius = 6f; x.chaseSpeed = 4f; x.minHeightAbovePlayer = 2f; });
            pupil = Scenes.Object("Pupil", f.transform.position, f.transform).AddComponent<SpriteRenderer>();
        });
        float tilt = 0f;
        // DeltaAngle maps the z angle into −180 to 180, so a small tilt is not read as nearly 360.
        for (int i = 0; i < 120; i++) { Engine.Step(1); tilt = Mathf.Max(tilt, Mathf.DeltaAngle(0f, f.transform.eulerAngles.z)); }
        Assert.Equal(FlowerController.state.chase, f.currentState);
        Assert.InRange(tilt, 1f, 15f);
        Assert.True(f.transform.position.y > player.transform.position.y + 1.5f);
        Assert.True(f.flutter.sound.enabled);

        InputHost.Press("<Keyboard>/escape");
        Engine.Step(2);
        Assert.True(f.flutter.sound.mute);
        // The key is released between the two presses so that the second press counts as a new
        // press and unmutes.
        InputHost.Release("<Keyboard>/escape");
        Engine.Step(1);
        InputHost.Press("<Keyboard>/escape");
        Engine.Step(2);
        Assert.False(f.flutter.sound.mute);

        f.TakeDamage(1f);
        Engine.Step(1);
        // The first hit flashes the pupil with the flower's flashMaterial.
        Assert.Same(f.flashMaterial, pupil.sharedMaterial);
        // The remaining 2 of its 3 health kill it, and the pupil is destroyed with it.
        f.TakeDamage(2f);
        Engine.Step(2);
        Assert.True(pupil == null);
        Assert.Equal(1, Count("flowerDead"));
        Engine.Step(130);
        Assert.True(f == null);
    }

    static PointerController Pointer(Vector3 pos, out PointerCursorController cursor)
    {
        // Speed 1.5 and 10 health let it survive the eight zero-damage hits below.
        PointerController p = Enemy<PointerController>(pos, hp: 10f, parent: Scenes.Object("PointerRoot", Vector3.zero).transform,
            set: x => { x.chaseRadius = 6f; x.chaseSpeed = 1.5f; });
        // The cursor is a sibling under the same root, not a child, and needs its own Rigidbody2D
        // to move.
        GameObject c = Scenes.Object("Cursor", pos, p.transform.parent);
        cursor = c.AddComponent<PointerCursorController>();
        cursor.pointer = p;
        c.AddComponent<Rigidbody2D>();
        return p;
    }

    [Fact]
    public void PointerChasesTiltedWithItsCursorSprungAheadPlaysOneHitSoundAndDiesKnockedOrDropped()
    {
        PlayerController player = null;
        PointerController p = null, knifed = null;
        PointerCursorController cursor = null, c2 = null;
        Scene(() => { player = Arena(0f); p = Pointer(new Vector3(5f, 3f, 0f), out cursor); knifed = Pointer(new Vector3(-5f, 3f, 0f), out c2); });
        Engine.Step(60);
        Assert.Equal(PointerController.state.chase, p.currentState);
        // The pointer sits to the right of the player and is expected to face it through its y
        // rotation.
        Assert.True(p.transform.eulerAngles.y > 180f);
        // The point 4 units from the pointer toward the player, where the cursor is expected to
        // settle.
        Vector2 rest = (Vector2)p.transform.position + (Vector2)(player.transform.position - p.transform.position).normalized * 4f;
        Assert.True(Vector2.Distance(cursor.rb.position, rest) < 1.5f);
        // Sets a speed of 7.5, five times chaseSpeed; after two frames it must be under 2.25.
        p.rb.linearVelocity = new Vector2(5f * p.chaseSpeed, 0f);
        Engine.Step(2);
        Assert.True(p.rb.linearVelocity.magnitude < 1.5f * p.chaseSpeed);

        int one = 0;
        for (int i = 0; i < 8; i++)
        {
            // Both sounds are stopped first, so isPlaying reflects only this hit. Each hit plays
            // exactly one of the two, and across eight hits both must occur.
            p.hit.sound.Stop(); p.hit2.sound.Stop();
            p.TakeDamage(0f);
            Assert.NotEqual(p.hit.sound.isPlaying, p.hit2.sound.isPlaying);
            one += p.hit.sound.isPlaying ? 1 : 0;
        }
        Assert.InRange(one, 1, 7);
        Engine.Step(1);
        Assert.True(p.anim.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.pointerHit"));
        Engine.Step(15);
        Assert.True(p.anim.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.pointer"));

        // A knife-throw death is expected to skip the horizontal knockback and play die2, unlike
        // the normal death's 15-unit push.
        knifed.knifeThrowDeathCheck = true;
        p.TakeDamage(10f);
        knifed.TakeDamage(10f);
        Engine.Step(10);
        Assert.Equal(15f, Mathf.Abs(p.rb.linearVelocity.x));
        Assert.Equal(0f, knifed.rb.linearVelocity.x);
        Assert.True(knifed.anim.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.die2"));
        // Both cursors are destroyed along with their pointers.
        Assert.True(cursor == null && c2 == null);
        Transform root = p.transform.parent;
        Engine.Step(130);
        Assert.True(root == null);
    }

    [Fact]
    public void PumpwingChasesThenWindsUpAndSpinChargesFasterBeforeEasingBack()
    {
        PumpwingController p = null;
        // 99 health lets the player survive contact during repeated spin charges.
        Scene(() => { PlayerController pl = Arena(0f); pl.maxHealthPoints = pl.healthPoints = 99; p = Enemy<PumpwingController>(new Vector3(5f, 3f, 0f), set: x => { x.chaseRadius = 7f; x.chaseSpeed = 4f; }); });
        Engine.Step(10);
        Assert.Equal(PumpwingController.state.chase, p.currentState);
        Until(() => p.currentState == PumpwingController.state.spin, 150);
        float top = 0f, anim = 0f;
        for (int i = 0; i < 140; i++) { Engine.Step(1); top = Mathf.Max(top, p.rb.linearVelocity.magnitude); anim = Mathf.Max(anim, p.anim.speed); }
        // During the spin, the peak speed must fall between 1.3 and 2 times chaseSpeed, that is
        // 5.2 to 8.
        Assert.InRange(top, p.chaseSpeed * 1.3f, p.chaseSpeed * 2f + 0.01f);
        Assert.True(anim > 1.2f);
        Assert.True(p.whoosh.sound.volume > 0f);
        Until(() => p.currentState == PumpwingController.state.chase, 60);
        // Back in chase, the animation speed is reset to normal.
        Assert.Equal(1f, p.anim.speed);
        p.flutter.sound.Play();
        InputHost.Press("<Keyboard>/escape");
        Engine.Step(2);
        Assert.False(p.flutter.sound.isPlaying);

        // A single point of damage is expected to kill it at once.
        p.TakeDamage(1f);
        Engine.Step(1);
        Assert.True(p == null);
        Assert.Equal(1, Count("pumpwingDead"));
    }

    [Fact]
    public void ReaperFloatsAfterThePlayerDashingInBurstsTurningSmoothlyAndFallsApartDead()
    {
        ReaperController r = null;
        PlayerController player = null;
        // Gravity is given as 1, but the reaper is expected to float with a gravity scale of 0
        // while alive.
        Scene(() => { player = Arena(0f); r = Enemy<ReaperController>(new Vector3(5f, 3f, 0f), gravity: 1f, set: x => { x.chaseRadius = 7f; x.chaseSpeed = 3f; }); });
        bool dashed = false, turning = false;
        float toward = 0f;
        for (int i = 0; i < 180; i++)
        {
            Engine.Step(1);
            // A dash is counted only when the reaper is attacking and its damping equals
            // attackDrag.
            dashed |= r.currentState == ReaperController.state.attack && r.rb.linearDamping == r.attackDrag;
            // A turn shows as the x scale shrinking below 0.9 in size while the sprite flips.
            turning |= Mathf.Abs(r.transform.localScale.x) < 0.9f;
            if (r.currentState == ReaperController.state.attack)
                toward = Mathf.Max(toward, Vector2.Dot(r.rb.linearVelocity, ((Vector2)(player.transform.position - r.transform.position)).normalized));
        }
        Assert.True(dashed && turning);
        Assert.True(toward > 1.5f * r.chaseSpeed);
        Assert.Equal(0f, r.rb.gravityScale);
        Until(() => r.currentState == ReaperController.state.chase, 120);
        // Damping goes back to 0 once the dash ends.
        Assert.Equal(0f, r.rb.linearDamping);

        r.TakeDamage(1f);
        Engine.Step(1);
        Assert.False(r.collider.enabled);
        // On death the collider is disabled and gravity rises to 4.5, so the body falls.
        Assert.Equal(4.5f, r.rb.gravityScale);
        Rigidbody2D weapon = GameObject.Find("TemporaryObjects").transform.Find("reaperDead(Clone)").GetComponent<Rigidbody2D>();
        Assert.Equal(2000f, weapon.angularVelocity);
        // The dropped weapon spins at 2000 and moves horizontally opposite to the body.
        Assert.Equal(-r.rb.linearVelocity.x, weapon.linearVelocity.x);
        Engine.Step(130);
        Assert.True(r == null && weapon == null);
    }

    static ShreaperController Shreaper(out LightsOutController lights)
    {
        GameObject l = Scenes.Object("LightsOut", Vector3.zero);
        LightsOutController lo = lights = l.AddComponent<LightsOutController>();
        lo.sprite = l.AddComponent<SpriteRenderer>();
        lo.sprite.sortingLayerName = "Overlay";
        lo.lightout = Scenes.Sound("LightOut", l.transform);
        return Enemy<ShreaperController>(new Vector3(6f, 2f, 0f), hp: 3f, set: s =>
        {
            // The Shreaper is placed to keep 3 units from the player and to use the given
            // lights-out controller.
            s.lightsOut = lo; s.hoverHeight = 0.5f; s.hoverSpeed = 2f; s.followSpeed = 5f; s.preferredDistance = 3f;
        });
    }

    [Fact]
    public void ShreaperHoversBesideThePlayerStrikesAfterRedFlashesInTheDarkAndReturnsAfterDeath()
    {
        PlayerController player = null;
        ShreaperController s = null;
        LightsOutController lights = null;
        Scene(() => { player = Arena(0f); s = Shreaper(out lights); });
        Engine.Step(120);
        // The lights-out overlay follows the player.
        Assert.Equal(player.transform.position, lights.transform.position);
        Assert.Equal(3f, s.transform.position.x - player.transform.position.x, 0.1f);
        Assert.True(s.sprite.enabled);

        // In darkness the Shreaper flashes red on the Overlay layer after 20 frames and strikes
        // about 30 frames later, taking the player from 4 to 3.
        lights.lightsOut = true;
        Engine.Step(1);
        Assert.True(lights.lightout.sound.isPlaying);
        Engine.Step(20);
        Assert.Equal(Color.red, s.sprite.color);
        Assert.Equal("Overlay", s.sprite.sortingLayerName);
        Assert.Equal(4, player.healthPoints);
        Engine.Step(30);
        Assert.Equal(3, player.healthPoints);
        Assert.Equal(Color.white, s.sprite.color);
        // Invulnerability is cleared, yet 50 more dark frames bring no second strike: one strike
        // per darkness.
        player.iFrameTimeCount = 0f;
        Engine.Step(50);
        Assert.Equal(3, player.healthPoints);
        lights.lightsOut = false;
        Engine.Step(60);
        // A darkness of 25 frames ends before the strike lands, so the health stays at 3.
        lights.lightsOut = true;
        Engine.Step(25);
        lights.lightsOut = false;
        Engine.Step(60);
        Assert.Equal(3, player.healthPoints);

        s.TakeDamage(3f);
        lights.lightsOut = true;
        // Killed in darkness, it hides and waits in respawning for as long as the lights stay out.
        Engine.Step(40);
        Assert.Equal(ShreaperController.state.respawning, s.currentState);
        Assert.False(s.sprite.enabled);
        Engine.Step(200);
        Assert.Equal(ShreaperController.state.respawning, s.currentState);
        lights.lightsOut = false;
        Engine.Step(2);
        // Once the lights return, it comes back at full health on the Enemy layer, 3 units right
        // of the player.
        Assert.Equal(ShreaperController.state.normal, s.currentState);
        Assert.Equal(3f, s.healthPoints);
        Assert.Equal(LayerMask.NameToLayer("Enemy"), s.gameObject.layer);
        Assert.Equal(player.transform.position.x + 3f, s.transform.position.x, 0.1f);
        Engine.Step(100);
        Assert.True(s.sprite.enabled);
        s.followLeft = true;
        Engine.Step(180);
        // With followLeft set, it moves to 3 units left of the player.
        Assert.Equal(player.transform.position.x - 3f, s.transform.position.x, 0.1f);
    }

    static RedDevilController Devil()
    {
        GameObject go = Scenes.Object("RedDevil", Vector3.zero);
        RedDevilController d = go.AddComponent<RedDevilController>();
        // Speed 6 is what the speed bounds below are checked against; separationRadius 2 keeps the
        // two devils apart.
        d.moveSpeed = 6f; d.separationRadius = 2f; d.separationStrength = 2f;
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        // The hazard child serves as the hitbox that hurts the player.
        Hazard(Vector3.zero).transform.SetParent(go.transform, false);
        return d;
    }

    [Fact]
    public void RedDevilsStartLeftOfThePlayerHomeInApartAndHurtThroughTheirHitbox()
    {
        PlayerController player = null;
        RedDevilController a = null, b = null;
        Scene(() => { player = Arena(0f); a = Devil(); b = Devil(); });
        Engine.Step(1);
        // Devils start 20 units left of the player and 5 units up.
        Assert.True(Vector3.Distance(new Vector3(-20f, 5f, 0f), a.transform.position) < 0.2f);
        // Offsets b so the separation between the two devils has a direction.
        b.transform.position += Vector3.up * 0.5f;
        Vector3 last = a.transform.position;
        float lo = 99f, hi = 0f;
        for (int i = 0; i < 120; i++)
        {
            Engine.Step(1);
            // The frame's displacement is multiplied by 60 to compare with moveSpeed. Bounds of
            // 5.39 to 6.61 keep it within about 10% of 6.
            float v = Vector3.Distance(last, a.transform.position) * 60f;
            (lo, hi, last) = (Mathf.Min(lo, v), Mathf.Max(hi, v), a.transform.position);
        }
        Assert.True(lo > 5.39f && hi < 6.61f);
        Assert.True(a.transform.position.x > -10f);
        Assert.True(Vector3.Distance(a.transform.position, b.transform.position) > 1f);
        // The devil must reach the player and hurt it through its hazard.
        Until(() => player.healthPoints < 4, 120);

        a.gameObject.SetActive(false);
        // Disabling a devil puts it back 20 units left of the player and 5 up.
        Assert.Equal(new Vector3(player.transform.position.x - 20f, 5f, 0f), a.transform.position);

        // A devil in a scene without a player must run without errors.
        Scene(() => Devil(), "NoPlayer");
        Engine.Step(2);
        NoErrors();
    }
}
