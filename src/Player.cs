/*
 * Runs the player character in a Unity scene. Awake gathers sibling and child components plus the
 * scene's GameStatus, LevelStatus and SlowMo objects, and prepares inventory, audio and effect
 * objects. Update applies health over time from infection, oxygen and hunger, and reads inventory
 * input; LateUpdate then redraws the HUD from the resulting state. Hits come in through
 * ApplyDamage, which splits damage between armor and health, may start the muffled-audio
 * coroutine, and at zero health starts Die, which hides the player, moves them to the current
 * respawn point and then either ends the game or restores them. Many paths read statics on
 * GameStatus, LevelStatus, PlayerSpeech and Respawn, so these must already be set up when they
 * run.
 */
using Lean;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;




/// <summary>
/// Fields without [NonSerialized] are set in the Inspector. The [NonSerialized] ones are filled at
/// runtime by Awake and Start or are runtime-only flags.
/// </summary>
[System.Serializable]
[AddComponentMenu("Shooter Engine/Player/Player")]
public class Player : MonoBehaviour {
	
	public PlayerHealth playerHealth = new PlayerHealth();
	public PlayerGUI playerGUI = new PlayerGUI();
	
	/// <summary>
	/// UpdateGUI and WeaponChanged read weapons[currentWeapon] directly, so the array must have
	/// more entries than currentWeapon.
	/// </summary>
	public Weapons[] weapons = new Weapons[1];
	public int currentWeapon = 1;
	/// <summary>
	/// A value of exactly 1 makes Awake switch on automatic weapon selection in GameStatus.
	/// </summary>
	public int maxCarriedWeapons = 10;
	public AudioSource weaponChangeSource;
	
	/// <summary>
	/// Awake records each slot's starting points as maxPoints. Whenever a unit's points are used
	/// up, they are refilled to that value and one unit is removed.
	/// </summary>
	public Inventory[] inventory;
	public int currentInventory;
	public int maxCarriedHealthBags = 2;
	public int maxCarriedFood = 4;
	
	/// <summary>
	/// This is a component type name looked up by string on every camera under camTransform.
	/// Matches are disabled in Awake and switched on only by DrugEffects.
	/// </summary>
	public string drugsCameraEffect = "MotionBlur";
	
	/// <summary>
	/// Awake turns these flags into amount 0 or 1 on the matching key inventory slots.
	/// </summary>
	public bool hasFirstKey;
	public bool firstKeyUsed;
	public bool hasSecondKey;
	public bool secondKeyUsed;
	public bool hasThirdKey;
	public bool thirdKeyUsed;
	
	
	[NonSerialized]
	public GameStatus gameStatus;
	[NonSerialized]
	public LevelStatus levelStateMachine;
	
	[NonSerialized]
	public Collider col;
	[NonSerialized]
	public CharacterController controller;
	[NonSerialized]
	public CharacterMotor cm;
	[NonSerialized]
	public FPSCamera fpsCam;
	[NonSerialized]
	public TPSCamera tpsCam;
	
	[NonSerialized]
	public FPSAnimation fpsAnim;
	[NonSerialized]
	public TPSAnimation tpsAnim;
	
	[NonSerialized]
	public GameObject playerObject;
	[NonSerialized]
	public Transform playerTransform;
	[NonSerialized]
	public PlayerSpeech playerSpeech;
	[NonSerialized]
	public PlayerWeapons playerWeapons;
	[NonSerialized]
	public SwitchWeapons[] switchWeapons;
	
	[NonSerialized]
	public HeadLookController headLookControl;
	[NonSerialized]
	public RecruitFriend recruitFriend;
	
	[NonSerialized]
	public WaterInteractions waterScript;
	[NonSerialized]
	public FootPrints footprintsScript;
	
	[NonSerialized]
	public NavMeshAgent agent;
	[NonSerialized]
	public AudioSource au;
	[NonSerialized]
	public SlowMo timeScaler;
	
	[NonSerialized]
	public Transform camTransform;
	
	[NonSerialized]
	public bool inWater;
	[NonSerialized]
	public bool underWater;
	
	[NonSerialized]
	public bool flashlight;
	[NonSerialized]
	public bool primary = true;
	[NonSerialized]
	public bool action;
	
	[NonSerialized]
	public bool isDead;
	/// <summary>
	/// Seconds Die waits after sending the damage animation, before hiding the player.
	/// </summary>
	[NonSerialized]
	public float deathTime;
	/// <summary>
	/// Holds the argument of the last HidePlayer call.
	/// </summary>
	[NonSerialized]
	public bool hidePlayer;
	
	[NonSerialized]
	public List<Vector3> path = new List<Vector3>();
	
	/// <summary>
	/// Cached transform, assigned at the end of Start. It stays null until the first Start runs,
	/// and OnEnable uses that to tell a re-enable apart from the first enable.
	/// </summary>
	[NonSerialized]
	public Transform t;
	
	[NonSerialized]
	public bool hadFirstKey;
	[NonSerialized]
	public bool hadSecondKey;
	[NonSerialized]
	public bool hadThirdKey;
	
	/// <summary>
	/// Includes inactive sources, so that HidePlayer can reset the pitch on every one of them when
	/// the player reappears.
	/// </summary>
	AudioSource[] aus;
	/// <summary>
	/// Filled when hiding, so that unhiding re-enables exactly the behaviours that were switched
	/// off. HidePlayer(false) therefore needs an earlier HidePlayer(true).
	/// </summary>
	Behaviour[] coms;
	List<MonoBehaviour> drugsEffects = new List<MonoBehaviour>();
	/// <summary>
	/// The earliest Time.time for the next pain or gasp sound. ApplyDamage and UnderwaterDamage
	/// share it, so their voice clips do not overlap.
	/// </summary>
	float gotHitTimer = -1;
	float drugsEndTime;
	bool usingDrugs;

	/// <summary>
	/// Latches for analog axes. A push past 0.5 acts once, and the axis must return to exactly 0
	/// before it can act again.
	/// </summary>
	bool joystickAxe5;
	bool joystickAxe6;
	bool inventoryShown;
	/// <summary>
	/// These three are requests set by NextInventory, PreviousInventory and UseInventory.
	/// UpdateInventory consumes them on its next run.
	/// </summary>
	bool nextInventory;
	bool previousInventory;
	bool useInventory;
	
	/// <summary>
	/// The player AudioSource volume as read in Awake. Every one-shot and the damage FX use it as
	/// their base volume.
	/// </summary>
	float vol;
	
	
	
