/*
 * Pops up a "+$" amount label that rises on its panel, then dismisses it and destroys the object
 * after a delay; showValue starts the rise and a coroutine that handles the dismissal.
 */
using UnityEngine;
using System.Collections;

public class MoneyLabel : MonoBehaviour {

	public SpriteText labelTxt;
	protected float labelTime=2.0f;
	private float height=3.0f;
	
	public void showValue(int val, Vector3 poss) {
		labelTxt.Text = "+$"+val;
		UIPanel pan=GetComponent<UIPanel>();
		// The rise target is three units above the label's current local position.
		pan.transitions.list[0].animParams[2].vec=(transform.localPosition+Vector3.up*height);
		pan.transitions.list[0].animParams[2].vec2=(transform.localPosition+Vector3.up*height);
		pan.BringIn();
		StartCoroutine(hidePanel(labelTime));
	}

	IEnumerator hidePanel ( float tt )
	{
		yield return new WaitForSeconds(tt);
		UIPanel pan=GetComponent<UIPanel>();
		pan.transitions.list[2].animParams[1].vec=(transform.localPosition+Vector3.up);
		pan.transitions.list[2].animParams[1].vec2=(transform.localPosition+Vector3.up);
		pan.Dismiss();
		// The one-second delay lets the dismiss transition play before the object is removed.
		Destroy(gameObject,1.0f);
	}

	void Start () {
	
	}
	
	void Update () {
	
	}
}
