/*
 * A boss that cycles from idle to one of two moves (spin or attack) and back to idle, picking the
 * move by weighted chance. Update runs the base damage and death checks first, then the state
 * machine, then the per-state behaviour methods, each of which acts only in its own state. Idle
 * and spin trail a point orbiting the player, and spin also lobs buckets. Attack teleports onto
 * the player again and again and allows contact damage only after a delay. On death the object
 * replaces itself with a dead prefab.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BuckiterController : BossController
{
	[Header("States")]
	public state currentState;
	state lastAttack;

	[Header("References")]
	public Animator anim;
	public GameObject bucketierDead;

	[Header("Sound References")]
	public SoundEffects spin;
	public SoundEffects attack;

	[Header("Particle References")]
	public GameObject blackScreen;
	public GameObject diamondPar;

	[Header("Idle")]
	public float idleCooldown;
	float idleCooldownCount;

	[Header("Spin")]
	public GameObject bucket;
	public float spinCooldown;
	float spinCooldownCount;
	public float bucketSpawnInterval;
	float bucketSpawnTimer;

	[Header("Attack")]
	public float attackCooldown;
	float attackCooldownCount;
	public float attackWarningTime;
	float attackWarningTimer;
	public float attackTeleportInterval;
	float attackTeleportTimer;
	public float attackDamageDelay;
	float attackDamageTimer;
	/// <summary>
	/// Counts how many times each state has been picked, indexed by enum value. PickAttack lowers a
	/// state's weight as its count grows.
	/// </summary>
	int[] attackCounts = new int[System.Enum.GetValues(typeof(state)).Length];

	/// <summary>
	/// base.Start runs the base class's own Init, which caches the material and finds the player.
	/// This class's Init then sets the idle timer and mutes the spin sound.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		Init();
	}

	protected override void Update()
	{
		base.Update();
		StateTransitions();
		Idle();
		Animations();
		Spin();
		Attack();
	}

	void Init()
	{
		idleCooldownCount = idleCooldown;
		spin.sound.enabled = false;
	}

	void StateTransitions()
	{
		if (!deathCheck)
		{
			// Each timed state counts down while positive and switches on the frame it drops below
			// zero. When idle ends, the chosen move's timers are armed in the same frame, before
			// that move's block below starts counting.
			if (currentState == state.idle)
			{
				if (idleCooldownCount > 0)
				{
					idleCooldownCount -= Time.deltaTime;
				}
				if (idleCooldownCount < 0)
				{
					// lastAttack is excluded along with idle and die. After the first pick only
					// one of spin and attack is eligible, so the two alternate.
					currentState = PickAttack(state.idle, state.die);
					lastAttack = currentState;
				}
				if (currentState == state.spin)
				{
					spinCooldownCount = spinCooldown;
				}
				if (currentState == state.attack)
				{
					attackCooldownCount = attackCooldown;
					attackWarningTimer = attackWarningTime;
					attackTeleportTimer = 0f;
					attackDamageTimer = 0f;
					canHurtPlayer = false;
				}
			}
			if (currentState == state.spin)
			{
				if (spinCooldownCount > 0)
				{
					spinCooldownCount -= Time.deltaTime;
				}
				if (spinCooldownCount < 0)
				{
					currentState = state.idle;
					idleCooldownCount = idleCooldown;
					spin.sound.enabled = false;
				}
			}
			if (currentState == state.attack)
			{
				if (attackCooldownCount > 0)
				{
					attackCooldownCount -= Time.deltaTime;
				}
				if (attackCooldownCount < 0)
				{
					currentState = state.idle;
					idleCooldownCount = idleCooldown;
					canHurtPlayer = false;
				}
			}
		}
		else if (deathCheck && currentState != state.die)
		{
			// Spawns the dead prefab under TemporaryObjects and destroys this boss at the end of
			// the frame.
			currentState = state.die;
			Instantiate(bucketierDead, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
			Destroy(this.gameObject);
		}
	}

	void Idle()
    {
        if (currentState == state.idle && player != null)
        {
            // The target moves on an ellipse with a horizontal radius of 10 and a vertical radius
            // of 4, centred 3 units above the player, at 2.5 rad/s. Lerping by deltaTime*1.2 makes
            // the boss trail it: at 60 fps the gap shrinks by 2% per frame.
            float orbitSpeed = Time.time * 2.5f;
            float orbitRadius = 10f;

            Vector3 orbitPoint = new Vector3(
                player.transform.position.x + Mathf.Cos(orbitSpeed) * orbitRadius,
                player.transform.position.y + 3f + Mathf.Sin(orbitSpeed) * orbitRadius * 0.4f,
                0f
            );

            transform.position = Vector3.Lerp(transform.position, orbitPoint, Time.deltaTime * 1.2f);

			float dir = orbitPoint.x - transform.position.x;
			if (Mathf.Abs(dir) > 0.01f)
			{
				Vector3 scale = transform.localScale;
				// scale.x is positive when the target is to the left and negative when it is to
				// the right. Differences under 0.01 leave the facing unchanged.
				scale.x = Mathf.Abs(scale.x) * (dir < 0 ? 1 : -1);
				transform.localScale = scale;
			}
		}
    }

	void Spin()
	{
		if (currentState == state.spin)
		{
			spin.sound.enabled = true;

			float orbitSpeed = Time.time * 2.5f;
			float orbitRadius = 10f;

			Vector3 orbitPoint = new Vector3(
				player.transform.position.x + Mathf.Cos(orbitSpeed) * orbitRadius,
				player.transform.position.y + 3f + Mathf.Sin(orbitSpeed) * orbitRadius * 0.4f,
				0f
			);

			transform.position = Vector3.Lerp(transform.position, orbitPoint, Time.deltaTime * 1.2f);

			float dir = orbitPoint.x - transform.position.x;
			if (Mathf.Abs(dir) > 0.01f)
			{
				Vector3 scale = transform.localScale;
				scale.x = Mathf.Abs(scale.x) * (dir < 0 ? 1 : -1);
				transform.localScale = scale;
			}

			bucketSpawnTimer -= Time.deltaTime;
			// Each bucket appears 5 units above the boss with a random horizontal speed within
			// ±20, an upward speed of 25 and a spin of 100. The timer then restarts for the next
			// bucket.
			if (bucketSpawnTimer <= 0f)
			{
				Vector3 spawnPosition = transform.position + new Vector3(0f, 5.0f, 0f);
				impulse.GenerateImpulse(1f);
				GameObject newBucket = Instantiate(bucket, spawnPosition, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
				newBucket.GetComponentInChildren<Rigidbody2D>().linearVelocity = new Vector2(Random.Range(-20.0f, 20.0f), 25f);
				newBucket.GetComponentInChildren<Rigidbody2D>().angularVelocity = 100f;
				bucketSpawnTimer = bucketSpawnInterval;
			}
		}
	}

	void Attack()
	{
		if (currentState == state.attack && player != null)
		{
			// The return skips the rest of the attack while the warning runs. When the warning
			// expires, the teleport timer is zeroed so the first teleport happens on the next
			// frame.
			if (attackWarningTimer > 0f)
			{
				attackWarningTimer -= Time.deltaTime;

				if (attackWarningTimer <= 0f)
				{
					attackTeleportTimer = 0f;
				}
				return;
			}

			// After each teleport, contact damage stays off until attackDamageDelay elapses. With
			// a delay of 0.3, the player has 0.3 s to move away after the boss appears.
			if (attackDamageTimer > 0f)
			{
				attackDamageTimer -= Time.deltaTime;
				if (attackDamageTimer <= 0f)
				{
					canHurtPlayer = true;
				}
			}

			if (attackTeleportTimer > 0f)
			{
				attackTeleportTimer -= Time.deltaTime;
			}

			if (attackTeleportTimer <= 0f)
			{
				transform.position = player.transform.position;

				float dir = player.transform.position.x - transform.position.x;
				if (Mathf.Abs(dir) > 0.01f)
				{
					Vector3 scale = transform.localScale;
					scale.x = Mathf.Abs(scale.x) * (dir < 0 ? 1 : -1);
					transform.localScale = scale;
				}

				// Playing from normalized time 0 restarts the attack clip on every teleport.
				// Animations has no attack case, so it doesn't overwrite this clip.
				anim.Play("Base Layer.buckiterAttack", 0, 0f);
				impulse.GenerateImpulse(1f);
				attack.PlaySound(0.1f, true);

				Instantiate(blackScreen, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
				Instantiate(diamondPar, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);

				canHurtPlayer = false;
				attackDamageTimer = attackDamageDelay;
				attackTeleportTimer = attackTeleportInterval;
			}
		}
	}

	void Animations()
	{
		switch (currentState)
		{
			case state.idle: anim.Play("Base Layer.buckiterIdle"); break;
			case state.spin: anim.Play("Base Layer.buckiterSpin"); break;
		}
	}

	/// <summary>
	/// Weighted pick that favours rarely chosen states. A state's weight is 10 minus 4 per earlier
	/// pick, never below 1, so counts of 0, 1, 2 and 3 give 10, 6, 2 and 1. Index 0 (idle) is never
	/// scanned. The caller records lastAttack, not this method.
	/// </summary>
	state PickAttack(params state[] exclude)
	{
		int stateCount = System.Enum.GetValues(typeof(state)).Length;
		float[] weights = new float[stateCount];
		float totalWeight = 0f;

		for (int i = 1; i < stateCount; i++)
		{
			if (i != (int)state.die && i != (int)lastAttack && System.Array.IndexOf(exclude, (state)i) == -1)
			{
				weights[i] = Mathf.Max(1f, 10f - attackCounts[i] * 4f);
				totalWeight += weights[i];
			}
		}

		// With spin at 6 and attack at 10, the total is 16. A roll of 7 is past spin's cumulative
		// 6 and lands on attack. If the roll falls under no cumulative sum, the next loop returns
		// the first eligible state. Idle comes back only when no state is eligible.
		float random = Random.Range(0f, totalWeight);
		float cumulativeWeight = 0f;

		for (int i = 1; i < stateCount; i++)
		{
			if (weights[i] == 0) continue;
			cumulativeWeight += weights[i];
			if (random < cumulativeWeight)
			{
				attackCounts[i]++;
				return (state)i;
			}
		}

		for (int i = 1; i < stateCount; i++)
		{
			if (i != (int)lastAttack && i != (int)state.die && System.Array.IndexOf(exclude, (state)i) == -1)
			{
				attackCounts[i]++;
				return (state)i;
			}
		}

		return state.idle;
	}

	public enum state { idle, spin, attack, die }
}
