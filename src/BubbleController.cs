using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A bubble the player rides upward; it pops after bubbleDuration and returns to its spawn point,
/// waiting as a kinematic trigger.
/// </summary>
public class BubbleController : MonoBehaviour
{
	private void Start()
	{
		this.Init();
	}

	private void Update()
	{
		this.Follow();
		this.MoveBubble();
		this.ChangeScale();
	}

	private void Init()
	{
		this.player = UnityEngine.Object.FindFirstObjectByType<PlayerController>().transform;
		this.originalScale = base.transform.localScale;
		this.startPos = base.transform.position;
		this.move.sound.enabled = false;
		this.isBouncing = false;
		this.ceilingBounce = false;
		this.originalGravity = this.rb.gravityScale;
		this.rb.bodyType = RigidbodyType2D.Kinematic;
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
		{
			this.groundCheck = true;
			// A contact normal pointing down means the bubble hit a ceiling, which starts a bounce
			// on the next update.
			if (collision.contacts[0].normal.y < -0.5f)
			{
				this.ceilingBounce = true;
			}
		}
	}

	private void OnCollisionExit2D(Collision2D collision)
	{
		if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
		{
			this.groundCheck = false;
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("Player"))
		{
			// Stops the player from re-entering the bubble they just left, since the pop moves
			// them only 0.2 units up and their collider may still overlap.
			if (Time.time - this.lastPopTime < this.reenterCooldown)
			{
				return;
			}
			if (!this.onBubble)
			{
				// Only one bubble carries the player at a time; any other bubble in use is popped
				// first.
				foreach (BubbleController bubbleController in UnityEngine.Object.FindObjectsByType<BubbleController>(FindObjectsSortMode.None))
				{
					if (bubbleController != this && bubbleController.onBubble)
					{
						bubbleController.PopBubble();
					}
				}
				this.start.PlaySound(0.1f, true);
				if (!this.isPumping)
				{
					base.StartCoroutine(this.PumpAnimation());
				}
				this.onBubble = true;
				this.rb.bodyType = RigidbodyType2D.Dynamic;
				this.rb.linearVelocity = Vector2.zero;
				this.rb.gravityScale = this.originalGravity;
				// The bubble turns solid and shrinks to half size while ridden. PopBubble doubles
				// it back, so the two steps must stay paired or the size will drift.
				this.collider.isTrigger = false;
				this.collider.size = new Vector2(this.collider.size.x / 2f, this.collider.size.y / 2f);
				// Excluding the Player layer keeps the solid bubble from pushing against the
				// player it carries.
				this.collider.excludeLayers = LayerMask.GetMask(new string[] { "Player" });
			}
		}
	}

	private void Follow()
	{
		if (this.onBubble && this.player != null)
		{
			this.player.position = Vector3.Lerp(this.player.position, base.transform.position, Time.deltaTime * 20f);
			// The player's velocity is cleared every frame and their state forced to djump, so the
			// bubble alone moves them.
			this.player.GetComponent<Rigidbody2D>().linearVelocity = Vector2.zero;
			this.player.GetComponent<PlayerController>().currentState = PlayerController.state.djump;
		}
	}

	private void MoveBubble()
	{
		if (!this.onBubble)
		{
			return;
		}
		this.move.sound.enabled = true;
		if (this.player == null)
		{
			return;
		}
		// The timer runs at double speed, so the ride lasts bubbleDuration / 2 seconds. For
		// example, a bubbleDuration of 4 pops after 2 seconds.
		this.bubbleTimer += Time.deltaTime * 2f;
		if (this.bubbleTimer >= this.bubbleDuration)
		{
			this.PopBubble();
			return;
		}
		PlayerController component = this.player.GetComponent<PlayerController>();
		// This steers toward the player's walk speed at a third of their acceleration, so input
		// sets the bubble's horizontal drift.
		float num = (component.moveX * component.walkSpeed - this.rb.linearVelocity.x) * component.accelRate / 3f;
		this.rb.AddForceX(num, ForceMode2D.Force);
		if (!this.isBouncing)
		{
			// Vertical speed is held constant except during a bounce, when Bounce sets it.
			this.rb.linearVelocityY = this.bubbleSpeed;
		}
		if (this.ceilingBounce && !this.isBouncing)
		{
			base.StartCoroutine(this.Bounce());
		}
	}

