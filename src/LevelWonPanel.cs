/*
 * Shows the level-won panel: showStars writes the level counter, swaps in the current campaign's
 * level-name graphic on first use and brings the panel in. After a one-second coroutine delay it
 * reveals as many star panels as stars were earned. Star panels are hidden in Start and again on
 * every showStars, so a previous result is cleared before the delay.
 */
using UnityEngine;
using System.Collections;

public class LevelWonPanel : MonoBehaviour {
	public UIPanel[] starsPanels;
	public GameObject[] levelNameUIElementPrefab;
	public GameObject levelName;
	public SpriteText levelNumberText;
	private bool levelNameInited = false;
	private GameManager gameManager;
	
	// Use this for initialization
	void Start () {
		gameManager = GameManager.findGameManager();
		
		foreach(UIPanel panel in starsPanels) {
			panel.gameObject.active = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void showStars(int stars, GameEngine gameEngine) {
		levelNumberText.Text = "" + gameEngine.currentLevelNumber + "/" + gameManager.getLevelsForCampaign(gameManager.getCurrentCampaignId());
		
		if(!levelNameInited) {
			// The name prefab is picked by campaign id, so the prefab array must be ordered by id.
			// The placeholder is removed from the panel and destroyed, and the flag limits this
			// swap to the first call.
			GameObject newLevelName = (GameObject)Object.Instantiate(levelNameUIElementPrefab[gameManager.getCurrentCampaignId()], levelName.transform.position, levelName.transform.rotation);
			
			UIPanel panel = (UIPanel)GetComponent<UIPanel>();
			panel.MakeChild(newLevelName);
			panel.RemoveChild(levelName);
			Destroy(levelName);
			
			levelName = newLevelName;
			levelNameInited = true;
		}
		
		foreach(UIPanel panel in starsPanels) {
			panel.gameObject.active = false;
		}
		
		((UIPanel)GetComponent<UIPanel>()).BringIn();
		
		StartCoroutine(showStarsScheduled(stars, 1f));//delay
	}
	
	IEnumerator showStarsScheduled(int stars, float timeout) {
		yield return new WaitForSeconds(timeout);
		
		// With 2 stars and 3 panels, panels 0 and 1 are activated and brought in while panel 2 is
		// dismissed.
		for(int i=0;i<starsPanels.Length;i++) {
			if(i<stars) {
				starsPanels[i].gameObject.active = true;
			starsPanels[i].BringIn();
			} else {
				starsPanels[i].Dismiss();	
			}
		}
	}
	
	public void backPanel() {
		((UIPanel)GetComponent<UIPanel>()).BringIn();
	}
	
	public void hide() {
		((UIPanel)GetComponent<UIPanel>()).Dismiss();
	}
	
	IEnumerator scheduledDeactivate(float timeout) {
		yield return new WaitForSeconds(timeout);
		
		for(int i=0;i<starsPanels.Length;i++) {
			starsPanels[i].gameObject.active = false;
		}
	}
}
