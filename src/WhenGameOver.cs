/// <summary>
/// Game over choices: a restart-level menu, or the main menu only.
/// </summary>
[System.Serializable]
public enum WhenGameOver
{
RestartLevelMenu,
MainMenuOnly
}
