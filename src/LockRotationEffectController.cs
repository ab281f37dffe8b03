/*
 * Every frame, sets the object's world Euler angles to fixedRotation on all three axes, overriding
 * any other rotation.
 */
using UnityEngine;

public class LockRotationEffectController : MonoBehaviour
{
    [Header("Rotation")]
    public float fixedRotation;

    void Update()
    {
        Lock();
    }

    private void Lock()
    {
        transform.eulerAngles = new Vector3(fixedRotation, fixedRotation, fixedRotation);
    }
}
