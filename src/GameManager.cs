/*
 * Central manager that loads saved per-color player data and campaign progress from PlayerPrefs in
 * Awake, keeps them in memory, and writes them back when progress changes. Other scripts reach the
 * single instance through the static getGameManager or findGameManager, and Start keeps it alive
 * across scene loads. Campaign progress is a jagged array of star counts per level, with -1
 * meaning not passed. Colon-separated rows store it in prefs, and joined with semicolons they form
 * the string exported to and imported from a remote server. It also handles music and sound
 * settings, a clip crossfade driven from Update, achievement unlocks, advert display and purchase
 * callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Callback for a remote save or load: it receives the generated key or the server text, or the
/// literal "error" when the request fails.
/// </summary>
public delegate void DataExportHandler(string data);
public delegate void PurchaseSuccessHandler(int value);
public delegate void ActionClickHandler();

public class GameManager: MonoBehaviour
{
	/// <summary>
	/// Cached instance shared by getGameManager and findGameManager; once it is set, later lookups
	/// return it without searching the scene.
	/// </summary>
	protected static GameManager gameManager;
	
	public GameObject minePrefab;
	public GameObject fogPrefab;
	public GameObject airRaidPrefab;
	public Material[] playerMaterials;
	/// <summary>
	/// Awake adds one entry for every PlayerColor value; getPlayerManagerData reads it with the
	/// indexer, so it must not be called before Awake.
	/// </summary>
	protected Dictionary<PlayerColor, PlayerManagerData> playersData;
	
	public int campaignsNumber = 3;
	protected int levelsInCampaign = 15;
	protected string CAMPAIGN_PASSED_LEVELS_KEY = "DW_CAMPAIGN_PASSED";
	protected string MUSIC_KEY = "DW_MUSIC_PLAY";
	protected string SOUND_KEY = "DW_SOUND_PLAY";


	protected int defaultMoney = 100;
	
	protected int currentCampaignIndex;
	
	/// <summary>
	/// Indexed [campaign][level]; each entry is the best star count for that level, or -1 when the
	/// level is not passed. loadPassedLevels sizes it campaignsNumber by levelsInCampaign.
	/// </summary>
	protected int[][] campaignsPassedLevels;
	
	/// <summary>
	/// Only the value 1 counts as free; it appends "_FREE" to achievement and leaderboard ids and
	/// selects the free product id table.
	/// </summary>
	public int freeVersion = 0;
	
	public string serverUrl = "http://game-server.example/drawwars/server/server_req.php";
	
	public int[] firstLevelForCampaign;
	public int[] introForCampaign;
	public int selectCampaignLevelNumber;
	
		
	protected AchievementsFacade achievementsFacade;
	protected DataExportHandler onDataExportSend;
	
	protected string achievementsFirstBattleWon = "TQ";
	protected string achievements10BaseDestroyed = "DW_10_BASE";
	protected string[] achievementFirstCampaign = {"DW_FIRST_CAMPAIGN", "DW_SECOND_CAMPAIGN", "DW_THIRD_CAMPAIGN"};
	
	protected string[] achievementsRank = {"DW_PRIVATE", "6857", "DW_SERGEANT", "DW_LIEUTENANT",       
		"DW_CAPTAIN", "DW_MAJOR", "DW_COLONEL", "DW_GENERAL", "DW_MARSHAL"};
	
	protected string achievement3StarsLevelCompleted = "DW_3_STARS_LEVEL";
	
	protected string leaderboardId = "4413";
	
	public bool hasInAppPurchases = true;
	
	public int[] productsIndexes = {0, 1, 2, 3};
	
	/// <summary>
	/// The two id tables and productsValues are parallel: index i of either id table maps to
	/// productsValues[i] in getValueForProduct.
	/// </summary>
	public string[] productIdentifiersTabPaid = {"DW100", "DW300", "DW500", "DW1000"};
	public string[] productIdentifiersTabFree = {"DW100FREE", "DW300FREE", "DW500FREE", "DW1000FREE"};
	
	public int[] productsValues = {100, 300, 500, 1000};
	public float[] moneyVals = {0.99f, 1.99f, 2.99f, 4.99f};
	
	
	public string currencySign = "$";
	
	private string[] cachedProducts;
	private string[] cachedProductsIdentifiers;
	bool purchasesInited = false;
	protected float[] cachedPrices;
	protected string cachedCurrency;
	
	private PurchaseSuccessHandler purchaseSuccessHandler;
	private ActionClickHandler purchaseFailureHandler;
	
	protected string[] titles = { "PRIVATE", "CORPORAL", "SERGEANT", "LIEUTENANT",       
		"CAPTAIN", "MAJOR", "COLONEL", "GENERAL", "MARSHAL" };
	
	protected bool shouldPlayMusic = true;
	protected bool shouldPlaySound = true;
	
	
	public GameObject purchaseListener;
	public GameObject purchaseListenerPrefab;
	
	public GameObject purchaseManager;
	public GameObject purchaseManagerPrefab;
	
	
	protected bool battlePlayed = false;
	
	public bool testingMode = false;
	
	public AudioClip wonClip;
	
	public GameObject gameCenterPrefab;
	
	public AudioClip clickClip;
	
	public AudioSource clickSource;	
	
	
	/// <summary>
	/// Fade state for switching music. fadingStart runs from 1 to 0 while fading out and back to 1
	/// while fading in, changing by fadeSpeed per second, so 0.5 takes two seconds each way.
	/// </summary>
	protected bool fadingOut = false;
	protected bool fadingIn = false;
	protected float fadingStart = 1f;
	protected float fadeSpeed = 0.5f;
	protected float initialMusicVolume;
	
	/// <summary>
	/// Clip queued by playMusic and swapped in by handleFading once the fade-out reaches zero.
	/// </summary>
	protected AudioClip clipToSet;
	
	public AudioClip healthSound;
	public GameObject healthParticle;
	
	
	private string chartboostId = "CHARTBOOST_APP_ID";
	private string chartboostSignature = "CHARTBOOST_APP_SIGNATURE";
	
	private string mopubId = "MOPUB_AD_UNIT_ID";
	private string mopubInterstitialID = "MOPUB_INTERSTITIAL_AD_UNIT_ID";
	
	public bool hasBannerAdvert = false;
	public bool hasIntersistialAdvert = false;
	
	public GameObject mopubPrefabIos;
	public GameObject chartboostPrefabIos;
	
	public GameObject mopubPrefabAndroid;
	public GameObject chartboostPrefabAndroid;
	
	/// <summary>
	/// Keeps showBanner from creating a second banner until hideBanner clears it.
	/// </summary>
	protected bool bannerShown = false;

	
	private static readonly Dictionary<string, string> revMobAppIds = new Dictionary<string, string>() {
		{ "Android", "REVMOB_ANDROID_APP_ID" },
		{ "IOS", "REVMOB_IOS_APP_ID" }
	};
	private RevMob revmob;
	protected bool shouldShowMopubInter = false;
	/// <summary>
	/// Makes sure cacheMoreApps is requested only once for the lifetime of this instance.
	/// </summary>
	protected bool cachedMoreApps = false;
	
	public bool initialRun() {
		return !battlePlayed;
	}
	
	public bool isFreeVersion() {
		return freeVersion == 1;
	}
	
	public void setBattlePlayed(bool flag) {
		battlePlayed = flag;
	}
	
	public bool shouldShowRate() {
		// DW_RATE_SHOW stays 0 until setNotShouldShowRate writes 1, so this reports true until
		// then.
		return PlayerPrefs.GetInt("DW_RATE_SHOW", 0) == 0;
	}
	
	public void increasePlayerMoney(int val) {
		// Only the GREEN player's money changes, and it is persisted right away.
		PlayerManagerData data = getPlayerManagerData(PlayerColor.GREEN);
		data.increaseMoney(val);
		data.persistMoney(PlayerColor.GREEN);
	}
	
	public void setNotShouldShowRate() {
		PlayerPrefs.SetInt("DW_RATE_SHOW", 1);
	}
	
	public string getTitleForPlayer(out int ind) {		
		int passedLevels = getPassedLevelsNumber();
		// With 15 levels, 3 campaigns and 9 titles, shift is 45 / 9 = 5 passed levels per rank;
		// integer division drops any remainder.
		int shift = (levelsInCampaign * campaignsNumber / titles.Length);
		Debug.Log("Title shift ="+shift);
		// For example, 12 passed levels give 12 / 5 = 2, "SERGEANT"; 45 passed levels give 9,
		// which the clamp below lowers to 8, the last title.
		ind = passedLevels / shift;
		if(ind >= titles.Length) {
			ind = titles.Length-1;	
		}
		return titles[ind];
	}
	
	public void postPlayerRankAchievement(int ind) {
		// ind is the rank index from getTitleForPlayer and selects the matching id in
		// achievementsRank, which has as many entries as titles.
		string achi = achievementsRank[ind];
		if(isFreeVersion()) {
			achi +="_FREE";	
		}
		achievementsFacade.unlockAchievement(achi, 100);
	}
	
	public void ensureGameCenterManager() {
	}
	
	public void playClick() {
		if(shouldPlaySound) {
			clickSource.clip = clickClip;
			clickSource.Play();
		}
	}
	
	/// <summary>
	/// Returns the passed-level count needed for the next rank. With shift 5 and 12 passed levels,
	/// index 2 becomes 3 and the result is 15; at the last rank the index stays 8, giving 40.
	/// </summary>
	public int getNextTitleLevels() {
		int shift = (levelsInCampaign * campaignsNumber / titles.Length);
		int passedLevels = getPassedLevelsNumber();
		int ind = passedLevels / shift;
		ind++;
		if(ind >= titles.Length) {
			ind = titles.Length-1;	
		}
		return ind*shift;
	}
	
	void Awake() {
		playersData = new Dictionary<PlayerColor, PlayerManagerData>();
		// Captured before any fade, so handleFading scales from the original full volume.
		initialMusicVolume = audio.volume;
		
		// Loads saved data for every PlayerColor value and registers it, so lookups for any color
		// succeed afterwards.
		foreach(PlayerColor pl in Enum.GetValues(typeof(PlayerColor))) {
			PlayerManagerData plData = loadPlayerData(pl);
			Debug.Log("Loaded for "+pl+ " "+plData.money);
			playersData.Add(pl, plData);
		}
		
		// Settings and passed levels load here; campaignsPassedLevels stays null until
		// loadPassedLevels creates it, so level queries must come after Awake.
		loadSettings();
		loadPassedLevels();
		achievementsFacade = new OpenfeintFacade();
		
		// The suffix is appended once here, so setStarsRecord posts to the free or paid
		// leaderboard id without checking again.
		if(isFreeVersion()) {
			leaderboardId += "_FREE";	
		}
		
	 	initAdverts();
		
	
	}
	
	protected void initAdverts() {
		if(hasIntersistialAdvert) {
			Debug.Log("Creating RevMob Session");
			// RevMob.Start takes the per-platform id table; a null result leaves revmob null,
			// which showAdvertIfNeeded checks before using it.
			revmob = RevMob.Start(revMobAppIds);
			if(revmob != null) {
				Debug.Log("REvmob initiated");
			}
			else
			{
				Debug.Log("PRoblems with revmob :( ");
			}
		}
		
		
		// Only the Android prefabs are used; createObjectFromPRefabWithName skips null prefabs.
		GameObject chartb = chartboostPrefabAndroid;
		  GameObject mopu = mopubPrefabAndroid;
		
		if(hasIntersistialAdvert)
		{	createObjectFromPRefabWithName(chartb, "ChartBoostManager");
		}
		
		// The MoPubManager object is created for banners and interstitials alike, while
		// ChartBoostManager is created only for interstitials.
		if(hasBannerAdvert || hasIntersistialAdvert) {
			createObjectFromPRefabWithName(mopu, "MoPubManager");
		}
		
		// ChartBoostAndroid.init runs whatever the advert flags are.
		ChartBoostAndroid.init(chartboostId, chartboostSignature);
	}
	
	protected void createObjectFromPRefabWithName(GameObject pref, string objectName) {
		if(pref != null) {
			// Renaming replaces the "(Clone)" suffix Unity adds, giving the object the fixed name
			// passed in.
			GameObject go = (GameObject)GameObject.Instantiate(pref);
			go.name = objectName;	
		}
	}
	public void showBanner() {
		if(hasBannerAdvert && !bannerShown) {
			MoPubAndroid.createBanner(mopubId, MoPubAdPlacement.BOTTOM);
			bannerShown = true;
		}
	}
	
	public void hideBanner() {
		
		if(hasBannerAdvert ) {
			MoPubAndroid.destroyBanner();
			bannerShown = false;
		}
	}
	
	public void showAdvertIfNeeded() {
		if(hasIntersistialAdvert) {
			// One random draw in [0, 1] chooses the network, so the thresholds below split a
			// single roll.
			float rand = UnityEngine.Random.value;
			
			bool chartHasDef = ChartBoostAndroid.hasCachedInterstitial("Default");
			bool chartHasNull = ChartBoostAndroid.hasCachedInterstitial(null);
			Debug.Log("CHARTBOOST: "+chartHasDef+" "+chartHasNull);
		 
			// First, an interstitial cached under a null location is shown when rand is below 0.8.
			// Failing that, RevMob shows when available and either rand is below 0.9 or no
			// "Default" interstitial is cached. Next comes a cached "Default" interstitial, and
			// last, more-apps when rand exceeds 0.6. For example, rand 0.85 with both cached and
			// RevMob ready goes to RevMob fullscreen.
			if(chartHasNull && rand < 0.8f) {
				Debug.Log("Showing chartboost intersistial null");
				ChartBoostAndroid.showInterstitial(null);
				
				
			} else if(revmob != null && ( rand < 0.9f || !chartHasDef)) {	
					Debug.Log("Showing revmob intersistial");
					// RevMob is reached with rand above 0.97 only when no "Default" interstitial
					// is cached, and then it shows a popup instead of fullscreen.
					if(rand > 0.97f) {
						revmob.ShowPopup();
						
					} else {
						revmob.ShowFullscreen();
					}
					
				
			
			}	else if(chartHasDef) {
				Debug.Log("Showing chartboost intersistial def");
				ChartBoostAndroid.showInterstitial("Default");
			}
			else if(rand > 0.6f) {
					ChartBoostAndroid.showMoreApps();
			}
		}
		
	}
	
	public void cacheIntersitialIfNeeded() {
		
		if(hasIntersistialAdvert) {
			// Caches the null-location interstitial that showAdvertIfNeeded checks first, only
			// when one is not already cached.
			if(!ChartBoostAndroid.hasCachedInterstitial(null)) {
				ChartBoostAndroid.cacheInterstitial(null);
			}
			if(!cachedMoreApps) {
				ChartBoostAndroid.cacheMoreApps();
				cachedMoreApps = true;
			}
		}
	}
	
	protected void loadSettings() {
		// Missing keys default to 1, so music and sound start enabled on a fresh install.
		shouldPlayMusic = PlayerPrefs.GetInt(MUSIC_KEY, 1) == 1;
		shouldPlaySound = PlayerPrefs.GetInt(SOUND_KEY, 1) == 1;
	}
		
	public bool isMusicPlaying() {
		return shouldPlayMusic;
	}
	
	public bool isSoundPlaying() {
		return shouldPlaySound;
	}
	
	protected void clearSavedPlayerData(PlayerColor cl) {
		// Replaces the color's data with defaultMoney (100), zero for the second argument and
		// fresh TechnologyLevels, persisting it before swapping it into playersData.
		PlayerManagerData data = new PlayerManagerData(defaultMoney, 0, new TechnologyLevels(), cl);
		data.persist(cl);
		playersData[cl] = data;
	}

	
	public void clearAllStoredData() {
		clearSavedPlayerData(PlayerColor.GREEN);
		clearSavedPlayerData(PlayerColor.RED);
		clearSavedLevels();
	}
	
	protected void clearSavedLevels() {
		// Marks every level not passed, then writes all campaigns back to PlayerPrefs so the reset
		// survives restarts.
		for(int i=0; i<campaignsPassedLevels.GetLength(0); i++) {
			for(int j=0; j<campaignsPassedLevels[i].Length; j++) {
				campaignsPassedLevels[i][j] = -1;	
			}
		}
		storePassedValues();
	}
	
	public int getPassedLevelsNumber() {
		// Total of passed levels across all campaigns; getTitleForPlayer and getNextTitleLevels
		// rank the player by it.
		int count = 0;
		for(int i=0; i<campaignsPassedLevels.GetLength(0); i++) {
			count+=getPassedLevelsInCampaign(i);
		}
		return count;
	}
	
	public int getPassedLevelsInCampaign(int cid) {
		int count = 0;
		for(int i=0; i<campaignsPassedLevels[cid].Length; i++) {
			// Levels with any recorded stars count, including 0 stars, since only -1 means not
			// passed.
			if(campaignsPassedLevels[cid][i]!=-1) {
				count++;	
			}
		}
		return count;
	}
	
	public void loginToGameCenter() {
		achievementsFacade.signInThePlayer();
	}
	
	public void setStarsRecord(int val) {
		achievementsFacade.setResultPlayer(leaderboardId, val);
	}
	
	public void setFirstBattleCompleted() {
		unlockAchievement(achievementsFirstBattleWon, 100);
	}
	
	public void setCampaignCompleted(int index) {
		unlockAchievement(achievementFirstCampaign[index], 100);
	}
	
	public void set3StarsAchievement() {	
		unlockAchievement(achievement3StarsLevelCompleted, 100);
	}
	
	public void set10BaseDestroyed() {	
		unlockAchievement(achievements10BaseDestroyed, 100);
	}
	

	
	public void showAchievements() {
		achievementsFacade.viewAchievements();
	}
	
	
	/* Unlocks an achievement. */
	public void unlockAchievement(string id, float val) {
		// Free builds report ids with "_FREE" appended, e.g. "DW_3_STARS_LEVEL_FREE".
		if(isFreeVersion()) {
			id +="_FREE";	
		}
		achievementsFacade.unlockAchievement(id, val);
	}
	
	public void switchMusic(bool flag) {
		shouldPlayMusic = flag;
		PlayerPrefs.SetInt(MUSIC_KEY, flag ? 1 : 0);
		// The preference is saved first, then the music source is stopped or restarted right away
		// to match.
		if(!flag) {
			audio.Stop();	
		}	else {
			audio.Play();
		}
	}
	
	public void switchSound(bool flag) {
		shouldPlaySound = flag;
		PlayerPrefs.SetInt(SOUND_KEY, flag ? 1 : 0);
	}
	
	public void playMusic(AudioClip clip) {
		// The first clip is assigned and started directly, with no fade.
		if(audio.clip == null) {
			audio.clip = clip;
			audio.loop = true;
			
			if(shouldPlayMusic) {
				audio.Play();
			}
		} else {
			// A different clip starts a fade-out from full volume, and handleFading later swaps in
			// clipToSet. Passing the current clip does nothing.
			if(clip != audio.clip) {
				clipToSet = clip;
				fadingStart = 1;
				fadingOut = true;
			}
		}
	
	}
	
	void Update() {
		handleFading();
	}
	
	protected void handleFading() {
		if(fadingOut) {
			fadingStart-=Time.deltaTime * fadeSpeed;
			// On reaching 0 the queued clip becomes the looping clip and the fade-in begins; it
			// plays only if music is enabled, though the fade still runs.
			if(fadingStart <= 0) {
				fadingStart = 0;
				fadingOut = false;
				if(clipToSet != null) {
					fadingIn = true;
					audio.loop = true;
					audio.clip = clipToSet;
					if(shouldPlayMusic) {
						audio.Play();
					}
				}
			}
			// Volume follows fadingStart as a fraction of the volume captured in Awake, e.g. 0.4 *
			// 0.8 = 0.32.
			audio.volume = fadingStart*initialMusicVolume;
		}
		
		if(fadingIn) {
			// Fading in mirrors fading out and stops at the full initial volume.
			fadingStart+=Time.deltaTime * fadeSpeed;
			if(fadingStart >= 1) {
				fadingStart = 1;
				fadingIn = false;
			}
			audio.volume = fadingStart*initialMusicVolume;
		}
	}
	
	public bool isGameCenterActive() {
		return achievementsFacade.isAuthenticated();
	}
	
	/* The number of levels available in one campaign. */
	public int getLevelsForCampaign(int campaign) {
		// Every campaign has the same level count, so the argument does not affect the result.
		return levelsInCampaign;
	}
	
	/* Checking if selected campaign is finished by the player. Active campaign to to play 
    are the subsequent to the last finished. */	
	public bool isCampaignFinished(int index) {
		if(testingMode) return true;
		// A campaign counts as finished when its last level has stars recorded; earlier levels are
		// not checked. In testingMode every campaign reports finished.
		if(campaignsPassedLevels[index][campaignsPassedLevels[index].Length-1] != -1) {
			return true;
		} else {
			return false;	
		}
	}
	
	/* Is this campaign possible to play with. First campaign has to be accomplished initially. */
	public bool isCampaignActive(int index) {
		if(index == 0 || testingMode) return true;
		// Campaign n unlocks when the last level of campaign n-1 is passed. The length check runs
		// first, so an index past the end returns false instead of indexing out of range.
		if((campaignsPassedLevels.GetLength(0) > index) && campaignsPassedLevels[index-1][campaignsPassedLevels[index-1].Length-1] !=-1) {
			return true;
		} else {
			return false;	
		}
	}
	
	/* For each campaign create an array of levels mapped into stars scored 
	by the player, -1 for a level not passed.
	Every campaign is stored under key CAMPAIGN_PASSED_LEVELS_KEY + campaign index in the player's prefs.
	*/
	
	
	private void loadPassedLevels() {
		// Rebuilds the array from scratch, so in-memory progress is replaced by what PlayerPrefs
		// holds.
		campaignsPassedLevels = new int[campaignsNumber][];
		for(int i=0; i<campaignsPassedLevels.GetLength(0); i++) {
			campaignsPassedLevels[i] = new int[levelsInCampaign];
			string data = PlayerPrefs.GetString(CAMPAIGN_PASSED_LEVELS_KEY+i,string.Empty);
			// Entries are colon-separated star counts: "3:2:0" fills levels 0 to 2 with 3, 2 and
			// 0, and the rest with -1. A missing key yields one empty entry, so every level
			// becomes -1.
			string[] dataArr = data.Split(":".ToCharArray());
			for(int j=0; j<campaignsPassedLevels[i].Length; j++) {
				if(j < dataArr.Length && dataArr[j].Length >0) {
					// A non-numeric entry makes Int32.Parse throw, and the exception propagates
					// out of Awake.
					campaignsPassedLevels[i][j]=System.Int32.Parse(dataArr[j]);
				}else {
					campaignsPassedLevels[i][j] = -1;	
				}
			}
			
		}
	}
	
	public int getPlayerStars() {
		// Sum of recorded stars across all campaigns, skipping -1 entries.
		int val = 0;
		for(int i=0; i<campaignsPassedLevels.GetLength(0); i++) {
			for(int j=0; j<campaignsPassedLevels[i].Length; j++) {
				if(campaignsPassedLevels[i][j]!=-1) {
					val+=campaignsPassedLevels[i][j];	
				}
			}
		}
		return val;
	}
	
	public int getCurrentCampaignId() {
		return currentCampaignIndex;	
	}	
	
	public void setCurrentCampaignId(int id) {
		currentCampaignIndex = id;
	}
	
	public bool isLevelActive(int lev, int currentCampaignId) {
		// Level 0 is always open; any other level opens once the level before it has stars
		// recorded.
		if(lev == 0 || testingMode) return true; //We're interested in a previous level
		// Levels at or past the campaign length are reported inactive instead of throwing.
		if(lev >= campaignsPassedLevels[currentCampaignId].Length) {
			return false;	
		}
		if(campaignsPassedLevels[currentCampaignId][lev-1] == -1) {
			return false;	
		}
		else {
			return true;
		}
	}
	

	
	//DATA EXPORT IMPORT CODE

	public void performDataExport(DataExportHandler handler) {
		// Export and import both store their callback in this one field, so a later call replaces
		// the handler for any request still pending.
		onDataExportSend = handler;
		DateTime now = System.DateTime.Now;
		string addString = String.Empty;
		byte[] randomBytes = new byte[4];
		// Four random bytes map to letters via 65 + b % 25, giving "A" to "Y".
		System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(randomBytes);
		for(int i = 0; i < 4; i++) {
			char c = (char)(65+randomBytes[i]%25);
			addString+=c;
			
		}
		
		// The key is four date letters from intToChar followed by the four random letters, eight
		// uppercase characters in all; e.g. month 3 gives "D" and day 28 gives "E" (28 % 24 = 4).
		string key = String.Empty+intToChar(now.Month)+String.Empty+intToChar(now.Day)+String.Empty+intToChar(now.Hour)+String.Empty+intToChar(now.Minute)
			+addString;
		string text = getDataString();
		
		WWWForm form = new WWWForm();
		
		form.AddField("action", "set_dw");
		form.AddField("data", text);
		form.AddField("codedkey", key);
		
		// The POST runs in a coroutine; on success the handler receives the generated key, the
		// same value performDataImport takes as its key argument.
		WWW www = new WWW(serverUrl,form);
		StartCoroutine(WaitForRequest(www, key));
	}
	
	public void performDataImport(string key, DataExportHandler handler) {
		onDataExportSend = handler;
		
		WWWForm form = new WWWForm();
		
		form.AddField("action", "get_dw");
		Debug.Log("USing KEY");
		form.AddField("codedkey", key);
		
		WWW www = new WWW(serverUrl,form);
		// On success the handler receives the raw response text, and on failure "error".
		StartCoroutine(WaitForImportRequest(www));
	}
	
	protected char intToChar(int i) {
		// Maps any non-negative int to "A" through "X"; values of 24 and above wrap around, so
		// minutes 5 and 29 both give "F".
		i%=24;
		return (char)(65+i) ;
	}
	
	protected string getDataString() {
		// The layout is the campaign count, then each campaign's colon-joined stars, all separated
		// by semicolons, then the GREEN and RED persist strings; with 2 campaigns of 3 levels it
		// begins "2;3:1:-1;-1:-1:-1;".
		string result = String.Empty+campaignsPassedLevels.GetLength(0)+";";
		for(int i=0; i<campaignsPassedLevels.GetLength(0); i++) {
			string levs = String.Empty;
			for(int j=0; j<campaignsPassedLevels[i].Length; j++) {
				levs+=campaignsPassedLevels[i][j];
				if(j!=campaignsPassedLevels[i].Length-1) {
					levs += ":";
				}
			}
			result+=levs;
			if(i!=campaignsPassedLevels.GetLength(0)-1) {
				result+=";";
			}
		}
		
		PlayerManagerData pdata = getPlayerManagerData(PlayerColor.GREEN);
		PlayerManagerData rdata = getPlayerManagerData(PlayerColor.RED);
		
		result +=";" + pdata.getPersistString()+";"+rdata.getPersistString();
		Debug.Log("Result string: "+result);
		return result;
	}
	
	public bool loadStateFromString(string str) {
		// Parses the getDataString layout: segment 0 is the campaign count, the next campNum
		// segments are colon-separated stars, and every later segment is player data.
		string[] arr = str.Split(new char[] {';'});
		try {
			int campNum = Int32.Parse(arr[0]);
			// Campaigns beyond the local count are ignored; a level list longer than
			// levelsInCampaign throws, and the method returns false.
			for(int i=0; i<campaignsPassedLevels.GetLength(0)&&i<campNum; i++) {
				string[] st = arr[i+1].Split(new char[] {':'});
				for(int j=0; j<st.Length; j++) {
					campaignsPassedLevels[i][j] = Int32.Parse(st[j]);
				}
			}
			// Levels are stored before the player segments are parsed, so a failure in a player
			// segment returns false with the new levels already saved.
			storePassedValues();
			
			for(int i=campNum+1; i<arr.Length; i++) {
				// Each player segment splits on '|' with the PlayerColor name first; the whole
				// array goes to importDataFromStringArray and is then persisted.
				string[] st = arr[i].Split(new char[] {'|'});
				Debug.Log("Parsing enum: "+st[0]);
				PlayerColor colPl = (PlayerColor)Enum.Parse(typeof(PlayerColor), st[0]);
				PlayerManagerData playerData = getPlayerManagerData(colPl);
				playerData.importDataFromStringArray(st);
				playerData.persist(colPl);
			}
			
			Debug.Log("Loading data finished");
		} catch (Exception) {
			return false;	
		}
		return true;
		
	}

	
	IEnumerator WaitForImportRequest(WWW www) {
		// Yielding the WWW suspends the coroutine until the request finishes; error is null on
		// success.
		yield return www;
		if(www.error == null) {
			Debug.Log("WWW Ok!: " + www.text);
			onDataExportSend(www.text);
		} else {
			Debug.Log("WWW Error: "+ www.error);
			onDataExportSend("error");
		}
    }
	
	IEnumerator WaitForRequest(WWW www, string key) {
		yield return www;
		if(www.error == null) {
			Debug.Log("WWW Ok!: " + www.text);
			onDataExportSend(key);
		} else {
			Debug.Log("WWW Error: "+ www.error);
			onDataExportSend("error");
		}
    }
	
	
	//DATA EXPORT IMPORT CODE END
	
	
	/* The number of stars achieved during the level of the particular campaign. */
	public int getStarsForLevel(int lev, int currentCampaignId) {
		// Returns -1 for a level not passed; the indexes are not range-checked here.
		return campaignsPassedLevels[currentCampaignId][lev];
	}
	
	/* Get number of stars achieved in a campaign. */
	public int getAchievedStarsForCampaign(int cid) {
		int val = 0;
		for(int i=0; i<campaignsPassedLevels[cid].Length; i++) {
			// Same -1 skip as getPlayerStars, limited to one campaign.
			if(campaignsPassedLevels[cid][i]!=-1) {
				val+=campaignsPassedLevels[cid][i];	
			}
		}		
		return val;
	}
	
	/* Store the level as passed by the player with particular number of stars achieved. */
	public bool setLevelPassed(int lev, int currentCampaignId, int starsValue) {
		if(lev < campaignsPassedLevels[currentCampaignId].Length) {
			// Only a better score is stored. With 2 stars saved, 1 is ignored and returns false,
			// while 3 replaces it and saves all campaigns; an unplayed level (-1) accepts any
			// value of 0 or more.
			if(campaignsPassedLevels[currentCampaignId][lev] < starsValue)
			{
				campaignsPassedLevels[currentCampaignId][lev] = starsValue;
				storePassedValues();
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Writes each campaign under its own key, CAMPAIGN_PASSED_LEVELS_KEY plus the index, in the
	/// colon format that loadPassedLevels reads back.
	/// </summary>
	private void storePassedValues() {
		for(int i=0; i<campaignsPassedLevels.GetLength(0); i++) {
			string data = string.Empty;
			for(int j=0; j<campaignsPassedLevels[i].Length; j++) {
				data+=campaignsPassedLevels[i][j];
				if(j != campaignsPassedLevels[i].Length-1) {
					data +=":";	
				}
			}
			PlayerPrefs.SetString(CAMPAIGN_PASSED_LEVELS_KEY+i,data);
			
		}
	}
	
	protected PlayerManagerData loadPlayerData(PlayerColor cl) {
		// Starts from zero for both numeric arguments and fresh TechnologyLevels before
		// loadFromPrefs runs for the color.
		PlayerManagerData data = new PlayerManagerData(0, 0, new TechnologyLevels(), cl);
		data.loadFromPrefs(cl);
		
		return data;
	}
	
	// Use this for initialization
	void Start ()
	{
		// Keeping the object across scene loads keeps the static gameManager reference valid.
		DontDestroyOnLoad(gameObject);
	}
	
	public Material getPlayerMaterial(PlayerColor pl) {
		// Materials are indexed by the enum's integer value, so playerMaterials needs an entry for
		// every PlayerColor value up to the largest.
		return playerMaterials[(int)pl];
	}
	
	public void playSound(AudioClip clp, AudioSource src) {
		if(shouldPlaySound) {
			src.clip = clp;
			src.Play();	
		}
	}
	
	
	public static GameManager getGameManager(GameObject gameManagerPrefab) {
		// Lookup order is the cached instance, then a scene object named "GameManager", then a new
		// instance of the prefab renamed so the next Find locates it.
		if(gameManager != null) {
			return gameManager;	
		}
		GameObject go = GameObject.Find("GameManager");
		if(go == null) {
			go = (GameObject)GameObject.Instantiate(gameManagerPrefab);
			go.name = "GameManager";	
		}
		gameManager = go.GetComponent<GameManager>();
		return gameManager;
	}
	
	public static GameManager findGameManager() {
		// Unlike getGameManager, this never creates an instance and returns null when no
		// "GameManager" object exists.
		if(gameManager == null) {
			GameObject go = GameObject.Find("GameManager");
			if(go != null) {
				gameManager = go.GetComponent<GameManager>();
			}
	
		}
		return gameManager;
	}
	
	public PlayerManagerData getPlayerManagerData(PlayerColor plCl) {
		// The indexer throws KeyNotFoundException for a color not added in Awake.
		return playersData[plCl];
	}
	
	public Color getPlayerColor(PlayerColor cl) {
		Material m = getPlayerMaterial(cl);
		return m.color;
	}
	
	public string getPurchasesStatusMessage() {
		return "||";
	}
	
	
	
	protected void initPurchaseListener() {
		if(purchaseListener == null) {
			purchaseListener = GameObject.Find("StoreKitEventListener");
			if(purchaseListener == null) {
				purchaseListener = (GameObject)GameObject.Instantiate(purchaseListenerPrefab);
				purchaseListener.name = "StoreKitEventListener";
			}
		}
		
		if(purchaseManager == null) {
			purchaseManager = GameObject.Find("StoreKitManager");
			if(purchaseManager == null) {
				purchaseManager = (GameObject)GameObject.Instantiate(purchaseManagerPrefab);
				purchaseManager.name = "StoreKitManager";
			}
		}
	}
	
   public void initInAppPurchases() {
	}
   
   public bool arePurchasesReady() {
   	return false;
   }
	
	public string[] getProductsNames() {
		// Always four "NO PURCHASES" labels, one per product slot.
		string[] moneyVals = {"NO PURCHASES", "NO PURCHASES", "NO PURCHASES", "NO PURCHASES"};
		return moneyVals;
	}
	
	
	public float[] getProductsPrices() {	
		// A new float[4] holds zeros, so every price reads 0.
		float[] moneyVals = new float[4];
			return moneyVals;
	}
	
	public string[] getDownloadedIds() {
		return cachedProductsIdentifiers;
	}
	
	/* Get the value to increase player's money by the product id */
	public int getValueForProductId(string prodId) {
		return (int)getValueForProduct(prodId);
	}
	
	public string getCurrencySign() {
		return cachedCurrency;
	}
	
	/* Get the value to increase player's money by the product id */
	public float getValueForProduct(string prod) {
		// Unknown ids fall back to 1000; otherwise the matching index picks from productsValues.
		// For example, "DW300" in the paid build gives 300, while "DW300FREE" there gives 1000.
		float val = 1000;	
		string[] prodIds = freeVersion == 1 ? productIdentifiersTabFree : productIdentifiersTabPaid;
		for(int i=0; i<prodIds.Length; i++) {
			if(prod.Equals(prodIds[i])) {
				val = productsValues[i];
				return val;
			}
		}
		return val;
	}
	
	/* After making a purchase, we should increase player's money */
	public void onPurchaseSuccessful(ArrayList objs) {
		Debug.Log("Game manager purchase success");
		string inappid = (string)objs[0];
		// objs holds the product id at index 0 and an int count at index 1; a non-int second
		// element makes the unboxing cast throw.
		int val = (int)(objs[1]);

		
		float moneyVal = getValueForProduct(inappid);
		// The amount credited is the unit value times the count, e.g. DW500 bought twice gives
		// 1000; the handler receives it truncated to int.
		float val2 = moneyVal * val;

		if(purchaseSuccessHandler != null) {
			purchaseSuccessHandler((int)val2);	
		}
	}
	
	public void onPurchaseFailed(ArrayList objs) {
		if(purchaseFailureHandler != null) {	
			purchaseFailureHandler();
		}
	}
	
	public void purchaseProduct(int index, PurchaseSuccessHandler handlerSuccess, ActionClickHandler failure) {
		purchaseSuccessHandler = handlerSuccess;
		purchaseFailureHandler = failure;
		
		// Both callbacks are stored for onPurchaseSuccessful and onPurchaseFailed, but failure is
		// called right away, so every call here reports failure; a null failure throws.
		failure();
	}
	
	public void showOffers(GUIController gui) {
		// Looks for a TapjoyManager on this same object and does nothing when there is none.
		TapjoyManager man = GetComponent<TapjoyManager>();
		if(man != null) {
			man.showOffers(gui);
		}
		
	}
	
	public void getTapPoints() {
		TapjoyManager man = GetComponent<TapjoyManager>();
		if(man != null) {
			man.getTapPoints();
		}
		
	}

	
	
}
