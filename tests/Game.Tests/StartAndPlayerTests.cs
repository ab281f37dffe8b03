/*
 * Checks the title screen, scene loading, the game managers, the Steam wrapper and the player from
 * outside, by building scenes in code, advancing frames with Engine.Step and feeding keys or
 * gamepads through InputHost. The Arena and Title helpers build the shared starting states.
 * AdditiveLoad prepares a persistent scene plus a level, for the tests that swap one level for the
 * next. Most tests step a set number of frames and then assert on static tally or pause flags,
 * Time.timeScale, scene names or component fields, so each check depends on how many frames came
 * before it.
 */
using System.Linq;
using Steamworks.Data;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>The title start, scene flow, managers, Steam, the player, its input and pause.</summary>
public class StartAndPlayerTests : TestBase
{
    /// <summary>
    /// Builds the arena with Scene and returns the player it made. It steps two frames before
    /// returning, so the arena's objects have run their first updates before a test reads or drives
    /// them.
    /// </summary>
    internal static PlayerController Arena()
    {
        PlayerController player = null;
        // The player is assigned inside the builder lambda, so it is only non-null once Scene has
        // run the builder.
        Scene(() => player = Scenes.Arena(), "Arena");
        Engine.Step(2);
        return player;
    }

    /// <summary>
    /// Builds the title screen aimed at the scene named "Arena" and returns its start controller
    /// after one frame.
    /// </summary>
    static StartGameController Title()
    {
        StartGameController start = null;
        // The Arena builder is registered first so that a finished title start can load that scene
        // by name.
        Engine.RegisterScene("Arena", () => Scenes.Arena());
        Scene(() => start = Scenes.Title("Arena"), "Title");
        Engine.Step(1);
        return start;
    }

    // ---- start and title screen ----

