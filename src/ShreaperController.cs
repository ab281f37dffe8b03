/*
 * Drives a hovering enemy that trails the player at a fixed side offset and strikes during a
 * lights-out event. Each frame, Update runs hover, death handling and lights-out handling in that
 * order, and currentState gates each of them. Three coroutine handles (attack, respawn, flicker)
 * are shared by these methods, and each is stopped and cleared before it is replaced. On death the
 * enemy flickers out and waits hidden, also waiting while lights-out is active or about to start.
 * It then reappears beside the player with restored health and flickers back in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShreaperController : EnemyController
{
    [Header("References")]
    public LightsOutController lightsOut;

    [Header("States")]
    public state currentState;
    /// <summary>
    /// Only normal hovers and attacks; die covers the fading flicker, respawning covers the hidden
    /// wait.
    /// </summary>
    public enum state { normal, die, respawning };

    [Header("Sound References")]
    public SoundEffects appear;
    public SoundEffects disappear;

    [Header("Particle References")]
    public ParticleSystem mist;

    [Header("Hover")]
    public float hoverHeight;
    public float hoverSpeed;
    public float followSpeed;
    public float preferredDistance;
    public bool followLeft;

    /// <summary>
    /// Random phase set in Init, so several of these enemies do not bob in step.
    /// </summary>
    private float timeOffset;

    [Header("Attack")]
    private Coroutine attackRoutine;
    private Coroutine respawnRoutine;
    private Coroutine flickerRoutine;

    /// <summary>
    /// Captured in Init so ResetSprite can undo the raised draw order used while attacking.
    /// </summary>
    private string originalLayerName;
    private int originalOrder;

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();

        Init();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        Hover();
        Respawn();
        HandleLightsOut();
    }

    private void OnDisable()
    {
        // Clearing the handles lets the null checks in Respawn and HandleLightsOut treat every
        // routine as not running after the object is enabled again.
        attackRoutine = null;
        respawnRoutine = null;
        flickerRoutine = null;

        ResetSprite();

        if (mist != null)
        {
            mist.Stop();
        }
    }

    private void OnEnable()
    {
        // Without a player the reset is skipped; otherwise a re-enabled enemy returns to normal,
        // alive and visible, and flickers in.
        if (this.player == null)
        {
            return;
        }

        currentState = state.normal;
        this.deathCheck = false;
        this.sprite.enabled = true;
        flickerRoutine = StartCoroutine(this.Flicker(false));
    }

    void Init()
    {
        this.timeOffset = UnityEngine.Random.Range(0f, 100f);
        this.originalLayerName = this.sprite.sortingLayerName;
        this.originalOrder = this.sprite.sortingOrder;
        flickerRoutine = StartCoroutine(this.Flicker(false));
    }

    void Hover()
    {
        if (this.currentState == state.normal)
        {
            if (this.player != null)
            {
                // Side hover movement
                float sideHover = Mathf.Sin((Time.time + this.timeOffset) * this.hoverSpeed) * this.hoverHeight;
                // side is -1 for the player's left and +1 for the right; with preferredDistance 3
                // and followLeft, targetX is the player's x minus 3.
                float side = this.followLeft ? -1f : 1f;
                float targetX = this.player.transform.position.x + (side * this.preferredDistance);
                float targetY = this.player.transform.position.y + sideHover;

                Vector3 target = new Vector3(targetX, targetY, this.transform.position.z);
                // Lerp closes the fraction followSpeed * deltaTime of the gap each frame, so the
                // approach eases out; Vector3.Lerp clamps that factor at 1, which snaps straight
                // to the target.
                this.transform.position =
                    Vector3.Lerp(this.transform.position, target, this.followSpeed * Time.deltaTime);

                // flipX is true whenever the enemy is right of the player.
                this.sprite.flipX = this.transform.position.x > this.player.transform.position.x;
            }

            if (!mist.isPlaying)
            {
                mist.Play();
            }
        }
    }

    void Respawn()
    {
        // Fires once per death, because the state changes to die below and stays off normal until
        // the respawn sequence restores it.
        if (this.deathCheck && this.currentState == state.normal)
        {
            if (attackRoutine != null)
            {
                StopCoroutine(attackRoutine);
                attackRoutine = null;
                // An interrupted attack can leave the sprite red and drawn above the darkness, so
                // it is restored.
                ResetSprite();
            }

            if (respawnRoutine != null)
            {
                StopCoroutine(respawnRoutine);
                respawnRoutine = null;
            }

            if (flickerRoutine != null)
            {
                StopCoroutine(flickerRoutine);
                flickerRoutine = null;
            }

            currentState = state.die;
            mist.Stop();
            disappear.PlaySound(0.2f, true);

            respawnRoutine = StartCoroutine(RespawnSequence());
        }
    }

    private IEnumerator RespawnSequence()
    {
        // Yielding on the dying flicker hides the sprite only after the flicker ends.
        flickerRoutine = StartCoroutine(Flicker(true));
        yield return flickerRoutine;
        flickerRoutine = null;
        this.sprite.enabled = false;
        currentState = state.respawning;
        yield return new WaitForSeconds(3f);

        // Wait until lights out is over before respawning
        while (this.lightsOut.lightsOut || this.lightsOut.aboutToLightsOut)
        {
            yield return null;
        }

        // Respawn
        this.healthPoints = 3f;
        // deathCheck is cleared before the state returns to normal, so Respawn does not fire again
        // on the next frame.
        deathCheck = false;
        gameObject.layer = LayerMask.NameToLayer("Enemy");
        deathHitStopCheck = false;
        float side = this.followLeft ? -1f : 1f;
        transform.position = new Vector3(
            this.player.transform.position.x + (side * this.preferredDistance),
            this.player.transform.position.y,
            this.transform.position.z);

        // The state is normal before the appearing flicker, so Hover already moves it while it
        // flickers in.
        currentState = state.normal;
        flickerRoutine = StartCoroutine(Flicker(false));
        yield return flickerRoutine;

        flickerRoutine = null;
        respawnRoutine = null;
    }

    private IEnumerator Flicker(bool dying)
    {
        // A dying flicker lasts 0.4 s and an appearing one 1.5 s.
        float duration = dying ? 0.4f : 1.5f;
        float elapsed = 0f;
        bool soundPlayed = false;

        while (elapsed < duration)
        {
            this.sprite.enabled =
                !this.sprite.enabled;

            // The appear sound plays once, at the first toggle past the halfway point; a dying
            // flicker plays no sound.
            if (!soundPlayed && elapsed >= duration / 2)
            {
                if (!dying)
                {
                    appear.PlaySound(0.1f, true);
                }

                soundPlayed = true;
            }

            // t falls from 1 to 0, so waits shrink and the flicker speeds up: when appearing, the
            // first wait is 0.2 s, and at elapsed 0.75 s the wait is Lerp(0.02, 0.2, 0.5) = 0.11
            // s.
            float t = 1f - (elapsed / duration);

            float wait = dying
                ? Mathf.Lerp(0.01f, 0.05f, t)
                : Mathf.Lerp(0.02f, 0.2f, t);

            yield return new WaitForSeconds(wait);

            // elapsed sums the requested waits, not measured time.
            elapsed += wait;
        }

        // The sprite ends visible after appearing and hidden after dying, whatever the last toggle
        // left.
        this.sprite.enabled = !dying;
    }

    void HandleLightsOut()
    {
        // Any state other than normal cancels a running attack.
        if (this.currentState != state.normal)
        {
            if (attackRoutine != null)
            {
                StopCoroutine(attackRoutine);
                attackRoutine = null;
                ResetSprite();
            }
            return;
        }


        // An attack starts when the lights go out and none is tracked; if the lights return first,
        // it is cancelled and the sprite reset.
        if (this.lightsOut.lightsOut && attackRoutine == null)
        {
            attackRoutine = StartCoroutine(Attack());
        }
        else if (!this.lightsOut.lightsOut && attackRoutine != null)
        {
            StopCoroutine(attackRoutine);
            attackRoutine = null;
            ResetSprite();
        }
    }

    private IEnumerator Attack()
    {
        // The state is rechecked after this delay because the enemy may die during it.
        yield return new WaitForSeconds(0.3f);

        if (this.currentState != state.normal)
        {
            attackRoutine = null;
            yield break;
        }

        for (int i = 0; i < 3; i++)
        {
            if (this.currentState != state.normal)
            {
                ResetSprite();
                attackRoutine = null;
                yield break;
            }

            // Each of three pulses tints it red with flashMaterial and draws it just above the
            // lights-out sprite so it shows over the darkness. The pulses total about 0.42 s after
            // the 0.3 s delay.
            this.sprite.material =
                this.flashMaterial;
            this.sprite.color =
                Color.red;
            this.sprite.sortingLayerName
                = this.lightsOut.sprite.sortingLayerName;
            this.sprite.sortingOrder =
                this.lightsOut.sprite.sortingOrder + 1;

            yield return new WaitForSeconds(0.07f);

            ResetSprite();

            yield return new WaitForSeconds(0.07f);
        }

        if (this.player != null && this.currentState == state.normal)
        {
            player.TakeDamage(1, false, false);
        }

        // The handle is kept until the lights return, so a long lights-out brings no second attack.
        while (this.lightsOut.lightsOut)
        {
            yield return null;
        }

        attackRoutine = null;
    }

    void ResetSprite()
    {
        this.sprite.material = this.originalMaterial;
        this.sprite.color = Color.white;
        this.sprite.sortingLayerName = this.originalLayerName;
        this.sprite.sortingOrder = this.originalOrder;
    }
}
