/*
 * Each frame, this reads a TunaController's state and shows it through its Animator, its sprite
 * facing and two dust particle systems, without writing to the controller. Animations, Flip and
 * Dust run in that order within one Update.
 */
using UnityEngine;

public class TunaSprites : MonoBehaviour {
    [Header("References")]
    public Animator anim;
    public SpriteRenderer sprite;
    public TunaController tuna;

    [Header("Particle References")]
    public ParticleSystem dust;
    public ParticleSystem dustwalk;

    void Update() {
        Animations();
        Flip();
        Dust();
    }

    void Play(string newAnimation) {
        anim.Play(newAnimation);
    }

    void Flip() {
        if (tuna.player == null) return;

        // While walking, the sprite faces the player. For example, with the player at x 5 and tuna
        // at x 3, flipRight is true and flipX is false.
        if (tuna.currentState == TunaController.state.walk) {
            bool flipRight = tuna.player.transform.position.x > tuna.transform.position.x;
            sprite.flipX = !flipRight;

            // This gives a dust burst for a turn made on the ground.
            if (tuna.turnCheck && tuna.groundCheck) {
                dust.Play();
            }
        } else {
            // In other states the sprite faces the move input, and the 0.1 dead zone keeps the
            // last facing when input is near zero.
            if (Mathf.Abs(tuna.moveX) > 0.1f) {
                sprite.flipX = tuna.moveX < 0;
            }
        }
    }

    void Dust() {
        if (!tuna.groundCheck) {
            dust.Stop();
        }

        // Walk dust needs more than 30% of walkSpeed, so a walkSpeed of 10 needs |x velocity|
        // above 3. The isPlaying check keeps it from restarting every frame.
        if (tuna.currentState == TunaController.state.walk && Mathf.Abs(tuna.rb.linearVelocity.x) > tuna.walkSpeed * 0.3f) {
            if (!dustwalk.isPlaying) dustwalk.Play();
        } else {
            dustwalk.Stop();
        }
    }

    void Animations() {
        if (tuna.player != null) {
            switch (tuna.currentState) {
                case TunaController.state.idle:
                    Play("Base Layer.tunaIdle");
                    break;
                case TunaController.state.walk:
                    Play("Base Layer.tunaWalk");
                    break;
                case TunaController.state.jump:
                    Play("Base Layer.tunaJump");
                    break;
                case TunaController.state.fall:
                    Play("Base Layer.tunaJump2");
                    break;
                case TunaController.state.djump:
                    Play("Base Layer.tunaSpin");
                    break;
                case TunaController.state.turn:
                    Play("Base Layer.tunaWalk");
                    break;
                case TunaController.state.die:
                    // In the die state, fleeCheck selects the spin clip instead of the death clip.
                    if (!tuna.fleeCheck) Play("Base Layer.tunaDie"); else if (tuna.fleeCheck) Play("Base Layer.tunaSpin");
                    break;
            }
        } else Play("Base Layer.tunaIdle");

        // Speed climbs by deltaTime each frame during a double jump or flee, so one second at a
        // start of 1 gives 2. Otherwise it returns to 1.
        if (tuna.currentState == TunaController.state.djump || tuna.fleeCheck) anim.speed += Time.deltaTime;
        else if (tuna.currentState != TunaController.state.djump) anim.speed = 1;
    }
}
