/*
 * Drives the menu scene. It switches between the main menu, campaign list, mission list and
 * options panels, keeping one tracked panel on screen and a currentState that decides what the
 * back action does. Awake wires the campaign scroll list and its page dots, and Start picks the
 * first screen. Update recolours the menu background on a timer and maps Escape to returnFrom.
 * Export, import, restart, audio switches and level loading go through GameManager, with results
 * shown in the shared dialogs.
 */
using UnityEngine;
using System.Collections;
using System;

public class SelectLevelController : MonoBehaviour
{
	public GameObject gameManagerPrefab;
	protected GameManager gameManager;

	public UIPanel selectLevelPanel;
	protected UIPanel currentPanel;
	public UIPanel loadingPanel;

	protected float levelLoadTimeout = 0.5f;

	public UIPanel campaignPanel;
	public UIScrollList scrollList;
	public UIRadioBtn[] dotsButtons;

	public Color[] campaignsBackgroundColors;
	public Color[] mainMenuBackgroundColors;
	protected Color normalColor = Color.white;
	protected Color transparentColor = new Color(1, 1, 1, 0);

	/// <summary>
	/// Time.time of the last random background colour; starting from 0, the first change comes once
	/// the timeout has passed since startup.
	/// </summary>
	protected float lastChangeTime = 0;
	public float mainMenuBackgroundChangeTimeout = 3;
	public float achievementBackgroundTimeout = 1;

	public UIPanel backgroundPanel;
	public AudioClip levelMusic;
	public UIPanel backgroundMenuPanel;
	public UIPanel mainMenuPanel;

	public UIPanel returnPanel;

	public UIPanel optionsPanel;
	public UIPanel codePanel;
	public UITextField textField;

	public QuestionDialogScript questionDialog;
	public QuestionDialogScript messageDialog;

	public CampaignElementScript[] campaignsElements;

	public GameObject[] campaignTitles;
	public GameObject titleObject;

	public UIRadioBtn[] musicBtns;
	public UIRadioBtn[] soundBtns;
	public GameObject[] achievementsGUIObjects;

	public SpriteText rankLabel;

	public enum CurrentShowState
	{
		MAIN_MENU,
		CAMPAIGNS,
		MISSIONS,
		OPTIONS,
		ACHIEVEMENT_PANEL
	};

	protected string rateLink = "market://details?id=com.example.drawwars";
	protected string fullVersionLink = "market://details?id=com.example.drawwars";

	/// <summary>
	/// Seconds between background colour changes; showAchievementPanel shortens it and the other
	/// menu paths restore mainMenuBackgroundChangeTimeout.
	/// </summary>
	protected float currentBAckgroundTimeout = 0;

	protected bool interShown = false;

	public GameObject fullVersionBadge;
	public GameObject logo;

	void Awake()
	{
		// Every later method in this class relies on the GameManager reference taken here from the
		// prefab.
		this.gameManager = GameManager.getGameManager(this.gameManagerPrefab);
		scrollList.AddItemSnappedDelegate(new UIScrollList.ItemSnappedDelegate(SnapDone));

		// Only the first dot starts selected (True); the rest start False.
		for (int i = 0; i < dotsButtons.Length; i++)
		{
			dotsButtons[i].AddValueChangedDelegate(dotPressed);
			if (i == 0)
			{
				dotsButtons[i].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			}
			else
			{
				dotsButtons[i].SetState((int)UIRadioBtn.CONTROL_STATE.False);
			}
		}

		currentBAckgroundTimeout = mainMenuBackgroundChangeTimeout;

		gameManager.playMusic(levelMusic);

		// The free build appends a suffix to the rating link and shows the full-version badge in
		// place of the logo.
		if (gameManager.isFreeVersion())
		{
			this.rateLink += "free";
		}

		if (gameManager.isFreeVersion())
		{
			fullVersionBadge.SetActive(true);
			logo.SetActive(false);
		}
		else
		{
			fullVersionBadge.SetActive(false);
			logo.SetActive(true);
		}
	}

