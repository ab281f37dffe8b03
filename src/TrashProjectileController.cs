using UnityEngine;

public class TrashProjectileController : MonoBehaviour
{
    [Header("References")]
    public Rigidbody2D rb;
    public GameObject groundhit;


    // Start is called the first frame that the script is enabled
    private void Start()
    {
        Init();
    }

    // FixedUpdate is called every 50th of a sec
    void FixedUpdate()
    {
        Rotate(); //  Rotate
    }

    void Init()
    {
        // Fling trash spawn
        int randomDir = Random.Range(0, 2);
        switch (randomDir)
        {
            case 0:
                rb.linearVelocityX = Random.Range(10f, 20f);
                break;
            case 1:
                // Range accepts a reversed min and max, giving -20..-10.
                rb.linearVelocityX = Random.Range(-10f, -20f);
                break;
        }

        rb.linearVelocityY = Random.Range(5f, 10f);
        rb.gravityScale = Random.Range(2f, 3f);
    }

    void Rotate()
    {
        // A constant torque each physics step makes the spin keep speeding up during flight.
        rb.AddTorque(5);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            //  Spawn groundhit
            GameObject temporaryObjects = GameObject.Find("TemporaryObjects");
            Instantiate(groundhit, transform.position, transform.rotation, temporaryObjects.transform);

            Destroy(gameObject);
        }
    }
}
