/*
 * Runs an in-level shop drawn with Unity's immediate-mode GUI. The player opens it by walking into
 * the trigger, or by pressing Action or touching a nearby touch object, and then picks Buy or Sell
 * on a start page. Choosing a page calls RecreateArrays, which fills three lists: seller (the
 * shop's stock built from goods), player (what the player could sell) and buyer, the basket, which
 * gets one zero-amount entry per offered item. Each OnGUI frame, BuyGoods moves single units
 * between the offered list and the basket, checks money and carrying limits, and totals the basket
 * into amount. Purchase then applies the basket to the player, the level score and the stock,
 * writes the stock back into goods and returns to the start page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]

[AddComponentMenu("Shooter Engine/Level/Shop")]
public class Shop:MonoBehaviour
{
	/// <summary>
	/// Stock configured on the component. Each entry's type and index select where RecreateArrays
	/// reads price, name and texture, and Purchase replaces the array with what remains in stock.
	/// </summary>
	public Goods[] goods = new Goods[1];
	/// <summary>
	/// Multiplier applied to every price on the Sell page; with the default 0.7, an item priced 100
	/// sells for 70.
	/// </summary>
	public float comission = 0.7f;
	/// <summary>
	/// On the Buy page's third tab, keys are listed only if the player has held that key before;
	/// other goods that are neither weapon nor ammo are listed either way.
	/// </summary>
	public bool sellOnlyFoundKeys = true;
	public GameObject touchObject;
	/// <summary>
	/// Seconds between CheckLOD calls.
	/// </summary>
	public float updateInterval = 1.0f;
	/// <summary>
	/// Camera distance under which CheckLOD shows the touch object.
	/// </summary>
	public float activeDistance = 4.0f;
	/// <summary>
	/// Maximum raycast length when the player presses Action or touches the screen.
	/// </summary>
	public float touchDistance = 6.0f;
	/// <summary>
	/// seller is the shop's stock, player is what the player owns and may sell, and buyer is the
	/// basket; a click matches basket and offered entries by type and index.
	/// </summary>
	List<Goods> seller = new List<Goods>();
	List<Goods> player = new List<Goods>();
	List<Goods> buyer = new List<Goods>();
	ShopPage currentPage;
	/// <summary>
	/// Selected tab: 0 weapons, 1 ammo, 2 everything else.
	/// </summary>
	int typeToolbarInt;
	string[] typeToolbarStrings = new string[] { "Weapon", "Ammo", "Other" };
	Vector2 scrollPosition;
	Vector2 scrollPosition2;
	/// <summary>
	/// Unit price of each basket entry, at the same position as in buyer. RecreateArrays sizes it,
	/// and BuyGoods writes an entry's price each time that entry is drawn.
	/// </summary>
	int[] prices;
	/// <summary>
	/// Total value of the basket. It is recomputed near the end of each BuyGoods call, and the next
	/// click's money check and Purchase both use it.
	/// </summary>
	int amount;
	/// <summary>
	/// True for the second in which NotEnough shows its message; further messages are dropped
	/// during that time.
	/// </summary>
	bool notEnough;
	string notEnoughText;
	/// <summary>
	/// Name of the last item moved into or out of the basket, shown below the basket.
	/// </summary>
	string goodsName = string.Empty;
	CarringTheBags bagsScript;
	/// <summary>
	/// Weapon slot used by the bags script, cached when the shop opens; it stays -1 until a bags
	/// script is found.
	/// </summary>
	int bagsWeaponIndex = -1;
	public void Main ()
	{
		
	}
	
	/// <summary>
	/// Hides the touch object until CheckLOD decides otherwise. The random start offset keeps shops
	/// that are enabled together from all checking on the same frame.
	/// </summary>
	public virtual void OnEnable ()
	{
		if (touchObject != null) {
			touchObject.SetActive (false);
			
			var offset = Random.Range (0, updateInterval);
			InvokeRepeating ("CheckLOD", offset, updateInterval);
		}
	}

    /// <summary>
    /// Replaces each tab caption with its translation in place; i tracks the position because a
    /// foreach variable cannot be assigned.
    /// </summary>
    public virtual void Start()
    {
        int i = 0;
        foreach (var toolbarString in typeToolbarStrings)
        {
            typeToolbarStrings[i] = Lean.LeanLocalization.GetTranslationText(toolbarString);
            i++;
        }
    }
	
	public virtual void OnTriggerEnter (Collider col)
	{
		// Entering is ignored while the pause menu hides its GUI, and for colliders without a
		// Player component.
		if (LevelStatus.pauseMenu.hideGUI || col.GetComponent<Player>() == null) {
			return;
		}
		
		ShowShop (true);
	}
	
	public virtual void Update ()
	{
		// During loading, fades or after the player's death, the shop is forced shut by clearing
		// the flag directly, and nothing else runs that frame.
		if (GameStatus.isLoading || GameStatus.fade || (LevelStatus.player != null && LevelStatus.player.isDead)) {
			LevelStatus.pauseMenu.showShop = false;
			
			return;
		}

		// Cancel only calls ShowShop(false); from a Buy or Sell page this returns to the start
		// page instead of closing the shop.
		if (LevelStatus.pauseMenu.showShop && Input.GetButtonDown("Cancel")) {
			ShowShop(false);
		}
			
		// Opening by Action or touch needs the touch object, which CheckLOD activates only when
		// the camera is close and the shop is closed.
		if (touchObject == null || !touchObject.activeSelf) {
			return;
		}
		
		var ray = new Ray();
		var hit = new RaycastHit();
			
		//... if there are no touches
		if (Input.touchCount == 0) {
			// Without touches, Action opens the shop only if the first hit within touchDistance on
			// layer mask 1 (layer 0) is the touch object itself, so anything standing in between
			// blocks it.
			if (Input.GetButtonDown("Action") || LevelStatus.player.action) {
				//... create a ray from the player towards the touch object
				ray = new Ray(LevelStatus.player.playerTransform.position, touchObject.transform.position-LevelStatus.player.playerTransform.position);
			
				//... and if it hits something...
				if(Physics.Raycast(ray, out hit, touchDistance, 1) && (hit.transform == touchObject.transform)) {
					ShowShop(true);
				}
			}
		}
		//... respond to the touches
		else {
			// Every touch that began this frame is tested. Comparing colliders means a different
			// collider in front of the touch object blocks the opening.
			for (int i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch(i).phase == TouchPhase.Began) {
					//... create a ray from the camera and going through the touch coordinates
					ray = Camera.main.ScreenPointToRay(Input.GetTouch(i).position);
					
					//... and if it hits something...
					if(Physics.Raycast(ray, out hit, touchDistance, 1) && (hit.collider == touchObject.GetComponent<Collider>())) {
						ShowShop(true);
					}
				}
			}
		}
	}
	
	public virtual void OnGUI ()
	{
		// Nothing is drawn while time is stopped or the shop is closed. The Buy and Sell pages
		// share BuyGoods, which is fed the shop stock or the player's goods.
		if (Time.timeScale == 0 || !LevelStatus.pauseMenu.showShop) {
			return;
		}
		
		switch (currentPage) {
			case ShopPage.Start:
				StartPage ();
				break;
			
			case ShopPage.Buy:
				BuyGoods (seller);
				break;
			
			case ShopPage.Sell:
				BuyGoods (player);
				break;
			
			// Any other page value resets to the start page, which is drawn on the next frame.
			default:
				currentPage = ShopPage.Start;
				break;
		}
	}

	/// <summary>
	/// Shows the level score and two buttons. Each button sets the page before calling
	/// RecreateArrays, because RecreateArrays reads currentPage to decide between a buy basket and
	/// a sell basket.
	/// </summary>
	public virtual void StartPage()
	{
		BeginPage(LevelStatus.gameStatus.mainMenu.menuWidth * 0.75f, LevelStatus.gameStatus.mainMenu.menuHeight * 0.5f);

		GUILayout.FlexibleSpace();
		GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Money:") + " " + GameStatus.levelScore);
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Buy Goods")))
		{
			currentPage = ShopPage.Buy;
			RecreateArrays();
		}

		GUILayout.FlexibleSpace();

		if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Sell Goods")))
		{
			currentPage = ShopPage.Sell;
			RecreateArrays();
		}

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();

		EndPage();
	}

	/// <summary>
	/// Opens a GUILayout area that EndPage closes, so every BeginPage call must be paired with one
	/// EndPage in the same frame.
	/// </summary>
	public virtual void BeginPage(float width, float height)
	{
		var title = string.Empty;

		// Only the "window" style puts the title in the area header; other styles show it in a box
		// inside the area instead.
		switch (LevelStatus.gameStatus.mainMenu.backGuiStyle)
		{
			case "window":
				title = currentPage != ShopPage.Buy ? (currentPage != ShopPage.Sell ? "Select Action" : "Sell Goods") : "Buy Goods";
				break;
		}

		if (LevelStatus.gameStatus.mainMenu.guiSkin != null)
		{
			GUI.skin = LevelStatus.gameStatus.mainMenu.guiSkin;
		}

		GUI.color = LevelStatus.gameStatus.mainMenu.guiColor;
		// The GUI is scaled by guiMult, so positions are computed in unscaled units: with a
		// 1920-pixel-wide screen, guiMult 2 and width 400, x = 1920 / 4 - 200 = 280.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(GameStatus.guiMult, GameStatus.guiMult, 1));

		if (GameStatus.isTablet)
		{
			GUILayout.BeginArea(new Rect(Screen.width / (2 * GameStatus.guiMult) - width * 0.5f, Screen.height / (2 * GameStatus.guiMult) - height * 0.5f, width, height), Lean.LeanLocalization.GetTranslationText(title), LevelStatus.gameStatus.mainMenu.backGuiStyle);
		}
		else
		{
			// Off tablets, the area is centred vertically only when it fits with the top padding
			// on both sides. Otherwise it sits just below the top padding, and if even that does
			// not fit, its height shrinks to the space left.
			bool isVertAlign = Screen.height / GameStatus.guiMult > height + GUI.skin.window.padding.top * 2;

			if (Screen.height / GameStatus.guiMult < height + GUI.skin.window.padding.top)
			{
				height = Screen.height / GameStatus.guiMult - GUI.skin.window.padding.top;
			}

			GUILayout.BeginArea(new Rect(Screen.width / (2 * GameStatus.guiMult) - width * 0.5f,
										 !isVertAlign ? GUI.skin.window.padding.top : Screen.height / (2 * GameStatus.guiMult) - height * 0.5f,
										 width,
										 height), Lean.LeanLocalization.GetTranslationText(title), LevelStatus.gameStatus.mainMenu.backGuiStyle);
		}

		if(LevelStatus.gameStatus.mainMenu.backGuiStyle != "window")
		{
			GUILayout.Box(Lean.LeanLocalization.GetTranslationText(currentPage != ShopPage.Buy ? (currentPage != ShopPage.Sell ? "Select Action" : "Sell Goods") : "Buy Goods"));
		}
		else
		{
			// In window style the header already shows the title, so only matching space is left
			// here.
			GUILayout.Space(GUI.skin.window.padding.top);
		}
	}

	public virtual void BuyGoods(List<Goods> arr)
	{
		BeginPage(LevelStatus.gameStatus.shopGuiStyles.shopWidth, LevelStatus.gameStatus.shopGuiStyles.shopHeight);
		typeToolbarInt = GUILayout.Toolbar(typeToolbarInt, typeToolbarStrings);

		int ii;
		int i;
		bool isFound;
		bool noKeys;
		bool typeChoosed = true;
		bool isEmpty = true;
		int itemCost;
		float buttonWidth;
		int carriedCount = 0;
		bool limitReached = false;
		// Selling pays comission times the price; buying pays the full price.
		float priceFactor = currentPage != ShopPage.Buy ? comission : 1.0f;

		scrollPosition = GUILayout.BeginScrollView(scrollPosition);
		GUILayout.BeginHorizontal();

		// carriedCount counts what the player would carry: weapons owned plus weapons in the basket,
		// or food held plus food in the basket. It is then compared with the carrying limits.
		if (currentPage == ShopPage.Buy) {
			if (typeToolbarInt == 0) {
				carriedCount = LevelStatus.player.GetWeaponsCount();

				for (ii = 0; ii < buyer.Count; ii++) {
					if (buyer[ii].goodsType == PickupType.Weapon) {
						carriedCount += buyer[ii].amount;
					}
				}
			} 
            else if (typeToolbarInt == 2) {
				carriedCount = 0;

				for (ii = 0; ii < LevelStatus.player.inventory.Length; ii++) {
					if (LevelStatus.player.inventory[ii].inventoryType == PickupType.Food) {
						carriedCount += LevelStatus.player.inventory[ii].amount;
					}
				}

				for (ii = 0; ii < buyer.Count; ii++) {
					if (buyer[ii].goodsType == PickupType.Food) {
						carriedCount += buyer[ii].amount;
					}
				}
			}
		}

		for (i = 0; i < arr.Count; i++) {
			// Keys count as found only if the player has held them. Other goods count as found,
			// except weapons and ammo, which never do.
			if (arr[i].goodsType == PickupType.FirstKey) {
				isFound = LevelStatus.player.hadFirstKey;
			} 
            else if (arr[i].goodsType == PickupType.SecondKey) {
				isFound = LevelStatus.player.hadSecondKey;
			}
            else if (arr[i].goodsType == PickupType.ThirdKey) {
				isFound = LevelStatus.player.hadThirdKey;
			}
            else {
				isFound = arr[i].goodsType != PickupType.Weapon && arr[i].goodsType != PickupType.Ammo;
			}

			noKeys = isFound;

			// The weapon tab lists only slots that are their group's primary, so grouped weapons
			// appear once.
			if (typeToolbarInt == 0) {
				typeChoosed = arr[i].goodsType == PickupType.Weapon &&
							  arr[i].index == LevelStatus.player.FindPrimary(arr[i].index);
			}
			else if (typeToolbarInt == 1) {
				typeChoosed = arr[i].goodsType == PickupType.Ammo;
			} 
            else {
				// When buying with sellOnlyFoundKeys, the third tab shows only found goods, which
				// hides unfound keys and leaves out weapons and ammo. Otherwise it shows
				// everything that is neither weapon nor ammo.
				typeChoosed = currentPage == ShopPage.Buy && sellOnlyFoundKeys ? noKeys : arr[i].goodsType != PickupType.Weapon && arr[i].goodsType != PickupType.Ammo;
			}

			if (typeChoosed && arr[i].amount > 0) {
				isEmpty = false;

                // Sold armor is priced by its remaining points: price 100, 50 of 100 points and
                // comission 0.7 give 100 * 0.5 * 0.7 = 35. All other goods use the plain scaled
                // price.
                itemCost = currentPage == ShopPage.Sell && arr[i].goodsType == PickupType.Armor ?
                    Mathf.RoundToInt(arr[i].price * (arr[i].points / arr[i].maxPoints) * priceFactor) :
                    Mathf.RoundToInt(arr[i].price * priceFactor);

                // Weapon buttons are twice as wide as the others.
                buttonWidth = typeToolbarInt != 0 ? LevelStatus.gameStatus.shopGuiStyles.buttonWidth : LevelStatus.gameStatus.shopGuiStyles.buttonWidth * 2;

				GUILayout.BeginVertical(LevelStatus.gameStatus.shopGuiStyles.areaGuiStyle, GUILayout.Width(buttonWidth + GUI.skin.button.margin.left + GUI.skin.button.margin.right));

				if (GUILayout.Button(arr[i].texture, LevelStatus.gameStatus.shopGuiStyles.buttonGuiStyle, GUILayout.Width(buttonWidth), GUILayout.Height(LevelStatus.gameStatus.shopGuiStyles.buttonHeight))) {

					// When buying, the previous basket total plus this item must not exceed the
					// level score: with 100 money, a basket of 80 and an item costing 30, 100 -
					// 110 < 0 refuses the click. Selling is never refused for money.
					if (GameStatus.levelScore - (amount + itemCost) >= 0 || currentPage == ShopPage.Sell) {

						// limitReached is reset for each basket entry of the same type, so one
						// entry's result does not carry over to the next; only the entry with the
						// same index takes the unit.
						for (ii = 0; ii < buyer.Count; ii++) {
							if (buyer[ii].goodsType == arr[i].goodsType) {
								limitReached = false;

								// Food is limited by all food held plus all food in the basket,
								// counted above.
								if (currentPage == ShopPage.Buy && buyer[ii].goodsType == PickupType.Food) {
									limitReached = carriedCount >= LevelStatus.player.maxCarriedFood;
								}

								if (buyer[ii].index == arr[i].index) {

									if (currentPage == ShopPage.Buy) {
										if (buyer[ii].goodsType == PickupType.Weapon) {
											// A weapon can't be added if one is already in the
											// basket, the player already owns it, or the carried
											// weapon count has reached its limit.
											limitReached = buyer[ii].amount >= 1 || LevelStatus.player.weapons[arr[i].index].hasWeapon ||
														  carriedCount >= LevelStatus.player.maxCarriedWeapons;
										}
										else if (buyer[ii].goodsType == PickupType.Ammo) {
											// Ammo stops once basket plus carried clips reach the
											// weapon's clip limit: with 3 clips, a limit of 5 and
											// 2 in the basket, 2 + 3 >= 5 blocks another.
											limitReached = buyer[ii].amount + LevelStatus.player.weapons[arr[i].index].weapon.clips >= LevelStatus.player.weapons[arr[i].index].weaponMaxClips;
                                        }
                                        else if (buyer[ii].goodsType == PickupType.HealthBag) {
											// Health bags count the inventory slot with the same
											// index plus the basket.
											limitReached = buyer[ii].amount + LevelStatus.player.inventory[arr[i].index].amount >= LevelStatus.player.maxCarriedHealthBags;
										}
										else if (buyer[ii].goodsType == PickupType.Armor) {
											// Only one armor can be bought, and none while armor
											// is worn.
											limitReached = buyer[ii].amount >= 1 || LevelStatus.player.playerHealth.hasArmor;
										}
									}

									if (!limitReached) {
										buyer[ii].amount = buyer[ii].amount + 1;
										arr[i].amount = arr[i].amount - 1;

										// A percentage is added to the name only when the cost
										// differs from the full scaled price, which happens for
										// worn armor on the Sell page.
										goodsName = itemCost == Mathf.RoundToInt(arr[i].price * priceFactor) ? arr[i].name : arr[i].name + " " + Mathf.RoundToInt(arr[i].points / arr[i].maxPoints * 100) + "%";
									}
									else {
										StartCoroutine(NotEnough("Can't carry more!"));
									}
								}
							}
						}
					} 
                    else {
						StartCoroutine(NotEnough("Not enough money!"));
					}
				}

				GUILayout.BeginHorizontal();
				// The cost and remaining count use the marked style in that same worn-armor case.
				GUILayout.Label(itemCost.ToString(),
								itemCost == Mathf.RoundToInt(arr[i].price * priceFactor) ?
								LevelStatus.gameStatus.shopGuiStyles.labelGuiStyle :
								LevelStatus.gameStatus.shopGuiStyles.markedGuiStyle);
				GUILayout.FlexibleSpace();
				GUILayout.Label(arr[i].amount.ToString(),
								itemCost == Mathf.RoundToInt(arr[i].price * priceFactor) ?
								LevelStatus.gameStatus.shopGuiStyles.labelGuiStyle :
								LevelStatus.gameStatus.shopGuiStyles.markedGuiStyle);
				GUILayout.EndHorizontal();

				GUILayout.EndVertical();
			}
		}

		// isEmpty is still true when no item on this tab had units left, so an Empty label fills
		// the row.
		if (isEmpty) {
			GUILayout.FlexibleSpace();
			GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Empty"), LevelStatus.gameStatus.shopGuiStyles.emptySellGuiStyle);
			GUILayout.FlexibleSpace();
		}

		GUILayout.EndHorizontal();
		GUILayout.EndScrollView();
		GUILayout.FlexibleSpace();

		// isEmpty is reused for the basket view.
		isEmpty = true;
		scrollPosition2 = GUILayout.BeginScrollView(scrollPosition2);
		GUILayout.BeginHorizontal();

		// The basket view filters by tab like the upper view, but without the primary-weapon
		// check.
		for (i = 0; i < buyer.Count; i++) {
			if (typeToolbarInt == 0) {
				typeChoosed = buyer[i].goodsType == PickupType.Weapon;
			}
			else if (typeToolbarInt == 1) {
				typeChoosed = buyer[i].goodsType == PickupType.Ammo;
			}
			else {
				typeChoosed = buyer[i].goodsType != PickupType.Weapon && buyer[i].goodsType != PickupType.Ammo;
			}

			if (typeChoosed && buyer[i].amount > 0) {
				isEmpty = false;

                // The price is stored in prices so that the label and the total below use the same
                // figure.
                prices[i] = currentPage == ShopPage.Sell && buyer[i].goodsType == PickupType.Armor ?
                Mathf.RoundToInt(buyer[i].price * (buyer[i].points / buyer[i].maxPoints) * priceFactor) :
                Mathf.RoundToInt(buyer[i].price * priceFactor);

				buttonWidth = typeToolbarInt != 0 ? LevelStatus.gameStatus.shopGuiStyles.buttonWidth : LevelStatus.gameStatus.shopGuiStyles.buttonWidth * 2;

				GUILayout.BeginVertical(LevelStatus.gameStatus.shopGuiStyles.areaGuiStyle, GUILayout.Width(buttonWidth + GUI.skin.button.margin.left + GUI.skin.button.margin.right));
				if (GUILayout.Button(buyer[i].texture, LevelStatus.gameStatus.shopGuiStyles.buttonGuiStyle, GUILayout.Width(buttonWidth), GUILayout.Height(LevelStatus.gameStatus.shopGuiStyles.buttonHeight))) {
					// The unit goes back to the entry in arr with the same type and index.
					for (ii = 0; ii < arr.Count; ii++) {
						if (arr[ii].goodsType == buyer[i].goodsType && arr[ii].index == buyer[i].index) {
							arr[ii].amount = arr[ii].amount + 1;
							buyer[i].amount = buyer[i].amount - 1;

							goodsName = prices[i] == Mathf.RoundToInt(buyer[i].price * priceFactor) ?
										buyer[i].name : buyer[i].name + " " + Mathf.RoundToInt(buyer[i].points / buyer[i].maxPoints * 100) + "%";
						}
					}
				}

				GUILayout.BeginHorizontal();
				GUILayout.Label(prices[i].ToString(), prices[i] == Mathf.RoundToInt(buyer[i].price * priceFactor) ?
																		LevelStatus.gameStatus.shopGuiStyles.labelGuiStyle :
																		LevelStatus.gameStatus.shopGuiStyles.markedGuiStyle);
				GUILayout.FlexibleSpace();
				GUILayout.Label(buyer[i].amount.ToString(), prices[i] == Mathf.RoundToInt(buyer[i].price * priceFactor) ?
																		LevelStatus.gameStatus.shopGuiStyles.labelGuiStyle :
																		LevelStatus.gameStatus.shopGuiStyles.markedGuiStyle);
				GUILayout.EndHorizontal();
				GUILayout.EndVertical();
			}
		}

		// The total covers every basket entry, including entries on other tabs, using each one's
		// last stored price. An entry only gets units on its own tab, and the basket loop above
		// stores its price in that same call.
		amount = 0;

		for (i = 0; i < buyer.Count; i++) {
			if (buyer[i].amount > 0) {
				amount += prices[i] * buyer[i].amount;
			}
		}

		if (isEmpty) {
			GUILayout.FlexibleSpace();
			GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Empty"), LevelStatus.gameStatus.shopGuiStyles.emptySellGuiStyle);
			GUILayout.FlexibleSpace();
		}

		GUILayout.EndHorizontal();
		GUILayout.EndScrollView();
		GUILayout.BeginHorizontal();

		// While a NotEnough message is active, it replaces this row. Money left previews the score
		// after the deal: the total is subtracted when buying and added when selling.
		if (!notEnough) {
			GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Amount:") + " " + amount);
			GUILayout.FlexibleSpace();
			GUILayout.Label(Lean.LeanLocalization.GetTranslationText(goodsName), LevelStatus.gameStatus.shopGuiStyles.buttonGuiStyle);
			GUILayout.FlexibleSpace();
            GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Money left:") + " " + (currentPage != ShopPage.Buy ? GameStatus.levelScore + amount : GameStatus.levelScore - amount));
        } else {
			GUILayout.FlexibleSpace();
			GUILayout.Label(Lean.LeanLocalization.GetTranslationText(notEnoughText));
			GUILayout.FlexibleSpace();
		}

        GUILayout.EndHorizontal();
        EndPage();
    }

	/// <summary>
	/// Draws the bottom buttons and closes the area opened by BeginPage.
	/// </summary>
	public virtual void EndPage()
	{
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		if (currentPage != ShopPage.Start && buyer.Count > 0) {
			// The Buy/Sell button appears whenever the basket has entries, but Purchase runs only
			// if the total is not zero. The Button call comes first so the button is laid out
			// every frame.
			if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText(currentPage != ShopPage.Buy ? "Sell" : "Buy")) && amount != 0) {
				Purchase ();
			}

			GUILayout.FlexibleSpace();
		}

		// Cancel on a Buy or Sell page returns to the start page; Exit on the start page closes
		// the shop.
		if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText(currentPage != ShopPage.Start ? "Cancel" : "Exit"))) {
			ShowShop (false);
		}

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}

	/// <summary>
	/// Works as back or close depending on the page. From Buy or Sell, whatever start is, it
	/// empties the three lists and returns to the start page while the shop stays open; only on the
	/// start page does it open or close the shop.
	/// </summary>
	public virtual void ShowShop (bool start)
	{
		if (currentPage != ShopPage.Start) {
			seller.Clear();
			buyer.Clear();
			player.Clear();
			goodsName = string.Empty;
			currentPage = ShopPage.Start;
		}
		else {
			// Opening caches the bags script and its weapon slot for Purchase. Closing sends Skip
			// to the pause menu, which need not have a receiver for it.
			if (start) {
				bagsScript = LevelStatus.player.GetComponent<CarringTheBags>();

				if (bagsScript != null) {
					bagsWeaponIndex = bagsScript.bagsWeaponIndex;
				}
			}
			else {
				LevelStatus.pauseMenu.SendMessage("Skip", SendMessageOptions.DontRequireReceiver);
			}

			// The cursor is free while the shop is open and locked again when it closes.
			Cursor.lockState = start ? CursorLockMode.None : CursorLockMode.Locked;
			Cursor.visible = start;
			LevelStatus.pauseMenu.showShop = start;
			LevelStatus.pauseMenu.HideGUI (start);
		}
	}

	/// <summary>
	/// Builds the lists for the page stored in currentPage. It only appends, so it relies on the
	/// lists having been emptied beforehand.
	/// </summary>
	public virtual void RecreateArrays ()
	{
		int i;
			
		// Each stock entry takes its data from the player's weapon slot for weapons and ammo, from
		// the health component for armor and lives, and from the inventory slot at its index for
		// anything else.
		for (i = 0; i < goods.Length; i++) {
			goods[i].price = goods[i].goodsType == PickupType.Weapon ? LevelStatus.player.weapons[goods[i].index].weaponPrice :
							 goods[i].goodsType == PickupType.Ammo ? LevelStatus.player.weapons[goods[i].index].ammoPrice :
							 goods[i].goodsType == PickupType.Armor ? LevelStatus.player.playerHealth.armorPrice :
							 goods[i].goodsType == PickupType.Life ? LevelStatus.player.playerHealth.lifePrice :
							 LevelStatus.player.inventory[goods[i].index].price;

			goods[i].maxPoints = goods[i].goodsType == PickupType.Weapon || goods[i].goodsType == PickupType.Ammo || goods[i].goodsType == PickupType.Life ? 1 :
									  			  goods[i].goodsType == PickupType.Armor ? LevelStatus.player.playerHealth.maxArmor :
									  			  LevelStatus.player.inventory[goods[i].index].maxPoints;

			// Stock is offered in full condition, so points equal maxPoints.
			goods[i].points = (int) goods[i].maxPoints;

			goods[i].name = goods[i].goodsType == PickupType.Weapon ? LevelStatus.player.weapons[goods[i].index].weaponName :
							goods[i].goodsType == PickupType.Ammo ? LevelStatus.player.weapons[goods[i].index].ammoName :
							goods[i].goodsType == PickupType.Armor ? Lean.LeanLocalization.GetTranslationText("Armor") :
							goods[i].goodsType == PickupType.Life ? Lean.LeanLocalization.GetTranslationText("Life") :
							LevelStatus.player.inventory[goods[i].index].inventoryName;

			goods[i].texture = goods[i].goodsType == PickupType.Weapon ? LevelStatus.player.weapons[goods[i].index].weaponTexture :
							   goods[i].goodsType == PickupType.Ammo ? LevelStatus.player.weapons[goods[i].index].ammoTexture :
							   goods[i].goodsType == PickupType.Armor ? LevelStatus.player.playerHealth.armorTexture :
							   goods[i].goodsType == PickupType.Life ? LevelStatus.player.playerHealth.lifeTexture :
							   LevelStatus.player.inventory[goods[i].index].inventoryTexture;
							   
			// Entries with nothing left are not offered. On the Buy page, each offered entry also
			// gets an empty basket entry.
			if (goods[i].amount > 0) {
				seller.Add (new Goods (goods[i].goodsType, goods[i].index, goods[i].amount, goods[i].price, goods[i].points, goods[i].maxPoints, goods[i].name, goods[i].texture));

				if (currentPage == ShopPage.Buy) {
					buyer.Add (new Goods (goods[i].goodsType, goods[i].index, 0, goods[i].price, goods[i].points, goods[i].maxPoints, goods[i].name, goods[i].texture));
				}
			}
		}

		// Selling lists only what the player has. seller is still filled above so that Purchase
		// can merge sold goods into the stock.
		if (currentPage == ShopPage.Sell) {
			for (i = 0; i < LevelStatus.player.weapons.Length; i++) {
				if (LevelStatus.player.weapons[i].hasWeapon) {
                    player.Add(new Goods(PickupType.Weapon, i, 1, LevelStatus.player.weapons[i].weaponPrice, 1, 1, LevelStatus.player.weapons[i].weaponName, LevelStatus.player.weapons[i].weaponTexture));
                }

				// Slots without a weapon object offer no ammo.
				if (LevelStatus.player.weapons[i].weapon != null && LevelStatus.player.weapons[i].weapon.clips > 0) {
                    player.Add(new Goods(PickupType.Ammo, i, LevelStatus.player.weapons[i].weapon.clips, LevelStatus.player.weapons[i].ammoPrice, 1, 1, LevelStatus.player.weapons[i].ammoName, LevelStatus.player.weapons[i].ammoTexture));
                }
			}
				
			for (i = 0; i < LevelStatus.player.inventory.Length; i++) {
				int sellableAmount = LevelStatus.player.inventory[i].amount;

				// An item whose points are below its maximum keeps one unit back: 3 of them with
				// points below maximum offer 2 for sale.
				if(LevelStatus.player.inventory[i].points < LevelStatus.player.inventory[i].maxPoints)
					sellableAmount--;

                if (sellableAmount > 0) {
					player.Add (new Goods (LevelStatus.player.inventory[i].inventoryType, i, sellableAmount, LevelStatus.player.inventory[i].price, LevelStatus.player.inventory[i].points, LevelStatus.player.inventory[i].maxPoints, LevelStatus.player.inventory[i].inventoryName, LevelStatus.player.inventory[i].inventoryTexture));
                }
			}
			
			// Worn armor is offered with its current points, and the Sell price scales by them.
			if (LevelStatus.player.playerHealth.hasArmor) {
                player.Add(new Goods(PickupType.Armor, 0, 1, LevelStatus.player.playerHealth.armorPrice, (int)LevelStatus.player.playerHealth.armor, LevelStatus.player.playerHealth.maxArmor, Lean.LeanLocalization.GetTranslationText("Armor"), LevelStatus.player.playerHealth.armorTexture));
            }
				
			// One life is always kept: with 3 lives, 2 are offered.
			if (LevelStatus.player.playerHealth.lives > 1) {
                player.Add(new Goods(PickupType.Life, 0, LevelStatus.player.playerHealth.lives - 1, LevelStatus.player.playerHealth.lifePrice, 1, 1, Lean.LeanLocalization.GetTranslationText("Life"), LevelStatus.player.playerHealth.lifeTexture));
            }

			for (i = 0; i < player.Count; i++) {
                if (player[i].amount > 0) {
                    buyer.Add(new Goods(player[i].goodsType, player[i].index, 0, player[i].price, player[i].points, player[i].maxPoints, player[i].name, player[i].texture));
                }
			}
		}

		// prices has one slot per basket entry.
		prices = new int[buyer.Count];
	}

	/// <summary>
	/// Applies every basket entry with units to the player, then settles money and stock.
	/// </summary>
	public virtual void Purchase ()
	{
		int i;

		for (i = 0; i < buyer.Count; i++) {
			if (buyer[i].amount > 0) {
				if (buyer[i].goodsType == PickupType.Weapon) {
					if (currentPage == ShopPage.Buy) {
						// A bought weapon is activated, with true as the last argument only when
						// its slot is already the current weapon.
						LevelStatus.player.ActivateWeapon (buyer[i].index, true, LevelStatus.player.currentWeapon == buyer[i].index ? true : false);
					}
					else {
						LevelStatus.player.ActivateWeapon (buyer[i].index, false, false);
					}
				}
                else if (buyer[i].goodsType == PickupType.Ammo) {
					if (currentPage == ShopPage.Buy) {
						LevelStatus.player.weapons[buyer[i].index].weapon.clips = LevelStatus.player.weapons[buyer[i].index].weapon.clips + buyer[i].amount;
                    }
					else {
						LevelStatus.player.weapons[buyer[i].index].weapon.clips = LevelStatus.player.weapons[buyer[i].index].weapon.clips - buyer[i].amount;
                    }
				}
                else if (buyer[i].goodsType == PickupType.Armor) {
                    // Buying or selling armor sets hasArmor to match the page, and resets armor to
                    // maxArmor in either case.
                    LevelStatus.player.playerHealth.hasArmor = currentPage == ShopPage.Buy;

                    if (LevelStatus.player.playerHealth.armorObject != null) {
						LevelStatus.player.playerHealth.armorObject.SetActive (currentPage == ShopPage.Buy ? true : false);
                    }

					LevelStatus.player.playerHealth.armor = LevelStatus.player.playerHealth.maxArmor;
				}
                else if (buyer[i].goodsType == PickupType.Life) {
					if (currentPage == ShopPage.Buy) {
						LevelStatus.player.playerHealth.lives = LevelStatus.player.playerHealth.lives + buyer[i].amount;
                    }
					else {
						LevelStatus.player.playerHealth.lives = LevelStatus.player.playerHealth.lives - buyer[i].amount;
                    }
				}
                else {
					// Any other type is an inventory slot. Buying adds units and sets the matching
					// key flag; selling removes units and clears the key flag once the slot is
					// empty.
					if (currentPage == ShopPage.Buy) {
						LevelStatus.player.inventory[buyer[i].index].amount = LevelStatus.player.inventory[buyer[i].index].amount + buyer[i].amount;

						if (buyer[i].goodsType == PickupType.FirstKey) {
							LevelStatus.player.hasFirstKey = true;
						}
						else if (buyer[i].goodsType == PickupType.SecondKey) {
							LevelStatus.player.hasSecondKey = true;
						}
						else if (buyer[i].goodsType == PickupType.ThirdKey) {
							LevelStatus.player.hasThirdKey = true;
                        }
					}
					else {
						LevelStatus.player.inventory[buyer[i].index].amount = LevelStatus.player.inventory[buyer[i].index].amount - buyer[i].amount;

                        if (LevelStatus.player.inventory[buyer[i].index].amount <= 0) {
							if (buyer[i].goodsType == PickupType.FirstKey) {
								LevelStatus.player.hasFirstKey = false;
							}
							else if (buyer[i].goodsType == PickupType.SecondKey) {
								LevelStatus.player.hasSecondKey = false;
							}
							else if (buyer[i].goodsType == PickupType.ThirdKey) {
								LevelStatus.player.hasThirdKey = false;
                            }
						}
					}

					// The inventory selection is refreshed after every inventory change.
					LevelStatus.player.SelectNextInventory();
				}
			}
		}

        // The bags are removed when switched is set and their inventory slot has been emptied.
        if (bagsScript != null && bagsScript.switched && LevelStatus.player.inventory[bagsScript.bagsInventoryIndex].amount <= 0) {
			bagsScript.RemoveBags();
		}

        // If the current weapon was sold, the last owned slot, other than the bags slot, is
        // selected, and the choice is mapped to its group primary.
        if (!LevelStatus.player.weapons[LevelStatus.player.currentWeapon].hasWeapon || LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon == null) {
            for (i = 0; i < LevelStatus.player.weapons.Length; i++) {
                if (LevelStatus.player.weapons[i].hasWeapon) {
                    if (i != bagsWeaponIndex) {
                        LevelStatus.player.currentWeapon = i;
                    }
                }
            }

			// If no other owned slot is found, the previous value is kept. The result is broadcast
			// to the player's hierarchy.
			LevelStatus.player.currentWeapon = LevelStatus.player.FindPrimary(LevelStatus.player.currentWeapon);
            LevelStatus.player.BroadcastMessage("SelectCurrentWeapon", LevelStatus.player.currentWeapon);
        }

        // The score is settled with the same total shown as Amount.
        if (currentPage == ShopPage.Buy) {
			GameStatus.levelScore -= amount;
        } else {
			GameStatus.levelScore += amount;
        }

        if (GetComponent<AudioSource>() != null && LevelStatus.gameStatus.shopGuiStyles.purchaseSound != null) {
			GetComponent<AudioSource>().PlayOneShot(LevelStatus.gameStatus.shopGuiStyles.purchaseSound, GetComponent<AudioSource>().volume);
        }

        // Sold units join the stock, either added to an entry with the same type and index or
        // appended as a new one. Bought units already left seller when they were moved into the
        // basket.
        if (currentPage == ShopPage.Sell) {
			for (i = 0; i < buyer.Count; i++) {
				if (buyer[i].amount > 0) {
					bool merged = false;

					for (int ii = 0; ii < seller.Count; ii++) {
						if (seller[ii].goodsType == buyer[i].goodsType && seller[ii].index == buyer[i].index) {
							seller[ii].amount = seller[ii].amount + buyer[i].amount;
							merged = true;
						}
					}

					if (!merged) {
						seller.Add (new Goods (buyer[i].goodsType, buyer[i].index, buyer[i].amount, buyer[i].price, buyer[i].points, buyer[i].maxPoints, buyer[i].name, buyer[i].texture));
					}
				}
			}
		}

		// Walks backwards so that RemoveAt does not shift entries not yet checked.
		for (i = seller.Count - 1; i >= 0; i--) {
			if (seller[i].amount <= 0) {
				seller.RemoveAt (i);
			}
		}

		// goods is rebuilt from the remaining stock, so the next RecreateArrays reflects this
		// deal.
		goods = new Goods[seller.Count];

		for (i = 0; i < goods.Length; i++) {
			goods[i] = new Goods (seller[i].goodsType, seller[i].index, seller[i].amount, seller[i].price, seller[i].points, seller[i].maxPoints, seller[i].name, seller[i].texture);
		}

		// This is always called from a Buy or Sell page, so it returns to the start page and
		// clears the lists.
		ShowShop (false);
	}

	/// <summary>
	/// Shows text in place of the totals row for one second and clears goodsName. A call while a
	/// message is showing is ignored.
	/// </summary>
	public virtual IEnumerator NotEnough (string text)
	{
		if (notEnough) {
			yield break;
		}

		notEnough = true;
		goodsName = string.Empty;
		notEnoughText = text;

		yield return new WaitForSeconds (1.0f);

		notEnough = false;
	}

	/// <summary>
	/// Shows the touch object only while the shop is closed and the camera is within
	/// activeDistance, so Update can open the shop through it.
	/// </summary>
	public virtual void CheckLOD ()
	{
		var distance = Vector3.Distance (touchObject.transform.position, LevelStatus.currCamera.position);
		touchObject.SetActive(!LevelStatus.pauseMenu.showShop && distance < activeDistance);
	}

	/// <summary>
	/// If the shop is open, the page is forced to Start first so that ShowShop takes its closing
	/// branch, clearing showShop and locking the cursor. CancelInvoke stops CheckLOD.
	/// </summary>
	public virtual void OnDisable ()
	{
		if (touchObject != null) {
			touchObject.SetActive (false);
		}
			
		if (LevelStatus.pauseMenu.showShop) {
			currentPage = ShopPage.Start;
			ShowShop(false);
		}

		CancelInvoke ();
	}
}
