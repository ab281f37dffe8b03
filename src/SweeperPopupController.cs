/*
 * Pops an object in from zero scale. If the player touches it first, it shrinks away without
 * dealing damage. Otherwise, after popupDuration it chases the player while shrinking, then deals
 * one damage and destroys itself. isChasing turns off the touch path once the chase has begun.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SweeperPopupController : MonoBehaviour
{
    [Header("References")]
    private PlayerController player;
    public FloatEffectController floatEffect;
    [Header("Sounds")]
    public SoundEffects click;
    [Header("Popup")]
    public float popupDuration;

    private Vector3 originalScale;
    bool isChasing;

    void Awake()
    {
        // The prefab scale is saved before zeroing so the pop-in has a size to grow to.
        originalScale = transform.localScale;
        transform.localScale = Vector3.zero; // start hidden
    }

    void Start()
    {
        Init();
        StartCoroutine(ScaleTo(originalScale, 1f, EaseOutBack));
        StartCoroutine(Lifetime());
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>();
        click.PlaySound(0.4f, true);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            if (isChasing)
            {
                return;
            }
            // Stopping all coroutines cancels both the pop-in and the pending Lifetime, so the
            // chase can no longer start.
            StopAllCoroutines();
            StartCoroutine(ShrinkAndDestroy());
            click.PlaySound(0.4f, true);
        }
    }

    IEnumerator Lifetime()
    {
        yield return new WaitForSeconds(popupDuration);

        // start chase sequence
        StopAllCoroutines();
        StartCoroutine(ChaseAndDestroy());
    }

    IEnumerator ChaseAndDestroy()
    {
        isChasing = true;
        floatEffect.enabled = false; // stop floating while chasing

        // chase player while shrinking
        StartCoroutine(ChasePlayer());

        // Damage comes when the 0.4 s shrink finishes, whether or not ChasePlayer has reached the
        // player.
        yield return StartCoroutine(
            ScaleTo(Vector3.zero, 0.4f, EaseInBack)
        );
        player.TakeDamage(1, false, false);
        Destroy(gameObject);
    }

    IEnumerator ChasePlayer()
    {
        while (Vector2.Distance(transform.position, player.transform.position) > 0.1f)
        {
            transform.position = Vector3.MoveTowards(
                transform.position,
                player.transform.position,
                Time.deltaTime * 90f
            );
            yield return null;
        }
    }

    IEnumerator ScaleTo(Vector3 targetScale, float duration, System.Func<float, float> easing)
    {
        Vector3 startScale = transform.localScale;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Clamping makes the last step land exactly on t = 1, and LerpUnclamped lets back
            // easing overshoot past the target or the start.
            float t = easing(Mathf.Clamp01(elapsed / duration));
            transform.localScale = Vector3.LerpUnclamped(startScale, targetScale, t);
            yield return null;
        }

        transform.localScale = targetScale;
    }

    IEnumerator ShrinkAndDestroy()
    {
        yield return StartCoroutine(ScaleTo(Vector3.zero, 0.2f, EaseInBack));
        Destroy(gameObject);
    }

    float EaseOutBack(float t)
    {
        float s = 1.70158f;
        float s2 = s + 1f;
        // Rises to about 1.1 near t = 0.58 before settling at 1, which gives the pop-in a small
        // overshoot.
        return 1f + s2 * Mathf.Pow(t - 1f, 3) + s * Mathf.Pow(t - 1f, 2);
    }

    float EaseInBack(float t)
    {
        float s = 1.70158f;
        // Dips to about -0.1 near t = 0.42, so a shrink first swells by about 10% before reaching
        // zero.
        return (s + 1f) * t * t * t - s * t * t;
    }
}
