using UnityEngine;
using System;

// Destroys its object timeOut seconds after Start; removing this component first cancels it.
[Serializable]
public class TimedObjectDestructor : MonoBehaviour {
	public float timeOut = 10;

	// timeOut is read here, not in Awake, because callers set it right after AddComponent.
	public virtual void Start() {
		Invoke("DestroyNow", timeOut);
	}

	public virtual void DestroyNow() {
		Destroy(gameObject);
	}
}
