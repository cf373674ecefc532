// When a spawner spawns; EnemyRespawn's RespawnIf is the same enum.
[System.Serializable]
public enum SpawnIf
{
AllCases,
PlayerHasFirstKey,
PlayerUsedFirstKey,
PlayerHasSecondKey,
PlayerUsedSecondKey,
PlayerHasThirdKey,
PlayerUsedThirdKey,
ItemFound,
SpecificTime
}
