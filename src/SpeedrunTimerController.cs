using UnityEngine;
using TMPro;

public class SpeedrunTimerController : MonoBehaviour
{
    [Header("References")]
    public TMP_Text text; // The TextMeshPro component for displaying time
    public GameObject visual;

    [Header("Text")]
    private bool isEnabled;
    /// <summary>
    /// Nine characters, as in "mm:ss.fff", filled in place each frame so no new string is made.
    /// </summary>
    private readonly char[] timeBuffer = new char[9]; // Buffer for time display

    private void Start()
    {
        isEnabled = OptionsController.GetSpeedrunTimerEnabled();
        UpdateTimerVisibility();
    }

    private void Update()
    {
        if (!isEnabled) return;

        // Get the time values from TallyController
        float timeValue = TallyController.timeValue;
        // Two digits only: 100 minutes or more gives a character past '9' in the first slot.
        int minutes = Mathf.FloorToInt(timeValue / 60);           // Calculate minutes
        int seconds = Mathf.FloorToInt(timeValue % 60);          // Calculate seconds
        // Example: 75.4321 s gives 01:15.432.
        int milliseconds = Mathf.FloorToInt((timeValue * 1000) % 1000); // Calculate milliseconds

        // Update the buffer directly without string concatenation
        timeBuffer[0] = (char)('0' + (minutes / 10));     // Tens digit of minutes
        timeBuffer[1] = (char)('0' + (minutes % 10));     // Units digit of minutes
        timeBuffer[2] = ':';                              // Colon separator
        timeBuffer[3] = (char)('0' + (seconds / 10));     // Tens digit of seconds
        timeBuffer[4] = (char)('0' + (seconds % 10));     // Units digit of seconds
        timeBuffer[5] = '.';                              // Dot separator
        timeBuffer[6] = (char)('0' + (milliseconds / 100));     // Hundreds digit
        timeBuffer[7] = (char)('0' + ((milliseconds / 10) % 10)); // Tens digit
        timeBuffer[8] = (char)('0' + (milliseconds % 10));     // Units digit

        // Set the formatted time on the text component
        text.SetText(timeBuffer, 0, 9); // Update the time text
    }

    private void UpdateTimerVisibility()
    {
        if (text != null) text.enabled = isEnabled;
        if (visual != null) visual.SetActive(isEnabled);
    }

    public void RefreshTimer()
    {
        isEnabled = OptionsController.GetSpeedrunTimerEnabled();
        UpdateTimerVisibility();
    }
}
