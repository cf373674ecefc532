/*
 * Pickup component that gives a Player touching its trigger one effect, chosen by pickupType:
 * health, armor, lives, keys, score, inventory items, or weapons and ammo. OnTriggerStay calls
 * ApplyPickup on each physics step until the used flag is set, and holds off while a
 * DroppableMover reports busy. Each branch that succeeds starts PickupActions, which awards score
 * and plays the sound and any animation. It then destroys the object when deleteAfterUse is set
 * and records the saved state. With saveState on, CheckState runs from Start and destroys the
 * pickup when the mode flags, PlayerPrefs counters or saved states match it.
 */
using UnityEngine;
using System.Collections;
using Lean;
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Level/Pickup")]
public class Pickup : MonoBehaviour
{

	public PickupType pickupType;
	/// <summary>
	/// Slot number into the player's inventory or weapons array, depending on pickupType.
	/// </summary>
	public int index;
	/// <summary>
	/// amountMin and amountMax are both inclusive bounds for the amount rolled in Start.
	/// </summary>
	public int amountMin;
	public int amountMax;
	public int score;
	public AudioClip sound;
	public float pickupVolume;
	public bool deleteAfterUse;
	public bool deleteIfPlayerHasIt;
	public bool saveState;
	public bool onlyForEndlessWar;
	public bool placedOnAddLevel;
	/// <summary>
	/// Rolled once in Start. PickupAmmo sets it to zero after adding clips.
	/// </summary>
	private int amount;
	/// <summary>
	/// Score that PickupActions checks before awarding. PickupAmmo zeroes it when a weapon is taken
	/// with no clips to add.
	/// </summary>
	private int currScore;
	/// <summary>
	/// Once true, OnTriggerStay ignores the player. Branches that return early leave it false, so
	/// the pickup is tried again on the next step.
	/// </summary>
	private bool used;
	/// <summary>
	/// Set only by CheckState, so SaveState depends on CheckState having run first.
	/// </summary>
	private string objectName;
	private DroppableMover mover;

	public Pickup ()
	{
		pickupType = PickupType.Health;
		amountMin = 10;
		amountMax = 30;
		pickupVolume = 1.0f;
	}


	public virtual void  Start (){

		mover = GetComponent< DroppableMover >();
		// Integer Random.Range excludes the upper bound, so the +1 makes amountMax reachable: 10
		// and 30 give 10 to 30.
		amount = UnityEngine.Random.Range(amountMin, amountMax + 1);
		currScore = score;
		used = false;

		// A weapon object is kept by default. PickupAmmo sets deleteAfterUse to true only when the
		// weapon itself is taken.
		if( pickupType == PickupType.Weapon )
			deleteAfterUse = false;

		if( saveState )
			StartCoroutine( CheckState() );

	}