	/// <summary>
	/// Looks up all cached references, then builds the objects that depend on them. camTransform
	/// must be set before the drug effects and damage FX objects are created under it, and the
	/// weapon is activated last.
	/// </summary>
	public virtual void Awake() {
	
		col = GetComponent<Collider>();
		controller = GetComponent<CharacterController>();
		au = GetComponent<AudioSource>();
		cm = GetComponent<CharacterMotor>();
		
		fpsCam = GetComponentInChildren<FPSCamera>();
		tpsCam = GetComponentInChildren<TPSCamera>();
		
		fpsAnim = GetComponent<FPSAnimation>();
		tpsAnim = GetComponent<TPSAnimation>();
		
		gameStatus = (GameStatus)FindObjectOfType(typeof(GameStatus));
		levelStateMachine = (LevelStatus)FindObjectOfType(typeof(LevelStatus));
		
		timeScaler = (SlowMo)FindObjectOfType(typeof(SlowMo));
		
		// This is the object tagged Player, which is not necessarily this component's own
		// GameObject.
		playerObject = GameObject.FindWithTag("Player");
		playerTransform = playerObject.transform;
		
		recruitFriend = GetComponent<RecruitFriend>();
		
		playerWeapons = GetComponentInChildren<PlayerWeapons>();
		switchWeapons = GetComponentsInChildren<SwitchWeapons>();
		
		headLookControl = GetComponent<HeadLookController>();
		
		playerSpeech = GetComponent<PlayerSpeech>();
		
		waterScript = GetComponentInChildren<WaterInteractions>();
		footprintsScript = GetComponentInChildren<FootPrints>();
		
		// The agent's automatic position, rotation and up-axis updates are turned off, so it never
		// moves the transform itself. Movement is left to the CharacterController.
		agent = GetComponent<NavMeshAgent>();
		if(agent != null) {
			agent.updatePosition = false;
			agent.updateRotation = false;
			agent.updateUpAxis = false;
			agent.ResetPath();
		}
		
		// The first-person camera is preferred. Without an FPSCamera, a TPSCamera child has to
		// exist.
		camTransform = fpsCam != null ? fpsCam.transform : tpsCam.transform;
		
		aus = GetComponentsInChildren<AudioSource>(true);
		
		// Searches cameras under the view camera, including inactive ones, for the drug effect
		// component, and collects each match switched off.
		Camera[] cams = camTransform.GetComponentsInChildren<Camera>(true);
		foreach(Camera cam in cams) {
			MonoBehaviour comp = cam.GetComponent(drugsCameraEffect) as MonoBehaviour;
			if(comp != null) {
				drugsEffects.Add(comp);
				comp.enabled = false;
			}
		}
		
		if(gameStatus == null) Debug.Log("GameStatus script not found!");
		if(levelStateMachine == null) Debug.Log("LevelStatus script not found!");
		
		if(maxCarriedWeapons == 1) {
			GameStatus.autoselectWeapon = true;
			gameStatus.autoselectWeapons = GameStatus.autoselectWeapon;
		}
		
		vol = au.volume;
		
		// Creates a looping audio source under the camera for the damage effect. It sets
		// ignoreListenerVolume so that the effect stays audible while DamageAudioFX pulls
		// AudioListener.volume down to zero.
		if(playerHealth.damageFX != null && playerHealth.explosionFX != null) {
			playerHealth.damageFXgo = new GameObject("DamageFX");
			playerHealth.damageFXgo.transform.parent = camTransform;
			playerHealth.damageFXgo.transform.localPosition = Vector3.zero;
			playerHealth.damageFXau = playerHealth.damageFXgo.AddComponent<AudioSource>();
			playerHealth.damageFXau.ignoreListenerVolume = true;
			playerHealth.damageFXau.volume = vol;
			playerHealth.damageFXau.playOnAwake = false;
			playerHealth.damageFXau.loop = true;
		}
		
		foreach(Inventory _inventory in inventory) {
			_inventory.maxPoints = _inventory.points;
			if(_inventory.inventoryType == PickupType.FirstKey) _inventory.amount = !hasFirstKey ? 0 : 1;
			if(_inventory.inventoryType == PickupType.SecondKey) _inventory.amount = !hasSecondKey ? 0 : 1;
			if(_inventory.inventoryType == PickupType.ThirdKey) _inventory.amount = !hasThirdKey ? 0 : 1;
		}
		
		// The HUD label prefixes are translated once here. UpdateGUI then joins them with the
		// counters each frame.
		playerGUI.enemies = LeanLocalization.GetTranslationText(playerGUI.enemies);
		playerGUI.bosses = LeanLocalization.GetTranslationText(playerGUI.bosses);
		playerGUI.score = LeanLocalization.GetTranslationText(playerGUI.score);
		
		// Picking the first non-empty slot is deferred to a coroutine so that it runs one frame
		// later.
		if(inventory.Length > 0) StartCoroutine(SelectInventory());
		
		// Marks the starting weapon's switch group as owned and shows its GameObject.
		ActivateWeapon(currentWeapon, true, true);
		
	}
	
	/// <summary>
	/// Unpauses audio and restores the listener volume. Start normally runs once, so on a re-enable
	/// it is called here again to re-fit the scope overlay to the current screen.
	/// </summary>
	public virtual void OnEnable() {
		AudioListener.pause = false;
		AudioListener.volume = GameStatus.listenerVolume;
		if(t != null) Start();
	}
	
	/// <summary>
	/// The scope inset is first sized to its texture, which fixes the aspect ratio, and then scaled
	/// to 1.1 times the screen height. For example, a 512×256 texture gives aspect 2; on a
	/// 1080-pixel-high screen the inset becomes 2376 wide and 1188 high.
	/// </summary>
	public virtual void Start() {
		if(playerGUI.scopeGUI != null) {
			if(playerGUI.scopeGUI.texture != null) {
				Rect scopeInset = playerGUI.scopeGUI.pixelInset;
				scopeInset.width = playerGUI.scopeGUI.texture.width;
				scopeInset.height = playerGUI.scopeGUI.texture.height;
				playerGUI.scopeGUI.pixelInset = scopeInset;
			} 
			playerGUI.scopeAspect = playerGUI.scopeGUI.pixelInset.width / playerGUI.scopeGUI.pixelInset.height;
			playerGUI.scopePosition = playerGUI.scopeGUI.transform.position;
			playerGUI.scopeGUI.pixelInset = new Rect(-playerGUI.scopeGUI.pixelInset.width / 2, -playerGUI.scopeGUI.pixelInset.height / 2, Screen.height * playerGUI.scopeAspect * 1.1f, Screen.height * 1.1f);
		}
		// The fade helpers for the oxygen and food bars are looked up only on the first Start.
		if(t == null) {
			if(playerGUI.oxigenGUI != null) playerGUI.oxigenFadeGUI = playerGUI.oxigenGUI.GetComponent<FadeGUITexture>();
			if(playerGUI.foodGUI != null) playerGUI.foodFadeGUI = playerGUI.foodGUI.GetComponent<FadeGUITexture>();
		}
		t = transform;
	}
	
	public virtual void Update() {
		
		// Without a WaterInteractions child, water state is worked out from the global water
		// level. The player is in water when the feet (position.y) are below it, and underwater
		// when the head is. For example, with y 0, height 2 and center.y 1, the head is at 2; a
		// level of 1.5 means in water but not underwater.
		if(waterScript != null) {
			inWater = waterScript.inWater;
			underWater = waterScript.underWater;
		} else if (LevelStatus.underwaterScript != null) {
			inWater = t.position.y < LevelStatus.underwaterScript.waterLevel;
			underWater = t.position.y + controller.height * 0.5f + controller.center.y < LevelStatus.underwaterScript.waterLevel;
		}
		
		if(footprintsScript != null) {
			footprintsScript.inWater = inWater;
			footprintsScript.underWater = underWater;
		}
		
		// Effects over time are applied only while the player is alive and no fade is running, and
		// only while the GUI is shown or a dialog or shop is open.
		if(playerHealth.hitPoints > 0 && !isDead && !GameStatus.fade) {
			if(LevelStatus.pauseMenu.hideGUI == false || LevelStatus.pauseMenu.showDialog == true || LevelStatus.pauseMenu.showShop == true) {
				if(playerHealth.infected) Infection();
				// UnderwaterDamage also performs health regeneration, so it must run whenever
				// either feature is on.
				if(playerHealth.regenerateHealth || playerHealth.underwaterDamage) UnderwaterDamage();
				if(playerHealth.hungerDamage) HungerDamage();
			}
		}
		
		if(inventory.Length > 0) UpdateInventory();
	
	}
	
	public virtual void LateUpdate() {
		UpdateGUI();
	}
	
	/// <summary>
	/// Yielding a bool only waits one frame; Unity does not treat the value as a condition.
	/// </summary>
	public virtual IEnumerator SelectInventory() {
		yield return Time.timeSinceLevelLoad > 0;
		SelectNextInventory();
	}
	
