using UnityEngine;

public class ExitController : MonoBehaviour
{
    [Header("References")]
    public RectTransform exitText;
    public TitleScreenController titleScreen;
    public StartGameController startGame;

    private void Update()
    {
        Rotate();
    }

    private void Rotate()
    {
        // Tilts up to 10 degrees on x and y in a circle while keeping the current z rotation.
        float xRotation = Mathf.Sin(Time.time);
        float yRotation = Mathf.Cos(Time.time);
        Quaternion targetRotation = Quaternion.Euler(xRotation * 10, yRotation * 10, exitText.eulerAngles.z);
        exitText.rotation = targetRotation;
    }

    // Normal exit: only works when game has officially started
    public void Exit()
    {
        // Quits only when the title screen allows a start and no game start is already under way.
        if (titleScreen.canStartCheck && !startGame.canStartCheck)
        {
            Application.Quit();
        }
    }

    // Force quit: no conditions, just quit the app (used by confirmation popup)
    public void ForceExit()
    {
        Application.Quit();
    }
}
