using System;
using System.Collections;
using UnityEngine;

public class HealingCardController : MonoBehaviour
{
	private void Start()
	{
		this.Init();
	}

	private void Init()
	{
		this.cardCollider = base.GetComponent<Collider2D>();
		this.InitializeCard();
		this.StartAnimations();
	}

	private void InitializeCard()
	{
		this.originalPosition = base.transform.localPosition;
		this.originalRotation = base.transform.rotation;
		this.cardRenderer.color = Color.white;
		this.cardCollider.enabled = true;
		// A random phase and a ±15% speed keep several cards from floating in sync.
		this.floatPhase = UnityEngine.Random.Range(0f, 6.2831855f);
		this.floatSpeedOffset = 1f + UnityEngine.Random.Range(-0.15f, 0.15f);
	}

	public void StartAnimations()
	{
		if (this.floatRoutine != null)
		{
			base.StopCoroutine(this.floatRoutine);
		}
		if (this.flipRoutine != null)
		{
			base.StopCoroutine(this.flipRoutine);
		}
		this.floatRoutine = base.StartCoroutine(this.FloatAnimation());
		this.flipRoutine = base.StartCoroutine(this.FlipAnimation());
	}

	private IEnumerator FlipAnimation()
	{
		for (;;)
		{
			yield return new WaitForSeconds(this.flipInterval);
			// Two half-turns per cycle, so the card returns to its starting rotation after each
			// flip.
			for (int i = 0; i < 2; i++)
			{
				float elapsed = 0f;
				Quaternion startRot = base.transform.rotation;
				Quaternion endRot = startRot * Quaternion.Euler(0f, 180f, 0f);
				// The loop counts up to a non-positive flipDuration in one frame and then snaps to
				// endRot.
				while (elapsed < this.flipDuration)
				{
					elapsed += Time.deltaTime;
					float num = Mathf.Clamp01(elapsed / this.flipDuration);
					float num2 = Mathf.SmoothStep(0f, 1f, num);
					base.transform.rotation = Quaternion.Slerp(startRot, endRot, num2);
					yield return null;
				}
				base.transform.rotation = endRot;
			}
		}
		yield break;
	}

	private IEnumerator FloatAnimation()
	{
		for (;;)
		{
			float num = Mathf.Sin(Time.time * this.floatSpeed * this.floatSpeedOffset + this.floatPhase) * this.floatAmount;
			Vector3 vector = this.originalPosition + Vector3.up * num;
			base.transform.localPosition = vector;
			yield return null;
		}
		yield break;
	}

	private IEnumerator GenieEffectAnimation(Transform target)
	{
		float elapsed = 0f;
		Vector3 initialScale = base.transform.localScale;
		Color initialColor = this.cardRenderer.color;
		Vector3 velocity = Vector3.zero;
		// The effect ends early if the target is destroyed. The card is destroyed either way.
		while (elapsed < this.genieEffectDuration && target != null)
		{
			elapsed += Time.deltaTime;
			float num = elapsed / this.genieEffectDuration;
			base.transform.position = Vector3.SmoothDamp(base.transform.position, target.position, ref velocity, this.genieSmoothTime);
			base.transform.localScale = Vector3.Lerp(initialScale, Vector3.zero, num);
			this.cardRenderer.color = new Color(initialColor.r, initialColor.g, initialColor.b, 1f - num);
			yield return null;
		}
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("Player"))
		{
			PlayerController component = collision.GetComponent<PlayerController>();
			// Health goes up only below 4, but the card is used up even at full health.
			if (component != null && component.healthPoints < 4)
			{
				component.healthPoints++;
			}
			this.cardCollider.enabled = false;
			this.card.PlaySound(0.2f, false);
			UnityEngine.Object.Instantiate<GameObject>(this.healText, base.transform.position + Vector3.up, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
			// This stops the float and flip before the genie effect, so they can't fight over the
			// transform.
			base.StopAllCoroutines();
			// Flies to the collider, so a player hitbox without its own PlayerController works too.
			base.StartCoroutine(this.GenieEffectAnimation(collision.transform));
		}
	}

	public void ResetCard()
	{
		base.transform.localPosition = this.originalPosition;
		base.transform.rotation = this.originalRotation;
		base.transform.localScale = Vector3.one;
		this.cardRenderer.color = Color.white;
		this.cardCollider.enabled = true;
		this.floatPhase = UnityEngine.Random.Range(0f, 6.2831855f);
		this.floatSpeedOffset = 1f + UnityEngine.Random.Range(-0.15f, 0.15f);
		// The card was disabled or destroyed after pickup, so a reset only works if the object
		// still exists.
		base.gameObject.SetActive(true);
		this.StartAnimations();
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
