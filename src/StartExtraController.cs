/*
 * Drives a title-screen button that starts a separate scene, reached through `extra`, and keeps
 * its label gently tilting. StartGame does anything only once titleScreen.canStartCheck is set.
 * TryStart then runs at most once: it plays the start sound, turns off the rain audio, resets
 * TallyController and clears endless and time attack modes. The coroutine runs a pump animation,
 * waits 2 s, starts the fade, waits 2 s more and switches scenes.
 */
using UnityEngine;

public class StartExtraController : MonoBehaviour
{
    [Header("References")]
    public RectTransform gameText;
    public TitleSceneTransitionController transition;
    public TitleScreenController titleScreen;

    [Header("Scene")]
    public SceneController extra;

    [Header("Sound References")]
    public SoundEffects start;
    public SoundEffects rain;

    [Header("Checks")]
    public bool canStartCheck;

    private void Update()
    {
        Rotate();
    }

    public void StartGame()
    {
        if (titleScreen.canStartCheck)
            TryStart();
    }

    private void TryStart()
    {
        // This latch keeps repeated clicks from starting a second transition.
        if (canStartCheck)
            return;

        StartCoroutine(StartGameCoroutine());
        start.PlaySound(0.2f);
        rain.sound.enabled = false;
        canStartCheck = true;
        TallyController.ResetAllValues();
        TallyController.endlessMode = false;
        TallyController.timeAttackMode = false;
    }

    private System.Collections.IEnumerator StartGameCoroutine()
    {
        yield return StartCoroutine(PumpAnimation());
        // Realtime waits, so the transition does not depend on Time.timeScale.
        yield return new WaitForSecondsRealtime(2f);
        transition.currentState = TitleSceneTransitionController.state.fadein;
        yield return new WaitForSecondsRealtime(2f);
        extra.SwitchScene();
    }

    private System.Collections.IEnumerator PumpAnimation()
    {
        Vector3 originalScale = gameText.localScale;
        Vector3 upScale = originalScale * 1.1f;
        // Three 0.06 s phases in unscaled time: up to 1.1×, down to 0.9×, back to 1×, about 0.18 s
        // in all.
        float singlePhase = 0.06f;

        float timer = 0f;
        while (timer < singlePhase)
        {
            gameText.localScale = Vector3.Lerp(originalScale, upScale, timer / singlePhase);
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        gameText.localScale = upScale;

        timer = 0f;
        Vector3 downScale = originalScale * 0.9f;
        while (timer < singlePhase)
        {
            gameText.localScale = Vector3.Lerp(upScale, downScale, timer / singlePhase);
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        gameText.localScale = downScale;

        timer = 0f;
        while (timer < singlePhase)
        {
            gameText.localScale = Vector3.Lerp(downScale, originalScale, timer / singlePhase);
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        gameText.localScale = originalScale;
    }

    private void Rotate()
    {
        float xRotation = Mathf.Sin(Time.time);
        float yRotation = Mathf.Cos(Time.time);
        // Sine and cosine of time tilt X and Y by up to ±10° a quarter cycle apart, with a
        // 2π-second period; Z is kept.
        Quaternion targetRotation = Quaternion.Euler(xRotation * 10, yRotation * 10, gameText.eulerAngles.z);
        gameText.rotation = targetRotation;
    }
}
