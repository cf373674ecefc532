/*
 * Handles a pair of bags the player picks up. Once the inventory slot at bagsInventoryIndex holds
 * any, Update slows movement through the corrections component, shows the bags and activates the
 * level or quest goal. From then on, moving, jumping, falling or climbing puts them in the hands
 * as the weapon at bagsWeaponIndex, keeping the previous weapon in currWeapon; standing still
 * selects that weapon again and sets the bags down beside the player. RemoveBags undoes all of
 * this; it runs after a finished quest through SaveBagsState, or on death through IsDead, which
 * drops a pickup where OnDisable recorded the death.
 */
using UnityEngine;
using System.Collections;

[System.Serializable, AddComponentMenu("Shooter Engine/Player/Carring The Bags")]
public class CarringTheBags : MonoBehaviour
{
	public int              bagsWeaponIndex = 7;
	public int              bagsInventoryIndex = 12;
	public Transform        leftBag;
	public Transform        rightBag;
	public Transform        leftHand;
	public Transform        rightHand;
	public GameObject       bagsItemPrefab;
	public float 			maxForwardSpeed = 1.5f;
	public float 			walkMultiplier = 1;
	[HideInInspector]
	public bool             switched;
	
	private Animation       anim;
	private Transform       t;
	private Player          player;
	private UnarmedTPSPlayerCorrections	correctionsScript;
	private UniversalGun    weapon;
	private Collider        leftStrike;
	private Collider        rightStrike;
	private int             currWeapon;
	private bool            falling;
	private bool            jump;
	private bool            carringBags;
	private Vector3         leftOrigin;
	private Vector3         rightOrigin;
	private Vector3         deathPos;
	private float           currForwardSpeed = 4;
	private float           currMultiplier = 0.5f;
	
	public void Awake()
	{
		anim = GetComponent<Animation>();
		t = transform;
		player = GetComponent<Player>();
		correctionsScript = GetComponent<UnarmedTPSPlayerCorrections>();
		// The corrections component's own speed settings are kept here, so RemoveBags can put them
		// back after the slower bag settings.
		currForwardSpeed = correctionsScript.maxForwardSpeed;
		currMultiplier = correctionsScript.walkMultiplier;
		
		leftStrike = leftBag.GetComponent<Collider>();
		rightStrike = rightBag.GetComponent<Collider>();
		leftStrike.enabled = false;
		rightStrike.enabled = false;
		
		// Parenting to the player first makes the saved local positions offsets from it; the spots
		// where the bags are set down are rebuilt from these with TransformPoint.
		leftBag.parent = t;
		rightBag.parent = t;
		leftOrigin = leftBag.localPosition;
		rightOrigin = rightBag.localPosition;
		
		leftBag.gameObject.SetActive(false);
		rightBag.gameObject.SetActive(false);
	}
	
