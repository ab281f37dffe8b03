/*
 * Switches scene when the player taunts inside three trigger zones in order, A then B then C, a
 * set number of times in each. Only the moment the player enters taunt counts. A taunt in the
 * wrong zone resets progress, and a taunt outside all zones is ignored. The count for each step is
 * decoded from values held by UnrenderedShopController.
 */
using System;
using System.Text;
using UnityEngine;

public class UnrenderedSecretController : MonoBehaviour
{
    [Header("References")]
    public SceneController scene;
    private PlayerController player;

    [Header("Zones")]
    public UnrenderedSecretZoneController zoneA;
    public UnrenderedSecretZoneController zoneB;
    public UnrenderedSecretZoneController zoneC;

    [Header("Count")]
    private int step = 0;
    private int tauntCount = 0;

    [Header("Checks")]
    private bool wasTaunting;

    void Start()
    {
        Init();
    }

    private void Init()
    {
        player = FindFirstObjectByType<PlayerController>();
    }

    void Update()
    {
        CheckTaunt();
    }

    private void CheckTaunt()
    {
        if (player == null)
        {
            player = FindFirstObjectByType<PlayerController>();
            return;
        }

        bool isTaunting = player.currentState == PlayerController.state.taunt;
        // Holding the taunt counts only once, so each taunt must start anew.
        if (isTaunting && !wasTaunting)
        {
            OnTaunt();
        }

        wasTaunting = isTaunting;
    }

    private void OnTaunt()
    {
        int zone = ActiveZone();
        if (zone == -1)
        {
            return;
        }

        if (zone != step)
        {
            ResetSequence();
            return;
        }

        tauntCount++;

        if (tauntCount >= RequiredCount(step))
        {
            step++;
            tauntCount = 0;

            // After success, step stays at 3, so any later taunt inside a zone resets the
            // sequence.
            if (step >= 3)
            {
                OnSuccess();
            }
        }
    }

    private int ActiveZone()
    {
        if (zoneA.playerInside) return 0;
        if (zoneB.playerInside) return 1;
        if (zoneC.playerInside) return 2;
        return -1;
    }

    private int RequiredCount(int s)
    {
        string codes = s == 0 ? UnrenderedShopController.codeA : s == 1 ? UnrenderedShopController.codeB : UnrenderedShopController.codeC;
        // An empty value makes the step need int.MaxValue taunts, so that step can never finish.
        if (string.IsNullOrEmpty(codes)) return int.MaxValue;
        return int.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(codes)));
    }

    private void ResetSequence()
    {
        step = 0;
        tauntCount = 0;
    }

    private void OnSuccess()
    {
        Debug.Log("CORRECT");

        if (scene != null)
        {
            scene.SwitchScene();
        }
    }
}
