/*
 * Turns this object toward a target each frame, chosen by targetType: the camera's aim point or
 * fixed point (replaced by PlayerSpeech.enemy while auto-aim has an enemy), or customTarget.
 * Update (for EnemyWeapon) and LateUpdate4 (for the others) set target and aimed, then Aim either
 * turns toward target or eases back to the local rotation saved in Awake. For EnemyWeapon,
 * LateUpdate4 only broadcasts LateUpdate5 to the root, since Update has already aimed; for
 * CameraFixedTarget, Aim sends that broadcast itself after turning.
 */
using UnityEngine;

[System.Serializable]
public class CustomTargetSettings
{
	public Transform  customTarget;
	public float      maxAimAngle = 30;
	public Transform  angleFrom;
	public float      minAimDistance = 1f;
	public Transform  distanceFrom;
}
[System.Serializable, AddComponentMenu ("Shooter Engine/Player/Aim Weapons")]
public class AimWeapons : MonoBehaviour
{
	public bool                 on = true;
	public bool                 smooth = true;
	public float                aimSpeed = 15;
	public Target               targetType = Target.CustomTarget;
	public CustomTargetSettings customTargetSettings = new CustomTargetSettings();
	
	private Transform           t;
	private Transform           tr;
	private Vector3             target = Vector3.zero;
	private Quaternion          originalRotation;
	private bool                aimed;
	
	public void Awake()
	{
		t = transform;
		tr = t.root;
		
		originalRotation = t.localRotation;
		
		// Unset angle and distance references fall back to this transform, so the checks in Update
		// and LateUpdate4 always have a reference point.
		if (customTargetSettings.angleFrom == null)
		{
			customTargetSettings.angleFrom = t;
		}
		
		if (customTargetSettings.distanceFrom == null)
		{
			customTargetSettings.distanceFrom = t;
		}
	}
	
	
	public void Update()
	{
		if (targetType == Target.EnemyWeapon && customTargetSettings.customTarget != null)
		{
			target = customTargetSettings.customTarget.position;
			Vector3 angleDir = customTargetSettings.angleFrom.TransformDirection(Vector3.forward);
			Vector3 dirToTarget = target - customTargetSettings.angleFrom.position;
			// Aiming needs both: with the defaults 30 and 1, a target 20° off forward and 5 units
			// away is aimed, while one 40° off or 0.5 units away is not, and the weapon eases
			// back.
			aimed = Vector3.Angle(angleDir, dirToTarget) < customTargetSettings.maxAimAngle && 
				Vector3.Distance(customTargetSettings.distanceFrom.position, target) > customTargetSettings.minAimDistance ;
			Aim();
		}
	}
			
	public void LateUpdate4()
	{	
		if (!enabled)
		{
			return;
		}
		
		if (targetType == Target.CameraAimTarget)
		{
			target = (PlayerSpeech.autoAim && PlayerSpeech.enemy != null) ? 
					PlayerSpeech.enemy.position : CameraAimTargets.aimTargetPos;
			
			aimed = CameraAimTargets.aimed;
		}
		else if (targetType == Target.CameraFixedTarget)
		{
			target = (PlayerSpeech.autoAim && PlayerSpeech.enemy != null) ? 
					PlayerSpeech.enemy.position : CameraAimTargets.fixedTargetPos;
			
			aimed = (PlayerSpeech.autoAim) ? false : CameraAimTargets.aimed;
		}
		else if (targetType == Target.CustomTarget)
		{
			target = customTargetSettings.customTarget.position;
			Vector3 angleDir = customTargetSettings.angleFrom.TransformDirection(Vector3.forward);
			Vector3 dirToTarget = target - customTargetSettings.angleFrom.position;
			aimed = Vector3.Angle(angleDir, dirToTarget) < customTargetSettings.maxAimAngle && 
				Vector3.Distance(customTargetSettings.distanceFrom.position, target) > customTargetSettings.minAimDistance ;
		}
		else if (targetType == Target.EnemyWeapon)
		{
			tr.BroadcastMessage("LateUpdate5", SendMessageOptions.DontRequireReceiver);
		}
		
		if (targetType != Target.EnemyWeapon)
		{
			Aim();
		}
	}
		
	public void Aim()
	{
		Vector3 lookAt = target - t.position;
		Quaternion rotation = Quaternion.LookRotation(lookAt, Vector3.up);
			
		if (on && aimed)
		{
			if (smooth)
			{
				// With aimSpeed 15 at 0.02 s per frame, each frame covers 0.3 of the remaining
				// angle.
				t.rotation = Quaternion.Slerp(t.rotation, rotation, Time.deltaTime * aimSpeed);
				
				// For the fixed camera target without auto-aim, yaw snaps straight to the target's
				// yaw after the slerp, so only pitch and roll stay smoothed.
				if (targetType == Target.CameraFixedTarget && !PlayerSpeech.autoAim)
				{
					Quaternion current = t.rotation;
					Vector3 euler = current.eulerAngles;
					euler.y = rotation.eulerAngles.y;
					current.eulerAngles = euler;
					t.rotation = current;
				}
			}
			else t.rotation = rotation;
		}
		else
		{
			if (smooth)
			{
				// Returning runs at 0.3 of aimSpeed, 4.5 with the default, so about 0.09 of the
				// gap per 0.02 s frame.
				t.localRotation = Quaternion.Slerp(t.localRotation, originalRotation, Time.deltaTime * aimSpeed * 0.3f);
			}
			else t.localRotation = originalRotation;
		}
		
		if (targetType == Target.CameraFixedTarget)
		{
			tr.BroadcastMessage("LateUpdate5", SendMessageOptions.DontRequireReceiver);
		}
	}
}
