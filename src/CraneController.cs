/*
 * Grabs the player on contact, pulls them onto the hook, then carries them sideways by craneRange
 * and drops them. The trigger starts the pull at once, while Invoke delays setting the travel
 * target by 0.8 seconds. Before that, cranePos equals the start position, so MoveCrane does not
 * move the crane. On arrival, ReleasePlayer disables the collider, so each crane grabs only once.
 */
using System;
using Unity.Cinemachine;
using UnityEngine;

public class CraneController : MonoBehaviour
{
	private void Start()
	{
		Init();
	}

	private void Update()
	{
		MovePlayer();
		MoveCrane();
	}

	private void Init()
	{
		move.sound.enabled = false;
		player = FindFirstObjectByType<PlayerController>().transform;
		cranePos = transform.position;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("Player") && !nearCrane)
		{
			nearCrane = true;
			grab.PlaySound(0.2f, true);
			impulse.GenerateImpulse(2f);
			player.GetComponent<PlayerController>().currentState = PlayerController.state.fall;
			Invoke("ReleaseCrane", 0.8f);
		}
	}

	private void MovePlayer()
	{
		if (nearCrane && player != null)
		{
			// The pull rate grows with craneSpeed: a speed of 4 gives a factor of deltaTime*10.
			player.position = Vector3.Lerp(player.position, hookPos.position, Time.deltaTime * 10f * craneSpeed / 4f);
			player.GetComponent<Rigidbody2D>().linearVelocity = Vector2.zero;
		}
		if (player == null)
		{
			move.sound.enabled = false;
			// With the player gone, the component turns itself off, which also stops MovePlayer
			// and MoveCrane.
			GetComponent<CraneController>().enabled = false;
		}
	}

	private void MoveCrane()
	{
		if (nearCrane && Vector3.Distance(transform.position, cranePos) > 0.01f)
		{
			// A speed near zero would never arrive, so it is raised to 1.
			if (craneSpeed <= 0.01f)
			{
				craneSpeed = 1f;
			}
			float remaining = Vector3.Distance(transform.position, cranePos);
			float range = Mathf.Max(0.0001f, craneRange);
			// The speed follows a sine arch over the distance already travelled. At the start it
			// is 0.2×craneSpeed, at the halfway point 1.2×craneSpeed, and near the end it falls
			// back toward 0.2×craneSpeed. The clamp on range avoids a division by zero.
			float speedCurve = Mathf.Sin(Mathf.Clamp01(1f - remaining / range) * Mathf.PI);
			float speed = craneSpeed * (0.2f + speedCurve);
			transform.position = Vector3.MoveTowards(transform.position, cranePos, speed * Time.deltaTime);
			move.sound.enabled = true;
			// The arrival threshold of 0.05 is wider than the 0.01 movement check, so the release
			// fires before movement stops.
			if (Vector3.Distance(transform.position, cranePos) <= 0.05f)
			{
				ReleasePlayer();
				move.sound.enabled = false;
			}
		}
	}

	private void ReleaseCrane()
	{
		// The target is measured from the crane's position when the delay ends, always craneRange
		// along x.
		cranePos = new Vector3(transform.position.x + craneRange, transform.position.y, transform.position.z);
	}

	private void ReleasePlayer()
	{
		nearCrane = false;
		GetComponent<Collider2D>().enabled = false;
		Rigidbody2D playerRb = player.GetComponent<Rigidbody2D>();
		if (playerRb != null)
		{
			// Vertical velocity is cleared before the downward impulse, so the drop starts from
			// the same speed each time.
			playerRb.linearVelocity = new Vector2(playerRb.linearVelocity.x, 0f);
			playerRb.AddForce(Vector2.down * 2f, ForceMode2D.Impulse);
			impulse.GenerateImpulse(0.5f);
			drop.PlaySound(0.2f, true);
		}
	}

	private void OnDrawGizmos()
	{
		Vector3 endPos = new Vector3(transform.position.x + craneRange, transform.position.y, transform.position.z);
		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(transform.position, endPos);
		Gizmos.DrawWireSphere(endPos, 0.2f);
		Gizmos.color = new Color(1f, 1f, 0f, 0.3f);
		Gizmos.DrawSphere(transform.position, 0.5f);
	}

	[Header("References")]
	public Transform hookPos;

	public CinemachineImpulseSource impulse;

	private Transform player;

	[Header("Sound References")]
	public SoundEffects grab;

	public SoundEffects move;

	public SoundEffects drop;

	[Header("Crane")]
	public float craneSpeed;

	public float craneRange;

	private Vector3 cranePos;

	[Header("Checks")]
	private bool nearCrane;
}
