/*
 * Turns a resting trigger bubble into a rideable platform that carries the player upward for a
 * limited time, then pops and resets. Touching the trigger makes the rigidbody dynamic and the
 * collider solid, and any other ridden bubble is popped. While ridden, each frame pulls the player
 * onto the bubble, steers it sideways from the player's input and holds its rise speed. Ceiling
 * hits start a downward bounce coroutine. PopBubble is the single path back to rest: it stops
 * coroutines, launches the player, restores physics and collider, and returns the bubble to its
 * start position.
 */
using System.Collections;
using UnityEngine;

public class BubbleController : MonoBehaviour
{
	private void Start()
	{
		Init();
	}

	private void Update()
	{
		Follow();
		MoveBubble();
		ChangeScale();
	}

	private void Init()
	{
		player = FindFirstObjectByType<PlayerController>().transform;
		originalScale = transform.localScale;
		startPos = transform.position;
		// The movement loop sound stays off until a ride begins, because MoveBubble enables it
		// only while onBubble is set.
		move.sound.enabled = false;
		isBouncing = false;
		ceilingBounce = false;
		originalGravity = rb.gravityScale;
		rb.bodyType = RigidbodyType2D.Kinematic;
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
		{
			groundCheck = true;
			// A contact normal pointing mostly downward means the surface is above the bubble, as
			// when the rising bubble hits an overhang; MoveBubble turns this flag into a bounce.
			if (collision.contacts[0].normal.y < -0.5f)
			{
				ceilingBounce = true;
			}
		}
	}

	private void OnCollisionExit2D(Collision2D collision)
	{
		if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
		{
			groundCheck = false;
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("Player"))
		{
			// lastPopTime starts at -1, so the first entry always passes; after a pop, re-entry is
			// ignored for reenterCooldown seconds so the launched player is not caught again at
			// once.
			if (Time.time - lastPopTime < reenterCooldown)
			{
				return;
			}
			if (!onBubble)
			{
				// Popping every other ridden bubble keeps only one bubble holding the player at a
				// time.
				foreach (BubbleController bubbleController in FindObjectsByType<BubbleController>(FindObjectsSortMode.None))
				{
					if (bubbleController != this && bubbleController.onBubble)
					{
						bubbleController.PopBubble();
					}
				}
				start.PlaySound(0.1f, true);
				if (!isPumping)
				{
					StartCoroutine(PumpAnimation());
				}
				onBubble = true;
				rb.bodyType = RigidbodyType2D.Dynamic;
				rb.linearVelocity = Vector2.zero;
				rb.gravityScale = originalGravity;
				collider.isTrigger = false;
				// The collider is halved while ridden and doubled again in PopBubble, so sizes
				// must stay paired, for example (2,2) to (1,1) and back to (2,2). Excluding the
				// Player layer keeps the solid bubble from pushing against its rider.
				collider.size = new Vector2(collider.size.x / 2f, collider.size.y / 2f);
				collider.excludeLayers = LayerMask.GetMask("Player");
			}
		}
	}

	private void Follow()
	{
		if (onBubble && player != null)
		{
			// A lerp factor of deltaTime*20 closes most of the gap each frame, and zeroing the
			// player's velocity stops their own physics from pulling them off.
			player.position = Vector3.Lerp(player.position, transform.position, Time.deltaTime * 20f);
			player.GetComponent<Rigidbody2D>().linearVelocity = Vector2.zero;
			player.GetComponent<PlayerController>().currentState = PlayerController.state.djump;
		}
	}

	private void MoveBubble()
	{
		if (!onBubble)
		{
			return;
		}
		move.sound.enabled = true;
		if (player == null)
		{
			return;
		}
		// The timer advances at twice real time, so a ride lasts bubbleDuration/2 seconds; a
		// duration of 4 pops after 2 seconds.
		bubbleTimer += Time.deltaTime * 2f;
		if (bubbleTimer >= bubbleDuration)
		{
			PopBubble();
			return;
		}
		PlayerController playerController = player.GetComponent<PlayerController>();
		// The force scales the gap between the player's target walk speed and the bubble's current
		// x velocity. With moveX 1, walkSpeed 6, velocity 0 and accelRate 9, the force is 18, and
		// it falls to zero as the bubble reaches 6.
		float driftForce = (playerController.moveX * playerController.walkSpeed - rb.linearVelocity.x) * playerController.accelRate / 3f;
		rb.AddForceX(driftForce, ForceMode2D.Force);
		if (!isBouncing)
		{
			// A fixed upward speed replaces gravity's effect while riding; it is left alone during
			// a bounce so the downward kick can act.
			rb.linearVelocityY = bubbleSpeed;
		}
		if (ceilingBounce && !isBouncing)
		{
			StartCoroutine(Bounce());
		}
	}

	private void PopBubble()
	{
		lastPopTime = Time.time;
		move.sound.enabled = false;
		pop.PlaySound(0.1f, true);
		Instantiate(popParticle, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform).transform.localScale = transform.localScale * 3f;
		// Running pump or bounce coroutines are stopped before the scale and gravity resets below,
		// so they cannot overwrite the restored values.
		StopAllCoroutines();
		rb.linearVelocity = Vector2.zero;
		rb.angularVelocity = 0f;
		rb.gravityScale = originalGravity;
		isBouncing = false;
		ceilingBounce = false;
		isPumping = false;
		if (player != null)
		{
			// The player is thrown upward and nudged 0.2 units up so they leave the bubble's area.
			player.GetComponent<Rigidbody2D>().linearVelocityY = 20f;
			player.position += Vector3.up * 0.2f;
		}
		rb.bodyType = RigidbodyType2D.Kinematic;
		// The body is switched to kinematic first, so the move to startPos is not disturbed by
		// gravity or velocity.
		rb.MovePosition(startPos);
		transform.localScale = originalScale;
		onBubble = false;
		collider.isTrigger = true;
		collider.size = new Vector2(collider.size.x * 2f, collider.size.y * 2f);
		collider.excludeLayers = LayerMask.GetMask();
		bubbleTimer = 0f;
	}

