/*
 * Drives the time-attack menu through the engine host. Menu registers a level1 scene and then
 * builds a timeAttack scene with an event system, a title fade, a MenuTheme audio source, a
 * SceneController aimed at level1 and two level buttons. Each test steps one frame so the
 * controllers can read save and Steam state before the test checks lock visuals and leaderboard
 * text. It then calls TryStart or ExitToTitle and counts frames until the fade swaps the active
 * scene. The fields one, two and fade are set only inside Menu, so a test that reads them must
 * call Menu first.
 */
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>The time-attack menu: level select with its leaderboard, auto-scroll, exit.</summary>
public class TimeAttackMenuTests : TestBase
{
    /// <summary>
    /// Uses the same UI builder as InventoryShopSaveTests so both test classes lay out objects the
    /// same way; x is the horizontal offset.
    /// </summary>
    static GameObject Ui(string name, Transform parent, float x = 0f) => InventoryShopSaveTests.Ui(name, parent, x);

    /// <summary>
    /// Builds one level button and wires every field the controller reads: the lock image, the two
    /// labels switched by lock state, the leaderboard label and the start sound. Buttons sit 300
    /// apart by number, so level 1 is at x 0 and level 2 at x 300.
    /// </summary>
    static TimeAttackController LevelButton(int number, SceneController scene, Transform parent)
    {
        GameObject go = InventoryShopSaveTests.Button("Level " + number, parent, 300f * (number - 1));
        var level = go.AddComponent<TimeAttackController>();
        level.levelNumber = number;
        level.scene = scene;
        level.lockImage = Ui("Lock", go.transform).AddComponent<Image>();
        level.levelText = Ui("LevelText", go.transform);
        level.lockedText = Ui("LockedText", go.transform);
        level.leaderboardText = Ui("Board", go.transform).AddComponent<TextMeshProUGUI>();
        level.start = Scenes.Sound("Start", go.transform);
        return level;
    }

    /// <summary>
    /// Set inside Menu's scene callback, so they stay null until Menu has run.
    /// </summary>
    TimeAttackController one, two;
    TitleSceneTransitionController fade;

    void Menu()
    {
        // Registered before the scene is built so that the SceneController's newScene of level1
        // has a target when the fade ends.
        Engine.RegisterScene("level1", () => Scenes.Object("Level 1", Vector3.zero));
        Scene(() =>
        {
            Events();
            fade = Scenes.Fade<TitleSceneTransitionController>("Fade");
            // Must keep the name MenuTheme, because the start test looks it up by that name to
            // check the music was disabled.
            Scenes.Object("MenuTheme", Vector3.zero).AddComponent<AudioSource>();
            var scene = Scenes.Object("Scene", Vector3.zero).AddComponent<SceneController>();
            scene.newScene = "level1";
            Transform levels = Ui("Levels", null).transform;
            one = LevelButton(1, scene, levels);
            two = LevelButton(2, scene, levels);
        }, "timeAttack");
    }

    [Fact]
    public void AnOpenLevelStartsTimeAttackWhileALockedOneWaits()
    {
        // Completing the tutorial leaves level 1 open while level 2 stays locked.
        SaveManager.Instance.MarkTutorialComplete();
        // Times are milliseconds, shown as minutes:seconds.milliseconds: 61000 becomes 1:01.000
        // and 83456 becomes 1:23.456. The lower time ranks first, so the 61000 entry is number 1.
        SteamHost.AddEntry("TimeAttack_Level1", "Ann", 83456);
        SteamHost.AddEntry("TimeAttack_Level1", "Bob", 61000);
        Menu();
        // One frame lets each level controller apply its lock state and fill its board before
        // anything is read.
        Engine.Step(1);
        Assert.True(two.lockedText.activeSelf && !two.levelText.activeSelf);
        // A locked level shows its lock image at full alpha, and an open level hides it with alpha
        // 0 while the object stays active.
        Assert.Equal(1f, two.lockImage.color.a);
        Assert.True(one.levelText.activeSelf && !one.lockedText.activeSelf);
        Assert.Equal(0f, one.lockImage.color.a);
        string board = one.leaderboardText.text;
        Assert.StartsWith("<b> TOP 4 </b>", board);
        Assert.Contains(" 1. Bob", board);
        Assert.Contains(" 2. Ann", board);
        Assert.Contains("1:01.000", board);
        Assert.Contains("1:23.456", board);
        // No entries were posted for level 2, so its board shows the empty-board message.
        Assert.Equal("No times posted yet.\nBe the first!", two.leaderboardText.text);

        // Starting a locked level is refused and time-attack mode stays off.
        two.TryStart();
        Assert.False(TallyController.timeAttackMode);
        // Money is set to 40 first so the test can show that a successful start resets it to 0.
        TallyController.moneyValue = 40;
        one.TryStart();
        // A successful start clears the current event system, which blocks further menu input. It
        // also disables the menu music and turns on the time-attack flags for level 1.
        Assert.Null(EventSystem.current);
        Assert.False(GameObject.Find("MenuTheme").GetComponent<AudioSource>().enabled);
        Assert.True(TallyController.timeAttackMode && TallyController.timerRunning);
        Assert.Equal(1, TallyController.timeAttackLevel);
        Assert.Equal(0, TallyController.moneyValue);
        // After 135 frames the fade is still running and the menu scene is still active. Within
        // 130 more frames level1 has loaded.
        Engine.Step(135);
        Assert.Equal(SceneTransitionController.state.fadein, fade.currentState);
        Assert.Equal("timeAttack", ActiveScene);
        Engine.Step(130);
        Assert.Equal("level1", ActiveScene);
    }

