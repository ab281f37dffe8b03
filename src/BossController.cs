/*
 * Shared boss behaviour run from Update: each frame it ticks the hit flash, applies burn ticks,
 * tests contact with the player and checks for death. Burn ticks and outside hits both go through
 * TakeDamage, so any hit not blocked by immuneToDamage restarts the white flash. The death effects
 * run once, while deathCheck stays set for subclasses to act on.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Cinemachine;

public class BossController : MonoBehaviour
{
	[Header("References")]
	public SpriteRenderer sprite;
	[HideInInspector] public PlayerController player;
	public BoxCollider2D collider;
	public CinemachineImpulseSource impulse;

	[Header("Health")]
	public float healthPoints;

	[Header("Death")]
	[HideInInspector] public bool deathCheck;
	bool deathHitStopCheck;

	[Header("Damage")]
	public bool canHurtPlayer;
	public int contactDamage;
	public bool immuneToDamage;

	[Header("Hitbox")]
	public bool hitboxDetect;
	[HideInInspector] public bool waveHitCooldown;

	[Header("Flash White")]
	public Material flashMaterial;
	Material originalMaterial;
	readonly float flashTime = 0.1f;
	float flashTimeCount;

	[Header("Fire")]
	public bool onFire;
	public float fireDamage;
	public float onFireTickInterval;
	int currentFireHits;
	public int maxFireHits = 2;
	float onFireTickCount;
	bool prevOnFire;

	void Init()
	{
		originalMaterial = sprite.sharedMaterial;
		player = FindAnyObjectByType<PlayerController>();
	}

	protected virtual void Start()
	{
		Init();
	}

	/// <summary>
	/// The order matters: GetInput counts the flash timer down before FlashWhite reads it, and
	/// CheckFireHits runs after HandleOnFire so a burn ends on the frame its last tick lands.
	/// </summary>
	protected virtual void Update()
	{
		GetInput();
		FlashWhite();
		HandleOnFire();
		HitboxDetect();
		Death();
		CheckFireHits();
	}

	void GetInput()
	{
		flashTimeCount -= Time.deltaTime;
	}

	public virtual void TakeDamage(float damageAmount)
	{
		if (!immuneToDamage)
		{
			healthPoints -= damageAmount;
			// Each hit restarts the 0.1 s timer. FlashWhite then sets _FlashAmount to
			// remaining/0.1 (0.05 s left gives 0.5) and puts the original material back once the
			// timer drops below zero.
			flashTimeCount = flashTime;
			if (!deathCheck)
			{
				sprite.sharedMaterial = flashMaterial;
				flashMaterial.SetFloat("_FlashAmount", 1f);
			}
		}
	}

	public virtual void Death()
	{
		GameController gameController = FindFirstObjectByType<GameController>();
		// Zero health counts as dead. deathHitStopCheck limits the hit stop, kill tally, impulse
		// and rumble to the first such frame.
		if(healthPoints < 0f || healthPoints == 0f)
		{
			deathCheck = true;
			if (!deathHitStopCheck)
			{
				gameController.HitStop(0.2f);
				TallyController.killValue++;
				impulse.GenerateImpulseWithForce(5f);
				gameController.Rumble(1.5f, 2f, 0.08f);
				deathHitStopCheck = true;
			}
		}
	}

	public void CheckFireHits()
	{
		if(currentFireHits >= maxFireHits)
		{
			onFire = false;
			currentFireHits = 0;
			onFireTickCount = onFireTickInterval;
		}
	}

	/// <summary>
	/// On the frame onFire turns on, the tick timer restarts, so the first burn lands a full
	/// interval later. With an interval of 0.5 and maxFireHits of 2, fireDamage lands at 0.5 s and
	/// at 1.0 s, and then CheckFireHits clears onFire.
	/// </summary>
	void HandleOnFire()
	{
		if (onFire && !prevOnFire)
		{
			onFireTickCount = onFireTickInterval;
		}

		if (onFire)
		{
			onFireTickCount -= Time.deltaTime;
			if (onFireTickCount <= 0f)
			{
				TakeDamage(fireDamage);
				onFireTickCount = onFireTickInterval;
				currentFireHits++;
			}
		}
		else
		{
			onFireTickCount = onFireTickInterval;
		}

		prevOnFire = onFire;
	}

	void FlashWhite()
	{
		if (flashTimeCount < 0f)
		{
			if (sprite.sharedMaterial == flashMaterial)
			{
				sprite.sharedMaterial = originalMaterial;
			}
		}
		else
		{
			if (sprite.sharedMaterial == flashMaterial)
			{
				float flashAmount = flashTimeCount / flashTime;
				flashMaterial.SetFloat("_FlashAmount", flashAmount);
			}
		}
	}

	void HitboxDetect()
	{
		if (!deathCheck)
		{
			// Contact damage is sent on every frame the bounds box overlaps the Player layer while
			// canHurtPlayer is set and waveHitCooldown is clear.
			hitboxDetect = Physics2D.OverlapBox(collider.bounds.center, collider.bounds.size, 0f, LayerMask.GetMask("Player"));
			if (hitboxDetect && !waveHitCooldown && canHurtPlayer)
			{
				player.TakeDamage(contactDamage, false, true);
			}
		}
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		// After first contact with a bullet, collisions between that bullet and this collider are
		// ignored, so they get no further collision response.
		if(collision.gameObject.layer == LayerMask.NameToLayer("Bullet"))
		{
			Physics2D.IgnoreCollision(collider, collision.gameObject.GetComponent<BoxCollider2D>());
		}
	}
}
