using System.Collections.Generic;
using UnityEngine;
using Unity.Cinemachine;

/// <summary>
/// Scissors that bounce between on-screen enemies, hitting each one once, steering smoothly, and
/// leaving a debris object when destroyed.
/// </summary>
public class ScissorsController : MonoBehaviour
{
    [Header("References")]
    public GameObject scissorDead;
    public CinemachineImpulseSource impulse;

    /// <summary>
    /// Transforms already cut by these scissors; cleared when nothing unhit remains visible, so old
    /// targets can be hit again.
    /// </summary>
    private HashSet<Transform> hitTargets = new HashSet<Transform>();
    private Transform target;
    private Camera mainCamera;

    [Header("Sound References")]
    public SoundEffects cut;

    [Header("Particle References")]
    public ParticleSystem paper;

    [Header("Scissors")]
    public float scissorSpeed;
    public float scissorDamage;
    public float steerStrength;

    private float offScreenTimer; // para destruir si se va
    private Vector2 randomDir;    // dirección random cuando no hay target
    private float randomDirTimer; // tiempo restante para recalcular dirección
    private float lastHitTime;    // cooldown entre impactos

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Always kept at scissorSpeed magnitude; only its direction is steered.
    /// </summary>
    private Vector2 velocity; // velocidad actual (para steering)

    void Init()
    {
        mainCamera = Camera.main;
        impulse.GenerateImpulse(0.5f);

        // arrancar en dirección random
        velocity = Random.insideUnitCircle.normalized * scissorSpeed;

        FindTarget();
        // Short lifetime cap; destroying the scissors also spawns scissorDead through OnDestroy.
        Destroy(gameObject, 2.5f); // seguridad por lifetime
    }

    void Update()
    {
        MoveAndFind();
        CheckOffScreen();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        HandleCollision(collision);
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        // The Stay callback lets a target that was skipped because of the cooldown be hit later
        // while it stays overlapping.
        HandleCollision(collision);
    }

    private void HandleCollision(Collider2D collision)
    {
        int layer = collision.gameObject.layer;
        if (layer == LayerMask.NameToLayer("Enemy"))
        {
            EnemyController enemy = collision.GetComponent<EnemyController>();
            if (enemy != null)
            {
                HandleHit(enemy);
                return;
            }
        }
        else if (layer == LayerMask.NameToLayer("Boss"))
        {
            TrashBossSegmentController boss = collision.GetComponent<TrashBossSegmentController>();
            if (boss != null)
            {
                HandleHit(boss);
                return;
            }
            // Intentar manejar el BossController nuevo si no es segmento del jefe viejo
            var newBoss = collision.GetComponent<BossController>();
            if (newBoss != null)
            {
                HandleHit(newBoss);
                return;
            }
        }
    }

    private void HandleHit(MonoBehaviour t)
    {
        // no golpear el mismo dos veces
        if (hitTargets.Contains(t.transform)) return;

        // cooldown de rate 0.2s
        if (Time.time - lastHitTime < 0.2f) return;

        hitTargets.Add(t.transform);
        lastHitTime = Time.time;


        // Golpear: manejar los distintos tipos de target
        if (t is EnemyController enemy)
        {
            enemy.TakeDamage(scissorDamage);
        }
        else if (t is TrashBossSegmentController seg)
        {
            seg.TakeDamage(scissorDamage);
        }
        else if (t is BossController bc)
        {
            // Usar BossController (nuevo sistema). TakeDamage maneja activación si está inactivo.
            bc.TakeDamage(scissorDamage);
        }

        // efectos
        cut.PlaySound(0.1f, true);
        if (paper != null)
        {
            paper.Stop();
            paper.Play();
        }

        // Throws if no GameController exists; hit stop is skipped while one is already pending.
        var gc = FindFirstObjectByType<GameController>();
        if (!gc.hitStopWaitCheck)
        {
            gc.HitStop(0.025f);
        }

        gc.Rumble(0.1f, 0.2f, 0.1f);

        impulse.GenerateImpulse(1);

        // siempre buscar nuevo target después del golpe
        FindTarget();
    }