	/// <summary>
	/// Ammo and Weapon go to PickupAmmo. Every other type changes the player directly and starts
	/// PickupActions only when something was given.
	/// </summary>
	public virtual void  ApplyPickup ( Player player  ){
		
		switch (pickupType)
		{
		case PickupType.Ammo:
			
			PickupAmmo(player, index);
			
			break;
			
		case PickupType.Weapon:
			
			PickupAmmo(player, index);
			
			break;
			
		case PickupType.FirstKey:
			
			// Returning without setting used leaves the key in place when the player already holds
			// one.
			if(player.hasFirstKey)
				return;
			
			player.hasFirstKey = true;
			player.hadFirstKey = true;
			// Key example: level 3, not arcade, not endless gives "3counterFirstKey". In arcade
			// mode the result is just "counterFirstKey".
			LevelStatus.gameStatus.counterStates.Add ((LevelStatus.gameStatus.arcadeMode ? "" : GameStatus.currLevelIndex.ToString()) + (LevelStatus.gameStatus.endless ? "endlessFirstKey" : "counterFirstKey"));
			LevelStatus.gameStatus.saveStates.Add ((LevelStatus.gameStatus.arcadeMode ? "" : GameStatus.currLevelIndex.ToString()) + "hadFirstKey");

			// Adds one to every inventory slot of key type. If the current slot is empty, it
			// selects this pickup's index field rather than i.
			for( int i = 0; i < player.inventory.Length; i++ )
				if( player.inventory[i].inventoryType == PickupType.FirstKey ){
					player.InfoText( LeanLocalization.GetTranslationText("You've got") + " " + LeanLocalization.GetTranslationText(player.inventory[i].inventoryName));
					player.inventory[i].amount += 1;	
					if( player.inventory[player.currentInventory].amount <= 0 )
						player.currentInventory = index;
				}
			
			used = true;
			StartCoroutine (PickupActions());
			
			break;
			
		case PickupType.SecondKey:
			
			if(player.hasSecondKey )
				return;
			
			player.hasSecondKey = true;
			player.hadSecondKey = true;
			LevelStatus.gameStatus.counterStates.Add ((LevelStatus.gameStatus.arcadeMode ? "" : GameStatus.currLevelIndex.ToString()) + (LevelStatus.gameStatus.endless ? "endlessSecondKey" : "counterSecondKey"));
			LevelStatus.gameStatus.saveStates.Add ((LevelStatus.gameStatus.arcadeMode ? "" : GameStatus.currLevelIndex.ToString()) + "hadSecondKey");
			
			for (int i = 0; i < player.inventory.Length; i++ )
				if( player.inventory[i].inventoryType == PickupType.SecondKey ){
					player.InfoText( LeanLocalization.GetTranslationText("You've got") + " " + LeanLocalization.GetTranslationText(player.inventory[i].inventoryName));
					player.inventory[i].amount += 1;	
					if( player.inventory[player.currentInventory].amount <= 0 )
						player.currentInventory = index;
				}

			used = true;
			StartCoroutine (PickupActions());
			
			break;
			
		case PickupType.ThirdKey:
			
			if(player.hasThirdKey)
				return;
			
			player.hasThirdKey = true;
			player.hadThirdKey = true;
			LevelStatus.gameStatus.counterStates.Add ((LevelStatus.gameStatus.arcadeMode ? "" : GameStatus.currLevelIndex.ToString()) + (LevelStatus.gameStatus.endless ? "endlessThirdKey" : "counterThirdKey"));
			LevelStatus.gameStatus.saveStates.Add ((LevelStatus.gameStatus.arcadeMode ? "" : GameStatus.currLevelIndex.ToString()) + "hadThirdKey");
			
			for( int i = 0; i < player.inventory.Length; i++ ) {
				if( player.inventory[i].inventoryType == PickupType.ThirdKey ){
					player.InfoText( LeanLocalization.GetTranslationText("You've got") + " " + LeanLocalization.GetTranslationText(player.inventory[i].inventoryName));
					player.inventory[i].amount += 1;	
					if( player.inventory[player.currentInventory].amount <= 0 )
						player.currentInventory = index;
				}
			}
				
			used = true;
			StartCoroutine (PickupActions());
			
			break;
			
		case PickupType.Score:
			
			// A Score pickup with score 0 uses the rolled amount, so PickupActions awards a
			// nonzero score.
			if(score == 0){
				score = amount;
				currScore = score;
			}
			
			used = true;
			StartCoroutine (PickupActions());
			
			break;
			
		case PickupType.Life:
			
			player.InfoText( LeanLocalization.GetTranslationText("Lives") + " + " + amount);
			// GetLife is sent before lives are added, only when the player had one life or fewer.
			// The player's health, armor and infection are then reset.
			if(player.playerHealth.lives <= 1)
				player.transform.SendMessage("GetLife", SendMessageOptions.DontRequireReceiver);
			player.playerHealth.lives += amount;
			player.playerHealth.hitPoints = player.playerHealth.maximumHitPoints;
			player.playerHealth.infected = false;
			player.playerHealth.armor = player.playerHealth.maxArmor;
			used = true;
			StartCoroutine (PickupActions());
			
			break;
			
		case PickupType.Health:
			
			if( Mathf.Round(player.playerHealth.hitPoints) >= player.playerHealth.maximumHitPoints)
				return;

			// No health is given while oxygen or food is at zero or below, and the pickup stays
			// unused.
			int pickupAmount = player.playerHealth.oxigenAmount <= 0 || player.playerHealth.foodAmount <= 0 ? 0 : amount;

			if( pickupAmount <= 0 )
				return;
			
			// The displayed gain is capped at the missing hit points. With maximum 100, hit points
			// 85 and amount 30, it shows 15.
			player.InfoText( LeanLocalization.GetTranslationText("Health") + " + " + Mathf.Min(pickupAmount, Mathf.Round(player.playerHealth.maximumHitPoints - player.playerHealth.hitPoints)));
			
			//Check if player gets health when it has low hitPoints (for playing sound)
			
			if (player.playerHealth.maximumHitPoints - player.playerHealth.hitPoints >= player.playerHealth.maximumHitPoints * 0.5f && pickupAmount >= player.playerHealth.maximumHitPoints * 0.1f)
				player.transform.SendMessage("GetHealth", SendMessageOptions.DontRequireReceiver);
			
			// The full amount is added and then clamped: 85 + 30 = 115 becomes 100.
			player.playerHealth.hitPoints += pickupAmount;
			player.playerHealth.hitPoints = Mathf.Min(player.playerHealth.hitPoints, player.playerHealth.maximumHitPoints);

			// Infection is cleared once hit points are within 1 of the maximum.
			if( player.playerHealth.hitPoints + 1 >= player.playerHealth.maximumHitPoints )
				player.playerHealth.infected = false; 	
			
			used = true;
			StartCoroutine (PickupActions());
			
			break;

		case PickupType.HealthBag:
			// At the carry limit only a message is shown and used stays false, so the bag can be
			// taken later.
			if( player.GetInventoryCount(PickupType.HealthBag) >=  player.maxCarriedHealthBags )
				player.InfoText( LeanLocalization.GetTranslationText("Can't carry one more") + " " + LeanLocalization.GetTranslationText(player.inventory[index].inventoryName));
			else{
				if( player.inventory.Length > index ){
					player.InfoText( LeanLocalization.GetTranslationText(player.inventory[index].inventoryName) + " " + LeanLocalization.GetTranslationText("found"));
					player.inventory[index].amount += amount;
					if( player.inventory[player.currentInventory].amount <= 0 )
						player.currentInventory = index;
				}
				// used is set even when index lies outside the inventory and nothing was added.
				used = true;
				StartCoroutine (PickupActions());
			}
			break;	

		case PickupType.Food:
			// Same carry-limit rule as HealthBag, using maxCarriedFood.
			if( player.GetInventoryCount(PickupType.Food) >=  player.maxCarriedFood )
				player.InfoText( LeanLocalization.GetTranslationText("Can't carry one more") + " " + LeanLocalization.GetTranslationText(player.inventory[index].inventoryName));
			else{
				if( player.inventory.Length > index ){
					player.InfoText( LeanLocalization.GetTranslationText(player.inventory[index].inventoryName) + " " + LeanLocalization.GetTranslationText("found"));
					player.inventory[index].amount += amount;
					if( player.inventory[player.currentInventory].amount <= 0 )
						player.currentInventory = index;
				}
				used = true;
				StartCoroutine (PickupActions());
			}
			break;	
						
		case PickupType.Item:
			
			player.FoundItem(index, amount);

			used = true;
			StartCoroutine (PickupActions());
			
			break;
						
		case PickupType.Drugs:
			
			// Drugs have no carry limit, unlike HealthBag and Food.
			if( player.inventory.Length > index ){
				player.InfoText( LeanLocalization.GetTranslationText(player.inventory[index].inventoryName) + " " + LeanLocalization.GetTranslationText("found"));
				player.inventory[index].amount += amount;
				if( player.inventory[player.currentInventory].amount <= 0 )
					player.currentInventory = index;
			}
			used = true;
			StartCoroutine (PickupActions());
			
			break;
			
		case PickupType.Armor:
			
			// Skipped only when the player already has armor and it is full, so a full refill
			// happens otherwise.
			if( player.playerHealth.hasArmor && player.playerHealth.armor >= player.playerHealth.maxArmor )
				return;

			player.InfoText( "Armor found");
			player.playerHealth.hasArmor = true;
			if( player.playerHealth.armorObject != null )
				player.playerHealth.armorObject.SetActive(true);
			player.playerHealth.armor = player.playerHealth.maxArmor;
			used = true;
			StartCoroutine (PickupActions());
			
			break;
		}
		
	}


