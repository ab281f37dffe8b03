/*
 * Runs an in-place area change: when a Player-tagged collider enters the trigger, or after a delay
 * through LoadScene, four coroutines run in parallel to fade the screen, swap the camera confiner,
 * disable input for 1.5 s and move the player after 0.5 s. The player, camera and transition
 * controller are looked up once in Start, so they must exist by then. UnityEvents fire at each
 * step, and FastLoad skips the fade and freeze, swapping bounds and position after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SceneTriggerController : MonoBehaviour
{
    [Header("References")]
    CameraController cam;
    PlayerController player;
    SceneTransitionController transition;

    [Header("Sound References")]
    public SoundEffects transitionEnter;

    [Header("Settings")]
    public Vector2 newPos;
    public string confinerName;
    public bool launchPlayer;
    /// <summary>
    /// Makes the upward launch happen only on the first unfreeze, even if the trigger fires again.
    /// </summary>
    private bool hasLaunchedPlayer;
    public bool teleportPlayer = true;

    [Header("Events")]
    public UnityEvent onEnter;
    public UnityEvent onSceneLoadStart;
    public UnityEvent onTransitionStart;
    public UnityEvent onTransitionEnd;
    public UnityEvent onBeforeMove;
    public UnityEvent onAfterMove;
    public UnityEvent onBoundsChanged;
    public UnityEvent onFreeze;
    public UnityEvent onUnfreeze;

    void Start()
    {
        Init();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Only the Player tag starts the transition; other colliders entering the trigger are
        // ignored.
        if(collision.tag == "Player")
        {
            onEnter?.Invoke();
            StartCoroutine(SceneTransition());
            StartCoroutine(NewBounds());
            StartCoroutine(FreezePlayer());
            StartCoroutine(MoveToScene());
        }
    }

    public void LoadScene(float delay)
    {
        StartCoroutine(LoadSceneCoroutine(delay));
    }

    public IEnumerator LoadSceneCoroutine(float duration)
    {
        yield return new WaitForSeconds(duration);
        onSceneLoadStart?.Invoke();
        StartCoroutine(SceneTransition());
        StartCoroutine(NewBounds());
        StartCoroutine(FreezePlayer());
        StartCoroutine(MoveToScene());
    }

    void Init()
    {
        player = FindAnyObjectByType<PlayerController>();
        cam = FindAnyObjectByType<CameraController>();
        transition = FindAnyObjectByType<SceneTransitionController>();
    }

    IEnumerator MoveToScene()
    {
        onBeforeMove?.Invoke();
        // A real-time wait, unaffected by timeScale, so the player moves 0.5 s into the 1.5 s fade
        // that SceneTransition started.
        yield return new WaitForSecondsRealtime(0.5f);
        if (teleportPlayer)
            player.transform.position = newPos;
        player.iFrameTimeCount = player.iFrameTime * 2;
        onAfterMove?.Invoke();
    }

    IEnumerator NewBounds()
    {
        // Unlike the other waits, this one uses scaled time. confinerName must name an active
        // object that has a CompositeCollider2D.
        yield return new WaitForSeconds(0.25f);

        CompositeCollider2D newBounds = GameObject.Find(confinerName).
            GetComponent<CompositeCollider2D>();

        cam.confiner.BoundingShape2D = newBounds;
        // The confiner caches its bounding shape, so the cache is cleared after the new shape is
        // assigned.
        cam.confiner.InvalidateBoundingShapeCache();

        onBoundsChanged?.Invoke();
    }

    IEnumerator FreezePlayer()
    {
        player.input.Disable();

        onFreeze?.Invoke();

        yield return new WaitForSecondsRealtime(1.5f);

        player.input.Enable();

        onUnfreeze?.Invoke();

        if (launchPlayer && !hasLaunchedPlayer)
        {
            // Applied right after input is re-enabled, giving an upward velocity of 50 as control
            // returns.
            player.rb.linearVelocityY = 50;
            hasLaunchedPlayer = true;
        }
    }

    public void FastLoad(float delay)
    {
        StartCoroutine(FastLoadCourotine(delay));
    }

    IEnumerator FastLoadCourotine(float delay)
    {
        yield return new WaitForSeconds(delay);
        CompositeCollider2D newBounds = GameObject.Find(confinerName).
            GetComponent<CompositeCollider2D>();

        cam.confiner.BoundingShape2D = newBounds;
        cam.confiner.InvalidateBoundingShapeCache();
        player.transform.position = newPos;
        onTransitionEnd?.Invoke();
    }

    IEnumerator SceneTransition()
    {
        // The fade goes in at the start and out after 1.5 real seconds, the same span for which
        // FreezePlayer disables input.
        transition.currentState = SceneTransitionController.state.fadein;

        transitionEnter.PlaySound(0.4f, true);

        onTransitionStart?.Invoke();

        yield return new WaitForSecondsRealtime(1.5f);

        transition.currentState = SceneTransitionController.state.fadeout;
        onTransitionEnd?.Invoke();
    }
}
