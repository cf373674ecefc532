/*
 * While this object's renderer is off camera, aims aimObject at the target every frame with random
 * jitter. When the renderer becomes visible again, aimObject returns to its starting local
 * rotation.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Enemy/AimOffscreen")]
public class AimOffscreen : MonoBehaviour
{
    public Transform aimObject;
    public float inaccuracy;
    public Transform target;
    Quaternion originalRotation;
    bool invisible;

    void Awake()
    {
        originalRotation = aimObject.localRotation;
    }

    void Update()
    {
        if (target == null)
            return;

        if (invisible)
        {
            aimObject.LookAt(target);
            // Each axis gets up to ±0.2 × inaccuracy degrees, so an inaccuracy of 10 gives up to
            // ±2 degrees on x and y.
            aimObject.Rotate(Random.Range(-0.2f, 0.2f) * inaccuracy, Random.Range(-0.2f, 0.2f) * inaccuracy, 0);
        }
    }

    void OnBecameInvisible()
    {
        invisible = true;
    }

    void OnBecameVisible()
    {
        invisible = false;
        aimObject.localRotation = originalRotation;
    }
}