	/// <summary>
	/// Decides in order: block, block at full ammo, take the weapon, or add ammo only. Clips are
	/// then added at the end whenever the weapon exists and is not full.
	/// </summary>
	public virtual void  PickupAmmo ( Player player , int index  ){
		
		// Single-primary mode means one carried weapon with autoselect on. In that mode a new
		// weapon replaces the held one instead of being refused.
		bool  isSinglePrimaryWeaponMode = player.maxCarriedWeapons == 1 && GameStatus.autoselectWeapon;			
		bool  tooManyWeapons = player.GetWeaponsCount() >= player.maxCarriedWeapons;
		int clipCount;		
		bool  maxAmmo = false;
		
		if( player.weapons[index].weapon != null ){
			// clipCount is the number of clips that still fit, capped by amount. With amount 5,
			// max 8 and 6 held, it is 2.
			clipCount = Mathf.Min( amount, player.weapons[index].weaponMaxClips - player.weapons[index].weapon.clips );	
			maxAmmo = player.weapons[index].weapon.clips >= player.weapons[index].weaponMaxClips || clipCount == 0;
		}else
			clipCount = 0;
		
		// First block: no weapon reference yet and the slot cannot be filled. The message appears
		// only for an unowned Weapon pickup.
		if( player.weapons[index].weapon == null && (isSinglePrimaryWeaponMode ? player.weapons[index].hasWeapon : tooManyWeapons )){
			if( pickupType == PickupType.Weapon && !player.weapons[index].hasWeapon )
				player.InfoText( "Can't carry more weapons");
			return;
		}
		
		// Second block: ammo is full, and either this is ammo or the weapon cannot be taken.
		if( player.weapons[index].weapon != null && (pickupType != PickupType.Weapon || (isSinglePrimaryWeaponMode ? player.weapons[index].hasWeapon : tooManyWeapons)) && maxAmmo){
			if( pickupType == PickupType.Weapon && !player.weapons[index].hasWeapon )
				player.InfoText( "Can't carry more weapons");
			return;
		}
		
		// The weapon is taken only when its slot is not owned, and outside single-primary mode
		// only while under the carry limit.
		if( pickupType == PickupType.Weapon && (isSinglePrimaryWeaponMode ? !player.weapons[index].hasWeapon : !tooManyWeapons && !player.weapons[index].hasWeapon) ){

			if( player.weapons[index].weapon == null || clipCount == 0 ){
				// No clips fit, so currScore is zeroed and PickupActions awards no score.
				currScore = 0;
				player.InfoText(player.weapons[index].weaponName );
			}else
				player.InfoText( LeanLocalization.GetTranslationText(player.weapons[index].weaponName) + " " + LeanLocalization.GetTranslationText("and") + " " + clipCount + " " + LeanLocalization.GetTranslationText(player.weapons[index].ammoName));
		
			if( isSinglePrimaryWeaponMode ){
				// At the limit the held weapon is dropped. If the current slot holds neither a
				// weapon nor a droppable, an owned slot is dropped instead.
				if( tooManyWeapons ){
					if( player.weapons[player.currentWeapon].weapon == null && player.weapons[player.currentWeapon].droppableWeapon == null ){

						// The loop runs downward, so dropSlot ends up at the lowest owned slot from 1
						// upward. If no slot is owned, it keeps the last index. Slot 0 is never
						// dropped here.
						int dropSlot = player.weapons.Length - 1;

						for( int i = player.weapons.Length - 1; i >= 1; i-- )
							if( player.weapons[i].hasWeapon )
								dropSlot = i;

						player.Drop(dropSlot, false );
					}else
						player.Drop(player.currentWeapon, false);
				}
			}
			
			player.ActivateWeapon(index, true, false);
			
			if( GameStatus.autoselectWeapon ){
				player.currentWeapon = player.FindPrimary(index);
				player.BroadcastMessage("SelectCurrentWeapon", player.currentWeapon);
			}
			
			// A taken weapon is always removed after PickupActions, whatever the setting in Start.
			deleteAfterUse = true;
			StartCoroutine (PickupActions());

		}else if( player.weapons[index].weapon != null && !maxAmmo ){
			player.InfoText(clipCount + " " + LeanLocalization.GetTranslationText(player.weapons[index].ammoName));
			
			if( pickupType != PickupType.Weapon )
				used = true;
			
			StartCoroutine (PickupActions());
			
		}
			
		// Adds all of amount, then clamps: 6 + 5 = 11 becomes 8. Zeroing amount stops this pickup
		// from adding clips again.
		if( player.weapons[index].weapon != null && !maxAmmo ){
			player.weapons[index].weapon.clips += amount;     
			player.weapons[index].weapon.clips = Mathf.Min(player.weapons[index].weapon.clips , player.weapons[index].weaponMaxClips );
			amount = 0;
		}
		
	}
	

