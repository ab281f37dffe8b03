using UnityEngine;

/// <summary>
/// While the player is inside this trigger, pulls them in the direction the torso's x scale faces.
/// </summary>
public class TrashSuckAreaController : MonoBehaviour
{
    [Header("References")]
    public GameObject torso;
    private PlayerController player;

    [Header("Checks")]
    private bool suckCheck;

    // Start is called the first frame that the script is enabled
    private void Start()
    {
        Init();
    }

    // Update is called once per render
    void Update()
    {
        Suck();
    }

    private void Init()
    {
        player = FindAnyObjectByType<PlayerController>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            suckCheck = true;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            suckCheck = false;
        }
    }

    private void Suck()
    {
        if (torso != null)
        {
            var torsoScale = torso.transform.localScale;
            if (suckCheck == true)
            {
                if (torsoScale.x < 0)
                {
                    // Impulse times deltaTime added every rendered frame: 20 per second at any frame
                    // rate.
                    player.rb.AddForce(Vector2.left * 20 * Time.deltaTime, ForceMode2D.Impulse);
                }
                else if (torsoScale.x > 0)
                {
                    player.rb.AddForce(Vector2.right * 20 * Time.deltaTime, ForceMode2D.Impulse);
                }
            }
        }
    }

    private void OnDisable()
    {
        // Clears the pull, since an exit trigger is not received while disabled.
        suckCheck = false;
    }
}
