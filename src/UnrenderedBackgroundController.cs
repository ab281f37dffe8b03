/*
 * Cycles through four background objects forever, showing only one at a time and switching every
 * two seconds, with the modulo index wrapping from the fourth back to the first.
 */
using System.Collections;
using UnityEngine;

public class UnrenderedBackgroundController : MonoBehaviour
{
    [Header("References")]
    public GameObject bg;
    public GameObject bg2;
    public GameObject bg3;
    public GameObject bg4;

    void Start()
    {
        StartCoroutine(CycleBgs());
    }

    IEnumerator CycleBgs()
    {
        var bgs = new[] {bg, bg2, bg3, bg4};
        int i = 0;

        while (true)
        {
            foreach (var c in bgs) c.SetActive(false);
            bgs[i].SetActive(true);

            i = (i + 1) % bgs.Length;
            yield return new WaitForSeconds(2f);
        }
    }
}
