/*
 * Runs one battle scene by tying together the persistent game manager, the GUI controller, the
 * scene camera and the child player managers, and routing game events between them. Awake and
 * Start set up the map corners, music, banners, purchases and any tutorial or rating prompt.
 * Update animates the path texture, drives the intro timer and polls the back key. A battle goes
 * from startBattle to handleGameObjectKilled, which decides a win or loss, then to the end panels,
 * the shop, a restart or the next level. restartBattle rebuilds the scene object from its prefab,
 * so playerManagers must then be re-read from the new instance.
 */
using System.Collections;
using UnityEngine;

public class GameEngine : MonoBehaviour
{
	public GameObject gameManagerPrefab;
	protected GameManager gameManager;
	
	public GUIController guiController;
	/// <summary>
	/// Filled in Awake from this object's children and replaced in restartBattle from the new scene
	/// instance. The lookups below scan it in order and take the first match.
	/// </summary>
	protected PlayerManager[] playerManagers;
	/// <summary>
	/// Makes startBattle start the player managers and startable items only once per battle. It is
	/// cleared on a win, a loss and a restart.
	/// </summary>
	protected bool battleStarted = false;

	public GameObject sceneObjectPrefab;
	public GameObject sceneObject;	
	
	public Material pathTraceMaterial;
	
	/// <summary>
	/// Ascending thresholds on the ratio of remaining to initial unit energy. calculateStars
	/// returns the highest index whose threshold the ratio reaches.
	/// </summary>
	public float[] starsFactors = {0f,0.1f,0.2f,0.3f};
	/// <summary>
	/// One-based level number within the current campaign. setLevelPassed receives it minus one,
	/// and loadNextLevel adds it to the campaign's first scene index.
	/// </summary>
	public int currentLevelNumber = 1;
	public int additionalLevelGold = 50;
	public int aiPlayerlLevelGold = 25;

    /// <summary>
    /// Unity layer numbers. checkGUIElementDroppedOnGround compares the layer of the collider it
    /// hits against GROUND_LAYER.
    /// </summary>
    public static int GROUND_LAYER=8 ;
	public static int UNIT_SELECTION_LAYER=9 ;
	public static int GUI_LAYER=10;
	public static int OBSTACLE_LAYER=11;
	public static int GUI_TRANSPARENT_LAYER=12;
	public static int PROJECTILE_LAYER=13;
	public static int INNER_MODEL_LAYER=14;
	public static string UNIT_COLLIDER_TAG="unit";
	
	protected Camera sceneCamera;
	protected Vector3 bottomLeftScreenCorner;
	protected Vector3 topRightScreenCorner;
	
	protected CameraHandler cameraHandler;
	/// <summary>
	/// Height added to the drop point when createFogInPosition spawns fog.
	/// </summary>
	public static float GroundZeroLevel=0.38f;
		
	
	void Awake(){
		//create the game manager, which has some persisting purposes:
		gameManager=GameManager.getGameManager(gameManagerPrefab);		
		//obtain the player managers:
		playerManagers= GetComponentsInChildren<PlayerManager> ();
		Debug.Log("Has player managers: "+playerManagers.Length);
		//prepare the camera references, initial settings, and basic set of the map conditions:
		sceneCamera =Camera.mainCamera;
		cameraHandler=sceneCamera.GetComponent<CameraHandler>();
		// Must run after sceneCamera is assigned above, because both corner raycasts are cast from
		// it.
		setMapScreenCorners(); //CRITICAL!!!!!!
		// Appends a suffix to the rating link in the free build.
		if(gameManager.isFreeVersion()){
			rateLink+="free";
		}
		if(hideBanner){
			gameManager.hideBanner();
		}else{
			gameManager.showBanner();
		}		
	}
	
	protected OnDialogHidden inAppBuySuccess;
	protected OnDialogHidden inAppBuyFailure;
	
	/// <summary>
	/// Set when the shop is opened from an end-of-battle panel, so hideShop knows which panel to
	/// return to. startBattle clears both flags.
	/// </summary>
	protected bool neetToLoadNextLevelAfterShopHide=false;
	protected bool neetToRestartLevelAfterShopHide=false;
	
	public AudioClip levelMusic;
	protected AudioClip wonClip;
	public AudioClip lostClip;
		
	public int tutorialPageToShow;
	public bool isIntro=false;
	protected float tutorialTimeout=0.5f;
	
