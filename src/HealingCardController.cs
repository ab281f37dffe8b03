/*
 * A floating healing card that gives the player one health point and then flies into them and
 * vanishes. Start records the rest pose and runs two endless coroutines, a bob and a periodic
 * flip. On contact, all coroutines are stopped and replaced by a shrink-and-fade flight toward the
 * collider, which ends by destroying the object. ResetCard restores the rest pose and restarts the
 * idle animations.
 */
using System.Collections;
using UnityEngine;

public class HealingCardController : MonoBehaviour
{
	private void Start()
	{
		Init();
	}

	private void Init()
	{
		cardCollider = GetComponent<Collider2D>();
		InitializeCard();
		StartAnimations();
	}

	private void InitializeCard()
	{
		originalPosition = transform.localPosition;
		originalRotation = transform.rotation;
		cardRenderer.color = Color.white;
		cardCollider.enabled = true;
		// The random phase and a speed variation of ±15% keep several cards from bobbing in step.
		floatPhase = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
		floatSpeedOffset = 1f + UnityEngine.Random.Range(-0.15f, 0.15f);
	}

	public void StartAnimations()
	{
		// Earlier coroutines are stopped first, so repeated calls do not stack two bobs or flips.
		if (floatRoutine != null)
		{
			StopCoroutine(floatRoutine);
		}
		if (flipRoutine != null)
		{
			StopCoroutine(flipRoutine);
		}
		floatRoutine = StartCoroutine(FloatAnimation());
		flipRoutine = StartCoroutine(FlipAnimation());
	}

	private IEnumerator FlipAnimation()
	{
		for (;;)
		{
			yield return new WaitForSeconds(flipInterval);
			// Two successive half turns of 180 degrees each make one full turn. Each half turn
			// starts from the current rotation, so any leftover error carries over rather than
			// snapping back.
			for (int i = 0; i < 2; i++)
			{
				float elapsed = 0f;
				Quaternion startRot = transform.rotation;
				Quaternion endRot = startRot * Quaternion.Euler(0f, 180f, 0f);
				while (elapsed < flipDuration)
				{
					elapsed += Time.deltaTime;
					float progress = Mathf.Clamp01(elapsed / flipDuration);
					float eased = Mathf.SmoothStep(0f, 1f, progress);
					transform.rotation = Quaternion.Slerp(startRot, endRot, eased);
					yield return null;
				}
				transform.rotation = endRot;
			}
		}
	}

	private IEnumerator FloatAnimation()
	{
		for (;;)
		{
			float floatOffset = Mathf.Sin(Time.time * floatSpeed * floatSpeedOffset + floatPhase) * floatAmount;
			// The bob is an offset from the recorded local position, so the card does not drift
			// over time.
			transform.localPosition = originalPosition + Vector3.up * floatOffset;
			yield return null;
		}
	}

	private IEnumerator GenieEffectAnimation(Transform target)
	{
		float elapsed = 0f;
		Vector3 initialScale = transform.localScale;
		Color initialColor = cardRenderer.color;
		Vector3 velocity = Vector3.zero;
		// The flight ends when the duration has passed or the target no longer exists, and the
		// object is destroyed in either case.
		while (elapsed < genieEffectDuration && target != null)
		{
			elapsed += Time.deltaTime;
			float progress = elapsed / genieEffectDuration;
			transform.position = Vector3.SmoothDamp(transform.position, target.position, ref velocity, genieSmoothTime);
			// Scale and alpha fall linearly with progress, while position eases in with
			// SmoothDamp. A card can therefore fade out before it reaches the target.
			transform.localScale = Vector3.Lerp(initialScale, Vector3.zero, progress);
			cardRenderer.color = new Color(initialColor.r, initialColor.g, initialColor.b, 1f - progress);
			yield return null;
		}
		Destroy(gameObject);
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("Player"))
		{
			PlayerController playerController = collision.GetComponent<PlayerController>();
			// Health is only raised below 4: a player at 3 goes to 4, and a player at 4 stays at
			// 4. The card is collected either way.
			if (playerController != null && playerController.healthPoints < 4)
			{
				playerController.healthPoints++;
			}
			// Disabling the collider first keeps a second touch during the flight from healing
			// again.
			cardCollider.enabled = false;
			card.PlaySound(0.2f, false);
			Instantiate(healText, transform.position + Vector3.up, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
			// The bob and flip are stopped so they do not fight the flight's position and
			// rotation.
			StopAllCoroutines();
			// Flies to the collider, so a player hitbox without its own PlayerController works too.
			StartCoroutine(GenieEffectAnimation(collision.transform));
		}
	}

	public void ResetCard()
	{
		transform.localPosition = originalPosition;
		transform.rotation = originalRotation;
		transform.localScale = Vector3.one;
		cardRenderer.color = Color.white;
		cardCollider.enabled = true;
		floatPhase = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
		floatSpeedOffset = 1f + UnityEngine.Random.Range(-0.15f, 0.15f);
		// StartCoroutine requires an active object, so the object is reactivated before the
		// animations restart.
		gameObject.SetActive(true);
		StartAnimations();
	}

	[Header("References")]
	public SpriteRenderer cardRenderer;

	public GameObject healText;

	private Collider2D cardCollider;

	[Header("Sound References")]
	public SoundEffects card;

	[Header("Flip Animation")]
	public float flipDuration;

	public float flipInterval;

	private Coroutine flipRoutine;

	[Header("Float Animation")]
	public float floatSpeed;

	public float floatAmount;

	private float floatPhase;

	private float floatSpeedOffset;

	private Coroutine floatRoutine;

	[Header("Genie Effect")]
	public float genieEffectDuration;

	public float genieSmoothTime;

	private Vector3 originalPosition;

	private Quaternion originalRotation;
}
