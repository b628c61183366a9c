/*
 * Builds the menu scene entirely in code: one root with side-by-side panels for the main menu,
 * campaign list, mission grid, loading, back button, options and code entry, plus a question and a
 * message dialog. Each panel, label and list is stored on a single SelectLevelController, and the
 * menu and option buttons name methods on that controller to call. Campaign tiles and mission
 * slots get their own scripts, whose buttons call back into themselves; the tiles also keep the
 * controller and the shared achievement panel.
 */
using UnityEngine;
using static Build;

/// <summary>Build index 0: the menu (main menu, campaigns, missions, options, import/export).</summary>
static class MenuScene
{
	public static void Create(GameObject gameManagerPrefab, GameObject prefabs) {
		GameObject root = Obj("Menu", null);
		// Inactive during the build, so Unity calls Awake on none of the scripts added below until
		// the root is switched on at the end, after every field has been set.
		root.SetActive(false);
		SelectLevelController c = root.AddComponent<SelectLevelController>();
		c.gameManagerPrefab = gameManagerPrefab;
		c.levelMusic = new AudioClip("menu music");
		c.campaignsBackgroundColors = new[] { Rgb(0.6f, 0.7f, 0.5f), Rgb(0.8f, 0.7f, 0.5f), Rgb(0.7f, 0.7f, 0.8f) };
		c.mainMenuBackgroundColors = new[] { Rgb(0.5f, 0.6f, 0.7f), Rgb(0.7f, 0.5f, 0.5f), Rgb(0.5f, 0.7f, 0.5f) };
		c.backgroundPanel = Panel("Background", root.transform);
		c.backgroundMenuPanel = Panel("MenuBackground", root.transform);
		c.fullVersionBadge = Obj("FullVersionBadge", root.transform);
		c.logo = Obj("Logo", root.transform);

		c.mainMenuPanel = Panel("MainMenu", root.transform);
		Transform menu = c.mainMenuPanel.transform;
		c.rankLabel = Text("Rank", menu);
		Button("Play", menu, c, "showCampaignsFromMenu");
		Button("Options", menu, c, "showOptions");
		Button("Export", menu, c, "exportData");
		Button("Like", menu, c, "ilike");
		Button("FullVersion", menu, c, "onGetFullVersion");

		c.campaignPanel = Panel("Campaigns", root.transform);
		c.scrollList = Add<UIScrollList>("CampaignList", c.campaignPanel.transform);
		// Four tiles and four dots but only three titles, because the fourth tile is the
		// achievement tile, which gets no title.
		c.campaignsElements = new CampaignElementScript[4];
		c.campaignTitles = new GameObject[3];
		UIPanel achievementPanel = Panel("CampaignsAchievement", root.transform);
		Text("Text", achievementPanel.transform, "ALL CAMPAIGNS COMPLETED!");
		for (int i = 0; i < 4; i++) {
			bool normal = i < 3;
			GameObject tile = Obj(normal ? "Campaign" + (i + 1) : "AchievementTile", c.scrollList.transform);
			CampaignElementScript e = tile.AddComponent<CampaignElementScript>();
			e.iconButton = tile.AddComponent<UIButton>();
			e.iconButton.scriptWithMethodToInvoke = e;
			e.iconButton.methodToInvoke = "showCampaign";
			e.starsEarnedText = Text("Stars", tile.transform);
			// The achievement tile reuses campaign id 2, the third campaign's, and is told apart
			// only by isNormalCampaign being false.
			e.campaignId = normal ? i : 2;
			e.isNormalCampaign = normal;
			e.guiController = c;
			e.achievementPanel = achievementPanel;
			c.campaignsElements[i] = e;
			// Titles go under the prefabs object rather than the menu root; campaignTitles[0] to
			// [2] hold the titles for campaigns 1 to 3.
			if (normal) c.campaignTitles[i] = Text("CampaignTitle" + (i + 1), prefabs.transform, "CAMPAIGN " + (i + 1)).gameObject;
		}
		Transform dots = Obj("Dots", c.campaignPanel.transform).transform;
		c.dotsButtons = new UIRadioBtn[4];
		for (int i = 0; i < 4; i++) c.dotsButtons[i] = Radio("Dot" + (i + 1), dots);

		c.selectLevelPanel = Panel("Missions", root.transform);
		c.titleObject = Text("CampaignTitle", c.selectLevelPanel.transform).gameObject;
		// Fifteen slots with levelOrderIndex 0 to 14, each with a lock, a number label and three
		// star objects; its button calls loadLevel on its own script.
		for (int i = 0; i < 15; i++) {
			GameObject slot = Obj("Level" + (i + 1), c.selectLevelPanel.transform);
			SelectedLevelScript s = slot.AddComponent<SelectedLevelScript>();
			s.levelOrderIndex = i;
			s.button = slot.AddComponent<UIButton>();
			s.button.scriptWithMethodToInvoke = s;
			s.button.methodToInvoke = "loadLevel";
			s.lockObject = Obj("Lock", slot.transform);
			s.levelNumber = Text("Number", slot.transform);
			s.stars = new GameObject[3];
			for (int j = 0; j < 3; j++) s.stars[j] = Obj("Star" + (j + 1), slot.transform);
		}

		c.loadingPanel = Panel("Loading", root.transform);
		Text("Text", c.loadingPanel.transform, "LOADING...");
		c.returnPanel = Panel("Return", root.transform);
		Button("Back", c.returnPanel.transform, c, "returnFrom");

		c.optionsPanel = Panel("Options", root.transform);
		Transform options = c.optionsPanel.transform;
		c.musicBtns = OnOff("Music", options, c);
		c.soundBtns = OnOff("Sound", options, c);
		Button("Reset", options, c, "resetState");
		Button("Import", options, c, "importData");
		// Holds only the ViewAchievements button's object.
		c.achievementsGUIObjects = new[] { Button("ViewAchievements", options, c, "viewAchievements").gameObject };
		Button("OptionsBack", options, c, "returnFrom");

		c.codePanel = Panel("Code", root.transform);
		Text("Prompt", c.codePanel.transform, "ENTER THE CODE:");
		c.textField = Add<UITextField>("CodeField", c.codePanel.transform);
		Button("Confirm", c.codePanel.transform, c, "performImport");

		c.questionDialog = Dialog("Question", root.transform, true);
		c.messageDialog = Dialog("Message", root.transform, false);
		root.SetActive(true);
	}
}
