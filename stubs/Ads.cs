// Stand-in for the ad service, compiled with the game: each call logs and no ad shows.
using UnityEngine;
using galvaro.servers;

public class Ads {
	public static void Request() {
		Debug.Log("ads: request");
	}

	public static void ShowAd() {
		Debug.Log("ads: show ad");
	}

	public static void Nvm() {
		Debug.Log("ads: no ad this time");
	}

	public static void ShowBanner() {
		Debug.Log("ads: show banner");
	}

	public static void HideBanner() {
		Debug.Log("ads: hide banner");
	}

	public static void ParseAdData(MobileAdData data) {
		Debug.Log("ads: ad data");
	}
}
