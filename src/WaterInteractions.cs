// Optimized for both fps and third person.
// Be sure that any physics objects in water have set the most recommenped(highest) values for mass, drag, angular drag.
// Not optimized for buoyancy and controlled realistic swimming for the moment.

using System;
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Misc/Water Interactions")]
public class WaterInteractions : MonoBehaviour {
	     /// <summary>
	     /// Gates Interactions. It is set on entering a Water trigger or dropping below the known
	     /// level, and cleared once both rays and the level check find no water.
	     /// </summary>
	     public bool on;
	     public Transform movementContainer;
	     public Transform standingContainer;
	     public GameObject jumpParticle;
	     public float jumpImpactDepth = 0.4f;
	     public float jumpImpactSpeed = 0.4f;
	     public AudioClip waterImpactSound;
	     public AudioClip waterJumpingSound;
	     public float fadeSpeed = 0.6f;
	     public LayerMask waterLayers;
	     /// <summary>
	     /// Added to both ray length and ray start for character controllers; negative values move
	     /// the waterline down.
	     /// </summary>
	     public float charWaterlineOffset = -0.2f;
	     public bool advanced;
	     /// <summary>
	     /// Fraction of collider height, clamped to 0..1, kept out of the ray's reach. Start forces
	     /// it to 0 when waterGravity is positive.
	     /// </summary>
	     public float objAboveWaterPart = 0.2f;
	     public float waterGravity = 0.2f;
	     public float waterDrag = 0.6f;
	     public float waterAngularDrag = 0.15f;
	     public bool noWaves = true;
	     [HideInInspector]public Vector3 raycastPos = Vector3.zero;
	     [HideInInspector]public bool inWater;
	     [HideInInspector]public bool underWater;
	     [HideInInspector]public float waterDepth;
	     /// <summary>
	     /// Starts far below any scene so a non-player object is not switched on by the level check
	     /// in Update until a real level has been recorded.
	     /// </summary>
	     [HideInInspector]public float waterLevel = -10000f;
	
	     private ParticleSystem[] movementEmitters;
	     private ParticleSystem[] standingEmitters;
	     private bool emitMovement;
	     private bool emitStand;
	     private RaycastHit hitAbove;
	     private RaycastHit hitBelow;
	     private CharacterController controller;
	     private CharacterMotor cm;
	     private Player player;
	     private Transform tr;
	     private Collider col;
	     private Rigidbody[] rbs;
	     private AudioSource movementAudio;
	     /// <summary>
	     /// Last seen controller height; starts at 0 so the first Interactions call computes the
	     /// ray geometry.
	     /// </summary>
	     private float controllerHeight;
	     private float characterHeight;
	     private float characterOffset;
	     private bool grounded;
	     private bool jumped;
	     private bool emittedHit;
	     private float jumpTimer;
	     /// <summary>
	     /// True only when advanced is set, there is no CharacterController, there is a collider
	     /// and there is at least one rigidbody. In that case Interactions runs in FixedUpdate
	     /// because it applies forces.
	     /// </summary>
	     private bool adv;
	     private Vector3 lastPositon;
	     private Vector3 currentPosition;
	
	//for all objects
	public void  Start (){
		tr = transform.root;
		
		//for character
		controller = tr.GetComponent<CharacterController>();
		if (controller != null){
			cm = tr.GetComponent<CharacterMotor>();
			player = tr.GetComponent<Player>();
		}
			
		//for other objects or advanced "swim"
		else {
			col = GetComponent<Collider>();
			rbs = tr.GetComponentsInChildren<Rigidbody>();
		}
			
		if (col != null){
			// Worked example: collider height 2 and part 0.2 gives ray length 1.6 and offset 0.6.
			// The ray starts 0.4 below the collider top and reaches its bottom.
			if (!(waterGravity <= 0)) objAboveWaterPart = 0;
			if (!(col.bounds.size.y - col.bounds.size.y * Mathf.Clamp01(objAboveWaterPart) <= 0.02f)){
				characterHeight = col.bounds.size.y - col.bounds.size.y * Mathf.Clamp01(objAboveWaterPart);
				characterOffset = col.bounds.size.y * 0.5f - col.bounds.size.y * Mathf.Clamp01(objAboveWaterPart);
			} else {
				characterHeight = 0.02f;
				characterOffset = col.bounds.size.y * 0.5f - (col.bounds.size.y - 0.02f);
			}
		}
		movementEmitters = movementContainer.GetComponentsInChildren<ParticleSystem>();
		standingEmitters = standingContainer.GetComponentsInChildren<ParticleSystem>();
		movementAudio = movementContainer.GetComponent<AudioSource>();
		// Movement audio starts silent and is faded in by Update.
		movementAudio.volume = 0;
		if (player == null && LevelStatus.useGlobalWaterLevel) on = true;
		
		// Short-circuit keeps rbs, which is null for characters, from being read when a controller
		// exists.
		if (!advanced || controller != null || col == null || rbs.Length == 0) adv = false;
		else if (advanced && col != null && rbs.Length > 0) adv = true;
	}
	
