/*
 * Represents one in-app product row: setToBuy stores the product index and owning shop and writes
 * both labels, and the button later calls performBuy, which passes that index back to the shop.
 */
using UnityEngine;

public class InAppPurchaseOption : MonoBehaviour {
	public SpriteText inGameDolarsLabel;
	public SpriteText realMoneyText;
	public int productIndex;
	protected ShopPanelScript shopScript;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void setToBuy(int productInd, int inGameValue, float moneyValue, string currencySign, ShopPanelScript shopScr)
	{
		productIndex = productInd;
		shopScript = shopScr;
		
		inGameDolarsLabel.Text = "$" +  inGameValue + " DRAW WARS DOLLARS";
		realMoneyText.Text = "FOR " + currencySign + " "+ moneyValue;
	}
	
	/*called from button*/
	public void performBuy() {
		shopScript.performBuyInApp(productIndex);
	}
}
