/*
 * When the player enters the trigger and the new clip is not already playing, it fades the music
 * out, switches to newClip at clipVolume, and then stops.
 */
using System;
using System.Collections;
using UnityEngine;

public class MusicChangeTrigger : MonoBehaviour
{
	private void Init()
	{
		music = GameObject.Find("Music Manager").GetComponent<AudioSource>();
		player = FindFirstObjectByType<PlayerController>();
	}

	private void Start()
	{
		Init();
		StartCoroutine(SpawnFadeSkip());
	}

	private IEnumerator SpawnFadeSkip()
	{
		float originalFadeSpeed = fadeSpeed;
		// For the first 1.5 seconds after spawning, the fade runs at 50 per second, so a change
		// triggered at spawn is almost instant. At the normal speed of 1, fading from volume 1
		// takes about a second.
		fadeSpeed = 50f;
		yield return new WaitForSeconds(1.5f);
		fadeSpeed = originalFadeSpeed;
	}

	private void Update()
	{
		if (hasPlayedMusic && !hasChangedMusic)
		{
			ChangeMusic();
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		// The clip check keeps entering a zone whose music is already playing from fading it out.
		if (collision.CompareTag("Player") && music.clip != newClip)
		{
			hasPlayedMusic = true;
		}
	}

	private void ChangeMusic()
	{
		music.volume = Mathf.MoveTowards(music.volume, 0f, fadeSpeed * Time.deltaTime);
		// The clip is switched only once the volume is nearly silent; hasChangedMusic then stops
		// further calls.
		if (music.volume < 0.01f)
		{
			music.clip = newClip;
			music.Play();
			music.volume = clipVolume;
			hasChangedMusic = true;
		}
	}

	[Header("References")]
	private AudioSource music;

	private PlayerController player;

	[Header("Clip")]
	public AudioClip newClip;

	public float clipVolume = 1f;

	public float fadeSpeed = 1f;

	[Header("Checks")]
	private bool hasPlayedMusic;

	private bool hasChangedMusic;
}
