/*
 * Builds an options menu from loose UI components and checks how OptionsController loads, applies
 * and writes options.json under dataPath. It covers how the controller drives the audio mixer,
 * screen and quality settings and the gamepad rumble. It also covers rebinding the actions of a
 * PlayerInputController asset. NewSession restarts the engine on the same data path, so a fresh
 * menu proves what was persisted, and Saved reads the file back as JSON. The rebinding tests start
 * a rebind, tap keys through InputHost, then check effective binding paths, labels and the saved
 * override JSON.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using TMPro;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>Options load and apply, volume, display, toggles and reset, key rebinding, rebind button, delete save; the rumble option.</summary>
public class OptionsTests : TestBase
{
    static T Ui<T>(string name, Transform parent) where T : Component => Scenes.Object(name, Vector3.zero, parent).AddComponent<T>();

    /// <summary>The options menu as its scene holds it; its asset is a PlayerInputController's.</summary>
    static OptionsController Options()
    {
        Transform root = Scenes.Object("Options Menu", Vector3.zero).transform;
        OptionsController o = root.gameObject.AddComponent<OptionsController>();
        o.mixer = new AudioMixer { name = "Mixer" };
        o.sfxSlider = Ui<Slider>("SFX Slider", root);
        o.musicSlider = Ui<Slider>("Music Slider", root);
        o.fullscreenToggle = Ui<Toggle>("Fullscreen", root);
        o.rumbleToggle = Ui<Toggle>("Rumble", root);
        o.speedrunTimerToggle = Ui<Toggle>("Speedrun Timer", root);
        o.graphicsDropdown = Ui<TMP_Dropdown>("Graphics", root);
        o.graphicsDropdown.AddOptions(new List<string> { "High", "Medium", "Low" });
        o.resolutionDropdown = Ui<TMP_Dropdown>("Resolution", root);
        // The menu rebinds this asset's actions, so Jump and the rebind checks query
        // o.inputActionsAsset rather than a new controller.
        o.inputActionsAsset = new PlayerInputController().asset;
        o.rebindPanel = Scenes.Object("Rebind Panel", Vector3.zero, root);
        o.rebindActionLabel = Ui<TextMeshProUGUI>("Action Label", o.rebindPanel.transform);
        o.rebindStatusLabel = Ui<TextMeshProUGUI>("Status Label", o.rebindPanel.transform);
        // The panel starts hidden; starting a rebind shows it, and finishing or cancelling hides
        // it.
        o.rebindPanel.SetActive(false);
        o.rebindOpen = Scenes.Sound("Rebind Open", root);
        return o;
    }

    static OptionsController Menu()
    {
        OptionsController o = null;
        // One frame lets the controller load options.json or defaults and apply them before a test
        // reads any value.
        Scene(() => o = Options());
        Engine.Step(1);
        return o;
    }

    // A new play session on the same persistentDataPath.
    static OptionsController NewSession()
    {
        // Files under dataPath survive the restart, so the new menu reads what the previous
        // session wrote.
        Engine.Start();
        return Menu();
    }

    JsonElement Saved() => JsonDocument.Parse(File.ReadAllText(Path.Combine(dataPath, "options.json"))).RootElement;

    static float Db(OptionsController o, string name)
    {
        // Fails the test when the mixer has no such parameter, instead of handing back an unset
        // value.
        Assert.True(o.mixer.GetFloat(name, out float v));
        return v;
    }

    static InputAction Jump(OptionsController o) => o.inputActionsAsset.FindAction("BaseMap/jumpBuffer");

    static void Tap(string key, int frames = 1)
    {
        InputHost.Press(key);
        Engine.Step(frames);
    }

    // ---- options load and apply ----

    [Fact]
    public void SavedOptionsLoadBackIntoANewMenu()
    {
        OptionsController o = Menu();
        // No save call is made here, so each value must reach options.json through the controls'
        // change handlers.
        o.sfxSlider.value = 0.5f;
        o.musicSlider.value = 0.25f;
        o.fullscreenToggle.isOn = true;
        o.rumbleToggle.isOn = false;
        o.speedrunTimerToggle.isOn = true;
        o.graphicsDropdown.value = 2;
        o.resolutionDropdown.value = 0;

        o = NewSession();
        Assert.Equal(0.5f, o.sfxSlider.value);
        Assert.Equal(0.25f, o.musicSlider.value);
        Assert.True(o.fullscreenToggle.isOn);
        Assert.False(o.rumbleToggle.isOn);
        Assert.True(o.speedrunTimerToggle.isOn);
        Assert.Equal(2, o.graphicsDropdown.value);
        Assert.Equal(0, o.resolutionDropdown.value);
        // An SFX value of 0.5 maps to 20·log10(5) dB, which matches 1 giving 20 dB and 0.1 giving
        // 0 dB elsewhere.
        Assert.Equal(20f * Mathf.Log10(5f), Db(o, "SFX"), 3);
        // Resolution index 0 is 1280x720, and fullscreen uses the FullScreenWindow mode.
        Assert.Equal((1280, 720, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
        // Graphics dropdown index 2 applies quality level 0, so the dropdown order runs opposite
        // to the quality levels.
        Assert.Equal(0, QualitySettings.level);
        Assert.True(OptionsController.GetSpeedrunTimerEnabled());
    }

    [Fact]
    public void MenuStartsFromDefaultsAndClampsAHandEditedResolution()
    {
        OptionsController o = Menu();
        Assert.Equal(new[] { "1280 x 720", "1366 x 768", "1600 x 900", "1920 x 1080" }, o.resolutionDropdown.options.ConvertAll(d => d.text));
        Assert.Equal((1f, 1f, false, true, false, 0, 2), (o.sfxSlider.value, o.musicSlider.value, o.fullscreenToggle.isOn,
            o.rumbleToggle.isOn, o.speedrunTimerToggle.isOn, o.graphicsDropdown.value, o.resolutionDropdown.value));
        Assert.Equal(20f, Db(o, "SFX"), 3);
        // The defaults are resolution index 2 (1600x900 windowed), quality level 2 with a 240
        // frame cap, and rumble on.
        Assert.Equal((1600, 900, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.Equal((2, 240), (QualitySettings.level, Application.targetFrameRate));
        Assert.True(Saved().GetProperty("rumble").GetBoolean());

        string path = Path.Combine(dataPath, "options.json");
        // The Replace depends on the file's exact formatting, with a space after the colon. Index
        // 9 is clamped to the last entry, 3, which is 1920 wide.
        File.WriteAllText(path, File.ReadAllText(path).Replace("\"resolutionIndex\": 2", "\"resolutionIndex\": 9"));
        o = NewSession();
        Assert.Equal(3, o.resolutionDropdown.value);
        Assert.Equal(1920, Screen.width);
    }

    [Fact]
    public void OptionsAreWrittenOnQuitPauseAndDisable()
    {
        OptionsController o = Menu();
        string path = Path.Combine(dataPath, "options.json");
        // Each event must write the file anew. Quitting, pausing with true and disabling the menu
        // write it, while unpausing with false does not.
        File.Delete(path);
        Engine.Quit();
        Assert.True(File.Exists(path));
        File.Delete(path);
        Engine.Send(o.gameObject, "OnApplicationPause", false);
        Assert.False(File.Exists(path));
        Engine.Send(o.gameObject, "OnApplicationPause", true);
        Assert.True(File.Exists(path));
        File.Delete(path);
        o.gameObject.SetActive(false);
        Assert.True(File.Exists(path));
    }

    // ---- volume ----

    [Fact]
    public void VolumeSlidersSetMixerDecibelsAndSave()
    {
        OptionsController o = Menu();
        // At the default slider value of 1, music sits at 20·log10(7.08), so it is scaled
        // differently from SFX; half the slider gives 20·log10(3.54).
        Assert.Equal(20f * Mathf.Log10(7.08f), Db(o, "Music"), 3);
        o.sfxSlider.value = 0.1f;
        Assert.Equal(0f, Db(o, "SFX"), 3);
        o.musicSlider.value = 0.5f;
        Assert.Equal(20f * Mathf.Log10(3.54f), Db(o, "Music"), 3);
        o.sfxSlider.value = 0f;
        // Zero gives the -80 dB floor, so log10 is never taken of zero, and the saved file holds
        // the raw slider values.
        Assert.Equal(-80f, Db(o, "SFX"));
        Assert.Equal(0f, Saved().GetProperty("sfxVolume").GetSingle());
        Assert.Equal(0.5f, Saved().GetProperty("musicVolume").GetSingle());

        // The no-argument forms (UI hooks) read the slider.
        o.musicSlider.onValueChanged.RemoveAllListeners();
        // Removing the listeners leaves only SetMusicVolume to apply the value. Even a tiny
        // positive value gives -80, so the floor covers more than exactly zero.
        o.musicSlider.value = 0.0001f;
        o.SetMusicVolume();
        Assert.Equal(-80f, Db(o, "Music"));
    }

    // ---- display ----

    [Fact]
    public void DisplaySettersApplyScreenAndQuality()
    {
        OptionsController o = Menu();
        int raised = 0;
        // The count of one shows that the resolution change raises OnResolutionChanged once.
        OptionsController.OnResolutionChanged += () => raised++;
        QualitySettings.vSyncCount = 0;
        o.fullscreenToggle.isOn = true;
        Assert.True(Screen.fullScreen);
        o.resolutionDropdown.value = 3;
        // After the resolution change, the mode stays FullScreenWindow and vSyncCount stays 0.
        Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow, 0, 1), (Screen.width, Screen.height, Screen.fullScreenMode, QualitySettings.vSyncCount, raised));
        o.graphicsDropdown.value = 1;
        // Graphics index 1 gives quality level 1, a shadow distance of 50 and a mipmap limit of 1.
        Assert.Equal((1, 50f, 1), (QualitySettings.level, QualitySettings.shadowDistance, QualitySettings.globalTextureMipmapLimit));
        JsonElement saved = Saved();
        Assert.Equal((true, 3, 1), (saved.GetProperty("fullScreen").GetBoolean(), saved.GetProperty("resolutionIndex").GetInt32(), saved.GetProperty("graphicsQuality").GetInt32()));
    }

    [Fact]
    public void OutOfRangeIndexesClampResolutionAndLeaveQuality()
    {
        OptionsController o = Menu();
        // Index 7 clamps to 3, and the clamped index is what gets saved; -2 clamps to 0.
        o.SetResolution(7);
        Assert.Equal((1920, 1080, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.Equal(3, Saved().GetProperty("resolutionIndex").GetInt32());
        o.SetResolution(-2);
        Assert.Equal(1280, Screen.width);
        Application.targetFrameRate = 60;
        // Quality index 5 keeps level 2 and a shadow distance of 100, and the frame cap set to 60
        // just before reads 240 afterwards.
        o.SetGraphicsQuality(5);
        Assert.Equal((2, 100f, 240), (QualitySettings.level, QualitySettings.shadowDistance, Application.targetFrameRate));
    }

    // ---- toggles and reset ----

    [Fact]
    public void TogglesSaveRefreshTimersAndResetRestoresDefaults()
    {
        OptionsController o = null;
        SpeedrunTimerController timer = null;
        Scene(() =>
        {
            o = Options();
            timer = Scenes.Object("Speedrun Timer", Vector3.zero).AddComponent<SpeedrunTimerController>();
            timer.text = timer.gameObject.AddComponent<TextMeshProUGUI>();
            timer.visual = Scenes.Object("Visual", Vector3.zero, timer.transform);
        });
        Engine.Step(1);
        Assert.False(timer.visual.activeSelf);
        // The toggle immediately shows the timer's visual and enables its text.
        o.speedrunTimerToggle.isOn = true;
        Assert.True(timer.visual.activeSelf && timer.text.enabled);
        o.rumbleToggle.isOn = false;
        o.sfxSlider.value = 0.3f;
        o.fullscreenToggle.isOn = true;
        // The jump rebind is made so that ResetToDefaults can be seen restoring space and clearing
        // inputBindingsJson to an empty string.
        o.StartInteractiveRebind("BaseMap/jumpBuffer", 0);
        Tap("<Keyboard>/k");
        Assert.False(Saved().GetProperty("rumble").GetBoolean());
        Assert.True(Saved().GetProperty("speedrunTimerEnabled").GetBoolean());

        o.ResetToDefaults();
        Assert.Equal((1f, false, true, false), (o.sfxSlider.value, o.fullscreenToggle.isOn, o.rumbleToggle.isOn, o.speedrunTimerToggle.isOn));
        Assert.Equal((20f, false, 1600), (Db(o, "SFX"), Screen.fullScreen, Screen.width));
        Assert.False(timer.visual.activeSelf);
        Assert.Equal("<Keyboard>/space", Jump(o).bindings[0].effectivePath);
        JsonElement saved = Saved();
        Assert.Equal((true, false, ""), (saved.GetProperty("rumble").GetBoolean(), saved.GetProperty("speedrunTimerEnabled").GetBoolean(), saved.GetProperty("inputBindingsJson").GetString()));

        // The URL that OpenDiscord opens must appear in Application.openedUrls.
        o.OpenDiscord();
        Assert.Contains("https://discord.gg/INVITE_CODE", Application.openedUrls);
    }

    // ---- the game controller's rumble option ----

    [Fact]
    public void GameControllerRumbleObeysTheRumbleOption()
    {
        Gamepad pad = InputHost.AddGamepad();
        OptionsController o = null;
        GameController game = null;
        Scene(() =>
        {
            o = Options();
            game = Scenes.Object("GameController", Vector3.zero).AddComponent<GameController>();
        });
        Engine.Step(1);
        // With rumble off, Rumble leaves both motors at 0; with it on, the low and high values
        // pass straight through.
        o.rumbleToggle.isOn = false;
        game.Rumble(0.4f, 0.6f, 1f);
        Engine.Step(1);
        Assert.Equal((0f, 0f), (pad.LowFrequency, pad.HighFrequency));
        o.rumbleToggle.isOn = true;
        game.Rumble(0.4f, 0.6f, 1f);
        Engine.Step(1);
        Assert.Equal((0.4f, 0.6f), (pad.LowFrequency, pad.HighFrequency));
    }

    // ---- key rebinding ----

    [Fact]
    public void InteractiveRebindTakesTheNextKeyAndSavesIt()
    {
        OptionsController o = Menu();
        string changed = null;
        OptionsController.OnBindingChanged += p => changed = p;
        o.StartInteractiveRebind("BaseMap/jumpBuffer", 0);
        Assert.True(o.rebindPanel.activeSelf);
        Assert.True(o.rebindOpen.sound.isPlaying);
        // The status label counts the bindings to capture as (current/total).
        Assert.Equal("Press a button/key... (1/1)", o.rebindStatusLabel.text);

        Tap("<Keyboard>/k");
        Assert.Equal(("Done", false, "BaseMap/jumpBuffer"), (o.rebindStatusLabel.text, o.rebindPanel.activeSelf, changed));
        // After the rebind, k presses jump and space no longer does, and the saved override's
        // first binding path is k.
        Assert.True(Jump(o).IsPressed());
        InputHost.Release("<Keyboard>/k");
        Tap("<Keyboard>/space");
        Assert.False(Jump(o).IsPressed());
        string overrides = Saved().GetProperty("inputBindingsJson").GetString();
        Assert.Equal("<Keyboard>/k", JsonDocument.Parse(overrides).RootElement.GetProperty("bindings")[0].GetProperty("path").GetString());
    }

    [Fact]
    public void SavedRebindMakesAFreshPlayerJumpOnTheNewKey()
    {
        OptionsController o = Menu();
        o.StartInteractiveRebind("BaseMap/jumpBuffer", 0);
        Tap("<Keyboard>/k");

        // The new session's player builds its own input controller, so jumping on k proves that
        // the override was loaded from disk.
        Engine.Start();
        PlayerController player = null;
        Scene(() =>
        {
            Scenes.Ground(new Vector3(0f, -0.5f, 0f), new Vector2(20f, 1f));
            player = Scenes.Player(new Vector3(0f, 0.5f, 0f));
        });
        Engine.Step(30);
        Tap("<Keyboard>/space", 3);
        Assert.True(player.rb.linearVelocity.y < 1f);
        Tap("<Keyboard>/k", 3);
        Assert.True(player.rb.linearVelocity.y > 10f);
    }

    [Fact]
    public void CancelAndResetRestoreTheDefaultBinding()
    {
        OptionsController o = Menu();
        o.StartInteractiveRebind("BaseMap/jumpBuffer", 0);
        o.CancelRebind();
        // Cancelling shows "Cancelled", hides the panel and re-enables the action, so a later
        // press of k changes nothing.
        Assert.Equal(("Cancelled", false, true), (o.rebindStatusLabel.text, o.rebindPanel.activeSelf, Jump(o).enabled));
        Tap("<Keyboard>/k");
        Assert.Equal("<Keyboard>/space", Jump(o).bindings[0].effectivePath);

        // A new rebind while one waits cancels the first.
        o.StartInteractiveRebind("GunMap/shootCheck", 0);
        // Starting the second rebind cancels the one on shootCheck, which keeps its default of j.
        o.StartInteractiveRebind("BaseMap/jumpBuffer", 0);
        Tap("<Keyboard>/l");
        Assert.Equal(("<Keyboard>/j", "<Keyboard>/l"), (o.inputActionsAsset.FindAction("GunMap/shootCheck").bindings[0].effectivePath, Jump(o).bindings[0].effectivePath));

        // Resetting clears the overrides both in memory and in the file, so a fresh asset given
        // the saved bindings keeps space.
        o.ResetInputBindings();
        Assert.Equal("<Keyboard>/space", Jump(o).bindings[0].effectivePath);
        Assert.Equal("", Saved().GetProperty("inputBindingsJson").GetString());
        var fresh = new PlayerInputController();
        OptionsController.ApplySavedBindingsTo(fresh.asset);
        Assert.Equal("<Keyboard>/space", fresh.BaseMap.jumpBuffer.bindings[0].effectivePath);
    }

    [Fact]
    public void RebindFindsActionsForgivinglyAndSkipsComposites()
    {
        OptionsController o = Menu();
        // A lower-case name with no map part still finds jumpBuffer, and binding index 1 is the
        // one rebound.
        o.StartInteractiveRebind("jumpbuffer", 1);
        Tap("<Keyboard>/k");
        Assert.Equal("<Keyboard>/k", Jump(o).bindings[1].effectivePath);
        // An unknown map part is ignored and the action name is matched without regard to case.
        o.StartInteractiveRebind("Nope/SHOOTCHECK", 0);
        Tap("<Keyboard>/m");
        Assert.Equal("<Keyboard>/m", o.inputActionsAsset.FindAction("GunMap/shootCheck").bindings[0].effectivePath);

        // moveX: only the stick binding is outside a composite.
        o.StartInteractiveRebind("BaseMap/moveX");
        // A total of one shows that the composite's part bindings are skipped.
        Assert.Equal("Press a button/key... (1/1)", o.rebindStatusLabel.text);
        o.CancelRebind();

        // An unknown action and an out-of-range index only log warnings and never open the panel.
        o.StartInteractiveRebind("Missing");
        o.StartInteractiveRebind("BaseMap/jumpBuffer", 9);
        Assert.False(o.rebindPanel.activeSelf);
        Assert.Contains(Engine.Logs, l => l.StartsWith("Warning: [OptionsController] Action not found on asset: Missing"));
        Assert.Contains(Engine.Logs, l => l.StartsWith("Warning: [OptionsController] bindingIndex 9 out of range"));
    }

    // ---- rebind button ----

    static RebindButtonController RebindButton(string name, Transform parent, string actionPath = null)
    {
        GameObject go = Scenes.Object(name, Vector3.zero, parent);
        go.AddComponent<UnityEngine.UI.Button>();
        RebindButtonController b = go.AddComponent<RebindButtonController>();
        if (actionPath != null) b.actionPath = actionPath;
        b.labelText = Ui<TextMeshProUGUI>("Label", go.transform);
        b.labelTextShadow = Ui<TextMeshProUGUI>("Shadow", go.transform);
        return b;
    }

    [Fact]
    public void RebindButtonRebindsEveryBindingAndShowsThem()
    {
        OptionsController o = null;
        RebindButtonController jump = null;
        Scene(() => jump = RebindButton("Jump Button", (o = Options()).transform));
        Engine.Step(1);
        // The label joins the action name and each binding's display name with " | ". With
        // actionPath left unset, the button targets jumpBuffer.
        Assert.Equal("jumpBuffer: Space | Button South", jump.labelText.text);

        // Clicking captures every binding in order, one key each, and both label and shadow show
        // the result.
        jump.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal("Press a button/key... (1/2)", o.rebindStatusLabel.text);
        Tap("<Keyboard>/k");
        Assert.Equal("Press a button/key... (2/2)", o.rebindStatusLabel.text);
        Tap("<Keyboard>/l");
        Assert.Equal(("jumpBuffer: K | L", "jumpBuffer: K | L"), (jump.labelText.text, jump.labelTextShadow.text));
    }

    [Fact]
    public void RebindButtonLabelRules()
    {
        OptionsController o = null;
        RebindButtonController shoot = null, missing = null;
        Scene(() =>
        {
            o = Options();
            shoot = RebindButton("Shoot Button", o.transform, "GunMap/shootCheck");
            shoot.displayName = "Shoot";
            missing = RebindButton("Missing Button", o.transform, "BaseMap/dash");
        });
        Engine.Step(1);
        // The label reads "Unbound" when the action has nothing to show.
        Assert.Equal("dash: Unbound", missing.labelText.text);
        o.StartInteractiveRebind("shootcheck", 0); // the same action under another path string
        Tap("<Keyboard>/k");
        // displayName replaces the action name, and the label refreshes even though the rebind was
        // started through another path string.
        Assert.Equal("Shoot: J | Left Button | Right Trigger | Button West", shoot.labelText.text);
        OptionsController.Instance.StartInteractiveRebind(shoot.actionPath, 1);
        Tap("<Keyboard>/l");
        Assert.Equal("Shoot: K | L | Right Trigger | Button West", shoot.labelText.text);
    }

    // ---- delete save ----

    [Fact]
    public void DeleteSaveRemovesSaveFilesAndResetsSaveManager()
    {
        OptionsController o = Menu();
        // Two completions write save.json, and the backups and hashes are then written directly
        // with dummy content.
        SaveManager.Instance.CompleteCurrentLevel();
        SaveManager.Instance.CompleteCurrentLevel();
        var files = new List<string> { "save.json", "save.json.hash" };
        for (int i = 1; i <= 3; i++) files.AddRange(new[] { $"save.bak{i}.json", $"save.bak{i}.json.hash" });
        foreach (string f in files)
            if (f != "save.json") File.WriteAllText(Path.Combine(dataPath, f), "x");
        Assert.True(File.Exists(Path.Combine(dataPath, "save.json")));

        // DeleteSaveJson removes the save, its hash and the three backups with their hashes. It
        // resets the current level to 0 and leaves options.json in place.
        o.DeleteSaveJson();
        Assert.All(files, f => Assert.False(File.Exists(Path.Combine(dataPath, f))));
        Assert.Equal(0, SaveManager.Instance.GetCurrentLevel());
        Assert.True(File.Exists(Path.Combine(dataPath, "options.json")));
    }
}