	/// <summary>
	/// Seconds elapsed in the intro. It is set to -1 as a stop value once the tap prompt appears or
	/// the player taps.
	/// </summary>
	protected float introStartTime;
	public float introTime=15f;
	public float showBannerTime=6f;
	protected bool bannerNotShown=true;
	protected bool introSkipped=false;
	
	/// <summary>
	/// Money granted by increaseMoneyScheduled after the rating link is opened.
	/// </summary>
	protected int rateReward=1000;
	public bool hideBanner=false;
	protected string rateLink="market://details?id=com.example.drawwars";
	
	public void rateToEarn(IUIObject obj){
		guiController.showQuestion("\nWOULD YOU LIKE TO RATE 5 DRAW WARS TO EARN $1000?",
		                           new OnDialogHidden(onRate),new OnDialogHidden(onCancelRate));
	}
	protected void onRate(){
		Application.OpenURL(rateLink);
		gameManager.setNotShouldShowRate();
		guiController.deactivateRateButton();
		// The reward is paid one second later through a coroutine, after the rating link has been
		// opened.
		StartCoroutine(increaseMoneyScheduled(1f));		
	}
	IEnumerator increaseMoneyScheduled(float time){
		yield return new WaitForSeconds(time);
		PlayerManager pm=getNormalPlayerManager();
		// The money is persisted at once here, rather than waiting for persistPlayerManagersData
		// at the end of a battle.
		pm.increaseMoney(rateReward);
		pm.persistMoney();
		guiController.updateMoney(pm.getMoney());
	}
	protected void onCancelRate(){}
	
	protected void applyShopButtonsState(){
		// The shop buttons receive the inverse of the rating flag, so they get true once the
		// rating offer is no longer due.
		guiController.applyShopButtonsState(!gameManager.shouldShowRate());
	}
	
	protected int requestedValue;
	
	protected void handleBack(){
		if(Input.GetKeyDown(KeyCode.Escape)){//back actions
			// A zero timeScale means the options pause has taken effect, so Escape closes the
			// options; otherwise Escape opens them.
			if(Time.timeScale!=0){
				showOptions();
			}else{
				hideOptions();
			}
		}
	}

	// Use this for initialization
	void Start ()
	{		
		guiController.initForPlanning();
		
		// Product data goes to the GUI only when the game manager reports purchases ready;
		// otherwise the purchase window is disabled for this scene.
		if(gameManager.arePurchasesReady()){
			onInAppsDowloaded();
		}else{
			guiController.disableIAPSWindow();
		}
		
		wonClip=gameManager.wonClip;
		// The music is restarted unless this is the intro and the level track is already playing,
		// so the intro track continues without a restart.
		if(!isIntro || gameManager.audio.clip!=levelMusic){
			gameManager.playMusic(levelMusic);
		}
		initInAppPurchases();
		handleTutorialShow();
		gameManager.setBattlePlayed(true);
		
		// The intro skips the planning phase: it starts its battle at once and fades the white
		// overlay after half a second.
		if(isIntro){
			startBattle();
			StartCoroutine(guiController.hideWhite(0.5f));
		}		
		if(!gameManager.isGameCenterActive()){
			guiController.disableAchievements();
		}
		applyShopButtonsState();
		gameManager.cacheIntersitialIfNeeded();
	}
	
	protected void handleTutorialShow(){
		// A negative page number means no tutorial, and only then is the rating prompt considered.
		// The rate flag is cleared before asking, so the prompt is not raised again from here.
		if(tutorialPageToShow>=0){
			StartCoroutine(scheduledShowTutorial(tutorialTimeout));
		}else if(gameManager.shouldShowRate() && gameManager.isLevelActive(7,1)){
			gameManager.setNotShouldShowRate();
			rateToEarn(null);
		}
	}
	
	IEnumerator scheduledShowTutorial(float tt){
		yield return new WaitForSeconds(tt);
		Debug.Log("Showing tutorial");
		guiController.showTutorialPage(tutorialPageToShow);
		guiController.forceUnitDescHide();
	}

	protected void initInAppPurchases(){
		if(gameManager.hasInAppPurchases){
			gameManager.initInAppPurchases();
		}
	}
	public void showGetMoreMoney(){
		playClick();
		// While the rating offer is still due, the rating prompt takes priority; offers are shown
		// only after that.
		if(gameManager.shouldShowRate()){
			rateToEarn(null);
		}else{
			showOffers();
		}
	}
	public void showShop(){
		playClick();
		PlayerManager myPlayerManger=getNormalPlayerManager();			
		guiController.updateShop(myPlayerManger.getPlayerManagerData(),getOpponentPlayerManager(myPlayerManger)
			.getPlayerManagerData());
		guiController.showShop();
	}
	public void updatePlayerMoney(int val){
		guiController.updateMoney(val);
	}
	
