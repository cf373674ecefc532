using UnityEngine;
using System;

/// <summary>
/// First-person camera in the player's children: the mouse turns the player's body (yaw) and this camera (pitch,
/// clamped). Recoil is added to inertialX (yaw) / inertialY (pitch) and dies away; down the sights the view narrows.
/// After moving it lets CameraAimTargets aim from the camera.
/// </summary>
[Serializable]
public class FPSCamera : MonoBehaviour
{
	[NonSerialized]
	public static bool downSight;

	public float yMinLimit = -80;
	public float yMaxLimit = 80;
	public float sightFieldOfView = 40;
	public float recoilReturnSpeed = 5;

	[NonSerialized]
	public float inertialX;
	[NonSerialized]
	public float inertialY;

	private Transform body;
	private Camera cam;
	private CharacterMotor cm;
	private CameraAimTargets aimTargets;
	private float fieldOfView = 60;
	private float pitch;

	public virtual void Awake()
	{
		body = transform.root;
		cam = GetComponentInChildren<Camera>();
		if (cam != null) fieldOfView = cam.fieldOfView;
		cm = body.GetComponent<CharacterMotor>();
		aimTargets = GetComponent<CameraAimTargets>();
		pitch = transform.localEulerAngles.x > 180 ? transform.localEulerAngles.x - 360 : transform.localEulerAngles.x;
	}

	public virtual void Update()
	{
		if (Time.deltaTime == 0 || (cm != null && !cm.canControl)) return;
		float multiplier = LevelStatus.gameStatus != null ? LevelStatus.gameStatus.mouseMultiplier : 0.14f;
		body.Rotate(0, Input.GetAxis("Mouse X") * multiplier * GameStatus.mouseSensitivityX, 0);
		pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * multiplier * GameStatus.mouseSensitivityY, yMinLimit, yMaxLimit);
	}

	public virtual void LateUpdate()
	{
		if (Time.deltaTime == 0) return;
		inertialX = Mathf.Lerp(inertialX, 0, Time.deltaTime * recoilReturnSpeed);
		inertialY = Mathf.Lerp(inertialY, 0, Time.deltaTime * recoilReturnSpeed);
		transform.localRotation = Quaternion.Euler(pitch + inertialY, inertialX, 0);
		if (cam != null) cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, downSight ? sightFieldOfView : fieldOfView, Time.deltaTime * 10);
		if (aimTargets != null) aimTargets.UpdateTargets();
	}
}
