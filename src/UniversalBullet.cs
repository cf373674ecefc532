/*
 * Moves a projectile each frame and sweeps a raycast from its last recorded position to its new
 * one, so fast shots cannot tunnel through thin colliders. Without a Rigidbody the bullet advances
 * itself in Update. With one, physics moves it and FixedUpdate only checks the distance covered.
 * The surface tag of a hit selects the effects, holes and sounds. Glass and water let the bullet
 * pass. Metal may ricochet. Any other surface ends the shot through Kill. The shared hasHit flag
 * makes Kill run once and keeps a bullet that is held in its safe-distance state from
 * re-triggering effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Weapon/Universal Bullet")]
public class UniversalBullet : MonoBehaviour
{
	
	public float speed= 500f;
	
	public float life= 3f;
	
	public float emitTime= 3f;
	
	public bool applyForceAndDamage= true;
	
	public float impactForce= 10f;
	
	public float damage= 20f;
	
	public bool ricochets= true;
	
	public bool shootThroughGlass= true;
	
	public bool explodeOnGlass;
	
	public int glassWalls= 6;
	
	public LayerMask bulletLayerMask= -1;
	
	public GameObject explosion;
	
	public float safeDistance;
	
	public float safeForce;
	
	public float safeTime= 2f;
	
	public bool selfDestroy;
	
	public GameObject[] bulletThingImpact;
	
	public GameObject[] bulletThingHole;
	
	public AudioClip[] bulletThingSound;
	
	public GameObject[] bulletDirtImpact;
	
	public GameObject[] bulletDirtHole;
	
	public AudioClip[] bulletDirtSound;
	
	public GameObject[] bulletConcreteImpact;
	
	public GameObject[] bulletConcreteHole;
	
	public AudioClip[] bulletConcreteSound;
	
	public GameObject[] bulletMetalImpact;
	
	public GameObject[] bulletMetalHole;
	
	public AudioClip[] bulletMetalSound;
	
	public GameObject[] bulletWoodImpact;
	
	public GameObject[] bulletWoodHole;
	
	public AudioClip[] bulletWoodSound;
	
	public GameObject[] bulletGlassImpact;
	
	public GameObject[] bulletGlassHole;
	
	public AudioClip[] bulletGlassSound;
	
	public GameObject[] bulletWaterImpact;
	
	public AudioClip[] bulletWaterSound;
	
	public GameObject[] bulletFleshImpact;
	
	public GameObject[] bulletFleshSplat;
	
	public AudioClip[] bulletFleshSound;
	
	public float audioMinDistance= 1f;
	
	public float audioVolume= 1f;
	
	public float pitchMin= 0.9f;
	
	public float pitchMax= 1.1f;
	
	public float skinWidth= 0.1f;
	
	public bool detachChildren;
	
	public Transform thisTransform;
	
	public Rigidbody thisRigidbody;
	
	public Collider thisCollider;
	
	public ParticleSystem[] thisEmitters;
	
	private Transform fromWhom;
	
	private GameObject exp;
	
	private Vector3 velocity;
	
	private Vector3 newPos;
	
	private Vector3 oldPos;
	
	private bool hasHit;
	
	private int ricoshetCounter;
	
	private int glassCounter;
	
	private float minimumExtent;
	
	private float partialExtent;
	
	private float sqrMinimumExtent;
	
	/// <summary>
	/// Runs on every enable, so a bullet reused after Kill starts with its position, velocity,
	/// counters and timers reset.
	/// </summary>
	public virtual void OnEnable()
{
if (thisCollider != null)
{
thisCollider.isTrigger = true;
}
// Each particle emitter plays again; StopEmit later stops new emission while the existing
// particles finish.
if (thisEmitters.Length != 0)
{
foreach (ParticleSystem emitter in thisEmitters)
{
emitter.Play(true);
}
}
newPos = thisTransform.position;
// A Rigidbody bullet starts its sweep from the body's position, because that is the position
// physics reports in later steps.
oldPos = ((thisRigidbody == null) ? newPos : thisRigidbody.position);
velocity = speed * thisTransform.forward;
hasHit = false;
// A reused bullet gets back the damage that its ricochets halved.
damage *= 1 << ricoshetCounter;
ricoshetCounter = 0;
glassCounter = 0;
if (thisRigidbody != null)
{
// The collider is read here without a null check, so a Rigidbody bullet needs one. The smallest
// half-extent becomes the minimum distance the body must move before a sweep is worth casting.
minimumExtent = Mathf.Min(Mathf.Min(thisCollider.bounds.extents.x, thisCollider.bounds.extents.y), thisCollider.bounds.extents.z);
// With skinWidth 0.1 and a smallest half-extent of 0.05, partialExtent is 0.045: the bullet is set
// back this far from a surface so it stays just short of it.
partialExtent = minimumExtent * (1 - skinWidth);
sqrMinimumExtent = minimumExtent * minimumExtent;
}
// These timers are cancelled in OnDisable, so a disabled bullet's pending StopEmit or Kill cannot
// fire after it is reused.
Invoke("StopEmit", emitTime);
Invoke("Kill", life);
}
public virtual void OnDisable()
{
CancelInvoke();
}
/// <summary>
/// Exactly one of Update and FixedUpdate drives BulletUpdate, chosen by whether a Rigidbody is
/// assigned.
/// </summary>
public virtual void Update()
{
if (thisRigidbody == null)
{
BulletUpdate();
}
}
public virtual void FixedUpdate()
{
if (thisRigidbody != null)
{
BulletUpdate();
}
}
public virtual void BulletUpdate()
{
// Pushes a bullet forward only when it is held solid by BeforeKill (hasHit set and its collider no
// longer a trigger).
if (hasHit && thisRigidbody != null && !thisCollider.isTrigger && safeForce > 0)
{
thisRigidbody.AddRelativeForce(Vector3.forward * safeForce);
}
Vector3 step = Vector3.zero;
float stepLength = 0;
if (thisRigidbody == null)
{
newPos = newPos + velocity * Time.deltaTime;
step = newPos - oldPos;
stepLength = step.magnitude;
}
// A kinematic bullet sweeps whenever it moved at all. A Rigidbody bullet sweeps only after moving
// more than its smallest half-extent: at 500 units/s and a 0.02 s fixed step it covers 10 units,
// well past that limit.
if (((thisRigidbody == null) ? (stepLength > 0) : ((oldPos - thisRigidbody.position).sqrMagnitude > sqrMinimumExtent)))
{
if (thisRigidbody != null)
{
step = thisRigidbody.position - oldPos;
stepLength = step.magnitude;
}
RaycastHit raycastHit = new RaycastHit();
if (Physics.Raycast(oldPos, step, out raycastHit, stepLength, bulletLayerMask.value))
{
// Effects are spawned with their up axis along the surface normal; explosionPos sits half a unit
// off the surface so it is not buried in it.
Quaternion surfaceRotation = Quaternion.FromToRotation(Vector3.up, raycastHit.normal);
Vector3 explosionPos = raycastHit.point + raycastHit.normal * 0.5f;
if (raycastHit.transform.tag == "Glass" || raycastHit.transform.tag == "Water")
{
if (raycastHit.transform.tag == "Glass")
{
if (bulletGlassImpact.Length != 0)
{
Spawner.Spawn(bulletGlassImpact[UnityEngine.Random.Range(0, bulletGlassImpact.Length)], raycastHit.point, surfaceRotation);
}
if (bulletGlassHole.Length != 0)
{
GameObject hole = Spawner.Spawn(bulletGlassHole[UnityEngine.Random.Range(0, bulletGlassHole.Length)], raycastHit.point, surfaceRotation);
hole.transform.parent = raycastHit.transform;
}
if (bulletGlassSound.Length != 0)
{
LevelStatus.PlayAudioClip(bulletGlassSound[UnityEngine.Random.Range(0, bulletGlassSound.Length)], audioMinDistance, UnityEngine.Random.Range(pitchMin, pitchMax), raycastHit.point, audioVolume);
}
}
else
{
if (bulletWaterImpact.Length != 0)
{
Spawner.Spawn(bulletWaterImpact[UnityEngine.Random.Range(0, bulletWaterImpact.Length)], raycastHit.point, surfaceRotation);
}
if (bulletWaterSound.Length != 0)
{
LevelStatus.PlayAudioClip(bulletWaterSound[UnityEngine.Random.Range(0, bulletWaterSound.Length)], audioMinDistance, UnityEngine.Random.Range(pitchMin, pitchMax), raycastHit.point, audioVolume);
}
}
// Water always lets the bullet through. Glass does so only while shootThroughGlass is set, fewer
// than glassWalls panes have been crossed, and no explosion is due on glass. With glassWalls 6,
// counts 0 to 5 pass and the seventh surface stops it.
if ((shootThroughGlass && glassCounter < glassWalls && (!explodeOnGlass || explosion == null)) || raycastHit.transform.tag != "Glass")
{
if (thisRigidbody != null)
{
// The bullet is moved past the hit point along its path, so the next sweep starts beyond the
// surface it just crossed.
thisRigidbody.position = raycastHit.point + step / stepLength * partialExtent;
}
else
{
newPos = raycastHit.point + step / stepLength * 0.1f;
}
// The counter also rises on water, so water crossings count toward glassWalls.
glassCounter++;
}
else
{
if (thisRigidbody != null)
{
thisRigidbody.position = raycastHit.point - step / stepLength * partialExtent;
}
else
{
newPos = raycastHit.point;
}
// A bullet already held by BeforeKill neither explodes nor spawns a second explosion.
if (!hasHit && explosion != null)
{
// A Rigidbody bullet that lands closer to its shooter than safeDistance does not explode at once;
// BeforeKill arms it instead. Because hasHit is now true, the Kill call that follows does nothing.
if (thisRigidbody != null && fromWhom != null && !(safeDistance <= 0) && !(Vector3.Distance(fromWhom.position, explosionPos) >= safeDistance))
{
hasHit = true;
StartCoroutine(BeforeKill());
}
else
{
exp = Spawner.Spawn(explosion, explosionPos, surfaceRotation);
exp.SendMessage("FromWhom", fromWhom, SendMessageOptions.DontRequireReceiver);
}
}
Kill();
}
}
else
{
if (thisRigidbody != null)
{
thisRigidbody.position = raycastHit.point - step / stepLength * partialExtent;
}
else
{
newPos = raycastHit.point;
}
// While hasHit is set the bullet is either gone or held by BeforeKill, so effects are skipped.
if (!hasHit)
{
if (explosion != null)
{
if (thisRigidbody != null && fromWhom != null && !(safeDistance <= 0) && !(Vector3.Distance(fromWhom.position, explosionPos) >= safeDistance))
{
hasHit = true;
StartCoroutine(BeforeKill());
}
else
{
exp = Spawner.Spawn(explosion, explosionPos, surfaceRotation);
exp.SendMessage("FromWhom", fromWhom, SendMessageOptions.DontRequireReceiver);
}
}
// Each tag is tested on its own, but a transform has one tag, so at most one of these blocks runs.
if (raycastHit.transform.tag == "Thing")
{
if (bulletThingImpact.Length != 0)
{
Spawner.Spawn(bulletThingImpact[UnityEngine.Random.Range(0, bulletThingImpact.Length)], raycastHit.point, surfaceRotation);
}
if (bulletThingHole.Length != 0)
{
GameObject hole = Spawner.Spawn(bulletThingHole[UnityEngine.Random.Range(0, bulletThingHole.Length)], raycastHit.point, surfaceRotation);
hole.transform.parent = raycastHit.transform;
}
if (bulletThingSound.Length != 0)
{
LevelStatus.PlayAudioClip(bulletThingSound[UnityEngine.Random.Range(0, bulletThingSound.Length)], audioMinDistance, UnityEngine.Random.Range(pitchMin, pitchMax), raycastHit.point, audioVolume);
}
}
if (raycastHit.transform.tag == "Dirt")
{
if (bulletDirtImpact.Length != 0)
{
Spawner.Spawn(bulletDirtImpact[UnityEngine.Random.Range(0, bulletDirtImpact.Length)], raycastHit.point, surfaceRotation);
}
if (bulletDirtHole.Length != 0)
{
GameObject hole = Spawner.Spawn(bulletDirtHole[UnityEngine.Random.Range(0, bulletDirtHole.Length)], raycastHit.point, surfaceRotation);
hole.transform.parent = raycastHit.transform;
}
if (bulletDirtSound.Length != 0)
{
LevelStatus.PlayAudioClip(bulletDirtSound[UnityEngine.Random.Range(0, bulletDirtSound.Length)], audioMinDistance, UnityEngine.Random.Range(pitchMin, pitchMax), raycastHit.point, audioVolume);
}
}
if (raycastHit.transform.tag == "Concrete")
{
if (bulletConcreteImpact.Length != 0)
{
Spawner.Spawn(bulletConcreteImpact[UnityEngine.Random.Range(0, bulletConcreteImpact.Length)], raycastHit.point, surfaceRotation);
}
if (bulletConcreteHole.Length != 0)
{
GameObject hole = Spawner.Spawn(bulletConcreteHole[UnityEngine.Random.Range(0, bulletConcreteHole.Length)], raycastHit.point, surfaceRotation);
hole.transform.parent = raycastHit.transform;
}
if (bulletConcreteSound.Length != 0)
{
LevelStatus.PlayAudioClip(bulletConcreteSound[UnityEngine.Random.Range(0, bulletConcreteSound.Length)], audioMinDistance, UnityEngine.Random.Range(pitchMin, pitchMax), raycastHit.point, audioVolume);
}
}
if (raycastHit.transform.tag == "Metal")
{
if (bulletMetalImpact.Length != 0)
{
Spawner.Spawn(bulletMetalImpact[UnityEngine.Random.Range(0, bulletMetalImpact.Length)], raycastHit.point, surfaceRotation);
}
if (bulletMetalHole.Length != 0)
{
GameObject hole = Spawner.Spawn(bulletMetalHole[UnityEngine.Random.Range(0, bulletMetalHole.Length)], raycastHit.point, surfaceRotation);
hole.transform.parent = raycastHit.transform;
}
if (bulletMetalSound.Length != 0)
{
LevelStatus.PlayAudioClip(bulletMetalSound[UnityEngine.Random.Range(0, bulletMetalSound.Length)], audioMinDistance, UnityEngine.Random.Range(pitchMin, pitchMax), raycastHit.point, audioVolume);
}
// A ricochet needs a glancing hit, more than 45 degrees from head-on, a 50% random roll, and at
// most four earlier ricochets (counter 0 to 3).
if (ricochets && ricoshetCounter <= 3 && !(Vector3.Angle((thisRigidbody == null) ? step : thisRigidbody.velocity, -raycastHit.normal) <= 45) && !(UnityEngine.Random.value >= 0.5f))
{
if (thisRigidbody != null)
{
thisRigidbody.velocity = Vector3.Reflect(thisRigidbody.velocity, -raycastHit.normal);
// A Rigidbody bullet keeps 10 to 30% of its speed after a bounce, while a kinematic bullet keeps
// its full speed.
thisRigidbody.velocity = thisRigidbody.velocity * UnityEngine.Random.Range(0.1f, 0.3f);
}
else
{
velocity = Vector3.Reflect(velocity, -raycastHit.normal);
}
// Each bounce halves the damage: 20 becomes 10, then 5, and OnEnable multiplies 5 by 1 << 2 to
// give back 20.
damage *= 0.5f;
SendMessage("PlayAudio", SendMessageOptions.DontRequireReceiver);
ricoshetCounter++;
}
else
{
// On metal this is the only path that ends the bullet, since the Kill check below skips metal.
Kill();
}
}
if (raycastHit.transform.tag == "Wood")
{
if (bulletWoodImpact.Length != 0)
{
Spawner.Spawn(bulletWoodImpact[UnityEngine.Random.Range(0, bulletWoodImpact.Length)], raycastHit.point, surfaceRotation);
}
if (bulletWoodHole.Length != 0)
{
GameObject hole = Spawner.Spawn(bulletWoodHole[UnityEngine.Random.Range(0, bulletWoodHole.Length)], raycastHit.point, surfaceRotation);
hole.transform.parent = raycastHit.transform;
}
if (bulletWoodSound.Length != 0)
{
LevelStatus.PlayAudioClip(bulletWoodSound[UnityEngine.Random.Range(0, bulletWoodSound.Length)], audioMinDistance, UnityEngine.Random.Range(pitchMin, pitchMax), raycastHit.point, audioVolume);
}
}
if (raycastHit.transform.tag == "Flesh" || raycastHit.transform.tag == "Player" || raycastHit.transform.tag == "Friend" || raycastHit.transform.tag == "Enemy")
{
Quaternion fleshRotation = Quaternion.FromToRotation(Vector3.forward, raycastHit.normal);
if (bulletFleshImpact.Length != 0)
{
Spawner.Spawn(bulletFleshImpact[UnityEngine.Random.Range(0, bulletFleshImpact.Length)], raycastHit.point, fleshRotation);
}
// Splats spawn only while projectorsAllowed is true; the counter tracks how many were made.
if (bulletFleshSplat.Length != 0 && GameStatus.projectorsAllowed)
{
Spawner.Spawn(bulletFleshSplat[UnityEngine.Random.Range(0, bulletFleshSplat.Length)], raycastHit.point, fleshRotation);
GameStatus.projectors++;
}
if (bulletFleshSound.Length != 0)
{
LevelStatus.PlayAudioClip(bulletFleshSound[UnityEngine.Random.Range(0, bulletFleshSound.Length)], audioMinDistance, UnityEngine.Random.Range(pitchMin, pitchMax), raycastHit.point, audioVolume);
}
}
}
}
// When applyForceAndDamage is off, damage and force still apply while a held Rigidbody bullet
// moves faster than 20 units/s.
if (applyForceAndDamage || (hasHit && thisRigidbody != null && !(thisRigidbody.velocity.magnitude <= 20)))
{
// Damage travels up the hit's hierarchy as a DamageInfo that carries the shooter, so any parent
// with an ApplyDamage receiver handles it.
raycastHit.transform.SendMessageUpwards("ApplyDamage", new DamageInfo(damage, step, DamageType.Bullet, false, fromWhom), SendMessageOptions.DontRequireReceiver);
if (raycastHit.rigidbody)
{
raycastHit.rigidbody.AddForce(thisTransform.forward * impactForce, ForceMode.Impulse);
}
}
// Glass and water have already decided above whether the bullet stops. Metal stops only when the
// ricochet fails.
if (raycastHit.transform.tag != "Glass" && raycastHit.transform.tag != "Water" && raycastHit.transform.tag != "Metal")
{
Kill();
}
}
}
if (thisRigidbody != null)
{
oldPos = thisRigidbody.position;
}
else
{
oldPos = newPos;
// Kinematic bullets record the position they move to, so the next sweep spans exactly the next
// frame's step.
thisTransform.position = newPos;
}
}
/// <summary>
/// Receiver for the "FromWhom" message. The stored shooter goes into DamageInfo, is passed on to
/// explosions and is used for the safe-distance check.
/// </summary>
public virtual void FromWhom( Transform f )
{
fromWhom = f;
}
public virtual void StopEmit()
{
if (thisEmitters.Length != 0)
{
foreach (ParticleSystem emitter in thisEmitters)
{
emitter.Stop(true, ParticleSystemStopBehavior.StopEmitting);
}
}
}
	/// <summary>
	/// The hasHit guard makes repeated calls within one update harmless, and it lets BeforeKill own
	/// the destruction of an armed bullet.
	/// </summary>
	public virtual void Kill()
	{
		if (!hasHit)
		{
			hasHit = true;
			StopEmit();
			if (detachChildren)
			{
				thisTransform.DetachChildren();
			}
			Spawner.Destroy(gameObject);
		}
	}
	/// <summary>
	/// Turns the bullet into a solid physical body for safeTime, then destroys it, exploding first
	/// only when selfDestroy is set.
	/// </summary>
	public virtual IEnumerator BeforeKill()
	{
		if (thisCollider != null)
		{
			thisCollider.isTrigger = false;
		}
		thisRigidbody.constraints = RigidbodyConstraints.None;
		yield return new WaitForSeconds(safeTime);
		StopEmit();
		if (selfDestroy)
		{
			// An explosion from the player's own shot is credited to the bullet's transform rather
			// than to the player.
			if (fromWhom == LevelStatus.player.playerTransform)
			{
				fromWhom = thisTransform;
			}
			exp = Spawner.Spawn(explosion, thisTransform.position, thisTransform.rotation);
			exp.SendMessage("FromWhom", fromWhom, SendMessageOptions.DontRequireReceiver);
		}
		if (detachChildren)
		{
			thisTransform.DetachChildren();
		}
		Spawner.Destroy(gameObject);
	}
}