	/// <summary>
	/// Selects only the pressed dot and scrolls the list over half a second to the item with the
	/// same index, so dot 2 scrolls to item 2.
	/// </summary>
	protected void dotPressed(IUIObject ob)
	{
		Debug.Log("Dot pressed!");
		for (int i = 0; i < dotsButtons.Length; i++)
		{
			if (ob == dotsButtons[i])
			{
				dotsButtons[i].SetState((int)UIRadioBtn.CONTROL_STATE.True);
				scrollList.ScrollToItem(i, 0.5f);
			}
			else
			{
				dotsButtons[i].SetState((int)UIRadioBtn.CONTROL_STATE.False);
			}
		}
	}

	/// <summary>
	/// Runs every frame but acts only on the main menu, options and achievement screens; with a
	/// timeout of 3 and the last change at 10, a new colour fades in once Time.time passes 13.
	/// </summary>
	protected void changeBackground()
	{
		if (currentState == CurrentShowState.OPTIONS || currentState == CurrentShowState.MAIN_MENU || currentState == CurrentShowState.ACHIEVEMENT_PANEL)
		{
			float dif = Time.time - this.lastChangeTime;
			if (dif > currentBAckgroundTimeout)
			{
				this.lastChangeTime = Time.time;
				// Random.value can return 1.0, which would give an index equal to Length, so the
				// index is capped at the last colour; the cast truncates toward zero otherwise.
				int colorIndex = Mathf.Min((int)(UnityEngine.Random.value * this.mainMenuBackgroundColors.Length), this.mainMenuBackgroundColors.Length - 1);
				Color color = this.mainMenuBackgroundColors[colorIndex];
				// The colour is written into the first transition's parameters before BringIn so
				// that transition shows it.
				this.backgroundMenuPanel.Transitions.list[0].animParams[0].color = color;
				backgroundMenuPanel.BringIn();
			}
		}
	}

	private CurrentShowState currentState;

	public void disableAchievements()
	{
		for (int i = 0; i < achievementsGUIObjects.Length; i++)
		{
			achievementsGUIObjects[i].active = false;
		}
	}

	public void showQuestion(string quest, OnDialogHidden onConfirm, OnDialogHidden onCancel)
	{
		this.questionDialog.showDialog(quest, onConfirm, onCancel);
	}

	public void showMessage(string quest, OnDialogHidden onConfirm)
	{
		this.messageDialog.showDialog(quest, onConfirm, null);
	}

	protected void refreshUIState()
	{
		foreach (CampaignElementScript script in this.campaignsElements)
		{
			script.refreshState();
		}
	}

	public void clearData()
	{
		gameManager.clearAllStoredData();
		refreshUIState();
	}

	/// <summary>
	/// Maps the snapped campaign to its dot: a non-normal campaign sits one dot after its id, so
	/// campaign id 2 lights dot 3 when non-normal and dot 2 when normal.
	/// </summary>
	public void SnapDone(IUIListObject item)
	{
		GameObject gob = item.gameObject;
		CampaignElementScript campaignEl = gob.GetComponent<CampaignElementScript>();
		int dotIndex = campaignEl.campaignId;
		if (!campaignEl.isNormalCampaign)
		{
			dotIndex ++;
		}
		for (int i = 0; i < dotsButtons.Length; i++)
		{
			if (dotIndex == i)
			{
				dotsButtons[i].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			}
			else
			{
				dotsButtons[i].SetState((int)UIRadioBtn.CONTROL_STATE.False);
			}
		}
	}

	/// <summary>
	/// A first run opens the main menu. Otherwise the rating question appears once, when the rate
	/// flag is set and level 7 of campaign 1 is active, and both answers lead to the campaign list.
	/// In every other case the list opens directly.
	/// </summary>
	void Start()
	{
		if (gameManager.initialRun())
		{
			this.showPanel(this.mainMenuPanel);
			currentState = CurrentShowState.MAIN_MENU;
		}
		else
		{
			if (gameManager.shouldShowRate() && gameManager.isLevelActive(7, 1))
			{
				gameManager.setNotShouldShowRate();
				this.recommendRating();
			}
			else
			{
				this.showCampaigns();
				this.returnPanel.BringIn();
			}

		}
		// Text typed in the code field is replaced by its upper-case form.
		this.textField.SetValidationDelegate(this.MyValidator);

		int p = 0;
		// Shows the rank title with passed and needed level counts, e.g. "RANK: <title> [12/20]"
		// for 12 passed levels and 20 needed for the next title.
		this.rankLabel.Text = "RANK: "+gameManager.getTitleForPlayer(out p) + " ["+gameManager.getPassedLevelsNumber()+"/"+gameManager.getNextTitleLevels()+"]";

		gameManager.ensureGameCenterManager();
		this.gameManager.loginToGameCenter();

		gameManager.showBanner();
		gameManager.cacheIntersitialIfNeeded();
	}