	/// <summary>
	/// Only indexes above the array are rejected. If the slot currently shown is empty, the display
	/// switches to the slot that just received items.
	/// </summary>
	public virtual void FoundItem(int index, int numFound) {
		
		if(inventory.Length > index) {
			if(inventory[currentInventory].amount <= 0) currentInventory = index;
			inventory[index].amount += numFound;
			GameStatus.itemsFound += numFound;
			InfoText(LeanLocalization.GetTranslationText(inventory[index].inventoryName) + " " + LeanLocalization.GetTranslationText("found"));
			SendMessage("GetItem", SendMessageOptions.DontRequireReceiver);
		}
		
	}
	
	public virtual void LevelCompleted() {
		StartCoroutine(levelStateMachine.LevelCompleted());
	}
	
	/// <summary>
	/// The sound is skipped if one is still playing, so fast weapon switching does not stack clips.
	/// </summary>
	public virtual void WeaponChanged() {
		
		if(weapons[currentWeapon].weaponChangeSound != null && weaponChangeSource != null && !weaponChangeSource.isPlaying) {
			weaponChangeSource.clip = weapons[currentWeapon].weaponChangeSound;
			weaponChangeSource.volume = vol;
			weaponChangeSource.Play();
		}
			
	}
	
	public virtual void Path(List<Vector3> p) {
		path = p;
	}
	
	/// <summary>
	/// Damage is ignored after death and while the GUI is hidden, unless a dialog or shop is open.
	/// </summary>
	public virtual void ApplyDamage(DamageInfo damageInfo) {
		
		if(playerHealth.hitPoints <= 0 || isDead) return;
		if(LevelStatus.pauseMenu.hideGUI && !LevelStatus.pauseMenu.showDialog && !LevelStatus.pauseMenu.showShop) return;
		
		// Armor absorbs 65% of strikes, 80% of bullets and 50% of explosions. Other damage types
		// do not touch armor.
		float armorValue = (damageInfo.damageType == DamageType.Strike || damageInfo.damageType == DamageType.InfectedStrike) ? damageInfo.damage * 0.65f :
						damageInfo.damageType == DamageType.Bullet ? damageInfo.damage * 0.8f :
						damageInfo.damageType == DamageType.Explosion ? damageInfo.damage * 0.5f :
						0.0f;
		
		// Armor can go negative here before it is clamped. For example, with armor 50, a 100
		// bullet brings armor to -30; hasArmor becomes false below, so health then takes the full
		// 100 instead of 20.
		playerHealth.armor -= armorValue;
		
		if(playerHealth.hasArmor && playerHealth.armor <= 0) {
			playerHealth.hasArmor = false;
			if(playerHealth.armorObject != null) playerHealth.armorObject.SetActive(false);
		}
		
		// While armor holds, health takes the remaining share (35%, 20% or 50%); with no armor
		// left it takes the full damage. A 100 bullet on an armored player lowers health by 20.
		playerHealth.hitPoints -= (playerHealth.hasArmor && playerHealth.armor >= 0) 
							? (damageInfo.damageType == DamageType.Strike || damageInfo.damageType == DamageType.InfectedStrike) ? damageInfo.damage * 0.35f :
							  damageInfo.damageType == DamageType.Bullet ? damageInfo.damage * 0.2f :
							  damageInfo.damageType == DamageType.Explosion ? damageInfo.damage * 0.5f :
							  damageInfo.damage
							: damageInfo.damage;
		
		playerHealth.hitPoints = Mathf.Clamp(playerHealth.hitPoints, 0.0f, playerHealth.maximumHitPoints);
		playerHealth.armor = Mathf.Clamp(playerHealth.armor, 0.0f, playerHealth.maxArmor);
		
		// Infectious damage sets the infected flag. The message is shown only on the first
		// infection.
		if(damageInfo.damageType == DamageType.InfectedStrike || damageInfo.damageType == DamageType.Infection) {
			if(!playerHealth.infected) InfoText("You are infected!");
			playerHealth.infected = true;
		}
		
		// A hit counts as heavy when health falls under 30% of maximum or the hit is larger than
		// 30% of maximum. With a maximum of 100, a 31 hit is heavy. The matching pain clip plays,
		// and the next voice clip is held back for 2 to 3 clip lengths.
		if(playerHealth.hitPoints < playerHealth.maximumHitPoints * 0.3f || damageInfo.damage > playerHealth.maximumHitPoints * 0.3f) {
			damageInfo.heavyDamage = true;
			if(playerHealth.painBig != null && Time.time > gotHitTimer && !underWater) {
				au.PlayOneShot(playerHealth.painBig, vol);
				gotHitTimer = Time.time + UnityEngine.Random.Range(playerHealth.painBig.length*2, playerHealth.painBig.length*3);
			}
		} else {
			damageInfo.heavyDamage = false;
			if(playerHealth.painLittle != null && Time.time > gotHitTimer && !underWater) {
				au.PlayOneShot(playerHealth.painLittle, vol);
				gotHitTimer = Time.time + UnityEngine.Random.Range(playerHealth.painLittle.length*2, playerHealth.painLittle.length*3);
			}
		}
		
		if(playerHealth.hitPoints <= 0) StartCoroutine(Die(damageInfo));
		else {
			// The damage animation is skipped while on a ladder or when the hit has no direction.
			if(!cm.ladderClimbing && damageInfo.direction != Vector3.zero) SendMessage("PlayDamageAnim", damageInfo, SendMessageOptions.DontRequireReceiver);
			// The muffled damage audio starts on heavy hits, or when health is under twice the hit
			// size.
			if(playerHealth.hitPoints < playerHealth.maximumHitPoints * 0.3f || damageInfo.damage > playerHealth.maximumHitPoints * 0.3f || playerHealth.hitPoints / damageInfo.damage < 2) StartCoroutine(DamageAudioFX(damageInfo));
		}
		
	}
	
	/// <summary>
	/// Health drains by infectionSpeed per second. Death is reported with zero direction, so Die
	/// skips the damage animation.
	/// </summary>
	public virtual void Infection() {
		
		playerHealth.hitPoints -= Time.deltaTime * playerHealth.infectionSpeed;
		playerHealth.hitPoints = Mathf.Clamp(playerHealth.hitPoints, 0.0f, playerHealth.maximumHitPoints);
		
		if(playerHealth.hitPoints <= 0) StartCoroutine(Die(new DamageInfo(0, Vector3.zero, DamageType.Fall, true, null)));
		
	}
	
	/// <summary>
	/// Health regenerates only when the player is not infected and neither oxygen nor food is
	/// exhausted, counting only the systems that are enabled. Otherwise, an underwater player with
	/// no oxygen loses oxigenSpeed health per second.
	/// </summary>
	public virtual void UnderwaterDamage() {
		
		if(playerHealth.regenerateHealth && !playerHealth.infected && (playerHealth.oxigenAmount > 0 || !playerHealth.underwaterDamage) && (playerHealth.foodAmount > 0 || !playerHealth.hungerDamage)) {
			playerHealth.hitPoints += Time.deltaTime * playerHealth.regeneratingSpeed;
			playerHealth.hitPoints = Mathf.Clamp(playerHealth.hitPoints, 0.0f, playerHealth.maximumHitPoints);
		} else if(underWater && playerHealth.underwaterDamage && playerHealth.oxigenAmount <= 0) {
			playerHealth.hitPoints -= Time.deltaTime * playerHealth.oxigenSpeed;
			playerHealth.hitPoints = Mathf.Clamp(playerHealth.hitPoints, 0.0f, playerHealth.maximumHitPoints);
			// Below 20% health the big gasp plays, with a pause of 2 to 3 clip lengths. Otherwise
			// the little gasp plays, with a pause of 4 to 6 clip lengths.
			if(playerHealth.gaspBig != null && playerHealth.gaspLittle != null && Time.time > gotHitTimer) {
				if(playerHealth.hitPoints < playerHealth.maximumHitPoints * 0.2f) {
					au.PlayOneShot(playerHealth.gaspBig, vol);
					gotHitTimer = Time.time + UnityEngine.Random.Range(playerHealth.gaspBig.length*2, playerHealth.gaspBig.length*3);
				} else {
					au.PlayOneShot(playerHealth.gaspLittle, vol);
					gotHitTimer = Time.time + UnityEngine.Random.Range(playerHealth.gaspLittle.length*4, playerHealth.gaspLittle.length*6);
				}
			}
			if(playerHealth.hitPoints <= 0) StartCoroutine(Die(new DamageInfo(0, Vector3.zero, DamageType.Water, true, null)));
		}
		
		// While submerged, oxygen drains and currAmount keeps the last underwater value.
		if(underWater && playerHealth.underwaterDamage && playerHealth.oxigenAmount > 0) {
			playerHealth.oxigenAmount -= Time.deltaTime * playerHealth.oxigenSpeed;
			playerHealth.oxigenAmount = Mathf.Clamp(playerHealth.oxigenAmount, 0.0f, playerHealth.maxOxigenAmount);
			playerHealth.currAmount = playerHealth.oxigenAmount;
		} else if(!underWater && playerHealth.underwaterDamage) {
			if(playerHealth.breathSound != null && playerHealth.currAmount == playerHealth.oxigenAmount && playerHealth.oxigenAmount < playerHealth.maxOxigenAmount * 0.9f) au.PlayOneShot(playerHealth.breathSound, vol);
			playerHealth.oxigenAmount += Time.deltaTime * 40;
			playerHealth.oxigenAmount = Mathf.Clamp(playerHealth.oxigenAmount, 0.0f, playerHealth.maxOxigenAmount);
		}
		
	}
	