	private void ChangeScale()
	{
		if (isPumping || isBouncing)
		{
			return;
		}
		// The target scale wobbles around 1 rather than around originalScale; sine and cosine are
		// offset, so x and y stretch alternately by up to 0.08.
		float wobbleSpeed = 3f;
		float wobbleAmount = 0.08f;
		float scaleX = 1f + Mathf.Sin(Time.time * wobbleSpeed) * wobbleAmount;
		float scaleY = 1f + Mathf.Cos(Time.time * wobbleSpeed) * wobbleAmount;
		Vector3 targetScale = new Vector3(scaleX, scaleY, 1f);
		transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.deltaTime * 15f);
	}

	/// <summary>
	/// Grows to 1.5x, shrinks to 0.5x, then returns to originalScale, with each phase taking 0.1
	/// seconds. It uses unscaled time, so it still plays when the time scale is zero.
	/// </summary>
	private IEnumerator PumpAnimation()
	{
		isPumping = true;
		Vector3 upScale = originalScale * 1.5f;
		Vector3 downScale = originalScale * 0.5f;
		float phaseDuration = 0.1f;
		float t = 0f;
		while (t < phaseDuration)
		{
			transform.localScale = Vector3.Lerp(originalScale, upScale, t / phaseDuration);
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		transform.localScale = upScale;
		t = 0f;
		while (t < phaseDuration)
		{
			transform.localScale = Vector3.Lerp(upScale, downScale, t / phaseDuration);
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		transform.localScale = downScale;
		t = 0f;
		while (t < phaseDuration)
		{
			transform.localScale = Vector3.Lerp(downScale, originalScale, t / phaseDuration);
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		transform.localScale = originalScale;
		isPumping = false;
	}

	private IEnumerator Bounce()
	{
		isBouncing = true;
		ceilingBounce = false;
		// The downward kick is ten times the rise speed, and normal gravity is applied while it
		// lasts.
		rb.linearVelocityY = -bubbleSpeed * 10f;
		rb.gravityScale = 1f;
		StartCoroutine(BounceSquash());
		float safetyTimer = 0f;
		// The loop waits while the bubble still touches ground, counting fixed steps up to 0.5
		// seconds, so a lasting contact cannot keep the bounce running.
		while (groundCheck && safetyTimer < 0.5f)
		{
			safetyTimer += Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}
		rb.gravityScale = originalGravity;
		isBouncing = false;
	}

	private IEnumerator BounceSquash()
	{
		// Widens to 1.2x and flattens to 0.7x of originalScale over 0.1 seconds, then eases back.
		Vector3 squashScale = new Vector3(originalScale.x * 1.2f, originalScale.y * 0.7f, originalScale.z);
		float animDuration = 0.1f;
		float elapsed = 0f;
		while (elapsed < animDuration)
		{
			transform.localScale = Vector3.Lerp(originalScale, squashScale, elapsed / animDuration);
			elapsed += Time.deltaTime;
			yield return null;
		}
		transform.localScale = squashScale;
		elapsed = 0f;
		while (elapsed < animDuration)
		{
			transform.localScale = Vector3.Lerp(squashScale, originalScale, elapsed / animDuration);
			elapsed += Time.deltaTime;
			yield return null;
		}
		transform.localScale = originalScale;
	}

	private void OnDrawGizmos()
	{
		float rideTime = bubbleDuration / 2f;
		// The arrow length matches the actual ride: the rise speed times half of bubbleDuration. A
		// speed of 3 and a duration of 4 draw a 6-unit arrow.
		float riseHeight = bubbleSpeed * rideTime;
		Vector3 position = transform.position;
		Vector3 arrowTip = position + Vector3.up * riseHeight;
		Gizmos.color = new Color(0.4f, 0.8f, 1f, 0.9f);
		Gizmos.DrawLine(position, arrowTip);
		float headSize = 0.2f;
		Gizmos.DrawLine(arrowTip, arrowTip + new Vector3(-headSize, -headSize, 0f));
		Gizmos.DrawLine(arrowTip, arrowTip + new Vector3(headSize, -headSize, 0f));
		Gizmos.color = new Color(0.4f, 0.8f, 1f, 0.5f);
		Gizmos.DrawWireSphere(position, 0.1f);
	}

	[Header("References")]
	public Rigidbody2D rb;

	public BoxCollider2D collider;

	private Transform player;

	[Header("Sound References")]
	public SoundEffects pop;

	public SoundEffects start;

	public SoundEffects move;

	[Header("Particle References")]
	public GameObject popParticle;

	[Header("Bubble")]
	public float bubbleSpeed;

	public float bubbleDuration;

	private float bubbleTimer;

	[Header("Checks")]
	private bool onBubble;

	private bool isPumping;

	private bool isBouncing;

	private bool ceilingBounce;

	[Header("Animation")]
	private Vector3 startPos;

	private Vector3 originalScale;

	[Header("Cooldown")]
	[SerializeField]
	private float reenterCooldown = 0.3f;

	private float lastPopTime = -1f;

	[Header("Ground")]
	private bool groundCheck;

	private float originalGravity;
}
