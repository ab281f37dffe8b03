/*
 * Moves the object on a small circle plus Perlin drift around its starting position, using the
 * same 0.6 cycle rate as the boss's idle hover.
 */
using UnityEngine;

public class SmrogStemController : MonoBehaviour
{
    [Header("Animation")]
    Vector3 startPos;

    private void Start()
    {
        Init();
    }

    private void Update()
    {
        CircleAround();
    }

    void Init()
    {
        startPos = transform.position;
    }

    void CircleAround()
    {
        //Slow Animation Cycle
        float timeScale = 0.6f;
        float angleCos = Time.time * timeScale * Mathf.PI * 2;
        float angleSin = Time.time * timeScale * Mathf.PI * 2;

        //Circular Motion Offset
        float circularX = Mathf.Cos(angleCos) * 0.4f;
        float circularY = Mathf.Sin(angleSin) * 0.4f;

        //Random Perlin Noise Motion Offset
        float noiseScale = 0.4f;
        float newX = (Mathf.PerlinNoise(Time.time * noiseScale, 0f) - 0.5f) * 2f * 0.3f;
        float newY = (Mathf.PerlinNoise(0f, Time.time * noiseScale) - 0.5f) * 2f * 0.3f;

        //Apply Position Offset
        transform.position = startPos - new Vector3(circularX + newX, circularY + newY, 0);
    }
}