	/// <summary>
	/// When food is at zero, hit points change by foodSpeed × 2 per second and death is checked.
	/// Otherwise food itself changes by foodSpeed per second, clamped to its range.
	/// </summary>
	public virtual void HungerDamage() {
		
		if(playerHealth.hungerDamage && playerHealth.foodAmount <= 0) {
			playerHealth.hitPoints += Time.deltaTime * playerHealth.foodSpeed * 2;
			playerHealth.hitPoints = Mathf.Clamp(playerHealth.hitPoints, 0.0f, playerHealth.maximumHitPoints);
			if(playerHealth.hitPoints <= 0) StartCoroutine(Die(new DamageInfo(0, Vector3.zero, DamageType.Fall, true, null)));
		}
		
		if(playerHealth.hungerDamage && playerHealth.foodAmount > 0) {
			playerHealth.foodAmount += Time.deltaTime * playerHealth.foodSpeed;
			playerHealth.foodAmount = Mathf.Clamp(playerHealth.foodAmount, 0.0f, playerHealth.maxFoodAmount);
		}
		
	}

	/// <summary>
	/// Silences the world after a hit and plays a looping damage or explosion sound instead. After
	/// a 0.2 s delay the listener volume drops to 0. Each qualifying hit starts another instance,
	/// and all instances write the same currListenerVolume and currFXVolume fields.
	/// </summary>
	public virtual IEnumerator DamageAudioFX(DamageInfo damageInfo) {
		
		if(playerHealth.damageFX == null || playerHealth.explosionFX == null) yield break;
		
		playerHealth.explosion = damageInfo.damageType == DamageType.Explosion;
		
		yield return new WaitForSeconds(0.2f);
		playerHealth.currListenerVolume = 0;
		playerHealth.currFXVolume = vol * GameStatus.listenerVolume;
		
		float silenceTimeout = Time.time + 5;
		while(true) {
			
			// Recovery starts when health regeneration is off, or when health is above 30%, at
			// zero, or the player is dead. Until then the world stays silent.
			if(playerHealth.regenerateHealth && (playerHealth.hitPoints > playerHealth.maximumHitPoints * 0.3f || playerHealth.hitPoints <= 0 || isDead) || !playerHealth.regenerateHealth) {
				
				// For the first 5 seconds the listener stays muted. After that it eases back
				// towards the global volume while the damage sound fades out.
				playerHealth.currListenerVolume = Time.time < silenceTimeout ? 0 : Mathf.Lerp(playerHealth.currListenerVolume, GameStatus.listenerVolume, Time.deltaTime * 0.1f);
				playerHealth.currFXVolume = Mathf.Lerp(playerHealth.currFXVolume, 0, Time.deltaTime * 0.12f);
				
				// The effect ends once the listener is back to 95% of the global volume, or on
				// death. The volume is then restored and the loop stopped.
				if(playerHealth.currListenerVolume > GameStatus.listenerVolume * 0.95f || playerHealth.hitPoints <= 0 || isDead) {
					AudioListener.volume = GameStatus.listenerVolume;
					playerHealth.damageFXau.volume = 0;
					playerHealth.damageFXau.Stop();
					PlayerSpeech.playing = false;
					yield break;
				}
				
			}			
			
			// In third-person view the world keeps full volume and the damage sound is muted.
			AudioListener.volume = tpsCam != null && tpsCam.startThirdPerson ? GameStatus.listenerVolume : playerHealth.currListenerVolume;
			playerHealth.damageFXau.volume = tpsCam != null && tpsCam.startThirdPerson ? 0 : playerHealth.currFXVolume;
			
			playerHealth.damageFXau.clip = !playerHealth.explosion ? playerHealth.damageFX : playerHealth.explosionFX;
			// Nothing is started while time is frozen, so a paused game does not restart the loop.
			if(Time.timeScale != 0 && !playerHealth.damageFXau.isPlaying) playerHealth.damageFXau.Play();
			PlayerSpeech.playing = true;
			
			yield return null;
		} 
		
	}
	
