/*
 * Tests the train and trash bosses by building them in code and stepping the engine. Train
 * assembles the boss with its sounds, effect prefabs, cooldowns and two hands, and each hand
 * carries its own bullet prefabs. TrainOutro adds the death watcher with its hidden reward, and
 * TrainBullet makes a bullet prefab with no gravity. Tests either sample state every frame,
 * recording only changes of state or newly spawned objects, or jump ahead with Seconds and
 * StepUntil and then check timings, spawn counts and achievements. Spawned returns the instances
 * of a named prefab, so several tests compare its count with the number of recorded attacks.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Cinemachine;
using Object = UnityEngine.Object;
using TrainState = TrainController.state;

/// <summary>The train boss, its hands, rumble, secret and outro; the trash boss and its parts.</summary>
public partial class LateBossTests
{
    /// <summary>
    /// Bullet prefab on the Bullet layer with gravityScale 0, so it does not fall.
    /// </summary>
    static GameObject TrainBullet(string name) => Engine.Prefab(name, b =>
    {
        b.layer = LayerMask.NameToLayer("Bullet");
        TrainBulletController c = b.AddComponent<TrainBulletController>();
        (c.rb, c.sprite, c.collider, c.ricochet, c.bulletHit, c.bulletSpeed) = (b.AddComponent<Rigidbody2D>(), b.AddComponent<SpriteRenderer>(), b.AddComponent<BoxCollider2D>(), Sfx(c), Fx("bulletHit"), 20f);
        c.rb.gravityScale = 0f;
    });

    // The train scene: the boss with ghosts, smoke and two hands, the hidden secret hand.
    static TrainController Train()
    {
        // Placed at (10, 3) with 10 health, so the tests' TakeDamage(10) kills it in one hit. The
        // secret hand is created as a root object rather than a child of the train, so it can
        // still be checked and activated after the train is destroyed.
        TrainController t = Boss<TrainController>(V(10f, 3f), 10f);
        (t.laugh, t.laugh2, t.laugh3, t.explosion, t.death, t.smoke) = (Sfx(t), Sfx(t), Sfx(t), Sfx(t), Sfx(t), t.gameObject.AddComponent<ParticleSystem>());
        (t.explosionPar, t.thunderScreen, t.whiteScreen, t.pumpwingAdd) = (Fx("explosionPar"), Fx("thunderScreen"), Fx("whiteScreen"), Fx("pumpwing"));
        // Built clear with fadeValue 1. The first test finds the spawned copy at 5, so the train
        // sets that value when it spawns it.
        t.thunderScreen2 = Engine.Prefab("thunderScreen2", g => (g.AddComponent<SpriteRenderer>().color, g.AddComponent<FadeOutController>().fadeValue) = (Color.clear, 1f));
        (t.ghosts, t.secretWeapon) = (Obj("Ghosts", t, false), Obj("SecretHand", null, false));
        t.ghosts.AddComponent<Animator>();
        (t.idleCooldown, t.ghostsCooldown, t.shotgunCooldown, t.spawnCooldown, t.bigshotCooldown) = (0.9f, 1.5f, 2f, 1f, 4f);
        foreach (bool right in new[] { false, true })
        {
            // The isRightHand hand stands at x 6 and the other at x 14, one on each side of the
            // train at x 10. Each hand gets its own copies of both bullet prefabs, and Spawned
            // finds the bullets of both hands under one name.
            TrainHandController h = Scenes.Object("Hand", V(right ? 6f : 14f, 1f)).AddComponent<TrainHandController>();
            (h.train, h.isRightHand, h.shootCooldown, h.anim, h.sprite) = (t, right, 0.25f, h.gameObject.AddComponent<Animator>(), h.gameObject.AddComponent<SpriteRenderer>());
            (h.impulse, h.shoot, h.charge, h.muzzleFlash, h.shootScreen) = (h.gameObject.AddComponent<CinemachineImpulseSource>(), Sfx(h), Sfx(h), Fx("muzzleFlash"), Fx("shootScreen"));
            (h.bulletType, h.bigBulletType) = (TrainBullet("trainBullet"), TrainBullet("bigBullet"));
        }
        return t;
    }

    [Fact]
    public void TrainCyclesWeightedAttacksThenDiesExplodingAndDroppingItsHands()
    {
        TrainController train = null;
        Scene(() => (_, train) = (Arena(-10f), Train()));
        Engine.Step(1);
        // One frame in, the intro has spawned exactly one thunderScreen2.
        Assert.Equal(5f, Spawned("thunderScreen2").Single().GetComponent<FadeOutController>().fadeValue);
        // The intro lasts about 5.4 s before the first idle.
        Seconds(5.4f);
        Assert.Equal(TrainState.idle, train.currentState);
        var attacks = new List<TrainState>();
        // 25 seconds at 60 frames. Every change into a non-idle state counts as one attack, so the
        // idle gaps between attacks are not recorded.
        for (int i = 0; i < 60 * 25; i++)
        {
            var before = train.currentState;
            Engine.Step(1);
            if (train.currentState != before && train.currentState != TrainState.idle) attacks.Add(train.currentState);
            if (train.currentState == TrainState.ghosts)
                Assert.True(train.ghosts.activeSelf && train.ghosts.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ghostMove"));
        }
        // All four attacks appear and none repeats back to back. Each spawn attack drops exactly
        // one pumpwing at (20, 3).
        Assert.Equal(4, attacks.Distinct().Count());
        Assert.All(attacks.Zip(attacks.Skip(1)), p => Assert.NotEqual(p.First, p.Second));
        Assert.Equal(attacks.Count(a => a == TrainState.spawn), Spawned("pumpwing").Count(p => p.transform.position == V(20f, 3f)));
        TrainHandController hand = Object.FindFirstObjectByType<TrainHandController>();
        // Lethal hit. Within 1.2 s the defeat achievement is set, one white flash and four to six
        // explosions have spawned, and the train is half faded. Each hand is disabled and falls
        // with gravity 6.
        train.TakeDamage(10f);
        Seconds(1.2f);
        Assert.True(SteamHost.IsAchieved("defeatTrain"));
        Assert.Single(Spawned("whiteScreen"));
        Assert.InRange(Spawned("explosionPar").Count, 4, 6);
        Assert.InRange(train.sprite.color.a, 0.3f, 0.6f);
        Assert.True(hand.GetComponent<Rigidbody2D>().gravityScale == 6f && !hand.enabled);
        // The hands are destroyed within 2.5 more seconds while the train remains. The train goes
        // 2 s later, and no second thunder screen appears.
        Seconds(2.5f);
        Assert.True(hand == null && train != null);
        Seconds(2f);
        Assert.True(train == null && Spawned("thunderScreen2").Count == 1);
        // No secret drop was earned, so the secret hand stays hidden.
        Assert.False(train.secretWeapon.activeSelf);
        NoErrors();
    }

    [Fact]
    public void TrainHandsShootInTurnChargeOneBigShotAndBulletsFlipOnDeflect()
    {
        TrainController train = null;
        Scene(() => (_, train) = (Arena(-10f), Train()));
        var hands = Object.FindObjectsByType<TrainHandController>(FindObjectsSortMode.None);
        TrainHandController right = hands.Single(h => h.isRightHand), left = hands.Single(h => !h.isRightHand);
        // Waits for the shotgun attack, then records one entry for each new trainBullet until the
        // attack ends.
        StepUntil(() => train.currentState == TrainState.shotgun);
        var shooters = new List<bool>();
        var seen = new HashSet<GameObject>();
        while (train.currentState == TrainState.shotgun)
        {
            Engine.Step(1);
            // seen.Add returns false for bullets already recorded, so each bullet is classified
            // once. A bullet belongs to the right hand when its x plus 2 is within 3 of that hand:
            // a bullet at x 4.5 beside the right hand at 6 gives |6.5 - 6| = 0.5.
            shooters.AddRange(Spawned("trainBullet").Where(seen.Add).Select(b => Mathf.Abs(b.transform.position.x + 2f - right.transform.position.x) < 3f));
        }
        // Six to eight shots per shotgun attack. The right hand fires first and then the hands
        // strictly alternate.
        Assert.InRange(shooters.Count, 6, 8);
        TrainBulletController bullet = seen.First().GetComponent<TrainBulletController>();
        // Shots fly left faster than 5 units/s and are tilted no more than 25 degrees either way.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(0f, bullet.transform.eulerAngles.z)) <= 25f && bullet.rb.linearVelocity.x < -5f);
        // The first bullet is deflected here but checked only at the end, where it must be flipped
        // to scale -1 and moving right faster than 5.
        bullet.Deflect(Vector2.right, 10f);
        Assert.True(shooters[0]);
        Assert.All(shooters.Zip(shooters.Skip(1)), p => Assert.NotEqual(p.First, p.Second));
        // During bigshot only the right hand charges. After 1.5 s its green channel is dimmed to
        // 0.3–0.7 and the charge sound is on, with no big bullet yet. By 3.1 s exactly one big
        // bullet has fired and both hands are white again.
        StepUntil(() => train.currentState == TrainState.bigshot);
        int big = Spawned("bigBullet").Count;
        Seconds(1.5f);
        Assert.InRange(right.sprite.color.g, 0.3f, 0.7f);
        Assert.True(right.charge.sound.enabled && Spawned("bigBullet").Count == big);
        Seconds(1.6f);
        Assert.Equal(big + 1, Spawned("bigBullet").Count);
        Assert.True(right.sprite.color == Color.white && left.sprite.color == Color.white);
        Assert.True(bullet != null && bullet.transform.localScale.x == -1f && bullet.rb.linearVelocity.x > 5f);
    }

    [Fact]
    public void TrainRumbleShakesEveryOneToTwoSecondsWhileThePlayerIsInside()
    {
        PlayerController player = null;
        TrainRumbleController rumble = null;
        // The rumble zone sits at x 0 and the player starts outside it at -10.
        Scene(() => (player, rumble) = (Arena(-10f), Zone<TrainRumbleController>(0f)));
        CinemachineImpulseSource impulse = rumble.impulse = rumble.gameObject.AddComponent<CinemachineImpulseSource>();
        Seconds(1f);
        player.transform.position = Vector3.zero;
        // With the player inside for 6 s, the impulse fires 4 to 6 times at force 2 to 3, about
        // once every one to two seconds. Once the player leaves, the count stops growing.
        Seconds(6f);
        Assert.InRange(impulse.impulseCount, 4, 6);
        Assert.InRange(impulse.lastImpulseForce, 2f, 3f);
        int count = impulse.impulseCount;
        player.transform.position = V(-10f, 0f);
        Seconds(3f);
        Assert.Equal(count, impulse.impulseCount);
    }

    /// <summary>
    /// The outro watcher from the shared Outro helper, plus its own hidden root-level reward that
    /// the secret test checks.
    /// </summary>
    static IsTrainDeadController TrainOutro()
    {
        IsTrainDeadController d = Outro<IsTrainDeadController>();
        d.secretWeapon = Obj("SecretSpoon", null, false);
        return d;
    }

    [Fact]
    public void TrainSecretUnlocksBothDropsAfterElevenTauntsInItsRoom()
    {
        TrainController train = null;
        IsTrainDeadController dead = null;
        PlayerController player = null;
        // The secret zone sits at x 0 and the player starts at -10.
        Scene(() => (player, train, dead, _) = (Arena(-10f), Train(), TrainOutro(), Zone<TrainSecretController>(0f)));
        Seconds(0.5f);
        // Three taunts happen outside the room, then s is held for a second inside it. After nine
        // more taunts neither drop is set, and the next taunt sets it on the train and on the
        // outro watcher together.
        for (int i = 0; i < 3; i++) Taunt();
        player.transform.position = Vector3.zero;
        InputHost.Press("<Keyboard>/s");
        Seconds(1f);
        InputHost.Release("<Keyboard>/s");
        Engine.Step(2);
        for (int i = 0; i < 9; i++) Taunt();
        Assert.False(train.secretDrop || dead.secretDrop);
        Taunt();
        Assert.True(train.secretDrop && dead.secretDrop);
        // With the drop earned, both secret objects are active a second after the train is gone.
        train.TakeDamage(10f);
        StepUntil(() => train == null);
        Seconds(1f);
        Assert.True(train.secretWeapon.activeSelf && dead.secretWeapon.activeSelf);
        NoErrors();
    }

    /// <summary>
    /// The speedrun achievement is granted with the timer at 170 and not at 200, so its cutoff lies
    /// between the two.
    /// </summary>
    [Theory]
    [InlineData(170f, true)]
    [InlineData(200f, false)]
    public void TrainOutroPausesTheTimerFadesMusicAndSwitchesScene(float time, bool achieved)
    {
        TrainController train = null;
        IsTrainDeadController dead = null;
        Scene(() => (_, train, dead) = (Arena(-10f), Train(), TrainOutro()));
        Seconds(1f);
        (TallyController.timeValue, TallyController.timerRunning) = (time, true);
        train.TakeDamage(10f);
        StepUntil(() => train == null);
        Engine.Step(1);
        Assert.False(TallyController.timerRunning);
        Assert.Equal(achieved, SteamHost.IsAchieved("spookySpeedrun"));
        // Timeline after the train is gone. By 2.9 s the music has faded to 0.01–0.1, and the
        // outro transition appears between 2.9 and 3.1 s. 1.6 s later the clear sound and the
        // fade-out are playing. 1.2 s after that the fade-in is running with the scene still Test,
        // and Next loads within 0.6 s more.
        Seconds(2.9f);
        Assert.False(dead.outroTransition.activeSelf);
        Assert.InRange(Music.volume, 0.01f, 0.1f);
        Seconds(0.2f);
        Assert.True(dead.outroTransition.activeSelf);
        Seconds(1.6f);
        Assert.True(dead.clear.sound.isPlaying && dead.transition.currentState == SceneTransitionController.state.fadeout);
        Seconds(1.2f);
        Assert.True(dead.transition.currentState == SceneTransitionController.state.fadein && ActiveScene == "Test");
        Seconds(0.6f);
        Assert.Equal("Next", ActiveScene);
    }

    [Fact]
    public void TrashTriggerSpawnsBossWatcherAndTitleOnceAndTheMusicStopsWhenTheBossIsGone()
    {
        PlayerController player = null;
        Scene(() =>
        {
            (player, _) = (Arena(-10f), Obj("Bosses"));
            // The trigger sits at x 0. The boss must appear at newPos (20, 5), parented under
            // Bosses together with its watcher.
            var trigger = Zone<TrashBossTriggerController>(0f);
            (trigger.trashBoss, trigger.bossTitle, trigger.newPos) = (Engine.Prefab("trashBoss", g => g.tag = "Boss"), Fx("bossTitle"), new Vector2(20f, 5f));
            trigger.trashDeadCheck = Engine.Prefab("trashDeadCheck", g => g.AddComponent<IsTrashDeadController>());
        });
        // Music is playing before the fight so the fade after the boss dies can be measured.
        Music.clip = new AudioClip();
        Music.Play();
        Seconds(0.5f);
        // Nothing spawns until the player steps into the trigger.
        Assert.Empty(Spawned("trashBoss"));
        player.transform.position = Vector3.zero;
        Engine.Step(2);
        GameObject boss = Spawned("trashBoss").Single(), watcher = Spawned("trashDeadCheck").Single();
        Assert.True(boss.transform.position == V(20f, 5f) && boss.transform.parent.name == "Bosses" && watcher.transform.parent.name == "Bosses");
        // With time scale zero, no boss title appears during 1.4 s. Time resumes before the check
        // below.
        Time.timeScale = 0f;
        Seconds(1.4f);
        Assert.Empty(Spawned("bossTitle"));
        Seconds(0.2f);
        Time.timeScale = 1f;
        // Leaving and re-entering spawns no second boss and no second title.
        player.transform.position = V(-10f, 0f);
        Seconds(0.5f);
        player.transform.position = Vector3.zero;
        Seconds(0.5f);
        Assert.True(Spawned("trashBoss").Count == 1 && Spawned("bossTitle").Count == 1 && Music.volume == 1f);
        // Once the boss is destroyed, the watcher fades the music. After 2 s the volume is 0.1–0.2
        // and still playing. After 8 more seconds the volume is 0, playback has stopped, the clip
        // is cleared and the watcher has destroyed itself.
        Object.Destroy(boss);
        Seconds(2f);
        Assert.True(Music.volume > 0.1f && Music.volume < 0.2f && Music.isPlaying);
        Seconds(8f);
        Assert.True(Music.volume == 0f && !Music.isPlaying && Music.clip == null && watcher == null);
    }

    [Fact]
    public void TrashSegmentHurtsFlashesBurnsAndFallsAwayWithItsChildren()
    {
        PlayerController player = null;
        TrashBossSegmentController body = null, arm = null;
        Scene(() =>
        {
            (player, body, arm) = (Arena(0f), Boss<TrashBossSegmentController>(V(5f, 3f), 4f), Boss<TrashBossSegmentController>(V(5f, 5f), 5f));
            // The body has 4 health and the arm 5. The arm is parented under the body so it must
            // fall away with it.
            body.transform.SetParent(Obj("TrashBoss").transform, true);
            arm.transform.SetParent(body.transform, true);
            (body.contactDamage, body.fireDamage) = (1, 1f);
        });
        Seconds(0.5f);
        // A hit swaps in the flash material for less than 0.1 s.
        body.TakeDamage(1f);
        Assert.Same(body.flashMaterial, body.sprite.sharedMaterial);
        Seconds(0.1f);
        Assert.NotSame(body.flashMaterial, body.sprite.sharedMaterial);
        // Fire does nothing in its first 0.2 s, so health stays at 3 after the earlier hit. In the
        // next second it burns 2 more and goes out, and the player at x 0 keeps 4 health.
        body.onFire = true;
        Seconds(0.2f);
        Assert.Equal(3f, body.healthPoints);
        Seconds(1f);
        Assert.True(body.healthPoints == 1f && !body.onFire && player.healthPoints == 4);
        // Overlapping the player deals the contact damage of 1 within one frame.
        body.transform.position = player.transform.position;
        Engine.Step(1);
        Assert.Equal(3, player.healthPoints);
        body.transform.position = V(5f, 3f);
        // This hit takes the last point. The body and its child arm are both marked dead,
        // unparented, moved to the Dead layer and thrown upward faster than 10. Both are destroyed
        // within 2.1 s without hurting the player again.
        body.TakeDamage(1f);
        Seconds(0.2f);
        Assert.All(new[] { body, arm }, p => Assert.True(p.deathCheck && p.transform.parent == null && p.gameObject.layer == LayerMask.NameToLayer("Dead") && p.GetComponent<Rigidbody2D>().linearVelocity.y > 10f));
        Seconds(2.1f);
        Assert.True(body == null && arm == null && player.healthPoints == 3);
        NoErrors();
    }

    [Fact]
    public void TrashLidSpitsInPhasesAndTheTrashBreaksOnTheGround()
    {
        TrashLidController lid = null;
        Scene(() =>
        {
            (_, lid) = (Arena(-10f), Boss<TrashLidController>(V(5f, 8f), 10f));
            (lid.anim, lid.spit2, lid.trashSpawnTime, lid.shouldSpitTime) = (lid.gameObject.AddComponent<Animator>(), Sfx(lid), 1f, 2f);
            lid.trash = Engine.Prefab("trash", g =>
            {
                TrashProjectileController t = g.AddComponent<TrashProjectileController>();
                (t.rb, g.AddComponent<BoxCollider2D>().isTrigger, t.groundhit) = (g.AddComponent<Rigidbody2D>(), true, Fx("groundhit"));
            });
        });
        var seen = new HashSet<GameObject>();
        var phases = new List<bool>();
        for (int i = 0; i < 60 * 4; i++)
        {
            // The flag is read before the step, so trash spawned during a frame is checked against
            // the phase the frame began in.
            bool spitting = lid.anim.GetBool("shouldSpit");
            Engine.Step(1);
            // New trash appears only while spitting and always at x 3.5, 1.5 left of the lid.
            Assert.All(Spawned("trash").Where(seen.Add), t => Assert.True(spitting && Mathf.Abs(t.transform.position.x - 3.5f) < 0.01f));
            if (phases.Count == 0 || phases[^1] != lid.anim.GetBool("shouldSpit")) phases.Add(lid.anim.GetBool("shouldSpit"));
        }
        // Over 4 s the spit flag goes off, on, off, on. Four to six trash pieces and two to six
        // ground hits appear, and the first piece is gone by the end.
        Assert.Equal(new[] { false, true, false, true }, phases);
        Assert.InRange(seen.Count, 4, 6);
        Assert.InRange(Spawned("groundhit").Count, 2, 6);
        Assert.True(seen.First() == null);
        NoErrors();
    }

    /// <summary>
    /// Runs at 60 and 120 fps to show that the suction cycle and the lunges follow time, not frame
    /// count.
    /// </summary>
    [Theory]
    [InlineData(60)]
    [InlineData(120)]
    public void TrashSuckerTogglesAPullTowardTheTorsoWhichLungesAtThePlayer(int fps)
    {
        PlayerController player = null;
        TrashSuckerController sucker = null;
        TrashTorsoController torso = null;
        Scene(() =>
        {
            (player, torso, sucker) = (Arena(0f), Boss<TrashTorsoController>(V(40f, 0f), 10f), Boss<TrashSuckerController>(V(8f, 3f), 10f));
            (torso.rb, torso.landshake, torso.land, torso.jump) = (torso.gameObject.AddComponent<Rigidbody2D>(), torso.gameObject.AddComponent<CinemachineImpulseSource>(), Sfx(torso), Sfx(torso));
            (torso.rb.freezeRotation, torso.rb.gravityScale, torso.lungeDir, torso.lungeCooldown, torso.castDistance) = (true, 4f, new Vector2(5f, 15f), 2f, 0.2f);
            (sucker.sucker, sucker.shouldSuckTime, sucker.jitterStrength) = (Sfx(sucker), 2f, 0.1f);
            // Box size 10 x 4 at offset (-4, -3) from the sucker at (8, 3) covers x -1 to 9 and y
            // -2 to 2, so the player at the origin is inside.
            var box = Obj("SuckArea", sucker).AddComponent<BoxCollider2D>();
            (box.isTrigger, box.size, box.offset) = (true, new Vector2(10f, 4f), V(-4f, -3f));
            (box.gameObject.AddComponent<TrashSuckAreaController>().torso, _) = (torso.gameObject, Obj("Wind", sucker));
        });
        var lunges = new List<Vector2>();
        var suction = new List<bool>();
        for (int i = 0; i < fps * 4; i++)
        {
            var before = torso.currentState;
            Engine.Step(1, 1f / fps);
            bool on = sucker.transform.Find("SuckArea").gameObject.activeSelf;
            // Samples twice a second at the quarter marks. At 60 fps these are frames 15, 45, 75
            // and so on, giving eight samples over 4 s.
            if (i % (fps / 2) == fps / 4) suction.Add(on && sucker.transform.Find("Wind").gameObject.activeSelf && sucker.sucker.sound.isPlaying);
            if (before == TrashTorsoController.state.idle && torso.currentState == TrashTorsoController.state.lunge) lunges.Add(torso.rb.linearVelocity);
            // Two seconds in, the pull has moved the player from x 0 to between 1 and 2.
            if (i == fps * 2 - 1) Assert.InRange(player.transform.position.x, 1f, 2f);
        }
        // Suction alternates each second, starting off. The area, the wind and the sound switch on
        // and off together.
        Assert.Equal(new[] { false, false, true, true, false, false, true, true }, suction);
        // Each move from idle to lunge sets velocity (-5, 15), which is lungeDir with x flipped
        // toward the player on the left. This happens three to five times, and the torso's scale
        // never flips.
        Assert.InRange(lunges.Count(v => v == new Vector2(-5f, 15f)), 3, 5);
        Assert.True(lunges.All(v => v.x <= 0f) && torso.transform.localScale.x == 1f);
        NoErrors();
    }
}