	private string MyValidator(UITextField field, string text, ref int val)
	{
		text = text.ToUpper();
		return text;
	}

	/// <summary>
	/// With the default values the background changes every 1 second here instead of every 3.
	/// </summary>
	public void showAchievementPanel(UIPanel achievementPanel)
	{
		showPanel(achievementPanel);
		this.backgroundMenuPanel.BringIn();
		this.backgroundPanel.Dismiss();
		currentState = CurrentShowState.ACHIEVEMENT_PANEL;
		currentBAckgroundTimeout = achievementBackgroundTimeout;
	}

	private void showMainMenu()
	{
		showPanel(mainMenuPanel);
		this.backgroundMenuPanel.BringIn();
		this.backgroundPanel.Dismiss();
		currentState = CurrentShowState.MAIN_MENU;
		this.currentBAckgroundTimeout = mainMenuBackgroundChangeTimeout;

		returnPanel.Dismiss();
	}

	/// <summary>
	/// Switches to the main menu first, then starts the export; onExportDone receives the key, and
	/// the text "error" means failure.
	/// </summary>
	public void exportData()
	{
		showPanel(mainMenuPanel);
		currentState = CurrentShowState.MAIN_MENU;
		this.currentBAckgroundTimeout = mainMenuBackgroundChangeTimeout;
		gameManager.performDataExport(onExportDone);
	}

	protected void onExportDone(string key)
	{
		if (key != "error")
		{
			Debug.Log("Key to show: "+key);
			this.showMessage("EXPORT SUCCESSFULL!\nUSE THIS CODE TO IMPORT STATE IN OTHER VERSION OF THE GAME:\n"+key, onHideCode);
		}
		else
		{
			this.showMessage("THERE ARE PROBLEMS EXPORTING THE GAME STATE. MAKE SURE YOUR INTERNET CONNECTION IS WORKING FINE AND TRY AGAIN", onHideCode);
		}
	}

	public void importData()
	{
		showImportPanel();
	}

	/// <summary>
	/// Brings in the code panel without showPanel, so currentPanel still names the panel tracked
	/// before.
	/// </summary>
	protected void showImportPanel()
	{
		optionsPanel.Dismiss();
		codePanel.BringIn();
	}

	protected void onHideCode()
	{
	}

	public void performImport()
	{
		string key = textField.Text;
		Debug.Log("KEY *"+key+"*");

		// Cleared so showPanel does not call Dismiss on the panel tracked before the code panel
		// appeared.
		this.currentPanel = null;
		showPanel(mainMenuPanel);
		currentState = CurrentShowState.MAIN_MENU;
		this.currentBAckgroundTimeout = mainMenuBackgroundChangeTimeout;
		gameManager.performDataImport(key, onImportDone);
	}

	/// <summary>
	/// Failure is the text "error" or an empty response; otherwise the response is loaded as game
	/// state and, if that succeeds, the campaign elements are refreshed before the success message.
	/// </summary>
	protected void onImportDone(string resp)
	{
		if (resp != "error" && resp != string.Empty)
		{
			Debug.Log("Has proper response: "+resp);
			bool success = gameManager.loadStateFromString(resp);
			if (success)
			{
				refreshUIState();
				this.showMessage("IMPORT SUCCESSFULL!\n\nGAME STATE HAS BEEN LOADED", onHideCode);
			}
			else
			{
				this.showMessage("GAME STATE NOT LOADED! MAKE SURE YOUR INTERNET CONNECTION IS WORKING FINE AND THE CODE IS CORRECT", onHideCode);
			}
		}
		else
		{
			this.showMessage("GAME STATE NOT LOADED! MAKE SURE YOUR INTERNET CONNECTION IS WORKING FINE AND THE CODE IS CORRECT", onHideCode);
		}
	}

