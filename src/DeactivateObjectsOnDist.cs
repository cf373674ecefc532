using UnityEngine;
using System.Collections;

/// <summary>
/// Activates objects on distance.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/Deactivate Objects On Distance")]
[System.Serializable]
public class DeactivateObjectsOnDist : MonoBehaviour {
	/// <summary>
	/// The objects to deactivate.
	/// </summary>
	public GameObject[] objectsToDeactivate=new GameObject[1];
	
	/// <summary>
	/// The min distances.
	/// </summary>
	public float[] activeDistances={100.0f};
	
	/// <summary>
	/// The check on enable.
	/// </summary>
	public bool[] checkOnEnable=new bool[1];
	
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
		bool mustCheck=true;
		// If checkOnEnable and objectsToDeactivate differ in length, nothing is checked at all;
		// activeDistances must also have an entry for each index.
		if(objectsToDeactivate.Length!=0 && checkOnEnable.Length==objectsToDeactivate.Length)
		{
			for(int i=0;i<objectsToDeactivate.Length;i++)
			{
				if(objectsToDeactivate[i]!=null)
				{
					// A flagged object is set by its distance once the camera is ready; any other
					// object starts inactive until the first periodic check.
					if(checkOnEnable[i]==mustCheck)
						SendMessage("CheckOnEnable",i);
					else
						objectsToDeactivate[i].SetActive(false);
					// The coroutine is started through SendMessage, so each object gets its own
					// loop, and StopAllCoroutines in OnDisable ends them all.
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
		float distanceFromObject=Vector3.Distance(objectsToDeactivate[index].transform.position,LevelStatus.currCamera.position);
		objectsToDeactivate[index].SetActive((distanceFromObject<activeDistances[index]) ? true : false);
	}
	
	/// <summary>
	/// Checks the lo.
	/// </summary>
	/// <returns>
	/// The lo.
	/// </returns>
	public virtual IEnumerator CheckLOD (int index)
	{
		// A random first delay in [0, updateInterval) spreads the checks of many objects over
		// different frames.
		float startIn=Random.Range(0,updateInterval);
		yield return new WaitForSeconds(startIn);
		while(true)
		{
			// The loop ends for good when its object is destroyed.
			if(objectsToDeactivate[index]==null)
				yield break;
			float distanceFromObject=Vector3.Distance(objectsToDeactivate[index].transform.position,LevelStatus.currCamera.position);
			objectsToDeactivate[index].SetActive((distanceFromObject<activeDistances[index]) ? true : false);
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
