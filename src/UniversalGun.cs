/*
 * Runs a gun that spawns projectiles, ejects hulls and plays fire, empty and reload feedback, for
 * a player or any other owner on the same root object. Each Fire call checks ammo, fire mode and
 * rate, may start FireOneShot, and stamps lastFireTime. FireOneShot applies recoil, spawns every
 * bullet entry with random spread, decrements bulletsLeft and records m_LastFrameShot. LateUpdate
 * reads both stamps in the same frame to play the shot effects and to grow or decay inaccuracy.
 * The busy flag keeps reloads from overlapping and is cleared by Reload, OnEnable and
 * WeaponChanged.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(AudioSource))]
[AddComponentMenu("Shooter Engine/Weapon/Universal Gun")]
[System.Serializable]
public class UniversalGun : MonoBehaviour
{
//Weapon
public Transform fromWhom;
/// <summary>
/// Each non-null entry is spawned once per shot with its own spread, so several entries give
/// several projectiles per trigger pull but cost one round.
/// </summary>
public GameObject[] bullet = new GameObject[1];
public Animation animComponent;
public AnimationClip fireAnim;
public bool rewind = true;
public AnimationClip emptyAnim;
public AnimationClip reloadAnim;
public GameObject loadedMissle;

public Light lightFlash;
public Transform muzzleFlash;
public Transform particleEffect;
public Light flashlight;

public AudioClip shotNearSound;
public AudioClip shotFarSound;
/// <summary>
/// If the current camera is closer than this, the near clip plays; otherwise the far clip plays.
/// </summary>
public float farSoundStartDist = 6.0f;
public AudioClip emptySound;
public AudioClip reloadSound;

public BurstMode burstMode = BurstMode.Auto;
/// <summary>
/// These flags limit which modes LateUpdate's mode cycling may switch to.
/// </summary>
public bool useSingleFire = true;
public bool useBurstFire = true;
public bool useAutoFire = true;

/// <summary>
/// Minimum seconds between shots. Fire sets nextFireTime to Time.time plus this value.
/// </summary>
public float fireRate = 0.1f;
public float bulletSpeed = 20.0f;
public int bulletsPerClip = 30;
public int bulletsLeft;
public int clips = 20;
/// <summary>
/// Seconds that shoot stays true after a shot. With fireRate 0.1, a shot at t=5 sets nextFireTime
/// to 5.1. At t=5.25, 5.25+0.1-5.1 = 0.25 &gt; 0.1, so shoot clears.
/// </summary>
public float shotTime = 0.1f;
public float shotDelay;
public float reloadTime = 2.0f;
public Transform sightTarget;
public Camera scopeCamera;
public Texture scopeTexture;
public float scopeFOV = 7.5f;

public Transform throwPos;
public Rigidbody emptyHull;
public float hullDelay;
public float hullSpeed = 3.0f;
public float hullTorque = 15.0f;

public Transform leftArmPos;

/// <summary>
/// Spread in degrees: each bullet turns up to ±0.5×inaccuracy on two axes. The value stays between
/// baseInaccuracy and maximumInaccuracy.
/// </summary>
public float baseInaccuracy = 0.5f;
public float inaccuracyIncreaseOverTime = 0.03f;
public float maximumInaccuracy = 2.0f;
public float inaccuracy;
/// <summary>
/// Per-shot kick is recoilOffset plus jitter drawn between recoil and its negation.
/// </summary>
public Vector2 recoil = new Vector2(0.5f,0.5f);
public Vector2 recoilOffset = new Vector2(0,-1);


[HideInInspector] public bool inScope = false;
[HideInInspector] public bool shoot=false;
/// <summary>
/// Frame number of the last spawned shot, compared with Time.frameCount in LateUpdate.
/// </summary>
[HideInInspector] public int m_LastFrameShot = -1;
[HideInInspector] public float nextFireTime=0.0f;
[HideInInspector] public float lastFireTime=0.0f;

private Transform t;
private Rigidbody rb;
private AudioSource au;
private Player player;
private CharacterController controller;
private ParticleSystem[] childEmitters;

/// <summary>
/// Counts shot frames in the current trigger hold. It is reset in any frame Fire is not called.
/// </summary>
private int count = 0;
/// <summary>
/// Set by SwitchMode and consumed by the next LateUpdate.
/// </summary>
private bool switchMode = false;
/// <summary>
/// True while a reload is running. It blocks Fire's shooting branch and a second reload.
/// </summary>
private bool busy = false;
/// <summary>
/// Limits the empty click to once per trigger hold.
/// </summary>
private bool emptyAudio = false;
private Quaternion currentRotation;
/// <summary>
/// Configured intensities are captured once, so per-frame scaling never compounds.
/// </summary>
private float origLightflash = 1.0f;
private float origFlashlight = 1.5f;
private float vol;

	
public virtual void Awake ()
{
t = transform;
// Rigidbody, Player and CharacterController come from the root, so shots inherit the owner's
// motion.
rb = t.root.GetComponent(typeof(Rigidbody)) as Rigidbody;
au = GetComponent(typeof(AudioSource)) as AudioSource;
player = t.root.GetComponent(typeof(Player)) as Player;
controller = t.root.GetComponent(typeof(CharacterController)) as CharacterController;

if (particleEffect != null)
	{
	childEmitters = particleEffect.GetComponentsInChildren<ParticleSystem>();
	// For the player's gun the effect is detached, and LateUpdate copies the gun's position and
	// rotation onto it each frame.
	if (player != null)
		particleEffect.parent = null;
	}

if (lightFlash != null)
	origLightflash = lightFlash.intensity;

if (flashlight != null)
	origFlashlight = flashlight.intensity;
	
inaccuracy = baseInaccuracy;
vol = au.volume;

if (animComponent != null)
	{
	if (fireAnim != null)
		animComponent[fireAnim.name].wrapMode = rewind ? WrapMode.ClampForever : WrapMode.Loop;
	if (reloadAnim != null)
		animComponent[reloadAnim.name].wrapMode = WrapMode.Once;
	}
}

public virtual void OnEnable ()
{
// Deactivating the object stops a running Reload before it clears busy, so busy is cleared here.
busy = false;
}
	
public virtual void Update ()
{
if (flashlight != null)
	{
	if (player != null)
		{
		// Player guns toggle on the LaserSight button. Other guns light up only when lights are
		// enabled, quality is above 3 and ambient grayscale is below 0.1.
		if (Input.GetButtonDown("LaserSight"))
			{
			player.flashlight = !player.flashlight;
			flashlight.enabled = player.flashlight;
			}
		}
	else
		flashlight.enabled = GameStatus.enableLights && QualitySettings.GetQualityLevel() > 3 && RenderSettings.ambientLight.grayscale < 0.1f;

	if (flashlight.enabled && LevelStatus.skySystem != null)
			flashlight.intensity = LevelStatus.skySystem.baseFlashlight + origFlashlight * (1 - RenderSettings.ambientLight.grayscale);
	}

if (scopeCamera != null && player != null)
	scopeCamera.enabled = !PlayerSpeech.tpsView;
}

public virtual void LateUpdate ()
{
float lastFrameShotTime;

// Cycles Single, Burst, Auto and back, skipping modes that are disabled; if neither other mode is
// allowed the mode stays unchanged. Only the player's guns follow the player's button.
if ((player != null && Input.GetButtonDown("BurstMode")) || switchMode)
	{
	if (burstMode == BurstMode.Single)
		{
		if (useBurstFire)
			burstMode = BurstMode.Burst;
		else if (useAutoFire)
			burstMode = BurstMode.Auto;
		}
	else if (burstMode == BurstMode.Burst)
		{
		if (useAutoFire)
			burstMode = BurstMode.Auto;
		else if (useSingleFire)
			burstMode = BurstMode.Single;
		}
	else if (burstMode == BurstMode.Auto)
		if (useSingleFire)
			burstMode = BurstMode.Single;
		else if (useBurstFire)
			burstMode = BurstMode.Burst;

	switchMode = false;
	}

if (particleEffect != null)
	{
	// Keeps the detached effect aligned with the gun.
	particleEffect.position = t.position;
	particleEffect.rotation = t.rotation;
	}

// True only in the frame FireOneShot spawned a shot.
if (m_LastFrameShot == Time.frameCount)
	{
	count++;

	if (animComponent != null && fireAnim != null)
		{
		if (rewind)
			{
			// Restarts the clip from zero so each shot replays it fully.
			animComponent[fireAnim.name].time = 0;
			animComponent[fireAnim.name].wrapMode = WrapMode.ClampForever;
			}
		animComponent.Play(fireAnim.name);
		}
	if (lightFlash != null && GameStatus.enableLights)
		{
		// The flash shows only above quality level 2 and dims as ambient light brightens.
		lightFlash.enabled = QualitySettings.GetQualityLevel() > 2;
		lightFlash.intensity = origLightflash * (1 - RenderSettings.ambientLight.grayscale);
		}
	if (particleEffect != null)
		SetSpecialEffectActive(true);
	if (muzzleFlash != null)
		muzzleFlash.localRotation = Quaternion.AngleAxis(Random.value*360,Vector3.forward);

	// Requires LevelStatus.currCamera to be set.
	if (Vector3.Distance(LevelStatus.currCamera.transform.position, t.position) < farSoundStartDist)
		{
		if (shotNearSound != null)
			au.PlayOneShot(shotNearSound, vol);
		}
	else if (shotFarSound != null)
		au.PlayOneShot(shotFarSound, vol);
	}
else
	{
	if (lightFlash != null)
		lightFlash.enabled = false;

	if (animComponent != null)
		{
		// Once the fire window has passed, this stops the fire clip and poses the model at the
		// start (rewind) or where the clip stopped. If the magazine is empty, the empty pose is
		// applied over it.
		if (Time.time >= nextFireTime && fireAnim != null && animComponent.IsPlaying(fireAnim.name))
			{
			lastFrameShotTime = animComponent[fireAnim.name].time;
			animComponent.Stop(fireAnim.name);
			animComponent[fireAnim.name].clip.SampleAnimation(animComponent.gameObject, rewind ? 0 : lastFrameShotTime);
			if (emptyAnim != null && bulletsLeft == 0)
				animComponent[emptyAnim.name].clip.SampleAnimation(animComponent.gameObject, 0);
			}
		}

	if (Time.time+fireRate-nextFireTime > shotTime)
		shoot = false;
	}

// Time.time is constant within a frame, so equality means Fire was called this frame.
if (Time.time == lastFireTime)
	{
	// Spread grows only while shots keep firing in burst or auto. With defaults it climbs 0.03 per
	// frame from 0.5, reaching the cap of 2 after 50 frames.
	if (nextFireTime >= Time.time && burstMode != BurstMode.Single)
		{
		inaccuracy += inaccuracyIncreaseOverTime;

		if (inaccuracy >= maximumInaccuracy)
			inaccuracy = maximumInaccuracy;
		}

	if (!emptyAudio && bulletsLeft == 0 && !busy)
		{
		if (emptySound != null)
			au.PlayOneShot(emptySound, 0.3f * vol);
		emptyAudio = true;
		}
	}
else
	{
	// The trigger is released, so the burst count and click reset and spread decays three times as
	// fast, by 0.09 per frame with defaults.
	count = 0;
	emptyAudio = false;

	inaccuracy -= inaccuracyIncreaseOverTime*3;

	if (inaccuracy <= baseInaccuracy)
		inaccuracy = baseInaccuracy;
	}
}

public virtual IEnumerator Fire ()
{
// With no rounds and no clips left, owners are told the gun is empty.
if (bulletsLeft == 0 && clips == 0)
	SendMessageUpwards("GunIsEmpty",SendMessageOptions.DontRequireReceiver);
else if (bulletsLeft == 0 && clips > 0)
	{
	// Lets the current shot finish, plus 0.3 seconds, before reloading.
	if (Time.time < nextFireTime+shotTime)
		yield return new WaitForSeconds(shotTime+0.3f);
	StartCoroutine(Reload());
	}
else if (!busy)
	if (burstMode == BurstMode.Single && count >= 1)
		SendMessageUpwards("GunIsEmpty",SendMessageOptions.DontRequireReceiver);
	else if (burstMode == BurstMode.Burst && count >= 3)
		SendMessageUpwards("GunIsEmpty",SendMessageOptions.DontRequireReceiver);
	else if (Time.time > nextFireTime && bulletsLeft > 0)
		{
		StartCoroutine(FireOneShot());
		// nextFireTime is set now, not after FireOneShot's delay, so repeated Fire calls during
		// that delay start no extra shots.
		nextFireTime = Time.time + fireRate;
		}

// Stamped on every call, including empty and reload paths. LateUpdate relies on this.
lastFireTime = Time.time;
}

public virtual IEnumerator FireOneShot ()
{
shoot = true;
if (shotDelay > 0)
	yield return new WaitForSeconds(shotDelay);
	
if (player != null)
	{
	Vector2 random;
	
	if (player.fpsCam != null)
		{
		// The first-person camera receives the kick through its inertia values.
		random = new Vector2(Random.Range(recoil.x,-recoil.x),Random.Range(recoil.y,-recoil.y));
		player.fpsCam.inertialX += (recoilOffset.x+random.x);
		player.fpsCam.inertialY += (recoilOffset.y+random.y);
		}
	else if (player.tpsCam != null)
		if (!player.tpsCam.startThirdPerson || TPSCamera.downSight)
			{
			random = new Vector2(Random.Range(recoil.x,-recoil.x),Random.Range(recoil.y,-recoil.y));
			player.tpsAnim.x += (recoilOffset.x+random.x);
			player.tpsAnim.y += (recoilOffset.y+random.y);
			}
	}

// The rotation is saved, jittered per bullet, then restored after each bullet, so offsets don't
// accumulate.
currentRotation = t.localRotation;

for(var i = 0; i < bullet.Length; i++)
	if (bullet[i] != null)
		{
		t.Rotate(Random.Range(-0.5f,0.5f)*inaccuracy, Random.Range(-0.5f,0.5f)*inaccuracy, 0);
		
		if (bullet[i].GetComponent(typeof(Rigidbody)) != null)
			{
			// Physics projectiles add the owner's velocity at the muzzle to bulletSpeed along the
			// gun's forward axis.
			Rigidbody instantiatedProjectile = Spawner.Spawn(bullet[i], t.position, t.rotation).GetComponent(typeof(Rigidbody)) as Rigidbody;

			if (rb != null)
				instantiatedProjectile.velocity = rb.GetPointVelocity(t.position) + t.TransformDirection(0, 0, bulletSpeed);
			else if (controller != null)
				instantiatedProjectile.velocity = controller.velocity + t.TransformDirection(0, 0, bulletSpeed);
			else
				instantiatedProjectile.velocity = t.TransformDirection(0, 0, bulletSpeed);

			// Prevents the projectile from hitting its own shooter's root collider.
			Physics.IgnoreCollision(instantiatedProjectile.GetComponent(typeof(Collider)) as Collider, t.root.GetComponent(typeof(Collider)) as Collider);
			// Passes the owner to the projectile. A receiver is optional.
			instantiatedProjectile.SendMessage("FromWhom",fromWhom,SendMessageOptions.DontRequireReceiver);
			}
		else
			{
			GameObject projectile = Spawner.Spawn(bullet[i], t.position, t.rotation);
			projectile.SendMessage("FromWhom",fromWhom,SendMessageOptions.DontRequireReceiver);
			}

		t.localRotation = currentRotation;
		}
		
// One round is used per shot, regardless of how many bullet entries spawned.
bulletsLeft--;
m_LastFrameShot = Time.frameCount;
if (loadedMissle != null)
	loadedMissle.SetActive(bulletsLeft > 0 ? true : false);

if (emptyHull != null)
	StartCoroutine(Hull());
}

public virtual IEnumerator Hull ()
{
if (hullDelay > 0)
	yield return new WaitForSeconds(hullDelay);

// throwPos must be assigned whenever emptyHull is.
Rigidbody instantiatedHull = Spawner.Spawn(emptyHull.gameObject,throwPos.position,throwPos.rotation).GetComponent(typeof(Rigidbody)) as Rigidbody;

if (rb != null)
	instantiatedHull.velocity = rb.GetPointVelocity(throwPos.position) + throwPos.TransformDirection(0, 0, Random.Range(0.8f,1.25f) * hullSpeed);
else if (controller != null)
	instantiatedHull.velocity = controller.velocity + throwPos.TransformDirection(0, 0, Random.Range(0.8f,1.25f) * hullSpeed);
else
	instantiatedHull.velocity = throwPos.TransformDirection(0, 0, Random.Range(0.8f,1.25f) * hullSpeed);
	
// Spin is capped at twice hullTorque, and the applied torque is 0.5 to 2 times hullTorque about
// the Y axis.
instantiatedHull.maxAngularVelocity = hullTorque*2;
instantiatedHull.AddRelativeTorque(0, -Random.Range(0.5f,2f)*hullTorque, 0);

Collider rootCollider = t.root.GetComponent(typeof(Collider)) as Collider;
// The root collider may be missing or disabled, and then the collision is left as is.
if (rootCollider != null && rootCollider.enabled)
	Physics.IgnoreCollision(instantiatedHull.GetComponent(typeof(Collider)) as Collider, rootCollider);
}

public virtual void SetSpecialEffectActive (bool on)
{
// childEmitters includes nested systems, so each is started or stopped individually without
// recursion. It is filled only when particleEffect is set.
foreach (ParticleSystem child in childEmitters)
	if (on)
		child.Play(false);
	else
		child.Stop(false);
}


public virtual IEnumerator Reload ()
{
// Skipped while the player's first- or third-person animation is busy.
if (player != null)
	if ((player.fpsAnim != null && FPSAnimation.busy) || (player.tpsAnim != null && TPSAnimation.busy))
		yield break;

// Reloads only a partly used magazine with spare clips and no reload running.
if (bulletsLeft < bulletsPerClip && clips > 0 && !busy)
	{
	busy = true;
	SendMessageUpwards("Reloading",reloadTime,SendMessageOptions.DontRequireReceiver);
	if (reloadSound != null)
		au.PlayOneShot(reloadSound, 0.4f * vol);
	if (animComponent != null && reloadAnim != null)
		animComponent.Play(reloadAnim.name);
	yield return new WaitForSeconds(reloadTime);
	// A whole clip is used even if rounds remain. With 25 left and 20 clips, the result is 30
	// rounds and 19 clips.
	clips--;
	bulletsLeft = bulletsPerClip;
	if (animComponent != null)
		{
		if (reloadAnim != null)
			animComponent.Stop(reloadAnim.name);
		if (fireAnim != null)
			animComponent[fireAnim.name].clip.SampleAnimation(animComponent.gameObject, 0);
		}
	if (loadedMissle != null)
		loadedMissle.SetActive(true);
	busy = false;
	}
}

public virtual void WeaponChanged ()
{
// A weapon switch can interrupt a reload, so busy, pitch, flashlight and pose are restored here.
busy = false;
au.pitch = 1.0f;
if (player != null && flashlight != null)
	flashlight.enabled = player.flashlight;
if (animComponent != null)
	if (emptyAnim != null && bulletsLeft == 0)
		animComponent[emptyAnim.name].clip.SampleAnimation(animComponent.gameObject, 0);
	else if (fireAnim != null)
		animComponent[fireAnim.name].clip.SampleAnimation(animComponent.gameObject, 0);
if (loadedMissle != null)
	loadedMissle.SetActive(bulletsLeft > 0 ? true : false);
}

public virtual void LaserSight ()
{
if (player != null && flashlight != null)
	{
	player.flashlight = !player.flashlight;
	flashlight.enabled = player.flashlight;
	}
}

public virtual void TurnOn ()
{
if (player != null && flashlight != null)
	{
	player.flashlight = true;
	flashlight.enabled = true;
	}
}

public virtual void TurnOff ()
{
if (player != null && flashlight != null)
	{
	player.flashlight = false;
	flashlight.enabled = false;
	}
}

public virtual void ShowOptics ()
{
// Scoping has no effect without a scope texture.
if (scopeTexture != null)
	inScope = true;
}

public virtual void HideOptics ()
{
if (scopeTexture != null)
	inScope = false;
}

public virtual void SwitchMode ()
{
// Deferred so the cycle runs once, in the next LateUpdate.
switchMode = true;
}

public virtual int GetBulletsLeft ()
{
return bulletsLeft;
}

public virtual int GetClips ()
{
return clips;
}

public virtual void Main ()
{
//Do nothing
}

}
