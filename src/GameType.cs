/// <summary>
/// Names the two game views: third person and first person.
/// </summary>
[System.Serializable]
public enum GameType
{
ThirdPerson,
FirstPerson
}
