/*
 * Tracks server round-trip time: Update sends a PING every 5 seconds, or every 60 while a reply is
 * pending, and Pong, on reply, blends the elapsed seconds into thisServerAvgPing and shows it in
 * milliseconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvgPing : MonoBehaviour {

	public static AvgPing self{ get; private set; }
	
	public static float thisServerAvgPing;
	
	float lastPingTime = 0;
	bool waitingForPing = false;
	
	public Text pingText;
	
	void Awake () {
		self = this;
	}
	
	public static void Pong(){
		
		if(self != null){

			float pingResult = Time.time - self.lastPingTime;

			// Each sample gets half weight: an average of 0.1 and a sample of 0.3 give 0.2.
			thisServerAvgPing = Mathf.Lerp(thisServerAvgPing, pingResult, 0.5f); // Lerp the avgping value
			
			self.pingText.text = Mathf.Round(thisServerAvgPing * 1000).ToString();
			
			self.lastPingTime = Time.time;
			self.waitingForPing = false;

		}
		
	}
	
	void Update () {
		float rate = waitingForPing ? 60 : 5; // Figure out the ping rate
		
		if(Time.time - lastPingTime > rate){ // Send ping event
			lastPingTime = Time.time;
			
			if(Socket.Send(Socket.SendAction.PING)) // Ping the server
				waitingForPing = true;
			
		}
		
	}
	
}
