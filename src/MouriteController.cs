/*
 * A ground boss that hops sideways a set number of times and then launches one move chosen by
 * weighted chance; StateTransitions starts each of these as a coroutine. currentState drives
 * Animations and also gates new work: a coroutine starts only while the state is idle and no
 * strafe loop is running. Each sequence keeps the state non-idle until it finishes. FixedUpdate
 * refreshes the ground flag, which the coroutines read to detect landing. On death the coroutines
 * stop, the boss shakes and throws out explosions, and OnDestroy leaves a dead prefab behind.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MouriteController : BossController
{
	[Header("References")]
	public GameObject mouriteDead;
	public Rigidbody2D rb;
	public Animator anim;
	public AfterImageController afterImage;
	

	[Header("Sound References")]
	public SoundEffects strafe;
	public SoundEffects land;
	public SoundEffects spit;
	public SoundEffects ready;
	public SoundEffects spin;
	public SoundEffects jaw;
	public SoundEffects explosion;
	public SoundEffects death;


	[Header("Particle References")]
	public ParticleSystem dust;
	public GameObject star;

	[Header("States")]
	public state currentState;
	state lastAttack;

	[Header("Movement")]
	public float strafeSpeed;
	public float jumpForce;
	int strafeCounter;
	/// <summary>
	/// attackReady turns on after a full strafe loop and off after any move, and it decides between
	/// another loop of hops and a move. isStrafing stops StateTransitions from starting a second
	/// StrafeLoop while one is running.
	/// </summary>
	bool attackReady;
	bool isStrafing;
	int strafeDir = 1;
	int lastStrafeDir;

    [Header("Land")]
	public float landDuration;

    [Header("Spit")]
	public GameObject spitBall;

	[Header("Sword")]
	public float swordJumpForce;
	public float swordHangTime;
	public float swordHangMoveSpeed;
	public float swordFallSpeed;
	public float swordTrackStrength;
	string swordAnimName;

    [Header("Lunge")]
	public float lungeSpeed;
	public float lungeUpForce;
	public float lungeDuration;

	[Header("Ground Check")]
	public float castDistance;
	public LayerMask groundMask;
	bool groundCheck;

	public float wallCastDistance;
	public LayerMask wallMask;

	[Header("Detect")]
	public float desiredDistance;
	public float distanceTolerance;
	int dirToPlayer;

	[Header("Death")]
	public GameObject explosionPar;
	float explosionTimer;

	int[] attackCounts = new int[System.Enum.GetValues(typeof(state)).Length];
	/// <summary>
	/// Number of hops in each loop before a move is picked.
	/// </summary>
	public int maxStrafesBeforeAttack = 4;


	protected override void Start()
	{
		base.Start();
		Init();
	}

	protected override void Update()
	{
		base.Update();
		GetInput();
		Animations();
		StateTransitions();
		Flip();
		Die();
	}

	void FixedUpdate()
	{
		GroundCheck();
	}

	void Init()
	{
		strafeCounter = 0;
		attackReady = false;
		isStrafing = false;
	}

	void GetInput()
	{
		if (player != null)
		{
			dirToPlayer = player.transform.position.x > transform.position.x ? 1 : -1;
		}
	}

    void GroundCheck()
    {
        groundCheck = Physics2D.Raycast(collider.bounds.center, Vector2.down, castDistance, groundMask);
    }

    bool WallCheck(int dir)
    {
        return Physics2D.Raycast(collider.bounds.center, Vector2.right * dir, wallCastDistance, wallMask);
    }

    bool EdgeCheck(int dir)
    {
        // The ray starts just beyond the collider's leading side. No hit means there is no floor
        // ahead within castDistance.
        Vector2 edgeOrigin = (Vector2)collider.bounds.center + (Vector2.right * dir * (collider.bounds.extents.x + 0.1f));
        return Physics2D.Raycast(edgeOrigin, Vector2.down, castDistance, groundMask);
    }

    void StateTransitions()
	{
		if (!deathCheck)
		{
			
			// Spit, sword and lunge each set their state before their first yield, and StrafeLoop
			// sets isStrafing at once. So this block starts at most one coroutine per idle spell.
			if (currentState == state.idle && player != null && !isStrafing)
			{
				if (attackReady)
				{
					// A pick of strafe means no move: the counter resets and a fresh loop of hops
					// runs.
					state next = PickAttack(state.idle, state.land, state.die);

					if (next == state.spit)
					{
						StartCoroutine(SpitSequence());
					}
					else if (next == state.sword)
					{
						StartCoroutine(SwordSequence());
					}
					else if (next == state.lunge)
					{
						StartCoroutine(LungeSequence());
					}
					else
					{
						attackReady = false;
						strafeCounter = 0;
						StartCoroutine(StrafeLoop());
					}
				}
				else
				{
					StartCoroutine(StrafeLoop());
				}
			}

			if(currentState == state.sword || currentState == state.lunge)
			{
				afterImage.CreateAfterImages();
			}
		}
		else if (deathCheck && currentState != state.die)
		{
			// StopAllCoroutines ends any hop or move in progress, so none of them can later
			// overwrite the die state or the rigidbody velocity.
			currentState = state.die;
			death.PlaySound(0.1f, false);
			if (SteamController.Instance.IsAchievementLocked("defeatPirates"))
			{
				SteamController.Instance.UnlockAchievement("defeatPirates");
			}
			StopAllCoroutines();
		}
	}

	/// <summary>
	/// The direction alternates left and right by default, but outside the distance band the boss
	/// hops toward or away from the player instead. With desiredDistance 8 and tolerance 2, a gap
	/// under 6 sends it away and a gap over 10 sends it closer. A wall ahead or a missing floor
	/// ahead reverses the direction, and the reversed value is stored so the alternation continues
	/// from there.
	/// </summary>
	int GetStrafeDirection()
	{
		int dir = strafeDir;
		strafeDir *= -1;

		if (player != null)
		{
			float distanceToPlayer = Mathf.Abs(player.transform.position.x - transform.position.x);
			if (distanceToPlayer < desiredDistance - distanceTolerance)
			{
				dir = -dirToPlayer;
			}
			else if (distanceToPlayer > desiredDistance + distanceTolerance)
			{
				dir = dirToPlayer;
			}
		}

		if (WallCheck(dir) || !EdgeCheck(dir))
		{
			dir *= -1;
			strafeDir = dir;
		}

		return dir;
	}

	IEnumerator StrafeLoop()
	{
		isStrafing = true;

		while (strafeCounter < this.maxStrafesBeforeAttack)
		{
			yield return StartCoroutine(DoSingleStrafe());
			strafeCounter++;
			yield return new WaitForSeconds(0.1f);
		}

		currentState = state.idle;
		attackReady = true;
		isStrafing = false;
	}

	IEnumerator DoSingleStrafe()
	{
		int dir = GetStrafeDirection();
		lastStrafeDir = dir;

		currentState = state.strafe;

		float xSpeed = dir * strafeSpeed;

		// If the chosen side still has no floor, the hop goes straight up.
		if (!EdgeCheck(dir))
		{
			xSpeed = 0f;
		}

		rb.linearVelocity = new Vector2(xSpeed, jumpForce);
		strafe.PlaySound(0.2f, true);

		if (dust != null)
		{
			dust.Stop();
			dust.Play();
		}
		
		// With a positive jumpForce, requiring a velocity that isn't rising keeps the wait from
		// ending at takeoff, when the ground ray may still hit. groundCheck only refreshes in
		// FixedUpdate.
		yield return new WaitUntil(() => groundCheck && rb.linearVelocity.y <= 0.01f);

		currentState = state.land;
		if (dust != null)
		{
			dust.Stop();
			dust.Play();
		}
		
		land.PlaySound(0.3f, true);
		rb.linearVelocity = Vector2.zero;

		yield return new WaitForSeconds(landDuration);
	}

	IEnumerator SpitSequence()
	{
		currentState = state.spit;
		rb.linearVelocity = Vector2.zero;

		Instantiate(spitBall, this.transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
		spit.PlaySound(0.2f, false);
		yield return new WaitForSeconds(0.5f);

		currentState = state.idle;
		attackReady = false;
		strafeCounter = 0;
	}

	IEnumerator SwordSequence()
	{
		currentState = state.sword;
		rb.linearVelocity = Vector2.zero;
		// The gravity value is saved so it can be put back after the hang, which switches gravity
		// off.
		float origGravity = rb.gravityScale;

		swordAnimName = "Base Layer.mouriteJump";
		rb.linearVelocity = new Vector2(0f, swordJumpForce);
		strafe.PlaySound(0.2f, false);

		yield return new WaitForSeconds(0.5f);

		swordAnimName = "Base Layer.mouriteHang";
		Instantiate(star, this.transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
		ready.PlaySound(0.15f, false);

		rb.gravityScale = 0f;
		float hangDir = dirToPlayer;
		// The boss drifts toward the side the player was on at this moment, with a slight upward
		// speed of 0.5 to hold its height.
		rb.linearVelocity = new Vector2(hangDir * swordHangMoveSpeed, 0.5f);

		yield return new WaitForSeconds(swordHangTime);

		impulse.GenerateImpulse(1f);
		spin.PlaySound(0.3f, false);
		swordAnimName = "Base Layer.mouriteSpin";
		rb.gravityScale = origGravity;
		float initialFallDir = dirToPlayer;
		// The dive begins toward the player at half of swordFallSpeed sideways. The loop then
		// moves the x velocity, each physics step, by
		// swordFallSpeed*fixedDeltaTime*swordTrackStrength toward full speed in the player's
		// direction (20*0.02*2 = 0.8 per step).
		rb.linearVelocity = new Vector2(initialFallDir * swordFallSpeed * 0.5f, -swordFallSpeed);

		while (!groundCheck || rb.linearVelocity.y > 0.01f)
		{
			if (player != null)
			{
				float trackDir = player.transform.position.x - this.transform.position.x;
				float tracked = Mathf.MoveTowards(
					rb.linearVelocity.x,
					Mathf.Sign(trackDir) * swordFallSpeed,
					swordFallSpeed * Time.fixedDeltaTime * swordTrackStrength
				);
				rb.linearVelocity = new Vector2(tracked, rb.linearVelocity.y);
			}
			yield return new WaitForFixedUpdate();
		}

		currentState = state.land;
		rb.linearVelocity = Vector2.zero;
		if (dust != null)
		{
			dust.Stop();
			dust.Play();
		}
		land.PlaySound(0.3f, true);

		yield return new WaitForSeconds(landDuration);

		currentState = state.idle;
		attackReady = false;
		strafeCounter = 0;
	}

	IEnumerator LungeSequence()
	{
		currentState = state.lunge;
		rb.linearVelocity = Vector2.zero;
		float origGravity = rb.gravityScale;

		yield return new WaitForSeconds(0.2f);

		// The horizontal direction is fixed at launch. Nothing steers the boss during the lunge.
		rb.linearVelocity = new Vector2(dirToPlayer * lungeSpeed, lungeUpForce);
		jaw.PlaySound(0.05f, false);
		yield return new WaitForSeconds(lungeDuration);

		rb.gravityScale = origGravity;

		yield return new WaitUntil(() => groundCheck && rb.linearVelocity.y <= 0.01f);

		currentState = state.land;
		rb.linearVelocity = Vector2.zero;
		if (dust != null)
		{
			dust.Stop();
			dust.Play();
		}
		land.PlaySound(0.3f, true);
		yield return new WaitForSeconds(landDuration);

		currentState = state.idle;
		attackReady = false;
		strafeCounter = 0;
	}

	/// <summary>
	/// A state's weight is 10 minus 4 per earlier pick, never below 1, and idle, land, die and
	/// lastAttack are left out. This method records lastAttack itself, so no state is picked twice
	/// in a row. With counts of spit 1, sword 0 and lunge 2 and strafe last, the weights are 6, 10
	/// and 2. A roll of 12 is past spit's cumulative 6, under sword's 16, so sword is picked.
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

		float random = Random.Range(0f, totalWeight);
		float cumulativeWeight = 0f;

		for (int i = 1; i < stateCount; i++)
		{
			if (weights[i] == 0) continue;
			cumulativeWeight += weights[i];
			if (random < cumulativeWeight)
			{
				attackCounts[i]++;
				lastAttack = (state)i;
				return (state)i;
			}
		}

		for (int i = 1; i < stateCount; i++)
		{
			if (i != (int)state.die && i != (int)lastAttack && System.Array.IndexOf(exclude, (state)i) == -1)
			{
				attackCounts[i]++;
				lastAttack = (state)i;
				return (state)i;
			}
		}

		return state.idle;
	}

	void Flip()
	{
		if (currentState == state.die)
		{
			return;
		}
		if (player != null)
		{
			// flipX is set when the player is to the left or at the same x, because dirToPlayer is
			// -1 in both cases.
			sprite.flipX = -dirToPlayer == 1;
		}
	}

	void Die()
	{
		if (currentState == state.die)
		{
			// Every 0.2 s one explosion spawns at a random offset (up to ±5 in x and ±0.5 in y),
			// scaled between 0.5 and 2, together with rumble, impulse and sound.
			Destroy(gameObject, 2.5f);

			explosionTimer += Time.deltaTime;
			if (explosionTimer > 0.2f)
			{
				Vector3 explPos = new Vector3(transform.position.x + Random.Range(-5f, 5f), transform.position.y + Random.Range(-0.5f, 0.5f));
				GameObject tempObjects = GameObject.Find("TemporaryObjects");
				FindFirstObjectByType<GameController>().Rumble(0.03f, 0.06f, 0.05f);
				GameObject parInstance = Instantiate(explosionPar, explPos, Quaternion.AngleAxis(Random.rotation.z * 360f, Vector3.forward), tempObjects.transform);
				float randomScale = Random.Range(0.5f, 2f);
				parInstance.transform.localScale = new Vector3(randomScale, randomScale, 1f);
				impulse.GenerateImpulse(0.5f);
				explosion.PlaySound(0.2f, true);
				explosionTimer = 0f;
			}

			Vector3 jitter = Random.insideUnitSphere * 0.2f;
			// The jitter is applied per frame and isn't scaled by deltaTime. It is skipped at a
			// time scale of zero so the boss holds still while the game clock is stopped.
			if (Time.timeScale != 0)
			{
				transform.position += jitter;
			}
		}
	}

	void Animations()
	{
		switch (currentState)
		{
			case state.idle: anim.Play("Base Layer.mouriteIdle"); break;
			case state.strafe:
				// The forward clip plays when the hop heads toward the player, and the back clip
				// when it heads away.
				if (lastStrafeDir == dirToPlayer)
				{
					anim.Play("Base Layer.mouriteStrafeForward");
				}
				else
				{
					anim.Play("Base Layer.mouriteStrafeBack");
				}
				break;
			case state.land: anim.Play("Base Layer.mouriteLand"); break;
			case state.spit: anim.Play("Base Layer.mouriteSpit"); break;
			case state.sword: anim.Play(swordAnimName); break;
			case state.lunge: anim.Play("Base Layer.mouriteLunge"); break;
			case state.die: anim.Play("Base Layer.mouriteDie"); break;
		}
	}

	void OnDestroy()
	{
		// The dead prefab is spawned when this object is destroyed in a loaded scene, not on scene unload.
		if (!gameObject.scene.isLoaded) return;
		Instantiate(mouriteDead, this.transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
	}

	/// <summary>
	/// Draws editor gizmos: the green ground ray, the blue wall rays on both sides and a yellow
	/// sphere of radius desiredDistance.
	/// </summary>
	void OnDrawGizmos()
    {
        if (collider == null) return;

        Gizmos.color = Color.green;
        Gizmos.DrawRay(collider.bounds.center, Vector2.down * castDistance);

        Gizmos.color = Color.blue;
        Gizmos.DrawRay(collider.bounds.center, Vector2.right * wallCastDistance);
        Gizmos.DrawRay(collider.bounds.center, Vector2.left * wallCastDistance);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(collider.bounds.center, desiredDistance);
    }

    public enum state { idle, strafe, land, spit, sword, lunge, die }
}
