/*
 * Makes a sprite appear gradually: Start records the renderer's alpha and sets it to zero, then
 * Update eases alpha back toward the recorded value each frame.
 */
using UnityEngine;

public class FadeInController : MonoBehaviour
{
    [Header("Fade")]
    public float fadeValue = 5f;
    [Header("References")]
    private SpriteRenderer sprite;
    private float originalAlpha;

    void Start()
    {
        Init();
    }

    void Update()
    {
        FadeIn();
    }

    private void Init()
    {
        sprite = GetComponent<SpriteRenderer>();
        originalAlpha = sprite.color.a;

        // Start fully transparent
        Color current = sprite.color;
        current.a = 0f;
        sprite.color = current;
    }

    private void FadeIn()
    {
        // Lerp by fadeValue × deltaTime closes a fixed share of the remaining gap each frame,
        // about 8% at 5 × 0.016, so alpha approaches the target without a fixed end time.
        sprite.color = Color.Lerp(sprite.color, new Color(sprite.color.r, sprite.color.g, sprite.color.b, originalAlpha), fadeValue * Time.deltaTime);
    }
}
