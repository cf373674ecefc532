/// <summary>
/// Shop screens: Start is 0, then Buy is 1 and Sell is 2.
/// </summary>
[System.Serializable]
public enum ShopPage
{
Start = 0,
Buy,
Sell
}
