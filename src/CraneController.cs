using System;
using Unity.Cinemachine;
using UnityEngine;

/// <summary>
/// A crane that grabs the player and carries them craneRange units to the right, then drops them.
/// It works once, because the collider is disabled on release.
/// </summary>
public class CraneController : MonoBehaviour
{
	private void Start()
	{
		this.Init();
	}

	private void Update()
	{
		this.MovePlayer();
		this.MoveCrane();
	}

	private void Init()
	{
		this.move.sound.enabled = false;
		this.player = UnityEngine.Object.FindFirstObjectByType<PlayerController>().transform;
		this.cranePos = base.transform.position;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("Player") && !this.nearCrane)
		{
			this.nearCrane = true;
			this.grab.PlaySound(0.2f, true);
			this.impulse.GenerateImpulse(2f);
			this.player.GetComponent<PlayerController>().currentState = PlayerController.state.fall;
			// The crane holds the player in place for 0.8 s before ReleaseCrane sets a target and
			// travel begins.
			base.Invoke("ReleaseCrane", 0.8f);
		}
	}

	private void MovePlayer()
	{
		if (this.nearCrane && this.player != null)
		{
			this.player.position = Vector3.Lerp(this.player.position, this.hookPos.position, Time.deltaTime * 10f * this.craneSpeed / 4f);
			this.player.GetComponent<Rigidbody2D>().linearVelocity = Vector2.zero;
		}
		if (this.player == null)
		{
			this.move.sound.enabled = false;
			// With no player left, the crane turns off its own Update.
			base.GetComponent<CraneController>().enabled = false;
		}
	}

	private void MoveCrane()
	{
		if (this.nearCrane && Vector3.Distance(base.transform.position, this.cranePos) > 0.01f)
		{
			// A speed of zero or less would never arrive, so it is raised to 1.
			if (this.craneSpeed <= 0.01f)
			{
				this.craneSpeed = 1f;
			}
			float num = Vector3.Distance(base.transform.position, this.cranePos);
			float num2 = Mathf.Max(0.0001f, this.craneRange);
			// The speed factor rises and falls along the path: 0.2 at each end and 1.2 midway.
			// Mathf.Max keeps a craneRange of 0 from dividing by zero.
			float num3 = Mathf.Sin(Mathf.Clamp01(1f - num / num2) * 3.1415927f);
			float num4 = this.craneSpeed * (0.2f + num3);
			base.transform.position = Vector3.MoveTowards(base.transform.position, this.cranePos, num4 * Time.deltaTime);
			this.move.sound.enabled = true;
			// The 0.05 release tolerance is wider than the 0.01 movement gate, so the release
			// still fires as the crane comes to rest.
			if (Vector3.Distance(base.transform.position, this.cranePos) <= 0.05f)
			{
				this.ReleasePlayer();
				this.move.sound.enabled = false;
			}
		}
	}

	private void ReleaseCrane()
	{
		// The target is measured from the crane's current position. The cranePos set in Init is at
		// the crane itself, so it stays still until this runs.
		this.cranePos = new Vector3(base.transform.position.x + this.craneRange, base.transform.position.y, base.transform.position.z);
	}

	private void ReleasePlayer()
	{
		this.nearCrane = false;
		base.GetComponent<Collider2D>().enabled = false;
		Rigidbody2D component = this.player.GetComponent<Rigidbody2D>();
		if (component != null)
		{
			component.linearVelocity = new Vector2(component.linearVelocity.x, 0f);
			component.AddForce(Vector2.down * 2f, ForceMode2D.Impulse);
			this.impulse.GenerateImpulse(0.5f);
			this.drop.PlaySound(0.2f, true);
		}
	}

	private void OnDrawGizmos()
	{
		Vector3 position = new Vector3(base.transform.position.x + this.craneRange, base.transform.position.y, base.transform.position.z);
		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(base.transform.position, position);
		Gizmos.DrawWireSphere(position, 0.2f);
		Gizmos.color = new Color(1f, 1f, 0f, 0.3f);
		Gizmos.DrawSphere(base.transform.position, 0.5f);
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
