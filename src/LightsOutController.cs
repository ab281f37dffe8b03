/*
 * An object that stays on the player's position and plays a sound when lightsOut turns from false
 * to true.
 */
using System;
using UnityEngine;

public class LightsOutController : MonoBehaviour
{
	private void Start()
	{
		Init();
	}

	private void Update()
	{
		Follow();
		CheckLightsOut();
	}

	private void Init()
	{
		PlayerController playerController = FindFirstObjectByType<PlayerController>();
		player = playerController != null ? playerController.transform : null;
	}

	private void Follow()
	{
		if (player == null)
		{
			// If the player is missing, it is searched for again each frame, so a player spawned
			// later is still found.
			PlayerController playerController = FindFirstObjectByType<PlayerController>();
			player = playerController != null ? playerController.transform : null;
		}
		if (player != null)
		{
			transform.position = player.position;
		}
	}

	private void CheckLightsOut()
	{
		if (lightsOut && !previousLightsOut)
		{
			lightout.PlaySound(0.4f, false);
		}
		// Keeping the previous value makes the sound play once per change, not every frame while
		// lights are out.
		previousLightsOut = lightsOut;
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
