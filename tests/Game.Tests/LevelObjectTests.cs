/*
 * Builds small scenes through the shared TestBase helpers and checks how each level object reacts
 * to the player, to other bodies and to time passing. The early tests build loose GameObjects
 * inside Scene. The later tests go through InLevel, which adds a TemporaryObjects holder, ground
 * and a PlayerController kept in the player field. MovePlayer and Span then drive those scenes
 * frame by frame. Each test builds its scene once, then only teleports transforms, sets velocities
 * or presses keys, steps the engine and asserts on positions, states, sounds and spawned children.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine.Events;

/// <summary>Level objects, triggers and the ambient and decorative motion helpers.</summary>
public class LevelObjectTests : TestBase
{
    /// <summary>
    /// Makes a box-collider body with gravity off, so it stays wherever a test puts it. Passing
    /// dynamic false makes it kinematic, which the boat test uses so that its controller, not
    /// physics, moves it. The tag decides whether triggers treat the body as the player.
    /// </summary>
    static GameObject Body(string name, Vector3 pos, string tag = "Untagged", bool dynamic = true)
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.position = pos;
        var rb = go.AddComponent<Rigidbody2D>();
        rb.gravityScale = 0f;
        if (!dynamic) rb.bodyType = RigidbodyType2D.Kinematic;
        go.AddComponent<BoxCollider2D>();
        return go;
    }

    [Fact]
    public void ObjectTriggerFiresOnFirstPlayerEntryOnly()
    {
        // These locals are declared outside Scene because the setup lambda assigns them and the
        // asserts read them after the scene exists.
        ObjectTriggerController trigger = null;
        GameObject player = null;
        int fired = 0;
        Scene(() =>
        {
            trigger = Trigger<ObjectTriggerController>(Vector3.zero);
            // The event is created during setup so that the listener added after Scene has an
            // object to attach to.
            trigger.triggerEvent = new UnityEvent();
            player = Body("Player", new Vector3(5, 0, 0), "Player");
        });
        trigger.triggerEvent.AddListener(() => fired++);
        // The player enters, leaves and re-enters, with three frames each so physics can report
        // the overlap change; only the first entry may raise the event, so the count must end at
        // one.
        player.transform.position = Vector3.zero;
        Engine.Step(3);
        player.transform.position = new Vector3(5, 0, 0);
        Engine.Step(3);
        player.transform.position = Vector3.zero;
        Engine.Step(3);
        Assert.Equal(1, fired);
    }

    [Fact]
    public void ObjectAreaStaysActiveUntilEveryPlayerLeaves()
    {
        ObjectAreaController areaTrigger = null;
        GameObject a = null, b = null, other = null;
        Scene(() =>
        {
            areaTrigger = Trigger<ObjectAreaController>(Vector3.zero);
            areaTrigger.area = new GameObject("Area");
            // The area starts hidden and must be shown only while Player-tagged bodies overlap the
            // trigger.
            areaTrigger.area.SetActive(false);
            a = Body("P1", new Vector3(5, 0, 0), "Player");
            b = Body("P2", new Vector3(-5, 0, 0), "Player");
            // The crate overlaps the trigger from the start but is untagged, so the first check
            // proves that other bodies never activate the area.
            other = Body("Crate", Vector3.zero);
        });
        Engine.Step(2);
        Assert.False(areaTrigger.area.activeSelf);
        a.transform.position = Vector3.zero;
        b.transform.position = Vector3.zero;
        Engine.Step(2);
        Assert.True(areaTrigger.area.activeSelf);
        // With P2 still inside, the area must stay active after P1 leaves; it hides only once both
        // have left, so the controller tracks every player rather than the last exit.
        a.transform.position = new Vector3(5, 0, 0);
        Engine.Step(2);
        Assert.True(areaTrigger.area.activeSelf);
        b.transform.position = new Vector3(-5, 0, 0);
        Engine.Step(2);
        Assert.False(areaTrigger.area.activeSelf);
    }

    [Fact]
    public void ObjectDestroyRemovesTheObjectAfterItsDelay()
    {
        ObjectDestroyController d = null;
        Scene(() =>
        {
            d = new GameObject("Smoke").AddComponent<ObjectDestroyController>();
            d.destroyTime = 1f;
            d.gameObject.AddComponent<Animator>();
        });
        // The frame counts bracket the 1-second destroyTime: 50 frames is still before it and 65
        // frames after. Unity's overloaded null check then reports the destroyed component as
        // null.
        Engine.Step(50);
        Assert.True(d != null);
        Engine.Step(15);
        Assert.True(d == null);
    }

    [Fact]
    public void CheckpointTriggerRecordsPositionAndClearsTheOthers()
    {
        CheckpointTriggerController first = null, second = null;
        GameObject player = null;
        Scene(() =>
        {
            // The player starts on the first checkpoint and then moves onto the second. The static
            // HasCheckpoint and LastCheckpointPosition keep the latest one, and marking the second
            // clears the first's checkpointCheck.
            first = Trigger<CheckpointTriggerController>(new Vector3(10, 0, 0));
            second = Trigger<CheckpointTriggerController>(new Vector3(20, 2, 0));
            player = Body("Player", new Vector3(10, 0, 0), "Player");
        });
        Engine.Step(2);
        Assert.True(first.checkpointCheck);
        player.transform.position = new Vector3(20, 2, 0);
        Engine.Step(2);
        Assert.True(CheckpointTriggerController.HasCheckpoint);
        Assert.Equal(new Vector3(20, 2, 0), CheckpointTriggerController.LastCheckpointPosition);
        Assert.True(second.checkpointCheck);
        Assert.False(first.checkpointCheck);
    }

    [Fact]
    public void ConveyorPullsATouchingBodyTowardItsSpeed()
    {
        GameObject crate = null;
        Scene(() =>
        {
            // The belt is a 20-wide collider with no rigidbody. With moveRight false, the falling
            // crate resting on it must end at a horizontal velocity of -5 and have travelled left
            // past x -1.
            var belt = new GameObject("Belt");
            belt.AddComponent<BoxCollider2D>().size = new Vector2(20, 1);
            belt.AddComponent<ConveyerController>().moveRight = false;
            crate = Body("Crate", new Vector3(0, 1, 0));
            crate.GetComponent<Rigidbody2D>().gravityScale = 1f;
        });
        Engine.Step(120);
        Rigidbody2D rb = crate.GetComponent<Rigidbody2D>();
        Assert.Equal(-5f, rb.linearVelocityX, 2);
        Assert.True(crate.transform.position.x < -1f);
    }

    [Fact]
    public void BoatSailsRightOnceWhenThePlayerBoards()
    {
        BoatController boat = null;
        GameObject player = null;
        Scene(() =>
        {
            // The boat is kinematic so that the landing player cannot push it. Speed 3 over a
            // duration of 1 gives the 3 units of travel the asserts expect.
            boat = Body("Boat", Vector3.zero, dynamic: false).AddComponent<BoatController>();
            boat.boatSpeed = 3f;
            boat.boatDuration = 1f;
            player = Body("Player", new Vector3(0, 5, 0), "Player");
        });
        // Thirty frames with the player still in the air prove that the boat waits for someone to
        // board.
        Engine.Step(30);
        Assert.Equal(0f, boat.transform.position.x);
        player.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(0, -10);
        Engine.Step(120);
        Assert.Equal(3f, boat.transform.position.x, 1);
        // Dropping the player onto the boat a second time must not start another voyage, so the
        // boat stays at x 3.
        player.transform.position = boat.transform.position + new Vector3(0, 5, 0);
        player.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(0, -10);
        Engine.Step(120);
        Assert.Equal(3f, boat.transform.position.x, 1);
    }

    [Fact]
    public void AmbientMotionMovesEachObjectItsOwnWay()
    {
        FloatEffectController floater = null;
        FlytrapController swaying = null, pinned = null;
        GhostController ghost = null;
        FadeInController fade = null;
        Scene(() =>
        {
            floater = new GameObject("Float").AddComponent<FloatEffectController>();
            // With this speed and duration, the floater's vertical swing over 120 frames must span
            // 0.9 to 1 unit.
            floater.floatSpeed = 1f;
            floater.floatDuration = 0.5f;
            floater.disableRotation = true;
            swaying = new GameObject("Flytrap").AddComponent<FlytrapController>();
            swaying.sprite = swaying.gameObject.AddComponent<SpriteRenderer>();
            // The flytrap that has a Rigidbody2D must stay at x 0. The one without sways over a
            // 1.3 to 1.4 unit range and flips its sprite along the way.
            pinned = new GameObject("Stem").AddComponent<FlytrapController>();
            pinned.sprite = pinned.gameObject.AddComponent<SpriteRenderer>();
            pinned.gameObject.AddComponent<Rigidbody2D>().gravityScale = 0f;
            // The ghost has a zero local position under a parent at y 10, so its world y must keep
            // moving while staying within hoverHeight of 10.
            var parent = new GameObject("Offset");
            parent.transform.position = new Vector3(0, 10, 0);
            ghost = new GameObject("Ghost").AddComponent<GhostController>();
            ghost.transform.SetParent(parent.transform, false);
            fade = new GameObject("Fade").AddComponent<FadeInController>();
            // The sprite's own alpha of 0.8 is the fade target: one frame after start it must be
            // near zero, and 120 frames later back at 0.8.
            fade.gameObject.AddComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.8f);
        });
        Engine.Step(1);
        Assert.True(fade.GetComponent<SpriteRenderer>().color.a < 0.1f);
        // Each min starts above and each max below any value the objects reach, so the first
        // reading replaces them.
        float minY = 9f, maxY = -9f, minX = 9f, maxX = -9f, ghostMin = 99f, ghostMax = -99f;
        bool flipped = false;
        for (int i = 0; i < 120; i++)
        {
            Engine.Step(1);
            minY = Mathf.Min(minY, floater.transform.localPosition.y);
            maxY = Mathf.Max(maxY, floater.transform.localPosition.y);
            minX = Mathf.Min(minX, swaying.transform.position.x);
            maxX = Mathf.Max(maxX, swaying.transform.position.x);
            flipped |= swaying.sprite.flipX;
            ghostMin = Mathf.Min(ghostMin, ghost.transform.position.y);
            ghostMax = Mathf.Max(ghostMax, ghost.transform.position.y);
        }
        Assert.InRange(maxY - minY, 0.9f, 1.001f);
        Assert.InRange(maxX - minX, 1.3f, 1.401f);
        Assert.True(flipped);
        Assert.Equal(0f, pinned.transform.position.x);
        Assert.True(ghostMax > ghostMin);
        Assert.InRange(ghostMin, 10f - ghost.hoverHeight - 0.001f, 10f + ghost.hoverHeight);
        Assert.InRange(ghostMax, 10f - ghost.hoverHeight, 10f + ghost.hoverHeight + 0.001f);
        Assert.Equal(0.8f, fade.GetComponent<SpriteRenderer>().color.a, 2);
    }

    [Fact]
    public void DecorativeMotionOrbitsLocksAndShakes()
    {
        OrbitEffectController orbit = null;
        LockRotationEffectController locked = null;
        ShakeController shake = null;
        PerLetterFloat letters = null;
        Scene(() =>
        {
            // After 60 frames the orbiter must sit 2 units from orbitCenter and below its y of 1.
            orbit = new GameObject("Orbit").AddComponent<OrbitEffectController>();
            orbit.orbitCenter = new Vector3(1, 1, 0);
            orbit.orbitSpeed = 90f;
            locked = new GameObject("Lock").AddComponent<LockRotationEffectController>();
            // fixedRotation is applied to all three Euler axes, as the later (30, 30, 30) check
            // expects.
            locked.fixedRotation = 30f;
            shake = new GameObject("Shake").AddComponent<ShakeController>();
            // The position stays at (3, 3) until shakeCheck is set. After that, one frame moves it
            // away by more than zero and no more than shakeAmount.
            shake.shakeAmount = 0.5f;
            shake.transform.position = new Vector3(3, 3, 0);
            var title = new GameObject("Title", typeof(RectTransform));
            title.AddComponent<TMPro.TextMeshProUGUI>().text = "Go";
            letters = title.AddComponent<PerLetterFloat>();
        });
        Engine.Step(60);
        Assert.Equal(2f, Vector3.Distance(orbit.transform.localPosition, orbit.orbitCenter), 3);
        Assert.True(orbit.transform.localPosition.y < 1f);
        Assert.Equal(new Vector3(30, 30, 30), locked.transform.eulerAngles);
        Assert.Equal(new Vector3(3, 3, 0), shake.transform.position);
        shake.shakeCheck = true;
        Engine.Step(1);
        Vector3 offset = shake.transform.position - new Vector3(3, 3, 0);
        Assert.True(offset.magnitude > 0f && offset.magnitude <= 0.5f);
        // With timeScale at 0, the letters must keep moving, so the per-letter float does not
        // depend on scaled time.
        Time.timeScale = 0f;
        // TextMeshPro builds four vertices per character, so vertices 0 and 1 belong to the first
        // letter of "Go" and vertex 4 to the second.
        Vector3[] Verts() => letters.GetComponent<TMPro.TMP_Text>().textInfo.meshInfo[0].mesh.vertices;
        (float low, float high) = Span(400, () => Verts()[0].y);
        // The first vertex must swing past both -4.9 and 4.9 yet span at most about 10, which is
        // an amplitude near 5.
        Assert.True(low < -4.9f && high > 4.9f && high - low <= 10.001f);
        // Vertex 1 stays exactly 1 unit above vertex 0, so each letter's quad moves as a whole.
        // The differing vertex 4 shows that each letter has its own offset.
        Assert.Equal(Verts()[0].y + 1f, Verts()[1].y, 3);
        Assert.NotEqual(Verts()[0].y, Verts()[4].y);
    }

    /// <summary>
    /// Set by InLevel and replaced by tests that respawn the player; MovePlayer and the level tests
    /// read it.
    /// </summary>
    PlayerController player;

    // A level holding the "TemporaryObjects" holder, ground, the player at `at` and what `make` builds.
    T InLevel<T>(Vector3 at, System.Func<T> make)
    {
        T made = default;
        Scene(() =>
        {
            // Tests count this holder's children to see the effects that controllers spawn.
            new GameObject("TemporaryObjects");
            Scenes.Ground(new Vector3(0, -1, 0), new Vector2(80, 1));
            player = Scenes.Player(at);
            // make runs in the same setup as the player and ground, so its objects start on the
            // same first frame.
            made = make();
        });
        return made;
    }

    void MovePlayer(float x, float y, int frames)
    {
        // Teleports the player instead of walking it, then steps the engine so that triggers see
        // the new overlap.
        player.transform.position = new Vector3(x, y, 0);
        Engine.Step(frames);
    }

    // Steps `frames` frames; the lowest and highest value read after each.
    static (float, float) Span(int frames, System.Func<float> read)
    {
        // Starting from the float extremes lets the first read set both bounds. With zero frames,
        // the pair stays (MaxValue, MinValue).
        float low = float.MaxValue, high = float.MinValue;
        for (int i = 0; i < frames; i++)
        {
            Engine.Step(1);
            float v = read();
            (low, high) = (Mathf.Min(low, v), Mathf.Max(high, v));
        }
        return (low, high);
    }

    static BubbleController Bubble(Vector3 pos)
    {
        // Builds a 2x2 kinematic trigger bubble. The test expects it to become a dynamic, solid
        // 1x1 body while carrying the player, and to return to this setup at its start position
        // after popping.
        var b = Trigger<BubbleController>(pos);
        b.collider = b.GetComponent<BoxCollider2D>();
        b.collider.size = new Vector2(2, 2);
        b.rb = b.gameObject.AddComponent<Rigidbody2D>();
        b.rb.gravityScale = 0f;
        (b.pop, b.start, b.move) = (Snd(null, "Pop"), Snd(null, "Start"), Snd(null, "Move"));
        b.popParticle = Engine.Prefab("PopParticle");
        (b.bubbleSpeed, b.bubbleDuration) = (3f, 2f);
        return b;
    }

    [Fact]
    public void BubbleCarriesThePlayerUpBouncesAndPopsHome()
    {
        BubbleController b = null;
        BubbleController a = InLevel(new Vector3(-5, 0, 0), () =>
        {
            // This ledge above bubble b is the ceiling that b bounces off.
            Scenes.Ground(new Vector3(4, 6, 0), new Vector2(4, 1));
            b = Bubble(new Vector3(4, 3, 0));
            return Bubble(new Vector3(0, 1, 0));
        });
        Engine.Step(2);
        // Entering bubble a captures the player. Twenty-nine frames later, a must have risen to
        // between 2.3 and 2.6, with the player within 0.3 of it and in the djump state.
        MovePlayer(0, 1, 1);
        Assert.True(a.rb.bodyType == RigidbodyType2D.Dynamic && !a.collider.isTrigger && a.collider.size == Vector2.one);
        Engine.Step(29);
        Assert.InRange(a.transform.position.y, 2.3f, 2.6f);
        Assert.True(Vector3.Distance(player.transform.position, a.transform.position) < 0.3f);
        Assert.Equal(PlayerController.state.djump, player.currentState);
        // Holding d steers the carrying bubble right. The loop then waits up to 60 frames for it
        // to reach b, whose body leaves kinematic once it is entered.
        InputHost.Press("<Keyboard>/d");
        Engine.Step(10);
        Assert.True(a.rb.linearVelocityX > 0.5f);
        for (int i = 0; i < 60 && b.rb.bodyType == RigidbodyType2D.Kinematic; i++) Engine.Step(1);
        InputHost.Release("<Keyboard>/d");
        Engine.Step(2);
        // Two frames after the handover, bubble a is back at its start and restored to a 2x2
        // kinematic trigger.
        Assert.Equal(new Vector3(0, 1, 0), a.transform.position);
        Assert.True(a.collider.isTrigger && a.rb.bodyType == RigidbodyType2D.Kinematic && a.collider.size == new Vector2(2, 2));
        // -1 marks the bounce off the ceiling; the bubble never passes through it.
        (float low, float high) = Span(55, () => b.rb.linearVelocityY < -20f ? -1f : b.transform.position.y);
        // A high below 5.05 shows that b stayed under the ledge, and the -1 marker shows that the
        // bounce happened.
        Assert.True(low == -1f && high < 5.05f);
        // After the bounce, b must pop within 20 frames and launch the player upward faster than
        // 15.
        for (int i = 0; i < 20 && b.rb.bodyType == RigidbodyType2D.Dynamic; i++) Engine.Step(1);
        Assert.True(b.rb.bodyType == RigidbodyType2D.Kinematic && player.rb.linearVelocityY > 15f);
    }

    [Fact]
    public void CraneHoldsThePlayerCarriesItRightAndDropsItOnce()
    {
        CraneController crane = InLevel(new Vector3(-5, 0, 0), () =>
        {
            // The grab trigger is 2x2 and the hook sits 1 unit below the crane. A caught player is
            // held at the hook, and the crane carries it craneRange units right at craneSpeed.
            var c = Trigger<CraneController>(new Vector3(0, 4, 0));
            c.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
            c.hookPos = Scenes.Object("Hook", new Vector3(0, 3, 0), c.transform).transform;
            c.impulse = c.gameObject.AddComponent<CinemachineImpulseSource>();
            (c.grab, c.move, c.drop) = (Snd(null, "Grab"), Snd(null, "Move"), Snd(null, "Drop"));
            (c.craneSpeed, c.craneRange) = (4f, 6f);
            return c;
        });
        Engine.Step(2);
        MovePlayer(0, 4, 2);
        Assert.Equal(PlayerController.state.fall, player.currentState);
        // Grabbing plays the grab sound and raises an impulse of force 2.
        Assert.True(crane.grab.sound.isPlaying && crane.impulse.lastImpulseForce == 2f);
        // For 45 frames after the grab, the crane stays at x 0 with the player held near the hook.
        Engine.Step(45);
        Assert.Equal(0f, crane.transform.position.x);
        Assert.True(Vector3.Distance(player.transform.position, new Vector3(0, 3, 0)) < 0.2f);
        // The crane disables its collider at the moment it drops the player, so this loop runs up
        // to 300 frames until that happens.
        for (int i = 0; i < 300 && crane.GetComponent<Collider2D>().enabled; i++) Engine.Step(1);
        Assert.Equal(6f, crane.transform.position.x, 1);
        Assert.Equal(6f, player.transform.position.x, 0);
        Assert.True(crane.drop.sound.isPlaying && player.rb.linearVelocityY < 0f);
        // The dropped player lands on the ground at y 0. The crane neither returns nor grabs
        // again.
        Engine.Step(60);
        Assert.Equal(0f, player.transform.position.y, 1);
        Assert.Equal(6f, crane.transform.position.x, 1);
    }

    [Fact]
    public void LilyPadDriftsAndDipsWhenLandedOn()
    {
        LilyPadController pad = InLevel(new Vector3(-5, 0, 0), () =>
        {
            // The pad and its sprite child both start at x 5; only the sprite is expected to move.
            var p = Scenes.Object("Pad", new Vector3(5, 0, 0)).AddComponent<LilyPadController>();
            p.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(3, 1);
            p.sprite = Scenes.Object("PadSprite", new Vector3(5, 0, 0), p.transform).transform;
            p.creek = Snd(null, "Creek");
            return p;
        });
        (float minX, float maxX) = Span(210, () => pad.sprite.position.x);
        // Idle drift keeps the sprite between roughly 4.7 and 5.3 with no vertical change.
        Assert.True(minX > 4.69f && minX < 4.75f && maxX > 5.25f && maxX < 5.31f);
        Assert.Equal(0f, pad.sprite.position.y);
        // Dropping the player from y 2 dips the sprite to between -0.2 and -0.15. The sprite
        // returns to 0 within 30 frames, and the creek sound plays exactly once.
        player.transform.position = new Vector3(5, 2, 0);
        (float lowY, _) = Span(30, () => pad.sprite.position.y);
        Assert.InRange(lowY, -0.2f, -0.15f);
        Assert.Equal(0f, pad.sprite.position.y);
        Assert.Equal(1, pad.creek.sound.oneShotCount);
    }

    [Fact]
    public void FloatFlowerGivesLowGravityForFifteenSecondsThenReturns()
    {
        FloatFlowerController flower = InLevel(new Vector3(-5, 0, 0), () =>
        {
            var f = Trigger<FloatFlowerController>(new Vector3(3, 0, 0));
            f.sprite = f.gameObject.AddComponent<SpriteRenderer>();
            f.itemPopup = Engine.Prefab("ItemPopup");
            (f.equip, f.blink) = (Snd(null, "Equip"), Snd(null, "Blink"));
            (f.dampSpeed, f.offsetX, f.offsetY) = (10f, 1f, 1f);
            return f;
        });
        Engine.Step(30);
        // Before pickup, the flower settles at y 0.5 above its spawn point at 0.
        Assert.Equal(0.5f, flower.transform.position.y, 2);
        // Pickup turns on lowGravity, sets the gravity scale to baseGravity times
        // lowGravityMultiplier, plays the equip sound and adds one popup under TemporaryObjects.
        MovePlayer(3, 0, 3);
        Assert.True(player.lowGravity && flower.equip.sound.isPlaying);
        Assert.Equal(player.baseGravity * player.lowGravityMultiplier, player.rb.gravityScale);
        Assert.Equal(1, GameObject.Find("TemporaryObjects").transform.childCount);
        Hold("<Keyboard>/a", 60, 60);
        // While the player moves left, the flower trails 1 unit behind and flips its x scale to
        // -1.
        Assert.Equal(player.transform.position.x - 1f, flower.transform.position.x, 1);
        Assert.Equal(-1f, flower.transform.localScale.x);
        Engine.Step(600);
        int blinks = 0;
        // Span is used here only to step the engine; the lambda counts the frames in which the
        // sprite is hidden, which must be 80 to 90 of 170.
        Span(170, () => blinks += flower.sprite.enabled ? 0 : 1);
        Assert.InRange(blinks, 80, 90);
        Engine.Step(15);
        // When the effect ends, lowGravity is off and the flower returns to its spawn x of 3.
        Assert.False(player.lowGravity);
        Assert.Equal(3f, flower.transform.position.x);
        Object.Destroy(player.gameObject);
        Engine.Step(1);
        // A respawned player standing on the flower gets low gravity again, and destroying the
        // flower removes it at once.
        player = Scenes.Player(new Vector3(3, 0, 0));
        Engine.Step(2);
        Assert.True(player.lowGravity);
        Object.Destroy(flower.gameObject);
        Engine.Step(1);
        Assert.False(player.lowGravity);
        Object.Destroy(player.gameObject);
        Engine.Step(1);
        // Creating and destroying a flower with no player in the scene must not log any errors.
        flower = Trigger<FloatFlowerController>(new Vector3(3, 0, 0));
        Engine.Step(1);
        Object.Destroy(flower.gameObject);
        Engine.Step(1);
        NoErrors();
    }

    [Fact]
    public void WaterLowersGravityMufflesTheMixerAndSplashes()
    {
        var mixer = new UnityEngine.Audio.AudioMixer();
        GameObject crate = null;
        WaterController water = InLevel(new Vector3(-5, 0, 0), () =>
        {
            crate = Body("Crate", new Vector3(8, 6, 0));
            var w = Trigger<WaterController>(new Vector3(5, 1, 0));
            w.GetComponent<BoxCollider2D>().size = new Vector2(10, 2);
            w.mixer = mixer;
            var splash = w.gameObject.AddComponent<WaterSplashController>();
            (splash.waterSplash, splash.surfaceLevel, splash.splash2) = (Engine.Prefab("Splash"), 1f, Snd(null, "Splash"));
            return w;
        });
        Transform temp = GameObject.Find("TemporaryObjects").transform;
        // Returns -1 when the mixer lacks LowpassCutoff, so a missing parameter fails the 22000
        // checks.
        float Cutoff() => mixer.GetFloat("LowpassCutoff", out float v) ? v : -1f;
        Engine.Step(10);
        Assert.Equal(22000f, Cutoff());
        // The water box spans y 0 to 2. Entering from above turns on lowGravity and spawns the
        // first splash at (5, 2), on the top edge.
        MovePlayer(5, 3, 20);
        Assert.True(player.lowGravity);
        Assert.Equal(new Vector3(5, 2, 0), temp.GetChild(0).position);
        // The falling crate splashes too, so non-player bodies also trigger splashes.
        crate.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(0, -20);
        Engine.Step(15);
        Assert.Equal(2, temp.childCount);
        Engine.Step(200);
        // While the player stays submerged, the cutoff eases down into the 800 to 900 range.
        Assert.InRange(Cutoff(), 800f, 900f);
        // Launching the player out ends low gravity and adds a third splash. The cutoff then
        // climbs back toward 22000, and destroying the water restores 22000 exactly.
        player.rb.linearVelocity = new Vector2(0, 30);
        Engine.Step(10);
        Assert.False(player.lowGravity);
        Assert.Equal(3, temp.childCount);
        Engine.Step(30);
        Assert.InRange(Cutoff(), 12000f, 21900f);
        Object.Destroy(water.gameObject);
        Engine.Step(1);
        Assert.Equal(22000f, Cutoff());
    }

    [Fact]
    public void HealingCardHealsBelowFourAndCanBeResetAfterARoomReload()
    {
        GameObject room = null;
        HealingCardController card = InLevel(new Vector3(-5, 0, 0), () =>
        {
            room = new GameObject("Room");
            var c = Trigger<HealingCardController>(new Vector3(3, 0, 0));
            c.transform.SetParent(room.transform);
            c.cardRenderer = c.gameObject.AddComponent<SpriteRenderer>();
            (c.healText, c.card) = (Engine.Prefab("HealText"), Snd(null, "Card"));
            (c.flipDuration, c.flipInterval, c.floatSpeed, c.floatAmount) = (0.2f, 0.5f, 8f, 0.3f);
            (c.genieEffectDuration, c.genieSmoothTime) = (0.5f, 0.1f);
            return c;
        });
        (float lowY, float highY) = Span(30, () => card.transform.position.y);
        (_, float turn) = Span(30, () => card.transform.eulerAngles.y);
        // The idle card must bob more than 0.4 vertically and turn about its y axis.
        Assert.True(highY - lowY > 0.4f && turn > 1f);
        player.maxHealthPoints = 5;
        // Touching the card heals, plays the card sound, disables the collider and spawns heal
        // text about 1 unit above the card.
        MovePlayer(3, 0, 3);
        Assert.Equal(4, player.healthPoints);
        Assert.True(card.card.sound.isPlaying && !card.GetComponent<Collider2D>().enabled);
        Assert.True(Vector3.Distance(new Vector3(3, 1, 0), GameObject.Find("TemporaryObjects").transform.GetChild(0).position) < 0.31f);
        Engine.Step(6);
        // Six frames into the genie effect, the card has shrunk and faded.
        Assert.True(card.transform.localScale.x < 0.9f && card.cardRenderer.color.a < 0.9f);
        // The room is hidden while the player is away and then shown again. ResetCard restores
        // full scale and re-enables pickup, so a second touch heals from 2 to 3, after which the
        // card destroys itself within 40 frames.
        room.SetActive(false);
        MovePlayer(-5, 0, 2);
        room.SetActive(true);
        card.ResetCard();
        Engine.Step(2);
        Assert.Equal(Vector3.one, card.transform.localScale);
        player.healthPoints = 2;
        MovePlayer(3, 0, 3);
        Assert.Equal(3, player.healthPoints);
        Engine.Step(40);
        Assert.True(card == null);
    }

    static FishTotemController Totem(Vector3 pos)
    {
        var totem = Trigger<FishTotemController>(pos);
        totem.sprite = totem.gameObject.AddComponent<SpriteRenderer>();
        totem.floatEffect = totem.gameObject.AddComponent<FloatEffectController>();
        totem.impulse = totem.gameObject.AddComponent<CinemachineImpulseSource>();
        (totem.whiteScreen, totem.hitCircle) = (Engine.Prefab("WhiteScreen"), Engine.Prefab("HitCircle"));
        totem.totemCollect = Snd(null, "TotemCollect");
        return totem;
    }

    [Fact]
    public void FishTotemIsCollectedCirclesThePlayerAndIsLostOnDeath()
    {
        FishTotemController totem = InLevel(new Vector3(-5, 0, 0), () =>
        {
            Scenes.Managers();
            // This second totem at x 30 is never touched, so it must not react.
            Totem(new Vector3(30, 0, 0));
            return Totem(new Vector3(3, 0, 0));
        });
        player.sprites.sprite.sortingOrder = 5;
        Engine.Step(2);
        MovePlayer(3, 0, 2);
        // Collecting freezes time, sets foundTotem, records the collectTotem achievement, raises
        // an impulse of force 3 and spawns two effects.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(TallyController.foundTotem && SteamHost.IsAchieved("collectTotem"));
        Assert.True(totem.totemCollect.sound.isPlaying && !totem.floatEffect.enabled && totem.impulse.lastImpulseForce == 3f);
        Assert.Equal(2, GameObject.Find("TemporaryObjects").transform.childCount);
        (float minDx, float maxDx) = Span(120, () => totem.transform.position.x - player.transform.position.x);
        // The collected totem circles the player, passing more than 3 units to each side.
        Assert.True(minDx < -3f && maxDx > 3f);
        (float lowOrder, float highOrder) = Span(60, () => totem.sprite.sortingOrder * (totem.transform.localScale.x > 1f ? 1 : -1));
        // The lambda signs the sorting order by scale: order 4 while the scale is at most 1 and 15
        // while it is above 1.
        Assert.True(lowOrder == -4 && highOrder == 15);
        Assert.True(TallyController.foundTotem);
        // After the 4-point hit, the totem is lost: foundTotem clears, and the totem floats again
        // at scale one.
        player.TakeDamage(4, false, false);
        Engine.Step(3);
        Assert.False(TallyController.foundTotem);
        Assert.True(totem.floatEffect.enabled && totem.transform.localScale == Vector3.one);
    }

    static ParallaxController Layer(string name)
    {
        // Each layer sits under a parent named after it, so a trigger's newParallax string can
        // select it by that name. Smoothing off makes it snap, and infiniteHorizontal lets it
        // wrap.
        var layer = Scenes.Object("Layer", Vector3.zero, new GameObject(name).transform).AddComponent<ParallaxController>();
        layer.gameObject.AddComponent<SpriteRenderer>();
        layer.transform.localScale = new Vector3(20, 10, 1);
        (layer.smoothCheck, layer.infiniteHorizontal) = (false, true);
        return layer;
    }

    [Fact]
    public void ParallaxFollowsTheCameraWrapsAndSwitchesByTrigger()
    {
        ParallaxController sky = null, hills = null;
        Camera cam = InLevel(new Vector3(0, -20, 0), () =>
        {
            (sky, hills) = (Layer("Sky"), Layer("Hills"));
            // The trigger at y 20 enables Sky. The one at y 40 enables Hills and disables its
            // previousParallax, Sky.
            Trigger<ParallaxTriggerController>(new Vector3(0, 20, 0)).newParallax = "Sky";
            var toHills = Trigger<ParallaxTriggerController>(new Vector3(0, 40, 0));
            (toHills.newParallax, toHills.previousParallax) = ("Hills", "Sky");
            return Scenes.Camera(Vector3.zero);
        });
        Engine.Step(1);
        // Both layers start disabled until a trigger fires.
        Assert.False(sky.enabled || hills.enabled);
        MovePlayer(0, 20, 2);
        Assert.True(sky.enabled && !hills.enabled);
        cam.transform.position = new Vector3(4, 2, -10);
        Engine.Step(1);
        // A camera at (4, 2) puts the sky at (2, 1), half the camera offset, while the disabled
        // hills stay put.
        Assert.Equal(new Vector3(2, 1, 0), sky.transform.position);
        Assert.Equal(Vector3.zero, hills.transform.position);
        cam.transform.position = new Vector3(50, 2, -10);
        Engine.Step(1);
        // At camera x 50, the sky sits at 45 instead of the 25 that half-following would give,
        // because infiniteHorizontal moves it.
        Assert.Equal(45f, sky.transform.position.x, 3);
        MovePlayer(0, 40, 2);
        Assert.True(hills.enabled && !sky.enabled);
        float hillsX = hills.transform.position.x;
        cam.transform.position = new Vector3(54, 2, -10);
        Engine.Step(1);
        Assert.Equal(45f, sky.transform.position.x, 3);
        // The disabled sky no longer follows, while the hills move 2 for a camera step of 4.
        Assert.Equal(hillsX + 2f, hills.transform.position.x, 3);
        hills.smoothCheck = true;
        cam.transform.position = new Vector3(58, 2, -10);
        // With smoothing on, the hills need many frames to reach the same half-follow of the next
        // 4-unit step.
        Engine.Step(90);
        Assert.Equal(hillsX + 4f, hills.transform.position.x, 2);
        sky.enabled = true;
        Engine.Step(1);
        Assert.Equal(45f, sky.transform.position.x, 3);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void SeamlessBackgroundScrollsOnceSeenAndRecyclesTheLeftSegment(bool mainCamera)
    {
        Transform[] segs = null;
        Camera cam = null;
        SeamlessBackgroundController bg = InLevel(Vector3.zero, () =>
        {
            // The camera starts far from the segments at -10, 0 and 10. The theory runs once with
            // the main camera and once with an untagged one.
            cam = Scenes.Camera(new Vector3(100, 0, 0));
            if (!mainCamera) cam.gameObject.tag = "Untagged";
            var row = new GameObject("Row").transform;
            segs = new[] { -10f, 0f, 10f }.Select(x => Scenes.Object("Seg", new Vector3(x, 0, 0), row).AddComponent<SpriteRenderer>().transform).ToArray();
            foreach (Transform t in segs) t.localScale = new Vector3(10, 5, 1);
            var b = new GameObject("Background").AddComponent<SeamlessBackgroundController>();
            b.layers = new[] { new SeamlessBackgroundController.Layer { parent = row, speed = 2f, parallax = 0.5f } };
            return b;
        });
        Engine.Step(30);
        bg.layerSpeedMult = 5f;
        Engine.Step(30);
        // Until the row is seen, even a raised layerSpeedMult moves nothing, so segment 0 stays at
        // -10.
        Assert.Equal(-10f, segs[0].position.x);
        cam.transform.position = new Vector3(0, 0, -10);
        Engine.Step(60);
        // Once the camera sees the row, 60 frames move segment 1 from 0 to about -5.
        Assert.Equal(-5f, segs[1].position.x, 1);
        // left is the view's left edge minus viewPadding. The loop runs until segment 0 has been
        // recycled to a non-negative x.
        float left = cam.ViewportToWorldPoint(new Vector3(0, 0.5f, 0)).x - bg.viewPadding;
        for (int i = 0; i < 600 && segs[0].position.x < 0f; i++) Engine.Step(1);
        // At that moment, segment 1's left edge (centre minus half of 10) lies just inside left.
        Assert.InRange(segs[1].position.x - 5f, left - 0.2f, left);
        // The recycled segment is placed one segment width plus 0.01 to the right of segment 2.
        Assert.Equal(segs[2].position.x + 10.01f, segs[0].position.x, 2);
    }

    [Fact]
    public void TimelineTriggerPlaysItsDirectorOnPlayerEntry()
    {
        TimelineTriggerController cutscene = InLevel(Vector3.zero, () =>
        {
            var t = Trigger<TimelineTriggerController>(new Vector3(6, 0, 0));
            t.director = t.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>();
            return t;
        });
        Engine.Step(10);
        // The graph is built once at start, but the director must not play until the player enters
        // at x 6.
        Assert.Equal(1, cutscene.director.graphBuilds);
        Assert.NotEqual(UnityEngine.Playables.PlayState.Playing, cutscene.director.state);
        MovePlayer(6, 0, 2);
        Assert.Equal(UnityEngine.Playables.PlayState.Playing, cutscene.director.state);
    }

    [Fact]
    public void MusicZoneFadesOutThenSwapsTheClipOnce()
    {
        var (calm, storm, boss) = (new AudioClip(), new AudioClip(), new AudioClip());
        AudioSource music = InLevel(Vector3.zero, () =>
        {
            Scenes.Managers();
            var first = Trigger<MusicChangeTrigger>(Vector3.zero);
            (first.newClip, first.clipVolume) = (storm, 0.7f);
            var second = Trigger<MusicChangeTrigger>(new Vector3(6, 0, 0));
            (second.newClip, second.clipVolume) = (boss, 0.5f);
            return Music;
        });
        (music.clip, music.volume) = (calm, 1f);
        Engine.Step(4);
        // The first zone sits on the player's start, so within 4 frames the music is already storm
        // at 0.7 and playing.
        Assert.True(music.clip == storm && music.volume == 0.7f && music.isPlaying);
        Engine.Step(90);
        MovePlayer(6, 0, 31);
        Assert.Same(storm, music.clip);
        // Thirty-one frames into the second zone, storm is still playing while its volume fades to
        // between 0.15 and 0.25.
        Assert.InRange(music.volume, 0.15f, 0.25f);
        Engine.Step(30);
        // Once the fade ends, the boss clip plays at 0.5. Returning to the first zone for 60
        // frames keeps boss, so each zone swaps only once.
        Assert.True(music.clip == boss && music.volume == 0.5f);
        MovePlayer(0, 0, 60);
        Assert.Same(boss, music.clip);
    }
}