	protected void showOffers(){
		gameManager.showOffers(guiController);
		// The completion message appears two seconds later whatever the outcome. Both of its
		// callbacks ask the game manager to refresh the points.
		StartCoroutine(showScheduledOfferCompleted(2f));
	}
	protected IEnumerator showScheduledOfferCompleted(float tt){
		yield return new WaitForSeconds(tt);
		guiController.showMessage("OFFER COMPLETED. IF OFFER WAS COMPLETED CORRECTLY, "
			+"YOU WILL BE REWARDED WITH ADDITIONAL MONEY.",new OnDialogHidden(refreshMoneyFromTapjoy),new OnDialogHidden(refreshMoneyFromTapjoy));
	}
	protected void refreshMoneyFromTapjoy(){
		gameManager.getTapPoints();
	}
	
	public void hideShop(){
		playClick();
		guiController.hideShop();		
		// Refreshes the GUI counters from the human player's data as they stand after the shop.
		updateTechnologyCounters(getNormalPlayerManager().getPlayerManagerData().specialTechnologyCounters);
		// The restart flag is checked before the next-level flag. Each flag is cleared as it is
		// used, so closing the shop again returns to no panel.
		if(neetToRestartLevelAfterShopHide){
			neetToRestartLevelAfterShopHide=false;
			guiController.backLostPanel();
		}else if(neetToLoadNextLevelAfterShopHide){
			neetToLoadNextLevelAfterShopHide=false;
			guiController.backWonPanel();
		}
	}
    // Update is called once per frame
    void Update ()
	{
        animatePathTraceMaterial();
		if(isIntro){
			// Trace with introTime 15 and showBannerTime 6: after 6 seconds the campaign title
			// shows once. At 15 the tap prompt shows and the timer becomes -1, which matches
			// neither branch and stops both.
			if(introStartTime!=-1 && introStartTime<introTime){
				introStartTime+=Time.deltaTime;
				if(introStartTime>showBannerTime && bannerNotShown){
					guiController.showCampaignTitle();
					bannerNotShown=false;
				}
			}else if(introStartTime>=introTime){
				guiController.showTapToContinue();
				introStartTime=-1;
			}
			// A tap skips the intro at any point and loads the current campaign's first level.
			// introSkipped stops later taps from loading it again.
			if(Input.GetMouseButtonDown(0) && !introSkipped){
				playClick();
				introSkipped=true;
				bannerNotShown=false;
				introStartTime=-1;
				guiController.hideCampaignTitle();
				guiController.hideTapToContinue();
				loadLevel(gameManager.firstLevelForCampaign[gameManager.getCurrentCampaignId()]);
			}	
		}
		handleBack();
	}

	private void animatePathTraceMaterial(){
        float speed = 1f;
		// Offsetting by Time.time scrolls the texture one unit per second vertically. The material
		// is a shared asset, so every renderer that uses it scrolls together.
		float offset = Time.time * speed;
        pathTraceMaterial.mainTextureOffset = new Vector2 (0f,offset);
	}

