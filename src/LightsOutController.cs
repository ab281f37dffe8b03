using System;
using UnityEngine;

public class LightsOutController : MonoBehaviour
{
	private void Start()
	{
		this.Init();
	}

	private void Update()
	{
		this.Follow();
		this.CheckLightsOut();
	}

	private void Init()
	{
		PlayerController playerController = UnityEngine.Object.FindFirstObjectByType<PlayerController>();
		this.player = ((playerController != null) ? playerController.transform : null);
	}

	private void Follow()
	{
		if (this.player == null)
		{
			PlayerController playerController = UnityEngine.Object.FindFirstObjectByType<PlayerController>();
			this.player = ((playerController != null) ? playerController.transform : null);
		}
		if (this.player != null)
		{
			base.transform.position = this.player.position;
		}
	}

	private void CheckLightsOut()
	{
		// The sound plays only on the frame lightsOut turns from false to true.
		if (this.lightsOut && !this.previousLightsOut)
		{
			this.lightout.PlaySound(0.4f, false);
		}
		this.previousLightsOut = this.lightsOut;
	}

	[Header("References")]
	public SpriteRenderer sprite;

	private Transform player;

	[Header("Sound Refrences")]
	public SoundEffects lightout;

	[Header("Lights Out")]
	public bool lightsOut;

	public bool aboutToLightsOut;

	private bool previousLightsOut;
}
