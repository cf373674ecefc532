/*
 * Runs a timed siege that polls every updateInterval through CheckLOD while enabled and only acts
 * when the camera is within activeDistance. SetTime picks a start time and an end time on
 * LevelStatus.skySystem.time, which wraps past 1. When that window is reached, or the level is
 * already in the player's siege AI zone, a probability roll calls StartAttack. StartAttack claims
 * the shared LevelStatus.aiZone, baseSeige and maxEnemies and shows one random object. StopAttack
 * hides the objects, hands the zone and enemy cap back unless another busy siege is active, and
 * schedules the next window.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/ScenarioScripts/Base Seige")]
public class BaseSeige : MonoBehaviour
{
    public int currAiZone;

    public float activeDistance;

    public float updateInterval;

    public float timeMin;

    public float timeMax;

    public float probability;

    public float hoursActive;

    public int maxLevelEnemies;

    public GameObject[] randomObjects;

    public GameObject @object;

    [HideInInspector]
    public float time;

    private Transform t;

    private float endTime;

    private bool busy;

    private bool activated;

    private bool otherActive;

    private bool entered;

    private int currMaxEnemies;

    public BaseSeige()
    {
        currAiZone = 1;
        activeDistance = 75f;
        updateInterval = 1f;
        timeMin = 0.3f;
        timeMax = 1.5f;
        probability = 1f;
        hoursActive = 2f;
        time = -1f;
        endTime = -1f;
        entered = true;
        currMaxEnemies = 4;
    }

    public virtual void Awake()
    {
        t = transform;
        // Level cap saved here so that stopping or leaving a siege can restore it.
        currMaxEnemies = LevelStatus.maxEnemies;
    }

    public virtual void OnEnable()
    {
        StartChecking();
    }

    public virtual void StartChecking()
    {
        activated = false;
        entered = true;
        // A random first delay keeps several sieges from polling on the same frame.
        float firstDelay = UnityEngine.Random.Range(0, updateInterval);
        InvokeRepeating("CheckLOD", firstDelay, updateInterval);
    }

    public virtual void CheckLOD()
    {
        float cameraDistance = Vector3.Distance(t.position, LevelStatus.currCamera.position);
        activated = cameraDistance < activeDistance;
        // otherActive ends up true only when a different siege is registered, within camera range
        // and busy.
        bool otherSiegeActive = LevelStatus.baseSeige != null;
        if (otherSiegeActive)
        {
            otherSiegeActive = LevelStatus.baseSeige != this;
        }

        if (otherSiegeActive)
        {
            otherSiegeActive = LevelStatus.baseSeige.activated;
        }

        if (otherSiegeActive)
        {
            otherSiegeActive = LevelStatus.baseSeige.busy;
        }

        otherActive = otherSiegeActive;
        if (activated && !busy)
        {
            // A new window is picked on the first poll and whenever the camera has just come back
            // into range.
            if (time < 0 || !entered)
            {
                SetTime();
            }

            bool inTimeWindow;
            // Example: time 0.95 and hoursActive 2 give an end of 0.95 + 0.0834 - 1 = 0.0334, so
            // the window wraps and the else branch accepts times above 0.95 or below 0.0334.
            if (time < endTime)
            {
                inTimeWindow = LevelStatus.skySystem.time > time && LevelStatus.skySystem.time < endTime;
            }
            else
            {
                inTimeWindow = LevelStatus.skySystem.time > time || LevelStatus.skySystem.time < endTime;
            }

            if (inTimeWindow || LevelStatus.aiZone == LevelStatus.player.levelStateMachine.seigeAiZone)
            {
                // Random.value never exceeds 1, so probability 1 always attacks; a failed roll
                // schedules a new window.
                if (!(UnityEngine.Random.value > Mathf.Clamp01(probability)))
                {
                    StartAttack();
                }
                else
                {
                    SetTime();
                }
            }
        }
        else if (!activated || !busy)
        {
            // Reached when the camera is out of range; if it left during this poll while an attack
            // runs, the zone and enemy cap go back to their stored values.
            if (entered && !activated && busy && LevelStatus.aiZone == LevelStatus.player.levelStateMachine.seigeAiZone && !otherActive)
            {
                LevelStatus.aiZone = currAiZone;
                if (maxLevelEnemies > 0)
                {
                    LevelStatus.maxEnemies = currMaxEnemies;
                }
            }
        }
        else if (LevelStatus.aiZone != LevelStatus.player.levelStateMachine.seigeAiZone || otherActive)
        {
            // Reached while in range and busy: the siege zone is taken back and Action is sent to
            // this object if the zone was changed or another siege holds it.
            LevelStatus.aiZone = LevelStatus.player.levelStateMachine.seigeAiZone;
            LevelStatus.baseSeige = this;
            if (maxLevelEnemies > 0)
            {
                LevelStatus.maxEnemies = maxLevelEnemies;
            }

            SendMessage("Action", SendMessageOptions.DontRequireReceiver);
        }

        // Keeps this poll's range state so the next poll can tell that the camera has just entered
        // or left.
        entered = activated;
    }

    public virtual void StartAttack()
    {
        busy = true;
        LevelStatus.aiZone = LevelStatus.player.levelStateMachine.seigeAiZone;
        LevelStatus.baseSeige = this;
        if (maxLevelEnemies > 0)
        {
            LevelStatus.maxEnemies = maxLevelEnemies;
        }

        // With an empty array the loop does nothing and only @object is shown.
        int chosenIndex = UnityEngine.Random.Range(0, randomObjects.Length);
        for (int i = 0; i < randomObjects.Length; i++)
        {
            randomObjects[i].SetActive(i == chosenIndex);
        }

        if (@object != null)
        {
            @object.SetActive(true);
        }
    }

    public virtual void StopAttack()
    {
        for (int i = 0; i < randomObjects.Length; i++)
        {
            randomObjects[i].SetActive(false);
        }

        if (@object != null)
        {
            @object.SetActive(false);
        }

        if (LevelStatus.aiZone == LevelStatus.player.levelStateMachine.seigeAiZone && !otherActive)
        {
            LevelStatus.aiZone = currAiZone;
            if (maxLevelEnemies > 0)
            {
                LevelStatus.maxEnemies = currMaxEnemies;
            }
        }

        // The next window is scheduled before busy is cleared.
        SetTime();
        busy = false;
    }

    public virtual void SetTime()
    {
        if (time < 0 || !entered)
        {
            // With no earlier window, or just after entering range, the start may be as early as
            // now; otherwise it lies between the scaled timeMin and timeMax.
            time = LevelStatus.skySystem.time + UnityEngine.Random.Range(0, Mathf.Clamp01(0.0417f * timeMax));
        }
        else
        {
            time = LevelStatus.skySystem.time + UnityEngine.Random.Range(Mathf.Clamp01(0.0417f * timeMin), Mathf.Clamp01(0.0417f * timeMax));
        }

        if (time > 1)
        {
            time -= 1;
        }

        // The window length is hoursActive times 0.0417, clamped to 0..1, and is wrapped the same
        // way as the start.
        endTime = time + Mathf.Clamp01(0.0417f * hoursActive);
        if (endTime > 1)
        {
            endTime -= 1;
        }
    }

    public virtual void OnDisable()
    {
        CancelInvoke();
    }

    public virtual void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, activeDistance);
    }
}