	/// <summary>
	/// The background fades from its last target colour to white, and the list scrolls to the
	/// current campaign, or to the next element when that one is an active non-normal campaign.
	/// </summary>
	private void showCampaigns()
	{
		currentState = CurrentShowState.CAMPAIGNS;
		showPanel(campaignPanel);
		backgroundPanel.Transitions.list [0].animParams [0].color = backgroundPanel.Transitions.list [0].animParams [0].color2;
		backgroundPanel.Transitions.list [0].animParams [0].color2 = normalColor;
		backgroundPanel.BringIn();
		int index = gameManager.getCurrentCampaignId();
		// Example: with current id 1, at least three elements, and element 2 non-normal and
		// active, the list scrolls to item 2; the bounds test keeps index+1 inside the array.
		if (campaignsElements.Length > index+1)
		{
			if (!campaignsElements[index+1].isNormalCampaign && campaignsElements[index+1].isActive())
			{
				index ++;
			}
		}
		this.scrollList.ScrollToItem(index, 1);
	}

	private void showCampaignsFromMenu()
	{
		this.gameManager.playClick();
		currentState = CurrentShowState.CAMPAIGNS;
		this.backgroundMenuPanel.Dismiss();
		showPanel(campaignPanel);
		// From the main menu the background fades in from fully transparent instead of from a
		// previous colour.
		backgroundPanel.Transitions.list [0].animParams [0].color = transparentColor;
		backgroundPanel.Transitions.list [0].animParams [0].color2 = normalColor;
		backgroundPanel.BringIn();
		returnPanel.BringIn();

		if (UnityEngine.Random.value < 0.5)
		{
			this.gameManager.showAdvertIfNeeded();
		}
	}

    public void ilike()
    {
        this.gameManager.playClick();
        Application.OpenURL("http://www.facebook.com/plugins/like.php?href=http://www.facebook.com/DrawWars");
    }

    public void showOptions()
	{
		if (!this.gameManager.isGameCenterActive())
		{
			disableAchievements();
		}
		this.gameManager.playClick();
		currentState = CurrentShowState.OPTIONS;

		bool music = gameManager.isMusicPlaying();
		bool sound = gameManager.isSoundPlaying();

		// Button 0 is "on", button 1 is "off"; True marks the selected one.
		if (music)
		{
			musicBtns[0].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			musicBtns[1].SetState((int)UIRadioBtn.CONTROL_STATE.False);
		}
		else
		{
			musicBtns[1].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			musicBtns[0].SetState((int)UIRadioBtn.CONTROL_STATE.False);
		}

		if (sound)
		{
			soundBtns[0].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			soundBtns[1].SetState((int)UIRadioBtn.CONTROL_STATE.False);
		}
		else
		{
			soundBtns[1].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			soundBtns[0].SetState((int)UIRadioBtn.CONTROL_STATE.False);
		}

		showPanel(optionsPanel);
	}

	/// <summary>
	/// setCurrentCampaignId must come first, because each SelectedLevelScript reads the current
	/// campaign id in updateState.
	/// </summary>
	public void showCampaignMissions(int index)
	{
		this.gameManager.playClick();

		gameManager.setCurrentCampaignId(index);

		GameObject nextTitle = campaignTitles[index];
		// A new instance of this campaign's title replaces the old one at its position and
		// rotation under the same UIPanel, and titleObject then points to it for the next call.
		GameObject newTitle = GameObject.Instantiate(nextTitle, this.titleObject.transform.position, this.titleObject.transform.rotation) as GameObject;
		UIPanel pan = titleObject.transform.parent.GetComponent<UIPanel>();
		pan.MakeChild(newTitle);
		pan.RemoveChild(titleObject);
		GameObject.Destroy(titleObject);
		titleObject = newTitle;

		currentState = CurrentShowState.MISSIONS;
		SelectedLevelScript[] levels = this.selectLevelPanel.transform.GetComponentsInChildren<SelectedLevelScript>();

		Debug.Log("Updating levs: "+levels.Length);

		foreach (SelectedLevelScript lev in levels)
		{
			lev.updateState();
		}

		this.showPanel(selectLevelPanel);
		// The background fades from its previous target colour to this campaign's colour, indexed
		// like campaignTitles.
		backgroundPanel.Transitions.list [0].animParams [0].color = backgroundPanel.Transitions.list [0].animParams [0].color2;
		backgroundPanel.Transitions.list [0].animParams [0].color2 = this.campaignsBackgroundColors[index];
		this.backgroundPanel.BringIn();
	}

