/*
 * Shows, for one technology type, the player's and the enemy's level side by side. The shop panel
 * calls setValues with both players' data, and each level is truncated to an int before display.
 */
using UnityEngine;

public class SpyGUIElement : MonoBehaviour {
	public SpriteText playerLevelText;
	public SpriteText enemyLevelText;
	public TechnologyType technologyType;
	
	// Use this for initialization
	void Start () {
	
	}
	
	public void setValues(PlayerManagerData player, PlayerManagerData enemy) {
		float techLevel = player.technologyLevels.getTechnologyLevel(technologyType);
		playerLevelText.Text = "LEVEL " + (int)techLevel;
		
		techLevel = enemy.technologyLevels.getTechnologyLevel(technologyType);
		enemyLevelText.Text = "LEVEL " + (int)techLevel;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
