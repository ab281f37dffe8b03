/*
 * When the player first enters the trigger, it activates the boss, caches a named global 2D light,
 * starts rain ambience, and schedules rain particles and the boss title with coroutines.
 * hasTrigged keeps that entry one-shot. Every frame, Update then eases the light toward
 * newGlobalColor and pauses or resumes the ambience with time scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class SmrogTriggerController : MonoBehaviour
{
    [Header("References")]
    public GameObject smrog;
    CameraController cam;
    Light2D cachedGlobalLight;

    [Header("Boss Title")]
    public GameObject bossTitle;

    [Header("Scenery")]
    public ParticleSystem rain;
    public string globalLightName;
    public Color newGlobalColor;

    [Header("Sounds")]
    public SoundEffects rainAmbience;

    [Header("Checks")]
    private bool hasTrigged;
    private bool rainIsPaused;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.tag == "Player" && !hasTrigged)
        {
            SetActive();

            if (!string.IsNullOrEmpty(globalLightName))
            {
                GameObject globalObj = GameObject.Find(globalLightName);
                if (globalObj != null && globalObj.TryGetComponent<Light2D>(out Light2D gl))
                {
                    cachedGlobalLight = gl;
                }
            }

            StartCoroutine(SetRain());
            StartCoroutine(SetBossTitle());

            if (rainAmbience != null && rainAmbience.sound != null)
            {
                rainAmbience.PlaySound(0.2f, false);
                rainIsPaused = false;
            }

            hasTrigged = true;
        }
    }

    private void Update()
    {
        SetLightColor();
        SetRainAmbience();
    }

    void SetActive()
    {
        smrog.SetActive(true);
    }

    IEnumerator SetRain()
    {
        // The realtime wait still elapses during a pause. Rain particles start only if the player
        // is grounded at that moment.
        yield return new WaitForSecondsRealtime(1f);

        PlayerController player = FindFirstObjectByType<PlayerController>();

        if (rain != null && player != null)
        {
            rain.gameObject.SetActive(true);

            if(!rain.isPlaying && player.groundCheck)
            {
                rain.Play();
            }
        }
    }

    void SetRainAmbience()
    {
        if (rainAmbience == null || rainAmbience.sound == null)
            return;

        if (Time.timeScale != 0)
        {
            // rainIsPaused makes sure Pause and UnPause are called only when the state changes,
            // not every frame.
            if (rainIsPaused)
            {
                rainAmbience.sound.UnPause();
                rainIsPaused = false;
            }
        }
        else
        {
            if (!rainIsPaused)
            {
                rainAmbience.sound.Pause();
                rainIsPaused = true;
            }
        }
    }

    IEnumerator SetBossTitle()
    {
        // This uses scaled time, unlike the rain delay, so a pause holds back the title.
        yield return new WaitForSeconds(2.5f);

        bossTitle.SetActive(true);
    }

    void SetLightColor()
    {
        if(hasTrigged)
        {
            if (cachedGlobalLight != null)
                cachedGlobalLight.color = Color.Lerp(cachedGlobalLight.color, newGlobalColor, 5 * Time.deltaTime);
            else
            {
                // If the light was not found at trigger time, the lookup is retried each frame
                // until it succeeds.
                if (!string.IsNullOrEmpty(globalLightName))
                {
                    GameObject globalObj = GameObject.Find(globalLightName);
                    if (globalObj != null && globalObj.TryGetComponent<Light2D>(out Light2D gl))
                        cachedGlobalLight = gl;
                }
            }
        }
    }
}