	public void Update()
	{
		// Runs once per pickup, because switched stays true until RemoveBags or SaveBagsState
		// clears it.
		if (!switched && player.inventory[bagsInventoryIndex].amount > 0)
		{
			correctionsScript.maxForwardSpeed = maxForwardSpeed;
			correctionsScript.walkMultiplier = walkMultiplier;
			
			leftBag.parent = null;
			rightBag.parent = null;
			
			leftBag.gameObject.SetActive(true);
			rightBag.gameObject.SetActive(true);
			
			if (LevelStatus.gameStatus.arcadeMode && LevelStatus.questStatus == null && player.levelStateMachine.levelGoal != null)
			{
				player.levelStateMachine.levelGoal.SetActive(true);
			}
			else if (LevelStatus.questStatus != null && LevelStatus.questStatus.questGoal != null)
			{
				LevelStatus.questStatus.questGoal.SetActive(true);
			}
			switched = true;
		}
		
		if (!switched)
		{
			return;
		}
		
		bool moving = player.cm.inputMoveDirection != Vector3.zero;
		// Falling needs the fall timer past its threshold, no jump in progress and a vertical
		// speed above 0.01, so small ground jitter does not count.
		falling = player.tpsAnim.tpsJumping.fallingTimer >= player.tpsAnim.tpsJumping.fallTimeThreshold &&
				  !player.tpsAnim.tpsJumping.jump && Mathf.Abs(player.controller.velocity.y) > 0.01f;
		
		// jump latches only for a jump started while moving and clears once the jump ends; a
		// standing jump neither sets nor clears it.
		if (player.tpsAnim.tpsJumping.jump && moving)
		{
			jump = true;
		}
		else if (!player.tpsAnim.tpsJumping.jump)
		{
			jump = false;
		}
		
		carringBags = jump || falling || player.cm.ladderClimbing || moving;
				
		if (!carringBags)
		{
			// Acts only if the bags are the current weapon, so standing still without having moved
			// since pickup changes nothing.
			if (player.currentWeapon == bagsWeaponIndex)
			{
				player.currentWeapon = currWeapon;
				BroadcastMessage("SelectCurrentWeapon", currWeapon, SendMessageOptions.DontRequireReceiver);
				player.weapons[bagsWeaponIndex].hasWeapon = false;
				
				leftBag.parent = null;
				rightBag.parent = null;
				leftBag.position = t.TransformPoint(leftOrigin);
				rightBag.position = t.TransformPoint(rightOrigin);
				leftBag.rotation = Quaternion.Euler(-90, t.eulerAngles.y, 0);
				rightBag.rotation = Quaternion.Euler(-90, t.eulerAngles.y, 0);
				leftStrike.enabled = false;
				rightStrike.enabled = false;
				
			}
		}
		else
		{
			// The strike colliders are enabled only in the air, so the bags hit things only while
			// falling or jumping.
			leftStrike.enabled = (falling || jump);
			rightStrike.enabled = (falling || jump);
			player.tpsAnim.aim = false;
			TPSCamera.downSight = false;
			weapon = player.weapons[player.currentWeapon].weapon;
			
			// Waits for the current gun to finish its shot. With lastFireTime 10, nextFireTime
			// 10.1 and shotTime 0.5, the switch waits until after 10.4 s, the smaller of 10.4 and
			// 10.6; a slot with no gun switches at once.
			if (player.currentWeapon != bagsWeaponIndex && (weapon == null || Time.time > Mathf.Min(weapon.lastFireTime + 0.4f, weapon.nextFireTime + weapon.shotTime)))
			{
				if (player.tpsAnim.crouch)
				{
					player.tpsAnim.Crouch();
				}
				// The else-if chain stops only the first of these four animations found playing.
				if (anim.IsPlaying("changeWeapon" + player.currentWeapon))
				{
					anim.Stop("changeWeapon" + player.currentWeapon);
				}
				else if (anim.IsPlaying("cchangeWeapon" + player.currentWeapon))
				{
					anim.Stop("cchangeWeapon" + player.currentWeapon);
				}
				else if (anim.IsPlaying("reload" + player.currentWeapon))
				{
					anim.Stop("reload" + player.currentWeapon);
				}
				else if (anim.IsPlaying("creload" + player.currentWeapon))
				{
					anim.Stop("creload" + player.currentWeapon);
				}
					
				currWeapon = player.currentWeapon;
				player.currentWeapon = bagsWeaponIndex;
				player.weapons[player.currentWeapon].hasWeapon = true;
				BroadcastMessage("SelectCurrentWeapon", bagsWeaponIndex, SendMessageOptions.DontRequireReceiver);
				leftBag.parent = leftHand;
				rightBag.parent = rightHand;
				leftBag.localPosition = Vector3.zero;
				rightBag.localPosition = Vector3.zero;

				if (weapon == null)
				{
					correctionsScript.checkAgain = true;
				}
			}
		}
		
		// Checked every frame while carrying; SaveBagsState clears switched before its first
		// yield, so only one coroutine starts.
		if (!LevelStatus.gameStatus.arcadeMode && LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Done)
		{
			StartCoroutine(SaveBagsState());
		}
	}
	
	public void LateUpdate()
	{
		if (switched && carringBags)
		{
			// In the air the bags take the hands' rotation; otherwise they hang upright at the
			// player's yaw, turned a further -90° on ladders.
			if (falling || jump)
			{
				leftBag.localRotation = Quaternion.identity;
				rightBag.localRotation = Quaternion.identity;
			}
			else
			{
				leftBag.rotation = Quaternion.Euler(-90, (!player.cm.ladderClimbing) ? t.eulerAngles.y : t.eulerAngles.y - 90, 0);
				rightBag.rotation = Quaternion.Euler(-90, (!player.cm.ladderClimbing) ? t.eulerAngles.y : t.eulerAngles.y - 90, 0);
			}
		}
	}
	
