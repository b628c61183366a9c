// Plain stand-ins for the advert and offer-wall services (RevMob, ChartBoost, MoPub, Tapjoy).
// They print what they were asked and deliver nothing: no advert is ever cached and no offer
// pays.
using System.Collections.Generic;
using UnityEngine;

public class RevMob
{
	public static RevMob Start(Dictionary<string, string> appIds) {
		Debug.Log("[RevMob stand-in] session started");
		return new RevMob();
	}

	public void ShowFullscreen() { Debug.Log("[RevMob stand-in] fullscreen advert asked for"); }
	public void ShowPopup() { Debug.Log("[RevMob stand-in] popup advert asked for"); }
}

public static class ChartBoostAndroid
{
	public static void init(string appId, string appSignature) { Debug.Log("[ChartBoost stand-in] initialised"); }
	/// <summary>
	/// Always false here, so no interstitial ever counts as cached, whereas ChartBoost reports
	/// whether one has been cached for the location.
	/// </summary>
	public static bool hasCachedInterstitial(string location) { return false; }
	public static void cacheInterstitial(string location) { Debug.Log("[ChartBoost stand-in] interstitial cache asked for"); }
	public static void showInterstitial(string location) { Debug.Log("[ChartBoost stand-in] interstitial asked for"); }
	public static void cacheMoreApps() { Debug.Log("[ChartBoost stand-in] more-apps cache asked for"); }
	public static void showMoreApps() { Debug.Log("[ChartBoost stand-in] more-apps asked for"); }
}

public enum MoPubAdPlacement { TOP, BOTTOM }

public static class MoPubAndroid
{
	public static void createBanner(string adUnitId, MoPubAdPlacement placement) {
		Debug.Log("[MoPub stand-in] banner created at " + placement);
	}

	public static void destroyBanner() { Debug.Log("[MoPub stand-in] banner destroyed"); }
}

public class TapjoyManager : MonoBehaviour
{
	public void showOffers(MonoBehaviour gui) { Debug.Log("[Tapjoy stand-in] offer wall opened"); }
	public void getTapPoints() { Debug.Log("[Tapjoy stand-in] tap points asked for: 0"); }
}
