using UnityEngine;

public class Honk : MonoBehaviour {

	static float honkStartTime = 0; // The time the honk started (When the space button was pressed and held)
	/// <summary>
	/// Honks are blocked until this time, which is the previous honk's end.
	/// </summary>
	static float lastHonkTime = 0; // The time since the last honk. The next honk wont happen before this time is over

	float timer = 0; // How far into the honk ity is
	float maxTime; // Honk duration
	Material mat; // The material for the honk disc
	
	public static GameObject Create(GameObject player, float time, Color color){
		
		GameObject g = new GameObject("Honk"); // Create the honk gameobject
		g.transform.parent = player.transform; // Player is now the parent of this honk

		g.transform.localPosition = Vector3.back * 2.5f; // Set position and size
		g.transform.localScale = Vector3.zero;
		
		Honk h = g.AddComponent<Honk>();
		h.maxTime = time;
		
		MeshFilter mFilter = g.AddComponent<MeshFilter>();
		mFilter.mesh = Meshes.squareMesh; // Add a mesh filter with a normala rectangular mesh
			
		MeshRenderer rend = g.AddComponent<MeshRenderer>();
		rend.material = new Material(Materials.self.honkMat); // Add material
		rend.material.color = color; // Set color
		
		h.mat = rend.material;
		
		return g;
	}
	
	/// <summary>
	/// Called when the person hittingspace down
	/// </summary>
	public static void HonkStart(){
		
		honkStartTime = Time.time;
		
	}
	
	/// <summary>
	/// Called when releasing space
	/// </summary>
	/// <param name="forceTime">Overrides the time of the honk. Otherwise the honk time is based on how long the person is holding space</param>
	public static void HonkEnd(float forceTime = -1f){
		
		float time = Time.time; // Calculate the time passed
		
		// A release before the previous honk has ended is ignored entirely.
		if(time > lastHonkTime){ // Check if honk time has already passed

			float timePassed;

			if(forceTime > 0)
				timePassed = forceTime;
			else
				timePassed = time - honkStartTime;
			
			// Held longer than a second still counts as one second.
			timePassed = Mathf.Clamp01(timePassed); // Make sure the honk isnt longer than 1 second
			
			lastHonkTime = time + timePassed; // Set honk time after timePassed in seconds

			// One second maps to 255, e.g. 0.5 s held gives 127.
			timePassed *= 255; // Count the seconds into number from 0-255
			timePassed = Mathf.Floor(timePassed); // Round down

			Socket.Send(Socket.SendAction.HONK, new SendDataItem((int)timePassed, 1)); // Send the honk time to the server
			
			// The local effect lasts at least 70, even for a very short tap.
			LocalPlayerMovement.myPlayer.DoHonk(Mathf.Max(70, timePassed)); // Do the local players honk locally
			
		}
		
	}
	
	void Update(){
		
		// Duration uses the same 0-255 per second units as the honk time.
		timer += Time.deltaTime * 255; // Count the timer on 0-255 ms format
		
		if(timer > maxTime){ // Honk has ended
			Destroy(gameObject);
		}
		
		Color col = mat.color;
		col.a = Mathf.Clamp01(Mathf.InverseLerp(maxTime, 0, timer)); // Set fade style
		mat.color = col;
		
		// Starts at 1.2 and grows 0.02 per unit, e.g. 255 units gives 6.3.
		transform.localScale = Vector3.one * (1.2f + timer * 0.02f); // Set scale
		
	}
	
	void OnDestroy(){
		
		Destroy(mat); // The material was made for this honk alone
		
	}
	
}
