/*
 * Gathers the calls that show and hide the game's UI panels, dialogs and per-unit overlays. Most
 * methods only BringIn or Dismiss EZ GUI panels. A few keep state: energyIndicators maps each unit
 * to its indicator object, isInfoShown records that a unit info panel has replaced the money
 * panel, and currentEndPanel remembers which end-of-level panel to dismiss. World positions are
 * put on the GUI camera by projecting through the scene camera to screen space and back, with z
 * fixed to creationEnergyZDelta.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIController : MonoBehaviour {
	public GameObject energyObjectPrefab;
	public GameObject moneyLabelPanelPrefab;
	public Camera guiCamera;
	public Camera sceneCamera;
	public DraggedGUIItem [] draggedTechnologyButtons;
	public float creationEnergyZDelta = -1.0f;
	public UIPanel shopPanel;
	public UIPanel goButtonPanel;
	public UIPanel restartButtonPanel;
	public UIPanel shopButtonPanel;
	/// <summary>
	/// Created in Awake, filled by showEnergy and emptied by hideEnergy. Dictionary.Add throws for
	/// a key already present, so a unit needs hideEnergy before it can be shown again.
	/// </summary>
	public Dictionary<MapUnitGroup,GameObject> energyIndicators;
	public ShopPanelScript panelScript;
	public SpriteText moneySprite;
	public UIPanel backgroundPanel;
	public QuestionDialogScript questionDialog;
	public QuestionDialogScript messageDialog;
	public LevelWonPanel wonPanel;
	public LevelLostPanel lostPanel;
	public UIPanel loadingPanel;
	public UIPanel optionsPanel;
	public Transform infoUnitLocation;
	public GameObject unitInfoPanelPrefab;
	protected UnitInfoPanel infoUnitPanel;
	public UIPanel moneyPanel;
	/// <summary>
	/// World-space offset added to a unit's position before projection, placing its indicator 0.5
	/// above the unit and 0.5 along z.
	/// </summary>
	protected Vector3 energyIndicatorDelta = new Vector3(0.0f,0.5f,0.5f);
	/// <summary>
	/// True while a unit info panel is up. The money panel stays dismissed for that time and is
	/// brought back when the info panel hides.
	/// </summary>
	protected bool isInfoShown;
	protected float infoShownTimeout = 5.0f;
	
	public UIPanel inGameButtonsPanel;
	public UIPanel specialsPanel;
	
	/// <summary>
	/// Set by the show and back methods of the won and lost panels, and cleared once
	/// hideEndGamePanels dismisses it.
	/// </summary>
	protected UIPanel currentEndPanel;
	
	public TutorialPanelScript tutorialManager;
	public UIRadioBtn [] musicBtns;
	public UIRadioBtn [] soundBtns;
	
	public UIPanel campaignTitle;
	
	public UIPanel introWhiteBackground;
	public UIPanel tapToContinue;
	public UIPanel endBackground;
	
	public UIPanel achievementPanel;
	public SpriteText achievementText;
	public UIButton getMoreMoneyButton;
	public UIButton getForFreeButton;
	public UIButton rateToEarnButton;
	
	
	public GameObject [] achievementsGUIObjects;

	public void initForPlanning() {		
		goButtonPanel.BringIn();	
		restartButtonPanel.Dismiss();
		shopButtonPanel.BringIn();
	}
	
	/// <summary>
	/// The get-more-money button is always hidden. The free/rate pair is switched only when both
	/// are assigned, and the free option is offered once the player has rated.
	/// </summary>
	public void applyShopButtonsState(bool hasRated) {
		if (getMoreMoneyButton != null) {
			getMoreMoneyButton.gameObject.active = false;	
		}
		if (getForFreeButton != null && rateToEarnButton != null) {
			if (hasRated) {
				getForFreeButton.gameObject.active = true;
				rateToEarnButton.gameObject.active = false;
			} else {
				getForFreeButton.gameObject.active = false;
				rateToEarnButton.gameObject.active = true;	
			}
		}
	}
	
	public void disableAchievements() {
		for (int t = 0; t < achievementsGUIObjects.Length;t++) {
			achievementsGUIObjects[t].active = false;	
		}	
	}
	
	/// <summary>
	/// As an iterator this does nothing unless run through StartCoroutine; it then dismisses the
	/// white intro background after the given seconds.
	/// </summary>
	public IEnumerator hideWhite(float time) {
		yield return new WaitForSeconds(time);
		introWhiteBackground.Dismiss();
	}
	
	public void showAchievementPanel(string str) {
		achievementText.Text = str;
		achievementPanel.BringIn();
		// Each call starts its own four-second timer, so if a second call comes within that time,
		// the first timer dismisses the panel early.
		StartCoroutine(scheduledAchievementHide(4.0f));
	}
	
	private IEnumerator scheduledAchievementHide(float tt) {
		yield return new WaitForSeconds(tt);
		achievementPanel.Dismiss();
	}
	
	public void showTapToContinue() {
		endBackground.BringIn();
		tapToContinue.BringIn();
		RendererSwitcher sh = tapToContinue.GetComponent<RendererSwitcher>();
		// Blinking starts only when the panel carries a RendererSwitcher.
		if (sh != null) {
			sh.scheduledBlinking(1.0f);
		}
	}
	
	public void hideTapToContinue() {
		tapToContinue.Dismiss();	
	}
	
	public void showInfo(MapUnitGroup mgr) {
		// Replacing a shown info panel leaves the money panel alone, since it is already
		// dismissed. Only the first show dismisses it and sets the flag.
		if (isInfoShown) {
			if (infoUnitPanel != null) {
				infoUnitPanel.hidePanel();	
			}
			createAndShowInfo(mgr);
		}
		else {
			moneyPanel.Dismiss();
			isInfoShown = true;
			createAndShowInfo(mgr);
		}
	}
	
	private void createAndShowInfo(MapUnitGroup mgr) {
		GameObject newPanel = (GameObject)GameObject.Instantiate(unitInfoPanelPrefab,infoUnitLocation.position, infoUnitLocation.rotation);
		newPanel.transform.parent = infoUnitLocation.parent;
		infoUnitPanel = newPanel.GetComponent<UnitInfoPanel>();
		// onInfoUnitHidden is passed in for the panel to call when it hides, which restores the
		// money panel and clears isInfoShown.
		infoUnitPanel.showPanel(mgr,infoShownTimeout,onInfoUnitHidden); 
	}
	
	private void onInfoUnitHidden() {
		moneyPanel.BringIn();
		isInfoShown = false;
	}
	
	public void showTutorialPage(int index) {
		inGameButtonsPanel.Dismiss();
		specialsPanel.Dismiss();
		moneyPanel.Dismiss();
		tutorialManager.showTutorialPage(index);
	}
	
	public void hideTutorial() {
		inGameButtonsPanel.BringIn();
		specialsPanel.BringIn();
		// The money panel stays down while unit info is shown, which keeps the isInfoShown rule.
		if (!isInfoShown) {
			moneyPanel.BringIn();	
		}
		tutorialManager.hide();
	}
	
	public void showQuestion(string str, OnDialogHidden onConfirm, OnDialogHidden onCancel) {
		questionDialog.showDialog(str, onConfirm,onCancel);
	}
	
	public void showMessage(string str, OnDialogHidden onconfirm = null, OnDialogHidden oncancel = null) {
		messageDialog.showDialog(str,onconfirm,oncancel);
	}
	
	public void showOptions(bool music, bool sound) {
		backgroundPanel.BringIn();
		optionsPanel.BringIn();
		// Index 0 of each radio pair is the on state and index 1 the off state. Both are set so
		// that exactly one reads true.
		if (music) {
			musicBtns[0].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			musicBtns[1].SetState((int)UIRadioBtn.CONTROL_STATE.False);
		} else {
			musicBtns[1].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			musicBtns[0].SetState((int)UIRadioBtn.CONTROL_STATE.False);
		}
		if (sound) {
			soundBtns[0].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			soundBtns[1].SetState((int)UIRadioBtn.CONTROL_STATE.False);
		} else {
			soundBtns[1].SetState((int)UIRadioBtn.CONTROL_STATE.True);
			soundBtns[0].SetState((int)UIRadioBtn.CONTROL_STATE.False);
		}
	}
	
	public void hideOptions() {
		backgroundPanel.Dismiss();
		optionsPanel.Dismiss();	
	}
	
	public void updateMoney(int val) {
		// Example: 250 shows as $250.
		moneySprite.Text = "$"+val;	
	}
	
	public void updateShop(PlayerManagerData pd, PlayerManagerData enemyPd) {
		panelScript.updatePanel(pd,enemyPd,this);
	}
	
	public void handleInAppsDownloaded(int [] inds, int [] gameVals, float [] moneys, string currS, bool ready) {
		panelScript.updateInAppProducts(inds,gameVals,moneys,currS,ready);	
	}
	
	public void showGetMoreMoney() {
		panelScript.showGetMoreMoney();
	}
	
	public void initForPlaying() {		
		goButtonPanel.Dismiss();	
		restartButtonPanel.BringIn();
		shopButtonPanel.Dismiss();
	}
	
	void Awake() {
		energyIndicators = new Dictionary<MapUnitGroup, GameObject>();
	}	
	
	public void deactivateRateButton() {
		if (getForFreeButton != null && rateToEarnButton != null) {
			getForFreeButton.gameObject.active = true;
			rateToEarnButton.gameObject.active = false;
		}
	}
	
	public void updateToKillNumber(int num) {
	}
	
	public void showWonMessage(int val, GameEngine gameEn) {
		// Recording the panel first lets hideEndGamePanels later dismiss whichever end panel is
		// current.
		currentEndPanel = wonPanel.GetComponent<UIPanel>();
		wonPanel.showStars(val,gameEn);
	}
	
	public void hideEndGamePanels() {
		if (currentEndPanel != null) {
			currentEndPanel.Dismiss();
			currentEndPanel = null;
		}
	}
	
	public void showLostPanel(GameEngine gameEn) {
		currentEndPanel = lostPanel.GetComponent<UIPanel>();
		lostPanel.showLost(gameEn);
	}
	
	public void backLostPanel() {
		currentEndPanel = lostPanel.GetComponent<UIPanel>();
		lostPanel.backPanel();	
	}
	
	public void backWonPanel() {
		currentEndPanel = wonPanel.GetComponent<UIPanel>();
		wonPanel.backPanel();	
	}
	
	public void forceUnitDescHide() {
		if (infoUnitPanel != null && isInfoShown) {
			isInfoShown = false;
			infoUnitPanel.hidePanel();
			moneyPanel.BringIn();
		}
	}
	
	public void showShop() {
		forceUnitDescHide();
		shopPanel.BringIn();
		backgroundPanel.BringIn();
	}
	
	public void showLoading() {
		backgroundPanel.BringIn();
		loadingPanel.BringIn();	
	}
	
	public void hideShop() {
		shopPanel.Dismiss();
		backgroundPanel.Dismiss();
	}
	
	public void prepareForRestart() {
		hideEnergyIndicators();
		hideEndGamePanels();
		initForPlanning();
	}
	
	public void showEnergy(MapUnitGroup unit) {
		// A null unit is ignored. Otherwise the indicator is created at the unit's projected
		// position, registered, and parented under this object.
		if (unit == null) {
			return;	
		}
		Vector3 newIndicatorPosition = getEnergyIndicatorPosition(unit);
		GameObject newObj = (GameObject)GameObject.Instantiate(energyObjectPrefab,newIndicatorPosition,Quaternion.identity);
		EnergyObject energyObj = newObj.GetComponent<EnergyObject>();
		energyObj.showEnergyIndicator(this,unit);
		energyIndicators.Add(unit,newObj);
		newObj.transform.parent = transform;
	}
	
	public void showMoneyEarned(int val, Vector3 position) {
		Debug.Log("Showing money");
		Vector3 newMoneyPosition = getGUICameraPosition(position);
		GameObject newObj = (GameObject)GameObject.Instantiate(moneyLabelPanelPrefab,newMoneyPosition,Quaternion.identity);
		newObj.transform.parent = transform;
		MoneyLabel moneyLabel = newObj.GetComponent<MoneyLabel>();
		moneyLabel.showValue(val,newMoneyPosition);
	}
	
	public void showCampaignTitle() {
		campaignTitle.BringIn();	
	}
	
	public void hideCampaignTitle() {
		campaignTitle.Dismiss();	
	}
	
	protected void hideEnergyIndicators() {
		// Indicators are destroyed at once, without their dismissal, and the dictionary is
		// replaced rather than cleared.
		IDictionaryEnumerator itr = energyIndicators.GetEnumerator();
		while (itr.MoveNext()) {
			GameObject val = (GameObject)itr.Value;
			Destroy(val);
		}
		energyIndicators = new Dictionary<MapUnitGroup, GameObject>();
	}
	
	public Vector3 getEnergyIndicatorPosition(MapUnitGroup unit) {
		// The Vector2 cast drops the screen depth, so the GUI camera converts at depth zero. z is
		// then overwritten with creationEnergyZDelta, -1 by default. Example: a unit at (2,0,3) is
		// projected from (2,0.5,3.5).
		Vector2 pos = sceneCamera.WorldToScreenPoint(unit.transform.position + energyIndicatorDelta);
		Vector3 tempGui = guiCamera.ScreenToWorldPoint(pos);
		tempGui = new Vector3(tempGui.x,tempGui.y,creationEnergyZDelta);
		return tempGui;
	}
	
	public Vector3 getGUICameraPosition(Vector3 pos) {
		Vector2 position = sceneCamera.WorldToScreenPoint(pos);
		Vector3 tempGui = guiCamera.ScreenToWorldPoint(position);
		tempGui = new Vector3(tempGui.x,tempGui.y,creationEnergyZDelta);
		return tempGui;
	}
	
	public void placeInGUI(Transform sceneObjectReferencePosition, GameObject icon, Color cl, bool leftSide) {
		UIButton bt = icon.GetComponent<UIButton>();
		if (bt != null) {
			bt.color = cl;	
		}
		// A scale of -1 on x mirrors the icon when it is not on the left side.
		if (!leftSide) {
			bt.transform.localScale = new Vector3(-1,1,1);
		}
		Vector2 position = sceneCamera.WorldToScreenPoint(sceneObjectReferencePosition.position);
		Vector3 tempGui = guiCamera.ScreenToWorldPoint(position);
		tempGui = new Vector3(tempGui.x,tempGui.y,creationEnergyZDelta);
		icon.layer = 	GameEngine.GUI_TRANSPARENT_LAYER;
		icon.transform.position = tempGui;
	}
	
	public void hideEnergy(MapUnitGroup unit) {
		// Units without an indicator are ignored. The entry is removed at once, while
		// EnergyObject.hideIndicator dismisses the object and destroys it after its timeout.
		if (energyIndicators.ContainsKey(unit)) {
			GameObject val = energyIndicators[unit];
			energyIndicators.Remove(unit);
			EnergyObject eneObj = val.GetComponent<EnergyObject>();
			eneObj.hideIndicator();
		}
	}
	
	public void disableIAPSWindow() {
		panelScript.disableIAPs();
	}
	
	public void updateTechnologyCounters(int [] counters) {
		
		for (int t = 0; t < draggedTechnologyButtons.Length;t++) {
			// counters is indexed by each button's TechnologyType value, so it needs an entry for
			// every type in use. A button whose type value is 2 reads counters[2].
			draggedTechnologyButtons[t].updateValue(counters[(int)draggedTechnologyButtons[t].itemType]);
		}
	}
}
