/// <summary>
/// Names the four conditions a Gate's gateType can hold.
/// </summary>
[System.Serializable]
public enum GateType
{
AllEnemiesKilled,
AllItemsFound,
AllDoorsOpened,
AllObjectsDestroyed
}
