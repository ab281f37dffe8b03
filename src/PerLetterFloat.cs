/*
 * Makes each visible character of a TextMeshPro text bob up and down on its own sine wave.
 * OnEnable regenerates the mesh, copies its vertices as rest positions and starts AnimateLetters,
 * and OnDisable stops that coroutine. Each frame, the coroutine rebuilds the mesh, refreshes the
 * rest copy when the text string has changed, writes each glyph's four corners as rest position
 * plus a vertical offset, and pushes the edited vertices to every submesh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TMP_Text))]
public class PerLetterFloat : MonoBehaviour
{
    [Header("References")]
    private TMP_Text mText;
    private TMP_TextInfo mTextInfo;
    /// <summary>
    /// A copy of each submesh's vertex array at rest, indexed first by material reference index,
    /// then by vertex index.
    /// </summary>
    private Vector3[][] originalVertices;
    private Coroutine _animCoroutine;
    [Header("Float")]
    public float floatAmplitude = 5f;
    public float floatFrequency = 1f;
    public float phaseOffset = 0.5f;

    /// <summary>
    /// Compared with the live text to decide when the rest copy must be rebuilt.
    /// </summary>
    private string previousText = "";

    void Awake()
    {
        mText = GetComponent<TMP_Text>();
    }

    void OnEnable()
    {
        // Ensure we force a mesh update then cache vertices
        mText.ForceMeshUpdate();
        mTextInfo = mText.textInfo;

        int subMeshCount = mTextInfo.meshInfo.Length;
        originalVertices = new Vector3[subMeshCount][];
        for (int i = 0; i < subMeshCount; i++)
        {
            Vector3[] verts = mTextInfo.meshInfo[i].vertices;
            originalVertices[i] = new Vector3[verts.Length];
            System.Array.Copy(verts, originalVertices[i], verts.Length);
        }

        // Each enable starts a new coroutine, and OnDisable stops the previous one, so only one
        // runs at a time.
        _animCoroutine = StartCoroutine(AnimateLetters());
    }

    void OnDisable()
    {
        if (_animCoroutine != null) StopCoroutine(_animCoroutine);
    }

    private IEnumerator AnimateLetters()
    {
        while (true)
        {
            // ForceMeshUpdate resets the vertices to their laid-out positions every frame.
            mText.ForceMeshUpdate();
            mTextInfo = mText.textInfo;

            if (mText.text != previousText)
            {
                previousText = mText.text;

                // resize original cache to match new mesh sizes
                int subMeshCount = mTextInfo.meshInfo.Length;
                // Arrays are reallocated only when the submesh count or a submesh's vertex count
                // changes; otherwise they are overwritten in place.
                if (originalVertices == null || originalVertices.Length != subMeshCount)
                {
                    originalVertices = new Vector3[subMeshCount][];
                }

                for (int i = 0; i < subMeshCount; i++)
                {
                    Vector3[] verts = mTextInfo.meshInfo[i].vertices;
                    if (originalVertices[i] == null || originalVertices[i].Length != verts.Length)
                        originalVertices[i] = new Vector3[verts.Length];

                    System.Array.Copy(verts, originalVertices[i], verts.Length);
                }
            }

            // apply per-character float offsets
            for (int i = 0; i < mTextInfo.characterCount; i++)
            {
                TMP_CharacterInfo charInfo = mTextInfo.characterInfo[i];
                if (!charInfo.isVisible) continue;

                int meshIndex = charInfo.materialReferenceIndex;
                int vertexIndex = charInfo.vertexIndex;
                Vector3[] verts = mTextInfo.meshInfo[meshIndex].vertices;

                // safety checks
                if (originalVertices == null) continue;
                // These checks skip any glyph whose quad would run past either the cache or the
                // live vertex array, for example when the two differ in size.
                if (meshIndex >= originalVertices.Length) continue;
                if (originalVertices[meshIndex] == null) continue;
                if (vertexIndex + 3 >= originalVertices[meshIndex].Length) continue;
                if (vertexIndex + 3 >= verts.Length) continue;

                // Phase grows with the character index, so with phaseOffset 0.5 each letter lags
                // the one before it by half a radian, making a wave along the text.
                float phase = i * phaseOffset;
                // unscaledTime keeps letters moving while timeScale is 0; floatFrequency is in
                // radians per second, so a value of 1 gives a period of about 6.28 s.
                float yOffset = Mathf.Sin(Time.unscaledTime * floatFrequency + phase) * floatAmplitude;

                // 4 vertices per character quad
                for (int v = 0; v < 4; v++)
                {
                    // Writing from the rest copy, instead of adding to the current vertex, keeps
                    // offsets from building up.
                    verts[vertexIndex + v] = originalVertices[meshIndex][vertexIndex + v] + new Vector3(0f, yOffset, 0f);
                }
            }

            // push back updated geometry to renderer
            for (int i = 0; i < mTextInfo.meshInfo.Length; i++)
            {
                TMP_MeshInfo meshInfo = mTextInfo.meshInfo[i];
                // Copies the edited array into each Mesh and hands it to the renderer, for every
                // submesh, including those with no visible glyphs.
                meshInfo.mesh.vertices = meshInfo.vertices;
                mText.UpdateGeometry(meshInfo.mesh, i);
            }

            yield return null;
        }
    }
}
