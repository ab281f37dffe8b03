/*
 * Exercises the run tally through scene changes, the speedrun timer display, the scoreboard that
 * counts up and saves a finished level, and the tutorial's ending. The scoreboard tests share one
 * helper that writes kills, deaths and time into the static tally and then loads a scoreboard
 * scene built in code. Each test reads TallyController's static fields and SaveManager.Instance
 * directly, so the order of writes before a scene load matters. The asserted money, time strings
 * and scene names pin down the rates and formats these controllers use.
 */
using Steamworks.Data;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>The run tally, the speedrun timer, the level-complete scoreboard and the tutorial end.</summary>
public class ScoringTests : TestBase
{
    /// <summary>
    /// Gives each controller a working TextMeshProUGUI label on a fresh RectTransform object, so no
    /// prefab is needed.
    /// </summary>
    static TMP_Text Text(string name) => new GameObject(name, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();

    [Fact]
    public void TallyPaysForKillsTotemAndDeathsAndTimesUnpausedPlay()
    {
        PlayerController player = null;
        // A scene with only the managers, used to check that the tally and its timer survive a
        // scene load.
        Engine.RegisterScene("Next", () => Scenes.Managers());
        Scene(() =>
        {
            Scenes.Managers();
            Scenes.Ground(new Vector3(0, -1, 0), new Vector2(20, 1));
            player = Scenes.Player(Vector3.zero);
        });
        // Thirty steps pass with the timer never resumed, so time must still read exactly zero.
        Engine.Step(30);
        Assert.Equal(0f, TallyController.timeValue);
        TallyController tally = Object.FindAnyObjectByType<TallyController>();
        tally.ResumeTimer();
        // Halving the time scale is part of the check: the range below is what the timer reaches
        // over these 66 steps at this scale.
        Time.timeScale = 0.5f;
        Engine.Step(66);
        Assert.InRange(TallyController.timeValue, 1.08f, 1.11f);
        Assert.Equal(1, TallyController.timeSeconds);
        // While the game is paused, kills set directly do not show in GetMoney yet, and the timer
        // only creeps inside the wider range.
        Hold("<Keyboard>/escape", 1, 0);
        TallyController.SetKill(10);
        Engine.Step(60);
        Assert.True(PauseMenuController.gamePaused && TallyController.GetMoney() == 0);
        Assert.InRange(TallyController.timeValue, 1.08f, 1.14f);
        InputHost.Press("<Keyboard>/escape");
        Engine.Step(2);
        // Ten kills pay 20 once play resumes, which is 2 per kill.
        Assert.Equal(20, TallyController.GetMoney());
        player.TakeDamage(4, false, false);
        Engine.Step(3);
        // One death takes 2 back: 20 - 2 = 18.
        Assert.True(TallyController.deathValue == 1 && TallyController.GetMoney() == 18);
        (TallyController.foundTotem, TallyController.deathValue) = (true, 5);
        // The timer is paused before the load so the time after the load can be compared for
        // equality.
        tally.PauseTimer();
        float paused = TallyController.timeValue;
        SceneManager.LoadScene("Next");
        Engine.Step(30);
        // The next scene's managers must not add a second tally; the existing one carries time and
        // money across.
        Assert.Single(Object.FindObjectsByType<TallyController>(FindObjectsSortMode.None));
        Assert.True(TallyController.timeValue == paused && TallyController.GetMoney() == 31);
        // Resetting zeroes the whole seconds at once, with no step needed.
        tally.ResetTimer();
        Assert.Equal(0, TallyController.timeSeconds);
        TallyController.SetKill(1);
        // A second RemoveKill at zero leaves the count at 0 rather than going below it.
        TallyController.RemoveKill();
        TallyController.RemoveKill();
        Assert.Equal(0, TallyController.GetKillCount());
        // Even a negative count written directly comes out as 1 after one AddKill.
        TallyController.SetKill(-3);
        TallyController.AddKill();
        Assert.Equal(1, TallyController.GetKillCount());
    }

    [Fact]
    public void SpeedrunTimerShowsTheTallyTimeOnlyWhenTheOptionIsOn()
    {
        SpeedrunTimerController timer = null;
        OptionsController options = null;
        Scene(() =>
        {
            options = new GameObject("Options").AddComponent<OptionsController>();
            timer = new GameObject("Timer").AddComponent<SpeedrunTimerController>();
            (timer.text, timer.visual) = (Text("TimerText"), new GameObject("TimerPanel"));
        });
        // 65.5 seconds reads "01:05.500": minutes, seconds and milliseconds.
        TallyController.timeValue = 65.5f;
        Engine.Step(2);
        // With the option off by default, the label, the panel and the text all stay empty.
        Assert.False(timer.text.enabled || timer.visual.activeSelf || timer.text.text != "");
        options.SetSpeedrunTimer(true);
        Engine.Step(1);
        Assert.True(timer.text.enabled && timer.visual.activeSelf);
        Assert.Equal("01:05.500", timer.text.text);
        options.SetSpeedrunTimer(false);
        // Turning the option off hides both at once, with no step in between.
        Assert.False(timer.text.enabled || timer.visual.activeSelf);
    }

    // A level with the run's tally, then the scoreboard scene loaded over it.
    static ScoreboardController Scoreboard(int kills, float time)
    {
        ScoreboardController board = null;
        // The scenes the scoreboard may move on to are registered empty, so the tests only check
        // which one ends up active.
        foreach (string s in new[] { "spookyLevelLoader", "timeAttack", "credits" }) Engine.RegisterScene(s, () => { });
        Engine.RegisterScene("Scoreboard", () =>
        {
            new GameObject("GameController").AddComponent<GameController>();
            board = new GameObject("Scoreboard").AddComponent<ScoreboardController>();
            (board.killNumber, board.timeNumber, board.moneyNumber, board.deathNumber) = (Text("Kills"), Text("Time"), Text("Money"), Text("Deaths"));
            (board.totem = new GameObject("Totem")).SetActive(false);
            board.transition = Scenes.Fade<SceneTransitionController>("Fade");
            (board.victory = new GameObject("Victory").AddComponent<AudioSource>()).volume = 1f;
            (board.explode, board.click, board.ching) = (Scenes.Sound("Explode"), Scenes.Sound("Click"), Scenes.Sound("Ching"));
            board.nextScene = board.gameObject.AddComponent<SceneController>();
            // Names credits as the next scene; the first scoreboard test still ends in
            // spookyLevelLoader, so the target is not taken from this field alone.
            board.nextScene.newScene = "credits";
        });
        TallyController.SetKill(kills);
        (TallyController.deathValue, TallyController.timeValue, TallyController.timeSeconds) = (1, time, (int)time);
        SceneManager.LoadScene("Scoreboard");
        Engine.Step(2);
        return board;
    }

    [Fact]
    public void ScoreboardCountsUpSavesTheMoneyAndLoadsTheNextLevel()
    {
        // Marking the tutorial done sets up the save from which finishing this level stores level
        // 2.
        SaveManager.Instance.MarkTutorialComplete();
        Scene(() => Scenes.Managers(), "Level");
        Engine.Step(1);
        Object.FindAnyObjectByType<TallyController>().ResumeTimer();
        ScoreboardController board = Scoreboard(10, 65.5f);
        // Loading the scoreboard stops the timer that was resumed above.
        Assert.False(TallyController.timerRunning);
        Engine.Step(200);
        // Kills and deaths are counted first, while the time label is still zero.
        Assert.Equal("10 00:00:00 1", $"{board.killNumber.text} {board.timeNumber.text} {board.deathNumber.text}");
        Assert.False(board.totem.activeSelf);
        // The money label counts up until it reaches 10 kills × 2 − 1 death × 2 = $18; the loop is
        // capped at 900 steps.
        for (int i = 0; i < 900 && board.moneyNumber.text != "$18"; i++) Engine.Step(1);
        // By then the time has also finished, shown as hours:minutes:seconds with the fraction
        // dropped.
        Assert.Equal("00:01:05", board.timeNumber.text);
        Engine.Step(30);
        foreach (TMP_Text t in new[] { board.killNumber, board.timeNumber, board.moneyNumber })
            Assert.Equal(Vector3.one, t.transform.localScale);
        // The labels' punch scale has settled back to one, and the tally time has been cleared for
        // the next run.
        Assert.Equal(0f, TallyController.timeValue);
        for (int i = 0; i < 200 && board.transition.currentState != SceneTransitionController.state.fadein; i++) Engine.Step(1);
        // Money, the advanced level and the cleared kill count are all saved by the time the
        // fade-in starts.
        Assert.True(SaveManager.Instance.GetMoney() == 18 && SaveManager.Instance.GetCurrentLevel() == 2 && TallyController.GetKillCount() == 0);
        Engine.Step(30);
        // The victory sound is being faded down from 1 during the transition.
        Assert.InRange(board.victory.volume, 0.7f, 0.8f);
        Engine.Step(40);
        Assert.Equal("spookyLevelLoader", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TimeAttackScoreboardSkipsAheadAndSubmitsTheTime()
    {
        Scene(() => Scenes.Managers(), "Level");
        Engine.Step(1);
        (TallyController.timeAttackMode, TallyController.timeAttackLevel, TallyController.foundTotem) = (true, 2, true);
        ScoreboardController board = Scoreboard(30, 83.4567f);
        Engine.Step(1);
        Assert.True(board.totem.activeSelf);
        // A skip finishes the running count at once: kills read 30 after two steps.
        board.SkipCurrentTally();
        Engine.Step(2);
        Assert.Equal("30", board.killNumber.text);
        Engine.Step(60);
        Assert.Equal("00:00:00", board.timeNumber.text);
        for (int i = 0; i < 30; i++)
        {
            // Repeated skips hurry the time and money counts to their ends.
            board.SkipCurrentTally();
            Engine.Step(10);
        }
        Assert.Equal("00:01:23 $110", board.timeNumber.text + " " + board.moneyNumber.text);
        LeaderboardEntry[] top = null;
        SteamController.Instance.FetchTopScores("TimeAttack_Level2", 5, e => top = e);
        // 83.4567 seconds is submitted as 83457, milliseconds rounded, on the level's time-attack
        // board.
        Assert.Equal(83457, Assert.Single(top).Score);
        Engine.Step(200);
        // Time attack banks the money but sets the current level to 0 and returns to the
        // time-attack scene.
        Assert.True(SaveManager.Instance.GetMoney() == 110 && SaveManager.Instance.GetCurrentLevel() == 0);
        Assert.Equal("timeAttack", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TutorialEndMarksTheSaveAndLeavesOnceTheTextIsDone()
    {
        TutorialEndController end = null;
        InventoryController inventory = null;
        AudioSource music = null;
        // The tutorial's exit target, registered empty.
        Engine.RegisterScene("flowerLevelLoader", () => { });
        Scene(() =>
        {
            Scenes.Managers();
            music = Music;
            music.volume = 1f;
            Scenes.Ground(new Vector3(0, -1, 0), new Vector2(20, 1));
            Scenes.Player(Vector3.zero);
            Scenes.Fade<SceneTransitionController>("Fade");
            inventory = new GameObject("Inventory").AddComponent<InventoryController>();
            (inventory.childCanvas, inventory.anim, inventory.open) = (new GameObject("Panel"), inventory.gameObject.AddComponent<Animator>(), Scenes.Sound("Open"));
            end = new GameObject("TutorialEnd").AddComponent<TutorialEndController>();
            end.sequence = Text("Tutorial").gameObject.AddComponent<TextSequenceController>();
            (end.sequence.messages, end.sequence.messageEvents, end.sequence.textSpeed, end.sequence.endDelay) = (new[] { "Bye" }, new MessageEvent[0], 20f, 0.5f);
            (end.scene = end.gameObject.AddComponent<SceneController>()).newScene = "flowerLevelLoader";
            (end.levelOutro = new GameObject("Outro")).SetActive(false);
            end.clear = Scenes.Sound("Clear");
        });
        Engine.Step(2);
        // The inventory is opened first, to check that the end closes it again.
        InputHost.Press("<Keyboard>/i");
        Engine.Step(2);
        Assert.True(inventory.childCanvas.activeSelf && !end.levelOutro.activeSelf);
        for (int i = 0; i < 120 && !end.levelOutro.activeSelf; i++) Engine.Step(1);
        // When the outro appears, the text is finished, the save is at level 1, the inventory is
        // closed and the player's base input map is on.
        Assert.True(end.sequence.hasFinishedText && SaveManager.Instance.GetCurrentLevel() == 1 && !inventory.childCanvas.activeSelf);
        Assert.True(Object.FindAnyObjectByType<PlayerController>().input.BaseMap.enabled);
        Engine.Step(100);
        Assert.True(end.clear.sound.isPlaying);
        var fade = Object.FindAnyObjectByType<SceneTransitionController>();
        // The clear sound plays as the screen fades out.
        Assert.Equal(SceneTransitionController.state.fadeout, fade.currentState);
        Engine.Step(72);
        Assert.Equal(SceneTransitionController.state.fadein, fade.currentState);
        Engine.Step(60);
        // The music has been eased down to about half its starting volume.
        Assert.InRange(music.volume, 0.45f, 0.55f);
        Engine.Step(70);
        Assert.Equal("flowerLevelLoader", SceneManager.GetActiveScene().name);
    }
}
