/*
 * Drives the Mourite, Mourite spit and Sponger bosses and the pirates boss rush through scripted
 * scenes. Each test steps the engine frame by frame or with Seconds, then asserts on state,
 * velocity, spawned prefabs, achievements and scene changes. Body, SpitPrefab, Mourite and Sponger
 * build fully wired bosses with fixed tuning values, and the tests read those numbers back: a hop,
 * for example, is recognised by the velocity (±6, 8) that strafeSpeed and jumpForce give. The long
 * tests watch currentState change between two steps to record which attack a boss chose. Each test
 * builds its scene through Scene before touching the objects captured inside it.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine.Events;

/// <summary>Mourite and its spit, Sponger and the pirates boss rush.</summary>
public partial class LevelBossTests
{
    /// <summary>
    /// Adds a Rigidbody2D with the given gravity scale and rotation frozen. A caller that needs a
    /// spinning body sets freezeRotation back to false afterwards, as SpitPrefab does.
    /// </summary>
    static Rigidbody2D Body(Component c, float gravity)
    {
        Rigidbody2D rb = c.gameObject.AddComponent<Rigidbody2D>();
        rb.gravityScale = gravity;
        rb.freezeRotation = true;
        return rb;
    }

    /// <summary>
    /// Registers the spitBall prefab with its hitbox disabled; the landing test expects it enabled
    /// only once the ball has stuck. launchAngle 45 and gravityScale 2 set the arc that the spit
    /// tests check.
    /// </summary>
    static GameObject SpitPrefab() => Engine.Prefab("spitBall", go =>
    {
        MouriteSpitController s = go.AddComponent<MouriteSpitController>();
        s.rb = Body(s, 2f);
        s.rb.freezeRotation = false;
        s.sprite = go.AddComponent<SpriteRenderer>();
        s.landSprite = Sprite.Create(null, new Rect(0f, 0f, 50f, 50f), Vector2.zero, 100f);
        s.impulse = go.AddComponent<CinemachineImpulseSource>();
        s.land = Scenes.Sound("land", go.transform);
        s.hitbox = go.AddComponent<ConstantHitboxController>();
        s.hitbox.collider = go.AddComponent<BoxCollider2D>();
        s.hitbox.collider.size = new Vector2(0.5f, 0.5f);
        s.hitbox.contactDamage = 1;
        s.hitbox.enabled = false;
        s.launchAngle = 45f; s.gravityScale = 2f;
    });

    /// <summary>
    /// Builds an active Mourite with every sound, prefab and tuning field it reads. Its hop
    /// velocity of (±6, 8) comes from strafeSpeed and jumpForce, which the hop test compares
    /// exactly.
    /// </summary>
    static MouriteController Mourite(Vector3 pos)
    {
        MouriteController m = Boss<MouriteController>(pos);
        m.rb = Body(m, 3f);
        m.anim = m.gameObject.AddComponent<Animator>();
        m.afterImage = m.gameObject.AddComponent<AfterImageController>();
        m.afterImage.toCreateFrom = m.gameObject;
        Sounds(m, "strafe", "land", "spit", "ready", "spin", "jaw", "explosion", "death");
        m.dust = Obj("dust", m).AddComponent<ParticleSystem>();
        m.spitBall = SpitPrefab();
        Prefabs(m, "star", "explosionPar", "mouriteDead");
        m.strafeSpeed = 6f; m.jumpForce = 8f; m.landDuration = 0.2f; m.swordJumpForce = 12f; m.swordHangTime = 0.4f;
        m.swordHangMoveSpeed = 2f; m.swordFallSpeed = 20f; m.swordTrackStrength = 1f; m.lungeSpeed = 12f;
        m.lungeUpForce = 5f; m.lungeDuration = 0.3f;
        // Both casts share 0.6, so the ledge and wall Mourites in the ledge test, placed 0.4 and
        // 0.5 units from the edge, are both within reach of it.
        m.castDistance = m.wallCastDistance = 0.6f;
        m.groundMask = m.wallMask = LayerMask.GetMask("Ground");
        m.desiredDistance = 8f; m.distanceTolerance = 2f;
        return m;
    }

    /// <summary>
    /// Builds a Sponger with 30 health. rapidJumpCount 3 is the longest run of doubled-gravity hops
    /// that the walk test expects.
    /// </summary>
    static SpongerController Sponger(Vector3 pos)
    {
        SpongerController s = Boss<SpongerController>(pos, 30f);
        s.rb = Body(s, 3f);
        s.anim = s.gameObject.AddComponent<Animator>();
        Sounds(s, "walk", "jump");
        s.dustWalk = Obj("dustWalk", s).AddComponent<ParticleSystem>();
        s.dust = Obj("dust", s).AddComponent<ParticleSystem>();
        Prefabs(s, "whiteScreen");
        s.walkCooldown = 1f; s.walkSpeed = 4f;
        s.accelRate = s.decelRate = 20f;
        s.stepInterval = 0.3f; s.jumpSpeed = 12f; s.landDuration = 0.3f; s.lungeSpeed = 14f; s.lungeDuration = 0.3f;
        s.tripDuration = 0.5f; s.rapidJumpSpeedMult = 0.6f; s.rapidJumpCount = 3; s.castDistance = 0.6f;
        s.groundMask = LayerMask.GetMask("Ground");
        return s;
    }

    /// <summary>
    /// Runs 2400 steps, 40 seconds at 60 steps per second, with a 100-health player so the fight
    /// never ends. It counts each entry into strafe as a hop and logs every attack with the number
    /// of hops before it.
    /// </summary>
    [Fact]
    public void MouriteHopsThenAttacksWithoutRepeatingAndSpitsAtThePlayer()
    {
        MouriteController m = null;
        Scene(() =>
        {
            PlayerController p = Arena(Vector3.zero);
            p.healthPoints = p.maxHealthPoints = 100;
            m = Mourite(new Vector3(8f, 0f, 0f));
        });
        var attacks = new List<(MouriteController.state s, int hops)>();
        int hops = 0;
        bool hopSeen = false, hangSeen = false;
        for (int f = 0; f < 60 * 40; f++)
        {
            MouriteController.state before = m.currentState;
            Engine.Step(1);
            MouriteController.state now = m.currentState;
            // Only frames where the state changes are classified. Unchanged frames are still
            // checked for the sword hang, which shows as zero gravity while in sword.
            if (now == before) { hangSeen |= now == MouriteController.state.sword && m.rb.gravityScale == 0f; continue; }
            if (now == MouriteController.state.strafe)
            {
                hops++;
                hopSeen |= Mathf.Abs(m.rb.linearVelocity.x) == 6f && m.rb.linearVelocity.y == 8f;
            }
            else if (now >= MouriteController.state.spit && now <= MouriteController.state.lunge)
            {
                // The range test relies on spit through lunge being consecutive in the state enum,
                // so any attack state lands here and resets the hop count.
                attacks.Add((now, hops));
                hops = 0;
            }
        }
        Assert.True(hopSeen && hangSeen);
        Assert.True(attacks.Count >= 4);
        // Every attack follows a whole number of four-hop cycles and never zero hops. When exactly
        // four hops separate two attacks they must differ, so a repeat is only allowed after a
        // longer run.
        Assert.All(attacks, a => Assert.True(a.hops % 4 == 0 && a.hops > 0));
        for (int i = 1; i < attacks.Count; i++)
            if (attacks[i].hops == 4) Assert.NotEqual(attacks[i - 1].s, attacks[i].s);
        Assert.Contains(attacks, a => a.s == MouriteController.state.spit);
        // Spawned finds instances by prefab name, so these confirm that spitBall and star were
        // both instantiated during the run.
        Assert.NotEmpty(Spawned("spitBall"));
        Assert.NotEmpty(Spawned("star"));
        NoErrors();
    }

    /// <summary>
    /// After two steps each Mourite must pick a direction. Near sits 3 units from the player, less
    /// than desiredDistance 8 minus tolerance 2, and strafes away at -6. Ledge stands 0.4 from the
    /// left end of a platform spanning x 30 to 40 and turns right to +6. Wall stands 0.5 left of a
    /// block whose face is at x -19.7 and turns back to -6.
    /// </summary>
    [Fact]
    public void MouriteHopsAwayWhenTooCloseAndTurnsAtALedge()
    {
        MouriteController near = null, ledge = null, wall = null;
        Scene(() =>
        {
            Arena(Vector3.zero);
            near = Mourite(new Vector3(-3f, 0f, 0f));
            Scenes.Ground(new Vector3(35f, 10f, 0f), new Vector2(10f, 1f));
            ledge = Mourite(new Vector3(30.4f, 11f, 0f));
            Scenes.Ground(new Vector3(-19.2f, 1f, 0f), new Vector2(1f, 3f));
            wall = Mourite(new Vector3(-20.2f, 0f, 0f));
        });
        Engine.Step(2);
        Assert.Equal(MouriteController.state.strafe, near.currentState);
        Assert.Equal(-6f, near.rb.linearVelocity.x);
        Assert.Equal(6f, ledge.rb.linearVelocity.x);
        Assert.Equal(-6f, wall.rb.linearVelocity.x);
    }

    /// <summary>
    /// Kills the Mourite after five steps and checks the timed death. Within 1.2 s it is in die,
    /// defeatPirates is unlocked, and four to six explosionPar exist but no corpse. By 2.8 s the
    /// object is destroyed and exactly one mouriteDead exists.
    /// </summary>
    [Fact]
    public void MouriteDeathUnlocksDefeatPiratesExplodesAndLeavesItsCorpse()
    {
        MouriteController m = null;
        Scene(() =>
        {
            Arena(Vector3.zero);
            m = Mourite(new Vector3(8f, 0f, 0f));
        });
        Engine.Step(5);
        m.TakeDamage(20f);
        Seconds(1.2f);
        Assert.Equal(MouriteController.state.die, m.currentState);
        Assert.True(SteamHost.IsAchieved("defeatPirates"));
        Assert.InRange(Spawned("explosionPar").Count, 4, 6);
        Assert.Empty(Spawned("mouriteDead"));
        Seconds(1.6f);
        // Unity's overloaded == reports a destroyed object as null, so this checks destruction
        // rather than a cleared reference.
        Assert.True(m == null);
        Assert.Single(Spawned("mouriteDead"));
        // One still alive when the level unloads leaves no corpse.
        Mourite(new Vector3(8f, 0f, 0f));
        // Registers a one-object Next scene so LoadScene has a target. GameObject.Find then looks
        // for the clone name that a corpse instance would carry.
        Engine.RegisterScene("Next", () => Obj("NextLevel"));
        UnityEngine.SceneManagement.SceneManager.LoadScene("Next");
        Engine.Step(2);
        Assert.Null(GameObject.Find("mouriteDead(Clone)"));
        NoErrors();
    }

    /// <summary>
    /// Fires a spit from (8, 2) at a player at the origin. It steps for up to three seconds until
    /// the sprite swaps to landSprite, the sign that the ball has stuck.
    /// </summary>
    [Fact]
    public void MouriteSpitArcsOntoThePlayerThenSticksHurtsAndFades()
    {
        PlayerController player = null;
        Scene(() => player = Arena(Vector3.zero));
        Engine.Step(2);
        MouriteSpitController spit = Object.Instantiate(SpitPrefab(), new Vector3(8f, 2f, 0f), Quaternion.identity).GetComponent<MouriteSpitController>();
        for (int f = 0; f < 180 && spit.sprite.sprite != spit.landSprite; f++) Engine.Step(1);
        Assert.Equal(Vector2.zero, spit.rb.linearVelocity);
        Assert.Equal(0f, spit.rb.gravityScale);
        Assert.Same(spit.landSprite, spit.sprite.sprite);
        Assert.True(spit.hitbox.enabled);
        // Landing between x -1 and 1 means the arc reached the player, and the contact left the
        // player at 3 health points.
        Assert.InRange(spit.transform.position.x, -1f, 1f);
        Assert.Equal(3, player.healthPoints);
        // The hitbox must still be live 3.9 s after landing and off by 4.2 s, with the sprite
        // already fading.
        Seconds(3.9f);
        Assert.True(spit.hitbox.enabled);
        Seconds(0.3f);
        Assert.False(spit.hitbox.enabled);
        Assert.True(spit.sprite.color.a < 1f);
        // Pushing the faded ball downward checks that moving it again does not re-enable the
        // hitbox. The ball must then be destroyed within another 0.6 s.
        spit.rb.linearVelocity = Vector2.down * 10f;
        Engine.Step(12);
        Assert.False(spit.hitbox.enabled);
        Seconds(0.6f);
        Assert.True(spit == null);
        NoErrors();
    }

    /// <summary>
    /// The player waits at (1, 10), almost straight above the spawn point. The spit must log the
    /// unreachable-target warning and keep a horizontal velocity of 0.
    /// </summary>
    [Fact]
    public void MouriteSpitWarnsAndKeepsItsVelocityWhenThePlayerIsOutOfReach()
    {
        Scene(() => Arena(new Vector3(1f, 10f, 0f)));
        Engine.Step(1);
        GameObject spit = Object.Instantiate(SpitPrefab(), Vector3.zero, Quaternion.identity);
        Engine.Step(1);
        Assert.Equal(0f, spit.GetComponent<Rigidbody2D>().linearVelocity.x);
        Assert.Contains(Engine.Logs, l => l.StartsWith("Warning: MouriteSpitController: Target unreachable"));
    }

    /// <summary>
    /// First confirms the walk toward a player 20 units to the left, with a 0.5 impulse from the
    /// steps. It then watches 40 s of state changes and records which attack followed each walk.
    /// </summary>
    [Fact]
    public void SpongerWalksToThePlayerAndPicksJumpLungeOrRapidJumpWithoutRepeating()
    {
        SpongerController s = null;
        PlayerController player = null;
        Scene(() =>
        {
            player = Arena(new Vector3(-10f, 0f, 0f));
            s = Sponger(new Vector3(10f, 0f, 0f));
        });
        Engine.Step(1);
        Assert.Equal(SpongerController.state.walk, s.currentState);
        Seconds(0.5f);
        Assert.True(s.rb.linearVelocity.x < -1f);
        Assert.Equal(0.5f, s.impulse.lastImpulseForce);
        var picks = new List<SpongerController.state>();
        float gravity = s.rb.gravityScale, targetX = 0f;
        bool landedOnTarget = false, tripSeen = false, doubledSeen = false;
        int hopRun = 0, hops = 0;
        for (int f = 0; f < 60 * 40; f++)
        {
            SpongerController.state before = s.currentState;
            Engine.Step(1);
            SpongerController.state now = s.currentState;
            // gravity holds the base scale of 3, so a scale of 6 marks the doubled gravity of the
            // rapid jump.
            doubledSeen |= s.rb.gravityScale == 2 * gravity;
            tripSeen |= now == SpongerController.state.trip && Mathf.Abs(s.rb.linearVelocity.x) < 7f;
            if (now == before) continue;
            // hopRun counts consecutive doubled-gravity jump entries and resets on walk. hops
            // keeps the longest run, which must equal rapidJumpCount 3.
            if (now == SpongerController.state.jump && s.rb.gravityScale == 2 * gravity) hops = Mathf.Max(hops, ++hopRun);
            if (now == SpongerController.state.walk) hopRun = 0;
            if (before == SpongerController.state.walk)
            {
                // The lunge starts crouched (land); the rapid jump hops with doubled gravity.
                picks.Add(now == SpongerController.state.land ? SpongerController.state.lunge : s.rb.gravityScale != gravity ? SpongerController.state.rapidJump : now);
                // The player's x at the moment of choosing is the target a plain jump must land
                // on, within 0.5 units, when the jump ends.
                targetX = player.transform.position.x;
            }
            if (before == SpongerController.state.jump && picks[picks.Count - 1] == SpongerController.state.jump)
                landedOnTarget |= Mathf.Abs(s.transform.position.x - targetX) < 0.5f;
            if (now == SpongerController.state.walk) Assert.Equal(gravity, s.rb.gravityScale);
            // Each time walking resumes, the player is moved 8 units away on alternating sides, so
            // every attack has a fresh target in both directions.
            if (now == SpongerController.state.walk) player.transform.position = new Vector3(s.transform.position.x + (picks.Count % 2 == 0 ? 8f : -8f), 0f, 0f);
        }
        Assert.True(picks.Count >= 6);
        Assert.Contains(SpongerController.state.jump, picks);
        Assert.Contains(SpongerController.state.lunge, picks);
        Assert.Contains(SpongerController.state.rapidJump, picks);
        // No attack may follow itself.
        for (int i = 1; i < picks.Count; i++) Assert.NotEqual(picks[i - 1], picks[i]);
        Assert.True(landedOnTarget && tripSeen && doubledSeen);
        Assert.Equal(3, hops);
        NoErrors();
    }

    /// <summary>
    /// 50 damage exceeds the Sponger's 30 health. One step later the body must be flung at (15,
    /// 20), moved to the Dead layer with its collider off and a whiteScreen spawned, and the object
    /// must be gone within 2.3 s.
    /// </summary>
    [Fact]
    public void SpongerDeathFlingsItsBodyOnTheDeadLayerThenRemovesIt()
    {
        SpongerController s = null;
        Scene(() =>
        {
            Arena(new Vector3(-10f, 0f, 0f));
            s = Sponger(new Vector3(10f, 0f, 0f));
        });
        Engine.Step(5);
        s.TakeDamage(50f);
        Engine.Step(1);
        Assert.Equal(SpongerController.state.die, s.currentState);
        Assert.Equal(new Vector2(15f, 20f), s.rb.linearVelocity);
        Assert.Equal(LayerMask.NameToLayer("Dead"), s.gameObject.layer);
        Assert.False(s.collider.enabled);
        Assert.Single(Spawned("whiteScreen"));
        Seconds(2.3f);
        Assert.True(s == null);
        NoErrors();
    }

    /// <summary>
    /// Plays the whole rush with a 100-health player. All three bosses start hidden and Sponger
    /// appears between 2.4 and 2.6 s. Each later boss appears after the previous one dies, and
    /// Mourite's death runs the outro.
    /// </summary>
    [Fact]
    public void PiratesRushBringsEachBossAfterTheLastDiesThenRunsTheOutro()
    {
        PiratesController p = null;
        var events = new List<string>();
        Scene(() =>
        {
            PlayerController pl = Arena(new Vector3(-10f, 0f, 0f));
            pl.healthPoints = pl.maxHealthPoints = 100;
            p = Outro<PiratesController>();
            // Wires a listener onto each named UnityEvent field by reflection, so these names must
            // match PiratesController's public fields exactly. events then records the order of
            // the rush.
            foreach (string e in new[] { "spongerSpawned", "spongerDied", "buckiterSpawned", "buckiterDied", "mouriteSpawned", "mouriteDied" })
            {
                var ev = new UnityEvent();
                ev.AddListener(() => events.Add(e));
                typeof(PiratesController).GetField(e).SetValue(p, ev);
            }
            p.sponger = Sponger(new Vector3(10f, 0f, 0f)).gameObject;
            p.buckiter = Buckiter(new Vector3(10f, 5f, 0f)).gameObject;
            p.mourite = Mourite(new Vector3(10f, 0f, 0f)).gameObject;
        });
        // Copies the references first, because p.sponger reads as null once the Sponger is
        // destroyed.
        GameObject sponger = p.sponger, buckiter = p.buckiter, mourite = p.mourite;
        AudioSource music = Music;
        Seconds(2.4f);
        Assert.False(sponger.activeSelf || buckiter.activeSelf || mourite.activeSelf);
        Seconds(0.2f);
        Assert.True(sponger.activeSelf);
        sponger.GetComponent<BossController>().TakeDamage(100f);
        Seconds(3f);
        Assert.True(p.sponger == null && buckiter.activeSelf);
        buckiter.GetComponent<BossController>().TakeDamage(100f);
        Seconds(0.9f);
        Assert.True(mourite.activeSelf);
        Assert.Equal(new[] { "spongerSpawned", "spongerDied", "buckiterSpawned", "buckiterDied", "mouriteSpawned" }, events);
        // Starting the timer at 287 s earns dockSpeedrun here, while the speedrun test shows that
        // a start at 300 s does not.
        Object.FindFirstObjectByType<TallyController>().ResumeTimer();
        TallyController.timeValue = 287f;
        mourite.GetComponent<BossController>().TakeDamage(100f);
        Seconds(2.8f);
        Assert.Equal("mouriteDied", events[events.Count - 1]);
        Assert.False(TallyController.timerRunning);
        Assert.True(SteamHost.IsAchieved("dockSpeedrun"));
        // Captures the time once the timer has stopped, so the scene change can be checked to
        // leave it unchanged.
        int time = TallyController.timeSeconds;
        Seconds(2.9f);
        Assert.False(p.outroTransition.activeSelf);
        // About 2.9 s after the death the music is ducked to between 0.01 and 0.1 while the outro
        // transition is still hidden. The transition appears within 0.2 s more.
        Assert.InRange(music.volume, 0.01f, 0.1f);
        Seconds(0.2f);
        Assert.True(p.outroTransition.activeSelf);
        Seconds(1.6f);
        Assert.True(p.clear.sound.isPlaying);
        Seconds(1.2f);
        Assert.Equal(SceneTransitionController.state.fadein, p.transition.currentState);
        Seconds(0.6f);
        Assert.Equal("Next", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(time, TallyController.timeSeconds);
        // mouriteDied must fire exactly once, not again during the outro or the scene load.
        Assert.Single(events, "mouriteDied");
        NoErrors();
    }
}
