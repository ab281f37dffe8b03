/*
 * Ends the tutorial once the text sequence reports it has finished. It marks the tutorial complete
 * in the save, closes the inventory and shows the outro. It then plays a clear sound, starts the
 * screen fade and music fade, and switches scene. The flag set in CheckEnd starts the coroutine
 * only once. Waits use real time, so the sequence runs even when timeScale is 0.
 */
using System.Collections;
using UnityEngine;
using static SceneTransitionController;

public class TutorialEndController : MonoBehaviour
{
    [Header("References")]
    public TextSequenceController sequence;
    public SceneController scene;
    public GameObject levelOutro;
    MusicController music;
    SceneTransitionController transition;
    InventoryController inventory;

    [Header("Sound References")]
    public SoundEffects clear;

    [Header("Checks")]
    bool hasLoadedScene = false;
    bool shouldMusicFade = false;

    void Start()
    {
        Init();
    }

    void Update()
    {
        CheckEnd();
        MusicFade();
    }

    void Init()
    {
        transition = FindFirstObjectByType<SceneTransitionController>();
        music = FindFirstObjectByType<MusicController>();
        inventory = FindFirstObjectByType<InventoryController>();
    }

    void CheckEnd()
    {
        if (sequence.hasFinishedText == true && !hasLoadedScene)
        {
            StartCoroutine(TutorialEnd());
            // The flag is set in the same frame the coroutine starts, so the next Update's check
            // doesn't start a second one.
            hasLoadedScene = true;
        }
    }

    IEnumerator TutorialEnd()
    {
        // Mark tutorial as complete now that player has finished it
        if (SaveManager.Instance != null)
        {
            SaveManager.Instance.MarkTutorialComplete();
        }
        
        CloseInventory();
        levelOutro.SetActive(true);
        // Timeline: the sound plays 1.6 s after the outro appears, the fade starts 1.2 s later,
        // and the scene switches 2 s after that, 4.8 s in total.
        yield return new WaitForSecondsRealtime(1.6f);
        clear.PlaySound(0.8f);
        yield return new WaitForSecondsRealtime(1.2f);
        transition.currentState = state.fadein;
        shouldMusicFade = true;
        yield return new WaitForSecondsRealtime(2f);
        scene.SwitchScene();
    }

    void MusicFade()
    {
        if(shouldMusicFade == true)
        {
            float currentVolume = music.sound.volume;
            // Volume drops by 0.5 per second, so a volume of 1.0 reaches 0 in 2 s, the same as the
            // wait before the scene switch.
            float newVolume = Mathf.MoveTowards(currentVolume, 0f, 0.5f * Time.deltaTime);

            music.sound.volume = newVolume;
        }
    }

    public void CloseInventory()
    {
        inventory.CloseInventory();
    }
}