	private void PopBubble()
	{
		this.lastPopTime = Time.time;
		this.move.sound.enabled = false;
		this.pop.PlaySound(0.1f, true);
		UnityEngine.Object.Instantiate<GameObject>(this.popParticle, base.transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform).transform.localScale = base.transform.localScale * 3f;
		// This also ends a running pump or bounce. Their flags are cleared by hand below, because
		// stopped coroutines never reach their own reset lines.
		base.StopAllCoroutines();
		this.rb.linearVelocity = Vector2.zero;
		this.rb.angularVelocity = 0f;
		this.rb.gravityScale = this.originalGravity;
		this.isBouncing = false;
		this.ceilingBounce = false;
		this.isPumping = false;
		if (this.player != null)
		{
			this.player.GetComponent<Rigidbody2D>().linearVelocityY = 20f;
			this.player.position += Vector3.up * 0.2f;
		}
		this.rb.bodyType = RigidbodyType2D.Kinematic;
		// MovePosition is called after the body becomes kinematic, so the bubble moves straight
		// back to startPos.
		this.rb.MovePosition(this.startPos);
		base.transform.localScale = this.originalScale;
		this.onBubble = false;
		this.collider.isTrigger = true;
		this.collider.size = new Vector2(this.collider.size.x * 2f, this.collider.size.y * 2f);
		this.collider.excludeLayers = LayerMask.GetMask(Array.Empty<string>());
		this.bubbleTimer = 0f;
	}

	private void ChangeScale()
	{
		if (this.isPumping || this.isBouncing)
		{
			return;
		}
		float num = 3f;
		float num2 = 0.08f;
		// Sine on x and cosine on y give a ±8% wobble at 3 rad/s, with one axis stretching while
		// the other squashes.
		float num3 = 1f + Mathf.Sin(Time.time * num) * num2;
		float num4 = 1f + Mathf.Cos(Time.time * num) * num2;
		Vector3 vector = new Vector3(num3, num4, 1f);
		base.transform.localScale = Vector3.Lerp(base.transform.localScale, vector, Time.deltaTime * 15f);
	}

	private IEnumerator PumpAnimation()
	{
		this.isPumping = true;
		Vector3 upScale = this.originalScale * 1.5f;
		Vector3 downScale = this.originalScale * 0.5f;
		float phaseDuration = 0.1f;
		float t = 0f;
		while (t < phaseDuration)
		{
			base.transform.localScale = Vector3.Lerp(this.originalScale, upScale, t / phaseDuration);
			// Unscaled time lets the pump finish even when timeScale is 0.
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		base.transform.localScale = upScale;
		t = 0f;
		while (t < phaseDuration)
		{
			base.transform.localScale = Vector3.Lerp(upScale, downScale, t / phaseDuration);
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		base.transform.localScale = downScale;
		t = 0f;
		while (t < phaseDuration)
		{
			base.transform.localScale = Vector3.Lerp(downScale, this.originalScale, t / phaseDuration);
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		base.transform.localScale = this.originalScale;
		this.isPumping = false;
		yield break;
	}

	private IEnumerator Bounce()
	{
		this.isBouncing = true;
		this.ceilingBounce = false;
		this.rb.linearVelocityY = -this.bubbleSpeed * 10f;
		this.rb.gravityScale = 1f;
		base.StartCoroutine(this.BounceSquash());
		float safetyTimer = 0f;
		// Waits while the bubble stays on Ground, but for at most 0.5 s so a lasting contact can't
		// leave it bouncing.
		while (this.groundCheck && safetyTimer < 0.5f)
		{
			safetyTimer += Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}
		this.rb.gravityScale = this.originalGravity;
		this.isBouncing = false;
		yield break;
	}

	private IEnumerator BounceSquash()
	{
		Vector3 squashScale = new Vector3(this.originalScale.x * 1.2f, this.originalScale.y * 0.7f, this.originalScale.z);
		float animDuration = 0.1f;
		float elapsed = 0f;
		while (elapsed < animDuration)
		{
			base.transform.localScale = Vector3.Lerp(this.originalScale, squashScale, elapsed / animDuration);
			elapsed += Time.deltaTime;
			yield return null;
		}
		base.transform.localScale = squashScale;
		elapsed = 0f;
		while (elapsed < animDuration)
		{
			base.transform.localScale = Vector3.Lerp(squashScale, this.originalScale, elapsed / animDuration);
			elapsed += Time.deltaTime;
			yield return null;
		}
		base.transform.localScale = this.originalScale;
		yield break;
	}

	private void OnDrawGizmos()
	{
		// The arrow shows the rise over one ride: bubbleSpeed times bubbleDuration / 2, matching
		// the doubled timer.
		float num = this.bubbleDuration / 2f;
		float num2 = this.bubbleSpeed * num;
		Vector3 position = base.transform.position;
		Vector3 vector = position + Vector3.up * num2;
		Gizmos.color = new Color(0.4f, 0.8f, 1f, 0.9f);
		Gizmos.DrawLine(position, vector);
		float num3 = 0.2f;
		Gizmos.DrawLine(vector, vector + new Vector3(-num3, -num3, 0f));
		Gizmos.DrawLine(vector, vector + new Vector3(num3, -num3, 0f));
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