	public void  OnEnable (){
		// The tr check limits this to re-enables after Start has run.
		if (tr != null && player == null && LevelStatus.useGlobalWaterLevel) on = true;
	}
	
	public void  Update (){
		// The player reads the shared underwater level; other objects use their own stored level.
		if (!on && !GameStatus.fade)
			if (!((player != null ? LevelStatus.underwaterScript.waterLevel : waterLevel) <= tr.position.y)) 
				on = true;
		       
		// Fades in at fadeSpeed per second up to a 0.65 cap, and out twice as fast before pausing.
		// With 0.6 the fade-in takes about 1.08 s and the fade-out about 0.54 s.
		if (GameStatus.enableWaterEffects && emitMovement){
			if (!(movementAudio.volume >= 0.65f)){
				if (!movementAudio.isPlaying) movementAudio.Play();
				movementAudio.volume += Time.deltaTime * fadeSpeed;
				
			} else movementAudio.volume = 0.65f;
		} else if (movementAudio.isPlaying) {
			if (!(movementAudio.volume <= 0)) movementAudio.volume -= Time.deltaTime * fadeSpeed * 2;
			else movementAudio.Pause();
		}
		
		if (on && !adv)Interactions();
	}
	
	public void  FixedUpdate (){
		if (on && adv)Interactions();
	}
	
	public void  OnTriggerEnter ( Collider  col  ){
		if (!(col.CompareTag("Water") && !on)) return;
		
		on = true;
		inWater = true;
		if (GameStatus.enableWaterEffects && on){
			// Splash only when a character is airborne, or the first rigidbody moves at least
			// jumpImpactSpeed. It is placed at the object's x/z and the trigger's y.
			bool impact = controller != null ? !cm.grounded : rbs != null && rbs.Length > 0 ? rbs[0].velocity.magnitude >= jumpImpactSpeed : false;
				
			if (impact) {
				Vector3 splashPos = transform.position;
				splashPos.y = col.transform.position.y;
				EmitJumpParticles(true,splashPos);
			}
		} 
	}
	