	/// <summary>
	/// The isDead guard makes extra calls do nothing until respawn finishes. isDead is cleared only
	/// at the very end, so ApplyDamage ignores hits for the whole sequence.
	/// </summary>
	public virtual IEnumerator Die(DamageInfo damageInfo) {
		
		if(!isDead) {
			
			isDead = true;
			playerHealth.lives--;
			
			GameStatus.playerDeaths++;

			// Plays a random death clip at pitch 0.95 to 1.05, unless the player is underwater.
			if(playerHealth.dieSound.Length != 0 && !underWater) LevelStatus.PlayAudioClip(playerHealth.dieSound[UnityEngine.Random.Range(0, playerHealth.dieSound.Length)], 1, UnityEngine.Random.Range(0.95f, 1.05f), t.position, vol);
			
			InfoText("You are dead");
			
			if(damageInfo.damageType != DamageType.Explosion && damageInfo.direction != Vector3.zero) {
				SendMessage("PlayDamageAnim", damageInfo, SendMessageOptions.DontRequireReceiver);
				yield return new WaitForSeconds(deathTime);
			}
			
			HidePlayer(true);
			
			if(controller != null) controller.detectCollisions = false;
			
			Transform deadTransform = null;
			// In first person the corpse is spawned raised by deadOffsetY. In third person it is
			// spawned at the player and its bones are copied from the live body. The camera then
			// moves to the corpse's TPSCamera, so the corpse needs one.
			if(playerHealth.deadReplacement != null) {
				if(fpsAnim != null) {
					deadTransform = Spawner.Spawn(playerHealth.deadReplacement.gameObject, t.position +  Vector3.up * playerHealth.deadOffsetY, t.rotation).GetComponent<Transform>();
					deadTransform.BroadcastMessage("SwitchView", false, SendMessageOptions.DontRequireReceiver);
				} else {
					deadTransform = Spawner.Spawn(playerHealth.deadReplacement.gameObject, t.position, t.rotation).GetComponent<Transform>();
					deadTransform.BroadcastMessage("SwitchView", tpsCam.startThirdPerson, SendMessageOptions.DontRequireReceiver);
					CopyTransformsRecurse(t, deadTransform);
				}
				deadTransform.BroadcastMessage("SelectWeapon", currentWeapon, SendMessageOptions.DontRequireReceiver);
				levelStateMachine.ChangeCamera(deadTransform.GetComponentInChildren<TPSCamera>().transform);
				if(playerHealth.armorObject != null) {
					// The armor piece on the corpse is found by a path built from the corpse and
					// armor object names, and shown only if the player still had armor.
					GameObject go = GameObject.Find(deadTransform.name + "/" + playerHealth.armorObject.name);
					if(go != null) go.SetActive(playerHealth.hasArmor);
				}
				// On the final death the corpse's timed destructor is removed, so the corpse stays
				// for the game-over screen.
				if(playerHealth.lives <= 0 && deadTransform.GetComponent<TimedObjectDestructor>() != null) Destroy(deadTransform.GetComponent<TimedObjectDestructor>());
			}
			
			LevelStatus.pauseMenu.CloseAll();
			LevelStatus.pauseMenu.LockCursor(true);
			LevelStatus.pauseMenu.HideGUI(true);
			
			if(playerHealth.deathSlowsTime) timeScaler.timeMultiplier = 0.25f;
			
			// The player is moved to the respawn point while hidden. Only the yaw is taken from
			// the respawn point; pitch and roll keep their current values.
			t.position = Respawn.currentRespawn.transform.position;
			float ry = Respawn.currentRespawn.transform.rotation.eulerAngles.y;
			Quaternion _rotation = t.rotation;
			Vector3 _euler = _rotation.eulerAngles;
			_euler.y = ry;
			_rotation.eulerAngles = _euler;
			t.rotation = _rotation;
			
			if(playerHealth.lives <= 0) {
				StartCoroutine(LevelStatus.pauseMenu.GameOver(true));
				yield break;
			}
			
			yield return new WaitForSeconds(playerHealth.deadTime);
			
			// Before the respawn, the respawn point's additional level is loaded if it and the
			// current additional level are both set and they differ.
			if(!GameStatus.fade && Respawn.currentRespawn.additionalLevel != String.Empty && GameStatus.addLevel != String.Empty && Respawn.currentRespawn.additionalLevel != GameStatus.addLevel) yield return StartCoroutine(levelStateMachine.LoadAdditionalLevel(Respawn.currentRespawn.additionalLevel));
			
			HidePlayer(false);
			
			if(controller != null) controller.detectCollisions = true;
			
			LevelStatus.pauseMenu.HideGUI(false);
			
			if(playerHealth.deathSlowsTime) timeScaler.timeMultiplier = 1;
			
			InfoText("One life used");
			
			// Health, oxygen and food are refilled and infection is cleared. Armor is left as it
			// was.
			playerHealth.hitPoints = playerHealth.maximumHitPoints;
			playerHealth.oxigenAmount = playerHealth.maxOxigenAmount;
			playerHealth.foodAmount = playerHealth.maxFoodAmount;
			playerHealth.infected = false;
			
			BroadcastMessage("IsDead");
			BroadcastMessage("SelectCurrentWeapon", currentWeapon);
			
			// The AI zone, indoor and cave sound state and water level are taken from the respawn
			// point. This keeps the environment in line with where the player reappears.
			LevelStatus.aiZone = Respawn.currentRespawn.aiZone;
			LevelStatus.skySystem.soundsScript.inHouse = Respawn.currentRespawn.inHouse;
			LevelStatus.skySystem.caves = Respawn.currentRespawn.caves;
			LevelStatus.skySystem.soundsScript.SetInHouseEffect();
			LevelStatus.underwaterScript.waterLevel = Respawn.currentRespawn.waterLevel;
			levelStateMachine.ChangeCamera(camTransform);
			
			if(deadTransform != null) Spawner.Destroy(deadTransform.gameObject);
			
			StartCoroutine(Respawn.currentRespawn.FireEffect());
			
			isDead = false;
			
		}
		
	}
	
