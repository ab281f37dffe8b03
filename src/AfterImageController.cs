/*
 * Spawns fading copies of a source object's sprite at a fixed interval, leaving a trail behind it.
 * Update calls AutoCreate each frame. When autoStart is set, AutoCreate calls CreateAfterImages,
 * which counts a timer down by frame time and, at zero, builds one copy through CreateImage and
 * refills the timer. CreateImage makes a new object, placed under TemporaryObjects when that
 * object exists, copies the source's transform and sprite state, and attaches a FadeOutController
 * set from fadeSpeed and destroySpeed. CreateAfterImages and ResetTimer are public, so other code
 * can drive the trail by hand when autoStart is off.
 */
using UnityEngine;
using TMPro;

public class AfterImageController : MonoBehaviour
{
    [Header("References")]
    public GameObject toCreateFrom;

    [Header("After Image")]
    public bool autoStart;
    public float timeBetweenAfterImage;
    /// <summary>
    /// Seconds left before the next image; CreateAfterImages counts it down and refills it from
    /// timeBetweenAfterImage.
    /// </summary>
    private float timeBetweenAfterImageCount;
    public float fadeSpeed = 10f;
    public float destroySpeed = 2f;

    [Header("Color")]
    public Color imageColor = Color.white;
    /// <summary>
    /// When true, the copy takes imageColor's RGB, and whiteMaterial if one is set, instead of the
    /// source sprite's color.
    /// </summary>
    public bool newColor;
    public Material whiteMaterial;

    void Start()
    {
        Init();
    }

    private void Init()
    {
        // Start counter for after image creation
        timeBetweenAfterImageCount = timeBetweenAfterImage;
    }

    private void Update()
    {
        AutoCreate();
    }

    private void AutoCreate()
    {
        if (autoStart)
        {
            CreateAfterImages();
        }
    }

    private void CreateImage()
    {
        if (toCreateFrom == null) return;

        // A fresh object carries only a Transform, so both component checks below end up adding
        // their component.
        GameObject newImage = new GameObject("afterImage");

        // Try putting the child inside temporary objects if exists
        if (GameObject.Find("TemporaryObjects") != null)
        {
            GameObject tempObjs = GameObject.Find("TemporaryObjects");
            newImage.transform.SetParent(tempObjs.transform, true);
        }

        // Copy transform data
        newImage.transform.position = toCreateFrom.transform.position;
        newImage.transform.rotation = toCreateFrom.transform.rotation;
        newImage.transform.localScale = toCreateFrom.transform.localScale;

        // Create components if needed
        if (newImage.GetComponent<SpriteRenderer>() == null)
        {
            newImage.AddComponent<SpriteRenderer>();
        }

        if (newImage.GetComponent<FadeOutController>() == null)
        {
            newImage.AddComponent<FadeOutController>();
            FadeOutController fadeOutController = newImage.GetComponent<FadeOutController>();
            fadeOutController.fadeValue = fadeSpeed;
            fadeOutController.destroyTime = destroySpeed;
        }

        // Copy sprite data
        SpriteRenderer newImgSprite = newImage.GetComponent<SpriteRenderer>();
        SpriteRenderer toCreateSprite = toCreateFrom.GetComponent<SpriteRenderer>();
        // Without a source SpriteRenderer, the copy keeps an empty renderer and its fade
        // component, and the method returns here.
        if (toCreateSprite == null) return;

        newImgSprite.sprite = toCreateSprite.sprite;
        newImgSprite.flipX = toCreateSprite.flipX;
        newImgSprite.sortingLayerID = toCreateSprite.sortingLayerID;
        // One lower sorting order draws the copy just behind the source on the same layer; for
        // example, source order 5 gives 4.
        newImgSprite.sortingOrder = toCreateSprite.sortingOrder - 1;

        Material toCreateMaterial = toCreateSprite.sharedMaterial != null ? toCreateSprite.sharedMaterial : null;

        if (toCreateMaterial != null)
        {
            // Copy the source material
            newImgSprite.material = new Material(toCreateMaterial);
        }
        else
        {
            // No material available, fallback
            newImgSprite.material = null;
        }

        // Apply color logic
        if (newColor)
        {
            if (whiteMaterial != null)
            {
                // This replaces the per-copy material made above with the shared whiteMaterial.
                newImgSprite.sharedMaterial = whiteMaterial;
            }

            // Use custom color
            Color customColor = new Color(imageColor.r, imageColor.g, imageColor.b, newImgSprite.color.a);
            newImgSprite.color = customColor;

        }
        else
        {
            // Use source color
            newImgSprite.color = new Color(toCreateSprite.color.r, toCreateSprite.color.g, toCreateSprite.color.b, toCreateSprite.color.a);
        }
    }

    public void CreateAfterImages()
    {
        // Time.deltaTime makes the interval count in seconds; with timeBetweenAfterImage at 0.1
        // and 60 fps, the count reaches zero on about the sixth frame, and at most one image is
        // made per frame.
        timeBetweenAfterImageCount -= Time.deltaTime;
        if (timeBetweenAfterImageCount <= 0)
        {
            // Create after image
            CreateImage();
            // Reset counter
            timeBetweenAfterImageCount = timeBetweenAfterImage;
        }
    }

    /// <summary>
    /// Restarts the countdown, so the next image waits a full interval from this call.
    /// </summary>
    public void ResetTimer()
    {
        timeBetweenAfterImageCount = timeBetweenAfterImage;
    }
}
