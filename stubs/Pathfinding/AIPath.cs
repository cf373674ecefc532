// Stand-in for the A* path component (an outside asset, not the engine) that units set to the AStar path type
// carry: on "TargetPosition" it plans a straight path to the point and answers by message with Path (its points),
// CurrentWaypoint (the next point of that path) and ReachedEndOfPath (whether the unit is there, sent again when
// that changes).
using System.Collections.Generic;
using UnityEngine;

public class AIPath : MonoBehaviour
{
	public float endReachedDistance = 0.5f;
	Vector3 target;
	bool hasTarget, reached;

	void TargetPosition(Vector3 position)
	{
		target = position;
		hasTarget = true;
		SendMessage("Path", new List<Vector3> { transform.position, target }, SendMessageOptions.DontRequireReceiver);
		SendMessage("CurrentWaypoint", target, SendMessageOptions.DontRequireReceiver);
		Answer();
	}

	void Update()
	{
		if (hasTarget && reached != Arrived()) Answer();
	}

	void Answer()
	{
		reached = Arrived();
		SendMessage("ReachedEndOfPath", reached, SendMessageOptions.DontRequireReceiver);
	}

	bool Arrived()
	{
		Vector3 to = target - transform.position;
		to.y = 0f;
		return to.magnitude <= endReachedDistance;
	}
}
