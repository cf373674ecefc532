using UnityEngine;
using System;

/// <summary>
/// In a character's children: leaves footPrintPrefab on the ground under a foot for each FootPrint(foot) message, or
/// under leftFoot and rightFoot in turn for each OnFootStrike when alternative is set. No prints in water.
/// </summary>
[Serializable]
public class FootPrints : MonoBehaviour
{
	public Transform leftFoot;
	public Transform rightFoot;
	public bool alternative = true;
	public GameObject footPrintPrefab;
	public LayerMask groundMask = 1;
	public float raycastDistance = 0.5f;

	[NonSerialized] public bool inWater;
	[NonSerialized] public bool underWater;
	[NonSerialized] public Transform lastFoot;

	public virtual void OnFootStrike()
	{
		if (alternative) FootPrint(lastFoot == leftFoot ? rightFoot : leftFoot);
	}

	public virtual void FootPrint(Transform foot)
	{
		if (foot == null) return;
		lastFoot = foot;
		RaycastHit hit;
		if (footPrintPrefab == null || inWater || underWater || !Physics.Raycast(foot.position + Vector3.up * 0.1f, -Vector3.up, out hit, raycastDistance, groundMask.value)) return;
		Spawner.Spawn(footPrintPrefab, hit.point, Quaternion.FromToRotation(Vector3.up, hit.normal) * Quaternion.Euler(0, foot.eulerAngles.y, 0));
	}
}
