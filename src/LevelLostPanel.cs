/*
 * Shows the level-lost panel with the level number out of the campaign's level count and, on the
 * first show, the campaign's level-name element.
 */
using UnityEngine;

public class LevelLostPanel : MonoBehaviour {
	public GameObject levelName;
	public GameObject [] levelNameUIElementPrefab;
	public SpriteText levelNumberText;
	private bool levelNameInited;
	
	/// <summary>
	/// Looked up in Start, so showLost must not run before Start.
	/// </summary>
	private GameManager gameManager;
	
	void Start() {
		gameManager = GameManager.findGameManager();
	}

	void Update () {
	}
	
	public void showLost(GameEngine gameEngine) {
		// Example: level 3 of a 12-level campaign reads 3/12.
		levelNumberText.Text = string.Empty + gameEngine.currentLevelNumber + "/" + gameManager.getLevelsForCampaign(gameManager.getCurrentCampaignId());
		// The placeholder is swapped only once, for the prefab at the current campaign id. Later
		// calls keep that first element.
		if (!levelNameInited) {
			GameObject newObject = (GameObject)GameObject.Instantiate(levelNameUIElementPrefab[gameManager.getCurrentCampaignId()],levelName.transform.position,levelName.transform.rotation);
			GetComponent<UIPanel>().MakeChild(newObject);
			GetComponent<UIPanel>().RemoveChild(levelName);
			Destroy(levelName);
			levelName = newObject;
			levelNameInited = true;
		}
		GetComponent<UIPanel>().BringIn();	
	}
	
	public void backPanel() {
		GetComponent<UIPanel>().BringIn();	
	}
	
	public void hide() {
		GetComponent<UIPanel>().Dismiss();	
	}
}