	/// <summary>
	/// switched is cleared and the slot emptied before the yield, so the bags are not taken up
	/// again. itemsFound and the resume keys are written one frame later.
	/// </summary>
	public IEnumerator SaveBagsState()
	{
		switched = false;
		player.inventory[bagsInventoryIndex].amount = 0;
		yield return null;
		// itemsFound drops by one here, as in IsDead, and the resume keys record currWeapon with
		// the bag weapon and the bag slot emptied.
		GameStatus.itemsFound -= 1;
		PlayerPrefs.SetInt("resumecurrentWeapon", currWeapon);
		PlayerPrefs.SetInt("resumehasWeapon" + bagsWeaponIndex, 0);
		PlayerPrefs.SetInt("resumeinvAmount" + bagsInventoryIndex, 0);
		PlayerPrefs.SetInt("resumeitemsFound", GameStatus.itemsFound);
		RemoveBags();
	}
	
	public void RemoveBags()
	{
		// Restores the speeds from Awake and puts the bags back, hidden, at their offsets beside
		// the player, so a later pickup starts from the same state.
		switched = false;
		correctionsScript.maxForwardSpeed = currForwardSpeed;
		correctionsScript.walkMultiplier = currMultiplier;
		
		leftBag.parent = t;
		rightBag.parent = t;
		leftBag.position = t.TransformPoint(leftOrigin);
		rightBag.position = t.TransformPoint(rightOrigin);
		leftBag.rotation = Quaternion.Euler(-90, t.eulerAngles.y, 0);
		rightBag.rotation = Quaternion.Euler(-90, t.eulerAngles.y, 0);

		leftBag.gameObject.SetActive(false);
		rightBag.gameObject.SetActive(false);
		
		player.currentWeapon = currWeapon;
		BroadcastMessage("SelectCurrentWeapon", player.currentWeapon, SendMessageOptions.DontRequireReceiver);
		player.weapons[bagsWeaponIndex].hasWeapon = false;
		player.inventory[bagsInventoryIndex].amount = 0;
		
		if (player.weapons[player.currentWeapon].weapon == null)
		{
			correctionsScript.checkAgain = true;
		}
	}
	
	public void IsDead()
	{
		if (switched)
		{
			GameStatus.itemsFound -= 1;
			// The pickup spawns one unit above deathPos, which only OnDisable sets, and only while
			// the player is dead.
			Spawner.Spawn(bagsItemPrefab, new Vector3(deathPos.x, deathPos.y + 1, deathPos.z), Quaternion.identity);
			
			if (LevelStatus.gameStatus.arcadeMode && LevelStatus.questStatus == null && player.levelStateMachine.levelGoal != null)
			{
				player.levelStateMachine.levelGoal.SetActive(false);
			}
			else if (LevelStatus.questStatus != null && LevelStatus.questStatus.questGoal != null)
			{
				LevelStatus.questStatus.questGoal.SetActive(false);
			}
			RemoveBags();
		}
	}
	
	public IEnumerator CheckBags()
	{
		yield return null;
		// Waiting one frame after enabling, the bags are shown only if they are still being
		// carried.
		leftBag.gameObject.SetActive(switched);
		rightBag.gameObject.SetActive(switched);
	}
	
	public void OnEnable()
	{
		// t is null until Awake has run, so no coroutine starts before then.
		if (t != null)
		{
			StartCoroutine(CheckBags());
		}
	}
	
	public void OnDisable()
	{
		if (switched)
		{
			if (player.isDead)
			{
				deathPos = t.position;
				player.weapons[bagsWeaponIndex].hasWeapon = false;
			}
			else if (LevelStatus.gameStatus.arcadeMode && !player.hidePlayer && 
					 GameStatus.currLevelIndex < player.gameStatus.levels.Length - 1)
			{
				// Clears the bag amount saved for the next level; at level index 2 with slot 12
				// the key is "3invAmount12".
				PlayerPrefs.SetInt((GameStatus.currLevelIndex + 1) + "invAmount" + bagsInventoryIndex, 0);
			}
		}
	}
}
