using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

#if UNITY_5_3 ||  UNITY_2017_2_OR_NEWER                        
using UnityEngine.SceneManagement;
#endif

[AddComponentMenu("Shooter Engine/Level/Game Status")]
[Serializable]
public class GameStatus : MonoBehaviour
{			
	[NonSerialized]public static string currentLevelName;
	[HideInInspector]public int previousRecord;
    [HideInInspector]public bool endless;
	[HideInInspector]public bool resume;
	[HideInInspector]public int resumeLevelIndex;
	[HideInInspector]public int resumeQuestIndex = -1;
	[HideInInspector]public int resumeQuestState;
	[HideInInspector]public int resumeQuestNumber;
    [HideInInspector]public int completedQuestsCounter;
	[HideInInspector]public int newGameCounter;
    [HideInInspector]public int endlessCounter;
	                        
	[HideInInspector]public List<string> counterStates = new List<string>();
	[HideInInspector]public List<string> saveStates = new List<string>();
	[HideInInspector]public List<string> pickups = new List<string>();
	
	[NonSerialized]public static GameType gameType = GameType.ThirdPerson;
	[NonSerialized]public static string addLevel = "";
	[NonSerialized]public static string currAddLevel = "";
	[NonSerialized]public static string currLevel;
	[NonSerialized]public static int currLevelIndex;
	[NonSerialized]public static int currQuestIndex = -1;
	[NonSerialized]public static Texture2D currTexture;
	[NonSerialized]public static string currLevelTask = "";
	[NonSerialized]public static bool isTablet = true;
	
	[NonSerialized]public static int enemiesOnLevel;
	[NonSerialized]public static int enemiesKilled;
	[NonSerialized]public static int enemiesLeftAlive;
	[NonSerialized]public static int bossesOnLevel;
	[NonSerialized]public static int bossesKilled;
	[NonSerialized]public static int itemsOnLevel;
	[NonSerialized]public static int itemsFound;
	[NonSerialized]public static int playerDeaths;
	[NonSerialized]public static float timeOnLevelStart;
	[NonSerialized]public static float levelTime;
	[NonSerialized]public static int levelScore;
	[NonSerialized]public static int questScore;
	[NonSerialized]public static int negativeScore;
	
	[NonSerialized]public static int totalEnemies;
	[NonSerialized]public static int totalEnemiesKilled;
	[NonSerialized]public static int totalEnemiesLeftAlive;
	[NonSerialized]public static int totalBossesKilled;
	[NonSerialized]public static int totalItems;
	[NonSerialized]public static int totalItemsFound;
	[NonSerialized]public static int totalPlayerDeaths;
	[NonSerialized]public static float totalGameTime;
	[NonSerialized]public static int totalScore;
	
	[NonSerialized]public static float listenerVolume = 1.0f;
    [NonSerialized]public static float musicVolume = 1.0f;
	
	[NonSerialized]public static bool enableLights = true;
	[NonSerialized]public static bool enableEffects = true;
	[NonSerialized]public static bool onScreenControls = true;
	[NonSerialized]public static bool scrollSelectsWeapons = true;
	[NonSerialized]public static bool showRadar = true;
	[NonSerialized]public static bool fightCamera = true;
    [NonSerialized]public static bool fullscreenMode;
	[NonSerialized]public static Resolution savedRes;
	
	[NonSerialized]public static float guiMult;
	
	[NonSerialized]public static bool enableWaterEffects;
    [NonSerialized]public static bool realMode;
    [NonSerialized]public static bool followCamera;
    [NonSerialized]public static bool swipe;
    [NonSerialized]public static float mouseSensitivityX = 30;
    [NonSerialized]public static float mouseSensitivityY = 10;
	[NonSerialized]public static string pauseEffect;
	[NonSerialized]public static int projectors;
	[NonSerialized]public static bool projectorsAllowed;
	[NonSerialized]public static bool autoselectWeapon;
	
	[NonSerialized]public static string nextLevel;
	[NonSerialized]public static Texture2D nextTexture;
	[NonSerialized]public static string levelToLoad;
	[NonSerialized]public static Texture2D loadTexture;
	[NonSerialized]public static bool isLoading;
	[NonSerialized]public static bool isLoaded;
	[NonSerialized]public static string loadText = "";
	[NonSerialized]public static bool fade;
	[NonSerialized]public static bool isAdShown;
	[NonSerialized]public static bool showFps;
	
	[NonSerialized]public static bool lowMemory;
	[NonSerialized]public static bool gyroSupported;
	[NonSerialized]public static bool headsetMode;
	[NonSerialized]public static bool useGyro;
    [NonSerialized]public static bool autoSave = true;
    [NonSerialized]public static bool fullVR = true;
    [NonSerialized]public static bool fingerRotation = true;
    [NonSerialized]public static float gyroSensitivity = 3.0f;
    [NonSerialized]public static float gyroSmoothing = 1.0f;
								
	public string mainMenuLevel = "StartMenu";
	public string scoreLevel = "Score";
	public string gameOverLevel = "GameOver";
    public string endlessModeLevel = "";
    public bool arcadeMode = true;
    public bool resumeGame = true;
    public Levels[] levels = new Levels[1];

    public AudioClip questCompletedSound;

	public MainMenu mainMenu = new MainMenu();
    public IngameMenu ingameMenu = new IngameMenu();
    public ShopGuiStyles shopGuiStyles = new ShopGuiStyles();
    public AutoAim autoAim = new AutoAim();
    public bool autoselectWeapons;
    public bool showRadarMenu;
    public int maxProjectors = 5;
	public int minWaterQualityLevel = 2;
	public int minLightsQualityLevel = 3;
	public int minTreesQualityLevel = 4;
	public float mouseMultiplier = 0.14f;
	public float gamepadMultiplier = 0.333f;
	public float iCadeMultiplier = 0.285f;
	
    public int lowMemorySize = 1536;
    public int lowGraphicsSize = 1024;
	
	private int mandatoryQuests;
	private int mandatoryCompleted;

	private int numberOfWeapons;
	private int inventoryLength;

	private float savedTime = 0.5f;

    private float hitPoints;
    private float foodAmount;
    private bool infected;
    private bool hasArmor;
    private float armor;
    private int lives;
    private bool run;
    private bool thirdPerson;
    private bool flashlight;
    private int currentWeapon;
    private int currWeaponMode;
    private bool[] hasWeapon;
    private int[] clips;
    private int[] bulletsLeft;
	private int[] invAmount;
	private int[] invPoints;
    	
