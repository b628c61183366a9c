/*
 * Shows a unit's stats panel: showInfoForUnit fills energy, icon, colored indicators and
 * per-unit-type factor labels, and showPanel brings the panel in and schedules its own dismissal.
 * Visuals are changed by instantiating a prefab at the placeholder's position, reparenting it and
 * destroying the placeholder. After the timeout the panel is dismissed, and half a second later
 * the hide handler runs and the object is destroyed. hidePanel dismisses and destroys directly
 * without calling the handler, and isHidden stops a later timeout from dismissing again or calling
 * the handler.
 */
using UnityEngine;
using System.Collections;

public class UnitInfoPanel : MonoBehaviour {
	public GameObject[] greenIndicatorsPrefabs;
	public GameObject[] redIndicatorsPrefabs;
	
	public GameObject[] indicators;
	public GameObject iconObject;
	public SpriteText[] indicatorsLabels;
	
	public EnergyObject energy;

	private OnDialogHidden onHide = null;
	private bool isHidden = false;
	
	public void showInfoForUnit(MapUnitGroup mgr) {
		
		//energy value
		energy.setValue(mgr);
		
		//unit icon
		if(mgr.unitData.unitIconPrefabs.Length > 1) {

			// The icon prefab is picked by the player's color index, and only when more than one
			// prefab exists.
			GameObject newIconObj = (GameObject)Object.Instantiate(mgr.unitData.unitIconPrefabs[(int)mgr.playerColor], 
				iconObject.transform.position, 
				iconObject.transform.rotation);
			
			newIconObj.transform.parent = iconObject.transform.parent;
			newIconObj.transform.localScale = iconObject.transform.localScale;
			Object.Destroy(iconObject);
			iconObject = newIconObj;
		}
		
		//indicators
		GameObject[] colorPrefabs;
		// Indicator colors are inverted: a red unit gets green indicators and any other color gets
		// red ones.
		if(mgr.playerColor == PlayerColor.RED) {
			//inverse colors
			colorPrefabs = greenIndicatorsPrefabs;
		} else {
			colorPrefabs = redIndicatorsPrefabs;
		}
		
		for (int i=0; i<indicators.Length; i++) {
			GameObject newIndicator = (GameObject)Object.Instantiate(colorPrefabs[i], 
				indicators[i].transform.position, 
				indicators[i].transform.rotation);
			
			newIndicator.transform.parent = indicators[i].transform.parent;
			Object.Destroy(indicators[i]);
			indicators[i] = newIndicator;
		}
		
		//labels
		for(int i=0; i<indicatorsLabels.Length; i++) {
			// Label i shows the factor against the unit type whose enum value is i, so the labels
			// must follow UnitType order.
			indicatorsLabels[i].Text = string.Empty + mgr.getMultiplayedFactorAgainstUnitType((UnitType)i);
		}
	}
	
	public void showTempInfo() {
		GameObject[] colorPrefabs = redIndicatorsPrefabs;
		
		for (int i=0; i<indicators.Length; i++) {
			GameObject newIndicator = (GameObject)Object.Instantiate(colorPrefabs[i], 
				indicators[i].transform.position, 
				indicators[i].transform.rotation);
			
			newIndicator.transform.parent = indicators[i].transform.parent;
			Object.Destroy(indicators[i]);
			indicators[i] = newIndicator;
		}
		
	}
	
	public void hidePanel() {
		if(!isHidden) {
			isHidden = true;
			((UIPanel)GetComponent<UIPanel>()).Dismiss();
			Destroy(gameObject, 0.5f);
		}
	}
	
	public void showPanel(MapUnitGroup gr, float timeout, OnDialogHidden handler) {
		this.onHide = handler;
		showInfoForUnit(gr);
		((UIPanel)GetComponent<UIPanel>()).BringIn();
		
		StartCoroutine(scheduledHide(timeout));
	}
	
	IEnumerator scheduledHide(float timeout) {
		yield return new WaitForSeconds(timeout);
		
		if(!isHidden) {
			((UIPanel)GetComponent<UIPanel>()).Dismiss();
			StartCoroutine(scheduledHandleAndDestroy());
		}
	}
	
	IEnumerator scheduledHandleAndDestroy() {
		yield return new WaitForSeconds(0.5f);
		
		if(!isHidden) {
			isHidden = true;
			onHide();
		}
		if(enabled)	//if not destroyed by the other panel
			Destroy(gameObject);
	}
	
}