	/// <summary>
	/// Does nothing while time is frozen, so the HUD holds its last state during pause.
	/// </summary>
	public virtual void UpdateGUI() {
		
		if(Time.deltaTime == 0 || Time.timeScale == 0) return;
		
		// The scope overlay shows only while the current weapon is in scope and has a scope
		// texture, and only while the HUD is visible and the player is alive.
		if(playerGUI.scopeGUI != null && weapons[currentWeapon].weapon != null && weapons[currentWeapon].weapon.scopeTexture != null && weapons[currentWeapon].weapon.inScope && !LevelStatus.pauseMenu.hideGUI && !isDead) {
			playerGUI.scopeGUI.enabled = true;
			playerGUI.scopeGUI.texture = weapons[currentWeapon].weapon.scopeTexture;
			playerGUI.scopeGUI.pixelInset = new Rect(-playerGUI.scopeGUI.pixelInset.width / 2, -playerGUI.scopeGUI.pixelInset.height / 2, Screen.height * playerGUI.scopeAspect * 1.1f, Screen.height * 1.1f);
			// While shooting, the overlay follows the point 0.3 units ahead of the sight target,
			// limited to 0.45–0.55 of the viewport; for example, x 0.6 becomes 0.55. Otherwise it
			// eases back to its rest position at a rate of 12 per second. fpsAnim is preferred, so
			// without it tpsAnim must exist.
			if(fpsAnim != null ? fpsAnim.shoot : tpsAnim.shoot) {
				Transform tt = weapons[currentWeapon].weapon.sightTarget;
				Vector3 direction = tt.TransformDirection(Vector3.forward);
				playerGUI.scopeGUI.transform.position = Camera.main.WorldToViewportPoint(tt.position + direction * 0.3f);
				Vector3 scopePos = playerGUI.scopeGUI.transform.position;
				scopePos.x = Mathf.Clamp(scopePos.x, 0.45f, 0.55f);
				scopePos.y = Mathf.Clamp(scopePos.y, 0.45f, 0.55f);
				scopePos.z = playerGUI.scopePosition.z;
				playerGUI.scopeGUI.transform.position = scopePos;
			} else {
				playerGUI.scopeGUI.transform.position = Vector3.Lerp(playerGUI.scopeGUI.transform.position, playerGUI.scopePosition, Time.deltaTime * 12);
			}
		} else if(playerGUI.scopeGUI != null && playerGUI.scopeGUI.enabled) {
			playerGUI.scopeGUI.transform.position = playerGUI.scopePosition;
			playerGUI.scopeGUI.enabled = false;
		}
		
		if(playerGUI.crosshairGUI != null) {
			playerGUI.crosshairGUI.texture = weapons[currentWeapon].crosshairTexture;
			// With auto-aim on, the crosshair shows only when the auto-aim target is in front of
			// the camera (positive local z).
			if(!LevelStatus.pauseMenu.hideGUI && !isDead) playerGUI.crosshairGUI.enabled = !PlayerSpeech.autoAim || PlayerSpeech.enemy != null && camTransform.InverseTransformPoint(PlayerSpeech.enemy.position).z > 0;
		}
		
		if(playerGUI.weaponGUI != null) playerGUI.weaponGUI.texture = weapons[currentWeapon].weaponTexture;
		
		// These lines read inventory[currentInventory] with no length check, so any assigned
		// inventory HUD element needs at least one slot. An empty slot blanks its display.
		if(playerGUI.inventoryGUI != null) playerGUI.inventoryGUI.texture = inventory[currentInventory].amount <= 0 ? null : inventory[currentInventory].inventoryTexture;
		if(playerGUI.invNameGUI != null) playerGUI.invNameGUI.text = inventory[currentInventory].amount <= 0 ? string.Empty : inventory[currentInventory].inventoryName;
		if(playerGUI.invAmountGUI != null) playerGUI.invAmountGUI.text = inventory[currentInventory].amount <= 0 ? string.Empty : inventory[currentInventory].amount.ToString();
		if(playerGUI.invPointsGUI != null) playerGUI.invPointsGUI.text = inventory[currentInventory].amount <= 0 ? string.Empty : inventory[currentInventory].points.ToString();
		
		playerHealth.healthFraction = Mathf.Clamp01(playerHealth.hitPoints / playerHealth.maximumHitPoints);
		playerHealth.foodFraction = Mathf.Clamp01(playerHealth.foodAmount / playerHealth.maxFoodAmount);
		playerHealth.armorFraction = Mathf.Clamp01(playerHealth.armor / playerHealth.maxArmor);
		float oxigenFraction = Mathf.Clamp01(playerHealth.oxigenAmount / playerHealth.maxOxigenAmount);
		
		// Bar width is the configured full width times the fraction. For example, a width of 200
		// at 40% health gives 80 pixels.
		if(playerGUI.healthGUI != null) {
			Rect healthInset = playerGUI.healthGUI.pixelInset;
			healthInset.xMax = healthInset.xMin + LevelStatus.pauseMenu.healthGUIWidth * playerHealth.healthFraction;
			playerGUI.healthGUI.pixelInset = healthInset;
			playerGUI.healthGUI.texture = !playerHealth.infected ? playerHealth.healthTexture : playerHealth.infectedTexture;
		}
		
		// The oxygen bar is shown while underwater and also while oxygen is still refilling after
		// surfacing.
		if(playerGUI.oxigenGUI != null && (underWater || playerHealth.oxigenAmount < playerHealth.maxOxigenAmount) && !LevelStatus.pauseMenu.hideGUI && !isDead) {
			if(playerGUI.oxigenFadeGUI != null) playerGUI.oxigenFadeGUI.Fade(true);
			else playerGUI.oxigenGUI.enabled = true;
			Rect oxigenInset = playerGUI.oxigenGUI.pixelInset;
			oxigenInset.xMax = oxigenInset.xMin + LevelStatus.pauseMenu.oxigenGUIWidth * oxigenFraction;
			playerGUI.oxigenGUI.pixelInset = oxigenInset;
		} else {
			if(playerGUI.oxigenGUI != null) if(playerGUI.oxigenFadeGUI != null) playerGUI.oxigenFadeGUI.Fade(false); else playerGUI.oxigenGUI.enabled = false;
		}
		
		if(playerGUI.foodGUI != null && playerHealth.hungerDamage && !LevelStatus.pauseMenu.hideGUI && !isDead) {
			if(playerGUI.foodFadeGUI != null) playerGUI.foodFadeGUI.Fade(true);
			else playerGUI.foodGUI.enabled = true;
			Rect foodInset = playerGUI.foodGUI.pixelInset;
			foodInset.xMax = foodInset.xMin + LevelStatus.pauseMenu.foodGUIWidth * playerHealth.foodFraction;
			playerGUI.foodGUI.pixelInset = foodInset;
		} else {
			if(playerGUI.foodGUI != null) if(playerGUI.foodFadeGUI != null) playerGUI.foodFadeGUI.Fade(false); else playerGUI.foodGUI.enabled = false;
		}
		
		if(playerGUI.armorGUI != null && playerHealth.hasArmor && !LevelStatus.pauseMenu.hideGUI && !isDead) {
			playerGUI.armorGUI.enabled = true;
			Rect armorInset = playerGUI.armorGUI.pixelInset;
			armorInset.xMax = armorInset.xMin + LevelStatus.pauseMenu.armorGUIWidth * playerHealth.armorFraction;
			playerGUI.armorGUI.pixelInset = armorInset;
		} else {
			if(playerGUI.armorGUI != null) playerGUI.armorGUI.enabled = false;
		}
		
		if(playerGUI.livesGUI != null) playerGUI.livesGUI.text = playerHealth.lives <= 0 ? string.Empty : playerHealth.lives.ToString();
		
		if(playerGUI.burstModeGUI != null) playerGUI.burstModeGUI.text = weapons[currentWeapon].weapon != null ? LeanLocalization.GetTranslationText(weapons[currentWeapon].weapon.burstMode.ToString()) : string.Empty;
		
		// A "*" stands in for the bullet count when the clip is empty, spare clips remain, and the
		// weapon is active.
		if(playerGUI.bulletsLeftGUI != null) playerGUI.bulletsLeftGUI.text = weapons[currentWeapon].weapon != null ? (weapons[currentWeapon].weapon.bulletsLeft == 0 && weapons[currentWeapon].weapon.clips > 0 && weapons[currentWeapon].weapon.gameObject.activeInHierarchy ? "*" : weapons[currentWeapon].weapon.GetBulletsLeft().ToString()) : String.Empty;
		if(playerGUI.clipsGUI != null) playerGUI.clipsGUI.text = weapons[currentWeapon].weapon != null ? weapons[currentWeapon].weapon.GetClips().ToString() : String.Empty;
		
		// Counters at zero or below are shown as blank text.
		if(playerGUI.itemsGUI != null) playerGUI.itemsGUI.text = GameStatus.itemsFound <= 0 ? string.Empty : GameStatus.itemsFound.ToString();
		if(playerGUI.enemiesGUI != null) playerGUI.enemiesGUI.text = GameStatus.enemiesKilled <= 0 ? string.Empty : playerGUI.enemies + " " + GameStatus.enemiesKilled;
		if(playerGUI.bossesGUI != null) playerGUI.bossesGUI.text = GameStatus.bossesKilled <= 0 ? string.Empty : playerGUI.bosses + " " + GameStatus.bossesKilled;
		if(playerGUI.scoreGUI != null) playerGUI.scoreGUI.text = GameStatus.levelScore <= 0 ? string.Empty : playerGUI.score + " " + GameStatus.levelScore;
		
	}
	
