/*
 * Fills one shop row for a technology from the player's data and handles its buy and upgrade
 * buttons. setValues must run first, since it stores the player data and shop that both buttons
 * use. After a successful purchase a button reruns setValues to refresh its own labels and reports
 * the new balance to the shop, while a failed one asks the shop to offer more money.
 */
using UnityEngine;

public class ShopElement : MonoBehaviour {
	public SpriteText levelItem;
	public SpriteText levelPrice;
	public SpriteText numberItems;
	public SpriteText infoText;
	public TechnologyType technologyType;
	public int firstPrice;
	public bool isSpecialTechnology = true;
	
	protected PlayerManagerData playerData;
	protected ShopPanelScript shopScript;

	// Use this for initialization
	void Start ()
	{}
	
	public void setValues(PlayerManagerData dt, ShopPanelScript shopScr)
	{
		shopScript = shopScr;
		playerData = dt;
		
		float techLevel = playerData.technologyLevels.getTechnologyLevel(technologyType);
		
		this.levelItem.Text = "LEVEL " + (int)techLevel;
		
		// The upgrade price is looked up for the level above the current one and truncated to an
		// int for display.
		float moneyForUpgrade = TechnologyLevels.getRequiredMoneyForUpgrade(techLevel+1f, technologyType);
		this.levelPrice.Text = "UPGRADE: $" + ((int)moneyForUpgrade);
		
		string extraInfo = string.Empty;
		
		if(this.isSpecialTechnology) {
			this.levelPrice.Text = this.levelPrice.Text + " BUY: $"+firstPrice;
			
			//show special technologies counters
			numberItems.Text = string.Empty+playerData.specialTechnologyCounters[(int)technologyType];
			
			if(technologyType == TechnologyType.HEALT) {
				float techFactor = playerData.technologyLevels.getTechnologyFactor(TechnologyType.HEALT);
				// Effects are shown as factor times base times 10, rounded, so a factor of 1.2
				// shows 12 times the base value.
				extraInfo = "RESTORES " + Mathf.RoundToInt(techFactor*TechnologyLevels.CURE_BASE*10f) + " HP";
			} else if(technologyType == TechnologyType.MINE) {
				float techFactor = playerData.technologyLevels.getTechnologyFactor(TechnologyType.MINE);
				extraInfo = "DAMAGE " + Mathf.RoundToInt(techFactor*TechnologyLevels.MINE_DEMAGE_BASE*10f) + " HP";
			} else if(technologyType == TechnologyType.BOMBS) {
				float techFactor = playerData.technologyLevels.getTechnologyFactor(TechnologyType.BOMBS);
				// The bomb count is truncated rather than rounded, so a factor of 1.5 with 5 raids
				// gives 7.
				int numberBomb = (int)(techFactor*(float)AirRaidHandler.airRaidNumber);
				extraInfo = "DAMAGE " + numberBomb + " X " + Mathf.RoundToInt(techFactor*TechnologyLevels.AIRRAID_DEMAGE_BASE*10f) + " HP";
			} else if(technologyType == TechnologyType.FOG) {
				float techFactor = playerData.technologyLevels.getTechnologyFactor(TechnologyType.FOG);
				extraInfo = string.Empty + Mathf.RoundToInt(techFactor*10f) + " POINTS OF SLOWDOWN AND NO ATTACK";	
			}
			
		} else {
			//show real technology factor
			float jump = playerData.technologyLevels.getNextTechnologyFactor(technologyType) - 1f;
			// Rounds to one decimal: a next factor of 1.125 gives a jump of 0.125, 125 after
			// scaling, and a label of +12.5%.
			float percentage = (Mathf.Round(jump*1000f))/10f;
			numberItems.Text = string.Empty;
			extraInfo = "+" + percentage + "% TO HP +" + percentage +"% TO ATTACK";
		}
		
		this.infoText.Text = extraInfo;
	}
	
	public void tryBuyingItem() {
		this.shopScript.playClick();
		
		if(!playerData.spendMoneyOnItem(technologyType, firstPrice)) {
			shopScript.showInAppPurchase(this, false);
		} else {
			setValues(this.playerData, this.shopScript);
			shopScript.updateMoney(playerData.money);
		}
	}
	
	public void tryUpgradingItem() {
		this.shopScript.playClick();
		
		if(!playerData.spendMoneyOnUpgrade(technologyType)) {
			shopScript.showInAppPurchase(this, true);
		} else {
			setValues(this.playerData, this.shopScript);
			shopScript.updateMoney(playerData.money);
			// Spy rows also show the player's own levels, so they are refreshed after an upgrade.
			shopScript.updateSpy();
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
