/*
 * Telegraphed arrow: it fades in, waits for its slot in a launch queue shared by all arrows, eases
 * backward, then snaps to its start and flies along its facing direction with the hitbox on. On
 * hitting the Ground layer it freezes, shakes the camera, wobbles on a damped spring, keeps its
 * hitbox briefly and then fades out.
 */
using System.Collections;
using Unity.Cinemachine;
using UnityEngine;

public class UnrenderedArrowController : MonoBehaviour
{
    [Header("References")]
    public GameObject lineIndicator;
    public SpriteRenderer sprite;
    public ConstantHitboxController hitbox;
    public CinemachineImpulseSource impulse;
    public Rigidbody2D rb;

    [Header("Sound References")]
    public SoundEffects hit;
    public SoundEffects launch;

    [Header("Arrow")]
    public float arrowSpeed;
    Vector3 arrowDir;

    // Windup
    float windupDist = 3f;
    float windupTime = 0.5f;
    float holdTime = 0.12f;
    float fadeInTime = 0.3f;
    /// <summary>
    /// Static, so every arrow shares it: it holds the earliest time the next arrow may begin its
    /// windup.
    /// </summary>
    static float nextLaunchTime = -1f;

    // Screen Shake
    float springAmp = 35f;
    float springFreq = 50f;
    float springDamp = 2f;

    // Hitbox
    float hitboxLinger = 0.3f;

    [Header("Checks")]
    bool hasLanded;
    
    void Start()
    {
        Init();
    }

    void Init()
    {
        hitbox.enabled = false;
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);
        arrowDir = transform.right;
        StartCoroutine(FadeIn());
        StartCoroutine(Launch());
    }

    void Update()
    {
        FadeOut();
    }

    IEnumerator FadeIn()
    {
        float t = 0;
        while (t < 1f)
        {
            t += Time.deltaTime / fadeInTime;
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, Mathf.Clamp01(t));
            yield return null;
        }
    }
    
    IEnumerator Launch()
    {
        // Arrows spawned together are staggered 0.17 seconds apart (0.05 plus holdTime). Three
        // spawned at time 10 launch at 10, 10.17 and 10.34. An idle queue is reset to the current
        // time so no stale backlog builds up.
        if (nextLaunchTime < Time.time) nextLaunchTime = Time.time;
        float myLaunchTime = nextLaunchTime;
        nextLaunchTime += 0.05f + holdTime;

        yield return new WaitUntil(() => Time.time >= myLaunchTime);

        Vector3 origin = transform.position;
        Vector3 pullback = origin - arrowDir * windupDist;

        float t = 0;
        while (t < 1f)
        {
            t += Time.deltaTime / windupTime;
            float evaluatedT = Mathf.Clamp01(t);
            // Cubing t makes the pullback start slowly and speed up. At t 0.5 the arrow has
            // covered only one eighth of windupDist.
            evaluatedT = evaluatedT * evaluatedT * evaluatedT;
            transform.position = Vector3.Lerp(origin, pullback, evaluatedT);
            yield return null;
        }

        yield return new WaitForSeconds(holdTime);

        launch.PlaySound(0.4f);
        lineIndicator.SetActive(false);
        hitbox.enabled = true;
        // Snapping back to origin before setting the velocity makes the flight begin at the spawn
        // point rather than the pulled-back spot.
        transform.position = origin;
        rb.linearVelocity = arrowDir * arrowSpeed;
    }

    IEnumerator Spring()
    {
        float t = 0;

        float baseZ = transform.eulerAngles.z;
        // The loop runs until the envelope 35·e^(-2t) falls to 0.01, about 4.1 seconds, swinging
        // the angle up to 35 degrees around baseZ.
        while (springAmp * Mathf.Exp(-springDamp * t) > 0.01f)
        {
            t += Time.deltaTime;
            float angle = springAmp * Mathf.Exp(-springDamp * t) * Mathf.Sin(springFreq * t);
            transform.eulerAngles = new Vector3(0, 0, baseZ + angle);
            yield return null;
        }

        transform.eulerAngles = new Vector3(0, 0, baseZ);
        rb.constraints = RigidbodyConstraints2D.FreezeAll;
    }

    IEnumerator LingerHitbox()
    {
        yield return new WaitForSeconds(hitboxLinger);
        hitbox.enabled = false;
    }

    void FadeOut()
    {
        if (hasLanded)
        {
            // After landing, alpha drops by 0.5 per second, so a fully opaque arrow becomes
            // invisible in two seconds.
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, sprite.color.a - (Time.deltaTime * 0.5f));
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer != LayerMask.NameToLayer("Ground")) return;
        if (!hasLanded)
        {
            StartCoroutine(LingerHitbox());
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0;
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
            impulse.GenerateImpulse(1);
            StartCoroutine(Spring());
            hit.PlaySound(0.2f);
            hasLanded = true;
        }
    }
}
