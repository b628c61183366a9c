/*
 * Drives one campaign button on the level-select screen: refreshState enables or disables the
 * button from GameManager progress and fills its star label, and showCampaign hands the campaign
 * id to the select-level controller. A normal entry is unlocked while its campaign is active. A
 * non-normal entry is unlocked once its campaign is finished, and it opens an achievement panel
 * instead of a mission list.
 */
using UnityEngine;

public class CampaignElementScript : MonoBehaviour {
	public SpriteText starsEarnedText;
	public UIButton iconButton;
	public int campaignId;
	public SelectLevelController guiController;
	private GameManager gameManager;
	public UIPanel achievementPanel;
	public bool isNormalCampaign = true;
	
	// Use this for initialization
	void Start () {
		gameManager = GameManager.findGameManager();
		
		refreshState();
	}
	
	public bool isActive() {
		if(gameManager == null) gameManager = GameManager.findGameManager(); //needs this because we can use this method before, so object is not initialized

		return (isNormalCampaign && gameManager.isCampaignActive(campaignId)) || (!isNormalCampaign && gameManager.isCampaignFinished(campaignId));
	}
	
	public void refreshState() {
		if(isActive()) {
			iconButton.SetState((int)UIButton.CONTROL_STATE.NORMAL);
			iconButton.controlIsEnabled = true;
		} else {
			iconButton.SetState((int)UIButton.CONTROL_STATE.DISABLED);
			iconButton.controlIsEnabled = false;
		}
		
		if(isNormalCampaign) {
			// The denominator allows three stars per level, so a campaign of 10 levels shows a
			// label such as "12 / 30".
			int starsTotals = gameManager.getAchievedStarsForCampaign(campaignId);		
			starsEarnedText.Text = string.Empty + starsTotals + " / " + gameManager.getLevelsForCampaign(campaignId)*3;
		} else {
			starsEarnedText.SetCharacterSize(9f);
			starsEarnedText.Text = string.Empty;
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void showCampaign() {
		if(isNormalCampaign) {
			guiController.showCampaignMissions(campaignId);
		} else {
			guiController.showAchievementPanel(achievementPanel);
		}
	}
}
