/*
 * Bullet that loses one damage point per second of life and never drops below zero; damage 3
 * reaches 0 after 3 seconds.
 */
using UnityEngine;

public class ShotgunBulletController : BulletController
{
    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();

        DamageFall();
    }

    private void DamageFall()
    {
        bulletDamage -= Time.deltaTime;
        bulletDamage = Mathf.Clamp(bulletDamage, 0, float.MaxValue);
    }
}
