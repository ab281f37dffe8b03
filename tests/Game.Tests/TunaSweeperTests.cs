/*
 * Tests Tuna, the handoff to the sweeper, and the sweeper boss, all built in code. Tuna gets a
 * sprite child, after images and two guns. Popup and HandCrush are attack prefabs. Sweeper gets a
 * face, a rifle, bomb and explosion prefabs, and every UnityEvent field replaced by one that logs
 * its own name. Tests either sample every frame, using HashSet.Add so each spawned object is
 * handled once, or jump ahead and check what happened inside a time window. Tests that check the
 * order of face events pass a list to Sweeper.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using SweeperState = SweeperController.state;
using TunaState = TunaController.state;
using ActorState = SweeperCutsceneController.state;

/// <summary>Tuna, its cutscene and the handoff; the sweeper boss, its hands, popups and cutscene actor.</summary>
public partial class LateBossTests
{
    // The Tuna prefab: body, sprite child with its animator and dust, after images and the two guns it wields.
    static TunaController Tuna(Vector3 pos)
    {
        // Ten health, so TakeDamage(10) kills Tuna. Ground and walls both use the Ground layer, so
        // blocks built with Scenes.Ground act as floor and wall at once.
        TunaController t = Boss<TunaController>(pos, 10f);
        GameObject art = Obj("TunaSprites", t);
        (t.rb, t.sprites, t.afterImages) = (t.gameObject.AddComponent<Rigidbody2D>(), art.AddComponent<TunaSprites>(), art.AddComponent<AfterImageController>());
        (t.sprites.tuna, t.sprites.anim, t.sprites.sprite, t.afterImages.toCreateFrom) = (t, art.AddComponent<Animator>(), art.AddComponent<SpriteRenderer>(), art);
        (t.sprites.dust, t.sprites.dustwalk) = (Obj("Dust", art.transform).AddComponent<ParticleSystem>(), Obj("DustWalk", art.transform).AddComponent<ParticleSystem>());
        (t.jump, t.land, t.hurt, t.walk, t.turn, t.djump, t.explosion, t.taunt) = (Sfx(t), Sfx(t), Sfx(t), Sfx(t), Sfx(t), Sfx(t), Sfx(t), Sfx(t));
        (t.whiteScreen, t.explosionPar, t.landPar, t.doubleJumpPar) = (Fx("whiteScreen"), Fx("explosionPar"), Fx("landPar"), Fx("doubleJumpPar"));
        (t.walkSpeed, t.jumpSpeed, t.accelRate, t.baseGravity, t.rb.gravityScale, t.gravityAdd, t.termVel) = (8f, 18f, 10f, 4f, 4f, 10f, 30f);
        (t.rb.freezeRotation, t.coyoteTime, t.castDistance, t.groundLayer, t.wallLayer) = (true, 0.1f, 0.2f, LayerMask.GetMask("Ground"), LayerMask.GetMask("Ground"));
        // Two separate gun instances, each flagged tunaWield. The chase test expects exactly one
        // to be active on every frame.
        t.guns = new[] { Object.Instantiate(Scenes.Gun()), Object.Instantiate(Scenes.Gun()) }.Select(g => g.GetComponent<GunController>()).ToArray();
        foreach (GunController gun in t.guns) gun.tunaWield = true;
        return t;
    }

    /// <summary>
    /// Animator state names are matched with the Base Layer prefix, so callers pass only the state
    /// name.
    /// </summary>
    static bool Playing(Animator anim, string state) => anim.GetCurrentAnimatorStateInfo(0).IsName("Base Layer." + state);

    [Fact]
    public void TunaChasesJumpsAndFiresCyclingGunsThenTauntsOnceAlone()
    {
        PlayerController player = null;
        TunaController tuna = null;
        // Tuna starts 15 units right of the player.
        Scene(() => (player, tuna) = (Arena(0f), Tuna(V(15f, 0f))));
        var states = new HashSet<TunaState>();
        var guns = new HashSet<int>();
        float closest = 99f;
        // Eight seconds of frames. Exactly one gun is active each frame, both guns get used,
        // walking always plays tunaWalk, and Tuna gets within preferredDistance + 2 of the player.
        for (int i = 0; i < 60 * 8; i++)
        {
            Engine.Step(1);
            states.Add(tuna.currentState);
            guns.Add(tuna.currentGunIndex);
            Assert.Single(tuna.guns, g => g.gameObject.activeSelf);
            closest = Mathf.Min(closest, Vector2.Distance(tuna.transform.position, player.transform.position));
            if (tuna.currentState == TunaState.walk) Assert.True(Playing(tuna.sprites.anim, "tunaWalk"));
        }
        Assert.True(closest < tuna.preferredDistance + 2f && guns.Count == 2);
        Assert.Subset(states, new HashSet<TunaState> { TunaState.walk, TunaState.jump, TunaState.fall });
        Assert.NotEmpty(Spawned("Bullet"));
        // With the player gone, Tuna stops, taunts and idles within 2 s.
        Object.Destroy(player.gameObject);
        Seconds(2f);
        Assert.True(tuna.moveX == 0f && tuna.taunt.sound.isPlaying && Playing(tuna.sprites.anim, "tunaIdle"));
        NoErrors();
    }

    [Fact]
    public void TunaCrossesOverAPlayerStandingHigherUp()
    {
        PlayerController player = null;
        TunaController tuna = null;
        // A 2 x 1 block centred at (3, 2.5) has its top at y 3. The player stands at (3, 3.5) on
        // top of it, above Tuna at the origin.
        Scene(() => (player, _, tuna) = (Arena(3f), Scenes.Ground(V(3f, 2.5f), new Vector2(2f, 1f)), Tuna(Vector3.zero)));
        player.transform.position = V(3f, 3.5f);
        float toPlayer = 0f;
        // The assignment inside the condition records the player's horizontal offset on the frame
        // crossing-over starts, skipping frames where the offset is exactly 0. One step later,
        // moveX must point the same way.
        StepUntil(() => tuna.isCrossingOver && (toPlayer = player.transform.position.x - tuna.transform.position.x) != 0f, 20f);
        Engine.Step(1);
        Assert.Equal(Mathf.Sign(toPlayer), Mathf.Sign(tuna.moveX));
    }

    [Fact]
    public void TunaEscapesAPitOnlyADoubleJumpClears()
    {
        TunaController tuna = null;
        // Two 1 x 6 pillars centred at x ±1.4 leave a gap from -0.9 to 0.9, with tops at y 5.5,
        // boxing Tuna in on both sides.
        Scene(() => (_, _, _, tuna) = (Arena(12f), Scenes.Ground(V(-1.4f, 2.5f), new Vector2(1f, 6f)), Scenes.Ground(V(1.4f, 2.5f), new Vector2(1f, 6f)), Tuna(Vector3.zero)));
        Seconds(0.2f);
        Assert.True(tuna.leftWallBlocked && tuna.rightWallBlocked);
        bool doubleJumped = false;
        // |= latches once a double jump has happened. The test then needs Tuna more than 2 units
        // from the centre within 6 s, which means out over a pillar.
        StepUntil(() => (doubleJumped |= tuna.currentState == TunaState.djump) && Mathf.Abs(tuna.transform.position.x) > 2f, 6f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TunaDeathFadesMusicUnlessInAWaveFleesAndASecondAfterItsGoneTheSweeperCutsceneStarts(bool isWave)
    {
        TunaController tuna = null;
        IsTunaController watch = null;
        Scene(() =>
        {
            (_, tuna, watch) = (Arena(-20f), Tuna(Vector3.zero), Obj("IsTuna").AddComponent<IsTunaController>());
            (watch.tunaMusicTrigger, watch.sweeperCutscene, watch.newClip, watch.clipVolume) = (Obj("TunaMusic"), Obj("SweeperCutscene", null, false), new AudioClip(), 0.6f);
        });
        (tuna.isWave, Music.clip) = (isWave, new AudioClip());
        // Music has a clip so the test can see whether it gets cleared; in a wave the clip is
        // kept.
        Seconds(1f);
        // Lethal hit. After 1 s Tuna is dying, the achievement is set and the white flash has
        // spawned, but Tuna is not fleeing yet.
        tuna.TakeDamage(10f);
        Seconds(1f);
        Assert.True(tuna.currentState == TunaState.die && SteamHost.IsAchieved("defeatTuna") && !tuna.fleeCheck);
        Assert.Equal(isWave, Music.clip != null);
        Assert.Single(Spawned("whiteScreen"));
        // About 3.4 s after the hit Tuna flees: it is on the Dead layer, spinning, and thrown left
        // faster than 15 and upward. It is destroyed within 2 more seconds.
        Seconds(2.4f);
        Assert.True(tuna.fleeCheck && tuna.gameObject.layer == LayerMask.NameToLayer("Dead") && Playing(tuna.sprites.anim, "tunaSpin"));
        Assert.True(tuna.rb.linearVelocity.x < -15f && tuna.rb.linearVelocity.y > 0f);
        StepUntil(() => tuna == null, 2f);
        // Between 0.9 and 1.1 s after Tuna is gone, the watcher removes the Tuna music trigger,
        // shows the sweeper cutscene and plays newClip at volume 0.6.
        Seconds(0.9f);
        Assert.True(watch.tunaMusicTrigger != null && !watch.sweeperCutscene.activeSelf);
        Seconds(0.2f);
        Assert.True(watch.tunaMusicTrigger == null && watch.sweeperCutscene.activeSelf);
        Assert.True(Music.clip == watch.newClip && Music.volume == 0.6f && Music.isPlaying);
        NoErrors();
    }

    [Fact]
    public void TunaCutsceneLocksInputAndTunaJumpLaunchesIt()
    {
        PlayerController player = null;
        TunaCutsceneController cutscene = null;
        Scene(() =>
        {
            (player, cutscene) = (Arena(0f), Obj("TunaCutscene").AddComponent<TunaCutsceneController>());
            (cutscene.rb, cutscene.gameObject.AddComponent<AfterImageController>().toCreateFrom, cutscene.lockInputDuration) = (cutscene.gameObject.AddComponent<Rigidbody2D>(), cutscene.gameObject, 2f);
            // Kinematic until TunaJump, which makes it dynamic with gravity 8 and velocity (15,
            // 20).
            cutscene.rb.bodyType = RigidbodyType2D.Kinematic;
        });
        // With lockInputDuration 2, holding d for 1.5 s leaves the player at x 0, and the after
        // images stay off.
        InputHost.Press("<Keyboard>/d");
        Seconds(1.5f);
        Assert.Equal(0f, player.transform.position.x, 1);
        Assert.False(cutscene.GetComponent<AfterImageController>().enabled);
        cutscene.TunaJump();
        Assert.True(cutscene.rb.bodyType == RigidbodyType2D.Dynamic && cutscene.rb.gravityScale == 8f && cutscene.rb.linearVelocity == new Vector2(15f, 20f));
        // By 2.5 s the lock has ended, so the held key moves the player past x 2 while the
        // cutscene Tuna flies past x 10.
        Seconds(1f);
        Assert.True(player.transform.position.x > 2f && cutscene.transform.position.x > 10f);
    }

    [Fact]
    public void SweeperActorEntersActsAndExitsFiringStateEvents()
    {
        SweeperCutsceneController actor = null;
        var events = new List<string>();
        Scene(() =>
        {
            (_, actor) = (Obj("TemporaryObjects"), Scenes.Object("Actor", V(-10f, 5f)).AddComponent<SweeperCutsceneController>());
            (actor.animator, actor.afterImage, actor.followSpeed, actor.star) = (actor.gameObject.AddComponent<Animator>(), actor.gameObject.AddComponent<AfterImageController>(), 10f, Fx("star"));
            (actor.entrancePoint, actor.exitPoint, actor.fists) = (Obj("Entrance").transform, Scenes.Object("Exit", V(10f, 0f)).transform, Obj("Fists"));
            // Only entrance, normal and exit get event entries, so the stars and enraged states
            // add nothing to the log.
            actor.stateEvents = new[] { ActorState.entrance, ActorState.normal, ActorState.exit }
                .Select(st => new SweeperCutsceneController.StateEvents { state = st, onEnter = new UnityEvent(), onExit = new UnityEvent() }).ToArray();
            foreach (var e in actor.stateEvents)
            {
                // Each lambda captures its own e, since a foreach variable is new on every
                // iteration.
                e.onEnter.AddListener(() => events.Add("+" + e.state));
                e.onExit.AddListener(() => events.Add("-" + e.state));
            }
        });
        // The entrance onEnter fires on the first frame.
        Engine.Step(1);
        Assert.Equal(new[] { "+entrance" }, events);
        Seconds(1.2f);
        // Within 1.2 s the actor moves from (-10, 5) to the origin, where the entrance point was
        // created, then switches to normal and idles.
        Assert.True(actor.currentState == ActorState.normal && actor.transform.position == Vector3.zero && Playing(actor.animator, "sweeperIdle"));
        actor.ChangeStateByName("stars");
        Seconds(1f);
        // The stars state spawns four or five stars per second.
        Assert.InRange(Spawned("star").Count, 4, 5);
        // The name Angry leaves the state at stars, while enraged is accepted. One frame later the
        // actor and the fists have moved off the origin by less than 0.3 and 0.5.
        actor.ChangeStateByName("Angry");
        Assert.Equal(ActorState.stars, actor.currentState);
        actor.ChangeStateByName("enraged");
        Engine.Step(1);
        Assert.True(actor.transform.position.magnitude is > 0f and < 0.3f && actor.fists.transform.position.magnitude is > 0f and < 0.5f);
        // The exit state destroys the actor between 0.9 and 1.1 s later. The log then shows each
        // state's enter and exit once, in order, with the last exit firing as the actor goes.
        actor.ChangeState(ActorState.exit);
        Seconds(0.9f);
        Assert.True(actor != null);
        Seconds(0.2f);
        Assert.True(actor == null);
        Assert.Equal(new[] { "+entrance", "-entrance", "+normal", "-normal", "+exit", "-exit" }, events);
    }

    static GameObject Popup() => Engine.Prefab("popup", g =>
    {
        // Full size is scale 2. The popup test checks that a popup starts well below this and
        // grows to it.
        SweeperPopupController p = g.AddComponent<SweeperPopupController>();
        (g.transform.localScale, g.AddComponent<BoxCollider2D>().isTrigger) = (Vector3.one * 2f, true);
        (p.floatEffect, p.click, p.popupDuration) = (g.AddComponent<FloatEffectController>(), Sfx(p), 2f);
    });

    static GameObject HandCrush() => Engine.Prefab("handCrush", g =>
    {
        // push is compared by reference to check that the slam swaps the hand's sprite.
        SweeperHandCrushController h = g.AddComponent<SweeperHandCrushController>();
        (h.sprite, h.impulse, h.crush, h.push) = (g.AddComponent<SpriteRenderer>(), g.AddComponent<CinemachineImpulseSource>(), Sfx(h), Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero, 100f));
        (h.handDuration, h.windupDuration, h.lungeDuration, h.windupPullDistance) = (2f, 0.5f, 0.3f, 3f);
        ConstantHitboxController hit = g.AddComponent<ConstantHitboxController>();
        (hit.collider, hit.contactDamage) = (g.AddComponent<BoxCollider2D>(), 1);
    });

    // The sweeper prefab: face, hand, rifle with its muzzle, the attack prefabs and the inspector-wired face events.
    static SweeperController Sweeper(List<string> faces = null)
    {
        SweeperController s = Boss<SweeperController>(V(0f, 8f), 300f);
        (s.face, s.afterImage, s.muzzlePar) = (Scenes.Object("Face", V(0f, 9f), s.transform), s.gameObject.AddComponent<AfterImageController>(), Engine.Prefab("muzzlePar", g => g.AddComponent<SpriteRenderer>()));
        (s.flagScreen, s.shootScreen, s.hurtScreen, s.bulletCase, s.bsodScreen, s.rifleBullet) = (Fx("flagScreen"), Fx("shootScreen"), Fx("hurtScreen"), Fx("bulletCase"), Fx("bsodScreen"), Fx("rifleBullet"));
        // Reflection finds every public UnityEvent field on the sweeper and gives each a fresh
        // event whose listener appends the field's name to faces. With no list, the ?. makes the
        // listener do nothing.
        foreach (var f in typeof(SweeperController).GetFields().Where(f => f.FieldType == typeof(UnityEvent)))
        {
            f.SetValue(s, new UnityEvent());
            ((UnityEvent)f.GetValue(s)).AddListener(() => faces?.Add(f.Name));
        }
        // The bomb prefab carries its own nested explosion prefab.
        s.bomb = Engine.Prefab("bomb", g =>
        {
            BombController b = g.AddComponent<BombController>();
            (b.collider, b.rb, b.impulse, b.taunt, b.throwing, b.hitParticle) = (g.AddComponent<BoxCollider2D>(), g.AddComponent<Rigidbody2D>(), g.AddComponent<CinemachineImpulseSource>(), Sfx(b), Sfx(b), Fx("hitParticle"));
            b.explosion = Engine.Prefab("explosion", x =>
            {
                ExplosionController e = x.AddComponent<ExplosionController>();
                e.collider = x.AddComponent<BoxCollider2D>();
                (e.collider.isTrigger, e.explode) = (true, Sfx(e));
            });
        });
        (s.handTransform, s.rifle) = (Obj("Hand", s).transform, Obj("Rifle", s).transform);
        (s.bulletPos, s.shoot, s.spin, s.popup, s.handCrush) = (Scenes.Object("BulletPos", V(1f, 8f), s.rifle).transform, Sfx(s), Sfx(s), Popup(), HandCrush());
        (s.idleCooldown, s.bombsCooldown, s.bombSpawnInterval, s.shootCooldown, s.popupCooldown, s.popupSpawnInterval) = (1f, 1.5f, 0.5f, 2f, 2f, 0.3f);
        (s.bsodCooldown, s.spinCooldown, s.crushCooldown, s.hurtCooldown) = (1.5f, 2f, 1.5f, 1f);
        return s;
    }

    [Fact]
    public void SweeperPicksWeightedAttacksWithBsodAfterEachPopup()
    {
        PlayerController player = null;
        SweeperController sweeper = null;
        var faces = new List<string>();
        Scene(() => (player, sweeper) = (Arena(0f), Sweeper(faces)));
        player.iFrameTimeCount = 999f;
        // During the 8.4 s intro only the transition, normal and angry face events fire, and the
        // boss ends idle.
        Seconds(8.4f);
        Assert.Equal(SweeperState.idle, sweeper.currentState);
        Assert.DoesNotContain(faces, f => f != "onTransitionEnter" && f != "onNormalEnter" && f != "onAngryEnter");
        var attacks = new List<SweeperState>();
        var seen = new HashSet<GameObject>();
        float start = 0f;
        int hands = 0;
        // One minute of frames. Each change into a non-idle state counts as an attack, and start
        // records when it began.
        for (int i = 0; i < 60 * 60; i++)
        {
            var before = sweeper.currentState;
            Engine.Step(1);
            var now = sweeper.currentState;
            if (now != before && now != SweeperState.idle)
            {
                attacks.Add(now);
                start = Time.time;
            }
            // While bsod runs, the player's base input map is off and gravity is 0. Both are
            // restored on the frame bsod ends.
            if (now == SweeperState.bsod) Assert.True(!player.input.BaseMap.enabled && player.rb.gravityScale == 0f);
            if (before == SweeperState.bsod && now != before) Assert.True(player.input.BaseMap.enabled && player.rb.gravityScale == player.baseGravity);
            // Spin may hurt only after its first second. Frames within 0.05 s of that point are
            // skipped to allow for frame timing.
            if (now == SweeperState.spin && Mathf.Abs(Time.time - start - 1f) > 0.05f) Assert.Equal(Time.time - start > 1f, sweeper.canHurtPlayer);
            // Every bomb, hand and popup is checked once through seen. Each new popup must be at
            // least 6 units from every other current popup.
            Assert.All(Spawned("bomb").Where(seen.Add), b => Assert.True(b.GetComponent<BombController>().shouldHitPlayer));
            hands += Spawned("handCrush").Count(seen.Add);
            var popups = Spawned("popup");
            foreach (GameObject a in popups.Where(seen.Add))
                Assert.All(popups.Where(b => b != a), b => Assert.True(Vector3.Distance(a.transform.position, b.transform.position) >= 6f));
        }
        // All six attacks occur and each crush spawns exactly one hand. No attack repeats back to
        // back, a popup is always followed by bsod, and bsod only ever follows a popup.
        Assert.Equal(6, attacks.Distinct().Count());
        Assert.Equal(attacks.Count(a => a == SweeperState.crush), hands);
        Assert.All(attacks.Zip(attacks.Skip(1)), p => Assert.True(p.First != p.Second && (p.First == SweeperState.popup) == (p.Second == SweeperState.bsod)));
        Assert.Subset(faces.ToHashSet(), new HashSet<string> { "onSinisterEnter", "onBSODEnter", "onAmericaEnter", "onStruggleEnter" });
        NoErrors();
    }

    [Fact]
    public void SweeperRifleFiresEveryTenthAfterASecondLeadingThePlayer()
    {
        PlayerController player = null;
        SweeperController sweeper = null;
        Scene(() => (player, sweeper) = (Arena(0f), Sweeper()));
        player.iFrameTimeCount = 999f;
        // Once shoot begins the player runs right, and no rifle bullet appears in the first 0.95
        // s.
        StepUntil(() => sweeper.currentState == SweeperState.shoot);
        InputHost.Press("<Keyboard>/d");
        Seconds(0.95f);
        Assert.Empty(Spawned("rifleBullet"));
        int leading = 0, fired = 0;
        var seen = new HashSet<GameObject>();
        // 57 more frames, 0.95 s at 60 fps, must give 7 to 9 shots, about one every tenth of a
        // second.
        for (int i = 0; i < 57; i++)
        {
            Engine.Step(1);
            foreach (GameObject b in Spawned("rifleBullet").Where(seen.Add))
            {
                // Each bullet's angle is compared with the direction to the player moved 0.4 s
                // ahead along the player's velocity and 0.4 s behind it. At 10 units/s to the
                // right, for example, the shift is 4 units. More than half the shots must be
                // closer to the forward aim.
                Vector2 at = player.transform.position - b.transform.position, lead = player.rb.linearVelocity * 0.4f;
                float angle = b.transform.eulerAngles.z;
                float toLead = Mathf.Abs(Mathf.DeltaAngle(angle, Vector2.SignedAngle(Vector2.right, at + lead)));
                float toLag = Mathf.Abs(Mathf.DeltaAngle(angle, Vector2.SignedAngle(Vector2.right, at - lead)));
                (fired, leading) = (fired + 1, leading + (toLead < toLag ? 1 : 0));
            }
        }
        Assert.InRange(fired, 7, 9);
        Assert.True(leading * 2 > fired);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SweeperStaggersPer33DamageFreesThePlayerAndDiesFadingMusicUnlessInAWave(bool isWave)
    {
        PlayerController player = null;
        SweeperController sweeper = null;
        var faces = new List<string>();
        int deaths = 0;
        Scene(() => (player, sweeper) = (Arena(0f), Sweeper(faces)));
        sweeper.onDeath.AddListener(() => deaths++);
        player.iFrameTimeCount = 999f;
        // 20 damage does not stagger, but the next 20 (40 in all) does. The stagger sets time
        // scale to 0 and shows one hurt screen with the damaged face.
        Seconds(1f);
        sweeper.TakeDamage(20f);
        Engine.Step(1);
        Assert.Equal(SweeperState.idle, sweeper.currentState);
        sweeper.TakeDamage(20f);
        Assert.True(sweeper.currentState == SweeperState.hurt && Time.timeScale == 0f);
        Seconds(0.5f);
        Assert.Single(Spawned("hurtScreen"));
        Assert.Equal("onDamagedEnter", faces.Last());
        // Hits taken during a stagger (70 and then 22 more) add no second hurt screen, and the
        // boss is idle again within 1.1 s.
        sweeper.TakeDamage(70f);
        sweeper.TakeDamage(22f);
        Assert.Single(Spawned("hurtScreen"));
        Seconds(1.1f);
        Assert.Equal(SweeperState.idle, sweeper.currentState);
        // The face was placed at (0, 9) under a boss at (0, 8), so its rest position is local (0,
        // 1). Shaking moves it away from that, and DisableShake puts it back exactly.
        sweeper.EnableShake();
        Engine.Step(1);
        Assert.NotEqual(Vector3.up, sweeper.face.transform.localPosition);
        sweeper.DisableShake();
        Assert.Equal(Vector3.up, sweeper.face.transform.localPosition);
        StepUntil(() => sweeper.currentState == SweeperState.bsod);
        Seconds(0.5f);
        // A staggering hit during bsod ends it at once. Input and gravity come back and a second
        // hurt screen spawns.
        sweeper.TakeDamage(33f);
        Assert.True(sweeper.currentState == SweeperState.hurt && player.input.BaseMap.enabled && player.rb.gravityScale == player.baseGravity);
        Assert.Equal(2, Spawned("hurtScreen").Count);
        StepUntil(() => sweeper.currentState == SweeperState.bsod);
        (sweeper.isWave, Music.clip) = (isWave, new AudioClip());
        // Lethal hit during bsod. The boss dies with time scale 0, the achievement set and the
        // player freed. The music is kept only in a wave, and onDeath fires between 2.5 and 5.5 s
        // later.
        sweeper.TakeDamage(300f);
        Engine.Step(1);
        Assert.True(sweeper.currentState == SweeperState.die && SteamHost.IsAchieved("defeatSweeper") && Time.timeScale == 0f);
        Assert.True(player.input.BaseMap.enabled && player.rb.gravityScale == player.baseGravity);
        Seconds(2.5f);
        Assert.True(isWave == (Music.clip != null) && deaths == 0);
        Seconds(3f);
        Assert.Equal(1, deaths);
    }

    [Fact]
    public void SweeperHandHoversPullsBackLungesSlamsAndGoes()
    {
        PlayerController player = null;
        SweeperHandCrushController hand = null;
        // Spawned far above the arena, at y 250.
        Scene(() => (player, hand) = (Arena(0f), Spawn<SweeperHandCrushController>(HandCrush(), V(0f, 250f))));
        Seconds(1f);
        // After 1 s the hand hovers 6 units left of the player. 1.4 s later it has pulled back
        // past x -7 without dealing damage.
        Assert.True(Vector2.Distance(hand.transform.position, player.transform.position + V(-6f, 0f)) < 0.5f);
        Vector3 target = player.transform.position;
        Seconds(1.4f);
        Assert.True(hand.transform.position.x < -7f && player.healthPoints == 4);
        // Within 0.5 s more it lunges to the player's earlier position, switches to the push
        // sprite and fires one impulse. It hits once for 1, turns its hitbox off, and is gone 1 s
        // later.
        Seconds(0.5f);
        Assert.True(Vector3.Distance(target, hand.transform.position) < 0.01f && hand.sprite.sprite == hand.push && hand.impulse.impulseCount == 1);
        Assert.True(player.healthPoints == 3 && !hand.GetComponent<ConstantHitboxController>().enabled);
        Seconds(1f);
        Assert.True(hand == null);
    }

    [Fact]
    public void SweeperPopupIsDismissedByATouchOrElseChasesAndHurts()
    {
        PlayerController player = null;
        GameObject far = null, near = null;
        // far starts at (8, 4) and near at (-8, 0), with the player at the origin.
        Scene(() => (player, far, near) = (Arena(0f), Object.Instantiate(Popup(), V(8f, 4f), Quaternion.identity), Object.Instantiate(Popup(), V(-8f, 0f), Quaternion.identity)));
        Engine.Step(1);
        // Popups start below half size and reach their full scale of 2 within 1.1 s.
        Assert.True(far.transform.localScale.x < 0.5f);
        Seconds(1.1f);
        Assert.Equal(Vector3.one * 2f, far.transform.localScale);
        // Moving the player onto near dismisses it within 0.3 s without any damage.
        player.transform.position = V(-8f, 0f);
        Seconds(0.3f);
        Assert.True(near == null && player.healthPoints == 4);
        // Meanwhile far homes in and reaches the player within 0.85 s. 0.2 s later it has hit for
        // 1 and is gone.
        Seconds(0.85f);
        Assert.True(far != null && Vector2.Distance(far.transform.position, player.transform.position) < 0.2f);
        Seconds(0.2f);
        Assert.True(far == null && player.healthPoints == 3);
        NoErrors();
    }
}