	protected void setMapScreenCorners(){
		// The ground mask used below must be calculated first.
		InputHandler.ensureMasksCalculated();
		
		// Screen point (0,0) is the bottom-left pixel in Unity screen space. A ground hit within
		// 100 units gives the map's bottom-left world point; if the ray misses, the corner keeps
		// its previous value.
		Ray ray = sceneCamera.ScreenPointToRay(new Vector2 (0, 0)); 
		bool hasTouchedBoard = false; 
		RaycastHit hit; 
		Debug.Log("Looking for corners");
		hasTouchedBoard = Physics.Raycast (ray, out hit, 100.0f, InputHandler.groundColliderMask);
		if (hasTouchedBoard) {
			bottomLeftScreenCorner = hit.point;
			Debug.Log("Found bottom left corner");
			Debug.Log(bottomLeftScreenCorner);
		}
		
		// The same cast from the top-right pixel gives the opposite corner.
		ray = sceneCamera.ScreenPointToRay(new Vector2(Screen.width,Screen.height)); 
		hasTouchedBoard = Physics.Raycast (ray, out hit, 100.0f, InputHandler.groundColliderMask);
		if (hasTouchedBoard) {
			topRightScreenCorner = hit.point;
			Debug.Log("Found bottom left corner");
			Debug.Log(topRightScreenCorner);
		}
	}
	public void restartBattle(){
		playClick();
		// With no current scene object, the new one is placed at the origin with no rotation.
		Vector3 oldPos=Vector3.zero;
		Quaternion oldRot=Quaternion.identity;	
		
		// Input, camera and GUI are reset before the scene is rebuilt.
		GetComponent<InputHandler>().setInitialSettings();
		updateCameraInitPosition();
		guiController.prepareForRestart();
		if(sceneObject!=null){
			oldPos=sceneObject.transform.position;
			oldRot=sceneObject.transform.rotation;
            // Destroy takes effect at the end of the frame, so the managers are gathered below
            // from the new instance itself.
            Destroy(sceneObject);			
		}
		// Debris and projectiles are searched scene-wide with FindObjectsOfType, which also
		// catches any that are not parented under the destroyed scene object.
		destroyFreeElements();
		sceneObject=Instantiate(sceneObjectPrefab,oldPos,oldRot) as GameObject;
		sceneObject.transform.parent=transform;
		// Clearing battleStarted lets the next startBattle run its full start sequence.
		battleStarted=false;
		if(!isIntro || gameManager.audio.clip!=levelMusic){
			gameManager.playMusic(levelMusic);
		}
		playerManagers=sceneObject.GetComponentsInChildren<PlayerManager> ();
		startItems();
		gameManager.cacheIntersitialIfNeeded();
	}
	protected void destroyFreeElements(){
		DestructedHull[] hulls=FindObjectsOfType(typeof(DestructedHull)) as DestructedHull[];
		foreach(DestructedHull hull in hulls){
			Destroy(hull.gameObject);	
		}
		Projectile[] projectiles=FindObjectsOfType(typeof(Projectile)) as Projectile[];
		foreach(Projectile pr in projectiles){
			Destroy(pr.gameObject);
		}
	}
	protected void startItems(){		
		// Only active children are collected, because includeInactive is not passed.
		StartableItem[] startables=sceneObject.GetComponentsInChildren<StartableItem>();
		foreach(StartableItem item in startables){
			item.startItem();
		}
	}
	
	public void playClick(){
		gameManager.playClick();
	}
	protected void showAchievementPanel(string achievement){
		guiController.showAchievementPanel(achievement);
	}
	
	public void handlePlayerWon(){
		battleStarted=false;
		// The intro records no result: it returns before stars, money or saves are handled.
		if(isIntro){
		    return;
		}
		// Stars come from the remaining unit energy. The level bonus gold is added whatever the
		// star count.
		int stars=calculateStars();		
		PlayerManager mainPlayerManger=getNormalPlayerManager();
		mainPlayerManger.increaseMoney(additionalLevelGold);
		
		if(stars==3){
			// The three-star achievement is skipped for the first level of the first campaign.
			if(currentLevelNumber!=1 || gameManager.getCurrentCampaignId()!=0){
				if(gameManager.isGameCenterActive()){
					gameManager.set3StarsAchievement();
				}
			}
		}
		
		guiController.updateMoney(mainPlayerManger.getMoney());		
		
		int oldPoints=0;
		// The titles before and after recording the level are compared to detect a rank change.
		string oldTitle=gameManager.getTitleForPlayer(out oldPoints);
		
		// The level index is zero-based here. A true result means the level had not been passed
		// before, and only then are the rank, the AI reward and the milestone achievements
		// handled.
		bool firstTimeLevelPassed=gameManager.setLevelPassed(currentLevelNumber-1,gameManager.getCurrentCampaignId(),
			stars);
		if(firstTimeLevelPassed){
			
			int points=0;
			string title=gameManager.getTitleForPlayer(out points);
			
			if(oldTitle!=title){
				if(gameManager.isGameCenterActive()){
					gameManager.postPlayerRankAchievement(points);
				}else{
					showAchievementPanel(title+" RANK ACHIEVED!");
				}
			}
			
			PlayerManager aiPlayerManger=getAIPlayerManager();
			aiPlayerManger.increaseMoney(aiPlayerlLevelGold);
			// The cast reaches the AI's technology update; getAIPlayerManager returns the first
			// manager that reports itself as AI.
			AIPlayerManager aiManger=aiPlayerManger as AIPlayerManager;
			aiManger.checkRandomTechnologyLevelUpdate();
			
			if(currentLevelNumber==9 && gameManager.getCurrentCampaignId()==0){
				if(gameManager.isGameCenterActive()){
					gameManager.setFirstBattleCompleted();
				}else{
					showAchievementPanel("TUTORIAL LEVELS COMPLETED!");
				}
			}
			if(currentLevelNumber==10 && gameManager.getCurrentCampaignId()==0){
				gameManager.set10BaseDestroyed();
			}
			if(currentLevelNumber==15){
				if(gameManager.isGameCenterActive()){
					gameManager.setCampaignCompleted(gameManager.getCurrentCampaignId());
				}else{
					showAchievementPanel("CAMPAIGN COMPLETED!");
				}
			}
		}
		int starsRecord=gameManager.getPlayerStars();
		gameManager.setStarsRecord(starsRecord);
		persistPlayerManagersData();		
		guiController.showWonMessage(stars,this);
		// Looping is turned off on the game manager's audio source so the won clip plays once.
		gameManager.audio.loop=false;
		gameManager.playSound(wonClip,gameManager.audio);

		float rnd=Random.value;
		// An advert is requested with a 70 percent chance after a win, and 90 percent after a
		// loss.
		if(rnd<0.7f){
	        gameManager.showAdvertIfNeeded();
		}
	}
	protected void persistPlayerManagersData(){
		foreach(PlayerManager pm in playerManagers){
			pm.persistData();
		}	
	}
	
