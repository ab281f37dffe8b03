using System;
using UnityEngine;

/// <summary>
/// A pickup that follows the player and gives low gravity for 15 s. It then returns to its spawn
/// and can be picked up again.
/// </summary>
public class FloatFlowerController : MonoBehaviour
{
	private void Start()
	{
		this.Init();
	}

	private void Update()
	{
		this.Follow();
		this.Flip();
		this.ChangeGravity();
		this.Timer();
		this.BobUpAndDown();
	}

	private void Init()
	{
		this.startPos = base.transform.position;
		this.player = UnityEngine.Object.FindAnyObjectByType<PlayerController>();
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.tag == "Player")
		{
			PlayerController playerController = UnityEngine.Object.FindAnyObjectByType<PlayerController>();
			// The flower can't be picked up while low gravity is already active, so a second
			// flower never stacks with the first.
			if (!this.hasFlower && !playerController.lowGravity)
			{
				this.equip.PlaySound(0.15f, false);
				this.hasFlower = true;
				// The flower follows the player who picked it, also one spawned after Init.
				this.player = playerController;
				this.flowerTimer = 0f;
				Vector3 vector = new Vector3(base.transform.position.x - 1f, base.transform.position.y + 1f);
				GameObject gameObject = GameObject.Find("TemporaryObjects");
				UnityEngine.Object.Instantiate<GameObject>(this.itemPopup, vector, Quaternion.identity, gameObject.transform);
				return;
			}
		}
	}

	private void Follow()
	{
		if (this.hasFlower && this.player != null)
		{
			Vector3 position = this.player.transform.position;
			Vector2 vector = new Vector2(position.x + this.offsetX, position.y + this.offsetY);
			Vector3 vector2 = Vector3.Lerp(base.transform.position, vector, Time.deltaTime * this.dampSpeed);
			base.transform.position = vector2;
		}
	}

	private void Flip()
	{
		if (this.hasFlower && this.player != null)
		{
			Vector3 localScale = base.transform.localScale;
			if (this.player.isFacingRight)
			{
				this.offsetX = Mathf.Abs(this.offsetX);
				localScale.x = 1f;
			}
			else if (!this.player.isFacingRight)
			{
				this.offsetX = -Mathf.Abs(this.offsetX);
				localScale.x = -1f;
			}
			base.transform.localScale = localScale;
		}
	}

	private void ChangeGravity()
	{
		if (this.player != null && this.hasFlower)
		{
			// lowGravity is set again every frame while the flower is held.
			this.player.lowGravity = true;
		}
	}

	private void Timer()
	{
		if (this.hasFlower)
		{
			this.flowerTimer += Time.deltaTime;
			if (this.flowerTimer > 12f && this.flowerTimer < 15f)
			{
				// Between 12 and 15 s the sprite toggles every half second, giving six blinks as a
				// warning. The sound plays only when the visibility changes.
				bool flag = Mathf.FloorToInt(this.flowerTimer * 2f) % 2 == 0;
				if (this.sprite.enabled != flag)
				{
					this.sprite.enabled = flag;
					this.blink.PlaySoundOneShot(0.06f, true);
				}
			}
			if (this.flowerTimer > 15f)
			{
				this.hasFlower = false;
				this.player.lowGravity = false;
				// The flower goes back to startPos; BobUpAndDown then takes over again.
				base.transform.position = this.startPos;
				this.flowerTimer = 0f;
				this.sprite.enabled = true;
			}
		}
	}

	private void BobUpAndDown()
	{
		if (!this.hasFlower)
		{
			// A bob of ±0.5 units with a 2 s period.
			float num = Mathf.Sin(Time.time * 3.1415927f * 2f * 0.5f) * 0.5f;
			base.transform.position = this.startPos + new Vector3(0f, num, 0f);
		}
	}

	private void OnDestroy()
	{
		// Clears low gravity even if the flower wasn't held, on the player it last knew, if any.
		if (this.player != null) this.player.lowGravity = false;
	}

	[Header("References")]
	public SpriteRenderer sprite;

	public GameObject itemPopup;

	private PlayerController player;

	[Header("Sounds")]
	public SoundEffects equip;

	public SoundEffects blink;

	[Header("Checks")]
	private bool hasFlower;

	private float flowerTimer;

	[Header("Follow")]
	public float dampSpeed;

	[Header("Offset")]
	public float offsetX;

	public float offsetY;

	[Header("Position")]
	private Vector3 startPos;
}