    [Fact]
    public void ExitQuitsOnlyOnceTheTitleAllowsAStart()
    {
        // Exit right after the title appears must not quit, but it must quit once 125 frames have
        // passed. That same 125-frame wait is used throughout these tests before a start is
        // accepted.
        Title();
        ExitController exit = Object.FindAnyObjectByType<ExitController>();
        exit.Exit();
        Assert.False(Application.quitRequested);
        Engine.Step(125);
        exit.Exit();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void ExitIsIgnoredOnceTheStartIsUnderWayButForceExitQuits()
    {
        StartGameController start = Title();
        ExitController exit = Object.FindAnyObjectByType<ExitController>();
        Engine.Step(125);
        // Once StartGame has been accepted, a plain Exit must no longer quit, but ForceExit still
        // must.
        start.StartGame();
        exit.Exit();
        Assert.False(Application.quitRequested);
        exit.ForceExit();
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void TitleStartFadesThenLoadsTheArenaWithTheRunTimerRunning()
    {
        StartGameController start = Title();
        Engine.Step(125);
        // Both mode flags and killValue are set to non-default values first, so the asserts after
        // StartGame prove that the start resets them.
        TallyController.endlessMode = TallyController.timeAttackMode = true;
        TallyController.killValue = 5;
        start.StartGame();
        Assert.True(start.canStartCheck);
        // An accepted start also silences the rain sound, checked through its enabled flag.
        Assert.False(start.rain.sound.enabled);
        Assert.False(TallyController.endlessMode || TallyController.timeAttackMode);
        Assert.Equal(0, TallyController.killValue);
        // After 140 frames the transition is fading in but the title is still active. The arena
        // only appears after another 125 frames, so the load waits for the fade.
        Engine.Step(140);
        Assert.Equal(SceneTransitionController.state.fadein, start.transition.currentState);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Engine.Step(125);
        Assert.Equal("Arena", SceneManager.GetActiveScene().name);
        Assert.NotNull(Object.FindAnyObjectByType<PlayerController>());
        Assert.True(TallyController.timerRunning);
        // The run timer must be running in the arena and already hold a value between 4 and 5, so
        // a timer that stalled or restarted at load fails here.
        Assert.InRange(TallyController.timeValue, 4f, 5f);
    }

    [Fact]
    public void ExtraStartWaitsForTheTitleThenFadesAndLoadsTheExtraScene()
    {
        StartExtraController extra = null;
        // The Extra scene holds only a marker object, because this test checks the scene name and
        // nothing else.
        Engine.RegisterScene("Extra", () => Scenes.Object("Marker", Vector3.zero));
        Scene(() =>
        {
            StartGameController start = Scenes.Title("Arena");
            // The extra button is made a child of the start button's parent and given its own text
            // and start sound. It shares the title screen, transition and rain with the regular
            // start, so both paths drive the same fade.
            extra = Scenes.Ui("ExtraButton", start.transform.parent).gameObject.AddComponent<StartExtraController>();
            (extra.gameText, extra.titleScreen, extra.transition) = (Scenes.Ui("ExtraText", extra.transform), start.titleScreen, start.transition);
            (extra.start, extra.rain) = (Scenes.Sound("ExtraSound", extra.transform), start.rain);
            // The extra start loads through its own SceneController, whose newScene names the
            // registered Extra scene.
            extra.extra = Scenes.Object("ExtraLoader", Vector3.zero).AddComponent<SceneController>();
            extra.extra.newScene = "Extra";
        }, "Title");
        // A press before the 125-frame wait is ignored, shown by canStartCheck staying false.
        extra.StartGame();
        Assert.False(extra.canStartCheck);
        Engine.Step(125);
        TallyController.timeAttackMode = true;
        TallyController.killValue = 5;
        // Only timeAttackMode is set here, yet the assert checks both modes, because an accepted
        // start must clear whichever one was on.
        extra.StartGame();
        Assert.True(extra.canStartCheck);
        Assert.False(extra.rain.sound.enabled);
        Assert.False(TallyController.endlessMode || TallyController.timeAttackMode);
        Assert.Equal(0, TallyController.killValue);
        Engine.Step(140);
        Assert.Equal(SceneTransitionController.state.fadein, extra.transition.currentState);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Engine.Step(125);
        Assert.Equal("Extra", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StartIsIgnoredBeforeTheIntroAndAfterTheFirstPress()
    {
        StartGameController start = Title();
        // The first press comes before the intro wait and must leave canStartCheck false.
        start.StartGame();
        Assert.False(start.canStartCheck);
        Engine.Step(125);
        // This is the first accepted press. The next press is a duplicate, and because killValue
        // survives it, a second press cannot repeat the reset.
        start.StartGame();
        TallyController.killValue = 5;
        start.StartGame();
        Assert.Equal(5, TallyController.killValue);
    }

    [Fact]
    public void SceneSwitchHoldsActivationUntilProgressIsFull()
    {
        SceneController loader = null;
        Engine.RegisterScene("Next", () => Scenes.Object("Marker", Vector3.zero));
        Scene(() =>
        {
            loader = Scenes.Object("Loader", Vector3.zero).AddComponent<SceneController>();
            loader.newScene = "Next";
        });
        Engine.Step(1);
        // loadProgress is 0 straight after SwitchScene. After one frame it reads 1, yet the active
        // scene is still "Test", so activation waits one more frame after progress is full.
        loader.SwitchScene();
        Assert.Equal(0f, loader.loadProgress);
        Engine.Step(1);
        Assert.Equal(1f, loader.loadProgress);
        Assert.Equal("Test", SceneManager.GetActiveScene().name);
        Engine.Step(1);
        Assert.Equal("Next", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Marker"));
        // The loader lived in the old scene, so it is destroyed along with that scene.
        Assert.Null(GameObject.Find("Loader"));
    }

    // The player sits in the loaded persistent scene; Level1 (active) holds the loader for Level2.
    static SceneController AdditiveLoad(bool ground)
    {
        // loader is only set when Level1's registered builder runs, which is why the load is
        // stepped before loader is used.
        SceneController loader = null;
        Engine.RegisterScene("Level1", () =>
        {
            loader = Scenes.Object("Loader", Vector3.zero).AddComponent<SceneController>();
            loader.newScenes = new[] { "Level2" };
            loader.persistentScene = "Persistent";
            // Caps how long the loader waits for ground under the player before releasing it
            // anyway. The no-ground test depends on this cap.
            loader.maxSafetyWaitSeconds = 0.5f;
        });
        Engine.RegisterScene("Level2", () =>
        {
            // The ground is optional, so the same setup can test both the raycast hit and the
            // timeout path.
            if (ground) Scenes.Ground(new Vector3(0f, -5f, 0f), new Vector2(10f, 1f));
        });
        Scene(() => Scenes.Player(Vector3.zero), "Persistent");
        SceneManager.LoadSceneAsync("Level1", LoadSceneMode.Additive);
        // Two frames let the additive load of Level1 finish, so its scene can be made active and
        // its loader exists.
        Engine.Step(2);
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("Level1"));
        // Setting shouldLoadInstant on an already running loader is what starts the Level1 to
        // Level2 swap in these tests.
        loader.shouldLoadInstant = true;
        return loader;
    }

    [Fact]
    public void AdditiveLoadSwapsLevelsAndReleasesThePlayerOverGround()
    {
        SceneController loader = AdditiveLoad(true);
        Engine.Step(4);
        PlayerController player = Object.FindAnyObjectByType<PlayerController>();
        // Four frames into the swap the player's body is not simulated, so the player is held in
        // place while levels change.
        Assert.False(player.rb.simulated);
        Engine.Step(60);
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
        // After the swap Level2 is active, Level1 is unloaded and the persistent scene holding the
        // player stays loaded.
        Assert.False(SceneManager.GetSceneByName("Level1").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Persistent").isLoaded);
        Assert.True(player.rb.simulated);
        Assert.Equal(1f, loader.loadProgress);
        // The comparison uses Unity's overloaded ==, which reports a destroyed component as null.
        // The loader goes away with Level1.
        Assert.True(loader == null);
        // With ground present, the release must come from the raycast, never from the timeout
        // message.
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("Ground raycast timed out"));
    }

    [Fact]
    public void AdditiveLoadWithoutGroundReleasesThePlayerAfterTheSafetyWait()
    {
        SceneController loader = AdditiveLoad(false);
        // With no ground the player is still released within 60 frames, and the timeout message in
        // Engine.Logs shows the 0.5 second cap was used.
        Engine.Step(60);
        Assert.True(Object.FindAnyObjectByType<PlayerController>().rb.simulated);
        Assert.True(loader == null);
        Assert.Contains(Engine.Logs, l => l.Contains("Ground raycast timed out"));
    }

    [Fact]
    public void HitStopFreezesTimeForItsRealTimeWait()
    {
        GameController game = null;
        Scene(() => game = Scenes.Managers());
        Engine.Step(1);
        // Setting up the managers fixes the target frame rate at 240 and hides the cursor.
        Assert.Equal(240, Application.targetFrameRate);
        Assert.False(Cursor.visible);
        // After the TemporaryObjects container is destroyed, one frame is enough for it to be
        // recreated, so code that parents spawned objects there can expect it to exist.
        Object.DestroyImmediate(GameObject.Find("TemporaryObjects"));
        Engine.Step(1);
        Assert.NotNull(GameObject.Find("TemporaryObjects"));
        // Two calls in a row, 0.1 and then 1, still end up as one freeze. Time stays at 0 through
        // the first four frames, with hitStopWaitCheck set, and is back to 1 within eight frames.
        game.HitStop(0.1f);
        game.HitStop(1f);
        Assert.Equal(0f, Time.timeScale);
        Engine.Step(4);
        Assert.True(game.hitStopWaitCheck);
        Assert.Equal(0f, Time.timeScale);
        Engine.Step(4);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(game.hitStopWaitCheck);
    }

    [Fact]
    public void RumbleDrivesEachPadWithItsStrongestUnexpiredRequest()
    {
        Gamepad pad = InputHost.AddGamepad();
        GameController game = null;
        Scene(() => game = Scenes.Managers());
        Engine.Step(1);
        // Per motor the strongest unexpired request wins. Low is max(0.3, 0.6) = 0.6 and high is
        // max(0.9, 0.2) = 0.9, giving (0.6, 0.9).
        game.Rumble(0.3f, 0.9f, 0.5f);
        game.Rumble(0.6f, 0.2f, 0.1f);
        Assert.Equal((0.6f, 0.9f), (pad.LowFrequency, pad.HighFrequency));
        // After 12 frames the 0.1 request has expired and the 0.5 one has not, so the pad falls
        // back to (0.3, 0.9). After 25 more frames both have expired and it reads (0, 0).
        Engine.Step(12);
        Assert.Equal((0.3f, 0.9f), (pad.LowFrequency, pad.HighFrequency));
        Engine.Step(25);
        Assert.Equal((0f, 0f), (pad.LowFrequency, pad.HighFrequency));
    }

    [Fact]
    public void RumbleClampsAndStops()
    {
        Gamepad first = InputHost.AddGamepad(), second = InputHost.AddGamepad();
        GameController game = null;
        Scene(() => game = Scenes.Managers());
        Engine.Step(1);
        // Index 1 picks the second pad, and a low value of 2 is clamped to 1. Index 5 matches no
        // pad and changes nothing, which is why the first pad stays at zero.
        game.RumbleController(1, 2f, 0.5f, 1f);
        game.RumbleController(5, 1f, 1f, 1f);
        Assert.Equal((0f, 0f), (first.LowFrequency, first.HighFrequency));
        Assert.Equal((1f, 0.5f), (second.LowFrequency, second.HighFrequency));
        // StopRumbleImmediate zeroes the motors at once, without stepping a frame.
        game.StopRumbleImmediate();
        Assert.Equal((0f, 0f), (second.LowFrequency, second.HighFrequency));
    }

    [Fact]
    public void SoundWrapperSetsVolumeAndPitchAndMutesWhilePaused()
    {
        SoundEffects sfx = null, music = null;
        Scene(() =>
        {
            sfx = Scenes.Sound("Sfx");
            music = Scenes.Sound("Bypass");
            // bypassPause keeps this source audible while paused, which is what separates it from
            // the plain sound effect below.
            music.bypassPause = true;
        });
        sfx.sound.clip = new AudioClip();
        // With true as the second argument the pitch lands between 0.9 and 1.1, not at 1, and the
        // clip plays.
        sfx.PlaySound(0.4f, true);
        Assert.Equal(0.4f, sfx.sound.volume);
        Assert.InRange(sfx.sound.pitch, 0.9f, 1.1f);
        Assert.True(sfx.sound.isPlaying);
        // A one-shot sets volume and pitch exactly and counts one shot on the source.
        sfx.PlaySoundOneShotPitch(0.3f, 1.5f);
        Assert.Equal((0.3f, 1.5f, 1), (sfx.sound.volume, sfx.sound.pitch, sfx.sound.oneShotCount));
        PauseMenuController.gamePaused = true;
        // Muting follows PauseMenuController.gamePaused on the next frame, not at the moment the
        // flag changes.
        Engine.Step(1);
        Assert.True(sfx.sound.mute);
        Assert.False(music.sound.mute);
        PauseMenuController.gamePaused = false;
        Engine.Step(1);
        Assert.False(sfx.sound.mute);
    }

    [Fact]
    public void MusicFadesWithoutAPlayerAndPausesWithTimeButNotForHitStop()
    {
        PlayerController player = Arena();
        MusicController music = Object.FindAnyObjectByType<MusicController>();
        GameController game = Object.FindAnyObjectByType<GameController>();
        music.sound.Play();
        // Ten frames bring the music up to full volume while a player exists.
        Engine.Step(10);
        Assert.Equal(1f, music.sound.volume);
        // A hit stop must not pause the music. A plain time scale of 0 must pause it, and resuming
        // time must resume it.
        game.HitStop(0.5f);
        Engine.Step(2);
        Assert.True(music.sound.isPlaying);
        Engine.Step(40);
        Time.timeScale = 0f;
        Engine.Step(1);
        Assert.False(music.sound.isPlaying);
        Time.timeScale = 1f;
        Engine.Step(1);
        Assert.True(music.sound.isPlaying);
        // Once the player is destroyed the music fades, to between 0.01 and 0.2 after 30 frames.
        Object.Destroy(player.gameObject);
        Engine.Step(30);
        Assert.InRange(music.sound.volume, 0.01f, 0.2f);
    }

    [Fact]
    public void TemporaryMusicSwitchesAndRestoresTheSavedTrack()
    {
        Arena();
        MusicController music = Object.FindAnyObjectByType<MusicController>();
        AudioClip level = new AudioClip(), shop = new AudioClip();
        music.sound.clip = level;
        music.sound.volume = 0.7f;
        music.sound.Play();
        // Four frames later the level clip is still set, so the switch waits for a fade. By frame
        // 16 the shop clip is playing, looped, at volume 1.
        music.PlayTemporaryMusic(shop, 1.5f);
        Engine.Step(4);
        Assert.Equal(level, music.sound.clip);
        Engine.Step(12);
        Assert.Equal((shop, true, 1f), (music.sound.clip, music.sound.loop, music.sound.volume));
        // Restoring brings back both the saved clip and the saved volume of 0.7, not a default
        // volume.
        music.RestorePreviousMusic();
        Engine.Step(16);
        Assert.Equal((level, 0.7f), (music.sound.clip, music.sound.volume));
        // The temporary fade drops the volume to 0 and clears the clip. Twenty frames later the
        // volume is back at 1.
        music.FadeVolumeTemporarily(2f);
        Engine.Step(14);
        Assert.Equal((0f, null), (music.sound.volume, music.sound.clip));
        Engine.Step(20);
        Assert.Equal(1f, music.sound.volume);
    }

    [Fact]
    public void SteamWrapperKeepsAchievementsAndScoresAndPausesForTheOverlay()
    {
        Arena();
        SteamController steam = SteamController.Instance;
        Assert.True(SteamController.SteamAvailable);
        // The unlock is checked both in SteamHost and through the wrapper's own
        // IsAchievementLocked.
        steam.UnlockAchievement("defeatTuna");
        Assert.True(SteamHost.IsAchieved("defeatTuna"));
        Assert.False(steam.IsAchievementLocked("defeatTuna"));
        steam.SubmitTimeAttackScore("TimeAttack_Level1", 5000);
        // A second score of 6000 does not replace 5000. The board keeps one entry, with 5000.
        steam.SubmitTimeAttackScore("TimeAttack_Level1", 6000);
        LeaderboardEntry[] top = null;
        steam.FetchTopScores("TimeAttack_Level1", 4, e => top = e);
        Assert.Equal(5000, Assert.Single(top).Score);
        // Turning the overlay on pauses the game and marks the pause as caused by the overlay, and
        // turning it off undoes both at once.
        SteamHost.SetOverlay(true);
        PauseMenuController pause = Object.FindAnyObjectByType<PauseMenuController>();
        Assert.True(PauseMenuController.gamePaused && pause.pausedByOverlay);
        Assert.Equal(0f, Time.timeScale);
        SteamHost.SetOverlay(false);
        Assert.False(PauseMenuController.gamePaused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void SteamNotRunningLeavesEveryCallInert()
    {
        Engine.Start(steamRunning: false);
        SteamController steam = SteamController.Instance;
        Assert.False(SteamController.SteamAvailable);
        steam.UnlockAchievement("defeatTuna");
        Assert.True(steam.IsAchievementLocked("defeatTuna"));
        // top starts as an empty array, so the null check proves the callback ran and was given
        // null.
        LeaderboardEntry[] top = new LeaderboardEntry[0];
        steam.FetchTopScores("TimeAttack_Level1", 4, e => top = e);
        Assert.Null(top);
    }

    [Fact]
    public void OverlayLeavesAManualPauseInPlace()
    {
        Arena();
        // Escape pauses by hand. The overlay then opening and closing must not lift that pause,
        // and pausedByOverlay stays false.
        Hold("<Keyboard>/escape", 1);
        SteamHost.SetOverlay(true);
        SteamHost.SetOverlay(false);
        Assert.True(PauseMenuController.gamePaused);
        Assert.False(Object.FindAnyObjectByType<PauseMenuController>().pausedByOverlay);
    }

    // ---- the player and pause ----

    [Fact]
    public void PlayerWalksTowardItsInputAndStops()
    {
        PlayerController player = Arena();
        float x = player.transform.position.x;
        InputHost.Press("<Keyboard>/d");
        Engine.Step(30);
        Assert.Equal(PlayerController.state.walk, player.currentState);
        // After 30 frames of holding d, the horizontal speed lies between 9 and 10.01.
        Assert.InRange(player.rb.linearVelocity.x, 9f, 10.01f);
        Assert.Equal("Base Layer.fishWalk", Playing(player));
        InputHost.Release("<Keyboard>/d");
        Engine.Step(30);
        Assert.Equal(PlayerController.state.idle, player.currentState);
        Assert.InRange(player.rb.linearVelocity.x, -0.1f, 0.1f);
        // Releasing d brings the player back to idle, near zero speed, having moved more than
        // three units right.
        Assert.True(player.transform.position.x > x + 3f);
    }

    /// <summary>
    /// Returns the full state name of the layer 0 animation if it is one of the listed clips,
    /// otherwise null. IsName is tried on each prefixed name in turn.
    /// </summary>
    static string Playing(PlayerController player)
    {
        string[] names = { "fishIdle", "fishWalk", "fishJump", "fishJump2", "fishSpin", "fishTurn", "fishTaunt", "fishTaunt2", "fishTaunt3", "fishTaunt4", "fishFloat" };
        AnimatorStateInfo info = player.sprites.anim.GetCurrentAnimatorStateInfo(0);
        return names.Select(n => "Base Layer." + n).FirstOrDefault(info.IsName);
    }

    [Fact]
    public void PlayerJumpsFromTheGroundAndLands()
    {
        PlayerController player = Arena();
        float y = player.transform.position.y;
        Hold("<Keyboard>/space", 1);
        Engine.Step(4);
        // Four frames after the press the player has left the ground and risen more than half a
        // unit.
        Assert.False(player.groundCheck);
        Assert.Equal(PlayerController.state.jump, player.currentState);
        Assert.True(player.transform.position.y > y + 0.5f);
        Engine.Step(30);
        Assert.True(player.groundCheck);
        Assert.Equal(PlayerController.state.idle, player.currentState);
        // It lands back at its starting height to two decimal places.
        Assert.Equal(y, player.transform.position.y, 2);
    }

    [Fact]
    public void PlayerDoubleJumpsOncePlusItsExtraJumps()
    {
        PlayerController player = Arena();
        float y = player.transform.position.y;
        Hold("<Keyboard>/space", 1);
        Engine.Step(4);
        // A second press in mid-air gives a double jump, with upward speed above 15 and the spin
        // animation.
        Hold("<Keyboard>/space", 1);
        Assert.Equal(PlayerController.state.djump, player.currentState);
        Assert.True(player.rb.linearVelocity.y > 15f);
        Assert.Equal("Base Layer.fishSpin", Playing(player));
        Engine.Step(4);
        float vy = player.rb.linearVelocity.y;
        // A third press with no jumps left lowers the upward speed and spawns a FadeOutController
        // under TemporaryObjects.
        Hold("<Keyboard>/space", 1);
        Assert.True(player.rb.linearVelocity.y < vy);
        Assert.NotEmpty(GameObject.Find("TemporaryObjects").GetComponentsInChildren<FadeOutController>());
        Engine.Step(60);
        // With one extra jump, three presses in a row each leave the upward speed above 15.
        player.extraJumps = 1;
        Engine.Step(1);
        Hold("<Keyboard>/space", 1);
        Engine.Step(4);
        Hold("<Keyboard>/space", 1);
        Engine.Step(4);
        Hold("<Keyboard>/space", 1);
        Assert.True(player.rb.linearVelocity.y > 15f);
        // A press buffered just before landing jumps again from the ground as a plain jump.
        while (player.rb.linearVelocity.y > 0f || player.transform.position.y > y + 1f) Engine.Step(1);
        // The loop above stops once the player is falling and within one unit of its start height.
        // This press is held for four frames so that it carries into the landing.
        Hold("<Keyboard>/space", 1, 4);
        Assert.True(player.rb.linearVelocity.y > 0f);
        Assert.Equal(PlayerController.state.jump, player.currentState);
    }

    [Fact]
    public void PlayerTurnsOnTheGroundBeforeWalkingBack()
    {
        PlayerController player = Arena();
        // Ten frames of holding d make the player face right, so pressing a later forces a turn.
        Hold("<Keyboard>/d", 10);
        Assert.True(player.isFacingRight);
        InputHost.Press("<Keyboard>/a");
        Engine.Step(2);
        Assert.False(player.isFacingRight);
        // Facing flips within two frames of pressing a, together with the sprite's flipX. The turn
        // state then gives way to walking within ten frames.
        Assert.Equal(PlayerController.state.turn, player.currentState);
        Assert.True(player.sprites.sprite.flipX);
        Engine.Step(10);
        Assert.Equal(PlayerController.state.walk, player.currentState);
    }

    [Fact]
    public void PlayerTauntsWhileStandingAndHoldingDown()
    {
        PlayerController player = Arena();
        // Holding s while standing taunts within three frames, using any of the fishTaunt clips.
        // Releasing it returns to idle within two frames.
        InputHost.Press("<Keyboard>/s");
        Engine.Step(3);
        Assert.Equal(PlayerController.state.taunt, player.currentState);
        Assert.StartsWith("Base Layer.fishTaunt", Playing(player));
        InputHost.Release("<Keyboard>/s");
        Engine.Step(2);
        Assert.Equal(PlayerController.state.idle, player.currentState);
    }

    [Fact]
    public void PlayerTakesAHitAndIgnoresHitsInItsInvulnerability()
    {
        PlayerController player = Arena();
        // One point of damage leaves 3, so the player starts with 4. The hit sets the
        // invulnerability counter to its full time and knocks the player left and up.
        player.TakeDamage(1, false, true);
        Assert.Equal(3, player.healthPoints);
        Assert.Equal(player.iFrameTime, player.iFrameTimeCount);
        Assert.True(player.rb.linearVelocity.x < 0f && player.rb.linearVelocity.y > 0f);
        // This hit lands during invulnerability, so health stays at 3.
        player.TakeDamage(1, false, false);
        Assert.Equal(3, player.healthPoints);
        Engine.Step(65);
        // After 65 frames the player can be hit again. Two damage takes health from 3 to 1, and
        // with true as the second argument the upward speed is set to exactly jumpSpeed.
        player.TakeDamage(2, true, false);
        Assert.Equal(1, player.healthPoints);
        Assert.Equal(player.jumpSpeed, player.rb.linearVelocity.y);
    }

    [Fact]
    public void PlayerDiesAndIsGoneWithTheDeathCounted()
    {
        PlayerController player = Arena();
        // Four damage takes all of the player's health. The player object is gone within two
        // frames and one death is counted.
        player.TakeDamage(4, false, false);
        Engine.Step(2);
        Assert.True(player == null);
        Assert.Equal(1, TallyController.deathValue);
        // With one death on record, a kill count of 10 gives a money value of 18 on the next
        // frame.
        TallyController.killValue = 10;
        Engine.Step(1);
        Assert.Equal(18, TallyController.moneyValue);
    }

    [Fact]
    public void PlayerIgnoresInputWhileDisabledAndFloatsWithLowGravity()
    {
        PlayerController player = Arena();
        // For 0.5 seconds a held key is not read: moveX stays 0 after 20 frames and reads 1 after
        // 40.
        player.DisableInput(0.5f);
        InputHost.Press("<Keyboard>/d");
        Engine.Step(20);
        Assert.Equal(0f, player.moveX);
        Engine.Step(20);
        Assert.Equal(1f, player.moveX);
        player.lowGravity = true;
        Engine.Step(1);
        // The gravity scale follows the lowGravity flag on the next frame, in both directions.
        Assert.Equal(player.baseGravity * player.lowGravityMultiplier, player.rb.gravityScale);
        player.lowGravity = false;
        Engine.Step(1);
        Assert.Equal(player.baseGravity, player.rb.gravityScale);
        // DisableSprite hides the sprite immediately and shows it again within 35 frames.
        player.StartCoroutine(player.DisableSprite(0.5f));
        Assert.False(player.sprites.sprite.enabled);
        Engine.Step(35);
        Assert.True(player.sprites.sprite.enabled);
    }

    [Fact]
    public void PauseStopsTimeAndResumeRestoresIt()
    {
        PlayerController player = Arena();
        PauseMenuController pause = Object.FindAnyObjectByType<PauseMenuController>();
        Hold("<Keyboard>/escape", 1);
        Assert.True(PauseMenuController.gamePaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(pause.pauseMenu.activeSelf);
        // Pausing also turns off the player's base input map, and resuming turns it back on.
        Assert.False(player.input.BaseMap.enabled);
        Hold("<Keyboard>/escape", 1);
        Assert.False(PauseMenuController.gamePaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(pause.pauseMenu.activeSelf);
        Assert.True(player.input.BaseMap.enabled);
    }

    [Fact]
    public void ResumeLeavesMapsThatWereOffBeforeThePauseOff()
    {
        PlayerController player = Arena();
        // The shop map is off before the pause and must stay off after resuming, while the gun map
        // comes back. Resume therefore restores each map's own earlier state, not simply all of
        // them.
        player.input.ShopMap.Disable();
        Hold("<Keyboard>/escape", 1);
        Hold("<Keyboard>/escape", 1);
        Assert.True(player.input.GunMap.enabled);
        Assert.False(player.input.ShopMap.enabled);
    }

    [Fact]
    public void PauseReactionsMuteSoundStopTheTallyAndHoldAnEndingHitStop()
    {
        Arena();
        GameController game = Object.FindAnyObjectByType<GameController>();
        MusicController music = Object.FindAnyObjectByType<MusicController>();
        SoundEffects sfx = Object.FindObjectsByType<SoundEffects>(FindObjectsSortMode.None).First(s => s.name == "Swap");
        music.sound.Play();
        TallyController.timerRunning = true;
        // The pause comes while a 0.1 hit stop is still running. Twenty frames later the hit stop
        // has ended without raising the time scale back to 1.
        game.HitStop(0.1f);
        Hold("<Keyboard>/escape", 1);
        float time = TallyController.timeValue;
        TallyController.killValue = 3;
        Engine.Step(20);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(game.hitStopWaitCheck);
        Assert.True(sfx.sound.mute);
        Assert.False(music.sound.isPlaying);
        // While paused the timer holds its value, and moneyValue stays 0 even though killValue
        // changes.
        Assert.Equal((time, 0), (TallyController.timeValue, TallyController.moneyValue));
    }

    [Fact]
    public void FadeReachesItsStateInRealTime()
    {
        SceneTransitionController fade = null;
        Scene(() => fade = Scenes.Fade<SceneTransitionController>("Transition"));
        UnityEngine.UI.Image image = fade.GetComponent<UnityEngine.UI.Image>();
        // With the time scale at 0 the fade still runs, so it must be driven by real time. Alpha
        // reaches about half after 15 frames and 1 after 31.
        Time.timeScale = 0f;
        fade.currentState = SceneTransitionController.state.fadein;
        Engine.Step(15);
        Assert.InRange(image.color.a, 0.4f, 0.6f);
        Engine.Step(16);
        Assert.Equal(1f, image.color.a);
        // Fading out takes the same 31 frames to bring alpha back to 0.
        fade.currentState = SceneTransitionController.state.fadeout;
        Engine.Step(31);
        Assert.Equal(0f, image.color.a);
    }
}