	protected int calculateStars(){
		PlayerManager mainPlayerManger=getNormalPlayerManager();
		float initUnitsEnergy=mainPlayerManger.getInitialUnitsEnergy();
		float finalUnitsEnergy=mainPlayerManger.getFinalUnitsEnergySum();
		
		// Trace with factors {0, 0.1, 0.2, 0.3}: a ratio of 0.15 first fails at index 2 and
		// returns 1. A ratio of 0.05 fails at index 1 and returns 0. A ratio of 0.5 passes all
		// four, so the loop ends with stars at 4 and returns 3.
		float distFactor=finalUnitsEnergy/initUnitsEnergy;
		int stars=0;
		for(stars=0;stars<4;stars++){
			if(distFactor<starsFactors[stars]){
				break;
			}			
		}
		return stars-1;
	}
	public void updateCameraInitPosition(){
		cameraHandler.updateInitPosition();
	}
	public void handlePlayerLost(){	
		battleStarted=false;
		if(isIntro){
		    return;
		}		
		// The lost panel is shown before saving, and the loss clip plays once because looping is
		// turned off.
		guiController.showLostPanel(this);
		persistPlayerManagersData();
		gameManager.audio.loop=false;
		gameManager.playSound(lostClip,gameManager.audio);
		
		float rnd=Random.value;
		if(rnd<0.9f){
		    gameManager.showAdvertIfNeeded();	
		}
	}
	public void hideEndAndShowShopAfterWin(){
		playClick();
		guiController.hideEndGamePanels();
		// hideShop uses this flag to return to the won panel after the shop closes.
		neetToLoadNextLevelAfterShopHide=true;
		showShop();
	}
	public void hideEndAndShowShopAfterLost(){
		playClick();
		guiController.hideEndGamePanels();
		neetToRestartLevelAfterShopHide=true;
		showShop();
	}
	public void hideEndAndLoadNextLevel(){
		playClick();
		guiController.hideEndGamePanels();
		loadNextLevel();		
	}
	public void hideEndAndRestart(){
		Debug.Log("Hide end and restart");
		guiController.hideEndGamePanels();
		restartBattle();
	}
	protected void loadNextLevel(){
		int levels=gameManager.getLevelsForCampaign(gameManager.getCurrentCampaignId());

		if(currentLevelNumber<levels){			
			// Scene indices are firstLevelForCampaign plus a zero-based level, so adding the
			// one-based current number gives the next level. For example, first scene 5 and level
			// 3 load scene 8, which is level 4.
			loadLevel(gameManager.firstLevelForCampaign[gameManager.getCurrentCampaignId()]+currentLevelNumber);
		}else{
			// After the last level, the campaign advances unless it is already the last one, and
			// the level-selection scene loads either way.
			if(gameManager.getCurrentCampaignId()<gameManager.campaignsNumber-1){
				gameManager.setCurrentCampaignId(gameManager.getCurrentCampaignId()+1);
			}
			loadLevel(gameManager.selectCampaignLevelNumber);
		}
	}
	
	public void showOptions(){
		playClick();
		bool music=gameManager.isMusicPlaying();
		bool sound=gameManager.isSoundPlaying();
		guiController.showOptions(music,sound);
		// The pause is delayed half a second. It is started by name so that hideOptions and
		// backToLevelSelection can stop it with StopCoroutine under the same name.
		StartCoroutine("scheduledPause", 0.5f);
	}
	IEnumerator scheduledPause(float tt){
		yield return new WaitForSeconds(tt);
		Time.timeScale=0;
	}
	
