/*
 * Types out a TextMeshPro message one character at a time, gives each newly shown glyph a brief
 * decaying shake, then eases the whole object downward. Awake takes the text already in the
 * component as the message and blanks the component. Start, StartTyping or SetNewMessage launches
 * the TypeText coroutine, stopping one that is already running. Each visible character added while
 * typeSound is set queues a CharShake record, and Update moves that glyph's vertices every frame
 * until the record's time runs out. After the last character and a half-second pause, the
 * coroutine moves the object 2000 units down over ten seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;

public class BossTitleEffect : MonoBehaviour
{
    [Header("Speed")]
    public float textSpeed;

    [Header("Text")]
    private string message;
    private TMP_Text textComponent;
    private Coroutine typingCoroutine;

    [Header("Sound References")]
    public SoundEffects typeSound;

    void Awake()
    {
        textComponent = GetComponent<TMP_Text>();

        // When no message is set, the text authored on the component becomes the message.
        if (string.IsNullOrEmpty(message))
        {
            message = textComponent.text;
        }

        textComponent.text = "";
    }

    void Start()
    {
        StartTyping();
    }

    public void StartTyping()
    {
        // Stopping the running coroutine first keeps two typing passes from appending to the same
        // text.
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
        }

        typingCoroutine = StartCoroutine(TypeText());
    }

    public void SetNewMessage(string newMessage)
    {
        message = newMessage;
        StartTyping();
    }

    private IEnumerator TypeText()
    {
        textComponent.text = "";
        // Queued shakes refer to character indices of the old text, so they are dropped when
        // typing restarts.
        activeShakes.Clear();

        foreach (char letter in message)
        {
            textComponent.text += letter;

            // Force mesh update to get accurate vertex positions
            textComponent.ForceMeshUpdate();

            // Shakes are queued only while typeSound is assigned, and never for whitespace.
            if (typeSound != null && !char.IsWhiteSpace(letter))
            {
                typeSound.PlaySound(0.2f, false);
                StartShakeForLastCharacter();
            }

            // The delay per character is 1/textSpeed seconds; for example, textSpeed 20 gives 0.05
            // s, and a textSpeed of 0 gives an infinite wait.
            yield return new WaitForSeconds(1f/textSpeed);
        }

        yield return new WaitForSeconds(0.5f);

        Vector3 startPos = transform.position;
        Vector3 targetPos = startPos + Vector3.down * 2000f;
        float duration = 10f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            // Ease in - faster at end
            t = t * t;

            transform.position = Vector3.Lerp(startPos, targetPos, t);
            yield return null;
        }

        // Vector3.Lerp clamps t at 1, and this line sets the exact end point once the loop ends.
        transform.position = targetPos;
    }

    private void StartShakeForLastCharacter()
    {
        // characterCount = letters that have been visibly added so far
        int characterIndex = textComponent.textInfo.characterCount - 1;
        // characterCount is 0 when nothing has been laid out yet, which gives -1 here.
        if (characterIndex < 0) return;

        TMP_CharacterInfo charInfo = textComponent.textInfo.characterInfo[characterIndex];

        // whitespace characters have no vertices — skip them, no need to shake
        if (!charInfo.isVisible) return;

        int meshIndex   = charInfo.materialReferenceIndex;
        int vertexIndex = charInfo.vertexIndex;

        Vector3[] verts = textComponent.textInfo.meshInfo[meshIndex].vertices;

        // 20% of character height
        float charHeight = Mathf.Abs(verts[vertexIndex + 1].y - verts[vertexIndex].y);
        float amp = charHeight * 0.2f;

        activeShakes.Add(new CharShake
        {
            charIndex      = characterIndex,
            startTime      = Time.time,
            duration       = 0.5f,   // how long each letter shakes, tweak freely
            startAmplitude = amp
        });
    }

    void Update()
    {
        // Nothing to do if no active shakes
        if (activeShakes.Count == 0) return;

        // ForceMeshUpdate regenerates vertices from the text, which undoes last frame's offsets,
        // so each frame's random offset starts from rest instead of piling up.
        textComponent.ForceMeshUpdate();

        bool anyChanged = false;
        var toRemove = new List<CharShake>();

        foreach (var shake in activeShakes)
        {
            // Time.time is scaled game time, so shakes stop advancing while timeScale is 0.
            float elapsed = Time.time - shake.startTime;

            if (elapsed >= shake.duration)
            {
                toRemove.Add(shake);
                continue;
            }

            anyChanged = true;

            // Amplitude decays: S₀ * (1 - elapsed/T)
            float t         = elapsed / shake.duration;
            // Linear decay; for example, a 0.5 s shake at 0.25 s elapsed uses half its starting
            // amplitude.
            float amplitude = shake.startAmplitude * (1f - t);

            TMP_CharacterInfo charInfo = textComponent.textInfo.characterInfo[shake.charIndex];
            if (!charInfo.isVisible) continue;

            Vector3[] verts = textComponent.textInfo.meshInfo[charInfo.materialReferenceIndex].vertices;
            int vi = charInfo.vertexIndex;

            // Random static shake present from the beginning
            Vector3 offset = new Vector3(UnityEngine.Random.Range(-amplitude, amplitude), UnityEngine.Random.Range(-amplitude, amplitude), 0);

            // Apply random offset across the 4 corner vertices of this character
            for (int v = 0; v < 4; v++)
                verts[vi + v] += offset;
        }

        // Clean up expired shakes
        foreach (var shake in toRemove)
            activeShakes.Remove(shake);

        // Only push mesh changes to renderer if something actually moved
        if (anyChanged)
            textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);
    }

    /// <summary>
    /// A per-glyph shake record: which character, when it began, how long it lasts, and its
    /// starting amplitude in mesh units.
    /// </summary>
    private struct CharShake
    {
        public int   charIndex;
        public float startTime;
        public float duration;
        public float startAmplitude;
    }

    /// <summary>
    /// Although declared last, the list is created with the instance, so it exists before Awake,
    /// TypeText or Update use it.
    /// </summary>
    private List<CharShake> activeShakes = new List<CharShake>();
}
