/*
 * Alternates a boss segment between sucking and resting phases on a timer. Each frame, ShouldSuck
 * advances the timer, which flips the phase and switches its sound. Sucker then shows or hides the
 * SuckArea and Wind children, and while sucking it shakes the segment around the local position
 * recorded at Start.
 */
using UnityEngine;

public class TrashSuckerController : TrashBossSegmentController
{
    [Header("Sound References")]
    public SoundEffects sucker;

    [Header("Should Suck")]
    public float shouldSuckTime;
    float shouldSuckCount;
    bool shouldSuck;

    [Header("Sucker")]
    public float jitterStrength;
    Vector3 jitterOrigin;
    protected override void Start()
    {
        base.Start();

        Init();
    }
    protected override void Update()
    {
        base.Update();

        ShouldSuck();
        Sucker();
    }

    void Init()
    {
        jitterOrigin = transform.localPosition;
    }

    void ShouldSuck()
    {
        // The count grows at twice real time, so each phase lasts shouldSuckTime / 2 seconds; for
        // example, 4 gives two seconds of sucking, then two of rest.
        shouldSuckCount += 2 * Time.deltaTime;
        if (shouldSuckCount > shouldSuckTime)
        {
            shouldSuck = !shouldSuck;
            if (shouldSuck)
            {
                sucker.sound.enabled = true;
                sucker.PlaySound(0.2f, false);
            }
            else if (!shouldSuck)
            {
                sucker.sound.enabled = false;
            }

            shouldSuckCount = 0;
        }
    }

    void Sucker()
    {
        // The children named SuckArea and Wind are looked up again on every frame.
        GameObject suckArea = transform.Find("SuckArea").gameObject;
        GameObject windEffect = transform.Find("Wind").gameObject;

        if (!deathCheck)
        {
            if (shouldSuck)
            {
                // Each offset is taken from jitterOrigin rather than the current position, so the
                // shake stays centred and never drifts.
                Vector3 jitterOffset = Random.insideUnitSphere * jitterStrength;
                transform.localPosition = jitterOrigin + jitterOffset;

                suckArea.SetActive(true);
                windEffect.SetActive(true);
            }
            else if (!shouldSuck)
            {
                suckArea.SetActive(false);
                windEffect.SetActive(false);
            }
        }
        else if(deathCheck)
        {
            // On death, the sound and both effects are forced off whatever phase the timer is in.
            sucker.sound.enabled = false;
            suckArea.SetActive(false);
            windEffect.SetActive(false);
        }
    }
}