	/// <summary>
	/// A pending pause is dropped and timeScale restored before anything else so the game is not
	/// left frozen after the options menu closes.
	/// </summary>
	public void hideOptions(){
		StopCoroutine("scheduledPause");
		Time.timeScale=1;
		playClick();
		guiController.hideOptions();
	}
	public void backToLevelSelection(){
		StopCoroutine("scheduledPause");
		// timeScale is static and carries into the next scene. Left at zero, it would also stall
		// the WaitForSeconds in scheduledLoad.
		Time.timeScale=1;
		loadLevel(gameManager.selectCampaignLevelNumber);
	}
	public void switchMusicOn(){
		playClick();
		gameManager.switchMusic(true);
	}
	public void switchMusicOff(){
		playClick();
		gameManager.switchMusic(false);
	}
	public void switchSoundOn(){
		playClick();
		gameManager.switchSound(true);
	}
	public void switchSoundOff(){
		playClick();
		gameManager.switchSound(false);
	}
	public void viewAchievements(){
		playClick();
		gameManager.showAchievements();
	}
	
	protected void loadLevel(int levelIndex){
		playClick();
		guiController.hideEndGamePanels();
		guiController.hideShop();
		guiController.hideOptions();
		guiController.showLoading();
		// The load is deferred half a second so the loading screen shows first. It waits in scaled
		// time, so it needs a nonzero timeScale.
		StartCoroutine(scheduledLoad(0.5f,levelIndex));
	}
	protected IEnumerator scheduledLoad(float timeout, int levelIndex){
		yield return new WaitForSeconds(timeout);		
		Application.LoadLevel(levelIndex);
	}
	
	public void startDrawingPath(MapUnitGroup unitToHandle, Vector3 position){
		unitToHandle.startNewPath(position);
	}
	public void continueCurrentPath(MapUnitGroup unitToHandle, Vector3 position){
		unitToHandle.addNextPositionToPath(position);
	}
	public void playAudio(AudioClip clp){
		// Plays through this object's own audio source, not the game manager's music source.
		gameManager.playSound(clp,audio);
	}
	public void showEnergy(MapUnitGroup gr){
		if(!isIntro){
		    guiController.showEnergy(gr);
		}
	}
	public void hideEnergy(MapUnitGroup gr){
		if(!isIntro){
		    guiController.hideEnergy(gr);
		}
	}
	public void startBattle(){
		neetToLoadNextLevelAfterShopHide=false;
		neetToRestartLevelAfterShopHide=false;
		// Once a battle has started, repeated calls leave the managers alone. The shop flags are
		// still cleared, and outside the intro a click still plays.
		if(!battleStarted){
			battleStarted=true;
			Debug.Log("Starting battle");
			for(int i=0;i<playerManagers.Length;i++){
				playerManagers[i].startBattle();
			}
			startItems();
			guiController.initForPlaying();
		}		
		if(!isIntro){
		    playClick();
		}
	}
	
	public void updateTechnologyCounters(int[] counters){
		guiController.updateTechnologyCounters(counters);
	}
	
	public PlayerManager getNormalPlayerManager(){
		ensurePlayerManagers();
		// Returns the first non-AI manager, or null when the array is empty or holds only AI
		// managers.
		for(int i=0;i<playerManagers.Length;i++){
			if(!playerManagers[i].isAIPlayerManager()){
				return playerManagers[i];
			}
		}
		return null;
	}
	public PlayerManager getAIPlayerManager(){
		ensurePlayerManagers();
		for(int i=0;i<playerManagers.Length;i++){
			if(playerManagers[i].isAIPlayerManager()){
				return playerManagers[i];
			}
		}
		return null;
	}
	
	protected void ensurePlayerManagers(){
		// Only a null array is rebuilt, from the current scene object.
		if (playerManagers== null) { // something went wrong, scene got destroyed
			playerManagers= sceneObject.GetComponentsInChildren<PlayerManager> ();				
		}
	}
	
	public PlayerManager getOpponentPlayerManager(PlayerManager pm){
		ensurePlayerManagers();
		for(int i=0;i<playerManagers.Length;i++){			
			// Returns the first manager other than pm, which is the opponent when there are two
			// managers, or null if there is none.
			if(playerManagers[i]!=pm){
				return playerManagers[i];
			}
		}
		return null;
	}
	