	public void  Interactions (){
		// Paused or zero-length frames are skipped so no state or forces change.
		if (Time.deltaTime == 0 || Time.timeScale == 0) return;
		if (!tr.gameObject.activeSelf) return;
		
		float speed = 0;
		
		if (controller != null){ // for character
			// Worked example: height 2, skin 0.08, center.y 0 and offset -0.2 give length 1.88 and
			// offset 0.88 above the root.
			if (controllerHeight != controller.height){
				controllerHeight = controller.height;
				characterHeight = controller.height + controller.skinWidth + charWaterlineOffset;
				characterOffset = controller.height * 0.5f + controller.center.y + controller.skinWidth + charWaterlineOffset;
			}
			raycastPos = tr.position + new Vector3( 0, characterOffset, 0);
			Debug.DrawRay(raycastPos, -Vector3.up * characterHeight, Color.red);
			
			speed = controller.velocity.magnitude;
			
			grounded = cm.grounded;
			if (player != null)  jumped = Input.GetButtonDown("Jump") || (player.fpsAnim != null ? player.fpsAnim.fpsJumping.doJump : player.tpsAnim.tpsJumping.doJump);
		}	
		
		else if (col != null){
			raycastPos = col.bounds.center + new Vector3( 0, characterOffset, 0);
			Debug.DrawRay(raycastPos, -Vector3.up * characterHeight, Color.red);
			
			if (col.attachedRigidbody != null){
				speed = col.attachedRigidbody.velocity.magnitude;
				// For rigidbodies, grounded just means slower than jumpImpactSpeed.
				grounded = speed < jumpImpactSpeed;
				jumped = !grounded;
			} else {
				lastPositon = currentPosition;
				// Without a rigidbody, speed is the normalized horizontal step, so speed is 1 when
				// moving and 0 when still.
				currentPosition = new Vector3(tr.position.x, 0, tr.position.z);
				Vector3 dir = (currentPosition - lastPositon).normalized;
				speed = dir.magnitude;
			}
		}
		
		// The airborne timer and emittedHit reset on ground, so at most one landing splash happens
		// per airborne period.
		if (grounded){
			jumpTimer = 0;
			emittedHit = false;
		} else jumpTimer += Time.deltaTime;
		
		// An upward ray hitting water means the surface is above the ray start: under water. The
		// recorded level adds the underwater script's colliderHeight.
		if (Physics.Raycast(raycastPos, Vector3.up, out hitAbove, Mathf.Infinity, waterLayers) && hitAbove.collider.CompareTag("Water")){
			underWater = true;
			if (player != null) LevelStatus.underwaterScript.waterLevel = hitAbove.point.y + LevelStatus.underwaterScript.colliderHeight;
			else waterLevel = hitAbove.point.y + LevelStatus.underwaterScript.colliderHeight;
			
			if (GameStatus.enableWaterEffects){
				if (adv){
					foreach (var t in rbs) if (t != null){
						t.useGravity = false;
						t.drag = waterDrag;
						t.angularDrag = waterAngularDrag;
						// Gravity is replaced by a constant downward force of waterGravity times
						// mass, applied on every physics step while submerged.
						t.AddForce(new Vector3(0, -waterGravity * t.mass, 0));
					}
				}
				ChangeMovementState(false);
				ChangeStandingState(false);
			}
			
			Debug.DrawRay(raycastPos, Vector3.up * hitAbove.distance, Color.blue);
		}
		
		else if (Physics.Raycast(raycastPos, -Vector3.up, out hitBelow, characterHeight, waterLayers) && hitBelow.collider.CompareTag("Water")) {
			inWater = true;
			if (player != null) LevelStatus.underwaterScript.waterLevel = hitBelow.point.y;
			else waterLevel = hitBelow.point.y;
			waterDepth = characterHeight - hitBelow.distance;
			
			if (GameStatus.enableWaterEffects && adv && underWater){
				if (noWaves){
					// With no waves and non-positive waterGravity, a body whose surface is within
					// 0.02 of the ray start floats with zero vertical velocity. Once more than
					// 0.02 out, normal physics returns.
					if (!(waterGravity > 0) && !(hitBelow.distance >= 0.02f)){
						foreach (var t in rbs) if (t != null){
							t.useGravity = false;
							t.drag = waterDrag;
							t.angularDrag = waterAngularDrag;
							t.velocity = new Vector3(t.velocity.x, 0, t.velocity.z);
						}
					} else if (!(hitBelow.distance <= 0.02f)){
						foreach (var t in rbs) if (t != null){
							t.useGravity = true;
							t.drag = 0;
							t.angularDrag = 0.05f;
						}
						underWater = false;
					}
				} else {
					foreach (var t in rbs) if (t != null){
						t.useGravity = true;
						t.drag = 0;
						t.angularDrag = 0.05f;
					}
					underWater = false;
				}
				
			} else underWater = false;
				
			Debug.DrawRay(raycastPos, -Vector3.up * hitBelow.distance, Color.cyan);
			
			if (GameStatus.enableWaterEffects){
				if (!grounded){
					// A landing splash needs depth beyond jumpImpactDepth for characters, or a
					// collider otherwise. It also needs over 0.1 s airborne and no splash yet this
					// airborne period.
					if ((controller != null ? waterDepth > jumpImpactDepth : col != null) && !emittedHit && jumpTimer > 0.1f){
						emittedHit = true;
						jumped = false;
						EmitJumpParticles(true, hitBelow.point);
		 				ChangeMovementState(false);
						ChangeStandingState(false);
					}
				} else if (jumped){
					ChangeMovementState(false);
					ChangeStandingState(false);
				}
				else if (grounded){
					// Above 0.2 speed, moving ripples play at the surface point raised 0.01;
					// otherwise standing ripples play there.
					if (!(speed <= 0.2f)){
						movementContainer.position = hitBelow.point;
						float movementY = movementContainer.position.y + 0.01f;
						Vector3 movementPos = movementContainer.position;
						movementPos.y = movementY;
						movementContainer.position = movementPos;
						ChangeMovementState(true);
						ChangeStandingState(false);
					}					
					else {
						standingContainer.position = hitBelow.point;
						float standingY = standingContainer.position.y + 0.01f;
						Vector3 standingPos = standingContainer.position;
						standingPos.y = standingY;
						standingContainer.position = standingPos;
						ChangeMovementState(false);
						ChangeStandingState(true);
					}
				}
			}
		}
		
		else if (!((player != null ? LevelStatus.underwaterScript.waterLevel : waterLevel) < raycastPos.y)) {	
			underWater = true;
			if (GameStatus.enableWaterEffects){
				if (adv){
					foreach (var t in rbs) if (t != null){
						t.useGravity = false;
						t.drag = waterDrag;
						t.angularDrag = waterAngularDrag;
						t.AddForce(new Vector3(0, -waterGravity * t.mass, 0));
					}
				}				
				ChangeMovementState(false);
				ChangeStandingState(false);
			}
			
			Debug.DrawRay(raycastPos, Vector3.up * ((player != null ? LevelStatus.underwaterScript.waterLevel : waterLevel) - raycastPos.y), Color.blue);
		}
		
		else {				
			ChangeMovementState(false);
			ChangeStandingState(false);
			
			if (underWater || inWater){
				if (adv){
					foreach (var t in rbs) if (t != null){
						t.useGravity = true;
						t.drag = 0;
						t.angularDrag = 0.05f;
					}		
				}	
				waterDepth = 0;
				inWater = false;
				underWater = false;
			}
			on = false;
		}
		
		// Effects disabled globally: emitters stop and physics is restored, but on and the water
		// flags are kept.
		if (!GameStatus.enableWaterEffects && on){
			ChangeMovementState(false);
			ChangeStandingState(false);
			if (underWater || inWater){
				if (adv){
					foreach (var t in rbs) if (t != null){
						t.useGravity = true;
						t.drag = 0;
						t.angularDrag = 0.05f;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the impact sound at half the source volume, or the jump sound at full volume. It then
	/// restarts only direct-child emitters and removes the splash after 2 s.
	/// </summary>
	public void  EmitJumpParticles ( bool  impact  ,  Vector3  splashPoint  ){
		splashPoint.y += 0.01f;
		GameObject splash = Spawner.Spawn(jumpParticle, splashPoint, Quaternion.identity);
		if (splash.GetComponent<AudioSource>() != null) 
			if (impact)  splash.GetComponent<AudioSource>().PlayOneShot(waterImpactSound, 0.5f * splash.GetComponent<AudioSource>().volume);
			else splash.GetComponent<AudioSource>().PlayOneShot(waterJumpingSound, 1 * splash.GetComponent<AudioSource>().volume);
		
		ParticleSystem emitter = null;
		for (int i = 0; i < splash.transform.childCount; i ++){
			emitter = splash.transform.GetChild(i).GetComponent<ParticleSystem>();
			if (emitter == null)
				continue;
			emitter.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
			emitter.Play(false);
		}
		
		TimedObjectDestructor tod = splash.AddComponent<TimedObjectDestructor>();
		tod.timeOut = 2;
	}
	
	public void  ChangeMovementState ( bool  emit  ){
		// The guard makes repeated per-frame calls cheap and keeps running emitters from
		// restarting. StopEmitting lets live particles finish.
		if (emit == emitMovement) return;
		emitMovement = emit;
		for (int i = 0; i < movementEmitters.Length; i ++){
			if (emit) movementEmitters[i].Play(false);
			else movementEmitters[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);
		}
	}
	
	public void  ChangeStandingState ( bool  emit  ){
		if (emit == emitStand) return;
		emitStand = emit;
		for (int i = 0; i < standingEmitters.Length; i ++){
			if (emit) standingEmitters[i].Play(false);
			else standingEmitters[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);
		}
	}
	
	/// <summary>
	/// Only this object's own level; the player path reads the shared level instead.
	/// </summary>
	public void  SetWaterLevel ( float  wl  ){ 
		this.waterLevel = wl;
	}
	
	public void  OnDisable (){
		if (movementEmitters == null && standingEmitters == null) return;
		{for (int i = 0; i < movementEmitters.Length; i ++) if (movementEmitters[i] != null) movementEmitters[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);};
		{for (int i = 0; i < standingEmitters.Length; i ++) if (standingEmitters[i] != null) standingEmitters[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);};
	}
	
	/// <summary>
	/// Containers are removed 2 s later, so particles already emitted can still play out.
	/// </summary>
	public void  OnDestroy (){
		if (movementEmitters == null && standingEmitters == null) return;
		{for (int i = 0; i < movementEmitters.Length; i ++) if (movementEmitters[i] != null) movementEmitters[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);};
		{for (int i = 0; i < standingEmitters.Length; i ++) if (standingEmitters[i] != null) standingEmitters[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);};
		
		if (movementContainer != null){
			TimedObjectDestructor tod = movementContainer.gameObject.AddComponent<TimedObjectDestructor>();
			tod.timeOut = 2;
		}
		
		if (standingContainer != null){
			TimedObjectDestructor tod = standingContainer.gameObject.AddComponent<TimedObjectDestructor>();
			tod.timeOut = 2;
		}
	}
}
