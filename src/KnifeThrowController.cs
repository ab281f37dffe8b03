using System.Collections;
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.Rendering;

/// <summary>
/// Thrown knife that homes on the nearest living enemy, boss segment or boss, sticks to it after
/// one hit with a damped spring wobble, then fades out. It always self-destructs after 6 seconds
/// regardless of state.
/// </summary>
public class KnifeThrowController : MonoBehaviour
{
    [Header("References")]
    public SpriteRenderer sprite;
    public Sprite newPivot;
    public Rigidbody2D rb;
    public CinemachineImpulseSource impulse;
    public AfterImageController afterimage;
    public GameObject blood;

    /// <summary>
    /// Holds a Transform rather than a component so one field covers EnemyController,
    /// TrashBossSegmentController and BossController targets.
    /// </summary>
    private Transform targetEnemy; // capturamos el Transform del enemigo o jefe
    private Transform player;
    private Camera mainCamera;

    [Header("Sound References")]
    public SoundEffects swing;
    public SoundEffects hit;
    public SoundEffects taunt;

    [Header("Properties")]
    public float knifeDamage;
    public float knifeSpeed;
    public float rotationSpeed;
    private float fadeOutTime;

    [Header("Checks")]
    private bool hasHitCheck = false;
    private float hitTime;
    private bool isMovingRandomly = false;
    private float initialRotation;
    private float currentSpeed;
    private float zRotation;
    private float xRotSpeed; // velocidad de rotación en X (efecto de "swing" de un lado a otro)
    private float yRotSpeed; // velocidad de rotación en Y (efecto de "swing" arriba-abajo)
    private float zRotSpeed; // velocidad de rotación en Z (rotación continua del cuchillo en su eje)
    /// <summary>
    /// Units per second squared; with knifeSpeed 20 the knife reaches full speed after 0.4 s.
    /// </summary>
    private float acceleration = 50f;

    // Spring effect y fade-out
    [Header("Spring Effect")]
    public float springFrequency = 15f; // ajustar en inspector: frecuencia del rebote
    public float springDamping = 8f;    // amortiguación del rebote
    public float maxSpringAngle = 35f;  // ángulo máximo del rebote en grados
    [Header("Fade Out")]
    public float fadeDuration = 0.45f;  // tiempo para desvanecerse antes de destruir

    private bool isFading = false;
    private Color originalColor;


    void Start()
    {
        Init();
    }

    // Método para inicializar variables y configurar el cuchillo
    private void Init()
    {
        mainCamera = Camera.main;
        FindTarget();
        xRotSpeed = Random.Range(200f, 600f);
        yRotSpeed = Random.Range(200f, 600f);
        zRotSpeed = rotationSpeed * 10;
        if (gameObject.activeSelf)
        {
            taunt.PlaySound(0.3f, true);
        }
        // Hard lifetime cap, so a knife that never hits or never leaves the screen is still
        // removed.
        Destroy(gameObject, 6);

        // Guardar color original del sprite (si existe)
        if (sprite != null)
        {
            originalColor = sprite.color;
        }
    }

    void FixedUpdate()
    {
        // Before the hit the knife flies under physics in FixedUpdate; after the hit Update pins
        // it to the target instead.
        if (!hasHitCheck)
        {
            if (targetEnemy != null)
            {
                // Si el objetivo ya murió (por otro ataque), buscamos otro
                if (IsTargetDead(targetEnemy))
                {
                    FindTarget(); // encontrará otro o hará movimiento aleatorio
                    if (targetEnemy == null)
                    {
                        // no hay otro objetivo → iniciar fade + destroy
                        StartFadeAndDestroy();
                        // Return skips rotation and the off-screen check so the fading knife stays
                        // frozen in place.
                        return;
                    }
                }
                FollowTarget();
            }
            else if (isMovingRandomly)
            {
                // Random flight starts at 0.1 speed from SetRandomDirection and ramps to
                // knifeSpeed; normalizing keeps the random heading.
                currentSpeed = Mathf.Min(currentSpeed + acceleration * Time.fixedDeltaTime, knifeSpeed);
                rb.linearVelocity = rb.linearVelocity.normalized * currentSpeed;
                afterimage.CreateAfterImages();
            }

            ApplyFancyRotation();
            CheckIfOffScreen();
        }
    }

