/*
 * Shows the player's health as a row of child card elements, where child index i stands for health
 * point i. Start caches each child's resting position and rotation, parks inactive cards far
 * below, and gives each active card a float coroutine and a flip coroutine. Update polls the
 * player's health and max health every frame. When either changes, it runs one UpdateCards
 * sequence, which slides cards in or out one at a time. While exactly one card is active, that
 * card also jitters.
 */
using UnityEngine;
using System.Collections;

public class HealthCardController : MonoBehaviour
{
    [Header("Animation")]
    public float jitterIntensity = 10f;
    public float flipDuration = 0.5f;
    public float flipInterval = 2f;
    public float flipSpread = 0.3f;
    public float cardSlideDuration = 0.3f;
    public float slideDistance = 100f;

    [Header("References")]
    private PlayerController player;

    [Header("Health")]
    private int previousMaxHP;
    private Vector2[] originalAnchoredPositions;
    private Quaternion[] originalRotations;
    /// <summary>
    /// Coroutine handles are kept per child index so a card's loops can be stopped before they are
    /// restarted or before the card slides out.
    /// </summary>
    private Coroutine[] motionRoutines;
    private Coroutine[] flipRoutines;
    /// <summary>
    /// Read every frame by FloatAnimation and recomputed every frame in Update.
    /// </summary>
    private bool shouldJitter;
    /// <summary>
    /// Changed only when UpdateCards finishes, so during a slide it still holds the old count.
    /// </summary>
    private int currentActiveCards;
    private int targetHealth;
    /// <summary>
    /// True while UpdateCards runs, so Update cannot start a second, overlapping sequence; a health
    /// change made meanwhile is picked up on the first frame after it ends.
    /// </summary>
    private bool isUpdating;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        player = FindAnyObjectByType<PlayerController>();
        CacheOriginalTransforms();
        previousMaxHP = player.maxHealthPoints;
        int desiredHealth = player.maxHealthPoints;
        // Clamped to max health, e.g. 5 health with max 3 gives 3 active cards.
        currentActiveCards = Mathf.Clamp(player.healthPoints, 0, desiredHealth);

        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform card = transform.GetChild(i) as RectTransform;
            // Only the first healthPoints children animate; the rest are parked far below, ten
            // slide distances down, out of view.
            if (i < currentActiveCards)
            {
                StartCardAnimations(i);
            }
            else
            {
                card.anchoredPosition = originalAnchoredPositions[i] + Vector2.down * slideDistance * 10f;
            }
        }
    }

    private void CacheOriginalTransforms()
    {
        // Arrays are sized to the child count at Start, so children added later have no cached
        // transforms.
        int count = transform.childCount;
        originalAnchoredPositions = new Vector2[count];
        originalRotations = new Quaternion[count];
        motionRoutines = new Coroutine[count];
        flipRoutines = new Coroutine[count];

        for (int i = 0; i < count; i++)
        {
            RectTransform card = transform.GetChild(i) as RectTransform;
            originalAnchoredPositions[i] = card.anchoredPosition;
            originalRotations[i] = card.rotation;
        }
    }

    private void StartCardAnimations(int index)
    {
        // Stopping first keeps two coroutines from writing to the same card when a card is
        // restarted.
        if (motionRoutines[index] != null) StopCoroutine(motionRoutines[index]);
        if (flipRoutines[index] != null) StopCoroutine(flipRoutines[index]);

        motionRoutines[index] = StartCoroutine(FloatAnimation(index));
        flipRoutines[index] = StartCoroutine(FlipAnimation(index));
    }

    private IEnumerator FlipAnimation(int index)
    {
        RectTransform card = transform.GetChild(index) as RectTransform;
        Vector3 originalEuler = originalRotations[index].eulerAngles;
        // A random start delay of 0 to flipSpread seconds keeps the cards from flipping in sync.
        yield return new WaitForSeconds(Random.Range(0f, flipSpread));

        while (true)
        {
            float startY = card.eulerAngles.y;
            // Each flip is a full 360° turn about Y, eased by SmoothStep, which clamps t so the
            // last frame reaches targetY.
            float targetY = startY + 360f;
            float elapsed = 0f;

            while (elapsed < flipDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / flipDuration);
                float newY = Mathf.Lerp(startY, targetY, t);
                card.rotation = Quaternion.Euler(originalEuler.x, newY, originalEuler.z);
                yield return null;
            }

            // Snapping back to the cached rotation makes every cycle start from the same
            // orientation.
            card.rotation = originalRotations[index];
            yield return new WaitForSeconds(Random.Range(flipInterval, flipInterval + 0.5f));
        }
    }

    private IEnumerator FloatAnimation(int index)
    {
        RectTransform card = transform.GetChild(index) as RectTransform;
        // A random phase of 0 to 5 radians puts each card's bobbing out of step with the others.
        float phase = Random.Range(0f, 5f);
        Vector2 basePosition = originalAnchoredPositions[index];

        while (true)
        {
            // Bobs ±10 units at 5 rad/s, which is a period of about 1.26 s.
            float offsetY = Mathf.Sin(Time.time * 5 + phase) * 10f;
            Vector2 jitter = (shouldJitter && index == 0)
                ? new Vector2(Random.Range(-jitterIntensity, jitterIntensity), Random.Range(-jitterIntensity, jitterIntensity))
                : Vector2.zero;
            // Position is rebuilt from basePosition every frame, so this loop overrides any other
            // write to the card's position while it runs.
            card.anchoredPosition = basePosition + new Vector2(0, offsetY) + jitter;
            yield return null;
        }
    }

    private void Update()
    {
        if (!isUpdating)
        {
            if (player.healthPoints != currentActiveCards || player.maxHealthPoints != previousMaxHP)
            {
                // Clamped, e.g. health -1 gives a target of 0.
                targetHealth = Mathf.Clamp(player.healthPoints, 0, player.maxHealthPoints);
                StartCoroutine(UpdateCards());
                previousMaxHP = player.maxHealthPoints;
            }
        }
        shouldJitter = currentActiveCards == 1;
    }

    private IEnumerator UpdateCards()
    {
        isUpdating = true;
        // If the target equals the current count, the remove branch runs and its loop does
        // nothing.
        if (targetHealth - currentActiveCards > 0)
        {
            // Example: going from 2 to 4 adds index 2 and then index 3, each waiting for the
            // previous slide to finish.
            for (int i = currentActiveCards; i < targetHealth; i++)
            {
                yield return StartCoroutine(AddCardAnimation(i));
            }
        }
        else
        {
            // Example: going from 4 to 1 removes index 3, then 2, then 1, starting from the top.
            for (int i = currentActiveCards - 1; i >= targetHealth; i--)
            {
                yield return StartCoroutine(RemoveCardAnimation(i));
            }
        }
        currentActiveCards = targetHealth;
        isUpdating = false;
    }

    private IEnumerator AddCardAnimation(int index)
    {
        RectTransform card = transform.GetChild(index) as RectTransform;
        Vector2 startPos = originalAnchoredPositions[index] + Vector2.down * slideDistance;
        Vector2 endPos = originalAnchoredPositions[index];
        float elapsed = 0f;
        card.anchoredPosition = startPos;

        while (elapsed < cardSlideDuration)
        {
            elapsed += Time.deltaTime;
            // The factor of 3 makes the card arrive after a third of cardSlideDuration, e.g. 0.1 s
            // of 0.3 s, and hold there for the rest.
            float t = Mathf.SmoothStep(0f, 1f, elapsed / cardSlideDuration * 3f);
            card.anchoredPosition = Vector2.Lerp(startPos, endPos, t);
            yield return null;
        }

        // The card is handed back to its float and flip loops only after the slide, because the
        // float loop would otherwise overwrite the slide.
        StartCardAnimations(index);
    }

    private IEnumerator RemoveCardAnimation(int index)
    {
        RectTransform card = transform.GetChild(index) as RectTransform;
        Vector2 startPos = card.anchoredPosition;
        // Slides ten slide distances below, the same parking depth used in Init.
        Vector2 endPos = startPos + Vector2.down * slideDistance * 10f;
        float elapsed = 0f;

        // The loops are stopped before sliding so the float loop cannot pull the card back; the
        // card keeps whatever rotation it had when its flip stopped.
        if (motionRoutines[index] != null) StopCoroutine(motionRoutines[index]);
        if (flipRoutines[index] != null) StopCoroutine(flipRoutines[index]);

        while (elapsed < cardSlideDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, elapsed / cardSlideDuration);
            card.anchoredPosition = Vector2.Lerp(startPos, endPos, t);
            yield return null;
        }
    }
}
