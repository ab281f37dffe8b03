/*
 * Muffles audio while the player is in water by moving an AudioMixer's exposed "LowpassCutoff"
 * parameter between 22000 and 800. It also sets and clears the player's lowGravity flag on entry
 * and exit. The triggers only choose a target value; Update eases the current value toward it each
 * frame and writes it to the mixer. OnDestroy puts the mixer back at the normal cutoff.
 */
using UnityEngine;
using UnityEngine.Audio;

public class WaterController : MonoBehaviour
{
    [Header("References")]
    public AudioMixer mixer;
    PlayerController player;

    [Header("Filter")]
    string lowpassParam = "LowpassCutoff";
    float underwaterLowpass = 800f;
    float normalLowpass = 22000f;
    float transitionSpeed = 2f;

    float targetLowpass;
    float currentLowpass;

    [Header("Count")]
    int playersInside = 0;

    void Start()
    {
        Init();
    }

    void Update()
    {
        Mixer();
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>();

        currentLowpass = normalLowpass;
        targetLowpass = normalLowpass;

        ApplyMixerValues(currentLowpass);
    }

    void Mixer()
    {
       
        // With t = deltaTime × 2 at 60 fps, each frame closes about 3.3% of the remaining gap.
        // From 22000 toward 800, the first frame moves about 707, to roughly 21293. The value
        // approaches the target without landing exactly on it.
        currentLowpass = Mathf.Lerp(currentLowpass, targetLowpass, Time.deltaTime * transitionSpeed);

        
        ApplyMixerValues(currentLowpass);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            // Counts entries by "Player"-tagged colliders. On exit the count is clamped at zero,
            // and the filter only opens again when it returns to zero.
            playersInside++;

            player.lowGravity = true;
            SetUnderwaterFilter(true);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playersInside = Mathf.Max(0, playersInside - 1);

            player.lowGravity = false;

            if(playersInside == 0)
            {
                SetUnderwaterFilter(false);
            }
        }
    }

    void SetUnderwaterFilter(bool underwater)
    {
        targetLowpass = underwater ? underwaterLowpass : normalLowpass;
    }

    void ApplyMixerValues(float lowpass)
    {
        // Without a mixer the cutoff is still tracked, but nothing is written.
        if (mixer == null) return;

        mixer.SetFloat(lowpassParam, lowpass);
    }

    void OnDestroy()
    {
        currentLowpass = normalLowpass;
        targetLowpass = normalLowpass;
        ApplyMixerValues(normalLowpass);
    }
}
