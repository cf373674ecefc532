/*
 * Forwards LoadLevel, InfoText and CompleteQuest to finalSceneScript and runs InfoText as a
 * coroutine on this object; CompleteQuest first detaches this object's parent from its own parent.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/ScenarioScripts/Final Scene Camera")]
public class FinalSceneCamera : MonoBehaviour
{
    public FinalSceneScript finalSceneScript;

    public virtual void LoadLevel()
    {
        finalSceneScript.LoadLevel();
    }

    public virtual void InfoText()
    {
        StartCoroutine(finalSceneScript.InfoText());
    }

    public virtual void CompleteQuest()
    {
        transform.parent.parent = null;
        finalSceneScript.CompleteQuest();
    }
}