    private void MoveAndFind()
    {
        // Si no hay target, revalidar o elegir de inmediato.
        if (target == null || IsTargetDead(target) || !target.gameObject.activeSelf)
        {
            FindTarget();
        }
        Vector2 desiredVelocity;

        if (target != null)
        {
            // ir hacia target
            desiredVelocity = ((Vector2)(target.position - transform.position)).normalized;
        }
        else
        {
            // mientras no haya target → al azar
            randomDirTimer -= Time.deltaTime;
            if (randomDirTimer <= 0f)
            {
                randomDir = Random.insideUnitCircle.normalized;
                // Retargeting is only attempted on these 0.2 to 0.4 s ticks, not every frame,
                // while no target exists.
                randomDirTimer = Random.Range(0.2f, 0.4f); // la tijera “cambia de loca” rápido
                // re-evaluar target: si apareció algo nuevo en pantalla, ir hacia él
                FindTarget();
            }
            desiredVelocity = randomDir;
        }

        // interpolar suavemente la dirección (steering)
        velocity = Vector2.Lerp(velocity.normalized, desiredVelocity, steerStrength * Time.deltaTime)
                   .normalized * scissorSpeed;

        // mover directo
        transform.position += (Vector3)(velocity * Time.deltaTime);
        // girar sprite
        transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg);
    }


    private void CheckOffScreen()
    {
        if (mainCamera == null) return;

        Vector3 pos = mainCamera.WorldToViewportPoint(transform.position);
        // The 0.2 viewport margin plus the 0.5 s grace lets the scissors swing briefly past the
        // edge and come back.
        bool off = pos.z < 0 || pos.x < -0.2f || pos.x > 1.2f || pos.y < -0.2f || pos.y > 1.2f;

        if (off)
        {
            offScreenTimer += Time.deltaTime;
            if (offScreenTimer >= 0.5f)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            offScreenTimer = 0f;
        }
    }



    // Prioriza enemigos / jefes que estén en la cámara.
    // Busca el más cercano visible aún no golpeado; si no hay, olvida los ya golpeados y vuelve a buscar entre los visibles.
    private void FindTarget()
    {
        EnemyController[] enemies = FindObjectsByType<EnemyController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        TrashBossSegmentController[] segments = FindObjectsByType<TrashBossSegmentController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        BossController[] bosses = FindObjectsByType<BossController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        target = BestOnScreen(enemies, segments, bosses);
        if (target != null) return;

        // limpiar hitTargets si nada visible (permite re-target de enemigos previamente impactados)
        hitTargets.Clear();

        target = BestOnScreen(enemies, segments, bosses);
    }

    // Devuelve el Transform más cercano a la tijera que esté visible en cámara.
    private Transform BestOnScreen(EnemyController[] enemies, TrashBossSegmentController[] segments, BossController[] bosses)
    {
        float best = float.PositiveInfinity;
        Transform bestT = null;

        foreach (var e in enemies)
        {
            if (e.deathCheck) continue;
            if (hitTargets.Contains(e.transform)) continue;
            if (!IsOnScreen(e.transform.position)) continue;
            float d = (e.transform.position - transform.position).sqrMagnitude;
            if (d < best)
            {
                best = d;
                bestT = e.transform;
            }
        }

        foreach (var s in segments)
        {
            if (s.deathCheck) continue;
            if (hitTargets.Contains(s.transform)) continue;
            if (!IsOnScreen(s.transform.position)) continue;
            float d = (s.transform.position - transform.position).sqrMagnitude;
            if (d < best)
            {
                best = d;
                bestT = s.transform;
            }
        }

        foreach (var b in bosses)
        {
            if (b.deathCheck) continue;
            if (hitTargets.Contains(b.transform)) continue;
            if (!IsOnScreen(b.transform.position)) continue;
            float d = (b.transform.position - transform.position).sqrMagnitude;
            if (d < best)
            {
                best = d;
                bestT = b.transform;
            }
        }

        return bestT;
    }

    // Comprueba si una posición está dentro del viewport
    private bool IsOnScreen(Vector3 pos)
    {
        if (mainCamera == null) return true; // si no hay cámara, no filtramos
        Vector3 vp = mainCamera.WorldToViewportPoint(pos);
        // No margin: targets on the screen edge or just outside it are ignored.
        return vp.z >= 0 && vp.x > 0 && vp.x < 1 && vp.y > 0 && vp.y < 1;
    }

    // Helper: ¿objetivo ya fue eliminado (destruido o marcado como muerto)?
    private bool IsTargetDead(Transform t)
    {
        if (t == null) return true;
        if (t.TryGetComponent<EnemyController>(out var e)) return e.deathCheck;
        if (t.TryGetComponent<TrashBossSegmentController>(out var s)) return s.deathCheck;
        if (t.TryGetComponent<BossController>(out var b)) return b.deathCheck;
        return true;
    }

    void OnDestroy()
    {
        if (!gameObject.scene.isLoaded) return;
        // Runs on every destroy, including the lifetime cap and off-screen removal, but not when
        // the scene unloads.
        if (scissorDead != null)
        {
            impulse.GenerateImpulse(1);
            Instantiate(scissorDead, transform.position, Quaternion.identity, GameObject.Find("TemporaryObjects").transform);
        }
    }
}
