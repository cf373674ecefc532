/*
 * Deals melee damage from a collider on a character or animal: a trigger contact or a raycast
 * sweep of the collider's movement calls Strike. Awake caches the owner's Player or AnimalAI from
 * the root, and Start stops the weapon from colliding with its owner. Strike checks speed,
 * ownership, attack state and layer, then sets a randomized cooldown that every caller checks
 * before striking again.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Weapon/Strike")]
public class mp : MonoBehaviour
{
	
	public bool isCharacter= true;
	
	public Transform fromWhom;
	
	public AudioClip[] sounds;
	
	public float damage= 10f;
	
	public float force= 5f;
	
	public float infectionProbability;
	
	public bool continuous;
	
	public float strikeInterval= 1f;
	
	public bool considerSpeed;
	
	public float minSpeed= 0.5f;
	
	public LayerMask damageLayers;
	
	public bool useRaycast;
	
	private Collider col;
	
	private Rigidbody rb;
	
	private AudioSource au;
	
	private Player player;
	
	private AnimalAI animalAI;
	
	private float strikeTimer= -1f;
	
	private Vector3 oldPos;
	
	private float minimumExtent;
	
	private float partialExtent;
	
	private float sqrMinimumExtent;
	
	private float skinWidth= 0.1f;
	
	public virtual void Awake()
{
col = GetComponent( typeof( Collider ) ) as Collider;
rb = GetComponent( typeof( Rigidbody ) ) as Rigidbody;
au = GetComponent( typeof( AudioSource ) ) as AudioSource;
if (au != null)
{
au.loop = false;
au.playOnAwake = false;
}
player = transform.root.GetComponent( typeof( Player ) ) as Player;
animalAI = transform.root.GetComponent( typeof( AnimalAI ) ) as AnimalAI;
if (useRaycast)
{
// The raycast mode needs a collider; sweeps follow the movement of its bounds centre.
oldPos = col.bounds.center;
minimumExtent = Mathf.Min(Mathf.Min(col.bounds.extents.x, col.bounds.extents.y), col.bounds.extents.z);
partialExtent = minimumExtent * (1 - skinWidth);
sqrMinimumExtent = minimumExtent * minimumExtent;
}
}
public virtual void Start()
{
if (player != null)
{
Physics.IgnoreCollision(player.playerObject.GetComponent( typeof( Collider ) ) as Collider, col);
}
if (animalAI != null)
{
Physics.IgnoreCollision(animalAI.lookFrom.GetComponent( typeof( Collider ) ) as Collider, col);
}
}
public virtual void FixedUpdate()
{
if (!useRaycast)
{
return;
}
bool attacking;
if (player != null)
{
attacking = player.tpsAnim.shoot;
}
else
{
attacking = animalAI != null;
if (attacking)
{
// An animal counts as attacking through its attack flag when continuous and its strike flag
// otherwise.
attacking = (continuous) ? animalAI.attack : animalAI.strike;
}
}
if (attacking)
{
Vector3 center = col.bounds.center;
Vector3 move = Vector3.zero;
float moveLength = 0;
RaycastHit raycastHit;
// The sweep runs only after the centre moved more than its smallest half-extent. oldPos is updated
// only while attacking.
if (!((oldPos - center).sqrMagnitude <= sqrMinimumExtent))
{
move = center - oldPos;
moveLength = move.magnitude;
raycastHit = new RaycastHit();
if (Physics.Raycast(oldPos, move, out raycastHit, moveLength, damageLayers.value))
{
if (!(Time.time <= strikeTimer))
{
Strike(raycastHit.collider);
}
}
}
oldPos = center;
}
}
public virtual void OnTriggerEnter( Collider coll )
{
// Single-hit weapons strike on entering a trigger, continuous ones on every stay.
if (!continuous)
{
if (!(Time.time <= strikeTimer))
{
Strike(coll);
}
}
}
public virtual void OnTriggerStay( Collider coll )
{
if (continuous)
{
if (!(Time.time <= strikeTimer))
{
Strike(coll);
}
}
}
public virtual void Strike( Collider other )
{
if (considerSpeed && rb != null)
{
if (!(rb.velocity.magnitude >= minSpeed))
{
return;
}
}
int layerBit;
Vector3 direction;
// Anything sharing the weapon's root is ignored, so a character never hits its own body.
if (other.transform.root != transform.root)
{
if (isCharacter)
{
bool attacking;
if (player != null)
{
attacking = player.tpsAnim.shoot;
}
else
{
attacking = animalAI != null;
if (attacking)
{
attacking = (continuous) ? animalAI.attack : animalAI.strike;
}
}
if (!attacking)
{
return;
}
}
// Masking with 31 keeps the shift within an int; layer 8 gives 256, which is then tested against
// damageLayers.
layerBit = 1 << (other.gameObject.layer & 31);
if ((layerBit & damageLayers.value) != 0)
{
if (animalAI != null)
{
// Clearing strike limits an animal to one hit per strike order.
animalAI.strike = false;
}
// With strikeInterval 1, the next strike is allowed 0.75 to 1.25 seconds later.
strikeTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * strikeInterval;
direction = transform.forward;
// With infectionProbability 0.2, about 20% of strikes are sent as InfectedStrike.
other.transform.SendMessageUpwards("ApplyDamage", new DamageInfo(damage, direction, ((UnityEngine.Random.value > infectionProbability) ? DamageType.Strike : DamageType.InfectedStrike), false, fromWhom), SendMessageOptions.DontRequireReceiver);
if (au && sounds.Length != 0)
{
au.clip = sounds[UnityEngine.Random.Range(0, sounds.Length)];
au.Play();
}
if (other.attachedRigidbody)
{
other.attachedRigidbody.AddForce(direction * force, ForceMode.Impulse);
}
}
}
}
}