    [Fact]
    public void WithoutSteamOrSaveTheLevelStaysLockedAndTheBoardOffline()
    {
        // Both managers are removed by name before the menu is built. Level 1 then stays locked,
        // its board shows the offline message and TryStart is refused.
        Object.DestroyImmediate(GameObject.Find("Steam Manager"));
        Object.DestroyImmediate(GameObject.Find("Save Manager"));
        Menu();
        Engine.Step(1);
        Assert.True(one.lockedText.activeSelf);
        Assert.Equal("Steam not available.\nLeaderboard offline.", one.leaderboardText.text);
        one.TryStart();
        Assert.False(TallyController.timeAttackMode);
    }

    [Fact]
    public void AutoScrollSlidesToTheSelectedLevelAndGrowsIt()
    {
        TimeAttackAutoScrollController auto = null;
        GameObject a = null, b = null, c = null;
        EventSystem events = null;
        Scene(() =>
        {
            events = Events();
            // The content root sits at anchored x 50 inside a viewport, with buttons A, B and C at
            // 0, 300 and 600.
            Transform levels = Ui("Levels", Ui("Viewport", null).transform, 50f).transform;
            a = InventoryShopSaveTests.Button("A", levels, 0f);
            b = InventoryShopSaveTests.Button("B", levels, 300f);
            c = InventoryShopSaveTests.Button("C", levels, 600f);
            auto = Ui("Scroll", null).AddComponent<TimeAttackAutoScrollController>();
            auto.contentRoot = (RectTransform)levels;
        });
        // A is selected and a frame is stepped first, so the move to C counts as a change of
        // selection.
        events.SetSelectedGameObject(a);
        Engine.Step(1);
        events.SetSelectedGameObject(c);
        // After 90 frames the content has slid to -600, the negative of C's offset. C is scaled to
        // 1.1 and A is back at 1; the precision arguments round to whole units and to two
        // decimals.
        Engine.Step(90);
        Assert.Equal(-600f, auto.contentRoot.anchoredPosition.x, 0);
        Assert.Equal(1.1f, c.transform.localScale.x, 2);
        Assert.Equal(1f, a.transform.localScale.x, 2);

        // Selecting A again returns the content to its starting x of 50, not to 0.
        events.SetSelectedGameObject(a);
        Engine.Step(90);
        Assert.Equal(50f, auto.contentRoot.anchoredPosition.x, 0);
        // SnapTo moves the content at once: B's offset of 300 gives exactly -300 with no frame
        // stepped.
        auto.SnapTo(b);
        Assert.Equal(-300f, auto.contentRoot.anchoredPosition.x);
    }

    [Fact]
    public void ExitLeavesTimeAttackModeAndReturnsToTheTitle()
    {
        TimeAttackExitController exit = null;
        // Gives the exit's SceneController, which points at title, a scene to load.
        Engine.RegisterScene("title", () => Scenes.Object("Title", Vector3.zero));
        Scene(() =>
        {
            exit = Scenes.Object("Exit", Vector3.zero).AddComponent<TimeAttackExitController>();
            exit.transition = Scenes.Fade<TitleSceneTransitionController>("Fade");
            exit.scene = Scenes.Object("Scene", Vector3.zero).AddComponent<SceneController>();
            exit.scene.newScene = "title";
        }, "timeAttack");
        // Forced on after the scene is built, so the test shows that ExitToTitle is what clears
        // the flag.
        TallyController.timeAttackMode = true;
        Engine.Step(1);
        // The fade starts and the flag clears during the call itself. The scene switches between
        // 50 and 70 frames later.
        exit.ExitToTitle();
        Assert.Equal(SceneTransitionController.state.fadein, exit.transition.currentState);
        Assert.False(TallyController.timeAttackMode);
        Engine.Step(50);
        Assert.Equal("timeAttack", ActiveScene);
        Engine.Step(20);
        Assert.Equal("title", ActiveScene);
    }
}
