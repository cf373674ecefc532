using UnityEngine;

/// <summary>
/// AIZone dependent lights.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/AIZone Light")]
[System.Serializable]
public class AIZoneLight : MonoBehaviour {
	/// <summary>
	/// The ai zone light.
	/// </summary>
	public Light aiZoneLight;
	
	/// <summary>
	/// This transform.
	/// </summary>
	public Transform thisTransform;
	
	/// <summary>
	/// The ai zone.
	/// </summary>
	public int aiZone;
	
	/// <summary>
	/// The active distance.
	/// </summary>
	public float activeDistance=20.0f;
	
	/// <summary>
	/// The update interval.
	/// </summary>
	public float updateInterval=1.0f;
	
	/// <summary>
	/// Raises the enable event.
	/// </summary>
	public virtual void OnEnable ()
	{
		StartChecking();
	}
	
	/// <summary>
	/// Starts the checking.
	/// </summary>
	public virtual void StartChecking ()
	{
		// Without both references the component disables itself and never schedules CheckLOD, so
		// CheckLOD can assume neither is null.
		if(aiZoneLight!=null && thisTransform!=null)
			aiZoneLight.enabled=false;
		else
		{
			this.enabled=false;
			return;
		}
		
		// A random start offset in [0, updateInterval) spreads the checks of many lights over
		// different frames instead of running them all on one frame.
		float offset=Random.Range(0,updateInterval);
		InvokeRepeating("CheckLOD",offset,updateInterval);
	}
	
	/// <summary>
	/// Checks the lo.
	/// </summary>
	public virtual void CheckLOD ()
	{
		// The light is on only while the camera is closer than activeDistance and the zone
		// matches; aiZone 0 means the light ignores the current zone.
		aiZoneLight.enabled=((Vector3.Distance(thisTransform.position,LevelStatus.currCamera.position)<activeDistance) && (aiZone==0 || aiZone==LevelStatus.aiZone)) ? true : false;
	}
	
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	public virtual void OnDisable ()
	{
		// CancelInvoke stops the repeating check; OnEnable schedules it again, so toggling the
		// component does not stack invokes.
		CancelInvoke();
	}
	
	/// <summary>
	/// Raises the draw gizmos selected event.
	/// </summary>
	public virtual void OnDrawGizmosSelected ()
	{
		Gizmos.color=Color.green;
		Gizmos.DrawWireSphere(transform.position,activeDistance);
	}
}
