/// <summary>
/// Moves its transform every frame at a constant speed in units per second along its local axes, 1
/// upward by default.
/// </summary>
[System.Serializable]
public class moveThis : UnityEngine.MonoBehaviour
{
    public float translationSpeedX;
    public float translationSpeedY;
    public float translationSpeedZ;

    public moveThis() => translationSpeedY = 1;

    public virtual void Update() => transform.Translate(new UnityEngine.Vector3(translationSpeedX, translationSpeedY, translationSpeedZ) * UnityEngine.Time.deltaTime);
}