	public Vector3 getBottomLeftMapCorner(){
		return bottomLeftScreenCorner;
	}
	public Vector3 getTopRightMapCorner(){
		return topRightScreenCorner;
	}
	protected void playCameraShock(){
		if(cameraHandler!=null){
			cameraHandler.playShock();
		}		
	}
	public void handleGameObjectKilled(PlayerManager owner, MapUnitGroup unit){
		// Killing any unit other than infantry shakes the camera.
		if(!unit.isInfantry()){
			playCameraShock();
		}
		// An AI owner retargets its units after losing one. Outside the intro, the player sees the
		// money earned.
		if(owner.isAIPlayerManager()){
			(owner as AIPlayerManager).updateUnitsTargets(unit, getOpponentPlayerManager(owner));
			if(!isIntro){
			    guiController.showMoneyEarned(unit.getUnitMoneyValue(),unit.transform.position);
			}
		}
		// Each other manager earns the unit's money value and random experience, and an AI manager
		// retargets. If checkShouldDestroy is true, an AI manager means the player lost and a
		// human manager means the player won.
		foreach(PlayerManager pm in playerManagers){
			if(pm!=owner){
				pm.increaseMoney(unit.getUnitMoneyValue());
				pm.increaseExperience(getRandomExperience(unit.getUnitMoneyValue()));
				if(pm.isAIPlayerManager()){
					(pm as AIPlayerManager).updateUnitsTargets(unit, owner);
				}
				if(pm.checkShouldDestroy(unit)){	
					if(pm.isAIPlayerManager()){	
						handlePlayerLost();
					}else{
						handlePlayerWon();						
					}
				}
			}
		}
	}
	protected int getRandomExperience(int val){
		// Gives half the value plus a random share of that half, truncated: a value of 30 gives 15
		// to 29, and a value of 1 gives 0.
		int minus=val/2;
		return (int)(minus+Random.value*minus);
	}
	public bool isBattleStarted(){
		return battleStarted;
	}
	

	public void placeIconInGUI(Transform sceneReferencePosition, GameObject icon, PlayerColor playerColor, 
		bool isLeftSideUnit){
		Color col=gameManager.getPlayerColor(playerColor);
		guiController.placeInGUI(sceneReferencePosition, icon, col, isLeftSideUnit);
		
	}
	public void stopCameraShock(){
		cameraHandler.stopShock();
	}
	public void updateIcons(){
		for(int i=0;i<playerManagers.Length;i++){
			playerManagers[i].updateIcons();
		}
	}
	
	public void updateToKillNumber(int num){
		guiController.updateToKillNumber(num);
	}
	
	public bool checkGUIElementDroppedOnGround(Vector3 position,
	                                 	out Vector3 hitPosition,
		bool onlyGround=true){
		// The GUI element's world position is projected through the GUI camera to screen space,
		// then cast from the scene camera into the map.
		Vector3 screenPos=guiController.guiCamera.WorldToScreenPoint(position);
		Ray ray = sceneCamera.ScreenPointToRay(screenPos); 
		hitPosition=Vector3.zero;
		RaycastHit hit; 
		// Obstacles and unit colliders are in the mask, so they can be the first hit. With
		// onlyGround set, such a hit returns false; otherwise its point is returned.
		if (Physics.Raycast (ray, out hit, 100.0f, InputHandler.obstacleColliderMask | InputHandler.groundColliderMask 
			| InputHandler.unitSelectionColliderMask )) {
			Debug.Log(hit.collider.gameObject.name);
			if(!onlyGround || hit.collider.gameObject.layer==GROUND_LAYER){
				hitPosition=hit.point;
				return true;
			}
								
		}
		return false;
	}
	protected void playSpecial(){
		playClick();
	}
	public void createMineInPosition(Vector3 position, PlayerManager owner){
		playSpecial();
		GameObject mineGo=Instantiate(gameManager.minePrefab,
		                              position,Quaternion.identity) as GameObject;		
		// Parenting under the scene object means the mine is destroyed with it on restart.
		mineGo.transform.parent=sceneObject.transform;
		Projectile mine=mineGo.GetComponent<Projectile>();
		mine.setPlayerManagerOwner(owner);
		decreaseSpecialAndPerist(TechnologyType.MINE);
		
	}
	public void createFogInPosition(Vector3 position, PlayerManager owner){
		playSpecial();
		GameObject fogGo=Instantiate(gameManager.fogPrefab,
		                             position+Vector3.up*GroundZeroLevel,Quaternion.identity) as GameObject;
		fogGo.transform.parent=sceneObject.transform;
		Fog fog=fogGo.GetComponent<Fog>();
		fog.setFogValue(owner.getTechnologyLevelFactor(TechnologyType.FOG));
		// Items placed before the battle starts are not started here.
		if(isBattleStarted()){
			fog.startItem();
		}
		decreaseSpecialAndPerist(TechnologyType.FOG);
	}
	public void createAirRaid(Vector3 position, PlayerManager owner){
		playSpecial();
		GameObject airRaidGo=Instantiate(gameManager.airRaidPrefab,
		                                 position,Quaternion.identity) as GameObject;
		
		// The target is one unit along the ray through the screen centre, which is a point just in
		// front of the camera rather than on the ground.
		Ray ray = sceneCamera.ScreenPointToRay(new Vector3(Screen.width/2f,
		                                                   Screen.height/2f,0)); 	
		Vector3 trgVector=ray.GetPoint(1);
		airRaidGo.transform.parent=sceneObject.transform;
		AirRaidHandler airRaid=airRaidGo.GetComponent<AirRaidHandler>();
		airRaid.setAirRaid(trgVector,owner.getTechnologyLevelFactor(TechnologyType.BOMBS),owner);
		if(isBattleStarted()){
			airRaid.startItem();
		}
		decreaseSpecialAndPerist(TechnologyType.BOMBS);
	}
	/// <summary>
	/// Takes one item from the human player's data, whatever owner was passed to the create
	/// methods.
	/// </summary>
	protected void decreaseSpecialAndPerist(TechnologyType type){
		PlayerManager pm=getNormalPlayerManager();
		PlayerManagerData data=pm.getPlayerManagerData();
		data.decreaseSpecialItemNumber(type,1);
	}
	