	/// <summary>
	/// Browsing works only while the inventory element is active. The use button works even when it
	/// is hidden.
	/// </summary>
	public virtual void UpdateInventory() {
		
		inventoryShown = playerGUI.inventoryGUI != null && playerGUI.inventoryGUI.gameObject.activeSelf;
		
		// Moves to the nearest non-empty slot after the current one. The flag stops further
		// matches once one is found, and the search does not wrap round. If nothing is found, the
		// selection stays.
		if(inventoryShown && (!joystickAxe5 && Input.GetAxis("JoystickAxe5") > 0.5f || Input.GetButtonDown("NextItem") || nextInventory)) {
			joystickAxe5 = true;
			nextInventory = true;
			for(int i = currentInventory+1; i < inventory.Length; i++) if(nextInventory && inventory[i].amount > 0) {
				currentInventory = i;
				nextInventory = false;
			}
			nextInventory = false;
		} else if(inventoryShown && (!joystickAxe5 && Input.GetAxis("JoystickAxe5") < -0.5f || Input.GetButtonDown("PreviousItem") || previousInventory)) {
			joystickAxe5 = true;
			previousInventory = true;
			for(int i = currentInventory-1; i >= 0; i--) if(previousInventory && inventory[i].amount > 0) {
				currentInventory = i;
				previousInventory = false;
			}
			previousInventory = false;
		} else {
			if(joystickAxe5 && Input.GetAxis("JoystickAxe5") == 0) joystickAxe5 = false;
		}
		
		// Each use first checks what kind of item the selected slot holds. Only health bags, food
		// and drugs do anything.
		if(!isDead && ((inventoryShown && (!joystickAxe6 && Input.GetAxis("JoystickAxe6") > 0.5f || useInventory) || Input.GetButtonDown("UseInventory")))) {
			
			joystickAxe6 = true;
			
			if(inventory[currentInventory].inventoryType == PickupType.HealthBag) {
				// Healing needs health more than 1 below maximum, and gives nothing while oxygen
				// or food is at zero. It is capped at the missing health: maximum 100, health 70
				// and a 50-point bag heal 30 and leave 20 points in the bag.
				if(inventory[currentInventory].amount > 0 && playerHealth.hitPoints < playerHealth.maximumHitPoints-1) {
					int healthAmount = (playerHealth.oxigenAmount > 0 && playerHealth.foodAmount > 0) ? inventory[currentInventory].points : 0;
					healthAmount = Mathf.Min(healthAmount , Mathf.RoundToInt(playerHealth.maximumHitPoints - playerHealth.hitPoints));
					
					if(healthAmount > 0) {
						InfoText(LeanLocalization.GetTranslationText("Health") + " + " + healthAmount);
						// The GetHealth message is sent only for a big heal: at least half of
						// maximum was missing and the heal is at least 10% of maximum.
						if(playerHealth.maximumHitPoints - playerHealth.hitPoints >= playerHealth.maximumHitPoints * 0.5f && healthAmount >= playerHealth.maximumHitPoints * 0.1f ) SendMessage("GetHealth", SendMessageOptions.DontRequireReceiver);
						playerHealth.hitPoints += healthAmount;
						playerHealth.hitPoints = Mathf.Min(playerHealth.hitPoints, playerHealth.maximumHitPoints);
						// Healing to within 1 of maximum also cures infection.
						if(playerHealth.hitPoints+1 >= playerHealth.maximumHitPoints) playerHealth.infected = false;
						inventory[currentInventory].points -= healthAmount;
						if(inventory[currentInventory].points <= 0) {
							inventory[currentInventory].points = (int)inventory[currentInventory].maxPoints;
							inventory[currentInventory].amount--;
							SelectNextInventory();
						}
					}
				}
			}
			
			else if(inventory[currentInventory].inventoryType == PickupType.Food) {
				// Eating restores up to the missing food. An infection roll may infect the player
				// instead of giving the starving bonus of 10% maximum health.
				if(inventory[currentInventory].amount > 0 && playerHealth.foodAmount < playerHealth.maxFoodAmount-1) {
					int pillsAmount = Mathf.Min(inventory[currentInventory].points , Mathf.RoundToInt(playerHealth.maxFoodAmount - playerHealth.foodAmount));
					InfoText(LeanLocalization.GetTranslationText("Hunger") + " - " + pillsAmount);
					SendMessage("GetFood", SendMessageOptions.DontRequireReceiver);
					
					bool probability = false;
					if(inventory[currentInventory].infectionProbability > 0) {
						probability = UnityEngine.Random.value <= inventory[currentInventory].infectionProbability;
						if(probability) ApplyDamage(new DamageInfo(2, Vector3.zero, DamageType.Infection, false, null));
					}
					
					if(!probability && playerHealth.foodAmount <= 0) {
						playerHealth.hitPoints += playerHealth.maximumHitPoints * 0.1f;
						playerHealth.hitPoints = Mathf.Min(playerHealth.hitPoints, playerHealth.maximumHitPoints);
					}
					
					playerHealth.foodAmount += pillsAmount;
					playerHealth.foodAmount = Mathf.Min(playerHealth.foodAmount, playerHealth.maxFoodAmount);
					inventory[currentInventory].points -= pillsAmount;
					if(inventory[currentInventory].points <= 0) {
						inventory[currentInventory].points = (int)inventory[currentInventory].maxPoints;
						inventory[currentInventory].amount--;
						SelectNextInventory();
					}
				}
			}
			
			else if(inventory[currentInventory].inventoryType == PickupType.Drugs && inventory[currentInventory].amount > 0) StartCoroutine(UseDrugs());
			
			// The request is cleared even if nothing could be used, so it does not fire again next
			// frame.
			useInventory = false;
			
		} else {
			if(joystickAxe6 && Input.GetAxis("JoystickAxe6") == 0) joystickAxe6 = false;
		}
		
	}
	
	/// <summary>
	/// Does nothing when time is already altered, for example while drugs are active or a death
	/// slowdown is running. One whole unit is used up regardless of its remaining points.
	/// </summary>
	public virtual IEnumerator UseDrugs() {
		
		if(timeScaler == null || timeScaler.timeMultiplier != 1) yield break;
		
		InfoText(LeanLocalization.GetTranslationText(inventory[currentInventory].inventoryName) + " " + LeanLocalization.GetTranslationText("used"));
		SendMessage("GetFood", SendMessageOptions.DontRequireReceiver);
		
		int pillsAmount = Mathf.Min(inventory[currentInventory].points, Mathf.RoundToInt(playerHealth.maxFoodAmount - playerHealth.foodAmount));
		
		bool probability = false;
		if(inventory[currentInventory].infectionProbability > 0) {
			probability = UnityEngine.Random.value <= inventory[currentInventory].infectionProbability;
			if(probability) ApplyDamage(new DamageInfo(2, Vector3.zero, DamageType.Infection, false, null));
		}
		
		if(!probability && playerHealth.foodAmount <= 0) {
			playerHealth.hitPoints += playerHealth.maximumHitPoints * 0.1f;
			playerHealth.hitPoints = Mathf.Min(playerHealth.hitPoints, playerHealth.maximumHitPoints);
		}
		
		playerHealth.foodAmount += pillsAmount;
		playerHealth.foodAmount = Mathf.Min(playerHealth.foodAmount, playerHealth.maxFoodAmount);
		inventory[currentInventory].amount--;
		SelectNextInventory();
		
		DrugEffects(true);
		// drugsEndTime is measured in scaled Time.time, so slowed time stretches the effect over
		// more real seconds.
		drugsEndTime = Time.time + 15;
		
		while(Time.time < drugsEndTime) {
			
			// During an intro the effect is switched off, and the end time moves forward by each
			// frame's delta so the intro does not use up the duration. The second branch puts the
			// effect back once the intro is over.
			if(LevelStatus.introIsPlaying) {
				if(timeScaler.timeMultiplier == 1) Time.timeScale = 1;
				DrugEffects(false);
				drugsEndTime += Time.deltaTime;
			}
			else if(!usingDrugs && timeScaler.timeMultiplier == 1) {
				DrugEffects(true);
				Time.timeScale = 0.25f;
			}
			
			yield return null;
		}
		
		DrugEffects(false);
		
	}
	
	/// <summary>
	/// Switching off when nothing is active returns early. This leaves any timeMultiplier set
	/// elsewhere, such as by Die, untouched.
	/// </summary>
	public virtual void DrugEffects(bool use) {
		
		if(!use && !usingDrugs) return;
		
		timeScaler.timeMultiplier = use ? 0.25f : 1;
		
		for(int i = 0; i < drugsEffects.Count; i++) drugsEffects[i].enabled = use && GameStatus.enableEffects;
		
		usingDrugs = use;
		
	}
	
	/// <summary>
	/// Setting the end time to 0 ends the UseDrugs loop on its next frame. Its final
	/// DrugEffects(false) then returns early, because usingDrugs is already false.
	/// </summary>
	public virtual void StopDrugs() {
		
		drugsEndTime = 0;
		
		for(int i = 0; i < drugsEffects.Count; i++) drugsEffects[i].enabled = false;
		
		timeScaler.timeMultiplier = 1;
		
		usingDrugs = false;
		
	}
	
	/// <summary>
	/// Runs only when the selected slot holds exactly 0 items. It first looks forward from the
	/// current slot, then backward, and keeps the selection if every slot is empty. With amounts
	/// [2,0,0] and slot 1 selected, it ends on slot 0.
	/// </summary>
	public virtual void SelectNextInventory() {
		
		if(inventory[currentInventory].amount == 0) {
			for(int i = currentInventory; i < inventory.Length; i++) if(inventory[i].amount > 0) {
				currentInventory = i;
				return;
			}
			for(int i = currentInventory; i >= 0; i--) if(inventory[i].amount > 0) {
				currentInventory = i;
				break;
			}
		}
		
	}
	
	/// <summary>
	/// Adds up the amounts of every slot of the given type, since a type may occupy several slots.
	/// </summary>
	public virtual int GetInventoryCount(PickupType invType) {
		
		int amount = 0;
		foreach(Inventory _inventory in inventory) if(_inventory.inventoryType == invType) amount += _inventory.amount;
		return amount;
		
	}
	
	/// <summary>
	/// These three entry points only set a request, and only while the inventory is shown.
	/// UpdateInventory acts on the request.
	/// </summary>
	public virtual void NextInventory() {
		if(inventoryShown) nextInventory = true;
	}
	
