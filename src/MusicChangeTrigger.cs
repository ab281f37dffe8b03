using System;
using System.Collections;
using UnityEngine;

public class MusicChangeTrigger : MonoBehaviour
{
	private void Init()
	{
		this.music = GameObject.Find("Music Manager").GetComponent<AudioSource>();
		this.player = UnityEngine.Object.FindFirstObjectByType<PlayerController>();
	}

	private void Start()
	{
		this.Init();
		base.StartCoroutine(this.SpawnFadeSkip());
	}

	private IEnumerator SpawnFadeSkip()
	{
		float originalFadeSpeed = this.fadeSpeed;
		// Near-instant fading for 1.5 s after spawning, so a trigger the player is already
		// standing in switches music straight away.
		this.fadeSpeed = 50f;
		yield return new WaitForSeconds(1.5f);
		this.fadeSpeed = originalFadeSpeed;
		yield break;
	}

	private void Update()
	{
		if (this.hasPlayedMusic && !this.hasChangedMusic)
		{
			this.ChangeMusic();
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		// Entering only starts a change if the Music Manager isn't already playing newClip.
		if (collision.CompareTag("Player") && this.music.clip != this.newClip)
		{
			this.hasPlayedMusic = true;
		}
	}

	private void ChangeMusic()
	{
		this.music.volume = Mathf.MoveTowards(this.music.volume, 0f, this.fadeSpeed * Time.deltaTime);
		// The clip is swapped once the volume is near 0; playback then resumes at clipVolume with
		// no fade-in. Each trigger changes the music only once.
		if (this.music.volume < 0.01f)
		{
			this.music.clip = this.newClip;
			this.music.Play();
			this.music.volume = this.clipVolume;
			this.hasChangedMusic = true;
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
