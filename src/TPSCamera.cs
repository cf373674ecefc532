using UnityEngine;
using System;

/// <summary>
/// Third-person camera rig in the player's (and the death ragdoll's) children. After the frame's movement (Update2) it turns
/// rotateTransform to the TPSAnimation's camRotation (a ragdoll keeps the rotation it has), puts cameraR that far
/// behind thdTarget (at fpsTarget, or thdTarget, in first person view and down the sights), narrows the view down the
/// sights, hides the head in first person view, and then lets CameraAimTargets aim from the moved camera.
/// The look limits, follow and inertia values are read by TPSAnimation, which turns the input into camRotation.
/// rotateTransform is the rig's pivot; set it in the scene, as LevelStatus reads it in its own Awake.
/// </summary>
[Serializable]
public class TPSCamera : MonoBehaviour
{
	[NonSerialized]
	public static bool downSight;

	public bool startThirdPerson = true;
	public Transform rotateTransform;
	public Camera cameraR;
	public Transform thdTarget;
	public Transform fpsTarget;
	public Joystick cameraJoystick;
	public float distance = 2.5f;
	public float sightFieldOfView = 30;
	public float followSpeed = 2;
	public float yMinLimit = -60;
	public float yMaxLimit = 60;
	public float maxInertialSpeed = 10;
	public bool inertia = true;
	public Renderer[] headRenderers;

	[NonSerialized]
	public float fovMultiplier = 1;

	private TPSAnimation tpsAnim;
	private CameraAimTargets aimTargets;
	private float fieldOfView = 60;
	private bool headHidden;

	public virtual void Awake()
	{
		if (rotateTransform == null) rotateTransform = transform;
		if (cameraR == null) cameraR = GetComponentInChildren<Camera>();
		if (cameraR != null) fieldOfView = cameraR.fieldOfView;
		tpsAnim = transform.root.GetComponent<TPSAnimation>();
		aimTargets = GetComponent<CameraAimTargets>();
	}

	// TPSAnimation sends Update2 once the frame's camRotation is set; a rig without one (the ragdoll's) moves in LateUpdate.
	public virtual void Update2()
	{
		if (Time.deltaTime != 0) Move();
	}

	public virtual void LateUpdate()
	{
		if (Time.deltaTime == 0) return;
		if (tpsAnim == null) Move();
		if (aimTargets != null) aimTargets.UpdateTargets();
	}

	void Move()
	{
		Quaternion rotation = tpsAnim != null ? tpsAnim.camRotation : rotateTransform.rotation;
		bool third = startThirdPerson && !(downSight && tpsAnim != null);
		Transform target = !third && fpsTarget != null ? fpsTarget : thdTarget;
		Vector3 pivot = target != null ? target.position : rotateTransform.position;
		rotateTransform.position = pivot;
		rotateTransform.rotation = rotation;
		if (cameraR != null)
		{
			cameraR.transform.position = pivot - rotation * Vector3.forward * (third ? distance : 0);
			cameraR.transform.rotation = rotation;
			// Zoomed in, the look speed drops with the field of view (TPSAnimation multiplies by fovMultiplier).
			cameraR.fieldOfView = Mathf.Lerp(cameraR.fieldOfView, downSight && tpsAnim != null ? sightFieldOfView : fieldOfView, Time.deltaTime * 10);
			fovMultiplier = cameraR.fieldOfView / fieldOfView;
		}
		if (headHidden == third) HideHead(!third);
	}

	public virtual void SwitchView(bool thirdPerson)
	{
		startThirdPerson = thirdPerson;
	}

	public virtual void HideHead(bool hide)
	{
		headHidden = hide;
		foreach (Renderer r in headRenderers) if (r != null) r.enabled = !hide;
	}
}
