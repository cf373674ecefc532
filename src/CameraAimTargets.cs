using UnityEngine;
using System;

/// <summary>
/// On the player's camera (TPSCamera/FPSCamera object). Each time the camera has moved, it casts a ray along the view
/// (aimRaycastMask, the player's own colliders and triggers skipped) and publishes the aim: aimTargetPos = what is hit
/// (or maxDistance ahead), fixedTargetPos = fixedDistance ahead, aimed = the point lies within maxAimAngle of the
/// player's facing, tooClose = the hit is nearer to the player than minDistance. Then the LateUpdate4 receivers
/// (AimWeapons, LookFromSnap) follow the moved camera.
/// </summary>
[Serializable]
public class CameraAimTargets : MonoBehaviour
{
	[NonSerialized]
	public static Vector3 aimTargetPos;
	[NonSerialized]
	public static Vector3 fixedTargetPos;
	[NonSerialized]
	public static bool aimed;
	[NonSerialized]
	public static bool tooClose;

	public LayerMask aimRaycastMask = -1;
	public float maxDistance = 500;
	public float fixedDistance = 50;
	public float minDistance = 1;
	public float maxAimAngle = 60;

	private Transform view;

	public virtual void Awake()
	{
		Camera cam = GetComponentInChildren<Camera>();
		view = cam != null ? cam.transform : transform;
	}

	public virtual void UpdateTargets()
	{
		Transform body = transform.root;
		Vector3 origin = view.position;
		Vector3 direction = view.forward;
		float distance = maxDistance;
		bool hit = false;
		foreach (RaycastHit h in Physics.RaycastAll(origin, direction, maxDistance, aimRaycastMask.value))
		{
			if (h.distance < distance && !h.collider.isTrigger && h.transform.root != body)
			{
				distance = h.distance;
				hit = true;
			}
		}
		aimTargetPos = origin + direction * distance;
		fixedTargetPos = origin + direction * fixedDistance;
		Vector3 fromBody = aimTargetPos - body.position;
		fromBody.y = 0;
		tooClose = hit && fromBody.magnitude < minDistance;
		aimed = Vector3.Angle(body.forward, fromBody) < maxAimAngle;
		foreach (AimWeapons aimWeapons in FindObjectsOfType(typeof(AimWeapons))) aimWeapons.LateUpdate4();
		foreach (LookFromSnap lookFromSnap in FindObjectsOfType(typeof(LookFromSnap))) lookFromSnap.LateUpdate4();
	}
}