	protected void onInAppsDowloaded(){
		string[] names=gameManager.getProductsNames();
		string[] ids=gameManager.getDownloadedIds();
		Debug.Log("In onInApps");
		Debug.Log(ids.Length);
		Debug.Log(names.Length);
		// vals is sized by names and filled from ids by the same index, so ids must be at least as
		// long as names.
		int[] vals=new int[names.Length];
		float[] prices=gameManager.getProductsPrices();
		string currencySign=gameManager.getCurrencySign();
		Debug.Log(prices.Length);
		Debug.Log("VALS");
		for(int i=0;i<names.Length;i++){
			vals[i]=gameManager.getValueForProductId(ids[i]);
			Debug.Log(vals[i]);
		}
		guiController.handleInAppsDownloaded(gameManager.productsIndexes, vals, prices, currencySign, 
			gameManager.arePurchasesReady());		
	}
	public void performInAppBuy(int productIndex,OnDialogHidden buySuccess,OnDialogHidden buyFailure){
		// The callbacks are kept in fields, so each new purchase request replaces the ones stored
		// for the previous request.
		inAppBuySuccess=buySuccess;
		inAppBuyFailure=buyFailure;
		gameManager.purchaseProduct(productIndex,new PurchaseSuccessHandler(handlerSuccess),
		                            new ActionClickHandler(failure));
	}
	protected void handlerSuccess(int val){
		// The value is stored before the success callback runs, so inAppSuccess can credit it.
		requestedValue=val;
		inAppBuySuccess();
	}
	protected void failure(){
		inAppBuyFailure();
	}
	public void handleUnitSelected(MapUnitGroup gr){
		guiController.showInfo(gr);
	}
	
	public void showTutorialFromOptions(){
		playClick();
		// hideOptions also stops the pending pause and restores timeScale, so the tutorial page
		// shows while the game runs.
		hideOptions();
		guiController.showTutorialPage(0);
	}
	public void backFromTutorial(){
		playClick();
		guiController.hideTutorial();
	}
	
	public void inAppSuccess(){
		guiController.showMessage("IN APP PURCHASE SUCCESSFUL!\nYOU HAVE ADDITIONAL "+requestedValue+" DRAW WARS DOLLARS"
			,null,null);
		
		PlayerManager pm=getNormalPlayerManager();
		// The money is persisted at once, as in the rating reward, and the GUI shows the new
		// total.
		pm.increaseMoney(requestedValue);
		pm.persistMoney();
		guiController.updateMoney(pm.getMoney());			
		
	}
	public void inAppFailure(){
		guiController.showMessage("SORRY, THERE ARE SOME CONNECTION PROBLEMS "+
		                          "AT THE MOMENT, PLEASE TRY LATER...",null,null);
	}
}
