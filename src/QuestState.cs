/// <summary>
/// Quest progress, numbered explicitly from 0 (not activated) to 3 (done).
/// </summary>
[System.Serializable]
public enum QuestState
{
NotActivated = 0,
Activated = 1,
Completed = 2,
Done = 3
}
