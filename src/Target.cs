// What AimWeapons turns toward.
[System.Serializable]
public enum Target
{
CustomTarget,
EnemyWeapon,
CameraAimTarget,
CameraFixedTarget
}
