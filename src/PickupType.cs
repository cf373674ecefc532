/// <summary>
/// Kinds of pickup: ammo, weapons, the three keys, score, lives, health, food, items, drugs and
/// armor.
/// </summary>
[System.Serializable]
public enum PickupType
{
Ammo,
Weapon,
FirstKey,
SecondKey,
ThirdKey,
Score,
Life,
Health,
HealthBag,
Food,
Item,
Drugs,
Armor
}
