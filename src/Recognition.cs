// Whether spawned prefabs count as enemies or friends (Auto: from their damage scripts); EnemyRespawn's PrefabRecognition is the same enum.
[System.Serializable]
public enum Recognition
{
Auto,
Enemy,
Friend
}
