using UnityEngine;
using System.Collections;

/// <summary>
/// Activates on distance.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/Deactivate On Distance")]
[System.Serializable]
public class DeactivateOnDistance : MonoBehaviour {
	/// <summary>
	/// The object to deactivate.
	/// </summary>
	public GameObject objectToDeactivate;
	
	/// <summary>
	/// The min distance.
	/// </summary>
	public float activeDistance=100.0f;
	
	/// <summary>
	/// The update interval.
	/// </summary>
	public float updateInterval=1.0f;
	
	/// <summary>
	/// The check on enable.
	/// </summary>
	public bool checkOnEnable;
	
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
		// Without a target the component disables itself and schedules no checks.
		if(objectToDeactivate==null)
			this.enabled=false;
		else
		{
			if(checkOnEnable)
				StartCoroutine(CheckOnEnable());
			else
				objectToDeactivate.SetActive(false);
			// The repeating check is scheduled on every enable; OnDisable cancels it, so the
			// checks do not stack.
			float offset=Random.Range(0,updateInterval);
			InvokeRepeating("CheckLOD",offset,updateInterval);
		}
	}
	
	/// <summary>
	/// Checks the on enable.
	/// </summary>
	/// <returns>
	/// The on enable.
	/// </returns>
	public virtual IEnumerator CheckOnEnable ()
	{
		while(LevelStatus.currCamera==null)
			yield return null;
		while(GameStatus.isLoaded)
			yield return null;
		CheckLOD();
	}
	
	/// <summary>
	/// Checks the lo.
	/// </summary>
	public virtual void CheckLOD ()
	{
		if(objectToDeactivate==null)
			this.enabled=false;
		else
		{
			// An object is active only while the camera is strictly closer than activeDistance, so
			// at exactly 100 units away with the default it is hidden.
			float distanceFromObject=Vector3.Distance(objectToDeactivate.transform.position,LevelStatus.currCamera.position);
			objectToDeactivate.SetActive((distanceFromObject<activeDistance) ? true : false);
		}
	}
	
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	public virtual void OnDisable ()
	{
		CancelInvoke();
	}
	
	/// <summary>
	/// Raises the draw gizmos selected event.
	/// </summary>
	public virtual void OnDrawGizmosSelected ()
	{
		if(objectToDeactivate!=null)
		{
			Gizmos.color=Color.yellow;
			Gizmos.DrawWireSphere(objectToDeactivate.transform.position,activeDistance);
		}
	}
}

/// <summary>
/// One entry per object, so its distance and flag cannot get out of step, unlike the parallel
/// arrays of DeactivateObjectsOnDist.
/// </summary>
[System.Serializable]
public class ObjectsToDeactivate {
	public GameObject objectToDeactivate;
	public float activeDistance=100.0f;
	public bool checkOnEnable;
}

/// <summary>
/// Activates objects on distance.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/Deactivate Objects On Distance 2")]
[System.Serializable]
public class DeactObjectsOnDist : MonoBehaviour {
	public float updateInterval=1.0f;
	public ObjectsToDeactivate[] objectsToDeactivate=new ObjectsToDeactivate[1];
	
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
		bool mustCheck=true;
		if(objectsToDeactivate.Length!=0)
		{
			for(int i=0;i<objectsToDeactivate.Length;i++)
			{
				// An entry that is itself null throws here, because only its objectToDeactivate
				// field is tested.
				if(objectsToDeactivate[i].objectToDeactivate!=null)
				{
					if(objectsToDeactivate[i].checkOnEnable==mustCheck)
						SendMessage("CheckOnEnable",i);
					else
						objectsToDeactivate[i].objectToDeactivate.SetActive(false);
					SendMessage("CheckLOD",i);
				}
			}
		}
	}
	
	/// <summary>
	/// Checks the on enable.
	/// </summary>
	/// <returns>
	/// The on enable.
	/// </returns>
	/// <param name='index'>
	/// Index.
	/// </param>
	public virtual IEnumerator CheckOnEnable (int index)
	{
		while(LevelStatus.currCamera==null)
			yield return null;
		while(GameStatus.isLoaded)
			yield return null;
		float distanceFromObject=Vector3.Distance(objectsToDeactivate[index].objectToDeactivate.transform.position,LevelStatus.currCamera.position);
		objectsToDeactivate[index].objectToDeactivate.SetActive((distanceFromObject<objectsToDeactivate[index].activeDistance) ? true : false);
	}
	
	/// <summary>
	/// Checks the lo.
	/// </summary>
	/// <returns>
	/// The lo.
	/// </returns>
	public virtual IEnumerator CheckLOD (int index)
	{
		float startIn=Random.Range(0,updateInterval);
		yield return new WaitForSeconds(startIn);
		while(true)
		{
			if(objectsToDeactivate[index].objectToDeactivate==null)
				yield break;
			float distanceFromObject=Vector3.Distance(objectsToDeactivate[index].objectToDeactivate.transform.position,LevelStatus.currCamera.position);
			objectsToDeactivate[index].objectToDeactivate.SetActive((distanceFromObject<objectsToDeactivate[index].activeDistance) ? true : false);
			yield return new WaitForSeconds(updateInterval);
		}
	}
	
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	public virtual void OnDisable ()
	{
		StopAllCoroutines();
	}
}
