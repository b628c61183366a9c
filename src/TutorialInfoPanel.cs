using UnityEngine;

/// <summary>
/// Shows the unit info panel on this object with the default indicators for the tutorial.
/// </summary>
public class TutorialInfoPanel : MonoBehaviour {

	// Use this for initialization
	void Start () {
		UnitInfoPanel panel = GetComponent<UnitInfoPanel>();
		panel.showTempInfo();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
