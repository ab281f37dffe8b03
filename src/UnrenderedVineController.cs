/*
 * Vine enemy that spawns harmless and immune and waits a delay staggered by spawn order. It then
 * flickers red for a second, becomes damageable, enables its hitbox and jitters in place. On death
 * it plays its effects once, hides itself and is destroyed two seconds later.
 */
using System.Collections;
using UnityEngine;

public class UnrenderedVineController : EnemyController
{
    [Header("References")]
    public ConstantHitboxController hitbox;

    [Header("Sound References")]
    public SoundEffects spawn;
    public SoundEffects hit, die;

    [Header("Particle References")]
    public GameObject whiteScreen;

    [Header("Flicker")]
    private Color originalColor;
    /// <summary>
    /// Shared by all vines: instanceCounter hands out stagger indexes and activeCount tracks live
    /// vines. When the last vine is destroyed, both reset so the next wave starts from index 0.
    /// </summary>
    private static int instanceCounter = 0;
    private static int activeCount = 0;

    protected override void Start()
    {
        base.Start();

        activeCount++;

        Init();

        StartCoroutine(FlickerAndJitter());
    }

    private void Init()
    {
        originalColor = sprite.color;

        // Stays harmless and immune until FlickerAndJitter lifts the immunity and enables the
        // hitbox.
        canHurtPlayer = false;
        hitbox.enabled = false;

        immuneToDamage = true;

        Color flickerColor = new Color(1f, 0f, 0f, 0.5f);

        // Set to flicker color during spawn
        sprite.color = flickerColor;
    }

    private void OnDestroy()
    {
        activeCount--;
        if (activeCount <= 0)
        {
            activeCount = 0;
            instanceCounter = 0;
        }
    }

    private System.Collections.IEnumerator FlickerAndJitter()
    {
        // Determine delay order using instance counter
        int myIndex = instanceCounter++;
        // Delay is 0.05 s per index, so the fifth vine (index 4) waits 0.2 s.
        yield return new WaitForSeconds(myIndex * 0.05f);

        // --- Flicker ---
        Color flickerColor = new Color(1f, 0f, 0f, 0.5f);
        sprite.color = flickerColor;

        float flickerDuration = 1f;
        float flickerElapsed = 0f;
        float toggleInterval = 0.1f;

        // Gives ten toggles at 0.1 s intervals; visibility is forced on afterwards either way.
        while (flickerElapsed < flickerDuration)
        {
            sprite.enabled = !sprite.enabled;
            yield return new WaitForSeconds(toggleInterval);
            flickerElapsed += toggleInterval;
        }

        // Ensure visible and restore original color
        sprite.enabled = true;
        sprite.color = originalColor;
        impulse.GenerateImpulse(1f);
        immuneToDamage = false;
        hitbox.enabled = true;

        spawn.PlaySound(0.05f, true);

        // --- Shake/Jitter ---
        Vector3 originalPos = transform.localPosition;
        float jitterDuration = 0.5f;
        float elapsed = 0f;
        float jitterAmount = 0.2f;

        // Each frame offsets the position by up to 0.2 per axis from originalPos for 0.5 s, then
        // restores it exactly.
        while (elapsed < jitterDuration)
        {
            float x = Random.Range(-jitterAmount, jitterAmount);
            float y = Random.Range(-jitterAmount, jitterAmount);
            transform.localPosition = originalPos + new Vector3(x, y, 0f);
            elapsed += Time.deltaTime;
            yield return null;
        }

        transform.localPosition = originalPos;
    }

    protected override void Update()
    {
        base.Update();

        if (deathCheck)
        {
            die.PlaySoundOneShot(0.025f, false);

            hitbox.enabled = false;

            Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);

            impulse.GenerateImpulse(2f);

            // Disabling this component stops Update, so the death block runs only once before the
            // delayed Destroy.
            GetComponent<UnrenderedVineController>().enabled = false;
            hit.enabled = false;
            sprite.enabled = false;
            collider.enabled = false;

            Destroy(gameObject, 2f);
        }
    }

    public override void TakeDamage(float damageAmount)
    {
        base.TakeDamage(damageAmount);

        impulse.GenerateImpulse(0.2f);

        hit.PlaySound(0.025f, true);
    }
}
