/*
 * Runs the shop screen with four content containers (technologies, equipment, spy and in-app
 * offers). One is switched in by moving it to a visible local position and the rest to a hidden
 * one, while the tab buttons are enabled or disabled to match. updatePanel must be called before
 * any money path, because it supplies the GUIController that updateMoney and the question dialogs
 * use. Failed spending in a row or in the spy check leads to a "get more money" question, and the
 * in-app container is shown only after updateInAppProducts has marked the store as ready.
 */
using UnityEngine;

public class ShopPanelScript : MonoBehaviour {
	public SpriteText moneyLabel;
	public ShopElement[] shopPlayerElements;
	
	public SpyGUIElement[] spyElements;
	
	public InAppPurchaseOption[] inAppPurchases;
	
	protected GUIController guiController;
	
	public UIButton[] tabsButtons;
	private Vector3 inactivePosition;
	private Vector3 activePosition;
	
	public Transform technologyContainer;
	public Transform inAppsContainer;
	public Transform equipmentContainer;
	public Transform spyContainer;
	protected Transform visibleContainer;
	protected Vector3 visibleContainerLocation;
	protected Vector3 hiddenContainerLocation;
	
	protected GameEngine gameEngine;
	protected bool iapsEnabled = false;
	
	protected int spyPrice = 100;
	
	public enum ShowingButtonsState {
		TECHNOLOGY,
		EQUIPEMENT,
		SPY,
		IN_APPS
	}
	
	/// <summary>
	/// Only tabs 0 to 2 are handled. The selected tab is disabled and moved to the spot where tab 0
	/// starts, and the others go to tab 1's spot, so for IN_APPS (index 3) all three end up
	/// enabled.
	/// </summary>
	protected void showCurrentPage(ShowingButtonsState state) {
		for(int i=0; i<3; i++) {
			if(i==(int)state) {
				tabsButtons[i].controlIsEnabled = false;
				tabsButtons[i].SetState((int)UIButton.CONTROL_STATE.DISABLED);
				tabsButtons[i].transform.position = new Vector3(inactivePosition.x, tabsButtons[i].transform.position.y,inactivePosition.z);
			} else {
				tabsButtons[i].controlIsEnabled = true;	
				tabsButtons[i].SetState((int)UIButton.CONTROL_STATE.NORMAL);	
				tabsButtons[i].transform.position = new Vector3(activePosition.x, tabsButtons[i].transform.position.y,activePosition.z);			
			}
		}
	}
	
	public void playClick() {
		this.gameEngine.playClick();
	}
	
	protected void showTechsInternal() {
		showCurrentPage(ShowingButtonsState.TECHNOLOGY);
		this.technologyContainer.localPosition = this.visibleContainerLocation;
		this.equipmentContainer.localPosition = this.hiddenContainerLocation;
		this.spyContainer.localPosition = this.hiddenContainerLocation;
		this.inAppsContainer.localPosition = this.hiddenContainerLocation;
	}
	
	public void showTechnologies() {
		playClick();
		showTechsInternal();
	}
	
	public void showEquipments() {
		playClick();
		
		showCurrentPage(ShowingButtonsState.EQUIPEMENT);
		this.technologyContainer.localPosition = this.hiddenContainerLocation;
		this.equipmentContainer.localPosition = this.visibleContainerLocation;
		this.spyContainer.localPosition = this.hiddenContainerLocation;
		this.inAppsContainer.localPosition = this.hiddenContainerLocation;
	}
	
	/// <summary>
	/// Re-reads both players' data from the engine so the spy rows match the levels after an
	/// upgrade.
	/// </summary>
	public void updateSpy() {
		//now we only update spy items ( we are in campaign)
		PlayerManager player = gameEngine.getNormalPlayerManager();
		PlayerManager enemy = gameEngine.getAIPlayerManager();
		
		foreach(SpyGUIElement spyItem in spyElements) {
			spyItem.setValues(player.getPlayerManagerData(), enemy.getPlayerManagerData());
		}
	}
	
	public void showSpy() {
		playClick();
		
		guiController.showQuestion("USING SPY ALLOWS YOU TO CHECK ENEMY TECHNOLOGY LEVELS." +
									"\n\nIT COSTS $" + spyPrice +", ARE YOU SURE YOU WANT TO DO IT?",
									spyConfirmed,
									spyCanceled);
	}
	
