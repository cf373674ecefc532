/// <summary>
/// Menu page choices: none, main, level loading, localization, options and credits.
/// </summary>
[System.Serializable]
public enum Pages
{
None,
Main,
LoadLevels,
Localization,
Options,
Credits
}
