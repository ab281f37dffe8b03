/*
 * One level button on the time attack select screen. Start finds the fade controller and the
 * MenuTheme audio, locks the level if its number is above the highest level reached, and requests
 * the top four Steam leaderboard times for display. Update refreshes the lock visuals every frame.
 * TryStart runs at most once on an unlocked level: it disables UI input, puts TallyController into
 * time attack for this level with the timer running, plays a pump animation, fades and switches
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using TMPro;
using Steamworks;
using Steamworks.Data;
using System.Text;

public class TimeAttackController : MonoBehaviour
{
    [Header("Checks")]
    private bool levelLocked = true;

    [Header("References")]
    public SceneController scene;
    public Image lockImage;
    public GameObject levelText;
    public GameObject lockedText;
    private TitleSceneTransitionController transition;

    [Header("Sound References")]
    public SoundEffects start;
    private AudioSource menuTheme;

    [Header("Level")]
    public int levelNumber;
    private bool hasStartCheck;

    [Header("Leaderboard")]
    public TMP_Text leaderboardText;
    public string leaderboardNamePrefix = "TimeAttack_Level";

    private void Start()
    {
        Init();
        CheckLevelStatus();
        RefreshLeaderboard();
    }

    private void Update()
    {
        ChangeImageStatus();
    }

    private void Init()
    {
        transition = FindFirstObjectByType<TitleSceneTransitionController>();
        // Needs an active object named MenuTheme that has an AudioSource.
        menuTheme = GameObject.Find("MenuTheme").GetComponent<AudioSource>();
    }

    private void ChangeImageStatus()
    {
        if (levelLocked)
        {
            lockedText.SetActive(true);
            levelText.SetActive(false);
            // Only the lock image's alpha changes, to 1 when locked and 0 when unlocked; its RGB
            // is kept.
            lockImage.color = new UnityEngine.Color(lockImage.color.r, lockImage.color.g, lockImage.color.b, 1f);
        }
        else
        {
            lockedText.SetActive(false);
            lockImage.color = new UnityEngine.Color(lockImage.color.r, lockImage.color.g, lockImage.color.b, 0f);
            levelText.SetActive(true);
        }
    }

    private void CheckLevelStatus()
    {
        if (SaveManager.Instance == null) return;
        // Example: if the highest level reached is 3, levels 1 to 3 are open and level 4 and above
        // are locked.
        levelLocked = levelNumber > SaveManager.Instance.GetHighestLevelReached();
    }

    public void TryStart()
    {
        if (hasStartCheck || levelLocked) return;
        StartCoroutine(StartGameCoroutine());
        // Turning off the EventSystem stops further menu input during the transition.
        EventSystem.current.enabled = false;
        start.PlaySound(0.2f);
        menuTheme.enabled = false;
        TallyController.ResetAllValues();
        TallyController.timeAttackMode = true;
        TallyController.timeAttackLevel = levelNumber;
        TallyController.timerRunning = true;
        hasStartCheck = true;
    }

    private IEnumerator StartGameCoroutine()
    {
        yield return StartCoroutine(PumpAnimation());
        yield return new WaitForSecondsRealtime(2f);
        // The fade state is set after 2 realtime seconds, and the scene switches 2 seconds after
        // that.
        transition.currentState = TitleSceneTransitionController.state.fadein;
        yield return new WaitForSecondsRealtime(2f);
        scene.SwitchScene();
    }

    private IEnumerator PumpAnimation()
    {
        Vector3 originalScale = transform.localScale;
        Vector3 upScale = originalScale * 1.1f;
        float singlePhase = 0.06f;

        float timer = 0f;
        while (timer < singlePhase)
        {
            transform.localScale = Vector3.Lerp(originalScale, upScale, timer / singlePhase);
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        transform.localScale = upScale;

        timer = 0f;
        Vector3 downScale = originalScale * 0.9f;
        while (timer < singlePhase)
        {
            transform.localScale = Vector3.Lerp(upScale, downScale, timer / singlePhase);
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        transform.localScale = downScale;

        timer = 0f;
        while (timer < singlePhase)
        {
            transform.localScale = Vector3.Lerp(downScale, originalScale, timer / singlePhase);
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        transform.localScale = originalScale;
    }

    private void RefreshLeaderboard()
    {
        // Without Steam, shows an offline message and requests nothing.
        if (SteamController.Instance == null || !SteamController.SteamAvailable)
        {
            if (leaderboardText)
                leaderboardText.text = "Steam not available.\nLeaderboard offline.";
            return;
        }

        // Example: prefix plus level 3 gives "TimeAttack_Level3".
        string leaderboardName = leaderboardNamePrefix + levelNumber.ToString();
        int topCount = 4;

        // Ascending sort with millisecond display ranks lower times first; the callback checks the
        // text field again before writing.
        SteamController.Instance.FetchTopScores(leaderboardName, topCount, (LeaderboardEntry[] entries) =>
        {
            if (entries == null || entries.Length == 0)
            {
                if (leaderboardText)
                    leaderboardText.text = "No times posted yet.\nBe the first!";
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<b> TOP 4 </b>");
            sb.AppendLine();

            for (int i = 0; i < entries.Length; i++)
            {
                LeaderboardEntry entry = entries[i];
                string playerName = entry.User.Name;
                string time = FormatLeaderboardTime(entry.Score);
                // Rank is right-aligned to width 2 and the name left-aligned to width 20, so the
                // times line up in a column.
                sb.AppendLine($"{entry.GlobalRank,2}. {playerName,-20} {time}");
            }

            if (leaderboardText)
                leaderboardText.text = sb.ToString();
        }, LeaderboardSort.Ascending, LeaderboardDisplay.TimeMilliSeconds);
    }

    private string FormatLeaderboardTime(int milliseconds)
    {
        // Example: 83456 ms gives 1 minute, 23 seconds and 456 ms, shown as "1:23.456".
        int minutes = milliseconds / 60000;
        int seconds = (milliseconds % 60000) / 1000;
        int ms = milliseconds % 1000;
        return $"{minutes:0}:{seconds:00}.{ms:000}";
    }
}
