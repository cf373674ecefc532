/*
 * Runs the game's immediate-mode menus: the main menu, the pause and game-over menu, options,
 * load-level, credits and language pages, modal dialogs, an in-game control panel and a squad
 * command bar for recruited friends. Update reads keys and buttons and stores them as one-frame
 * flags such as newGame, currGame, endlessGame and dialog, and OnGUI then treats those flags like
 * button clicks. Pausing saves and zeroes Time.timeScale, unlocks the cursor, hides HUD scripts
 * and starts looping pause music; unpausing undoes each of these. currentPage selects which page
 * OnGUI draws, and recruitNumber selects between a plain dialog (-2), commands to all recruits
 * (-1) and commands to one recruit (its index). Each page draw must pair BeginPage with EndPage,
 * because those two open and close the shared layout area and scroll view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/GUI/Pause Menu")]
public class fm : MonoBehaviour
{
    /// <summary>
    /// Set in the Inspector for the main-menu scene. When true the menu counts as paused all the
    /// time, the timeScale is not touched, and extra main-menu buttons are shown.
    /// </summary>
    public bool isMainMenu;
    /// <summary>
    /// Mirrors the last value passed to HideGUI. Update closes an open dialog as soon as this turns
    /// false, so each dialog opener sets it to true.
    /// </summary>
    [HideInInspector]public bool hideGUI;
    /// <summary>
    /// Toggled by InGameMenu. When true and the HUD is not hidden, OnGUI draws the in-game control
    /// panel while unpaused.
    /// </summary>
    [HideInInspector]public bool ingameMenu;
    [HideInInspector]public bool showDialog;
    [HideInInspector]public bool showShop;
    /// <summary>
    /// True while the player is picking a world point for a Move command. Update then raycasts left
    /// clicks instead of reading the F-key recruit shortcuts.
    /// </summary>
    [HideInInspector]public bool showDestination;
    /// <summary>
    /// Once set, the Continue and Save buttons are hidden, GameOver exits early, and OnGUI skips
    /// the in-game HUD. Every level-loading path sets it so that nothing else runs during the load.
    /// </summary>
    [HideInInspector]public bool gameOver;
    /// <summary>
    /// The HUD bar widths are read from the player's GUI textures in Start and are multiplied by
    /// the same factor as guiMult whenever the resolution changes.
    /// </summary>
    [HideInInspector]public float healthGUIWidth;
    [HideInInspector]public float oxigenGUIWidth;
    [HideInInspector]public float foodGUIWidth;
    [HideInInspector]public float armorGUIWidth;
    /// <summary>
    /// Page shown while paused. None means unpaused, and Update listens for the pause key only in
    /// that state.
    /// </summary>
    Pages currentPage;
    GameStatus gameStatus;
    LevelStatus levelStateMachine;
    AudioSource au;
    /// <summary>
    /// Holds the device sleep timeout read in Awake, so that SaveSettings can restore it when
    /// headset mode is turned off.
    /// </summary>
    int sleepTimeout;
    /// <summary>
    /// timeScale to restore on unpause. PauseGame overwrites it only with a value above zero, so
    /// pausing twice keeps the real value.
    /// </summary>
    float savedTimeScale;
    /// <summary>
    /// Selected Options tab: 0 Audio, 1 Graphics, 2 Game, 3 System, matching the order of
    /// toolbarStrings.
    /// </summary>
    int toolbarInt;
    string[] toolbarStrings;
    /// <summary>
    /// Untranslated toolbar keys. While it is empty, ToolbarText still has to run, and after that
    /// ShowLocalization re-translates from these keys when the language changes.
    /// </summary>
    string[] origToolbar;
    Vector2 scrollPosition;
    Vector2 scrollPosition2;
    /// <summary>
    /// Gathered once in Awake, so HideGUI reaches only the objects that existed at that moment.
    /// </summary>
    HideGuiWhenPaused[] hideScripts;
    /// <summary>
    /// Result of the last CheckPlayer call. It gates the Save buttons in the pause menu and the
    /// save on quit.
    /// </summary>
    bool playerOK;
    /// <summary>
    /// True for exactly one frame after a dialog or command opens or closes (see Skip). While it is
    /// set, Update ignores Escape, Action and mouse clicks, so the press that changed the state is
    /// not read a second time.
    /// </summary>
    bool skip;
    /// <summary>
    /// Computed each time the main page is drawn. Update uses the last value to let the Action
    /// button open the load page.
    /// </summary>
    bool loadLevels;
    /// <summary>
    /// Set to the state of the LaserSight, Jump and Action buttons in this frame by Update.
    /// PauseMenu and ShowHorizontal treat them as if the matching New Game, Endless War or Load
    /// current button were clicked.
    /// </summary>
    bool newGame;
    bool currGame;
    bool endlessGame;
    bool wasLocked;
    /// <summary>
    /// While true, OnGUI shows the localized level name along the bottom of the screen.
    /// ShowLevelName sets and clears it.
    /// </summary>
    bool levelName;
    /// <summary>
    /// Set to the Action button state only for plain dialogs, and ShowButtons treats it as pressing
    /// Ok.
    /// </summary>
    bool dialog;
    string dialogTitle;
    string[] dialogText;
    string dialogFunction;
    GameObject dialogScript;
    /// <summary>
    /// -2 means a plain text dialog, -1 means commands for all recruits, and 0 or more is the index
    /// of one recruit. The constructor starts it at -2.
    /// </summary>
    int recruitNumber;
    /// <summary>
    /// Time in seconds for a flick's scroll velocity to fall linearly to zero after the finger
    /// lifts.
    /// </summary>
    float inertiaDuration;
    float scrollVelocity;
    float timeTouchPhaseEnded;
    Vector3 delta;
    Vector3 prevpos;
    int framesTouched;
    /// <summary>
    /// Becomes true after more than 8 frames of touch movement. The slider code reads it to tell a
    /// scroll drag apart from a slider drag.
    /// </summary>
    bool scroll;
    float scrollFloat;

    public fm()
    {
        // Options start on the Audio tab, the dialog mode starts as a plain dialog, and the menu
        // starts unpaused.
        currentPage = Pages.None;
        sleepTimeout = 30;
        savedTimeScale = 1f;
        toolbarStrings = new string[] {
            "Audio",
            "Graphics",
            "Game",
            "System"
        };
        origToolbar = new string[0];
        recruitNumber = -2;
        inertiaDuration = 0.75f;
    }

    public virtual void Awake()
    {
        Time.timeScale = 1f;
        // Captured before headset mode can set the timeout to -1, so that the device default can
        // be restored later.
        sleepTimeout = Screen.sleepTimeout;
        if (Screen.fullScreen)
            GameStatus.fullscreenMode = true;
        // Records the startup resolution. Qualities uses it to work out the GUI scale factor when
        // the resolution changes, and UnPauseGame uses it to return to fullscreen.
        GameStatus.savedRes.width = Screen.width;
        GameStatus.savedRes.height = Screen.height;
        gameStatus = UnityEngine.Object.FindObjectOfType(typeof(GameStatus)) as GameStatus;
        hideScripts = UnityEngine.Object.FindObjectsOfType(typeof(HideGuiWhenPaused)) as HideGuiWhenPaused[];
        levelStateMachine = UnityEngine.Object.FindObjectOfType(typeof(LevelStatus)) as LevelStatus;
        // The main menu pauses at once so its page is drawn. A level scene instead locks the
        // cursor for play.
        if (isMainMenu)
            PauseGame();
        else {
            LockCursor(true);
            if (GameStatus.headsetMode) {
                // -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen on while the
                // device is worn as a headset.
                Screen.sleepTimeout = -1;
                HideGUI(false);
            }
        }
    }

    public virtual void Start()
    {
        if (levelStateMachine != null) {
            au = GetComponent<AudioSource>();
            if (au != null) {
                au.clip = levelStateMachine.levelPauseMusic;
                // A spatialBlend of 0 plays the pause music as 2D sound, and ignoreListenerPause
                // lets it keep playing after PauseGame sets AudioListener.pause.
                au.spatialBlend = 0;
                au.bypassReverbZones = true;
                au.ignoreListenerPause = true;
                au.loop = true;
                au.playOnAwake = false;
            }
        }
        // Stores the HUD bar widths at startup so they can be rescaled on a resolution change
        // without reading back already-scaled values.
        if (LevelStatus.player != null) {
            if (LevelStatus.player.playerGUI.healthGUI != null)
                healthGUIWidth = LevelStatus.player.playerGUI.healthGUI.pixelInset.width;
            if (LevelStatus.player.playerGUI.oxigenGUI != null)
                oxigenGUIWidth = LevelStatus.player.playerGUI.oxigenGUI.pixelInset.width;
            if (LevelStatus.player.playerGUI.foodGUI != null)
                foodGUIWidth = LevelStatus.player.playerGUI.foodGUI.pixelInset.width;
            if (LevelStatus.player.playerGUI.armorGUI != null)
                armorGUIWidth = LevelStatus.player.playerGUI.armorGUI.pixelInset.width;
        }
        StartCoroutine(ToolbarText());
        // Arcade levels display their name once the intro has finished.
        if (gameStatus.arcadeMode)
            StartCoroutine(ShowLevelName());
    }

    /// <summary>
    /// Waits one frame before translating the tab labels, then keeps the original keys in
    /// origToolbar. The length check means this translation runs only once for each component.
    /// </summary>
    public virtual IEnumerator ToolbarText()
    {
        if (origToolbar.Length == 0) {
            yield return null;
            origToolbar = new string [toolbarStrings.Length];
            for (int i = 0; i < origToolbar.Length; i++) {
                origToolbar[i] = toolbarStrings[i];
                toolbarStrings[i] = Lean.LeanLocalization.GetTranslationText(toolbarStrings[i]);
            }
        }
    }

    public virtual void Update()
    {
        // A dialog closes on Cancel, or when something un-hides the GUI behind it. Otherwise, only
        // plain dialogs (-2) map the Action button to Ok, and not in the frame right after
        // opening.
        if (showDialog)
            if (!hideGUI || Input.GetButtonDown("Cancel"))
                CloseDialog();
            else if (!skip && recruitNumber == -2)
                dialog = Input.GetButtonDown("Action");
        // Touch scrolling of menu pages runs whenever the game is paused, including while a dialog
        // is open.
        if (IsGamePaused())
            Scroll();
        // While loading, fading, playing an intro or showing a dialog or shop, no menu navigation
        // or pause key is read in this frame.
        if (GameStatus.isLoading || GameStatus.fade || LevelStatus.introIsPlaying || showDialog || showShop)
            return;
        if (IsGamePaused()) {
            if (currentPage == Pages.Main) {
                // On the main page these flags act as shortcuts for the New Game and Endless War
                // buttons. Cancel resumes play, but never on the main menu or after game over.
                newGame = Input.GetButtonDown("LaserSight");
                endlessGame = Input.GetButtonDown("Jump");
                if (loadLevels && Input.GetButtonDown("Action"))
                    currentPage = Pages.LoadLevels;
                else if (Input.GetButtonDown("Cancel") && !isMainMenu && !gameOver)
                    UnPauseGame();
            } else {
                // On the load page Action acts as the Load current button. On any sub-page Cancel
                // returns to the main page.
                if (currentPage == Pages.LoadLevels)
                    currGame = Input.GetButtonDown("Action");
                if (Input.GetButtonDown("Cancel"))
                    currentPage = Pages.Main;
            }
        } else if (currentPage == Pages.None) {
            // The pause key is ignored in the frame after a dialog or command closes.
            if (!skip && Input.GetKeyDown("escape"))
                PauseGame();
            if (showDestination) {
                if (!skip && Input.GetMouseButtonDown(0)) {
                    RaycastHit hitInfo = new RaycastHit();
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    // The ray reaches at most 100 units and hits only the layers in the command
                    // navmesh mask. Clicks that hit nothing leave destination mode on.
                    if (Physics.Raycast(ray, out hitInfo, 100f, (int)LevelStatus.player.playerSpeech.commands.navmeshMask)) {
                        // A single recruit is sent to the exact hit point. With all recruits (-1),
                        // each one gets the hit point plus its own offset turned into world space
                        // by the player's transform, so the group keeps its shape around the
                        // point.
                        for (int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++)
                            if (LevelStatus.player.recruitFriend.recruitedFriends[i] != null)
                                if (recruitNumber == -1 || i == recruitNumber)
                                    LevelStatus.player.recruitFriend.recruitedFriends[i].gameObject.SendMessage("CommandMove", recruitNumber != -1 ? hitInfo.point : hitInfo.point + LevelStatus.player.transform.TransformDirection(LevelStatus.player.recruitFriend.recruitedFriends[i].offsetFromPlayer), SendMessageOptions.DontRequireReceiver);
                        StartCoroutine(LevelStatus.player.playerSpeech.SayCommandWhere());
                        // Ends destination mode on the next frame, so the click is not read twice.
                        StartCoroutine(ShowDestination());
                    }
                }
            } else if (LevelStatus.player != null && LevelStatus.player.recruitFriend != null && LevelStatus.player.recruitFriend.recruitedFriends.Count > 0) {
                // F12 commands every recruit once there are two or more. F1, F2 and so on select
                // recruit 0, 1 and so on, so index 2 is F3.
                if (LevelStatus.player.recruitFriend.recruitedFriends.Count > 1 && Input.GetKeyDown("f12"))
                    ShowCommandMenu(-1);
                for (int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++)
                    if (LevelStatus.player.recruitFriend.recruitedFriends[i] != null)
                        if (Input.GetKeyDown("f" + (i + 1).ToString()))
                            ShowCommandMenu(i);
            }
        }
    }

    public virtual void OnGUI()
    {
        // The matrix scales all GUI drawing by guiMult, so screen sizes are divided by guiMult to
        // get GUI units. For example, a screen 1920 pixels wide with guiMult 1.5 is 1280 units
        // wide.
        if (gameStatus.mainMenu.guiSkin != null)
            GUI.skin = gameStatus.mainMenu.guiSkin;
        GUI.color = gameStatus.mainMenu.guiColor;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(GameStatus.guiMult, GameStatus.guiMult, 1f));
        if (!GameStatus.isLoading && !GameStatus.fade) {
            if (isMainMenu) {
                if (GameStatus.isTablet)
                    GUI.Label(new Rect(0, Screen.height / GameStatus.guiMult * 0.01f, Screen.width / GameStatus.guiMult, Screen.height / GameStatus.guiMult * 0.15f), Lean.LeanLocalization.GetTranslationText(gameStatus.mainMenu.gameTitle), gameStatus.mainMenu.titlesGuiStyle);
            } else if (IsGamePaused()) {
                // The fallback background is drawn only when no pause camera effect will be shown,
                // either because none is set or because effects are off.
                if (gameStatus.mainMenu.alternateBackground != null)
                    if (LevelStatus.pauseEffect == null || !GameStatus.enableEffects)
                    {
                        GUIStyle mystyle = new GUIStyle();
                        mystyle.normal.background = gameStatus.mainMenu.alternateBackground;
                        GUI.Label(new Rect(0, 0, Screen.width / GameStatus.guiMult, Screen.height / GameStatus.guiMult), string.Empty, mystyle);
                    }
                if (GameStatus.isTablet)
                    GUI.Label(new Rect(0, Screen.height / GameStatus.guiMult * 0.01f, Screen.width / GameStatus.guiMult, Screen.height / GameStatus.guiMult * 0.15f), !gameOver ? Lean.LeanLocalization.GetTranslationText("Paused") : Lean.LeanLocalization.GetTranslationText("Game Over"), gameStatus.mainMenu.titlesGuiStyle);
            } else {
                // The in-game HUD pieces draw only while the player is alive in play and visible.
                // The level name is drawn without these conditions.
                if (!gameOver && LevelStatus.player != null && !LevelStatus.player.hidePlayer) {
                    if (ingameMenu && !hideGUI)
                        ShowInGameMenu();
                    if (showDialog)
                        ShowDialog(recruitNumber);
                    if (!hideGUI && LevelStatus.player.recruitFriend != null && LevelStatus.player.recruitFriend.recruitedFriends.Count > 0)
                        ShowRecruits();
                }
                if (levelName)
                    GUI.Label(new Rect(0, Screen.height / GameStatus.guiMult * 0.9f, Screen.width / GameStatus.guiMult, Screen.height / GameStatus.guiMult * 0.1f), Lean.LeanLocalization.GetTranslationText(GameStatus.currentLevelName), gameStatus.mainMenu.textGuiStyle);
            }
            if (IsGamePaused()) {
                Pages page = currentPage;
                if (page == Pages.Main) {
                    // The Quit button is placed 10 screen pixels in from the top-right corner. It
                    // appears only on the desktop main menu in fullscreen, not on tablets or in
                    // WebGL.
                    if (isMainMenu && !GameStatus.isTablet && !IsBrowser() && Screen.fullScreen)
                        if (GUI.Button(new Rect(Screen.width / GameStatus.guiMult - (GUI.skin.customStyles[gameStatus.mainMenu.quitButtonStyleIndex].fixedWidth + 10 / GameStatus.guiMult), 10 / GameStatus.guiMult, GUI.skin.customStyles[gameStatus.mainMenu.quitButtonStyleIndex].fixedWidth, GUI.skin.customStyles[gameStatus.mainMenu.quitButtonStyleIndex].fixedHeight), string.Empty, GUI.skin.customStyles[gameStatus.mainMenu.quitButtonStyleIndex]))
                            Application.Quit();
                    // The language button sits below the quit slot, offset by 1.5 times the quit
                    // button's height, and opens the Localization page.
                    if (isMainMenu)
                        if (GUI.Button(new Rect(Screen.width / GameStatus.guiMult - (GUI.skin.customStyles[gameStatus.mainMenu.languageStyleIndex].fixedWidth + 10 / GameStatus.guiMult), 10 / GameStatus.guiMult + GUI.skin.customStyles[gameStatus.mainMenu.quitButtonStyleIndex].fixedHeight * 1.5f, GUI.skin.customStyles[gameStatus.mainMenu.languageStyleIndex].fixedWidth, GUI.skin.customStyles[gameStatus.mainMenu.languageStyleIndex].fixedHeight), Lean.LeanLocalization.GetTranslationObject("Flag") as Texture, GUI.skin.customStyles[gameStatus.mainMenu.languageStyleIndex]))
                            currentPage = Pages.Localization;
                    PauseMenu();
                } else if (page == Pages.LoadLevels)
                    ShowLevels();
                else if (page == Pages.Options)
                    ShowToolbar();
                else if (page == Pages.Credits)
                    ShowCredits();
                else if (page == Pages.Localization)
                    ShowLocalization();
                // Outside the main menu, the in-game time of day is shown at the top right when a
                // sky system is present.
                if (!isMainMenu && LevelStatus.skySystem != null)
                    GUI.Label(new Rect(Screen.width / GameStatus.guiMult - (120 + 10 / GameStatus.guiMult), Screen.height / GameStatus.guiMult * 0.01f, 120, Screen.height / GameStatus.guiMult * 0.15f), LevelStatus.skySystem.GetTime(LevelStatus.skySystem.time, false), gameStatus.mainMenu.textGuiStyle);
            }
        }
        // ShowLegal runs on every OnGUI call, even during loads and fades.
        ShowLegal();
    }

    public virtual void Scroll()
    {
        // With no touch, or with more than one touch, any flick inertia is played out. The
        // velocity falls linearly from its value at release to zero over inertiaDuration. For
        // example, a final delta of 3 gives 60 units per second, which is 30 after 0.375 s and
        // stops at 0.75 s.
        if (Input.touchCount != 1) {
            if (scrollVelocity != 0) {
                float inertiaProgress = (Time.time - timeTouchPhaseEnded) / inertiaDuration;
                float inertiaVelocity = Mathf.Lerp(scrollVelocity, 0f, inertiaProgress);
                scrollPosition.y = scrollPosition.y + inertiaVelocity * Time.deltaTime;
                // Mathf.Lerp clamps its progress at 1, so the velocity is already zero before it
                // is cleared here.
                if (!(inertiaProgress < 1))
                    scrollVelocity = 0;
            }
        } else {
            Touch touch = Input.touches[0];
            if (touch.phase == TouchPhase.Began) {
                // Touch position is read through Input.mousePosition, which Unity also sets from
                // the first touch.
                prevpos = Input.mousePosition;
                scrollVelocity = 0;
                framesTouched = 0;
            } else if (touch.phase == TouchPhase.Canceled)
                framesTouched = 0;
            else if (touch.phase == TouchPhase.Moved) {
                delta = Input.mousePosition - prevpos;
                prevpos = Input.mousePosition;
                // Adding the upward finger movement to scrollPosition.y makes the content follow
                // the finger as in a drag.
                scrollPosition.y = scrollPosition.y + delta.y;
                framesTouched = framesTouched + 1;
            } else if (touch.phase == TouchPhase.Ended) {
                // The last movement of one frame times 20 becomes the release velocity in units
                // per second.
                scrollVelocity = delta.y * 20;
                timeTouchPhaseEnded = Time.time;
            }
            scroll = framesTouched > 8;
        }
    }
    
    public virtual void PauseMenu()
    {
        // Every page draw pairs BeginPage with EndPage. BeginPage opens the GUILayout area and a
        // scroll view that EndPage closes.
        BeginPage(gameStatus.mainMenu.menuWidth * 0.75f, gameStatus.mainMenu.menuHeight);
        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace();
        // On the main menu the first button starts a new game from the first level. In a level it
        // resumes play. It is hidden after game over.
        if (!gameOver)
            if (isMainMenu && newGame || GUILayout.Button(!isMainMenu ? Lean.LeanLocalization.GetTranslationText("Continue") : Lean.LeanLocalization.GetTranslationText("New Game"))) {
                UnPauseGame();
                if (isMainMenu)
                    GameStatus.LoadLevelWithProgress(gameStatus.levels[0].level, gameStatus.levels[0].loadFadeTexture);
            }
        // Restart reloads the active scene. It is offered after game over only when the game-over
        // setting is RestartLevelMenu.
        if (!isMainMenu && gameStatus.arcadeMode)
            if (!gameOver || gameStatus.mainMenu.whenGameOver == WhenGameOver.RestartLevelMenu)
                if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Restart Level"))) {
                    UnPauseGame();
                    // gameOver is set before each load so that no later pause or game-over logic
                    // runs on the scene being replaced.
                    gameOver = true;
                    GameStatus.LoadLevelWithProgress(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, GameStatus.currTexture);
                }
        // Arcade: the load page is offered when there is more than one level and the first is
        // finished. Story: it is offered once the first quest of the first level has been
        // activated or is done.
        loadLevels = gameStatus.arcadeMode ? gameStatus.levels.Length > 1 && gameStatus.levels[0].levelDone : gameStatus.levels[0].quests[0].questState != QuestState.NotActivated || gameStatus.levels[0].quests[0].questDone;
        if (loadLevels && GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Load Game")))
            currentPage = Pages.LoadLevels;
        // playerOK comes from CheckPlayer, which PauseGame calls before this page is drawn.
        // SetCurrKeys receives true in story mode and false in endless mode.
        if (playerOK && !gameStatus.endless && GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Save Game"))) {
            UnPauseGame();
            gameStatus.SetCurrKeys(!gameStatus.endless);
            if (LevelStatus.player != null)
                LevelStatus.player.InfoText("Game Saved");
        }
        // Endless War appears in story mode only after a previous record exists. It saves the
        // current run when allowed, then loads the last level positioned at its last quest.
        if (!gameStatus.arcadeMode && gameStatus.previousRecord != 0)
            if (endlessGame || GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Endless War"))) {
                UnPauseGame();
                if (GameStatus.autoSave && !isMainMenu && PlayerOK())
                    if (gameStatus.resumeGame || gameStatus.endless)
                        gameStatus.SetCurrKeys(!gameStatus.endless);
                gameOver = true;
                gameStatus.resume = false;
                gameStatus.endless = true;
                // For example, if the last level has 4 quests, currQuestIndex becomes 3.
                GameStatus.currQuestIndex = gameStatus.levels[gameStatus.levels.Length - 1].quests.Length - 1;
                GameStatus.LoadLevelWithProgress(gameStatus.levels[gameStatus.levels.Length - 1].level, gameStatus.levels[gameStatus.levels.Length - 1].loadFadeTexture);
            }
        if (playerOK && gameStatus.endless && GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Save Endless"))) {
            UnPauseGame();
            gameStatus.SetCurrKeys(!gameStatus.endless);
            if (LevelStatus.player != null)
                LevelStatus.player.InfoText("Game Saved");
        }
        // Going back to the main menu saves the run when auto-save is on and the player may save,
        // resets the game state, and fades to the menu scene with the fade texture or, if there is
        // none, the fade colour.
        if (!isMainMenu && GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Main Menu"))) {
            UnPauseGame();
            if (GameStatus.autoSave && PlayerOK())
                if (gameStatus.resumeGame || gameStatus.endless)
                    gameStatus.SetCurrKeys(!gameStatus.endless);
            gameOver = true;
            gameStatus.ResetGame();
            if (gameStatus.mainMenu.fadeTexture != null)
                LevelLoadFade.FadeAndLoadLevel(gameStatus.mainMenuLevel, gameStatus.mainMenu.fadeTexture, gameStatus.mainMenu.fadeTime);
            else
                LevelLoadFade.FadeAndLoadLevel(gameStatus.mainMenuLevel, gameStatus.mainMenu.fadeColor, gameStatus.mainMenu.fadeTime);
        }
        if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Options")))
            currentPage = Pages.Options;
        if (isMainMenu && GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Credits")))
            currentPage = Pages.Credits;
        // On tablets the Quit button sits in the menu list instead of the corner, and it is never
        // shown in WebGL.
        if (isMainMenu && GameStatus.isTablet && !IsBrowser() && GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Quit")))
            Application.Quit();
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        EndPage();
    }

    public virtual void ShowRecruits()
    {
        // The recruit bar is one button high and anchored to the bottom of the screen.
        GUILayout.BeginArea(new Rect(0, Screen.height / GameStatus.guiMult - gameStatus.shopGuiStyles.buttonHeight, Screen.width / GameStatus.guiMult, Screen.height / GameStatus.guiMult), string.Empty, gameStatus.shopGuiStyles.buttonGuiStyle);
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // The All button opens the command dialog for every recruit (-1) and appears only when
        // there are two or more recruits.
        if (LevelStatus.player.recruitFriend.recruitedFriends.Count > 1 && GUILayout.Button(Lean.LeanLocalization.GetTranslationText("All"), gameStatus.shopGuiStyles.buttonGuiStyle, GUILayout.Width(gameStatus.shopGuiStyles.buttonWidth), GUILayout.Height(gameStatus.shopGuiStyles.buttonHeight)))
            ShowCommandMenu(-1);
        for (int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++)
            if (LevelStatus.player.recruitFriend.recruitedFriends[i] != null) {
                if (LevelStatus.player.recruitFriend.recruitedFriends.Count > 1)
                    GUILayout.Space(gameStatus.shopGuiStyles.buttonWidth * 0.5f);
                // An inactive recruit shows its deactivated avatar when one is set, otherwise its
                // normal avatar.
                Texture avatar = LevelStatus.player.recruitFriend.recruitedFriends[i].deactivatedAvatar != null && !LevelStatus.player.recruitFriend.recruitedFriends[i].gameObject.activeSelf ? LevelStatus.player.recruitFriend.recruitedFriends[i].deactivatedAvatar : LevelStatus.player.recruitFriend.recruitedFriends[i].avatar;
                if (GUILayout.Button(avatar, gameStatus.shopGuiStyles.buttonGuiStyle, GUILayout.Width(gameStatus.shopGuiStyles.buttonWidth), GUILayout.Height(gameStatus.shopGuiStyles.buttonHeight)))
                    ShowCommandMenu(i);
            }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }

    public virtual void ShowCommandMenu(int i)
    {
        // Opens the command dialog for recruit i, or for all recruits when i is -1. The cursor is
        // freed and the HUD hidden, so Update keeps the dialog open.
        LockCursor(false);
        HideGUI(true);
        recruitNumber = i;
        showDialog = true;
        dialogScript = null;
        // Maps the index to a spoken-style title: -1 gives "To all recruits", 0 to 5 give "To one"
        // through "To six", and larger indexes give "To " plus the number, so 7 gives "To 7".
        dialogTitle = i != -1 ? i != 0 ? i != 1 ? i != 2 ? i != 3 ? i != 4 ? i != 5 ? "To " + i.ToString() : "To six" : "To five" : "To four" : "To three" : "To two" : "To one" : "To all recruits";
        StartCoroutine(Skip());
    }

    public virtual void InGameMenu()
    {
        ingameMenu = !ingameMenu;
    }

    public virtual void ShowInGameMenu()
    {
        GUILayout.BeginArea(new Rect(Screen.width / (2 * GameStatus.guiMult) - gameStatus.ingameMenu.ingameWidth * 0.5f, Screen.height / GameStatus.guiMult * 0.05f, gameStatus.ingameMenu.ingameWidth, gameStatus.ingameMenu.ingameHeight), string.Empty, gameStatus.ingameMenu.backGuiStyle);
        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Player controls:"));
        GUILayout.BeginHorizontal();
        // Each row shows one button for the current state, and clicking it switches to the other
        // state: camera view, aiming down sight, and crouch.
        if (LevelStatus.player.tpsCam != null)
            if (LevelStatus.player.tpsCam.startThirdPerson && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.tpsView), gameStatus.ingameMenu.buttonsGuiStyle))
                LevelStatus.player.tpsCam.startThirdPerson = false;
            else if (!LevelStatus.player.tpsCam.startThirdPerson && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.fpsView), gameStatus.ingameMenu.buttonsGuiStyle))
                LevelStatus.player.tpsCam.startThirdPerson = true;
        // When there is no third-person camera the shared first-person downSight flag is used,
        // otherwise the third-person one.
        if ((LevelStatus.player.tpsCam == null ? !FPSCamera.downSight : !TPSCamera.downSight) && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.outOfSight), gameStatus.ingameMenu.buttonsGuiStyle))
            if (LevelStatus.player.tpsCam != null)
                TPSCamera.downSight = true;
            else
                FPSCamera.downSight = true;
        else if ((LevelStatus.player.tpsCam == null ? FPSCamera.downSight : TPSCamera.downSight) && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.inSight), gameStatus.ingameMenu.buttonsGuiStyle))
            if (LevelStatus.player.tpsCam != null)
                TPSCamera.downSight = false;
            else
                FPSCamera.downSight = false;
        if ((LevelStatus.player.tpsAnim == null ? !LevelStatus.player.fpsAnim.crouch : !LevelStatus.player.tpsAnim.crouch) && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.standing), gameStatus.ingameMenu.buttonsGuiStyle))
            if (LevelStatus.player.tpsAnim != null)
                LevelStatus.player.tpsAnim.Crouch();
            else
                LevelStatus.player.fpsAnim.Crouch();
        else if ((LevelStatus.player.tpsAnim == null ? LevelStatus.player.fpsAnim.crouch : LevelStatus.player.tpsAnim.crouch) && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.crouched), gameStatus.ingameMenu.buttonsGuiStyle))
            if (LevelStatus.player.tpsAnim != null)
                LevelStatus.player.tpsAnim.Crouch();
            else
                LevelStatus.player.fpsAnim.Crouch();
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical();
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Weapon controls:"));
        GUILayout.BeginHorizontal();
        // Buttons for fire mode and primary/secondary appear only when the current slot holds a
        // weapon component.
        if (LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon != null) {
            // Fire mode moves on from Auto to Single to Burst to Auto. Each step is offered only
            // if the weapon allows that target mode, so a weapon can stop at a mode with no button
            // shown.
            if (LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon.useSingleFire && LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon.burstMode == BurstMode.Auto && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.autoFireMode), gameStatus.ingameMenu.buttonsGuiStyle))
                LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon.burstMode = BurstMode.Single;
            else if (LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon.useBurstFire && LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon.burstMode == BurstMode.Single && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.singleFireMode), gameStatus.ingameMenu.buttonsGuiStyle))
                LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon.burstMode = BurstMode.Burst;
            else if (LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon.useAutoFire && LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon.burstMode == BurstMode.Burst && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.burstFireMode), gameStatus.ingameMenu.buttonsGuiStyle))
                LevelStatus.player.weapons[LevelStatus.player.currentWeapon].weapon.burstMode = BurstMode.Auto;
            // Primary/secondary switching is passed to each SwitchWeapons component on the player.
            if (!LevelStatus.player.primary && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.secondaryMode), gameStatus.ingameMenu.buttonsGuiStyle))
                foreach (SwitchWeapons sw in LevelStatus.player.switchWeapons)
                    sw.PrimarySecondary();
            else if (LevelStatus.player.primary && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.primaryMode), gameStatus.ingameMenu.buttonsGuiStyle))
                foreach (SwitchWeapons sw in LevelStatus.player.switchWeapons)
                    sw.PrimarySecondary();
        }
        if (GUILayout.Button(new GUIContent(gameStatus.ingameMenu.previousWeapon), gameStatus.ingameMenu.buttonsGuiStyle))
            LevelStatus.player.playerWeapons.PreviousWeapon();
        if (GUILayout.Button(new GUIContent(gameStatus.ingameMenu.nextWeapon), gameStatus.ingameMenu.buttonsGuiStyle))
            LevelStatus.player.playerWeapons.NextWeapon();
        if (LevelStatus.player.weapons[LevelStatus.player.currentWeapon].hasWeapon && GUILayout.Button(new GUIContent(gameStatus.ingameMenu.dropWeapon), gameStatus.ingameMenu.buttonsGuiStyle))
            LevelStatus.player.Drop(LevelStatus.player.currentWeapon, true);
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Go to pause menu:"));
        GUILayout.FlexibleSpace();
        // Closes the panel before pausing, so it is not drawn again after unpausing.
        if (GUILayout.Button(new GUIContent(gameStatus.ingameMenu.pauseMenu), gameStatus.ingameMenu.buttonsGuiStyle)) {
            ingameMenu = false;
            PauseGame();
        }
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    public virtual void PauseGame()
    {
        // Keeps the last running timeScale. A second call while already paused sees 0 and leaves
        // savedTimeScale as it was.
        if (!(Time.timeScale <= 0))
            savedTimeScale = Time.timeScale;
        // CheckPlayer runs before the page is drawn, so the Save buttons reflect the player's
        // state at the moment of pausing.
        CheckPlayer();
        currentPage = Pages.Main;
        LockCursor(false);
        if (!isMainMenu) {
            // Any open dialog, command dialog or destination pick is discarded before pausing.
            CloseAll();
            HideGUI(true);
            // A dead player with no lives left turns this pause into the game-over menu at once.
            // GameOver is started without delay, so it does not call PauseGame again.
            if (LevelStatus.player != null && LevelStatus.player.isDead && LevelStatus.player.playerHealth.lives <= 0)
                StartCoroutine(GameOver(false));
            Time.timeScale = 0;
            // Switches cameras again for the paused state. SaveSettings also calls ChangeCamera
            // after camera effects are enabled.
            levelStateMachine.ChangeCamera(LevelStatus.currCamera);
            AudioListener.pause = true;
        }
        if (au != null) {
            // Pitch is reset to 1 before the pause music plays.
            au.pitch = 1f;
            au.Play();
        }
    }

    public virtual void UnPauseGame()
    {
        // Returns to the stored fullscreen resolution, which the Options page may have changed.
        if (GameStatus.fullscreenMode)
            Screen.SetResolution(GameStatus.savedRes.width, GameStatus.savedRes.height, true);
        currentPage = Pages.None;
        // With the shop open the cursor stays free and the HUD stays hidden.
        if (!showShop)
            LockCursor(true);
        if (!isMainMenu) {
            // The HUD is not restored during an intro or while the player is dead.
            if (!showShop && !LevelStatus.introIsPlaying)
                if (LevelStatus.player == null || !LevelStatus.player.isDead)
                    HideGUI(false);
            Time.timeScale = savedTimeScale;
            levelStateMachine.ChangeCamera(LevelStatus.currCamera);
        }
        // Pause only holds the music track, so the next PauseGame resumes it from the same point
        // instead of restarting it.
        if (au != null)
            au.Pause();
        AudioListener.pause = false;
    }
    
    public virtual void SaveSettings()
    {
        // Booleans are stored in PlayerPrefs as 1 for true and 0 for false. Radar and gyro keys
        // are written only when those menus are shown.
        PlayerPrefs.SetFloat("listenerVolume", GameStatus.listenerVolume);
        PlayerPrefs.SetFloat("musicVolume", GameStatus.musicVolume);
        PlayerPrefs.SetInt("enableLights", !GameStatus.enableLights ? 0 : 1);
        PlayerPrefs.SetInt("enableEffects", !GameStatus.enableEffects ? 0 : 1);
        if (GameStatus.enableEffects)
            levelStateMachine.ChangeCamera(LevelStatus.currCamera);
        gameStatus.SetWaterEffects();
        if (gameStatus.showRadarMenu) {
            PlayerPrefs.SetInt("radar", !GameStatus.showRadar ? 0 : 1);
            PlayerPrefs.SetInt("realMode", !GameStatus.realMode ? 0 : 1);
        }
        PlayerPrefs.SetInt("autoAiming", !gameStatus.autoAim.autoAiming ? 0 : 1);
        PlayerPrefs.SetInt("relativeToPlayer", !gameStatus.autoAim.relativeToPlayer ? 0 : 1);
        PlayerPrefs.SetInt("followCamera", !GameStatus.followCamera ? 0 : 1);
        PlayerPrefs.SetInt("fightCamera", !GameStatus.fightCamera ? 0 : 1);
        PlayerPrefs.SetInt("swipe", !GameStatus.swipe ? 0 : 1);
        PlayerPrefs.SetFloat("mouseSensitivityX", GameStatus.mouseSensitivityX);
        PlayerPrefs.SetFloat("mouseSensitivityY", GameStatus.mouseSensitivityY);
        PlayerPrefs.SetInt("autoSave", !GameStatus.autoSave ? 0 : 1);
        if (GameStatus.gyroSupported) {
            PlayerPrefs.SetInt("headsetMode", !GameStatus.headsetMode ? 0 : 1);
            PlayerPrefs.SetInt("useGyro", !GameStatus.useGyro ? 0 : 1);
            PlayerPrefs.SetInt("fullVR", !GameStatus.fullVR ? 0 : 1);
            PlayerPrefs.SetInt("fingerRotation", !GameStatus.fingerRotation ? 0 : 1);
            PlayerPrefs.SetFloat("gyroSensitivity", GameStatus.gyroSensitivity);
            PlayerPrefs.SetFloat("gyroSmoothing", GameStatus.gyroSmoothing);
            // Headset mode keeps the screen awake (-1). Otherwise the timeout read in Awake is
            // restored.
            Screen.sleepTimeout = !GameStatus.headsetMode ? sleepTimeout : -1;
            if (LevelStatus.player != null) {
                if (LevelStatus.player.tpsAnim != null)
                    LevelStatus.player.tpsAnim.AttachGyro(GameStatus.useGyro || GameStatus.headsetMode);
                if (LevelStatus.player.tpsCam != null && GameStatus.headsetMode)
                    LevelStatus.player.tpsCam.startThirdPerson = false;
            }
        }
    }
    
    public virtual void BeginPage(float width, float height)
    {
        string screenTitle = string.Empty;
        // A title is set only when the back style is the "window" style, because only a window
        // draws it. Other styles get a boxed heading inside the page instead.
        if (gameStatus.mainMenu.backGuiStyle == "window")
            if (currentPage == Pages.Main)
                if (GameStatus.isTablet)
                    screenTitle = !isMainMenu ? !gameOver ? "Pause Menu" : "Game Over Menu" : "Main Menu";
                else
                    screenTitle = !isMainMenu ? !gameOver ? "Pause" : "Game Over" : gameStatus.mainMenu.gameTitle;
            else if (currentPage == Pages.LoadLevels)
                screenTitle = "Load Game";
            else if (currentPage == Pages.Options)
                screenTitle = "Options";
            else if (currentPage == Pages.Credits)
                screenTitle = "Credits";
            else if (currentPage == Pages.Localization)
                screenTitle = "Select Language";
            else if (showDialog)
                screenTitle = dialogTitle;
        if (GameStatus.isTablet)
            GUILayout.BeginArea(new Rect(Screen.width / (2 * GameStatus.guiMult) - width * 0.5f, Screen.height / (2 * GameStatus.guiMult) - height * 0.5f, width, height), Lean.LeanLocalization.GetTranslationText(screenTitle), gameStatus.mainMenu.backGuiStyle);
        else {
            // fitsScreen is true when the page fits with top padding on both sides, and then the page is
            // centred. Otherwise it is pinned below the top padding.
            bool fitsScreen = (Screen.height / GameStatus.guiMult > height + GUI.skin.window.padding.top * 2);
            // If the page is taller than the screen minus the top padding, it is cut down to that
            // size. For example, a screen 600 units tall with padding 20 clips a page 700 high to
            // 580 and pins it at y 20.
            if (!(Screen.height / GameStatus.guiMult >= height + GUI.skin.window.padding.top))
                height = Screen.height / GameStatus.guiMult - GUI.skin.window.padding.top;
            GUILayout.BeginArea(new Rect(Screen.width / (2 * GameStatus.guiMult) - width * 0.5f, !fitsScreen ? GUI.skin.window.padding.top : Screen.height / (2 * GameStatus.guiMult) - height * 0.5f, width, height), Lean.LeanLocalization.GetTranslationText(screenTitle), gameStatus.mainMenu.backGuiStyle);
        }
        if (gameStatus.mainMenu.backGuiStyle != "window") {
            if (currentPage == Pages.LoadLevels)
                GUILayout.Box(Lean.LeanLocalization.GetTranslationText("Select level to load:"));
            else if (currentPage == Pages.Credits)
                GUILayout.Box(Lean.LeanLocalization.GetTranslationText("Credits:"));
            else if (currentPage == Pages.Localization)
                GUILayout.Box(Lean.LeanLocalization.GetTranslationText("Select language:"));
            else if (showDialog)
                screenTitle = dialogTitle;
        } else
            GUILayout.Space(GUI.skin.window.padding.top);
        // Options and Load Levels open their own scroll view below a fixed header, so only the
        // other pages open one here. EndScrollView in EndPage closes whichever one is open.
        if (currentPage != Pages.Options && currentPage != Pages.LoadLevels)
            scrollPosition = GUILayout.BeginScrollView(scrollPosition);
    }

    public virtual void ShowBackButton()
    {
        // Leaving Options through its button is what writes the settings to PlayerPrefs.
        if (currentPage == Pages.Options) {
            if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Save/Back"))) {
                SaveSettings();
                currentPage = Pages.Main;
            }
        } else if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Back")))
            currentPage = Pages.Main;
    }

    public virtual void ShowButtons()
    {
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // A dialog with a callback shows Ok and Cancel, and Ok sends dialogFunction to
        // dialogScript first. Otherwise one button closes it: Ok for plain dialogs, Cancel for
        // recruit commands.
        if (dialogScript != null) {
            if (dialog || GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Ok"))) {
                dialogScript.SendMessage(dialogFunction, SendMessageOptions.DontRequireReceiver);
                CloseDialog();
            }
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Cancel")))
                CloseDialog();
        } else if (dialog || GUILayout.Button(recruitNumber <= -2 ? Lean.LeanLocalization.GetTranslationText("Ok") : Lean.LeanLocalization.GetTranslationText("Cancel")))
            CloseDialog();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    public virtual void EndPage()
    {
        GUILayout.EndScrollView();
        // A dialog shows its own buttons in place of Back. The main page has neither.
        if (!gameOver && showDialog)
            ShowButtons();
        else if (currentPage != Pages.Main)
            ShowBackButton();
        GUILayout.EndArea();
    }

    public virtual void ShowLevels()
    {
        BeginPage(gameStatus.mainMenu.menuWidth, gameStatus.mainMenu.menuHeight);
        int completedLevel;
        // resumeLevel becomes one past the last finished level, leaving out the final level. For
        // example, with 3 levels where the first two are done, resumeLevel is 2.
        int resumeLevel = 0;
        int resumeQuest = 0;
        for (int i = 0; i < gameStatus.levels.Length - 1; i++)
            if (gameStatus.levels[i].levelDone)
                resumeLevel = i + 1;
        if (!gameStatus.arcadeMode) {
            // resumeQuest is the highest quest number in resumeLevel whose scene PlayerPrefs key
            // is stored as Done, or 0 when none is.
            for (int i = 0; i < gameStatus.levels[resumeLevel].quests.Length; i++)
                if (PlayerPrefs.GetInt(gameStatus.levels[resumeLevel].quests[i].level) == (int)QuestState.Done && gameStatus.levels[resumeLevel].quests[i].number > resumeQuest)
                    resumeQuest = gameStatus.levels[resumeLevel].quests[i].number;
            // Load current is offered when the saved resume point is at or past resumeLevel and
            // either matches the highest done quest with quests still left, or lies ahead of it
            // within the quest count.
            if (gameStatus.resumeLevelIndex >= resumeLevel && gameStatus.resumeQuestIndex != -1)
                if (gameStatus.resumeQuestNumber == resumeQuest && resumeQuest < gameStatus.levels[resumeLevel].quests.Length || gameStatus.resumeQuestNumber > resumeQuest && gameStatus.resumeQuestNumber <= gameStatus.levels[resumeLevel].quests.Length)
                    ShowHorizontal(gameStatus.resumeLevelIndex, gameStatus.resumeQuestIndex, true, "Load current");
        } else if (resumeLevel > 1 && !gameStatus.levels[resumeLevel].levelDone)
            ShowHorizontal(resumeLevel, -1, false, "Load current");
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        for (completedLevel = 0; completedLevel < gameStatus.levels.Length; completedLevel++) {
            if (!gameStatus.arcadeMode) {
                // Quest numbers are taken as running from 1 to the quest count. A slot is listed
                // if its own quest is done in memory, otherwise any quest carrying that number
                // with a Done key in PlayerPrefs is listed.
                for (int i = 1; i <= gameStatus.levels[completedLevel].quests.Length; i++)
                    if (gameStatus.levels[completedLevel].quests[i - 1].questDone)
                        ShowHorizontal(completedLevel, i - 1, false, "Load");
                    else {
                        for (int j = 0; j < gameStatus.levels[completedLevel].quests.Length; j++)
                            if (gameStatus.levels[completedLevel].quests[j].number == i && PlayerPrefs.GetInt(gameStatus.levels[completedLevel].quests[j].level) == (int)QuestState.Done)
                                ShowHorizontal(completedLevel, j, false, "Load");
                    }
            }
            // Finishing a level makes the next level loadable from its start. The final level
            // never adds an entry.
            if (gameStatus.levels[completedLevel].levelDone && completedLevel < gameStatus.levels.Length - 1)
                ShowHorizontal(completedLevel + 1, -1, false, "Load");
        }
        EndPage();
    }

    /// <summary>
    /// A negative quest index draws a level row, otherwise a quest row. Each row shows a thumbnail
    /// and a localized description, falling back to the scene name when there is no description.
    /// </summary>
    public virtual void ShowHorizontal(int level, int quest, bool resume, string text)
    {
        GUILayout.BeginHorizontal("box");
        if (quest < 0) {
            if (gameStatus.levels[level].levelThumbnail != null)
                GUILayout.Label(gameStatus.levels[level].levelThumbnail, GUILayout.ExpandWidth(false));
            if (gameStatus.levels[level].levelDescription != string.Empty)
                GUILayout.Label(Lean.LeanLocalization.GetTranslationText(gameStatus.levels[level].levelDescription));
            else
                GUILayout.Label(gameStatus.levels[level].level);
        } else {
            if (gameStatus.levels[level].quests[quest].questThumbnail != null)
                GUILayout.Label(gameStatus.levels[level].quests[quest].questThumbnail, GUILayout.ExpandWidth(false));
            if (gameStatus.levels[level].quests[quest].questDescription != string.Empty)
                GUILayout.Label(Lean.LeanLocalization.GetTranslationText(gameStatus.levels[level].quests[quest].questDescription));
            else
                GUILayout.Label(gameStatus.levels[level].quests[quest].level);
        }
        // The Action shortcut in currGame applies only to the Load current row.
        if (currGame && text == "Load current" || GUILayout.Button(Lean.LeanLocalization.GetTranslationText(text), GUILayout.ExpandWidth(false))) {
            UnPauseGame();
            if (!gameStatus.arcadeMode) {
                // Story loads save the current run first when auto-save is on. They then leave
                // endless mode and set the quest index and resume flag that the loaded scene
                // reads.
                if (GameStatus.autoSave && !isMainMenu)
                    if (gameStatus.resumeGame || gameStatus.endless)
                        gameStatus.SetCurrKeys(!gameStatus.endless);
                gameStatus.endless = false;
                gameStatus.resume = resume;
                GameStatus.currQuestIndex = quest;
            }
            gameOver = true;
            GameStatus.LoadLevelWithProgress(gameStatus.levels[level].level, gameStatus.levels[level].loadFadeTexture);
        }
        GUILayout.EndHorizontal();
    }

    public virtual void ShowToolbar()
    {
        BeginPage(gameStatus.mainMenu.menuWidth, gameStatus.mainMenu.menuHeight);
        // The tab labels come from toolbarStrings, which ToolbarText translates. Each tab draws
        // its own controls inside this scroll view.
        toolbarInt = GUILayout.Toolbar(toolbarInt, toolbarStrings);
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        if (toolbarInt == 0)
            VolumeControl();
        else if (toolbarInt == 1)
            Qualities();
        else if (toolbarInt == 2)
            GameSettings();
        else if (toolbarInt == 3)
            ShowDevice();
        EndPage();
    }

    public virtual void VolumeControl()
    {
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Main volume:") + " " + GameStatus.listenerVolume.ToString("f1"));
        // While a touch scroll is active (scroll), the slider is fed scrollFloat. The sliders are
        // limited to 0 to 1.
        scrollFloat = GameStatus.listenerVolume;
        GameStatus.listenerVolume = GUILayout.HorizontalSlider(!scroll ? GameStatus.listenerVolume : scrollFloat, 0f, 1f);
        // The main volume is applied at once through AudioListener.volume. The music volume is
        // only stored here.
        AudioListener.volume = GameStatus.listenerVolume;
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Music volume:") + " " + GameStatus.musicVolume.ToString("f1"));
        scrollFloat = GameStatus.musicVolume;
        GameStatus.musicVolume = GUILayout.HorizontalSlider(!scroll ? GameStatus.musicVolume : scrollFloat, 0f, 1f);
    }

    public virtual void Qualities()
    {
        Resolution[] resolutions = Screen.resolutions;
        // Resolution choices are listed only when the device reports more than one, or in the
        // Editor.
        if (resolutions.Length > 1 || Application.isEditor) {
            if (!Screen.fullScreen)
                GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Select fullscreen resolution:"));
            else
                GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Select resolution:"));
            scrollPosition2 = GUILayout.BeginScrollView(scrollPosition2, GUILayout.Width(0), GUILayout.Height(gameStatus.mainMenu.menuHeight * 0.25f));
            float newWidth;
            float oldWidth;
            float scaleFactor;
            GUIScaling guiScaling;
            foreach (Resolution resolution in resolutions)
                if (GUILayout.Button(resolution.width + "x" + resolution.height)) {
                    // WebGL and fullscreen sessions switch in fullscreen, and windowed sessions
                    // stay windowed.
                    if (Screen.fullScreen || IsBrowser()) {
                        Screen.SetResolution(resolution.width, resolution.height, true);
                        GameStatus.fullscreenMode = true;
                    } else {
                        Screen.SetResolution(resolution.width, resolution.height, false);
                        GameStatus.fullscreenMode = false;
                    }
                    newWidth = resolution.width;
                    oldWidth = GameStatus.savedRes.width;
                    // The GUI scale follows the width change. For example, going from 1280 to 1920
                    // wide gives 1.5, so guiMult, the HUD widths, the sticks, the radar and the
                    // progress bar all grow by 1.5.
                    scaleFactor = newWidth / oldWidth;
                    GameStatus.guiMult *= scaleFactor;
                    guiScaling = UnityEngine.Object.FindObjectOfType(typeof(GUIScaling)) as GUIScaling;
                    if (guiScaling != null) {
                        guiScaling.ScaleGUI(scaleFactor);
                        guiScaling.ScaleSticks();
                    }
                    if (LevelStatus.radar != null)
                        LevelStatus.radar.ScaleRadar();
                    if (LevelStatus.player != null) {
                        healthGUIWidth *= scaleFactor;
                        oxigenGUIWidth *= scaleFactor;
                        foodGUIWidth *= scaleFactor;
                        armorGUIWidth *= scaleFactor;
                        // Start is called again on the player so its HUD is laid out for the new
                        // size.
                        LevelStatus.player.Start();
                    }
                    gameStatus.ScaleProgress(scaleFactor);
                    // The new resolution becomes the reference for the next scale factor and for
                    // the return to fullscreen.
                    GameStatus.savedRes = resolution;
                }
            GUILayout.EndScrollView();
            // Leaving fullscreen clears the flag, so UnPauseGame no longer forces fullscreen.
            if (Screen.fullScreen || GameStatus.fullscreenMode) {
                GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Fullscreen mode:") + " " + GameStatus.savedRes.width + "x" + GameStatus.savedRes.height);
                if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Exit fullscreen mode"))) {
                    GameStatus.fullscreenMode = false;
                    if (Screen.fullScreen)
                        Screen.fullScreen = false;
                }
            } else {
                GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Window mode:") + " " + Screen.width + "x" + Screen.height);
                if (!IsBrowser() && GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Switch to fullscreen mode"))) {
                    GameStatus.fullscreenMode = true;
                    Screen.SetResolution(GameStatus.savedRes.width, GameStatus.savedRes.height, true);
                }
            }
        }
        QualityControl();
    }

    public virtual void QualityControl()
    {
        GameStatus.enableLights = GUILayout.Toggle(GameStatus.enableLights, Lean.LeanLocalization.GetTranslationText("Enable lights and shadows"));
        GameStatus.enableEffects = GUILayout.Toggle(GameStatus.enableEffects, Lean.LeanLocalization.GetTranslationText("Enable camera effects"));
        string[] names = QualitySettings.names;
        // Shows only the name of the active quality level, translated.
        for (int i = 0; i < names.Length; i++)
            if (i == QualitySettings.GetQualityLevel())
                GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Quality:") + " " + Lean.LeanLocalization.GetTranslationText(names[i]));
        GUILayout.BeginHorizontal();
        if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Decrease")))
            QualitySettings.DecreaseLevel();
        if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Increase")))
            QualitySettings.IncreaseLevel();
        GUILayout.EndHorizontal();
    }

    public virtual void GameSettings()
    {
        gameStatus.autoAim.autoAiming = GUILayout.Toggle(gameStatus.autoAim.autoAiming, Lean.LeanLocalization.GetTranslationText("Autoaiming"));
        // The relative-to-player option is indented under auto-aim and is hidden while the fight
        // camera is chosen.
        if (gameStatus.autoAim.autoAiming && !GameStatus.fightCamera) {
            GUILayout.BeginHorizontal();
            GUILayout.Space(GUI.skin.toggle.fixedWidth * 0.75f);
            GUILayout.BeginVertical();
            gameStatus.autoAim.relativeToPlayer = GUILayout.Toggle(gameStatus.autoAim.relativeToPlayer, Lean.LeanLocalization.GetTranslationText("Autoaiming relative to Player"));
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }
        if (gameStatus.showRadarMenu) {
            GameStatus.showRadar = GUILayout.Toggle(GameStatus.showRadar, Lean.LeanLocalization.GetTranslationText("Show Radar"));
            if (GameStatus.showRadar) {
                GUILayout.BeginHorizontal();
                GUILayout.Space(GUI.skin.toggle.fixedWidth * 0.75f);
                GUILayout.BeginVertical();
                GameStatus.realMode = GUILayout.Toggle(GameStatus.realMode, Lean.LeanLocalization.GetTranslationText("Hardcore Realistic Mode"));
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
            }
        }
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Aim Mode Camera Type:"));
        GUILayout.BeginHorizontal();
        // The two toggles act as a radio pair on the single fightCamera flag.
        if (GUILayout.Toggle(GameStatus.fightCamera, Lean.LeanLocalization.GetTranslationText("Fight Camera"), GUILayout.ExpandWidth(true)))
            GameStatus.fightCamera = true;
        if (GUILayout.Toggle(!GameStatus.fightCamera, Lean.LeanLocalization.GetTranslationText("PC/VR Headset"), GUILayout.ExpandWidth(true)))
            GameStatus.fightCamera = false;
        GUILayout.EndHorizontal();
        if (!GameStatus.useGyro) {
            GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Autorotate Camera To Follow Player:"));
            GameStatus.followCamera = GUILayout.Toggle(GameStatus.followCamera, Lean.LeanLocalization.GetTranslationText("Autorotate"));
        }
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Camera Sensitivity X:") + " " + GameStatus.mouseSensitivityX.ToString("f1"));
        scrollFloat = GameStatus.mouseSensitivityX;
        // Camera sensitivity sliders run from 15 to 40 for X and from 7.5 to 20 for Y.
        GameStatus.mouseSensitivityX = GUILayout.HorizontalSlider(!scroll ? GameStatus.mouseSensitivityX : scrollFloat, 15f, 40f);
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Camera Sensitivity Y:") + " " + GameStatus.mouseSensitivityY.ToString("f1"));
        scrollFloat = GameStatus.mouseSensitivityY;
        GameStatus.mouseSensitivityY = GUILayout.HorizontalSlider(!scroll ? GameStatus.mouseSensitivityY : scrollFloat, 7.5f, 20f);
        if (GameStatus.gyroSupported) {
            GameStatus.headsetMode = GUILayout.Toggle(GameStatus.headsetMode, Lean.LeanLocalization.GetTranslationText("VR Headset Mode"));
            // Headset mode hides the gyro options. Full VR mode swaps the sensitivity slider, 1 to
            // 5, for a smoothing slider, 0.1 to 1, and a view-change toggle.
            if (!GameStatus.headsetMode) {
                GameStatus.useGyro = GUILayout.Toggle(GameStatus.useGyro, Lean.LeanLocalization.GetTranslationText("Use Gyroscope"));
                if (GameStatus.useGyro) {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(GUI.skin.toggle.fixedWidth * 0.75f);
                    GUILayout.BeginVertical();
                    GameStatus.fullVR = GUILayout.Toggle(GameStatus.fullVR, Lean.LeanLocalization.GetTranslationText("Virtual Reality Mode"));
                    if (GameStatus.fullVR) {
                        GameStatus.fingerRotation = GUILayout.Toggle(GameStatus.fingerRotation, Lean.LeanLocalization.GetTranslationText("Allow View Change"));
                        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Gyroscope Filter Speed (Max - No Filtering):") + " " + GameStatus.gyroSmoothing.ToString("f2"));
                        GameStatus.gyroSmoothing = GUILayout.HorizontalSlider(GameStatus.gyroSmoothing, 0.1f, 1f);
                    } else {
                        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Gyroscope Sensitivity:") + " " + GameStatus.gyroSensitivity.ToString("f1"));
                        GameStatus.gyroSensitivity = GUILayout.HorizontalSlider(GameStatus.gyroSensitivity, 1f, 5f);
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
            }
        }
    }
    
    public virtual void ShowDevice()
    {
        // These two toggles take effect at once, while the other settings are saved on Save/Back.
        // The rest of the tab only reports system information.
        GameStatus.autoSave = GUILayout.Toggle(GameStatus.autoSave, Lean.LeanLocalization.GetTranslationText("Auto Save"));
        GameStatus.showFps = GUILayout.Toggle(GameStatus.showFps, Lean.LeanLocalization.GetTranslationText("Show FPS"));
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("System memory:") + " " + SystemInfo.systemMemorySize + " MB");
        if (GameStatus.lowMemory)
            GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Not Enough Memory") + "\n" + Lean.LeanLocalization.GetTranslationText("To Run The Game!"), "box");
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Processors Count:") + " " + SystemInfo.processorCount + "\n" + SystemInfo.processorType);
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Graphics:") + " " + SystemInfo.graphicsDeviceName + " " + SystemInfo.graphicsMemorySize + " MB\n" + SystemInfo.graphicsDeviceVersion + "\n" + "Shader Level " + SystemInfo.graphicsShaderLevel + "\n" + SystemInfo.graphicsDeviceVendor);
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Gyroscope:") + " " + (!SystemInfo.supportsGyroscope ? Lean.LeanLocalization.GetTranslationText("No") : Lean.LeanLocalization.GetTranslationText("Yes")));
        if (!SystemInfo.supportsGyroscope)
            GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Try To Run The Game On Device") + "\n" + Lean.LeanLocalization.GetTranslationText("With Gyroscope Support!"), "box");
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Accelerometer:") + " " + (!SystemInfo.supportsAccelerometer ? Lean.LeanLocalization.GetTranslationText("No") : Lean.LeanLocalization.GetTranslationText("Yes")));
        GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Operating System:") + " " + SystemInfo.operatingSystem);
    }
    
    public virtual void ShowCredits()
    {
        BeginPage(gameStatus.mainMenu.menuWidth, gameStatus.mainMenu.menuHeight);
        for (int i = 0; i < gameStatus.mainMenu.credits.Length; i++)
            GUILayout.Label(Lean.LeanLocalization.GetTranslationText(gameStatus.mainMenu.credits[i]));
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // The link button appears only when a credits URL is set.
        if (gameStatus.mainMenu.creditsUrl != string.Empty && GUILayout.Button(Lean.LeanLocalization.GetTranslationText(gameStatus.mainMenu.creditsButtonText)))
            Application.OpenURL(gameStatus.mainMenu.creditsUrl);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        for (int i = 0; i < gameStatus.mainMenu.creditIcons.Length; i++) {
            GUILayout.FlexibleSpace();
            GUILayout.Label(gameStatus.mainMenu.creditIcons[i]);
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        EndPage();
    }
    
    public virtual void ShowLocalization()
    {
        BeginPage(gameStatus.mainMenu.menuWidth, gameStatus.mainMenu.menuHeight);
        // Button labels come from the translation keys "Language0", "Language1" and so on, one for
        // each configured language.
        for (int i = 0; i < Lean.LeanLocalization.Instance.Languages.Count; i++)
            if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Language" + i))) {
                Lean.LeanLocalization.Instance.SetLanguage(Lean.LeanLocalization.Instance.Languages[i]);
                for (int j = 0; j < toolbarStrings.Length; j++) {
                    // The toolbar is translated again from the original keys, because
                    // toolbarStrings already holds text in the old language.
                    toolbarStrings[j] = origToolbar[j];
                    toolbarStrings[j] = Lean.LeanLocalization.GetTranslationText(toolbarStrings[j]);
                }
                // The chosen language name is saved under "lang".
                PlayerPrefs.SetString("lang", Lean.LeanLocalization.Instance.CurrentLanguage);
            }
        EndPage();
    }
    
    public virtual void ShowTask()
    {
        // Nothing is shown when there is no current task. Otherwise the task opens as a plain
        // dialog and is passed to the button controller.
        if (GameStatus.currLevelTask == string.Empty)
            return;
        Dialog("Current Task", new string[] { GameStatus.currLevelTask }, null, null);
        StartCoroutine(LevelStatus.buttonController.SetNewTask(GameStatus.currLevelTask, false, 0f));
    }

    public virtual void Dialog(string title, string[] text, string func, GameObject script)
    {
        // A second dialog request is dropped while one is open.
        if (showDialog)
            return;
        // Clears any leftover Action press, so the new dialog does not close on the frame it
        // opens.
        dialog = false;
        dialogTitle = title;
        dialogText = text;
        dialogFunction = func;
        dialogScript = script;
        LockCursor(false);
        HideGUI(true);
        recruitNumber = -2;
        showDialog = true;
        StartCoroutine(Skip());
    }

    public virtual void ShowDialog(int index)
    {
        // A plain dialog (-2) is 75% of the menu height, and a command dialog uses the full
        // height.
        BeginPage(gameStatus.mainMenu.menuWidth * 0.75f, gameStatus.mainMenu.menuHeight * (index != -2 ? 1f : 0.75f));
        if (index == -2) {
            for (int j = 0; j < dialogText.Length; j++)
                GUILayout.Label(Lean.LeanLocalization.GetTranslationText(dialogText[j]));
        } else {
            // Move closes the dialog but frees the cursor again, because CloseDialog locks it.
            // Update then waits for a click to pick the destination.
            if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Move to ..."))) {
                StartCoroutine(LevelStatus.player.playerSpeech.SayCommand(1, index));
                CloseDialog();
                LockCursor(false);
                showDestination = true;
                StartCoroutine(Skip());
            }
            if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Return To Formation"))) {
                // Each command is sent by SendMessage to the selected recruit, or to every recruit
                // when index is -1. The number passed to SayCommand picks the spoken phrase, from
                // 1 for Move to 5 for Dismiss.
                for (int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++)
                    if (LevelStatus.player.recruitFriend.recruitedFriends[i] != null)
                        if (index == -1 || i == index)
                            LevelStatus.player.recruitFriend.recruitedFriends[i].gameObject.SendMessage("CommandReturn", SendMessageOptions.DontRequireReceiver);
                StartCoroutine(LevelStatus.player.playerSpeech.SayCommand(2, index));
                CloseDialog();
            }
            if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Cease Fire"))) {
                for (int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++)
                    if (LevelStatus.player.recruitFriend.recruitedFriends[i] != null)
                        if (index == -1 || i == index)
                            LevelStatus.player.recruitFriend.recruitedFriends[i].gameObject.SendMessage("CommandCeaseFire", SendMessageOptions.DontRequireReceiver);
                StartCoroutine(LevelStatus.player.playerSpeech.SayCommand(3, index));
                CloseDialog();
            }
            if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Fire At Will"))) {
                for (int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++)
                    if (LevelStatus.player.recruitFriend.recruitedFriends[i] != null)
                        if (index == -1 || i == index)
                            LevelStatus.player.recruitFriend.recruitedFriends[i].gameObject.SendMessage("CommandFireAtWill", SendMessageOptions.DontRequireReceiver);
                StartCoroutine(LevelStatus.player.playerSpeech.SayCommand(4, index));
                CloseDialog();
            }
            if (GUILayout.Button(Lean.LeanLocalization.GetTranslationText("Dismiss"))) {
                for (int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++)
                    if (LevelStatus.player.recruitFriend.recruitedFriends[i] != null)
                        if (index == -1 || i == index) {
                            LevelStatus.player.recruitFriend.recruitedFriends[i].Dismiss();
                            LevelStatus.player.recruitFriend.recruitedFriends[i].isRecruit = false;
                            LevelStatus.player.recruitFriend.recruitedFriends[i].minDistanceToPlayer = LevelStatus.player.recruitFriend.recruitDistance;
                            LevelStatus.player.recruitFriend.recruitedFriends[i].maxDistanceToPlayer = LevelStatus.player.recruitFriend.recruitDistance;
                            LevelStatus.player.recruitFriend.recruitedFriends[i].playerLostDistance = LevelStatus.player.recruitFriend.recruitDistance;
                            // For a single recruit only the slot at index matches, so this removes
                            // one entry during the loop.
                            if (index != -1)
                                LevelStatus.player.recruitFriend.recruitedFriends.RemoveAt(i);
                        }
                // Dismissing everyone, or the last recruit, empties the list and turns recruiting
                // off.
                if (index == -1 || LevelStatus.player.recruitFriend.recruitedFriends.Count == 0) {
                    LevelStatus.player.recruitFriend.recruitedFriends.Clear();
                    LevelStatus.player.recruitFriend.activated = false;
                }
                StartCoroutine(LevelStatus.player.playerSpeech.SayCommand(5, index));
                CloseDialog();
            }
        }
        EndPage();
    }

    public virtual void CloseDialog()
    {
        // Relocks the cursor and restores the HUD for play. The one-frame skip keeps the closing
        // press from also pausing the game.
        showDialog = false;
        dialogScript = null;
        LockCursor(true);
        HideGUI(false);
        StartCoroutine(Skip());
    }

    public virtual void CloseAll()
    {
        // Drops dialog and destination state without touching the cursor or HUD, which PauseGame
        // handles itself.
        showDialog = false;
        dialogScript = null;
        showDestination = false;
    }

    /// <summary>
    /// skip is true only until the next frame.
    /// </summary>
    public virtual IEnumerator Skip()
    {
        skip = true;
        yield return null;
        skip = false;
    }
    
    public virtual IEnumerator ShowDestination()
    {
        LockCursor(true);
        yield return null;
        showDestination = false;
    }

    public virtual void HideGUI(bool hide)
    {
        hideGUI = hide;
        foreach (HideGuiWhenPaused hideScript in hideScripts)
            hideScript.DidPause(hide);
    }

    public virtual void LockCursor(bool @lock)
    {
        Cursor.lockState = !@lock ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = !@lock;
    }

    public virtual IEnumerator GameOver(bool delay)
    {
        // With delay, waits 3 s of scaled time, then pauses into the game-over menu. Without
        // delay, the caller is already pausing. The gameOver check means this runs at most once.
        if (delay)
            yield return new WaitForSeconds(3f);
        if (gameOver)
            yield break;
        gameOver = true;
        if (delay)
            PauseGame();
        // Requests an interstitial at the SDK's default location.
        ChartboostSDK.Chartboost.showInterstitial(ChartboostSDK.CBLocation.Default);
    }

    public virtual void CheckPlayer()
    {
        // Resume saving is offered only for a story (non-arcade) game that is mid-quest at or past
        // the stored resume point. The current quest must be neither Activated nor Completed. Its
        // number must also beat the stored resume quest number: strictly greater, or equal when
        // the quest is Done. Two cases bypass the number test: endless mode, or the last quest of
        // the resume level already stored as Done.
        bool canSave = !isMainMenu && gameStatus.resumeGame && !gameStatus.arcadeMode && !LevelStatus.player.isDead && !LevelStatus.pauseMenu.gameOver && !(GameStatus.currQuestIndex == -1) && GameStatus.currLevelIndex >= gameStatus.resumeLevelIndex && GameStatus.currQuestIndex >= gameStatus.resumeQuestIndex && !(gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Activated) && !(gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Completed) && (gameStatus.endless || (!(GameStatus.currLevelIndex >= gameStatus.resumeLevelIndex && gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Done) ? gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].number > gameStatus.resumeQuestNumber : gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].number >= gameStatus.resumeQuestNumber) || GameStatus.currLevelIndex == gameStatus.resumeLevelIndex && gameStatus.resumeQuestNumber == gameStatus.levels[GameStatus.currLevelIndex].quests.Length && gameStatus.resumeQuestState == (int)QuestState.Done);
        // Both the quest rules and the player's current condition must pass.
        playerOK = canSave && PlayerOK();
    }

    public virtual bool PlayerOK()
    {
        // Saving is refused while the player is low on health, falling past the fall threshold or
        // underwater. Health must exceed 10 hit points, or 20 when infected. The fall is read from
        // the third-person animator, else from the first-person one.
        return LevelStatus.player != null && LevelStatus.player.playerHealth.hitPoints > (!LevelStatus.player.playerHealth.infected ? 10f : 20f) && (LevelStatus.player.tpsAnim != null ? LevelStatus.player.tpsAnim.tpsJumping.fallingTimer < LevelStatus.player.tpsAnim.tpsJumping.fallTimeThreshold : LevelStatus.player.fpsAnim.fpsJumping.fallingTimer < LevelStatus.player.fpsAnim.fpsJumping.fallTimeThreshold) && !LevelStatus.player.underWater;
    }

    public virtual void ShowLegal()
    {
        // Outside WebGL, or on a page whose URL matches the fixed prefix, nothing is drawn.
        // Otherwise a fixed text label is drawn in a 130 by 30 box at the bottom-right corner.
        if (!IsLegal())
            GUI.Label(new Rect(Screen.width / GameStatus.guiMult - 130, Screen.height / GameStatus.guiMult - 30, 130, 30), "alveren.com");
    }

    public virtual IEnumerator ShowLevelName()
    {
        // Yielding a plain value makes Unity wait one frame. The loop then waits out the intro,
        // pauses 1 s, and shows the name for 5 s.
        yield return Time.timeSinceLevelLoad > 0;
        while (LevelStatus.introDuration > 0)
            yield return null;
        yield return new WaitForSeconds(1f);
        levelName = true;
        yield return new WaitForSeconds(5f);
        levelName = false;
    }

    public virtual bool IsGamePaused()
    {
        // The main-menu scene counts as paused at all times. In a level, only a timeScale of zero
        // does.
        return isMainMenu || Time.timeScale == 0;
    }

    public virtual bool IsLegal()
    {
        // Returns true for any non-WebGL build. In WebGL the page URL must start with the fixed
        // prefix.
        bool result = !IsBrowser() || Application.absoluteURL.StartsWith("http://alveren.com/");
        return result;
    }

    public static bool IsBrowser()
    {
        return Application.platform == RuntimePlatform.WebGLPlayer;
    }

    public virtual void OnApplicationFocus(bool focusStatus)
    {
        // Any focus change pauses the game, whatever the value of focusStatus.
        PauseGame();
    }

    public virtual void OnApplicationPause(bool pause)
    {
        if (pause)
            PauseGame();
    }

    public virtual void OnApplicationQuit()
    {
        // Runs the same checks as pausing, then saves the run when auto-save is on and the player
        // may save.
        CheckPlayer();
        if (GameStatus.autoSave && playerOK)
            if (gameStatus.resumeGame || gameStatus.endless)
                gameStatus.SetCurrKeys(!gameStatus.endless);
    }
}
