using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Runs frame-rate setup, hit-stop freezes and gamepad rumble, and makes sure a "TemporaryObjects"
/// root exists.
/// </summary>
public class GameController : MonoBehaviour
{
    #region HitStop

    [Header("HitStop")]
    [HideInInspector] public bool hitStopWaitCheck;

    #endregion

    #region Gamepad Rumble

    [Header("Rumble")]
    private Dictionary<int, List<RumbleInstance>> activeRumbles = new Dictionary<int, List<RumbleInstance>>();
    private List<Gamepad> connectedGamepads = new List<Gamepad>();

    /// <summary>
    /// One requested vibration; endTime is in unscaled seconds so rumble still expires while time
    /// is frozen.
    /// </summary>
    private struct RumbleInstance
    {
        public float lowFrequency;
        public float highFrequency;
        public float endTime;
    }

    #endregion

    #region Script Methods

    #region Default Methods

    private void Start()
    {
        Init();
        TemporaryObjectsParent();
    }

    private void Awake()
    {
        TemporaryObjectsParent();
    }

    private void Update()
    {
        // Runs every frame so the root is recreated if a scene unload destroys it.
        TemporaryObjectsParent();
        UpdateConnectedGamepads();
        UpdateRumble();
    }

    #endregion

    #region Init Methods

    private void Init()
    {
        Application.targetFrameRate = 240;
        Cursor.visible = false;
    }

    private void TemporaryObjectsParent()
    {
        if(GameObject.Find("TemporaryObjects") == null)
        {
            new GameObject("TemporaryObjects");
        }
    }

    #endregion

    #region Gamepad Management Methods

    private void UpdateConnectedGamepads()
    {
        connectedGamepads.Clear();
        // Rebuilt from Gamepad.all each frame, so controller indexes follow the Input System order
        // and can shift when a pad disconnects.
        connectedGamepads.AddRange(Gamepad.all);
    }

    #endregion

    #region HitStop Methods

    public void HitStop(float waitTime)
    {
        // Overlapping hits do not extend or restart a running freeze; the first duration wins.
        if(hitStopWaitCheck)
            return;

        Time.timeScale = 0;
        StartCoroutine(HitStopWait(waitTime));
    }

    private System.Collections.IEnumerator HitStopWait(float waitTime)
    {
        hitStopWaitCheck = true;
        yield return new WaitForSecondsRealtime(waitTime);
        // Time is resumed only when the pause menu is not open, so a pause during the freeze stays
        // frozen.
        if(!PauseMenuController.gamePaused)
            Time.timeScale = 1;
        hitStopWaitCheck = false;
    }

    #endregion

    #region Rumble Methods

    public void Rumble(float lowFrequency, float highFrequency, float duration)
    {
        // Check if rumble is enabled in settings
        if(!IsRumbleEnabled())
            return;

        // Add rumble to all connected gamepads
        UpdateConnectedGamepads();
        foreach(Gamepad gamepad in connectedGamepads)
        {
            if(gamepad != null)
            {
                AddRumbleToGamepad(gamepad, lowFrequency, highFrequency, duration);
            }
        }
    }

    /// <summary>
    /// controllerIndex is a position in Gamepad.all, not a device id; an index out of range does
    /// nothing.
    /// </summary>
    public void RumbleController(int controllerIndex, float lowFrequency, float highFrequency, float duration)
    {
        // Check if rumble is enabled in settings
        if(!IsRumbleEnabled())
            return;

        // Update connected gamepads list
        UpdateConnectedGamepads();

        // Rumble specific controller by index
        if(controllerIndex >= 0 && controllerIndex < connectedGamepads.Count)
        {
            Gamepad gamepad = connectedGamepads[controllerIndex];
            if(gamepad != null)
            {
                AddRumbleToGamepad(gamepad, lowFrequency, highFrequency, duration);
            }
        }
    }

    public void RumbleGamepad(Gamepad gamepad, float lowFrequency, float highFrequency, float duration)
    {
        // Check if rumble is enabled in settings
        if(!IsRumbleEnabled() || gamepad == null)
            return;

        // Rumble specific gamepad
        AddRumbleToGamepad(gamepad, lowFrequency, highFrequency, duration);
    }

    private void AddRumbleToGamepad(Gamepad gamepad, float lowFrequency, float highFrequency, float duration)
    {
        // Rumbles are keyed by deviceId rather than by the Gamepad object so they follow the
        // device across list rebuilds.
        int deviceId = gamepad.deviceId;

        // Initialize list for this gamepad if it doesn't exist
        if(!activeRumbles.ContainsKey(deviceId))
        {
            activeRumbles[deviceId] = new List<RumbleInstance>();
        }

        // Add new rumble instance
        RumbleInstance rumble = new RumbleInstance
        {
            lowFrequency = lowFrequency,
            highFrequency = highFrequency,
            endTime = Time.unscaledTime + duration
        };

        activeRumbles[deviceId].Add(rumble);

        // Immediately apply the highest rumble values
        UpdateGamepadMotorSpeeds(gamepad, deviceId);
    }

