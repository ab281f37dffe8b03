/*
 * Plays a sound, fires a camera impulse and rumbles the controller once each time tailEndCheck
 * becomes true, then clears the flag.
 */
using Unity.Cinemachine;
using UnityEngine;

public class SmrogTailController : MonoBehaviour
{
    [Header("References")]
    public CinemachineImpulseSource impulse;

    [Header("Sound References")]
    public SoundEffects tail;

    [Header("Tail End")]
    public bool tailEndCheck;

    private void Update()
    {
        TailEnd();
    }

    void TailEnd()
    {
        if (tailEndCheck)
        {
            tail.PlaySound(0.04f, true);

            //Impulse Source
            impulse.GenerateImpulse();

            //Find GameController
            GameController game = FindFirstObjectByType<GameController>();

            //Rumble
            game.Rumble(0.03f, 0.05f, 0.05f);

            // Clearing the flag at the end limits the effects to one frame per setting.
            tailEndCheck = false;
        }
    }
}
