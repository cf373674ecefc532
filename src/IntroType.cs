/// <summary>
/// Three intro choices: none, a movie, or a camera intro.
/// </summary>
[System.Serializable]
public enum IntroType
{
NoIntro,
IntroMovie,
IntroCamera
}
