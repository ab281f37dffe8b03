/*
 * Exercises the Smrog fight end to end: the trigger that starts it, the attack rotation, two kinds
 * of death, the bullet, smoke puff, tail and stem, and the outro with its speedrun check. It also
 * covers the typed boss title. PuffPrefab, BulletPrefab and Smrog register wired prefabs with
 * fixed tuning, and SmrogOutro builds a finished fight for the two outro tests. Tests advance time
 * with Engine.Step, one 1/60 s frame per step, or with Seconds, then check activity, velocities,
 * layers, spawn counts and achievements at chosen moments. The timing windows therefore depend on
 * the tuning set here.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine.Rendering.Universal;

/// <summary>The Smrog fight (trigger, boss, bullet, puff, tail, stem, outro) and the boss title.</summary>
public partial class LevelBossTests
{
    /// <summary>
    /// The puff prefab sits on the Enemy layer with a weightless body, a contact hitbox of 1, and
    /// its own smoke and sound. The puff tests read shrinkSpeed, hitbox and smoke from it.
    /// </summary>
    static GameObject PuffPrefab() => Engine.Prefab("puffFollow", go =>
    {
        go.layer = LayerMask.NameToLayer("Enemy");
        SmrogPuffController p = go.AddComponent<SmrogPuffController>();
        p.rb = Body(p, 0f);
        p.hitbox = go.AddComponent<ConstantHitboxController>();
        p.hitbox.collider = go.AddComponent<BoxCollider2D>();
        p.hitbox.contactDamage = 1;
        p.smoke = Obj("smoke", p).AddComponent<ParticleSystem>();
        p.puff = Scenes.Sound("puff", go.transform);
    });

    /// <summary>
    /// The bullet sits on EnemyBullet with a weightless body free to rotate. bulletSpeed 20 is the
    /// speed the bullet test expects along minus its right axis.
    /// </summary>
    static GameObject BulletPrefab() => Engine.Prefab("smrogBullet", go =>
    {
        go.layer = LayerMask.NameToLayer("EnemyBullet");
        SmrogBulletController b = go.AddComponent<SmrogBulletController>();
        b.rb = Body(b, 0f);
        b.rb.freezeRotation = false;
        b.sprite = go.AddComponent<SpriteRenderer>();
        b.collider = go.AddComponent<BoxCollider2D>();
        b.collider.size = new Vector2(0.4f, 0.4f);
        b.afterImage = go.AddComponent<AfterImageController>();
        b.afterImage.toCreateFrom = go;
        b.afterImage.timeBetweenAfterImage = 0.1f;
        b.ricochet = Scenes.Sound("ricochet", go.transform);
        b.bulletHit = Engine.Prefab("bulletHit");
        b.bulletDamage = 1; b.bulletSpeed = 20f; b.bulletRotation = 50f;
    });

    /// <summary>
    /// Builds a Smrog with 30 health under an optional parent, with tail and minigunWarning
    /// starting inactive. The attack durations of 3, 3 and 4 s plus idleCooldown 3 set the pace of
    /// the rotation test.
    /// </summary>
    static SmrogController Smrog(Vector3 pos, Transform parent = null)
    {
        SmrogController s = Boss<SmrogController>(pos, 30f, parent);
        s.anim = s.gameObject.AddComponent<Animator>();
        Sounds(s, "laugh", "laugh2", "smoke", "shoot", "shock", "revup", "explosion", "fullLaugh", "overheat");
        Prefabs(s, "whiteScreen", "bulletCase", "muzzleLight", "smrogDead", "explosionPar");
        s.tail = Obj("tail", s, false);
        s.puff = Obj("puff", s).AddComponent<ParticleSystem>();
        s.puffFollow = PuffPrefab();
        s.impulse2 = s.gameObject.AddComponent<CinemachineImpulseSource>();
        s.smrogBullet = BulletPrefab();
        s.bulletPos = Obj("bulletPos", s);
        s.muzzlePar = Engine.Prefab("muzzlePar", go => go.AddComponent<SpriteRenderer>());
        s.muzzlePos = Obj("muzzlePos", s);
        s.muzzleLightPos = Obj("muzzleLightPos", s);
        s.minigunWarning = Obj("minigunWarning", s, false);
        s.idleCooldown = 3f; s.tailEndTime = 3f; s.smokeEndTime = 3f; s.miniGunTime = 4f; s.shootCooldown = 0.4f;
        s.recoilForce = 0.3f; s.recoilRecoverySpeed = 5f;
        return s;
    }

    /// <summary>
    /// The trigger fires only when the player enters it. The Smrog stays hidden while the player
    /// waits at x -20, and moving the player onto the trigger wakes the Smrog and the rain ambience
    /// within two steps.
    /// </summary>
    [Fact]
    public void SmrogTriggerStartsTheFightOnceWithRainTitleAndLight()
    {
        SmrogTriggerController t = null;
        PlayerController player = null;
        Light2D light = null;
        void Build()
        {
            player = Arena(new Vector3(-20f, 0f, 0f));
            Scenes.CameraRig();
            t = Scenes.Object("SmrogTrigger", Vector3.zero).AddComponent<SmrogTriggerController>();
            t.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            t.smrog = Smrog(new Vector3(0f, 8f, 0f)).gameObject;
            t.smrog.SetActive(false);
            t.rain = Scenes.Object("Rain", Vector3.zero).AddComponent<ParticleSystem>();
            t.rain.gameObject.SetActive(false);
            t.bossTitle = Scenes.Object("BossTitle", Vector3.zero);
            t.bossTitle.SetActive(false);
            t.globalLightName = "Global Light";
            t.newGlobalColor = new Color(0.2f, 0.2f, 0.4f, 1f);
            light = Scenes.Object("Global Light", Vector3.zero).AddComponent<Light2D>();
            t.rainAmbience = Scenes.Sound("rainAmbience");
        }
        Scene(Build);
        Seconds(0.5f);
        Assert.False(t.smrog.activeSelf);
        player.transform.position = Vector3.zero;
        Engine.Step(2);
        Assert.True(t.smrog.activeSelf);
        Assert.True(t.rainAmbience.sound.isPlaying);
        // Rain turns on between 0.9 and 1.1 s after the trigger and the boss title between 2.4 and
        // 2.5 s. By then the global light carries the new colour's blue of 0.4.
        Seconds(0.9f);
        Assert.False(t.rain.gameObject.activeSelf);
        Seconds(0.2f);
        Assert.True(t.rain.gameObject.activeSelf && t.rain.isPlaying);
        Seconds(1.3f);
        Assert.False(t.bossTitle.activeSelf);
        Seconds(0.1f);
        Assert.True(t.bossTitle.activeSelf);
        Assert.Equal(0.4f, light.color.b, 2);
        // The ambience pauses while time is frozen and resumes once timeScale is back to 1.
        Time.timeScale = 0f;
        Engine.Step(1);
        Assert.False(t.rainAmbience.sound.isPlaying);
        Time.timeScale = 1f;
        Engine.Step(1);
        Assert.True(t.rainAmbience.sound.isPlaying);
        // After the sound is stopped, leaving and re-entering the trigger must not start it again,
        // so the trigger acts only once.
        t.rainAmbience.sound.Stop();
        player.transform.position = new Vector3(-20f, 0f, 0f);
        Engine.Step(3);
        player.transform.position = Vector3.zero;
        Engine.Step(3);
        Assert.False(t.rainAmbience.sound.isPlaying);

        // Airborne when the rain comes: the rain object shows but does not play.
        Scene(Build, "Airborne");
        // Launching the player 20 units per second upward at 0.95 s puts it in the air when the
        // rain activates at about 1 s.
        player.transform.position = Vector3.zero;
        Seconds(0.95f);
        player.rb.linearVelocity = Vector2.up * 20f;
        Seconds(0.15f);
        Assert.True(t.rain.gameObject.activeSelf && !t.rain.isPlaying);
        NoErrors();
    }

    /// <summary>
    /// Uses a 1000-health player and a 30 s budget to collect seven attack picks. After 1.6 s of
    /// intro the camera confiner damping must be 0.1 and one whiteScreen must have spawned.
    /// </summary>
    [Fact]
    public void SmrogRotatesTailSmokeAndMinigunAttacksAroundItsHover()
    {
        SmrogController s = null;
        CameraController cam = null;
        Scene(() =>
        {
            PlayerController p = Arena(new Vector3(-10f, 0f, 0f));
            p.healthPoints = p.maxHealthPoints = 1000;
            cam = Scenes.CameraRig();
            s = Smrog(new Vector3(0f, 8f, 0f));
        });
        Seconds(1.6f);
        Assert.Equal(0.1f, cam.confiner.Damping);
        Assert.Single(Spawned("whiteScreen"));
        var picks = new List<SmrogController.state>();
        bool tailOn = false, aimed = false, puffed = false;
        int shots = 0;
        float lastShot = -9f, gap = 9f;
        // The 38.66 degree aim follows from the positions. From (0, 8) to the player at (-10, 0)
        // is the vector (-10, -8), and atan(8 / 10) is 38.66 degrees, so minus the rotation vector
        // at that angle points at the player.
        for (int f = 0; f < 60 * 30 && picks.Count < 7; f++)
        {
            SmrogController.state before = s.currentState;
            // miniGunStart is raised for steps that begin in the minigun state and cleared for all
            // others.
            s.miniGunStart = before == SmrogController.state.minigun;
            Engine.Step(1);
            // Records every state entered other than idle, so picks is the attack sequence.
            if (s.currentState != before && s.currentState != SmrogController.state.idle) picks.Add(s.currentState);
            // While idle, the Smrog hovers within 0.9 of its start at (0, 8).
            if (s.currentState == SmrogController.state.idle) Assert.True(Vector3.Distance(s.transform.position, new Vector3(0f, 8f, 0f)) < 0.9f);
            if (s.currentState != SmrogController.state.tail) Assert.False(s.tail.activeSelf);
            tailOn |= s.tail.activeSelf;
            // When smoke ends, one or two puffs must exist, each within 1 unit of x = ±33.
            if (before == SmrogController.state.smoke && s.currentState == SmrogController.state.idle)
                puffed = Spawned("puffFollow").All(p => Mathf.Abs(Mathf.Abs(p.transform.position.x) - 33f) < 1f) && Spawned("puffFollow").Count is 1 or 2;
            // Aims the bullets' way (they fly along minus the rotation vector) at the player, below-left.
            aimed |= s.currentState == SmrogController.state.minigun && Mathf.Abs(Mathf.DeltaAngle(s.transform.eulerAngles.z, 38.66f)) < 3f;
            // Each time the bullet count rises, the time since the previous rise updates the
            // smallest gap. lastShot starts at -9 so that the first shot leaves gap at 9.
            int n = Spawned("smrogBullet").Count;
            if (n > shots) (gap, lastShot) = (Mathf.Min(gap, Time.time - lastShot), Time.time);
            shots = n;
        }
        Assert.True(picks.Count >= 6);
        // The first three picks are the three attacks in some order, and from then on the sequence
        // repeats with period three.
        Assert.Equal(3, picks.Take(3).Distinct().Count());
        for (int i = 3; i < picks.Count; i++) Assert.Equal(picks[i - 3], picks[i]);
        Assert.True(tailOn && aimed && puffed);
        int bullets = Spawned("smrogBullet").Count;
        Assert.True(bullets >= 5);
        // Consecutive bullets must come 0.15 to 0.3 s apart, and each shot spawns one muzzle
        // flash, one muzzle light and one bullet case.
        Assert.InRange(gap, 0.15f, 0.3f);
        Assert.Equal(Spawned("muzzlePar").Count, Spawned("muzzleLight").Count);
        Assert.Equal(Spawned("muzzlePar").Count, Spawned("bulletCase").Count);
        NoErrors();
    }

    /// <summary>
    /// Killing the Smrog unlocks defeatSmrog at once. With shouldJitter set, nine to eleven
    /// explosions appear within 2.2 s, and the corpse replaces the object within 2 s more.
    /// </summary>
    [Fact]
    public void SmrogDeathUnlocksDefeatSmrogExplodesWhileJitteringThenLeavesItsCorpse()
    {
        SmrogController s = null;
        Scene(() =>
        {
            Arena(new Vector3(-10f, 0f, 0f));
            Scenes.CameraRig();
            s = Smrog(new Vector3(0f, 8f, 0f));
        });
        Engine.Step(5);
        s.TakeDamage(50f);
        Engine.Step(1);
        Assert.Equal(SmrogController.state.die, s.currentState);
        Assert.True(SteamHost.IsAchieved("defeatSmrog"));
        s.shouldJitter = true;
        Seconds(2.2f);
        Assert.InRange(Spawned("explosionPar").Count, 9, 11);
        Assert.Empty(Spawned("smrogDead"));
        Seconds(2f);
        Assert.True(s == null);
        Assert.Single(Spawned("smrogDead"));
        NoErrors();
    }

    /// <summary>
    /// Both Smrogs die in the same step. The tilted one snaps back to identity rotation with its
    /// tail hidden, never jitters, and is removed between 6.5 and 7.3 s. The jittering wave Smrog
    /// destroys its Wave parent within 6.5 s, and no smrogDead or explosionPar ever spawns.
    /// </summary>
    [Fact]
    public void SmrogWithoutJitterFallsBackToItsTimedRemovalAndAWaveSmrogTakesItsParent()
    {
        SmrogController s = null, wave = null;
        Scene(() =>
        {
            Arena(new Vector3(-10f, 0f, 0f));
            Scenes.CameraRig();
            s = Smrog(new Vector3(0f, 8f, 0f));
            wave = Smrog(new Vector3(20f, 8f, 0f), Scenes.Object("Wave", Vector3.zero).transform);
            wave.isWave = true;
        });
        Engine.Step(5);
        s.transform.rotation = Quaternion.Euler(0f, 0f, 30f);
        s.TakeDamage(50f);
        wave.TakeDamage(50f);
        Engine.Step(1);
        Assert.Equal(Quaternion.identity, s.transform.rotation);
        Assert.False(s.tail.activeSelf);
        wave.shouldJitter = true;
        GameObject waveParent = wave.transform.parent.gameObject;
        Seconds(6.5f);
        Assert.True(waveParent == null);
        Assert.True(s != null);
        Seconds(0.8f);
        Assert.True(s == null);
        Assert.Empty(Spawned("smrogDead"));
        Assert.Empty(Spawned("explosionPar"));
    }

    /// <summary>
    /// A bullet spawned at x 5 with identity rotation flies at (-20, 0). Although EnemyBullet and
    /// Player collisions are ignored, it still hurts the player, and it then reaches the wall face
    /// at x -6.5 after about 0.57 s.
    /// </summary>
    [Fact]
    public void SmrogBulletFliesAlongItsRotationHurtsInFlightAndRicochetsOffAWall()
    {
        PlayerController player = null;
        Scene(() =>
        {
            player = Arena(new Vector3(0f, 0f, 0f));
            Scenes.IgnoreLayers("EnemyBullet", "Player");
            Scenes.Ground(new Vector3(-6f, 3f, 0f), new Vector2(1f, 10f));
        });
        Engine.Step(2);
        SmrogBulletController b = Object.Instantiate(BulletPrefab(), new Vector3(5f, 0f, 0f), Quaternion.identity).GetComponent<SmrogBulletController>();
        Engine.Step(3);
        Assert.Equal(new Vector2(-20f, 0f), b.rb.linearVelocity);
        Seconds(0.3f);
        Assert.Equal(3, player.healthPoints);
        Assert.Equal(LayerMask.NameToLayer("EnemyBullet"), b.gameObject.layer);
        Seconds(0.3f);
        // After the ricochet the bullet is on the Particle layer with gravity 4.5, moving back to
        // the right, and one bulletHit has spawned. Placing it on the player with iFrames cleared
        // must not cost health.
        Assert.Equal(LayerMask.NameToLayer("Particle"), b.gameObject.layer);
        Assert.Equal(4.5f, b.rb.gravityScale);
        Assert.True(b.rb.linearVelocity.x > 0f);
        Assert.Single(Spawned("bulletHit"));
        player.iFrameTimeCount = 0f;
        b.transform.position = player.transform.position;
        Engine.Step(1);
        Assert.Equal(3, player.healthPoints);
        Seconds(2f);
        // The bullet has started fading 2 s later and is destroyed after 7.5 s more.
        Assert.True(b.sprite.color.a < 1f);
        Seconds(7.5f);
        Assert.True(b == null);
        NoErrors();
    }

    /// <summary>
    /// A gamepad is attached so the tail's rumble can be read. Setting tailEndCheck makes the tail
    /// clear the flag, play its sound, fire one impulse and rumble at (0.03, 0.05), all in a single
    /// step.
    /// </summary>
    [Fact]
    public void SmrogPuffChasesBobsAndShrinksAwayWhileTailAndStemAnimate()
    {
        SmrogTailController tail = null;
        SmrogStemController stem = null;
        Scene(() =>
        {
            Arena(Vector3.zero);
            tail = Scenes.Object("tail", Vector3.zero).AddComponent<SmrogTailController>();
            tail.impulse = tail.gameObject.AddComponent<CinemachineImpulseSource>();
            tail.tail = Scenes.Sound("tailSound", tail.transform);
            stem = Scenes.Object("stem", new Vector3(5f, 5f, 0f)).AddComponent<SmrogStemController>();
        });
        var pad = InputHost.AddGamepad();
        Engine.Step(2);
        SmrogPuffController puff = Object.Instantiate(PuffPrefab(), new Vector3(10f, 3f, 0f), Quaternion.identity).GetComponent<SmrogPuffController>();
        tail.tailEndCheck = true;
        Engine.Step(1);
        Assert.False(tail.tailEndCheck);
        Assert.True(tail.tail.sound.isPlaying);
        Assert.Equal(1, tail.impulse.impulseCount);
        Assert.Equal((0.03f, 0.05f), (pad.LowFrequency, pad.HighFrequency));
        // Over 40 steps the puff chases the player at the origin from (10, 3) at no more than 5.5
        // units per second. It bobs with a y spread over 0.1 inside about 2.5 to 3.5, while the
        // stem wobbles within 0.83 of (5, 5).
        var ys = new List<float>();
        for (int f = 0; f < 40; f++)
        {
            Engine.Step(1);
            ys.Add(puff.transform.position.y);
            Assert.True(puff.rb.linearVelocity.magnitude <= 5.5f);
            Assert.InRange(Vector3.Distance(stem.transform.position, new Vector3(5f, 5f, 0f)), 0f, 0.83f);
        }
        Assert.True(puff.transform.position.x < 9.5f);
        Assert.InRange(ys.Min(), 2.49f, 3.51f);
        Assert.True(ys.Max() - ys.Min() > 0.1f);
        Assert.NotEqual(new Vector3(5f, 5f, 0f), stem.transform.position);
        // Scale shrinks at 0.5 per second. 41 steps since spawn is 41/60 s, so the scale is 1 -
        // 0.5 × 41/60 ≈ 0.658.
        Assert.Equal(1f - 0.5f * 41f / 60f, puff.transform.localScale.x, 2);
        Assert.True(puff.hitbox.enabled);
        // Within 0.4 s more the hitbox and smoke stop, and the puff is destroyed 0.8 s after that.
        Seconds(0.4f);
        Assert.False(puff.hitbox.enabled);
        Assert.False(puff.smoke.isPlaying);
        Seconds(0.8f);
        Assert.True(puff == null);
        NoErrors();
    }

    /// <summary>
    /// A puff spawned half a unit from the player leaves it at 3 health, disables its hitbox and
    /// slows its shrink to 0.3. It deals no further damage over the next 1.5 s.
    /// </summary>
    [Fact]
    public void SmrogPuffThatHitsThePlayerStopsHurtingAndShrinksSlower()
    {
        PlayerController player = null;
        Scene(() => player = Arena(Vector3.zero));
        Engine.Step(2);
        SmrogPuffController puff = Object.Instantiate(PuffPrefab(), new Vector3(0.5f, 0f, 0f), Quaternion.identity).GetComponent<SmrogPuffController>();
        Seconds(0.5f);
        Assert.Equal(3, player.healthPoints);
        Assert.False(puff.hitbox.enabled);
        Assert.Equal(0.3f, puff.shrinkSpeed);
        Seconds(1.5f);
        Assert.Equal(3, player.healthPoints);
    }

    /// <summary>
    /// Builds a finished Smrog fight for the outro tests: two flytraps under FlyTraps, the timer
    /// started at time, and the Smrog killed with jitter on so its death runs. The Smrog is passed
    /// out so callers can wait for its removal.
    /// </summary>
    static IsSmrogDeadController SmrogOutro(float time, out SmrogController smrog)
    {
        SmrogController s = null;
        IsSmrogDeadController d = null;
        Scene(() =>
        {
            Arena(new Vector3(-10f, 0f, 0f));
            Scenes.CameraRig();
            s = Smrog(new Vector3(0f, 8f, 0f));
            d = Outro<IsSmrogDeadController>();
            d.rain = Scenes.Object("Rain", Vector3.zero).AddComponent<AudioSource>();
            d.flyTraps = Scenes.Object("FlyTraps", Vector3.zero);
            // Each new flytrap is the i-th child of FlyTraps, so GetChild(i) returns that same
            // object and its new collider becomes the hitbox's collider.
            for (int i = 0; i < 2; i++)
                Scenes.Object("flytrap", new Vector3(30f + 3 * i, 0f, 0f), d.flyTraps.transform).AddComponent<ConstantHitboxController>().collider =
                    d.flyTraps.transform.GetChild(i).gameObject.AddComponent<BoxCollider2D>();
        });
        smrog = s;
        Engine.Step(2);
        Object.FindFirstObjectByType<TallyController>().ResumeTimer();
        TallyController.timeValue = time;
        smrog.TakeDamage(50f);
        smrog.shouldJitter = true;
        return d;
    }

    /// <summary>
    /// Starts at 75 s, which earns flowerSpeedrun. One step after the death the flytrap hitboxes
    /// are off, and a live puff's shrinkSpeed has been raised from 0.2 to 0.5.
    /// </summary>
    [Fact]
    public void SmrogOutroCalmsTheLevelThenPausesTimerFadesAndSwitchesScene()
    {
        IsSmrogDeadController d = SmrogOutro(75f, out SmrogController smrog);
        Object.Instantiate(PuffPrefab(), new Vector3(0f, 20f, 0f), Quaternion.identity).GetComponent<SmrogPuffController>().shrinkSpeed = 0.2f;
        Engine.Step(1);
        Assert.All(d.flyTraps.GetComponentsInChildren<ConstantHitboxController>(true), h => Assert.False(h.enabled));
        Assert.Equal(0.5f, Object.FindFirstObjectByType<SmrogPuffController>().shrinkSpeed);
        AudioSource music = Music;
        // Steps until the Smrog is destroyed, for at most 6 s, then one step more before checking
        // that the timer has stopped.
        for (int f = 0; f < 60 * 6 && smrog != null; f++) Engine.Step(1);
        Engine.Step(1);
        Assert.False(TallyController.timerRunning);
        Assert.True(SteamHost.IsAchieved("flowerSpeedrun"));
        Seconds(2.9f);
        Assert.False(d.outroTransition.activeSelf);
        Assert.InRange(music.volume, 0.01f, 0.1f);
        Seconds(0.2f);
        Assert.True(d.outroTransition.activeSelf);
        Seconds(1.6f);
        Assert.True(d.clear.sound.isPlaying);
        // Rain stays at full volume through the clear sound and only drops during the fade-in.
        Assert.Equal(1f, d.rain.volume);
        Seconds(1.2f);
        Assert.Equal(SceneTransitionController.state.fadein, d.transition.currentState);
        Assert.True(d.rain.volume < 1f);
        Seconds(0.6f);
        Assert.Equal("Next", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        NoErrors();
    }

    /// <summary>
    /// Starting at 78 s ends above 80 s with no flowerSpeedrun. The pirates half starts at 300 s
    /// and must not earn dockSpeedrun either.
    /// </summary>
    [Fact]
    public void SpeedrunAchievementNeedsTheTimeWithinItsBound()
    {
        SmrogOutro(78f, out SmrogController smrog);
        for (int f = 0; f < 60 * 6 && smrog != null; f++) Engine.Step(1);
        Engine.Step(1);
        Assert.True(TallyController.timeSeconds > 80);
        Assert.False(TallyController.timerRunning);
        Assert.False(SteamHost.IsAchieved("flowerSpeedrun"));

        // The pirates rush over 290 s.
        PiratesController p = null;
        Scene(() =>
        {
            Arena(new Vector3(-10f, 0f, 0f));
            p = Outro<PiratesController>();
            // Gives every UnityEvent field an empty event before the rush runs. Plain objects
            // serve as sponger and buckiter, and a bare BossController as mourite.
            foreach (var f in typeof(PiratesController).GetFields())
                if (f.FieldType == typeof(UnityEngine.Events.UnityEvent)) f.SetValue(p, new UnityEngine.Events.UnityEvent());
            (p.sponger, p.buckiter, p.mourite) = (Obj("sponger"), Obj("buckiter"), Boss<BossController>(Vector3.zero).gameObject);
        }, "Pirates");
        Object.FindFirstObjectByType<TallyController>().ResumeTimer();
        TallyController.timeValue = 300f;
        Seconds(2.6f);
        // Destroying each boss in turn, with delays matching the rush test, carries the rush to
        // its end without any fighting.
        Object.Destroy(p.sponger);
        Seconds(0.6f);
        Object.Destroy(p.buckiter);
        Seconds(0.6f);
        p.mourite.GetComponent<BossController>().TakeDamage(100f);
        Engine.Step(2);
        Object.Destroy(p.mourite);
        Engine.Step(2);
        Assert.False(TallyController.timerRunning);
        Assert.False(SteamHost.IsAchieved("dockSpeedrun"));
    }

    /// <summary>
    /// With textSpeed 10 the title shows one letter on the first step and adds more over time,
    /// reading SMR after 16 steps. Meanwhile the typed letters' vertices are displaced by shaking.
    /// </summary>
    [Fact]
    public void BossTitleTypesItsMessageShakingEachLetterThenSlidesAway()
    {
        BossTitleEffect title = null;
        TMP_Text text = null;
        Scene(() =>
        {
            GameObject go = new GameObject("BossTitle", typeof(RectTransform));
            go.transform.position = new Vector3(0f, 100f, 0f);
            text = go.AddComponent<TextMeshProUGUI>();
            text.text = "SMROG KING";
            title = go.AddComponent<BossTitleEffect>();
            title.textSpeed = 10f;
            title.typeSound = Scenes.Sound("type", go.transform);
        });
        Assert.Equal("", text.text);
        Engine.Step(1);
        Assert.Equal("S", text.text);
        Engine.Step(15);
        Assert.Equal("SMR", text.text);
        Assert.True(title.typeSound.sound.isPlaying);
        Assert.NotEqual(new Vector3(2f, 0f, 0f), text.textInfo.meshInfo[0].mesh.vertices[8]);
        // Once the message is fully typed the vertices rest at their layout positions and the
        // title holds at y 100.
        Seconds(1.3f);
        Assert.Equal("SMROG KING", text.text);
        Assert.Equal(new Vector3(9f, 0f, 0f), text.textInfo.meshInfo[0].mesh.vertices[32]);
        Assert.Equal(100f, title.transform.position.y);
        // The title then slides down, between 300 and 600 units below its start after 5 s, and
        // settles 2000 units lower at -1900.
        Seconds(5f);
        Assert.InRange(title.transform.position.y, 100f - 2000f * 0.3f, 100f - 2000f * 0.15f);
        Seconds(5.5f);
        Assert.Equal(-1900f, title.transform.position.y);
        // SetNewMessage restarts the typing from the first letter.
        title.SetNewMessage("NEW");
        Engine.Step(1);
        Assert.Equal("N", text.text);
        NoErrors();
    }
}
