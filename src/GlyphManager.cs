/*
 * Tracks whether the player is on a gamepad or on keyboard and mouse, and replaces `{bind:...}`
 * tokens in text with a label for the control bound in that mode. The mode is first set from
 * connected devices, then follows device add and remove events and the first button pressed each
 * frame, with a short cooldown on presses. Each real change raises the static OnInputModeChanged
 * event. The same event is raised, with the mode unchanged, when OptionsController reports a
 * rebinding, so listeners redraw their text. FormatMessage resolves each token through
 * OptionsController's input action asset, picks a binding that suits the current mode and turns
 * its path into a short label.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class GlyphManager : MonoBehaviour
{
    public enum InputMode { Keyboard, Gamepad }
    
    [Header("Settings")]
    public string bindTokenPrefix = "bind";
    
    [Header("Debug")]
    public bool debugLog = false;

    /// <summary>
    /// Assigned unconditionally in Awake, so with several instances the last one to wake is the one
    /// exposed.
    /// </summary>
    private static GlyphManager _instance;
    public static GlyphManager Instance => _instance;

    private InputMode _currentMode = InputMode.Keyboard;
    public InputMode CurrentMode => _currentMode;

    /// <summary>
    /// Static, so subscribers attach to the type rather than to one instance. Listeners should read
    /// the passed mode and not assume it differs from the previous call.
    /// </summary>
    public static event System.Action<InputMode> OnInputModeChanged;

    private float _lastModeChangeTime = 0f;
    /// <summary>
    /// Measured in unscaled seconds against the time of the last press that passed the check,
    /// whether or not that press changed the mode.
    /// </summary>
    private const float MODE_CHANGE_COOLDOWN = 0.05f;

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        // Subscriptions are made in Start and removed in OnDestroy. Any exception from subscribing
        // to OptionsController's event is swallowed, so the device check below still runs.
        InputSystem.onDeviceChange += OnDeviceChange;

        try
        {
            OptionsController.OnBindingChanged += OnBindingsChanged;
        }
        catch { }

        // Gives a starting mode before any press is seen.
        EvaluateCurrentModeFromConnectedDevices();
    }

    private void OnDestroy()
    {
        InputSystem.onDeviceChange -= OnDeviceChange;
        try
        {
            OptionsController.OnBindingChanged -= OnBindingsChanged;
        }
        catch { }
    }

    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // Only added and removed devices re-evaluate. Other device changes leave the mode alone.
        if (change == InputDeviceChange.Added || change == InputDeviceChange.Removed)
        {
            EvaluateCurrentModeFromConnectedDevices();
        }
    }

    private void OnBindingsChanged(string actionPath)
    {
        if (debugLog) Debug.Log($"[GlyphManager] Bindings changed: {actionPath}");
        // Re-raises the event with the current mode so text showing glyphs picks up the new
        // binding.
        OnInputModeChanged?.Invoke(_currentMode);
    }

    private void EvaluateCurrentModeFromConnectedDevices()
    {
        // A non-null Gamepad.current selects Gamepad. With none, the mode falls back to Keyboard.
        if (Gamepad.current != null)
        {
            SetMode(InputMode.Gamepad);
        }
        else
        {
            SetMode(InputMode.Keyboard);
        }
    }

    private void Update()
    {
        DetectInputDeviceFromPresses();
    }

    /// <summary>
    /// Scans every control of every device each frame, in InputSystem.devices order, and stops at
    /// the first button pressed this frame on a gamepad, keyboard or mouse. Presses on other device
    /// types don't stop the scan.
    /// </summary>
    private void DetectInputDeviceFromPresses()
    {
        var devices = InputSystem.devices;
        for (int i = 0; i < devices.Count; i++)
        {
            var dev = devices[i];
            var controls = dev.allControls;
            if (controls.Count == 0) continue;

            for (int j = 0; j < controls.Count; j++)
            {
                var c = controls[j];
                // wasPressedThisFrame fires only on the press transition, so a held key doesn't
                // keep re-triggering.
                if (c is ButtonControl bc && bc.wasPressedThisFrame)
                {
                    if (dev is Gamepad)
                    {
                        SetModeWithCooldown(InputMode.Gamepad);
                        return;
                    }
                    else if (dev is Keyboard || dev is Mouse)
                    {
                        SetModeWithCooldown(InputMode.Keyboard);
                        return;
                    }
                }
            }
        }
    }

    private void SetModeWithCooldown(InputMode m)
    {
        // Example: a press accepted at 10.00 s followed by one at 10.03 s gives 0.03 < 0.05, so it
        // is ignored, while a press at 10.06 s passes. Unscaled time keeps this working when
        // timeScale is 0.
        if (Time.unscaledTime - _lastModeChangeTime < MODE_CHANGE_COOLDOWN)
            return;

        _lastModeChangeTime = Time.unscaledTime;
        SetMode(m);
    }

    private void SetMode(InputMode m)
    {
        // The event fires only on an actual change, so repeated presses on the same device don't
        // reach listeners.
        if (_currentMode != m)
        {
            _currentMode = m;
            if (debugLog) Debug.Log($"[GlyphManager] Mode changed: {_currentMode}");
            OnInputModeChanged?.Invoke(_currentMode);
        }
    }

    public string FormatMessage(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;

        // [^}]+ captures everything up to the first closing brace. For example, "Press
        // {bind:Player/Jump}" yields "Player/Jump", which is trimmed below.
        string pattern = @"\{" + System.Text.RegularExpressions.Regex.Escape(bindTokenPrefix) + @":([^}]+)\}";

        return System.Text.RegularExpressions.Regex.Replace(input, pattern, match =>
        {
            string actionPath = match.Groups[1].Value.Trim();
            // Blank captures, and actions that give no glyph, leave the token verbatim in the
            // text.
            if (string.IsNullOrEmpty(actionPath)) return match.Value;

            string glyph = GetGlyphForAction(actionPath);
            if (!string.IsNullOrEmpty(glyph)) return glyph;

            return match.Value;
        });
    }

    public string GetGlyphForAction(string actionPath)
    {
        // Returns "" if the asset is missing, the action is not found or no binding has a path.
        // FormatMessage treats "" as "keep the token".
        if (OptionsController.Instance == null || OptionsController.Instance.inputActionsAsset == null)
        {
            if (debugLog) Debug.LogWarning("[GlyphManager] No InputActionAsset available on OptionsController.");
            return "";
        }

        var asset = OptionsController.Instance.inputActionsAsset;
        var action = FindActionForgiving(asset, actionPath);
        if (action == null)
        {
            if (debugLog) Debug.LogWarning($"[GlyphManager] Action not found for glyph: {actionPath}");
            return "";
        }

        // A case-insensitive substring test on the binding path. In Keyboard mode
        // "<Mouse>/leftButton" doesn't match, so mouse bindings are reached only in the second
        // pass.
        string filter = (_currentMode == InputMode.Gamepad) ? "<Gamepad>" : "<Keyboard>";

        for (int i = 0; i < action.bindings.Count; i++)
        {
            var b = action.bindings[i];
            // Composite bindings and their parts are skipped in both passes, so an action bound
            // only through composites yields "".
            if (b.isComposite || b.isPartOfComposite) continue;

            // effectivePath reflects any runtime override, so a rebound key shows its new control.
            // The authored path is the fallback.
            string path = string.IsNullOrEmpty(b.effectivePath) ? b.path : b.effectivePath;
            if (string.IsNullOrEmpty(path)) continue;
            if (path.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) < 0) continue;

            return PrettyGlyphFromPath(path, _currentMode);
        }

        // Second pass: the first non-composite binding with any path, whatever its device, still
        // formatted with the current mode's replacements.
        for (int i = 0; i < action.bindings.Count; i++)
        {
            var b = action.bindings[i];
            if (b.isComposite || b.isPartOfComposite) continue;
            string path = string.IsNullOrEmpty(b.effectivePath) ? b.path : b.effectivePath;
            if (!string.IsNullOrEmpty(path))
                return PrettyGlyphFromPath(path, _currentMode);
        }

        return "";
    }

    /// <summary>
    /// Tries three lookups in order. First the exact path through FindAction without throwing. Then
    /// the first two "/" segments as map and action. Last, a case-insensitive match on the final
    /// segment across all maps, returning the first match in map then action order. Example:
    /// "Menu/Submit" with no "Menu" map still finds an action named "submit" in any map.
    /// </summary>
    private InputAction FindActionForgiving(InputActionAsset asset, string actionPath)
    {
        if (asset == null) return null;

        var action = asset.FindAction(actionPath, false);
        if (action != null) return action;

        if (actionPath.Contains("/"))
        {
            var parts = actionPath.Split('/');
            if (parts.Length >= 2)
            {
                string mapName = parts[0];
                string actName = parts[1];
                var map = asset.FindActionMap(mapName, false);
                if (map != null)
                {
                    action = map.FindAction(actName, false);
                    if (action != null) return action;
                }
            }
        }

        string leaf = actionPath;
        if (actionPath.Contains("/"))
        {
            var parts = actionPath.Split('/');
            leaf = parts[parts.Length - 1];
        }

        foreach (var map in asset.actionMaps)
        {
            foreach (var act in map.actions)
            {
                if (act.name.Equals(leaf, System.StringComparison.InvariantCultureIgnoreCase))
                    return act;
            }
        }

        return null;
    }

    private string PrettyGlyphFromPath(string path, InputMode mode)
    {
        // OmitDevice drops the device part, so the replacements below work on the control part
        // alone.
        string human = InputControlPath.ToHumanReadableString(path, InputControlPath.HumanReadableStringOptions.OmitDevice);
        if (string.IsNullOrEmpty(human)) return "";

        if (mode == InputMode.Keyboard)
        {
            // Case-sensitive substring replacements applied one after another to the whole string,
            // each on the result of the previous.
            human = human.Replace("leftShift", "Shift")
                         .Replace("rightShift", "Shift")
                         .Replace("leftCtrl", "Ctrl")
                         .Replace("rightCtrl", "Ctrl")
                         .Replace("leftAlt", "Alt")
                         .Replace("rightAlt", "Alt")
                         .Replace("space", "Space")
                         .Replace("enter", "Enter")
                         .Replace("tab", "Tab")
                         .Replace("escape", "Esc")
                         .Replace("backspace", "Backspace")
                         .Replace("quote", "'")
                         .Replace("slash", "/")
                         .Replace("leftButton", "Left Click")
                         .Replace("rightButton", "Right Click")
                         .Replace("middleButton", "Middle Click");

            human = human.Replace("press", "Click");

            // A one-character result such as a letter key is upper-cased, so "w" becomes "W".
            if (human.Length == 1) human = human.ToUpperInvariant();
        }
        else
        {
            // Face buttons are named by position, so south becomes "A", east "B", west "X" and
            // north "Y".
            human = human.Replace("buttonSouth", "A")
                         .Replace("buttonNorth", "Y")
                         .Replace("buttonWest", "X")
                         .Replace("buttonEast", "B")
                         .Replace("leftTrigger", "LT")
                         .Replace("rightTrigger", "RT")
                         .Replace("leftShoulder", "LB")
                         .Replace("rightShoulder", "RB")
                         .Replace("leftStick", "LS")
                         .Replace("rightStick", "RS")
                         .Replace("dpad/up", "DPadUp")
                         .Replace("dpad/down", "DPadDown")
                         .Replace("dpad/left", "DPadLeft")
                         .Replace("dpad/right", "DPadRight")
                         .Replace("start", "Start")
                         .Replace("select", "Select")
                         .Replace("trigger", "Trig");
        }

        return human;
    }
}
