/*
 * Shows a unit's energy as a stripe that follows the unit on the GUI layer. While shown, Update
 * moves it to the position GUIController computes and sizes the stripe to current/max energy times
 * the width it had before any scaling. When the unit reference becomes null, it dismisses itself
 * and is destroyed after energyObjectDestroyTimeout.
 */
using UnityEngine;

public class EnergyObject : MonoBehaviour {
	protected float fullEnergyWidth;
	protected MapUnitGroup mapUnit;
	public UIButton energyStripe;
	protected GUIController guiController;
	protected UIPanel energyPanel;
	
	protected bool shown;

	protected float energyObjectDestroyTimeout = 0.5f;

	
	private float getFactor() {
		return mapUnit.getCurrentEnergy() / mapUnit.getMaxEnergy();	
	}
	
	public void showEnergyIndicator(GUIController guiCont, MapUnitGroup un) {
		guiController = guiCont;
		mapUnit = un;
		fullEnergyWidth = energyStripe.width;
		float factor = getFactor();
		energyStripe.width = factor;
		
		energyPanel = GetComponent<UIPanel>();
		energyPanel.BringIn();
		shown = true;
	}
	
	public void setValue(MapUnitGroup un) {
		mapUnit = un;
		// The full width is read only while the stripe has not been scaled yet.
		if(!shown)
			fullEnergyWidth = energyStripe.width;
		float factor = getFactor();
		energyStripe.width = factor;
		// Example: 30 of 60 energy with a full width of 2 gives a stripe 1 wide.
		energyStripe.SetSize(factor*fullEnergyWidth,energyStripe.height);
		shown = true;
	}
	
	public void hideIndicator() {
		energyPanel.Dismiss();
		// Clearing shown stops Update, so the dismissal and the scheduled destroy happen only
		// once.
		shown = false;
		Destroy(gameObject,energyObjectDestroyTimeout);
	}
	
	protected void updatePosition() {
		if (mapUnit != null) {
			if (guiController != null) {
				transform.position = guiController.getEnergyIndicatorPosition(mapUnit);
			}
		}
		else {
			if (guiController != null) {
				hideIndicator();	
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (shown) {
			updatePosition();
			float factor = getFactor();
			energyStripe.SetSize(factor*fullEnergyWidth,energyStripe.height);
		}
	}
}