	/// <summary>
	/// Fixes both bounds so the roll yields exactly newAmount. The roll happens in Start, so this
	/// must be called before Start to take effect.
	/// </summary>
	public virtual void SetAmount( int newAmount  ){
		amountMin = newAmount;
		amountMax = newAmount;
	}
	
	/// <summary>
	/// Runs each physics step while overlapping, so repeated calls depend on used to stop.
	/// </summary>
	public virtual void  OnTriggerStay ( Collider col  ){

		if( mover && mover.busy )
			return;

		Player player = col.GetComponent< Player >();
		
		if( used || player == null )
			return;
			
		ApplyPickup(player);
		
	}
	

	public virtual IEnumerator PickupActions () {

		// Looks up the scene's LevelStatus to award score, passing true only for Score pickups.
		if( currScore != 0 )
			((LevelStatus) UnityEngine.Object.FindObjectOfType(typeof(LevelStatus))).LevelScore(score, pickupType == PickupType.Score);
				
		if( sound )
			LevelStatus.PlayAudioClip (sound, 1.0f, 1.0f, transform.position, pickupVolume);
		
		// When an animation clip exists, deletion waits for its full length.
		if( GetComponent< Animation >() && GetComponent< Animation >().clip ){
			
			GetComponent< Animation >().Play ();		
			yield return new WaitForSeconds (GetComponent< Animation >().clip.length);
			
		}
		
		if( deleteAfterUse ){
			// The save is recorded after the destroy call, within the same frame.
			Spawner.Destroy (gameObject);
			if( saveState )
				SaveState();
		}
		
	}