    void Update()
    {
        // hasHitCheck is set only in DoHitEffects, so this branch runs only while the knife is
        // stuck to a target.
        if (hasHitCheck)
        {
            // Si el objetivo ya fue eliminado o está inactivo → fade y destroy
            if (targetEnemy == null || IsTargetDead(targetEnemy) || !targetEnemy.gameObject.activeSelf)
            {
                StartFadeAndDestroy();
                return;
            }

            HitTarget();
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        int layer = collision.gameObject.layer;
        if (layer == LayerMask.NameToLayer("Enemy"))
        {
            EnemyController enemy = collision.GetComponent<EnemyController>();
            // hasHitCheck blocks a second hit, so a knife deals damage once even if it passes
            // through several colliders.
            if (!hasHitCheck && enemy != null)
            {
                HandleEnemyHit(enemy);
            }
        }
        else if (layer == LayerMask.NameToLayer("Boss"))
        {
            // aceptamos tanto jefe antiguo (TrashBossSegmentController) como nuevo BossController
            var segment = collision.GetComponent<TrashBossSegmentController>();
            if (!hasHitCheck && segment != null)
            {
                HandleSegmentHit(segment);
            }
            // Not an else branch: an object carrying both components would take damage from each
            // handler in the same trigger.
            var boss = collision.GetComponent<BossController>();
            if (!hasHitCheck && boss != null)
            {
                HandleBossHit(boss);
            }
        }
    }

    // Buscar objetivo: prioriza enemigos/insectos que estén en la cámara (evita jefe a lo lejos)
    private void FindTarget()
    {
        // Limpia marca anterior
        if (targetEnemy != null)
        {
            // Releases the kill mark on the previous target before a new one is chosen.
            ClearKnifeThrowFlag(targetEnemy);
        }

        // Throws if no PlayerController exists in the scene; distances are measured from the
        // player, not the knife.
        player = FindAnyObjectByType<PlayerController>().transform;
        Vector3 playerPos = player.position;

        // Buscamos candidatos vivos
        EnemyController[] enemies = FindObjectsByType<EnemyController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        TrashBossSegmentController[] segments = FindObjectsByType<TrashBossSegmentController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        BossController[] bosses = FindObjectsByType<BossController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        // Squared distances are compared to avoid square roots; the order is the same.
        float bestSqr = float.PositiveInfinity;
        Transform best = null;

        // 1) Buscar los más cercanos que estén dentro de la cámara
        foreach (var e in enemies)
        {
            if (e.deathCheck) continue;
            // Pad 0 means strictly inside the viewport, unlike the 0.5 default used for the
            // knife's own off-screen check.
            if (!IsOnScreen(e.transform.position, 0f)) continue;
            float sqr = (e.transform.position - playerPos).sqrMagnitude;
            if (sqr < bestSqr)
            {
                bestSqr = sqr;
                best = e.transform;
            }
        }
        foreach (var seg in segments)
        {
            if (seg.deathCheck) continue;
            if (!IsOnScreen(seg.transform.position, 0f)) continue;
            float sqr = (seg.transform.position - playerPos).sqrMagnitude;
            if (sqr < bestSqr)
            {
                bestSqr = sqr;
                best = seg.transform;
            }
        }
        foreach (var b in bosses)
        {
            if (b.deathCheck) continue;
            if (!IsOnScreen(b.transform.position, 0f)) continue;
            float sqr = (b.transform.position - playerPos).sqrMagnitude;
            if (sqr < bestSqr)
            {
                bestSqr = sqr;
                best = b.transform;
            }
        }

        // 2) Si no hay on-screen, elige el más cercano general
        if (best == null)
        {
            // Fallback search ignores visibility but still skips dead targets; if everything is
            // dead, best stays null.
            bestSqr = float.PositiveInfinity;
            foreach (var e in enemies)
            {
                if (e.deathCheck) continue;
                float sqr = (e.transform.position - playerPos).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = e.transform; }
            }
            foreach (var seg in segments)
            {
                if (seg.deathCheck) continue;
                float sqr = (seg.transform.position - playerPos).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = seg.transform; }
            }
            foreach (var b in bosses)
            {
                if (b.deathCheck) continue;
                float sqr = (b.transform.position - playerPos).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = b.transform; }
            }
        }

        targetEnemy = best; // Transform o null

        if (targetEnemy == null)
        {
            SetRandomDirection();
        }
        else
        {
            isMovingRandomly = false;

            // marcar sólo si es candidato válido y su salud es suficiente
            if (targetEnemy.TryGetComponent<EnemyController>(out var enemy) && enemy.healthPoints <= knifeDamage)
            {
                enemy.knifeThrowDeathCheck = true;
            }
            else if (targetEnemy.TryGetComponent<TrashBossSegmentController>(out var boss) && boss.healthPoints <= knifeDamage)
            {
                boss.knifeThrowDeathCheck = true;
            }
        }
    }

    // Movimiento aleatorio si no hay enemigo
    private void SetRandomDirection()
    {
        isMovingRandomly = true;
        // Tiny initial speed only supplies a direction; FixedUpdate reads it back through
        // normalized and accelerates from zero.
        Vector2 randomDirection = Random.insideUnitCircle.normalized * 0.1f;
        rb.linearVelocity = randomDirection;
        currentSpeed = 0f;
    }

    // Comprobar si la posición está dentro del viewport (con margen pad)
    private bool IsOnScreen(Vector3 pos, float pad = 0.5f)
    {
        if (mainCamera == null) return true;
        Vector3 vp = mainCamera.WorldToViewportPoint(pos);
        // A negative z means the point is behind the camera, so it never counts as visible.
        if (vp.z < 0f) return false;
        return vp.x > -pad && vp.x < 1f + pad && vp.y > -pad && vp.y < 1f + pad;
    }

    // Seguir objetivo: aceleración y comprobar si objetivo murió
    private void FollowTarget()
    {
        // Si el objetivo ya murió mientras se movía hacia él → buscar otro
        if (IsTargetDead(targetEnemy))
        {
            FindTarget();
            if (targetEnemy == null)
            {
                StartFadeAndDestroy();
                return;
            }
        }

        // aceleración
        currentSpeed = Mathf.Min(currentSpeed + acceleration * Time.fixedDeltaTime, knifeSpeed);
        // Moves the transform directly rather than through the rigidbody, even though this runs in
        // FixedUpdate.
        transform.position = Vector2.MoveTowards(transform.position, targetEnemy.position, Time.deltaTime * currentSpeed);

        CheckTargetValidity();
        afterimage.CreateAfterImages();
        // Counts down the afterimage spawn interval by the frame time on every follow step.
        afterimage.timeBetweenAfterImage -= Time.deltaTime;

        // Efecto de pitch en sonido de swing
        int index = Random.Range(0, 2);
        // Random walk of the swing pitch in 0.1 steps, clamped to 0.9..1.1.
        if (index == 0) swing.sound.pitch += 0.1f;
        else if (index == 1) swing.sound.pitch -= 0.1f;
        swing.sound.pitch = Mathf.Clamp(swing.sound.pitch, 0.9f, 1.1f);
    }

    // Verifica si el objetivo ha muerto; si es así, busca otro
    private void CheckTargetValidity()
    {
        // Starts as true, so a target with none of the three components is treated as dead and a
        // new one is searched for.
        bool isDead = true;
        var enemy = targetEnemy.GetComponent<EnemyController>();
        if (enemy != null) { isDead = enemy.deathCheck; }
        else
        {
            var segment = targetEnemy.GetComponent<TrashBossSegmentController>();
            if (segment != null) { isDead = segment.deathCheck; }
            else
            {
                var boss = targetEnemy.GetComponent<BossController>();
                if (boss != null) { isDead = boss.deathCheck; }
            }
        }

        if (isDead) { FindTarget(); }
    }

    // Simular el efecto de rebote y desvanecimiento (spring + fade) al golpear
    private void HitTarget()
    {
        // seguimos al objetivo mientras exista y esté activo
        if (targetEnemy != null && targetEnemy.gameObject.activeSelf && !IsTargetDead(targetEnemy))
        {
            // movimiento "seco" hacia el objetivo mientras realiza spring effect
            float elapsedTime = Time.time - hitTime;
            // Spring offset decays around the rotation captured at impact, so the knife settles
            // back to the angle it hit at.
            float zRot = initialRotation + maxSpringAngle * Mathf.Sin(elapsedTime * springFrequency) * Mathf.Exp(-elapsedTime * springDamping);

            // fijamos posición al centro del enemigo (impactado) y aplicamos la rotación del rebote en Z
            transform.SetPositionAndRotation(targetEnemy.position, Quaternion.Euler(0, 0, zRot));
        }
        else
        {
            // objetivo desapareció → iniciar desvanecimiento y destructor
            StartFadeAndDestroy();
            return;
        }

        swing.sound.enabled = false;

        // Controlar transparencia
        fadeOutTime += 2 * Time.deltaTime;
        if (fadeOutTime > 5)
        {
            // Lerping from the current color by 3*dt each frame approaches zero alpha
            // exponentially and never quite reaches it.
            sprite.color = Color.Lerp(sprite.color, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f), 3 * Time.deltaTime);
        }
    }

    // Destruir si sale de la pantalla: también liberar la marca del objetivo.
    private void CheckIfOffScreen()
    {
        if (!IsOnScreen(transform.position))
        {
            // Destroy is deferred to the end of the frame, so the flag clearing below still runs.
            Destroy(gameObject);
            if (targetEnemy != null)
            {
                // limpiar flag en el objetivo para que pueda ser atacado por otros
                if (targetEnemy.TryGetComponent<EnemyController>(out var e))
                {
                    e.knifeThrowDeathCheck = false;
                }
                else if (targetEnemy.TryGetComponent<TrashBossSegmentController>(out var seg))
                {
                    seg.knifeThrowDeathCheck = false;
                }
            }
        }
    }

    private void HandleEnemyHit(EnemyController enemy)
    {
        targetEnemy = enemy.transform;
        enemy.TakeDamage(knifeDamage);
        DoHitEffects();
    }

    private void HandleSegmentHit(TrashBossSegmentController bossSegment)
    {
        targetEnemy = bossSegment.transform;
        bossSegment.TakeDamage(knifeDamage);
        DoHitEffects();
    }

    // Manejar impacto contra BossController
    private void HandleBossHit(BossController boss)
    {
        targetEnemy = boss.transform;
        boss.TakeDamage(knifeDamage);
        DoHitEffects();
    }

    // Efectos comunes de impacto (sprite/partículas/sonido) compartidos entre clases
    private void DoHitEffects()
    {
        sprite.sprite = newPivot;
        impulse.GenerateImpulseWithForce(2f);
        hit.PlaySoundPitch(0.3f, 0.7f);

        // The blood spawns offset from the knife's world position by the new sprite's pivot
        // converted to world units.
        Vector3 knifePos = this.transform.position;
        SpriteRenderer sr = this.GetComponent<SpriteRenderer>();
        Vector2 pivotOffset = sr.sprite.pivot / sr.sprite.pixelsPerUnit;
        Vector3 newWorldPos = knifePos + (Vector3)pivotOffset;
        // Throws if no object named TemporaryObjects exists in the scene.
        Instantiate(blood, newWorldPos, transform.rotation, GameObject.Find("TemporaryObjects").transform);
        FindFirstObjectByType<GameController>().Rumble(0.07f, 0.1f, 0.05f);
        // Set last so Update switches to stuck mode; spring timing and base angle are captured at
        // the same moment.
        hasHitCheck = true;
        hitTime = Time.time;
        initialRotation = transform.eulerAngles.z;
        rb.freezeRotation = false;
        rb.linearVelocity = Vector2.zero;
    }


    // Rotación compleja (oscilación y giro)
    private void ApplyFancyRotation()
    {
        float time = Time.time;
        float xRot = Mathf.Sin(time * xRotSpeed) * 45;
        float yRot = Mathf.Cos(time * yRotSpeed) * 90;

        // The sine and cosine terms wobble the spin rate around zRotSpeed rather than rotating
        // around X or Y.
        zRotation += (zRotSpeed + xRot + yRot) * Time.fixedDeltaTime;
        rb.MoveRotation(zRotation);
    }

    // Helper: ¿objetivo ya fue eliminado (destruido o marcado como muerto)?
    private bool IsTargetDead(Transform t)
    {
        if (t == null) return true;
        if (t.TryGetComponent<EnemyController>(out var e)) return e.deathCheck;
        if (t.TryGetComponent<TrashBossSegmentController>(out var s)) return s.deathCheck;
        if (t.TryGetComponent<BossController>(out var b)) return b.deathCheck;
        // A transform with none of the known components counts as dead.
        return true;
    }

    // Inicia fade y destruye el objeto al terminar
    private void StartFadeAndDestroy()
    {
        // Guard keeps repeated calls from Update and FixedUpdate from starting more than one fade
        // coroutine.
        if (isFading) return;
        isFading = true;

        // Detener movimiento y comportamiento
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            // Freezing all constraints stops the physics step from moving the knife during the
            // fade.
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
        }
        if (afterimage != null) afterimage.enabled = false;
        if (swing != null && swing.sound != null) swing.sound.enabled = false;

        StartCoroutine(FadeCoroutine());
    }

    private System.Collections.IEnumerator FadeCoroutine()
    {
        float elapsed = 0f;
        Color start = sprite != null ? sprite.color : Color.white;
        Color target = start;
        target.a = 0f;

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            // Clamped so a long final frame does not overshoot the target alpha.
            float t = Mathf.Clamp01(elapsed / fadeDuration);
            if (sprite != null) sprite.color = Color.Lerp(start, target, t);
            yield return null;
        }

        if (sprite != null) sprite.color = target;
        Destroy(gameObject);
    }

    // Limpia la marca en el objetivo (para que otro knife pueda elegirlo)
    private void ClearKnifeThrowFlag(Transform t)
    {
        if (t == null) return;
        if (t.TryGetComponent<EnemyController>(out var e)) e.knifeThrowDeathCheck = false;
        else if (t.TryGetComponent<TrashBossSegmentController>(out var s)) s.knifeThrowDeathCheck = false;
        // el componente BossController no usa esta misma bandera; dejar como está
    }
}
