/// <summary>
/// Destroys its own GameObject destroyTime seconds after Start, 5 by default.
/// </summary>
[System.Serializable]
public class destroyThisTimed : UnityEngine.MonoBehaviour
{
    public float destroyTime;

    public destroyThisTimed() => destroyTime = 5;

    public virtual void Start() => UnityEngine.Object.Destroy(gameObject, this.destroyTime);
}
