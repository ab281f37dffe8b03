/*
 * A bullet variant that can be tilted by up to 25 degrees either way on spawn. It is pushed along
 * its negative local x until deflected, then mirrored once on x.
 */
using Unity.Cinemachine;
using UnityEngine;

public class TrainBulletController : BulletController
{
    [Header("Checks")]
    public bool randomRot = true;
    bool hasSetScale = false;

    protected override void Start()
    {
        base.Start();
        SetRotation();
    }

    protected override void Update()
    {
        base.Update();
    }
    void SetRotation()
    {
        if (randomRot)
        {
            transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(-25f, 25f));
        }
    }

    public override void MoveBullet()
    {
        if (!hasBeenDeflected)
        {
            rb.AddForce(transform.right * -bulletSpeed, ForceMode2D.Force);
        }
        if (hasBeenDeflected && !hasSetScale)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
            hasSetScale = true;
        }
    }

    /// <summary>
    /// Left empty, so this bullet skips the base off-screen check.
    /// </summary>
    public override void CheckOffScreen()
    {

    }



}