	protected void spyConfirmed() {
		playClick();
		
		PlayerManager player = gameEngine.getNormalPlayerManager();
		
		// The balance is checked before spending, so the spy view opens only when the fee is
		// covered. Otherwise the same get-more-money question as a failed purchase is shown.
		if(player.getMoney() >= spyPrice) {
			player.spendMoney(spyPrice);
			updateMoney(player.getMoney());
			
			showCurrentPage(ShowingButtonsState.SPY);
			this.spyContainer.localPosition = this.visibleContainerLocation;
			this.technologyContainer.localPosition = this.hiddenContainerLocation;
			this.equipmentContainer.localPosition = this.hiddenContainerLocation;
			this.inAppsContainer.localPosition = this.hiddenContainerLocation;
			
		} else {
			showInAppPurchase(null, false);
		}		
	}
	
	protected void spyCanceled() {
		playClick();
	}
	
	public void updatePanel(PlayerManagerData pd, PlayerManagerData enemyPd, GUIController guiC) {
		this.guiController = guiC;
		updateMoney(pd.money);
		
		foreach(ShopElement elem in this.shopPlayerElements) {
			elem.setValues(pd, this);
		}
		
		foreach(SpyGUIElement spyItem in spyElements) {
			spyItem.setValues(pd, enemyPd);
		}
	}
	
	public void disableIAPs() {
			iapsEnabled = false;
	}
	
	public void updateInAppProducts(int[] indexes, int[] gameValues, float[] prizes, string currSign, bool ready) {
		iapsEnabled = ready;
		if(ready) {
			// The arrays are parallel and indexed by i. Each option whose productIndex matches
			// indexes[i] is filled, options with no match keep their old labels, and nothing is
			// touched when ready is false.
			for(int i=0; i<indexes.Length; i++) {
				foreach(InAppPurchaseOption purchase in inAppPurchases) {
					if(purchase.productIndex == indexes[i]) {
						purchase.setToBuy(indexes[i], gameValues[i], prizes[i], currSign, this);
					}
				}
			}
		}
	}
	
	public void updateMoney(int val) {
		this.moneyLabel.Text = "MONEY: $" + val;
		this.guiController.updateMoney(val);
	}
	
	/// <summary>
	/// The message is the same whatever elem and upgrading are; the answer goes to
	/// onGetMoreConfirmed or onGetMoreHide.
	/// </summary>
	public void showInAppPurchase(ShopElement elem, bool upgrading) {
		guiController.showQuestion("YOU DON'T HAVE ENOUGH MONEY AT THE MOMEMENT.\n\nDO YOU WANT TO GET MORE MONEY?",
									onGetMoreConfirmed,
									onGetMoreHide);
	}
	
	public void onGetMoreConfirmed() {
		playClick();
		
		gameEngine.showGetMoreMoney();
	}
	
	public void showGetMoreMoney() {
		if(iapsEnabled) {
			showCurrentPage(ShowingButtonsState.IN_APPS);
			this.inAppsContainer.localPosition = this.visibleContainerLocation;
			this.equipmentContainer.localPosition = this.hiddenContainerLocation;
			this.spyContainer.localPosition = this.hiddenContainerLocation;
			this.technologyContainer.localPosition = this.hiddenContainerLocation;
		} else {
			guiController.showMessage("SORRY, IAPS ARE NOT INITIALIZED YET, PLEASE TRY LATER...", null, null);
		}
	}
	
	public void performBuyInApp(int index) {
		playClick();
		
		gameEngine.performInAppBuy(index, gameEngine.inAppSuccess, gameEngine.inAppFailure);
	}

	private void onGetMoreHide() {
		playClick();
	}
	
	// Use this for initialization
	void Start () {
		InitForShowingPanel p = GetComponent<InitForShowingPanel>();
		p.initForShowing();
		
		// Tab 0's starting position becomes the selected-tab spot and tab 1's becomes the
		// unselected spot, so the scene must lay out tab 0 as selected.
		this.inactivePosition = tabsButtons[0].transform.position;
		this.activePosition = tabsButtons[1].transform.position;
		
		// Likewise, the technology container must start visible and the equipment container
		// hidden.
		this.visibleContainerLocation = this.technologyContainer.localPosition;
		this.hiddenContainerLocation = this.equipmentContainer.localPosition;
		
		// The internal variant is used because gameEngine has not been found yet and playClick
		// would dereference it.
		showTechsInternal();
		
		gameEngine = GameObject.Find("GameEngine").GetComponent<GameEngine>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
