/*
 * On wake, if a name is set, a coroutine stores it as the current level name and starts the pause
 * menu's routine that shows it; an empty name does nothing.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Level/Additional Level Status")]
public class AdditionalLevelStatus : MonoBehaviour
{
    public string levelNameToShow = "";

    public void Awake()
    {
        if (levelNameToShow != "") StartCoroutine(ShowLevelName());
    }

    public IEnumerator ShowLevelName()
    {
        yield return Time.timeSinceLevelLoad > 0;

        GameStatus.currentLevelName = levelNameToShow;
        StartCoroutine(LevelStatus.pauseMenu.ShowLevelName());
    }
}
