/*
 * Drives one level button in the mission list. updateState maps the button's order in the current
 * campaign to a scene number and shows stars or a lock. loadLevel hands that scene to the
 * SelectLevelController two parents up, only for unlocked levels.
 */
using UnityEngine;

public class SelectedLevelScript : MonoBehaviour {

	public UIButton button;
	public GameObject lockObject;
	public SpriteText levelNumber;

	public int levelOrderIndex;
	public int levelToLoadNumber;

	private bool levelActive = false;

	public GameObject[] stars;

	// Use this for initialization
	void Start () {
		levelNumber.Text = string.Empty + (levelOrderIndex+1);
		updateState();
	}

	public void updateState()
	{
		GameManager gameManager = GameManager.findGameManager();
		int index = gameManager.getCurrentCampaignId();
		// With firstLevelForCampaign 5 and order 2 the scene is 7; order 0 loads the campaign's
		// intro scene instead.
		levelToLoadNumber = gameManager.firstLevelForCampaign[index] + levelOrderIndex;

		if (levelOrderIndex == 0)
		{
			levelToLoadNumber = gameManager.introForCampaign[index];
		}

		if (gameManager.isLevelActive(levelOrderIndex, index))
		{
			lockObject.active = false;
			levelNumber.gameObject.active = true;
			levelActive = true;

			int starsNum = gameManager.getStarsForLevel(levelOrderIndex, index);
			// The first starsNum star objects are shown: 2 stars with three objects shows objects
			// 0 and 1.
			for (int i = 0; i < stars.Length; i++)
			{
				if (i < starsNum)
				{
					stars[i].active = true;
				}
				else
				{
					stars[i].active = false;
				}
			}
		}
		else
		{
			for (int i = 0; i < stars.Length; i++)
			{
				stars[i].active = false;
			}
			lockObject.active = true;
			levelNumber.gameObject.active = false;
			levelActive = false;
		}
	}

	private void loadLevel()
	{
		if (levelActive)
		{
			SelectLevelController selectLevelController = this.transform.parent.parent.GetComponent<SelectLevelController>();
			selectLevelController.loadLevel(levelToLoadNumber);
		}
	}

	void Update()
	{
	}
}
