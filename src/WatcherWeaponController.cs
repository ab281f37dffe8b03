/*
 * A weapon that neither shoots nor recoils; its input handler only marks the linked watcher as
 * held.
 */
using Steamworks;
using UnityEngine;

public class WatcherWeaponController : GunController
{
    [Header("References")]
    public WatcherController watcher;

    public override void Shoot() { }

    public override void Recoil() { }

    public override void GetInput()
    {
        if (watcher != null)
        {
            watcher.isHeld = true;
        }
    }
}
