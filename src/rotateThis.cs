/// <summary>
/// Spins its transform every frame by the given degrees per second about its local axes, 90 around
/// X by default.
/// </summary>
[System.Serializable]
public class rotateThis : UnityEngine.MonoBehaviour
{
    public float rotationSpeedX;
    public float rotationSpeedY;
    public float rotationSpeedZ;

    public rotateThis() => rotationSpeedX = 90;

    public virtual void Update() => transform.Rotate(new UnityEngine.Vector3(rotationSpeedX, rotationSpeedY, rotationSpeedZ) * UnityEngine.Time.deltaTime);
}
