/*
 * Registers each waypoint in the shared LevelStatus.waypoints list and has the player's level
 * state machine work out its connections, removing it again when disabled. The added flag stops
 * double registration: Awake sets it, and because Awake runs before the first OnEnable, the
 * AddWaypoint route only runs on later re-enables. Selected waypoints draw their links in the
 * editor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Level/AutoWayPoint")]
public class AutoWayPoint : MonoBehaviour
{
    public string groupName="Shared";
    public float pauseTime=10;

    public bool useOnlyIfVisible;
    public AutoWayPoint nextWaypoint;

    //Dynamic Generated things - don't touch!
    [System.NonSerialized] public bool added;
    /// <summary>
    /// Read here only for gizmo drawing, where null entries are skipped.
    /// </summary>
    [System.NonSerialized] public List<AutoWayPoint> connected = new List<AutoWayPoint>();

    public void Awake()
    {
        if (!added)
        {
            added = true;
            LevelStatus.waypoints.Add(this);
        }
    }

    public void Start()
    {
        // Start runs after the Awake of every object loaded with the scene, so the list is
        // complete when connections are recalculated.
        if(added) LevelStatus.player.levelStateMachine.RecalculateConnectedWaypoints(this);
    }

    public void OnEnable()
    {
        if(!added)SendMessage("AddWaypoint");
    }

    public IEnumerator AddWaypoint()
    {
        if(!added)
        {
            LevelStatus.waypoints.Add(this);
            yield return null;
            LevelStatus.player.levelStateMachine.RecalculateConnectedWaypoints(this);
        }
    }

    public void OnDisable()
    {
        // Removed on every disable; RemoveWaypointFromList clears added, so a later re-enable
        // registers it again through AddWaypoint.
        if (added) LevelStatus.player.levelStateMachine.RemoveWaypointFromList(this);
    }

	public void OnDrawGizmos() 
    {
        Gizmos.DrawIcon(transform.position, "Waypoint.tif");
    }

    public void OnDrawGizmosSelected() 
    {
        for(int i=0; i<connected.Count; i++)
        {
            if(connected[i]!=null)
            {
                // Red marks a link where either end is visibility-restricted and a physics
                // linecast between the two positions hits something; every other link is green.
                if ((useOnlyIfVisible || connected[i].useOnlyIfVisible) && Physics.Linecast(transform.position, connected[i].transform.position))
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawLine(transform.position, connected[i].transform.position);
                }
                else
                {
                    Gizmos.color = Color.green;
                    Gizmos.DrawLine(transform.position, connected[i].transform.position);
                }
            }
        }
	}
}
