/// <summary>
/// Names the first, second and third keys, with AnotherInventory as a fourth choice.
/// </summary>
[System.Serializable]
public enum KeyType
{
FirstKey,
SecondKey,
ThirdKey,
AnotherInventory
}
