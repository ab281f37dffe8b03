/*
 * A pickup that floats in place until the player touches it, then follows them and gives them low
 * gravity for 15 seconds. Each frame, Follow and Flip position it beside the player on the side
 * they face, and ChangeGravity keeps the low-gravity flag set. Timer blinks the sprite in the last
 * three seconds and then returns the flower to its start.
 */
using System;
using UnityEngine;

public class FloatFlowerController : MonoBehaviour
{
	private void Start()
	{
		Init();
	}

	private void Update()
	{
		Follow();
		Flip();
		ChangeGravity();
		Timer();
		BobUpAndDown();
	}

	private void Init()
	{
		startPos = transform.position;
		player = FindAnyObjectByType<PlayerController>();
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.tag == "Player")
		{
			PlayerController playerController = FindAnyObjectByType<PlayerController>();
			// A player who already has low gravity cannot pick up a second flower, so one flower
			// is held at a time.
			if (!hasFlower && !playerController.lowGravity)
			{
				equip.PlaySound(0.15f, false);
				hasFlower = true;
				// The flower follows the player who picked it, also one spawned after Init.
				player = playerController;
				flowerTimer = 0f;
				// The pickup popup appears one unit left of the flower and one unit above it,
				// under the shared TemporaryObjects parent.
				Vector3 popupPos = new Vector3(transform.position.x - 1f, transform.position.y + 1f);
				GameObject temporaryObjects = GameObject.Find("TemporaryObjects");
				Instantiate(itemPopup, popupPos, Quaternion.identity, temporaryObjects.transform);
				return;
			}
		}
	}

	private void Follow()
	{
		if (hasFlower && player != null)
		{
			Vector3 position = player.transform.position;
			Vector2 targetPos = new Vector2(position.x + offsetX, position.y + offsetY);
			transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * dampSpeed);
		}
	}

	private void Flip()
	{
		if (hasFlower && player != null)
		{
			Vector3 localScale = transform.localScale;
			// The offset sign follows the facing, so the flower stays on the same side relative to
			// the player. The x scale is set to plus or minus 1 rather than to a multiple of the
			// existing scale.
			if (player.isFacingRight)
			{
				offsetX = Mathf.Abs(offsetX);
				localScale.x = 1f;
			}
			else if (!player.isFacingRight)
			{
				offsetX = -Mathf.Abs(offsetX);
				localScale.x = -1f;
			}
			transform.localScale = localScale;
		}
	}

	private void ChangeGravity()
	{
		if (player != null && hasFlower)
		{
			// The flag is written every frame while the flower is held, so anything that clears it
			// is overridden on the next frame.
			player.lowGravity = true;
		}
	}

	private void Timer()
	{
		if (hasFlower)
		{
			flowerTimer += Time.deltaTime;
			if (flowerTimer > 12f && flowerTimer < 15f)
			{
				// The visibility flips every half second. At 12.2 s, floor(24.4)=24 is even, so
				// the sprite is shown; at 12.6 s, floor(25.2)=25 is odd, so it is hidden. The
				// sound plays only on an actual change.
				bool isVisible = Mathf.FloorToInt(flowerTimer * 2f) % 2 == 0;
				if (sprite.enabled != isVisible)
				{
					sprite.enabled = isVisible;
					blink.PlaySoundOneShot(0.06f, true);
				}
			}
			if (flowerTimer > 15f)
			{
				hasFlower = false;
				player.lowGravity = false;
				transform.position = startPos;
				flowerTimer = 0f;
				sprite.enabled = true;
			}
		}
	}

	private void BobUpAndDown()
	{
		if (!hasFlower)
		{
			// The flower bobs at 0.5 cycles per second, up to 0.5 units above and below startPos,
			// and only while nobody holds it.
			float bobOffset = Mathf.Sin(Time.time * Mathf.PI * 2f * 0.5f) * 0.5f;
			transform.position = startPos + new Vector3(0f, bobOffset, 0f);
		}
	}

	private void OnDestroy()
	{
		// Clears low gravity even if the flower wasn't held, on the player it last knew, if any.
		if (player != null) player.lowGravity = false;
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
