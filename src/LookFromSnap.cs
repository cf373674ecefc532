using UnityEngine;

// Repositions some object at nearest position when it is visible to camera

[AddComponentMenu("Shooter Engine/Misc/LookFrom Snap")]
public class LookFromSnap : MonoBehaviour {

	public Transform lookFromTransform;						// Object that should be moved when decal is seem by the player
	public Transform snapToTransform;						// where object should be snaped

	private Transform t;									// Own transform
	private Vector3 initialPos;								// Local initial position of the object to be moved	

	private bool snap;										// Object is seen by the current camera


	/// <summary>
	/// lookFromTransform must be assigned before Awake.
	/// </summary>
	public void Awake() {
		// cache initial local position
		initialPos = lookFromTransform.localPosition;
	}
	
	public void LateUpdate4() {
		
		// Snapping is immediate, while the return eases back. At 60 fps each frame covers about a
		// tenth of the remaining distance (6 × 1/60).
		if (snap) {
			// object has to be snapped to the target position
			lookFromTransform.position = snapToTransform.position;
		} else {
			// object has to be moved to initial position
			lookFromTransform.localPosition = Vector3.Lerp (lookFromTransform.localPosition, initialPos, Time.deltaTime * 6);
		}
	}
	
	/// <summary>
	/// Unity sends this only for a Renderer on this object, for any camera including the editor's.
	/// </summary>
	public void OnBecameVisible() {
		snap = true;
	}
	
	public void OnBecameInvisible() {
		snap = false;
	}

}
