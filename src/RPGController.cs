using UnityEngine;

/// <summary>
/// Uses all base gun behaviour unchanged.
/// </summary>
public class RPGController : GunController // this wasn't implemented...
{
}