	public virtual IEnumerator CheckState () {

		// Yielding a bool rather than a yield instruction waits one frame before the state is
		// read.
		yield return Time.timeSinceLevelLoad > 0;

		// Level 2 with name "Medkit" gives "2Medkit". Arcade mode uses the plain name.
		objectName = !LevelStatus.gameStatus.arcadeMode ? GameStatus.currLevelIndex + name : name;
		// The plain name is added here, not objectName.
		LevelStatus.gameStatus.pickups.Add (name);

		// A deleteIfPlayerHasIt weapon vanishes when its slot is already owned, and the other
		// checks are skipped.
		if( deleteIfPlayerHasIt && pickupType == PickupType.Weapon ){
			if( LevelStatus.player.weapons[index].hasWeapon )
				Spawner.Destroy(gameObject);
		}else{

			// Destroyed when the onlyForEndlessWar flag does not match the mode. Otherwise it is
			// destroyed when the objectName key exists and its stored counter matches the current
			// endless counter, or matches the new-game counter with the stored value within range.
			if( (LevelStatus.gameStatus.endless ? !onlyForEndlessWar : onlyForEndlessWar ) || 
				((PlayerPrefs.HasKey(objectName) && (LevelStatus.gameStatus.endless ? 
				    PlayerPrefs.GetInt("counter" + objectName) == LevelStatus.gameStatus.endlessCounter :
				    PlayerPrefs.GetInt("counter" + objectName ) == LevelStatus.gameStatus.newGameCounter		
				    && (LevelStatus.gameStatus.arcadeMode ? 
				        PlayerPrefs.GetInt(objectName) < GameStatus.currLevelIndex : 
				        PlayerPrefs.GetInt(objectName) <= LevelStatus.gameStatus.completedQuestsCounter)))) ){
				
				Spawner.Destroy(gameObject);
				yield break;
			}

			// For add-level pickups, any saved state equal to objectName removes the pickup.
			if( placedOnAddLevel && LevelStatus.gameStatus.saveStates.Count > 0 ){
				foreach( string savedState in LevelStatus.gameStatus.saveStates )
					if( savedState == objectName )
						Spawner.Destroy(gameObject);
				}

		}
							
	}

	/// <summary>
	/// Records "counter"+objectName and objectName. Both rely on CheckState having set objectName.
	/// </summary>
	public virtual void  SaveState () {

		LevelStatus.gameStatus.counterStates.Add ("counter" + objectName);		
		LevelStatus.gameStatus.saveStates.Add (objectName);
				
	}


	/// <summary>
	/// Deletes both key forms. Outside arcade mode it covers every level index: with 3 levels, that
	/// is "0"+name through "2"+name and their "counter" versions.
	/// </summary>
	public virtual void  ResetState () {
		
		if( LevelStatus.gameStatus.arcadeMode ){
			
			if( PlayerPrefs.HasKey("counter" + name) )
				PlayerPrefs.DeleteKey(("counter" + name));	
			
			if( PlayerPrefs.HasKey(name ) )
				PlayerPrefs.DeleteKey(name);
			
		}else
			for( int i = 0; i < LevelStatus.gameStatus.levels.Length; i++ ){
				
				if( PlayerPrefs.HasKey("counter" + i + name ) )
					PlayerPrefs.DeleteKey(( "counter" + i + name ));
				
				if( PlayerPrefs.HasKey(i + name ) )
					PlayerPrefs.DeleteKey(i + name );
				
			}
		
	}
	

}