    /// <summary>
    /// Reads OptionsController's private "_options" and its "rumble" field by reflection, so
    /// renaming either makes this quietly fall back to enabled.
    /// </summary>
    private bool IsRumbleEnabled()
    {
        // Find OptionsController and check rumble setting
        OptionsController optionsController = FindAnyObjectByType<OptionsController>();
        if(optionsController != null)
        {
            // Use reflection to access private _options field
            System.Reflection.FieldInfo optionsField = typeof(OptionsController).GetField("_options",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            if(optionsField != null)
            {
                object optionsData = optionsField.GetValue(optionsController);
                if(optionsData != null)
                {
                    // Get rumble field from the Options struct
                    System.Reflection.FieldInfo rumbleField = optionsData.GetType().GetField("rumble");
                    if(rumbleField != null)
                    {
                        return (bool)rumbleField.GetValue(optionsData);
                    }
                }
            }
        }

        // Default to enabled if we can't find the settings
        return true;
    }

    /// <summary>
    /// Removes expired rumbles and reapplies the strongest remaining ones each frame.
    /// </summary>
    private void UpdateRumble()
    {
        // Process active rumbles and update gamepad motors
        foreach(Gamepad gamepad in connectedGamepads)
        {
            if(gamepad == null) continue;

            int deviceId = gamepad.deviceId;

            // Check if this gamepad has any active rumbles
            if(activeRumbles.ContainsKey(deviceId) && activeRumbles[deviceId].Count > 0)
            {
                // Remove expired rumbles
                bool hasChanges = false;
                // Iterates backwards so RemoveAt does not skip the next element.
                for(int i = activeRumbles[deviceId].Count - 1; i >= 0; i--)
                {
                    if(Time.unscaledTime >= activeRumbles[deviceId][i].endTime)
                    {
                        activeRumbles[deviceId].RemoveAt(i);
                        hasChanges = true;
                    }
                }

                // Update motor speeds if we have active rumbles or just updated the list
                if(activeRumbles[deviceId].Count > 0 || hasChanges)
                {
                    UpdateGamepadMotorSpeeds(gamepad, deviceId);
                }
            }
            else if(activeRumbles.ContainsKey(deviceId) && activeRumbles[deviceId].Count == 0)
            {
                // Stop rumble if no active rumbles
                gamepad.SetMotorSpeeds(0, 0);
            }
        }

        // Clean up rumbles for disconnected gamepads
        foreach(int deviceId in new List<int>(activeRumbles.Keys))
        {
            bool gamepadConnected = false;
            foreach(Gamepad gamepad in connectedGamepads)
            {
                if(gamepad != null && gamepad.deviceId == deviceId)
                {
                    gamepadConnected = true;
                    break;
                }
            }

            if(!gamepadConnected)
            {
                activeRumbles.Remove(deviceId);
            }
        }
    }

    /// <summary>
    /// Overlapping rumbles are not summed; each motor takes the highest request, e.g. 0.3 and 0.8
    /// on the low motor give 0.8.
    /// </summary>
    private void UpdateGamepadMotorSpeeds(Gamepad gamepad, int deviceId)
    {
        if(!activeRumbles.ContainsKey(deviceId) || activeRumbles[deviceId].Count == 0)
        {
            gamepad.SetMotorSpeeds(0, 0);
            return;
        }

        // Find the highest rumble values from all active rumbles
        float highestLowFreq = 0f;
        float highestHighFreq = 0f;

        foreach(RumbleInstance rumble in activeRumbles[deviceId])
        {
            if(rumble.lowFrequency > highestLowFreq)
            {
                highestLowFreq = rumble.lowFrequency;
            }
            if(rumble.highFrequency > highestHighFreq)
            {
                highestHighFreq = rumble.highFrequency;
            }
        }

        // Clamp values to valid range
        highestLowFreq = Mathf.Clamp01(highestLowFreq);
        highestHighFreq = Mathf.Clamp01(highestHighFreq);

        // Set motor speeds with highest values
        gamepad.SetMotorSpeeds(highestLowFreq, highestHighFreq);
    }

    public void StopRumbleImmediate()
    {
        // Stop all active rumbles immediately
        activeRumbles.Clear();

        foreach(Gamepad gamepad in connectedGamepads)
        {
            if(gamepad != null)
            {
                gamepad.SetMotorSpeeds(0, 0);
            }
        }
    }

    public void StopRumbleController(int controllerIndex)
    {
        // Update connected gamepads list
        UpdateConnectedGamepads();

        // Stop rumble for specific controller
        if(controllerIndex >= 0 && controllerIndex < connectedGamepads.Count)
        {
            Gamepad gamepad = connectedGamepads[controllerIndex];
            if(gamepad != null)
            {
                int deviceId = gamepad.deviceId;
                if(activeRumbles.ContainsKey(deviceId))
                {
                    activeRumbles.Remove(deviceId);
                }
                gamepad.SetMotorSpeeds(0, 0);
            }
        }
    }

    /// <summary>
    /// Stops the motors so controllers do not keep vibrating after the object or game is gone.
    /// </summary>
    private void OnDestroy()
    {
        // Clean up rumble when object is destroyed
        StopRumbleImmediate();
    }

    private void OnApplicationQuit()
    {
        // Clean up rumble when application quits
        StopRumbleImmediate();
    }

    #endregion

    #endregion
}
