using UnityEngine;

/// <summary>
/// Orbits above the Unrendered enemy and keeps it immune to damage while alive; clears that
/// immunity on death or destruction.
/// </summary>
public class UnrenderedShieldController : EnemyController
{
    [Header("References")]
    public Animator anim;
    private UnrenderedController unrendered;

    [Header("Sound References")]
    public SoundEffects death;

    [Header("Particle References")]
    public GameObject whiteScreen;

    [Header("Shield")]
    private float phaseOffset;
    private bool hasDied;

    protected override void Start()
    {
        base.Start();

        Init();
    }

    protected override void Update()
    {
        base.Update();

        Shield();
    }

    private void Init()
    {
        // Find Unrendered Reference
        unrendered = FindFirstObjectByType<UnrenderedController>();

        // Generate a random phase offset so multiple shield enemies don't move in perfect sync
        phaseOffset = Random.value * Mathf.PI * 8f;
    }

    private void Shield()
    {
        if (unrendered != null)
        {
            if (!deathCheck) unrendered.immuneToDamage = true;

            // Rotate around the Unrendered sprite in an ellipse shape above the sprite
            float time = Time.time * 2f + phaseOffset;
            // Centre sits 9 up and 3 right of the Unrendered position, with an orbit radius of 8,
            // so the path is a circle of radius 8 around that point.
            transform.position =
                unrendered.transform.position +
                Vector3.up * 9f +
                Vector3.right * 3f +
                new Vector3(Mathf.Cos(time), Mathf.Sin(time), 0f) * 8f;
        }

        if (deathCheck)
        {
            // hasDied keeps the sound and animation to once, because deathCheck stays true on
            // every later frame.
            if (!hasDied)
            {
                if (unrendered != null)
                {
                    unrendered.immuneToDamage = false;
                }

                hasDied = true;
                death.PlaySound(0.1f, true);

                // Play death animation
                anim.Play("Base Layer.unrenderedShieldDie");
            }

            // Called every frame after death; the 0.5 second delay gives the death animation time
            // to play.
            Destroy(gameObject, 0.5f);
        }
    }

    /// <summary>
    /// Clears immunity here as well, so destroying the shield by any path but a scene unload leaves
    /// the Unrendered enemy damageable.
    /// </summary>
    private void OnDestroy()
    {
        if (!gameObject.scene.isLoaded) return;
        if (unrendered != null)
        {
            unrendered.immuneToDamage = false;
        }

        if (whiteScreen != null)
        {
            Instantiate(whiteScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        }
    }
}