	public virtual void Awake ()
	{			
		//there should only ever be one game status script in existence. If there are extras, because they were part
		//of particular levels, then when that level is exited, it is destroyed, so it doesn't cause havok
		//when switching levels and changing scores.
		//Warning: If these are added in the inspector, they do not have all the arrays empty, and so they have
		//some void references in their lists. This causes the need for a transition level to advance past.
		
		if (FindObjectsOfType(typeof(GameStatus)).Length > 1)//Are there other game status scripts
			Destroy (this.gameObject);//get rid of this new breeding objectss
		else
		{
			DontDestroyOnLoad(this);
			if(PlayerPrefs.HasKey("endlessCounter"))
                endlessCounter = PlayerPrefs.GetInt("endlessCounter");
			if(PlayerPrefs.HasKey("rec"))
				previousRecord = PlayerPrefs.GetInt("rec");
			if(PlayerPrefs.HasKey("listenerVolume"))
                listenerVolume = PlayerPrefs.GetFloat("listenerVolume");
            if(PlayerPrefs.HasKey("musicVolume"))
                musicVolume = PlayerPrefs.GetFloat("musicVolume");
            if(PlayerPrefs.HasKey("enableLights"))
                enableLights = PlayerPrefs.GetInt("enableLights") != 0;
            if(PlayerPrefs.HasKey("enableEffects"))
                enableEffects = PlayerPrefs.GetInt("enableEffects") != 0;
            SetWaterEffects();
            if(showRadarMenu)
            {
                if(PlayerPrefs.HasKey("radar"))
                    showRadar = PlayerPrefs.GetInt("radar") != 0;
                if(PlayerPrefs.HasKey("realMode"))
                    realMode = PlayerPrefs.GetInt("realMode") != 0;
            }
            if(PlayerPrefs.HasKey("autoAiming"))
                autoAim.autoAiming = PlayerPrefs.GetInt("autoAiming") != 0;
            if(PlayerPrefs.HasKey("relativeToPlayer"))
                autoAim.relativeToPlayer = PlayerPrefs.GetInt("relativeToPlayer") != 0;
            if(PlayerPrefs.HasKey("followCamera"))
                followCamera = PlayerPrefs.GetInt("followCamera") != 0;
            if(PlayerPrefs.HasKey("fightCamera"))
                fightCamera = PlayerPrefs.GetInt("fightCamera") != 0;
            if(PlayerPrefs.HasKey("swipe"))
                swipe = PlayerPrefs.GetInt("swipe") != 0;
            if(PlayerPrefs.HasKey("mouseSensitivityX"))
                mouseSensitivityX = PlayerPrefs.GetFloat("mouseSensitivityX");
            if(PlayerPrefs.HasKey("mouseSensitivityY"))
                mouseSensitivityY = PlayerPrefs.GetFloat("mouseSensitivityY");
            if(PlayerPrefs.HasKey("headsetMode"))
                headsetMode = PlayerPrefs.GetInt("headsetMode") != 0;
            if(PlayerPrefs.HasKey("useGyro"))
                useGyro = PlayerPrefs.GetInt("useGyro") != 0;
            if(PlayerPrefs.HasKey("fullVR"))
                fullVR = PlayerPrefs.GetInt("fullVR") != 0;
            if(PlayerPrefs.HasKey("fingerRotation"))
                fingerRotation = PlayerPrefs.GetInt("fingerRotation") != 0;
            if(PlayerPrefs.HasKey("gyroSensitivity"))
                gyroSensitivity = PlayerPrefs.GetFloat("gyroSensitivity");
            if(PlayerPrefs.HasKey("gyroSmoothing"))
                gyroSmoothing = PlayerPrefs.GetFloat("gyroSmoothing");
            if(PlayerPrefs.HasKey("autoSave"))
                autoSave = PlayerPrefs.GetInt("autoSave") != 0;
			
			if(SceneManager.GetActiveScene().name == mainMenuLevel)
                ResetTotalScore();
			
			CalculateGUIMult();		
			
            isTablet = Screen.dpi <= 204f && Screen.height/guiMult > (mainMenu.menuHeight + Screen.height*0.16f) && Screen.height/guiMult > (mainMenu.menuHeight + mainMenu.tabletSkin.window.padding.top*2);
            mainMenu.guiSkin = !isTablet ? mainMenu.phoneSkin : mainMenu.tabletSkin;
			
            if(mainMenu.progressBarPrefab != null)
            {
                mainMenu.progressBar = Instantiate(mainMenu.progressBarPrefab, new Vector3(0.5f, 0.1f, 2000), Quaternion.identity);
                mainMenu.progressBarGUI = mainMenu.progressBar.GetComponent<GUITexture>();
                ScaleProgress(guiMult);
                mainMenu.progressBarGUI.enabled = false;
                DontDestroyOnLoad(mainMenu.progressBar);
            }
			pauseEffect = mainMenu.pauseFilterEffect;
			autoselectWeapon = autoselectWeapons;
			
			gyroSupported = SystemInfo.supportsGyroscope;
			
			if(SystemInfo.systemMemorySize <= lowMemorySize)
				lowMemory = true;
				
			if(!PlayerPrefs.HasKey("runNum"))
			{
				if(SystemInfo.systemMemorySize < lowGraphicsSize)
				{
					enableEffects = false;
					int quality = QualitySettings.GetQualityLevel();
					QualitySettings.SetQualityLevel(quality <= 0 ? 0 : quality-1, false);
				}
				PlayerPrefs.SetInt("runNum", 1);
			}
			
			if(!gyroSupported)
				useGyro = false;
		}
	}
	
	public virtual void Update()
	{	
		projectorsAllowed = projectors < maxProjectors;
	}
	
