/*
 * Shows the last game's death stats on the login screen, one line every two seconds with a fade.
 * ParseDeathStats fills static fields from a server packet, so the values outlive the game scene.
 * The object stays hidden until such a packet has arrived.
 */
using UnityEngine;
using UnityEngine.UI;

public class LastGameStats : MonoBehaviour {
	public Text statText;
	static bool didReceiveStats = false;
	float timer = 0;
	int counter = 0;
	static float no1Time = 0;
	static string killer;
	static int kills = 0;
	static float alive;
	static int blocks = 0;
	static int lbRank = 0;

	void Start() {
		SetActiveIfAvailable(true);
	}

	public void SetActiveIfAvailable(bool active) {
		gameObject.SetActive(didReceiveStats && active);
	}

	void Update() {
		timer += Time.deltaTime;
		float timeShown = timer / 2;
		// timer / 2 runs from 0 to 1 over each two-second slot, and past 1 the next slot is
		// picked. An empty slot bumps counter, so the following if shows the next one in the same
		// frame; time alive (3) has no empty case.
		if (timeShown > 1) {
			timer = 0;
			counter++;
			if (counter > 5) {
				counter = 0;
			}
			if (counter == 0) {//no1 time
				if (no1Time <= 0) {
					counter++;
				}else{
					statText.text = Util.ParseTimeToString(no1Time) + " on #1";
				}
			}
			if (counter == 1) {//your killer
				if (killer == null || killer.Trim() == string.Empty) {
					counter++;
				}else{
					statText.text = "killed by " + WordFilter.Filter(killer);
				}
			}
			if (counter == 2) {//kills
				if (kills <= 0) {
					counter++;
				}else{
					string plural = (kills == 1) ? string.Empty : "s";
					statText.text = kills + " player" + plural + " killed";
				}
			}
			if (counter == 3) {//time alive
				statText.text = Util.ParseTimeToString(alive) + " alive";
			}
			if (counter == 4) {//blocks
				if (blocks <= 0) {
					counter++;
				}else{
					string plural = (blocks == 1) ? string.Empty : "s";
					statText.text = blocks + " block" + plural + " captured";
				}
			}
			if (counter == 5) {//lb rank
				if (lbRank <= 0) {
					// Starts over before slot 0, with this slot's time up, so slot 0 is shown on the
					// next frame.
					counter = -1;
					timer = 2;
				}else{
					statText.text = "#" + lbRank + " highest rank";
				}
			}
		}
		Color textColor = Color.white;
		// Alpha is 0 at both ends of a slot and 5 in the middle, passing 1 at timeShown 0.1 and
		// 0.9, so the text fades over the first and last 0.2 seconds.
		textColor.a = 5 - Mathf.Abs((timeShown - 0.5f) * 5 * 2);
		statText.color = textColor;
	}

	/// <summary>
	/// Needs at least 18 bytes: blocks, kills, rank, time alive and time on #1 at fixed offsets,
	/// then a killer type, and for type 1 the name as UTF-8 to the end. An unknown type, a missing
	/// name or a failed decode leaves killer empty, so its slot is skipped.
	/// </summary>
	public static void ParseDeathStats(byte[] data) {
		//data[0]: identifier
		didReceiveStats = true;
		blocks = Util.BytesToInt(new byte[] { data[1], data[2], data[3], data[4] });//4 bytes
		kills = Util.BytesToInt(new byte[] { data[5], data[6] });//2 bytes
		lbRank = Util.BytesToInt(new byte[] { data[7], data[8] });//2 bytes
		alive = Util.BytesToInt(new byte[] { data[9], data[10], data[11], data[12] });//4 bytes
		no1Time = Util.BytesToInt(new byte[] { data[13], data[14], data[15], data[16] });//4 bytes
		int killerType = data[17];//1 byte
		killer = string.Empty;
		switch (killerType) {
			case 1://player
				if(data.Length > 18){
					string name = string.Empty;
					try {
						name = System.Text.Encoding.UTF8.GetString(data, 18, data.Length - 18);
					}catch(System.Exception e) {
						//check if it's an exception related to decoding and ignore it.
						if (e is System.ArgumentException || e is System.Text.DecoderFallbackException) {
							Debug.Log("error decoding player name " + e);
						}else{
							throw;
						}
					}
					killer = name;
				}
				break;
			case 2://wall
				killer = "the wall";
				break;
			case 3://self
				killer = "yourself";
				break;
		}
	}
}
