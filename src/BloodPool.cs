using UnityEngine;
using System.Collections;

/// <summary>
/// Blood pool.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/Blood Pool")]
[System.Serializable]
public class BloodPool : MonoBehaviour {
	/// <summary>
	/// The blood pool prefab.
	/// </summary>
	public Transform bloodPoolPrefab;
	
	/// <summary>
	/// The blood pool origin.
	/// </summary>
	public Rigidbody bloodPoolOrigin;
	
	/// <summary>
	/// The delay.
	/// </summary>
	public float delay=2.0f;
	
	/// <summary>
	/// The bleeding time.
	/// </summary>
	public float bleedingTime=10.0f;
	
	/// <summary>
	/// The final size.
	/// </summary>
	public float finalSize=1.0f;
	
	/// <summary>
	/// The raycast distance.
	/// </summary>
	public float raycastDistance=50.0f;
	
	/// <summary>
	/// The raycast layer mask.
	/// </summary>
	public LayerMask raycastLayerMask;
	
	/// <summary>
	/// The projector.
	/// </summary>
	private Projector projector;
	
	/// <summary>
	/// The used.
	/// </summary>
	private bool used;
	
	/// <summary>
	/// The moved.
	/// </summary>
	private bool moved;
	
	/// <summary>
	/// The size velocity.
	/// </summary>
	private float sizeVelocity;
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	public virtual void Update ()
	{
		if(bloodPoolOrigin!=null)
		{
			// The pool is dropped only once the origin body has nearly stopped (speed at most
			// 0.14).
			if(bloodPoolOrigin.velocity.magnitude<=0.14f)
			{
				// Drop can be started on several frames while waiting for its delay; the used
				// check after the wait keeps it to a single spawn.
				if(!used)
					StartCoroutine(Drop());
				else if(projector!=null && !moved)
					projector.orthographicSize=Mathf.SmoothDamp(projector.orthographicSize,finalSize,ref sizeVelocity,bleedingTime);
				
				return;
			}
		}
		// Once a pool exists, any later movement of the body, or the loss of the origin, stops the
		// pool from growing for good.
		if(used)
			moved=true;
	}
	
	/// <summary>
	/// Drop this instance.
	/// </summary>
	public virtual IEnumerator Drop ()
	{
		yield return new WaitForSeconds(delay);
		if(used || !GameStatus.projectorsAllowed)
			yield break;
		Vector3 dropPosition=bloodPoolOrigin.transform.position;
		Quaternion dropRotation=Quaternion.FromToRotation(Vector3.forward,-Vector3.up);
		Transform droppedPool=null;
		RaycastHit hit=new RaycastHit();
		// The pool is placed on the first surface below within raycastDistance and faces that
		// surface; with no hit it is placed at the body, facing straight down.
		if(Physics.Raycast(dropPosition,-Vector3.up,out hit,raycastDistance,raycastLayerMask.value))
		{
			Quaternion rotation=Quaternion.FromToRotation(Vector3.forward,-hit.normal);
			droppedPool=(Spawner.Spawn(bloodPoolPrefab.gameObject,hit.point,rotation)).GetComponent<Transform>();
		}
		else
			droppedPool=(Spawner.Spawn(bloodPoolPrefab.gameObject,dropPosition,dropRotation)).GetComponent<Transform>();
		// A random spin around the projection axis keeps repeated pools from looking the same.
		droppedPool.Rotate(Vector3.forward,Random.Range(0,360));
		projector=droppedPool.gameObject.GetComponentInChildren<Projector>();
		GameStatus.projectors++;
		used=true;
	}
}
