using UnityEngine;
using System.Collections;

// Attach this script as a parent to the specified level of detail object.
// Activate / deactivate the models renderers depending on the distance between the player and the object
// Deactivate the collider if attached to the same object

[AddComponentMenu("Shooter Engine/Misc/LevelOfDetail")]
public class LevelOfDetail : MonoBehaviour {
	
	public float activeDistance = 100.0f;				// Distance in unity units when the renderers is activated or deactivated
	public float updateInterval = 1.0f;					// The interval to check the distance second interval
	public bool checkOnEnable;							// Wait to check the distance until the game is loaded? Useful for shadowCollectors, gibs and explosions
	
	[HideInInspector]
	public Transform thisTransform;
	[HideInInspector]
	public Renderer thisRenderer;
	[HideInInspector]
	public Collider thisCollider;
	
	/// <summary>
	/// Stays negative until StartChecking first runs, so OnEnable restarts the repeating check only
	/// on later enables. The first enable is left to Start.
	/// </summary>
	private float startIn = -1.0f;
	
	public void OnEnable(){
		if (startIn >= 0)
			StartChecking ();
	}	

	public void Start () {
		// Get all necesary elements at first...
		if (thisTransform == null) {
			// References are fetched only when thisTransform is unassigned. If it is pre-set, the
			// renderer and collider must be pre-set too.
			thisTransform = transform;
			if (thisRenderer == null)
				thisRenderer = gameObject.GetComponent<Renderer>();
			// The collider is only toggled when the object has no Rigidbody.
			if (thisCollider == null && GetComponent<Rigidbody>() == null)
				thisCollider = gameObject.GetComponent<Collider>();
		}
		
		StartChecking ();
	}
	
	public void StartChecking () {
		// If the object is be activated during gameplay don't wait until the game is loaded
		if (checkOnEnable) {
			StartCoroutine(CheckOnEnable());	
			
		} else {
			// Deactivate renderers in case they are already active in the editor
			thisRenderer.enabled = false;
			if (thisCollider != null)
				thisCollider.enabled = false;
		}

		// Check randomly at each update interval
		startIn = Random.Range(0, updateInterval);
		InvokeRepeating("CheckLOD", startIn, updateInterval);
	}
	
	public IEnumerator CheckOnEnable(){
		// Wait while the player doesn't exist hence the game isn't loaded
		while (LevelStatus.currCamera == null) {
			yield return null;	
		}
		while (GameStatus.isLoaded) {
			yield return null;	
		}
		
		CheckLOD();
	}
	
	public void CheckLOD () {

		// Is the distance small or great than activeDistance?
		bool isActive = Vector3.Distance(thisTransform.position, LevelStatus.currCamera.position) < activeDistance ? true : false;
		// The comparison is strict, so an object exactly at activeDistance is hidden.
		thisRenderer.enabled = isActive;
		if (thisCollider != null)
			thisCollider.enabled = isActive;	
	}
		
	public void OnDisable(){
		// Cancelling here is why OnEnable has to call StartChecking again.
		CancelInvoke();	
	}
	
	public void OnDrawGizmosSelected() {
	    Gizmos.color = Color.gray;
	    Gizmos.DrawWireSphere(transform.position, activeDistance);	
	}	
	
}