	/// <summary>
	/// Dismisses only the tracked panel; a panel brought in directly, such as the code panel, is
	/// not tracked here.
	/// </summary>
	protected void showPanel(UIPanel pan)
	{
		if (currentPanel != null)
		{
			currentPanel.Dismiss();
		}
		pan.BringIn();
		currentPanel = pan;
	}

	/// <summary>
	/// Shows the loading panel and starts the scene load levelLoadTimeout seconds later through
	/// loadLevelDelayed.
	/// </summary>
	public void loadLevel(int levelNumber)
	{
		gameManager.playClick();

		showPanel(this.loadingPanel);
        
		StartCoroutine(this.loadLevelDelayed(this.levelLoadTimeout, levelNumber));
	}

	protected IEnumerator loadLevelDelayed(float timeout, int levelNumber)
	{
		yield return new WaitForSeconds(timeout);
		Application.LoadLevel(levelNumber);
	}

	void Update()
	{
		this.changeBackground();
		handleBack();
	}

	/// <summary>
	/// On Android the back button arrives as KeyCode.Escape, so it also goes through returnFrom.
	/// </summary>
	private void handleBack()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			returnFrom();
		}
	}

	public void switchMusicOn()
	{
		this.gameManager.switchMusic(true);
	}

	public void switchMusicOff()
	{
		this.gameManager.switchMusic(false);
	}

	public void switchSoundOn()
	{
		this.gameManager.switchSound(true);
	}

	public void switchSoundOff()
	{
		this.gameManager.switchSound(false);
	}

	public void viewAchievements()
	{
		gameManager.showAchievements();
	}

	public void onGetFullVersion()
	{
		showQuestion("WOULD YOU LIKE TO DOWNLOAD NO ADS VERSION?\nUSE IMPORT / EXPORT OPTION TO PRESERVE GAME STATE.", fullVersionConfirmed, this.onCancelRate);
	}

	private void fullVersionConfirmed()
	{
		Application.OpenURL(this.fullVersionLink);
	}

	public void resetState()
	{
		optionsPanel.Dismiss();
		showQuestion("ARE YOU SURE YOU WANT TO RESTART THE GAME? ALL DATA AND GAME STATE WILL BE LOST.", this.onRestartConfirm, this.onRestartNo);
	}

	protected void recommendRating()
	{
		this.showQuestion("\nWOULD YOU LIKE TO RATE 5 DRAW WARS TO GET $1000?", this.onRate, this.onCancelRate);
	}

	protected void onRate()
	{
		Application.OpenURL(this.rateLink);
		gameManager.increasePlayerMoney(1000);
		this.showCampaigns();
		this.returnPanel.BringIn();
	}

	protected void onCancelRate()
	{
		this.showCampaigns();
		this.returnPanel.BringIn();
	}

	/// <summary>
	/// clearData wipes stored state and refreshes the campaign elements; if currentState is still
	/// OPTIONS from showOptions, returnFrom then shows the main menu.
	/// </summary>
	protected void onRestartConfirm()
	{
		clearData();
		returnFrom();
	}

	protected void onRestartNo()
	{
		optionsPanel.BringIn();
	}

	/// <summary>
	/// Back navigation by currentState: missions and achievements lead to the campaign list, the
	/// campaign list to the main menu, options to the main menu panel, and the main menu quits the
	/// application.
	/// </summary>
	public void returnFrom()
	{
		gameManager.playClick();
		if (currentState == CurrentShowState.MISSIONS || currentState == CurrentShowState.ACHIEVEMENT_PANEL)
		{
			this.currentBAckgroundTimeout = mainMenuBackgroundChangeTimeout;
			showCampaigns();
		}
		else if (currentState == CurrentShowState.CAMPAIGNS)
		{
			showMainMenu();
		}
		else if (currentState == CurrentShowState.OPTIONS)
		{
			showPanel(mainMenuPanel);
			currentState = CurrentShowState.MAIN_MENU;
			this.currentBAckgroundTimeout = mainMenuBackgroundChangeTimeout;
		}
		else if (currentState == CurrentShowState.MAIN_MENU)
		{
			Application.Quit();
		}
	}
}
