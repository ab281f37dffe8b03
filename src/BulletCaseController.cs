/*
 * Launches a spent casing upward at a random angle and spins it while airborne. Once the collision
 * handler flags Ground contact, FixedUpdate stops spinning it and fades the sprite.
 */
using UnityEngine;

public class BulletCaseController : MonoBehaviour
{
    [Header("References")]
    public SpriteRenderer sprite;
    public Rigidbody2D rb;
    [Header("Sound References")]
    public SoundEffects caseFall;
    [Header("Checks")]
    private bool groundCheck;
    private bool hasPlayedSound;
    void Start()
    {
        Init();
    }
    void FixedUpdate()
    {
        Rotate();
        if(groundCheck)
        {
            FadeOut();
        }
    }
    void Init()
    {
        rb.linearVelocityY = Random.Range(7f,9f);
        rb.linearVelocityX = Random.Range(-2f,2f);
    }
    void Rotate()
    {
        if(!groundCheck)
        {
            rb.AddTorque(5f);
        }
    }
    void OnCollisionEnter2D(Collision2D collision)
    {
        if(collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            groundCheck = true;
            if(!hasPlayedSound)
            {
                // Integer Range excludes 2, so the sound plays on roughly half of casings.
                if(Random.Range(0,2) == 0)
                {
                    caseFall.PlaySound(0.4f,true);
                }          
                hasPlayedSound = true;
            }
        }
    }
    void FadeOut()
    {
        // Alpha closes 0.5×deltaTime of its remaining gap each step. With a 0.02 step that is 1%
        // per step, so it nears zero but never reaches it.
        sprite.color = Color.Lerp(sprite.color,new Color(sprite.color.r,sprite.color.g,sprite.color.b,0),0.5f*Time.deltaTime);
    }
}
