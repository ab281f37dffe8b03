/*
 * Runs a scripted character through a small state machine. Update calls every per-state routine
 * each frame, and each does nothing unless its state is current; shocked and pretty have no
 * routine and act only through their events. ChangeState fires the old state's onExit, then the
 * new state's onEnter. Entrance and exit move the character to a point, and exit then destroys it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class SweeperCutsceneController : MonoBehaviour
{
    [Header("References")]
    public state currentState;
    public Animator animator;
    public AfterImageController afterImage;
    PlayerController player;
    public enum state
    {
        entrance,
        normal,
        shocked,
        stars,
        pretty,
        angry,
        enraged,
        exit
    }
    [System.Serializable]
    public class StateEvents
    {
        public state state;
        public UnityEvent onEnter;
        public UnityEvent onExit;
    }
    [Header("State Events")]
    public StateEvents[] stateEvents;
    [Header("Follow")]
    public float followSpeed;
    [Header("Entrance")]
    public Transform entrancePoint;
    [Header("Stars")]
    public GameObject star;
    [Header("Enraged")]
    public GameObject fists;
    [Header("Exit")]
    public Transform exitPoint;
    private float starTimer = 0.5f;

    public void Start()
    {
        Init();
        // Start fires onEnter for the initial state chosen in the inspector, because that state
        // never passes through ChangeState.
        InvokeStateEnter(currentState);
    }

    void Init()
    {
        player = FindFirstObjectByType<PlayerController>();

    }

    private void Update()
    {
        Entrance();
        Normal();
        Stars();
        Angry();
        Enraged();
        Exit();
    }

    void Entrance()
    {
        if (currentState != state.entrance) return;

        Vector3 target = entrancePoint.position;

        transform.position = Vector3.MoveTowards(
            transform.position,
            target,
            followSpeed * Time.deltaTime
        );

        animator.Play("Base Layer.sweeperJump");
        afterImage.CreateAfterImages();


        // Exact equality is reached because MoveTowards returns the target itself once the target
        // is within one step.
        if (transform.position == target)
        {
            ChangeState(state.normal);
        }
    }

    public void Normal()
    {
        if (currentState == state.normal)
        {
            animator.Play("Base Layer.sweeperIdle");
        }
    }

    public void Stars()
    {
        if (currentState == state.stars)
        {
            // starTimer starts at 0.5, so the first star spawns on the first frame in this state.
            // After each reset the timer grows at twice real time and passes 0.5 after about 0.25
            // s.
            starTimer += Time.deltaTime * 2f;
            if (starTimer > 0.5f)
            {
                Destroy(Instantiate(star, transform.position + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f), Quaternion.identity, GameObject.Find("TemporaryObjects").transform), 3f);
                starTimer = 0f;

            }
        }
    }

    public void Angry()
    {
        if (currentState == state.angry)
        {
            // The offset is taken from entrancePoint every frame rather than from the current
            // position, so the shake stays within 0.2 units and never drifts.
            transform.position = entrancePoint.position + (Vector3)UnityEngine.Random.insideUnitCircle * 0.2f;
        }
    }
    public void Enraged()
    {
        if (currentState == state.enraged)
        {
            transform.position = entrancePoint.position + (Vector3)UnityEngine.Random.insideUnitCircle * 0.3f;
            fists.transform.position = entrancePoint.position - (Vector3)UnityEngine.Random.insideUnitCircle * 0.5f;
        }
    }

    public void Exit()
    {
        if (currentState != state.exit) return;

        Vector3 target = exitPoint.position;

        transform.position = Vector3.MoveTowards(
            transform.position,
            target,
            followSpeed * Time.deltaTime
        );

        animator.Play("Base Layer.sweeperJump");
        afterImage.CreateAfterImages();


        if (transform.position == target)
        {
            // The exit state's onExit is fired here because the object is destroyed instead of
            // leaving through ChangeState.
            InvokeStateExit(currentState);
            Destroy(transform.gameObject);
        }
    }
    public void ChangeState(state newState)
    {
        InvokeStateExit(currentState);
        currentState = newState;
        InvokeStateEnter(currentState);
    }

    public void ChangeStateByName(string stateName)
    {
        // Matching is case-sensitive, so 'Angry' or an unknown name is ignored. A numeric string
        // such as '3' also parses, here to stars.
        if (Enum.TryParse(stateName, out state newState))
        {
            ChangeState(newState);
        }
    }

    void InvokeStateEnter(state state)
    {
        // Only the first entry for a state is invoked; duplicates are ignored, and a state with no
        // entry does nothing.
        foreach (var s in stateEvents)
        {
            if (s.state == state)
            {
                s.onEnter.Invoke();
                return;
            }
        }
    }

    void InvokeStateExit(state state)
    {
        foreach (var s in stateEvents)
        {
            if (s.state == state)
            {
                s.onExit.Invoke();
                return;
            }
        }
    }

}
