/*
 * Respawner driven by a repeating timer. When the player is within spawnRange in a matching AI
 * zone and respawnDelay has passed since the last spawned object disappeared, it spawns one prefab
 * at one point, both picked at random in Start. It then shows or hides that object by its distance
 * to the camera and the zone, or destroys it in low-memory mode. The timer starts in Start and
 * again in OnEnable once Start has set the point. OnDisable cancels the timer and destroys the
 * spawned object.
 */
using UnityEngine;
using Lean;
using System;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Level/Pickup Respawn")]
public class PickupRespawn : MonoBehaviour
{

	public GameObject[] enemyPrefab;
	public int aiZone;
	public float spawnRange;
	public float updateInterval;
	public string gizmoName;
	public GameObject respawnEffect;
	public AudioClip respawnSound;
	public float respawnVolume;
	public Transform[] respawnPoints;
	public float respawnDelay;
	private Transform t;
	private GameObject prefab;
	private GameObject spawned;
	private float pickedUpTime;
	/// <summary>
	/// True while no spawned object is tracked. Respawn clears it and CheckEnemies sets it again.
	/// </summary>
	private bool wasOutside;

	public PickupRespawn ()
	{
		spawnRange = 30.0f;
		updateInterval = 1.5f;
		respawnVolume = 1.0f;
		respawnDelay = 120.0f;
		wasOutside = true;
	}


	public virtual void  OnEnable (){
		if( t != null )
			RunAgain();
	}

	
	public virtual void  Start (){
		
		// Point and prefab are chosen once. enemyPrefab must not be empty, or indexing fails.
		t = respawnPoints.Length == 0 ? transform : respawnPoints[UnityEngine.Random.Range(0, respawnPoints.Length)];
		prefab =  enemyPrefab[UnityEngine.Random.Range(0, enemyPrefab.Length)];
		RunAgain();

	}
	

	public virtual void RunAgain (){
		
		// Backdating by respawnDelay lets the first check spawn at once.
		pickedUpTime = Time.time - respawnDelay;
		// A random first delay spreads the checks of many respawners across frames.
		var randDelay = UnityEngine.Random.Range(0, updateInterval);
		InvokeRepeating("CheckEnemies", randDelay , updateInterval);
		
	}
	
	
	public virtual void CheckEnemies (){
		
		if( wasOutside ){
			
			float distToPlayer = Vector3.Distance(t.position , LevelStatus.player.playerTransform.position);
			
			if( distToPlayer < spawnRange && ( aiZone == 0 || aiZone == LevelStatus.aiZone )){
				
				// Spawns only after more than respawnDelay seconds, 120 by default, have passed
				// since pickedUpTime.
				if( !(Time.time - pickedUpTime <= respawnDelay) )
					Respawn();
				
			}
		}
		
		if( spawned != null ){
			
			float distToCamera = Vector3.Distance(spawned.transform.position , LevelStatus.currCamera.position);
			
			if( spawned.activeSelf && ( distToCamera > spawnRange || aiZone != 0 && aiZone != LevelStatus.aiZone )){

				if( GameStatus.lowMemory ){
					wasOutside = true;
					Spawner.Destroy( spawned );
				}else
					spawned.SetActive(false);

			}else if( !spawned.activeSelf && distToCamera < spawnRange && ( aiZone == 0 || aiZone == LevelStatus.aiZone) )
				spawned.SetActive(true);
				
		}else if( !wasOutside ){
			
			// The spawned object is gone while a spawn was tracked, so the delay restarts from
			// now.
			pickedUpTime = Time.time;
			wasOutside = true;
			
		}
		
	}
	

	public virtual void Respawn (){
		
		spawned = Spawner.Spawn(prefab , t.position , t.rotation );
		
		if( respawnEffect != null )
			Spawner.Spawn (respawnEffect, t.position, t.rotation);
		
		// The sound plays only when nothing blocks the line from the point to the camera, with
		// pitch between 0.9 and 1.1.
		if( respawnSound != null &&  ( !Physics.Linecast( t.position, LevelStatus.currCamera.position) ) )
			LevelStatus.PlayAudioClip (respawnSound, 1.0f, UnityEngine.Random.Range(0.9f, 1.1f), t.position, respawnVolume);
		
		wasOutside = false;
		
	}
	

	public virtual void  OnDisable (){
		
		CancelInvoke();
		wasOutside = true;
		
		if( spawned != null )
			Spawner.Destroy( spawned );
		
	}
	
	
	/// <summary>
	/// Requires Start to have set t. It cancels and destroys, then restarts the timer with a fresh
	/// backdated time.
	/// </summary>
	public virtual void  RestartRespawn (){
        if( t != null ){
         OnDisable ();
         RunAgain ();
		}
	}
	
	
	public virtual void  OnDrawGizmos (){

		Gizmos.color = new Color( 1,1,1,1 );
		// Draws the editor icon file named gizmoName plus ".psd".
		Gizmos.DrawIcon( transform.position, gizmoName + ".psd");
	
	}
	

	public virtual void OnDrawGizmosSelected (){
		// Shows spawnRange around each respawn point, or around this object when there are none.
		if( respawnPoints.Length != 0 )
			foreach( Transform point in respawnPoints ){
				if( point != null ){
		        Gizmos.color = new Color( 0,1,1 );
				Gizmos.DrawWireSphere( point.position , spawnRange );
				Gizmos.color = Color.yellow;
				Gizmos.DrawRay( point.position, Vector3.up * 2 );
				Gizmos.color = Color.blue;
				Gizmos.DrawRay( point.position , point.forward );
		        }
		    }else {
		    	Gizmos.color = new Color( 0,1,1 );
				Gizmos.DrawWireSphere( transform.position , spawnRange );
				Gizmos.color = Color.yellow;
				Gizmos.DrawRay( transform.position, Vector3.up * 2 );
				Gizmos.color = Color.blue;
				Gizmos.DrawRay( transform.position , transform.forward );
		    }
	}
}