	public virtual void PreviousInventory() {
		if(inventoryShown) previousInventory = true;
	}
	
	public virtual void UseInventory() {
		if(inventoryShown) useInventory = true;
	}

	/// <summary>
	/// Counts owned weapons that can be dropped, then subtracts one for each switch pair whose two
	/// weapons are both owned, since a pair counts as one weapon. For example, three owned
	/// droppable weapons, two of them forming a pair, give 2.
	/// </summary>
	public virtual int GetWeaponsCount() {
		
		int count = 0;
		
		for(int i = 0; i < weapons.Length; i++) if(weapons[i].hasWeapon && weapons[i].droppableWeapon != null) count++;
		
		foreach(SwitchWeapons sw in switchWeapons) if(sw.primaryWeapon != null && weapons[sw.primaryIndex].hasWeapon && sw.secondaryWeapon != null && weapons[sw.secondaryIndex].hasWeapon) count--;
		
		return count;
		
	}
	
	/// <summary>
	/// True when both indexes belong to the same switch pair.
	/// </summary>
	public virtual bool IsSameWeapon(int index, int otherIndex) {
		foreach(SwitchWeapons sw in switchWeapons) if((sw.primaryIndex == index || sw.secondaryIndex == index) && (sw.primaryIndex == otherIndex || sw.secondaryIndex == otherIndex)) return true;
		return false;
	}
	
	/// <summary>
	/// Maps either member of a switch pair to the pair's primary index. An index outside every pair
	/// is returned unchanged.
	/// </summary>
	public virtual int FindPrimary(int index) {
		foreach(SwitchWeapons sw in switchWeapons) if(sw.primaryIndex == index || sw.secondaryIndex == index) return sw.primaryIndex;
		return index;
	}
	
	/// <summary>
	/// Ownership is set for both members of every pair containing the index, but only that index's
	/// GameObject is shown or hidden. Weapons outside every pair are left unchanged.
	/// </summary>
	public virtual void ActivateWeapon(int index, bool has, bool activated) {
		
		foreach(SwitchWeapons sw in switchWeapons) if(sw.primaryIndex == index || sw.secondaryIndex == index) {
			if(sw.primaryWeapon != null) {
				weapons[sw.primaryIndex].hasWeapon = has;
				if(sw.primaryIndex == index) sw.primaryWeapon.SetActive(activated);
			}
			if(sw.secondaryWeapon != null) {
				weapons[sw.secondaryIndex].hasWeapon = has;
				if(sw.secondaryIndex == index) sw.secondaryWeapon.SetActive(activated);
			}
		}
	
	}
	
	public virtual void Drop(int index, bool doSelect) {
		
		// A weapon with no droppable prefab is never dropped. When reselecting, the last remaining
		// weapon is not dropped either.
		if(weapons[index].droppableWeapon == null || (doSelect && GetWeaponsCount() < 2)) return;
		
		ActivateWeapon(index, false, false);
		// The dropped copy takes the player's velocity plus a forward throw of 0.8 to 1.25 times
		// dropSpeed. It is emptied through SetAmount 0, and for 2 seconds it ignores the player's
		// collider so it does not hit the player at once.
		Rigidbody droppedWeapon = Spawner.Spawn(weapons[index].droppableWeapon.gameObject, weapons[index].dropPosition.position, weapons[index].dropPosition.rotation).GetComponent<Rigidbody>();
		droppedWeapon.velocity = controller.velocity + t.forward * UnityEngine.Random.Range(0.8f, 1.25f) * weapons[index].dropSpeed;
		droppedWeapon.BroadcastMessage("SetAmount", 0, SendMessageOptions.DontRequireReceiver);
		
		StartCoroutine(HandleCollisions(droppedWeapon.gameObject));
		
		if(!doSelect) return;
		
		// Selects the owned weapon with the highest index, mapped to its pair's primary.
		for(int i=0; i < weapons.Length; i++) if(weapons[i].hasWeapon) currentWeapon = i;
		currentWeapon = FindPrimary(currentWeapon);
		
		BroadcastMessage("SelectCurrentWeapon", currentWeapon);
		
	}
	
	/// <summary>
	/// Called while action is clear, it sets action for one frame and then clears it. Called while
	/// action is already set, it clears it straight away.
	/// </summary>
	public virtual IEnumerator Action() {
		
		if(action == true) {
			action = false;
			yield break;
		}
		
		action = true;
		
		yield return action;
		
		action = false;
		
	}
	
	/// <summary>
	/// The text is translated here, so callers may pass either raw keys or already translated text.
	/// The info element must carry a TimedFadeText.
	/// </summary>
	public virtual void InfoText(string text) {
		if(playerGUI.infoTextGUI != null) {
			text = LeanLocalization.GetTranslationText(text);
			playerGUI.infoTextGUI.GetComponent<TimedFadeText>().Fade(text);
		}
	}

	/// <summary>
	/// Switches every other behaviour on this object and every direct child on or off. When
	/// unhiding, the armor child is shown only if armor remains, and audio pitch is reset to 1.
	/// </summary>
	public virtual void HidePlayer(bool hide) {
		
		hidePlayer = hide;
		
		if(hide == true) coms = GetComponents<Behaviour>();
		foreach(Behaviour com in coms) if(com != this) com.enabled = !hide;
		
		for(int i = 0; i < t.childCount; i++) if(!hide && t.GetChild(i).gameObject == playerHealth.armorObject) playerHealth.armorObject.SetActive(playerHealth.hasArmor); else t.GetChild(i).gameObject.SetActive(!hide);
		
		if(!hide) foreach(AudioSource au in aus) au.pitch = 1;
		
	}
	
	/// <summary>
	/// The colliders are collected up front. After the 2 s wait the object may already be
	/// destroyed, which is why it is checked for null before collisions are restored.
	/// </summary>
	public virtual IEnumerator HandleCollisions(GameObject go) {
		
		Collider[] colliders = go.GetComponentsInChildren<Collider>();
		
		foreach(Collider c in colliders) Physics.IgnoreCollision(c, col, true);
		yield return new WaitForSeconds(2);
		
		if(go != null) foreach(Collider c in colliders) Physics.IgnoreCollision(c, col, false);
	}
	
	/// <summary>
	/// Sets canControl to false on every frame for one second, so that anything else enabling
	/// control in that time is overridden. After that, control is turned back on.
	/// </summary>
	public virtual IEnumerator EnableControl() {
		
		float endTime = Time.time + 1;
		while(Time.time < endTime) {
			cm.canControl = false;
			yield return null;
		}
		cm.canControl = true;
		
	}
	
	/// <summary>
	/// Copies the pose from one hierarchy onto another, pairing children by name, and skips
	/// children with no match. Each body is kinematic while it is placed, so physics cannot push
	/// it. It is made dynamic again afterwards, with depenetration velocity 0 and joint projection
	/// on.
	/// </summary>
	public virtual void CopyTransformsRecurse(Transform src, Transform dst) {
		
		Collider c = dst.GetComponent<Collider>();
		if(c != null) {
			if(src.gameObject.activeInHierarchy) Physics.IgnoreCollision(c, col);
			if(c.attachedRigidbody != null) {
				c.attachedRigidbody.maxDepenetrationVelocity = 0;
				c.attachedRigidbody.isKinematic = true;
				CharacterJoint jt = dst.GetComponent<CharacterJoint>();
				if(jt != null) {
					jt.enablePreprocessing = false;
					jt.enableProjection = true;
				}
			}
		}
		
		dst.position = src.position;
		dst.rotation = src.rotation;
		
		if(c != null && c.attachedRigidbody != null) c.attachedRigidbody.isKinematic = false;
		
		for(int i = 0; i < dst.childCount; i++) {
			Transform tc = dst.GetChild(i);
			Transform ts = src.Find(tc.name);
			if(ts != null) CopyTransformsRecurse(ts, tc);
		}
		
	}

}