	public virtual void OnGUI ()
	{	
		if(mainMenu.guiSkin != null)
			GUI.skin = mainMenu.guiSkin;
		
        GUI.color = mainMenu.guiColor;
		
		if(isLoading)
		{
			float progress = Application.GetStreamProgressForLevel(levelToLoad);
			mainMenu.percents = Mathf.RoundToInt(progress*100);
			if(mainMenu.progressBar != null)
			{
				mainMenu.progressBarGUI.enabled = true;
                Rect inset = mainMenu.progressBarGUI.pixelInset;
                inset.xMax = mainMenu.originalPixelRect.xMin + progress * mainMenu.originalPixelRect.width;
                mainMenu.progressBarGUI.pixelInset = inset;
            }
			
			//load level
			if(progress == 1 && Application.CanStreamedLevelBeLoaded(levelToLoad))
			{
				mainMenu.percents = -1;
				if(mainMenu.progressBar != null)
					mainMenu.progressBarGUI.enabled = false;
				isLoading = false;
				if(loadTexture != null)
					LevelLoadFade.FadeAndLoadLevel(levelToLoad, loadTexture, mainMenu.fadeTime);
				else if(mainMenu.fadeTexture != null)				
					LevelLoadFade.FadeAndLoadLevel(levelToLoad, mainMenu.fadeTexture, mainMenu.fadeTime);
				else
					LevelLoadFade.FadeAndLoadLevel(levelToLoad, mainMenu.fadeColor, mainMenu.fadeTime);
			}
		}
		
		if(mainMenu.percents >= 0)
		{
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(guiMult, guiMult, 1f)); //scale gui to screen resolution
			GUI.Label(new Rect(0, Screen.height/guiMult*0.9f, Screen.width/guiMult, Screen.height/guiMult*0.1f), !isLoading ? Lean.LeanLocalization.GetTranslationText("Loading") + " " + Lean.LeanLocalization.GetTranslationText(loadText) + (loadText != "" ? " " : "") + mainMenu.percents + "%" : Lean.LeanLocalization.GetTranslationText("Downloaded") + " " + mainMenu.percents + "%", mainMenu.loadingTextGuiStyle);
		}
	}
	
	[ContextMenu("Delete All Saved Games")]
	public virtual void DeleteSaved()
	{	
		var player = (Player)FindObjectOfType(typeof(Player));
		
		if(PlayerPrefs.HasKey("numberOfWeapons"))
            PlayerPrefs.DeleteKey("numberOfWeapons");
        if(PlayerPrefs.HasKey("inventoryLength"))
            PlayerPrefs.DeleteKey("inventoryLength");
		if(PlayerPrefs.HasKey("resumeLevelIndex"))
            PlayerPrefs.DeleteKey("resumeLevelIndex");
		if(PlayerPrefs.HasKey("resumeQuestIndex"))
            PlayerPrefs.DeleteKey("resumeQuestIndex");
		if(PlayerPrefs.HasKey("resumeQuestState"))
            PlayerPrefs.DeleteKey("resumeQuestState");
		if(PlayerPrefs.HasKey("resumeQuestNumber"))
            PlayerPrefs.DeleteKey("resumeQuestNumber");
		if(PlayerPrefs.HasKey("resumeLevelTask"))
            PlayerPrefs.DeleteKey("resumeLevelTask");
		
		DeleteKeys(player, "resume");
		for(int i=0; i<levels.Length; i++)
		{	
			if(PlayerPrefs.HasKey(levels[i].level))
                PlayerPrefs.DeleteKey(levels[i].level);
			DeleteKeys(player, i.ToString());	
			DeleteQuests(player, i);
		}
	}
		
	public virtual void DeleteQuests(Player player, int i)
	{
		for(int j=0; j<levels[i].quests.Length; j++)
		{
            levels[i].quests[j].questState = QuestState.NotActivated;
			if(PlayerPrefs.HasKey(levels[i].quests[j].level))
                PlayerPrefs.DeleteKey(levels[i].quests[j].level);
            if(PlayerPrefs.HasKey(levels[i].quests[j].level+"number"))
                PlayerPrefs.DeleteKey(levels[i].quests[j].level+"number");
			DeleteKeys(player, i + "-" + j);
		}
	}
	
	public virtual void DeleteKeys(Player player, string i)
	{
		if(PlayerPrefs.HasKey(i+"enemiesKilled"))
            PlayerPrefs.DeleteKey(i+"enemiesKilled");
        if(PlayerPrefs.HasKey(i+"enemiesLeftAlive"))
            PlayerPrefs.DeleteKey(i+"enemiesLeftAlive");
        if(PlayerPrefs.HasKey(i+"bossesKilled"))
            PlayerPrefs.DeleteKey(i+"bossesKilled");
        if(PlayerPrefs.HasKey(i+"itemsFound"))
            PlayerPrefs.DeleteKey(i+"itemsFound");
        if(PlayerPrefs.HasKey(i+"playerDeaths"))
            PlayerPrefs.DeleteKey(i+"playerDeaths");
        if(PlayerPrefs.HasKey(i+"levelTime"))
            PlayerPrefs.DeleteKey(i+"levelTime");
        if(PlayerPrefs.HasKey(i+"levelScore"))
            PlayerPrefs.DeleteKey(i+"levelScore");
        if(PlayerPrefs.HasKey(i+"negativeScore"))
            PlayerPrefs.DeleteKey(i+"negativeScore");
		
        if(PlayerPrefs.HasKey(i+"totalEnemies"))
            PlayerPrefs.DeleteKey(i+"totalEnemies");
        if(PlayerPrefs.HasKey(i+"totalEnemiesKilled"))
            PlayerPrefs.DeleteKey(i+"totalEnemiesKilled");
        if(PlayerPrefs.HasKey(i+"totalEnemiesLeftAlive"))
            PlayerPrefs.DeleteKey(i+"totalEnemiesLeftAlive");
        if(PlayerPrefs.HasKey(i+"totalBossesKilled"))
            PlayerPrefs.DeleteKey(i+"totalBossesKilled");
        if(PlayerPrefs.HasKey(i+"totalItems"))
            PlayerPrefs.DeleteKey(i+"totalItems");
        if(PlayerPrefs.HasKey(i+"totalItemsFound"))
            PlayerPrefs.DeleteKey(i+"totalItemsFound");
        if(PlayerPrefs.HasKey(i+"totalPlayerDeaths"))
            PlayerPrefs.DeleteKey(i+"totalPlayerDeaths");
        if(PlayerPrefs.HasKey(i+"totalGameTime"))
            PlayerPrefs.DeleteKey(i+"totalGameTime");
        if(PlayerPrefs.HasKey(i+"totalScore"))
            PlayerPrefs.DeleteKey(i+"totalScore");
		
        if(PlayerPrefs.HasKey(i+"time"))
            PlayerPrefs.DeleteKey(i+"time");
        if(PlayerPrefs.HasKey(i+"hitPoints"))
            PlayerPrefs.DeleteKey(i+"hitPoints");
        if(PlayerPrefs.HasKey(i+"foodAmount"))
            PlayerPrefs.DeleteKey(i+"foodAmount");
        if(PlayerPrefs.HasKey(i+"infected"))
            PlayerPrefs.DeleteKey(i+"infected");
        if(PlayerPrefs.HasKey(i+"hasArmor"))
            PlayerPrefs.DeleteKey(i+"hasArmor");
        if(PlayerPrefs.HasKey(i+"armor"))
            PlayerPrefs.DeleteKey(i+"armor");
        if(PlayerPrefs.HasKey(i+"lives"))
            PlayerPrefs.DeleteKey(i+"lives");
        if(PlayerPrefs.HasKey(i+"run"))
            PlayerPrefs.DeleteKey(i+"run");
        if(PlayerPrefs.HasKey(i+"thirdPerson"))
            PlayerPrefs.DeleteKey(i+"thirdPerson");
        if(PlayerPrefs.HasKey(i+"flashlight"))
            PlayerPrefs.DeleteKey(i+"flashlight");
        if(PlayerPrefs.HasKey(i+"currentWeapon"))
            PlayerPrefs.DeleteKey(i+"currentWeapon");
        if(PlayerPrefs.HasKey(i+"currWeaponMode"))
            PlayerPrefs.DeleteKey(i+"currWeaponMode");
		for(int j=0; j<(player != null ? player.weapons.Length : 11); j++)
        {
            if(PlayerPrefs.HasKey(i+"hasWeapon"+j))
                PlayerPrefs.DeleteKey(i+"hasWeapon"+j);
            if(PlayerPrefs.HasKey(i+"clips"+j))
                PlayerPrefs.DeleteKey(i+"clips"+j);
            if(PlayerPrefs.HasKey(i+"bulletsLeft"+j))
                PlayerPrefs.DeleteKey(i+"bulletsLeft"+j);
        }
		for(int j=0; j<(player != null ? player.inventory.Length : 21); j++)
		{
			if(PlayerPrefs.HasKey(i+"invAmount"+j))
                PlayerPrefs.DeleteKey(i+"invAmount"+j);
			if(PlayerPrefs.HasKey(i+"invPoints"+j))
                PlayerPrefs.DeleteKey(i+"invPoints"+j);
		}
        if(PlayerPrefs.HasKey(i+"posX"))
            PlayerPrefs.DeleteKey(i+"posX");
        if(PlayerPrefs.HasKey(i+"posY"))
            PlayerPrefs.DeleteKey(i+"posY");
        if(PlayerPrefs.HasKey(i+"posZ"))
            PlayerPrefs.DeleteKey(i+"posZ");
        if(PlayerPrefs.HasKey(i+"rotY"))
            PlayerPrefs.DeleteKey(i+"rotY");
        if(PlayerPrefs.HasKey(i+"waterLevel"))
            PlayerPrefs.DeleteKey(i+"waterLevel");
        if(PlayerPrefs.HasKey(i+"insideTrigger"))
            PlayerPrefs.DeleteKey(i+"insideTrigger");
        if(PlayerPrefs.HasKey(i+"aiZone"))
            PlayerPrefs.DeleteKey(i+"aiZone");
        if(PlayerPrefs.HasKey(i+"caves"))
            PlayerPrefs.DeleteKey(i+"caves");
        if(PlayerPrefs.HasKey(i+"inHouse"))
            PlayerPrefs.DeleteKey(i+"inHouse");
	}
	
	public virtual void ResetScore (Player player)
	{
		enemiesKilled = 0;
		enemiesLeftAlive = 0;
		bossesKilled = 0;
		itemsFound = 0;
		playerDeaths = 0;
	
		timeOnLevelStart = Time.time;
		levelTime = 0;
		levelScore = 0;
		negativeScore = 0;
		
		projectors = 0;
		counterStates.Clear();
		saveStates.Clear();
		pickups.Clear();

		GetLevelsQuests();
		GetCurrLevelsQuests();
			
		currLevel = SceneManager.GetActiveScene().name;
		numberOfWeapons = player != null ? player.weapons.Length : PlayerPrefs.GetInt("numberOfWeapons");
		inventoryLength = player != null ? player.inventory.Length : PlayerPrefs.GetInt("inventoryLength");
		
		for(int i=0; i<levels.Length; i++)
		if(levels[i].level == currLevel)
		{
			currLevelIndex = i;
			currTexture = levels[i].loadFadeTexture != null ? levels[i].loadFadeTexture : mainMenu.fadeTexture;
			if(!resumeGame || !resume)
				currLevelTask = !endless ? levels[i].levelTask : "";
			if(LevelStatus.buttonController != null)
				LevelStatus.buttonController.ShowTaskButton(currLevelTask != "");
			nextLevel = i < levels.Length-1 ? levels[i+1].level : gameOverLevel;
			nextTexture = i < levels.Length-1 ? levels[i+1].loadFadeTexture : mainMenu.fadeTexture;
            
            mandatoryQuests = 0; 
			mandatoryCompleted = 0;
            completedQuestsCounter = 0;
            if(resume || currQuestIndex != -1)
                completedQuestsCounter = resumeGame && resume ? (resumeQuestState != (int)QuestState.Done ? resumeQuestNumber-1 : resumeQuestNumber) : (!resume ? levels[i].quests[currQuestIndex].number-1 : resumeQuestNumber-1);
                    
            newGameCounter = (arcadeMode ? i == 0 : (!resume && currQuestIndex <= 0)) ? (PlayerPrefs.GetInt("newGameCounter")+1) : PlayerPrefs.GetInt("newGameCounter");
            for(var j=0; j<levels[i].quests.Length; j++)
            {
                if(arcadeMode)
                {
                    levels[i].quests[j].questState = QuestState.NotActivated;
                    levels[i].quests[j].number = 0;
                }
                else
                if(resumeGame && resume && j == currQuestIndex)
                {
                    levels[i].quests[j].questState = (QuestState)resumeQuestState;
                    levels[i].quests[j].number = resumeQuestNumber;
                }
                if(levels[i].quests[j].isMandatory)
                {
                    mandatoryQuests++;
                    if(levels[i].quests[j].number <= completedQuestsCounter && levels[i].quests[j].questState == QuestState.Done)
                        mandatoryCompleted++;
                }
            }
			if(i != 0 || !arcadeMode)
			{
				if(!arcadeMode)
				{
					if(resumeGame && resume)
					{	
						GetKeys(player, "resume");
						if(resumeQuestState == (int)QuestState.Activated || resumeQuestState == (int)QuestState.Completed)
							StartCoroutine(QuestActivated(currQuestIndex, null));
					}
					else if(currQuestIndex != -1)
					{	
						GetKeys(player, !endless ? i + "-" + currQuestIndex : "endless");
                        if(!endless)
                        StartCoroutine(QuestActivated(currQuestIndex, null));
                        else if(endlessModeLevel != "")
                            StartCoroutine(LoadLevelAdditive(endlessModeLevel));
                    }
                    else if(levels[i].runFirstQuestOnStart)
                        StartCoroutine(QuestActivated(0, null));
				}
				else
					GetKeys(player, i.ToString());
			}
		}
		
		if(player != null)
		{
			player.BroadcastMessage("SelectCurrentWeapon", player.currentWeapon, SendMessageOptions.DontRequireReceiver);
			if(player.flashlight)
				player.BroadcastMessage("TurnOn", SendMessageOptions.DontRequireReceiver);
			else
				player.BroadcastMessage("TurnOff", SendMessageOptions.DontRequireReceiver);
			
			if(player.playerHealth.armorObject != null)
				player.playerHealth.armorObject.SetActive(player.playerHealth.hasArmor);
		}
	}
	
	public virtual void GetCurrLevelsQuests()
	{	
		if(arcadeMode)
			return;
			
        if(PlayerPrefs.HasKey("resumeLevelIndex"))
            resumeLevelIndex = PlayerPrefs.GetInt("resumeLevelIndex");
        if(PlayerPrefs.HasKey("resumeQuestIndex"))
            resumeQuestIndex = PlayerPrefs.GetInt("resumeQuestIndex");
        if(PlayerPrefs.HasKey("resumeQuestState"))
            resumeQuestState = PlayerPrefs.GetInt("resumeQuestState");
        if(PlayerPrefs.HasKey("resumeQuestNumber"))
            resumeQuestNumber = PlayerPrefs.GetInt("resumeQuestNumber");
        if(PlayerPrefs.HasKey("resumeLevelTask"))
            currLevelTask = PlayerPrefs.GetString("resumeLevelTask");
	}
	
	public virtual void GetLevelsQuests()
	{
		for(var i=0; i<levels.Length; i++)
		{
			levels[i].levelDone = PlayerPrefs.GetInt(levels[i].level) != 0;
			for(var j=0; j<levels[i].quests.Length; j++)
			{
				levels[i].quests[j].questState = (QuestState)PlayerPrefs.GetInt(levels[i].quests[j].level);
				levels[i].quests[j].number = PlayerPrefs.GetInt(levels[i].quests[j].level+"number");
			}
		}
	}
	
	public virtual void GetKeys(Player player, string i)
	{				
		if(!arcadeMode)
		{
            enemiesKilled = PlayerPrefs.GetInt(i+"enemiesKilled");
            enemiesLeftAlive = PlayerPrefs.GetInt(i+"enemiesLeftAlive");
            bossesKilled = PlayerPrefs.GetInt(i+"bossesKilled");
            itemsFound = PlayerPrefs.GetInt(i+"itemsFound");
            playerDeaths = PlayerPrefs.GetInt(i+"playerDeaths");
            levelTime = PlayerPrefs.GetInt(i+"levelTime");
            levelScore = PlayerPrefs.GetInt(i+"levelScore");
            negativeScore = PlayerPrefs.GetInt(i+"negativeScore");
        }
        totalEnemies = PlayerPrefs.GetInt(i+"totalEnemies");
        totalEnemiesKilled = PlayerPrefs.GetInt(i+"totalEnemiesKilled");
        totalEnemiesLeftAlive = PlayerPrefs.GetInt(i+"totalEnemiesLeftAlive");
        totalBossesKilled = PlayerPrefs.GetInt(i+"totalBossesKilled");
        totalItems = PlayerPrefs.GetInt(i+"totalItems");
        totalItemsFound = PlayerPrefs.GetInt(i+"totalItemsFound");
        totalPlayerDeaths = PlayerPrefs.GetInt(i+"totalPlayerDeaths");
        totalGameTime = PlayerPrefs.GetFloat(i+"totalGameTime");
        totalScore = PlayerPrefs.GetInt(i+"totalScore");
		
		if(player != null && PlayerPrefs.GetFloat(i+"hitPoints") != 0)
		{
			if(LevelStatus.skySystem != null && player.levelStateMachine.setSavedTimeOnStart && PlayerPrefs.HasKey(i+"time"))
				LevelStatus.skySystem.SetTime(PlayerPrefs.GetFloat(i+"time"));
				
            player.playerHealth.hitPoints = PlayerPrefs.GetFloat(i+"hitPoints");
            player.playerHealth.foodAmount = PlayerPrefs.GetFloat(i+"foodAmount");
            player.playerHealth.infected = PlayerPrefs.GetInt(i+"infected") != 0;
            player.playerHealth.hasArmor = PlayerPrefs.GetInt(i+"hasArmor") != 0;
            player.playerHealth.armor = PlayerPrefs.GetFloat(i+"armor");
            player.playerHealth.lives = PlayerPrefs.GetInt(i+"lives");
			if(player.fpsAnim != null)
                player.fpsAnim.run = PlayerPrefs.GetInt(i+"run") != 0;
			if(player.tpsAnim != null)
                player.tpsAnim.run = PlayerPrefs.GetInt(i+"run") != 0;
			if(player.tpsCam != null)
                player.tpsCam.startThirdPerson = !headsetMode && PlayerPrefs.GetInt(i+"thirdPerson") != 0;
            player.flashlight = PlayerPrefs.GetInt(i+"flashlight") != 0;
            player.currentWeapon = PlayerPrefs.GetInt(i+"currentWeapon");
			if(player.weapons.Length != 0)
			{
                if(player.weapons[player.currentWeapon].weapon != null)
                    player.weapons[player.currentWeapon].weapon.burstMode = (BurstMode)PlayerPrefs.GetInt(i+"currWeaponMode");
				for(int j=0; j<player.weapons.Length; j++)
				{
                    player.weapons[j].hasWeapon = PlayerPrefs.GetInt(i+"hasWeapon"+j) != 0;
                    if(player.weapons[j].weapon != null)
                    {
                        player.weapons[j].weapon.clips = PlayerPrefs.GetInt(i+"clips"+j);
                        player.weapons[j].weapon.bulletsLeft = PlayerPrefs.GetInt(i+"bulletsLeft"+j);
                    }
				}
			}
            player.hadFirstKey = PlayerPrefs.GetInt((!arcadeMode ? currLevelIndex.ToString() : "")+(!endless ? "counterFirstKey" : "endlessFirstKey")) == (!endless ? newGameCounter : endlessCounter) && (!arcadeMode ? PlayerPrefs.GetInt((!arcadeMode ? currLevelIndex.ToString() : "")+"hadFirstKey") <= completedQuestsCounter : PlayerPrefs.GetInt((!arcadeMode ? currLevelIndex.ToString() : "")+"hadFirstKey") < currLevelIndex);
            player.hadSecondKey = PlayerPrefs.GetInt((!arcadeMode ? currLevelIndex.ToString() : "")+(!endless ? "counterSecondKey" : "endlessSecondKey")) == (!endless ? newGameCounter : endlessCounter) && (!arcadeMode ? PlayerPrefs.GetInt((!arcadeMode ? currLevelIndex.ToString() : "")+"hadSecondKey") <= completedQuestsCounter : PlayerPrefs.GetInt((!arcadeMode ? currLevelIndex.ToString() : "")+"hadSecondKey") < currLevelIndex);
            player.hadThirdKey = PlayerPrefs.GetInt((!arcadeMode ? currLevelIndex.ToString() : "")+(!endless ? "counterThirdKey" : "endlessThirdKey")) == (!endless ? newGameCounter : endlessCounter) && (!arcadeMode ? PlayerPrefs.GetInt((!arcadeMode ? currLevelIndex.ToString() : "")+"hadThirdKey") <= completedQuestsCounter : PlayerPrefs.GetInt((!arcadeMode ? currLevelIndex.ToString() : "")+"hadThirdKey") < currLevelIndex);
			if(player.inventory.Length != 0)
			{
				for(int j=0; j<player.inventory.Length; j++)
				{
					player.inventory[j].amount = PlayerPrefs.GetInt(i+"invAmount"+j);
					player.inventory[j].points = PlayerPrefs.GetInt(i+"invPoints"+j);
					if(player.inventory[j].amount > 0)
					if(player.inventory[j].inventoryType == PickupType.FirstKey)
					{
						player.hasFirstKey = true; //just in case inventory is saved first
						player.hadFirstKey = true;
					}
					else if(player.inventory[j].inventoryType == PickupType.SecondKey)
                    {
						player.hasSecondKey = true;
                        player.hadSecondKey = true;
                    }
					else if(player.inventory[j].inventoryType == PickupType.ThirdKey)
                    {
						player.hasThirdKey = true;
                        player.hadThirdKey = true;
                    }
				}
			}		
			if(!arcadeMode)
            {
                player.transform.position = new Vector3(PlayerPrefs.GetFloat(i+"posX"), player.transform.position.y, player.transform.position.z);
                player.transform.position = new Vector3(player.transform.position.x, PlayerPrefs.GetFloat(i+"posY"), player.transform.position.z);
                player.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, PlayerPrefs.GetFloat(i+"posZ"));
                player.transform.rotation = Quaternion.Euler(player.transform.rotation.eulerAngles.x, PlayerPrefs.GetFloat(i+"rotY"), player.transform.rotation.eulerAngles.z);
				if(player.tpsAnim != null)
                {
                    player.tpsAnim.inputX = player.transform.eulerAngles.y;
                    player.tpsAnim.inputY = player.transform.eulerAngles.x;
                }
				if(LevelStatus.underwaterScript != null)
				{
                    LevelStatus.underwaterScript.waterLevel = PlayerPrefs.GetFloat(i+"waterLevel");
                    LevelStatus.underwaterScript.belowWater = LevelStatus.underwaterScript.waterLevel < LevelStatus.currCamera.position.y;
				}
                LevelStatus.isPlayerInsideGroundTrigger = PlayerPrefs.GetInt(i+"insideTrigger") != 0;
				StartCoroutine(player.levelStateMachine.CheckNavmesh( !LevelStatus.isPlayerInsideGroundTrigger ? LevelStatus.currCamera : null ));
                LevelStatus.aiZone = PlayerPrefs.GetInt(i+"aiZone");
				if(LevelStatus.skySystem != null)
				{
                    LevelStatus.skySystem.caves = PlayerPrefs.GetInt(i+"caves") != 0;
					if(LevelStatus.skySystem.soundsScript != null)
					{
                        LevelStatus.skySystem.soundsScript.inHouse = PlayerPrefs.GetInt(i+"inHouse") != 0;
						LevelStatus.skySystem.soundsScript.SetInHouseEffect();
					}
				}
			}
		}
		else
		if(PlayerPrefs.GetFloat(i+"hitPoints") != 0) //Not player, but player was saved before
		{
            savedTime = PlayerPrefs.GetFloat(i+"time");
            hitPoints = PlayerPrefs.GetFloat(i+"hitPoints");
            foodAmount = PlayerPrefs.GetFloat(i+"foodAmount");
            infected = PlayerPrefs.GetInt(i+"infected") != 0;
            hasArmor = PlayerPrefs.GetInt(i+"hasArmor") != 0;
            armor = PlayerPrefs.GetFloat(i+"armor");
            lives = PlayerPrefs.GetInt(i+"lives");
            run = PlayerPrefs.GetInt(i+"run") != 0;
            thirdPerson = PlayerPrefs.GetInt(i+"thirdPerson") != 0;
            flashlight = PlayerPrefs.GetInt(i+"flashlight") != 0;
            currentWeapon = PlayerPrefs.GetInt(i+"currentWeapon");
            hasWeapon = new bool[numberOfWeapons];
            clips = new int[numberOfWeapons];
            bulletsLeft = new int[numberOfWeapons];
			if(numberOfWeapons != 0)
			{
                currWeaponMode = PlayerPrefs.GetInt(i+"currWeaponMode");
				for(int j=0; j<numberOfWeapons; j++)
				{
                    hasWeapon[j] = PlayerPrefs.GetInt(i+"hasWeapon"+j) != 0;
                    clips[j] = PlayerPrefs.GetInt(i+"clips"+j);
                    bulletsLeft[j] = PlayerPrefs.GetInt(i+"bulletsLeft"+j);
				}
			}
            invAmount = new int[inventoryLength];
            invPoints = new int[inventoryLength];
			if(inventoryLength != 0)
			{
				for(int j=0; j<inventoryLength; j++)
				{
                    invAmount[j] = PlayerPrefs.GetInt(i+"invAmount"+j);
                    invPoints[j] = PlayerPrefs.GetInt(i+"invPoints"+j);
				}
			}
		}
	}
	
	public virtual void GetScore (Player player)
	{
        if (player != null)
        {
            enemiesLeftAlive = enemiesOnLevel - enemiesKilled;
            levelTime += Time.time - timeOnLevelStart;

            totalEnemies += enemiesOnLevel;
            totalEnemiesKilled += enemiesKilled;
            totalEnemiesLeftAlive += enemiesLeftAlive;
            totalBossesKilled += bossesKilled;
            totalItems += itemsOnLevel;
            totalItemsFound += itemsFound;
            totalPlayerDeaths += playerDeaths;
            totalGameTime += levelTime;
            totalScore += levelScore;

            currQuestIndex = -1;
            PlayerPrefs.SetInt("numberOfWeapons", numberOfWeapons);
            PlayerPrefs.SetInt("inventoryLength", inventoryLength);
        }

        for(int i=0; i<levels.Length; i++)
		if(levels[i].level == currLevel)
		{
			for(int j=i+1; j<levels.Length; j++)
			{	
				if(levels[j].levelDone)
				{
					levels[j].levelDone = false;
					PlayerPrefs.SetInt(levels[j].level, 0);
				}
				for(int k=0; k<levels[j].quests.Length; k++)
				{
                    levels[j].quests[k].questState = QuestState.NotActivated;
                    levels[j].quests[k].number = 0;
					PlayerPrefs.SetInt(levels[j].quests[k].level, 0);
                    PlayerPrefs.SetInt(levels[j].quests[k].level+"number", 0);
				}
			}
			levels[i].levelDone = true;
			PlayerPrefs.SetInt(levels[i].level, PlayerPrefs.GetInt(levels[i].level) + 1); //mark levels that were succesfully completed 
            if(i == levels.Length-1)
				SetKeys(player, "endless");
		}
		else
		if(levels[i].level == nextLevel)
            SetKeys(player, i.ToString());
		
		if(nextLevel == gameOverLevel)
		{
            endlessCounter++;
            PlayerPrefs.SetInt("endlessCounter", endlessCounter);
		}

        if(arcadeMode)
            SaveStates();
    }
    
	public virtual void SetCurrKeys(bool check)
	{
		if(arcadeMode || LevelStatus.player.isDead || LevelStatus.pauseMenu.gameOver || currQuestIndex == -1)
			return;
		
        if(check && currLevelIndex == resumeLevelIndex && currQuestIndex == resumeQuestIndex)
            if(levels[currLevelIndex].quests[currQuestIndex].questState == QuestState.Activated || levels[currLevelIndex].quests[currQuestIndex].questState == QuestState.Completed)
				return;
		if(check)
            if(!((currLevelIndex >= resumeLevelIndex && levels[currLevelIndex].quests[currQuestIndex].questState == QuestState.Done) ? 
                levels[currLevelIndex].quests[currQuestIndex].number >= resumeQuestNumber : levels[currLevelIndex].quests[currQuestIndex].number > resumeQuestNumber) && 
                !(currLevelIndex == resumeLevelIndex && resumeQuestNumber == levels[currLevelIndex].quests.Length && resumeQuestState == (int)QuestState.Done))
                return;
        
        if(!endless)
        {
            resumeLevelIndex = currLevelIndex;
            resumeQuestIndex = currQuestIndex;
            resumeQuestState = (int)levels[currLevelIndex].quests[currQuestIndex].questState;
            resumeQuestNumber = levels[currLevelIndex].quests[currQuestIndex].number;
            PlayerPrefs.SetInt("resumeLevelIndex", resumeLevelIndex);
            PlayerPrefs.SetInt("resumeQuestIndex", resumeQuestIndex);
            PlayerPrefs.SetInt("resumeQuestState", resumeQuestState);
            PlayerPrefs.SetInt("resumeQuestNumber", resumeQuestNumber);
            PlayerPrefs.SetString("resumeLevelTask", currLevelTask);
        }
        SetKeys(LevelStatus.player, !endless ? "resume" : "endless");
        
        if(resumeGame || !check)
            SaveStates();
	}
	
	public virtual void SetKeys(Player player, string i)
	{ 
		if(player != null && player == player.levelStateMachine.alternatePlayer)
		{
			if(LevelStatus.skySystem != null)
                PlayerPrefs.SetFloat(i+"time", LevelStatus.skySystem.time);
		}
		else
		{
			if(currAddLevel != "")
                PlayerPrefs.SetString(i+"AddLevel", currAddLevel);
			else
                PlayerPrefs.SetString(i+"AddLevel", addLevel);
			
			if(!arcadeMode)
            {
                PlayerPrefs.SetInt(i+"enemiesKilled", enemiesKilled);
                PlayerPrefs.SetInt(i+"enemiesLeftAlive", enemiesLeftAlive);
                PlayerPrefs.SetInt(i+"bossesKilled", bossesKilled);
                PlayerPrefs.SetInt(i+"itemsFound", itemsFound);
                PlayerPrefs.SetInt(i+"playerDeaths", playerDeaths);
                PlayerPrefs.SetInt(i+"levelTime", (int)levelTime);
                PlayerPrefs.SetInt(i+"levelScore", levelScore);
                PlayerPrefs.SetInt(i+"negativeScore", negativeScore);
			}
			PlayerPrefs.SetInt(i+"totalEnemies", totalEnemies);
            PlayerPrefs.SetInt(i+"totalEnemiesKilled", totalEnemiesKilled);
            PlayerPrefs.SetInt(i+"totalEnemiesLeftAlive", totalEnemiesLeftAlive);
            PlayerPrefs.SetInt(i+"totalBossesKilled", totalBossesKilled);
            PlayerPrefs.SetInt(i+"totalItems", totalItems);
            PlayerPrefs.SetInt(i+"totalItemsFound", totalItemsFound);
            PlayerPrefs.SetInt(i+"totalPlayerDeaths", totalPlayerDeaths);
            PlayerPrefs.SetFloat(i+"totalGameTime", totalGameTime);
            PlayerPrefs.SetInt(i+"totalScore", totalScore);
				
			if(player != null)
			{
				if(LevelStatus.skySystem != null)
                    PlayerPrefs.SetFloat(i+"time", LevelStatus.skySystem.time);
                PlayerPrefs.SetFloat(i+"hitPoints", player.playerHealth.hitPoints);
                PlayerPrefs.SetFloat(i+"foodAmount", player.playerHealth.foodAmount);
                PlayerPrefs.SetInt(i+"infected", player.playerHealth.infected ? 1 : 0);
                PlayerPrefs.SetInt(i+"hasArmor", player.playerHealth.hasArmor ? 1 : 0);
                PlayerPrefs.SetFloat(i+"armor", player.playerHealth.armor);
                PlayerPrefs.SetInt(i+"lives", player.playerHealth.lives);
				if(player.fpsAnim != null)
                    PlayerPrefs.SetInt(i+"run", player.fpsAnim.run ? 1 : 0);
				if(player.tpsAnim != null)
                    PlayerPrefs.SetInt(i+"run", player.tpsAnim.run ? 1 : 0);
				if(player.tpsCam != null)
                    PlayerPrefs.SetInt(i+"thirdPerson", player.tpsCam.startThirdPerson ? 1 : 0);
                PlayerPrefs.SetInt(i+"flashlight", player.flashlight ? 1 : 0);
                PlayerPrefs.SetInt(i+"currentWeapon", player.currentWeapon);
				if(player.weapons.Length != 0)
				{
                    if(player.weapons[player.currentWeapon].weapon != null)
                        PlayerPrefs.SetInt(i+"currWeaponMode", (int)player.weapons[player.currentWeapon].weapon.burstMode);
					for(int j=0; j<player.weapons.Length; j++)
					{
                        PlayerPrefs.SetInt(i+"hasWeapon"+j, player.weapons[j].hasWeapon ? 1 : 0);
                        if(player.weapons[j].weapon != null)
                        {
                            PlayerPrefs.SetInt(i+"clips"+j, player.weapons[j].weapon.clips);
                            PlayerPrefs.SetInt(i+"bulletsLeft"+j, player.weapons[j].weapon.GetBulletsLeft());
                        }
					}
				}
				if(player.inventory.Length != 0)
				{
					for(int j=0; j<player.inventory.Length; j++)
					{
						PlayerPrefs.SetInt(i+"invAmount"+j, player.inventory[j].amount);
						PlayerPrefs.SetInt(i+"invPoints"+j, player.inventory[j].points);
					}
				}
				if(!arcadeMode)
				{
                   PlayerPrefs.SetFloat(i+"posX", player.transform.position.x);
                   PlayerPrefs.SetFloat(i+"posY", player.transform.position.y);
                   PlayerPrefs.SetFloat(i+"posZ", player.transform.position.z);
                   PlayerPrefs.SetFloat(i+"rotY", player.transform.rotation.eulerAngles.y);
                   if(LevelStatus.underwaterScript != null)
                       PlayerPrefs.SetFloat(i+"waterLevel", LevelStatus.underwaterScript.waterLevel);
                   PlayerPrefs.SetInt(i+"insideTrigger", LevelStatus.isPlayerInsideGroundTrigger ? 1 : 0);
                   PlayerPrefs.SetInt(i+"aiZone", LevelStatus.aiZone);
					if(LevelStatus.skySystem != null)
					{
	                    PlayerPrefs.SetInt(i+"caves", LevelStatus.skySystem.caves ? 1 : 0);
						if(LevelStatus.skySystem.soundsScript != null)
                            PlayerPrefs.SetInt(i+"inHouse", LevelStatus.skySystem.soundsScript.inHouse ? 1 : 0);
					}
				}
			}
			else
			if(hitPoints != 0)
            {
                PlayerPrefs.SetFloat(i+"time", savedTime);
                PlayerPrefs.SetFloat(i+"hitPoints", hitPoints);
                PlayerPrefs.SetFloat(i+"foodAmount", foodAmount);
                PlayerPrefs.SetInt(i+"infected", infected ? 1 : 0);
                PlayerPrefs.SetInt(i+"hasArmor", hasArmor ? 1 : 0);
                PlayerPrefs.SetFloat(i+"armor", armor);
                PlayerPrefs.SetInt(i+"lives", lives);
                PlayerPrefs.SetInt(i+"run", run ? 1 : 0);
                PlayerPrefs.SetInt(i+"thirdPerson", thirdPerson ? 1 : 0);
                PlayerPrefs.SetInt(i+"flashlight", flashlight ? 1 : 0);
                PlayerPrefs.SetInt(i+"currentWeapon", currentWeapon);
				if(numberOfWeapons != 0)
				{
                    PlayerPrefs.SetInt(i+"currWeaponMode", currWeaponMode);
					for(int j=0; j<numberOfWeapons; j++)
					{
                        PlayerPrefs.SetInt(i+"hasWeapon"+j, hasWeapon[j] ? 1 : 0);
                        PlayerPrefs.SetInt(i+"clips"+j, clips[j]);
                        PlayerPrefs.SetInt(i+"bulletsLeft"+j, bulletsLeft[j]);
					}
				}
				if(inventoryLength != 0)
				{
					for(int j=0; j<inventoryLength; j++)
					{
                        PlayerPrefs.SetInt(i+"invAmount"+j, invAmount[j]);
                        PlayerPrefs.SetInt(i+"invPoints"+j, invPoints[j]);
					}
				}
			}
		}
	}
	
	public virtual void SaveStates()
	{
		PlayerPrefs.SetInt("newGameCounter", newGameCounter);
		if(counterStates.Count > 0)
		{
			for(int i=0; i<counterStates.Count; i++)
                PlayerPrefs.SetInt(counterStates[i], !endless ? newGameCounter : endlessCounter);
			counterStates.Clear();
		}
		if(saveStates.Count > 0)
		{
			for(int i=0; i<saveStates.Count; i++)
                PlayerPrefs.SetInt(saveStates[i], !arcadeMode ? completedQuestsCounter : currLevelIndex);
			saveStates.Clear();
		}
	}
	
	public virtual bool IsAnyQuestActive()
	{
		for(int i=0; i<levels[currLevelIndex].quests.Length; i++)
            if(levels[currLevelIndex].quests[i].questState == QuestState.Activated || levels[currLevelIndex].quests[i].questState == QuestState.Completed)
			   return true;
		return false;
	}
	
	public virtual IEnumerator QuestActivated(int index, GameObject questToActivate)
	{
		//on the first frame, wait until the level's additional scene has loaded
		if(Time.timeSinceLevelLoad == 0 && levels[currLevelIndex].additionalLevel != "")
			do yield return null; while(isLoaded);
        if(currQuestIndex != index)
            if(!levels[currLevelIndex].runFirstQuestOnStart || index > 0)
                SetKeys(LevelStatus.player, currLevelIndex + "-" + index);
		currQuestIndex = index;
        LevelStatus.questToDestroy = questToActivate;
        levels[currLevelIndex].quests[index].questState = QuestState.Activated;
        levels[currLevelIndex].quests[index].number = completedQuestsCounter+1;
        StartCoroutine(LevelStatus.buttonController.SetNewTask(levels[currLevelIndex].quests[index].questTask, true, levels[currLevelIndex].quests[index].showTaskDelay));
        SetCurrKeys(true);
        if(levels[currLevelIndex].quests[index].level != "")
			yield return StartCoroutine(LoadQuestAdditive(index));
        if(questToActivate != null)
            questToActivate.SetActive(true);
	}
	
	public virtual IEnumerator QuestCompleted()
	{	
		while(LevelStatus.player.isDead)
			yield return null;
		
		if(LevelStatus.player.levelStateMachine.currPlayer != null)
		{
            if(currAddLevel != "" && addLevel != currAddLevel)
                yield return StartCoroutine(LevelStatus.player.levelStateMachine.LoadAdditionalLevel(currAddLevel));
            currAddLevel = "";
            LevelStatus.player = LevelStatus.player.levelStateMachine.currPlayer;
            if(LevelStatus.player.levelStateMachine.alternatePlayer != null)
                LevelStatus.player.levelStateMachine.alternatePlayer.gameObject.SetActive(false);
            if(LevelStatus.player != null)
                LevelStatus.player.gameObject.SetActive(true);
			BackgroundMusic backMusic = (BackgroundMusic)FindObjectOfType(typeof(BackgroundMusic));
			if(backMusic != null)
                backMusic.ResetMusic();
            
			LevelStatus.player.levelStateMachine.ChangeCamera(LevelStatus.player.camTransform);
		}
		
        levelScore += questScore;
        
        completedQuestsCounter++;
        PlayerPrefs.SetInt(levels[currLevelIndex].quests[currQuestIndex].level, (int)QuestState.Done);
        levels[currLevelIndex].quests[currQuestIndex].questState = QuestState.Done;
        PlayerPrefs.SetInt(levels[currLevelIndex].quests[currQuestIndex].level+"number", completedQuestsCounter);
		levels[currLevelIndex].quests[currQuestIndex].number = completedQuestsCounter;
        StartCoroutine(LevelStatus.buttonController.SetNewTask(levels[currLevelIndex].levelTask, false, 0));
		for(var i=0; i<levels[currLevelIndex].quests.Length; i++)
        if(PlayerPrefs.GetInt(levels[currLevelIndex].quests[i].level+"number") > completedQuestsCounter)
        {
            levels[currLevelIndex].quests[i].questState = QuestState.NotActivated;
            levels[currLevelIndex].quests[i].number = 0;
            PlayerPrefs.SetInt(levels[currLevelIndex].quests[i].level, 0);
            PlayerPrefs.SetInt(levels[currLevelIndex].quests[i].level+"number", 0);
        }
		if(pickups.Count > 0)
		{
			for(int i=0; i<pickups.Count; i++)
				if( PlayerPrefs.HasKey(currLevelIndex + pickups[i]) && PlayerPrefs.GetInt("counter"+currLevelIndex+pickups[i]) == LevelStatus.gameStatus.newGameCounter && 
                    PlayerPrefs.GetInt(currLevelIndex + pickups[i]) >= completedQuestsCounter )
				{
                    PlayerPrefs.DeleteKey("counter" + currLevelIndex + pickups[i]);
					PlayerPrefs.DeleteKey(currLevelIndex + pickups[i]);
				}
		}
        resume = false;
        SetCurrKeys(false);
        LevelStatus.player.levelStateMachine.negativeScore.negativeScoreNeeded = LevelStatus.player.levelStateMachine.negativeScore.currNegativeScoreNeeded;
        if(levels[currLevelIndex].quests[currQuestIndex].level != "")
        {
			string questLoaded = levels[currLevelIndex].quests[currQuestIndex].level;
			SceneManager.UnloadSceneAsync(questLoaded);
		}
        if(LevelStatus.questToDestroy != null)
        {
            LevelStatus.questToDestroy.SetActive(false);
            LevelStatus.questToDestroy = null;
        }
        
        if(levels[currLevelIndex].quests[currQuestIndex].isMandatory)
            mandatoryCompleted++;
        
        if(mandatoryQuests > 0 && mandatoryCompleted >= mandatoryQuests)
        {
            LevelStatus.questsCompleted = true;
            currentLevelName = LevelStatus.player.levelStateMachine.levelNameToShow;
        }
        
        StartCoroutine(QuestCompletedMusic());

        if (levels[currLevelIndex].quests[currQuestIndex].activateNext && levels[currLevelIndex].quests[currQuestIndex+1].level != "")
            StartCoroutine(QuestActivated(currQuestIndex+1, null));
	}
	
	public virtual IEnumerator QuestCompletedMusic()
	{
		BackgroundMusic backMusic = (BackgroundMusic)FindObjectOfType(typeof(BackgroundMusic));
		if(backMusic != null && questCompletedSound != null)
        {
            backMusic.pause = true;
            yield return new WaitForSeconds(1.0f);
        }
		
        if (questCompletedSound != null)
            LevelStatus.Play2DAudio(questCompletedSound, 1.0f);
				
		if(!LevelStatus.questsCompleted)
		{
            if (!endless)
				LevelStatus.player.InfoText("Quest completed");
			if(backMusic != null && questCompletedSound != null)
			{
				yield return new WaitForSeconds(questCompletedSound.length);
				backMusic.pause = false;
			}
		}
	}
	
	public virtual void ResetTotalScore()
    { 
        totalEnemies = 0;
        totalEnemiesKilled = 0;
        totalBossesKilled = 0;
        totalItems = 0;
        totalItemsFound = 0;
        totalEnemiesLeftAlive = 0;
        totalPlayerDeaths = 0;
        totalGameTime = 0;
        totalScore = 0;

		currQuestIndex = -1;
	}
	
	public static void LoadLevelWithProgress(string level, Texture2D textureToFade)
	{
		levelToLoad = level;
		loadTexture = textureToFade;
		isLoading = true;
	}
	
	//load level in background while showing progress
	public virtual IEnumerator LoadLevelAdditive(string level)
	{
		isLoaded = true;
		loadText = addLevel != "" ? level : "";
		var asyncLoad = SceneManager.LoadSceneAsync(level, LoadSceneMode.Additive);
		while(!asyncLoad.isDone)
		{
			mainMenu.percents = Mathf.RoundToInt(asyncLoad.progress*100);
			if(mainMenu.progressBar != null)
			{
				mainMenu.progressBarGUI.enabled = true;
                Rect inset = mainMenu.progressBarGUI.pixelInset;
                inset.xMax = mainMenu.originalPixelRect.xMin + asyncLoad.progress * mainMenu.originalPixelRect.width;
                mainMenu.progressBarGUI.pixelInset = inset;
			}
			
			yield return null;
		}
		
		mainMenu.percents = -1;
        loadText = "";
		if(mainMenu.progressBar != null)
			mainMenu.progressBarGUI.enabled = false;
			
		isLoaded = false;
	}
	
	public virtual IEnumerator LoadQuestAdditive(int index)
	{
		isLoaded = true;
		loadText = levels[currLevelIndex].additionalLevel != "" ? "quest" : "";
		var asyncLoad = SceneManager.LoadSceneAsync(levels[currLevelIndex].quests[index].level, LoadSceneMode.Additive);
		while(!asyncLoad.isDone)
		{
			mainMenu.percents = Mathf.RoundToInt(asyncLoad.progress*100);
			if(mainMenu.progressBar != null)
			{
				mainMenu.progressBarGUI.enabled = true;
                Rect inset = mainMenu.progressBarGUI.pixelInset;
                inset.xMax = mainMenu.originalPixelRect.xMin + asyncLoad.progress * mainMenu.originalPixelRect.width;
                mainMenu.progressBarGUI.pixelInset = inset;
			}
			
			yield return null;
		}
		
		mainMenu.percents = -1;
        loadText = "";
		if(mainMenu.progressBar != null)
			mainMenu.progressBarGUI.enabled = false;
			
		isLoaded = false;
	}
	
	public virtual void ResetGame()
    {
        Destroy(mainMenu.progressBar);
        Destroy(this.gameObject);
	}
	
	public virtual void CalculateGUIMult()
	{
		if(guiMult != 0)
			return;
            
        guiMult = Screen.width/mainMenu.originalRes.x;
	}
	
    public virtual void ScaleProgress(float mult)
    {
        Rect inset = mainMenu.progressBarGUI.pixelInset;
        inset.x = inset.x*mult;
        inset.y = inset.y*mult;
        inset.width = inset.width*mult;
        inset.height = inset.height*mult;
        mainMenu.progressBarGUI.pixelInset = inset;
        mainMenu.originalPixelRect = mainMenu.progressBarGUI.pixelInset;
    }

    public virtual void AdShown(bool shown)
    {
        isAdShown = shown;
        Time.timeScale = !shown ? 1f : 0;
    }
    
    public virtual void SetWaterEffects()
    {
        enableWaterEffects = (QualitySettings.GetQualityLevel() >= minWaterQualityLevel);

        if(enableWaterEffects && LevelStatus.player != null && LevelStatus.player.waterScript != null)
            LevelStatus.player.waterScript.on = true;
    }
}
