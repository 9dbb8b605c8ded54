using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class CamControls : MonoBehaviour {

	const float BLOCKS_ON_SCREEN = 1100; // Amount of total blocks to appear on the screen at once
	const float MAX_ZOOM = 430; // Cant zoom out farther than 430 "blocks" wide

	public static CamControls self{ get; private set; }
	
	Camera cam;

	bool camPosSet = false;
	Vector2 camTarget;
	Vector2 camPos;

	List<CamShakeForce> camShakeForces = new List<CamShakeForce>(); // A list of camera shake forces to apply
	
	int prevWidth = 0, prevHeight = 0; // The previous resolution
	
	void Awake(){
		self = this;
		
		cam = GetComponent<Camera>();
	}
	
	/// <summary>
	/// Zoom is recomputed only when the pixel size changes, not every frame.
	/// </summary>
	void Update(){
		// Update the cam zoom
		if(prevWidth != cam.pixelWidth || prevHeight != cam.pixelHeight){ // If the resolution has changed
			
			prevWidth = cam.pixelWidth;
			prevHeight = cam.pixelHeight;
			
			int max = Mathf.Max(prevWidth, prevHeight);
			
			// Pixels per block needed so the longer side shows at most 430 blocks.
			float widest = max / MAX_ZOOM;
			
			int f = prevWidth * prevHeight; // Figure out the amount of pixels on screen
			// Pixel area divided so roughly 1100 blocks fill the screen, e.g. 1920x1080 gives
			// about 1885 pixels per block.
			float p = f / BLOCKS_ON_SCREEN; // Number of pixels per block
			// sqrt(1885)/10 is about 4.34; the tenth matches the 0.05 factor below.
			float nWidth = Mathf.Sqrt(p) / 10; // If the screen width is exactly the same as the height, how many blocks would be on the screen's width
			
			// Taking the larger scale enforces the zoom-out limit on very wide or tall screens.
			float r = Mathf.Max(nWidth, widest);
				
			// E.g. height 1080 and r 4.34 give an orthographic size of about 12.4.
			cam.orthographicSize = 0.05f * prevHeight / r; // Set the cam orthographic size
			
		}
		
		// Update the cam shake
		Vector2 shake = Vector2.zero;
		float rotation = 0;
		
		// Iterates backwards so RemoveAt does not skip the next force.
		for(int i = camShakeForces.Count - 1; i >= 0; i--){ // Go though each event
			var camShakeForce = camShakeForces[i];
			
			// Timer runs at three units per second, so a shake lasts 8/3 seconds.
			camShakeForce.timer += Time.deltaTime * 3f; // Shake progress
			
			float progress = camShakeForce.timer;
			
			float shakeForceRotMul = 0; // Multiplier for the rotation shake
			float shakeForcePosMul = 0; // Multiplier for the position shake
			
			// Lerp multipliers
			if(progress < 1){
				shakeForceRotMul = Ease.Out(progress);
				shakeForcePosMul = Ease.InOut(progress);
			}else if(progress < 8){
				shakeForceRotMul = Ease.InOut(Mathf.InverseLerp(8, 1, progress));
				shakeForcePosMul = Ease.In(Mathf.InverseLerp(8, 1, progress));
			}else{
				// A removed force still adds this frame with both multipliers at zero, so it
				// contributes nothing.
				camShakeForces.RemoveAt(i);
			}
			
			shake.x += camShakeForce.amount.x * shakeForceRotMul; // Add initial shake
			shake.y += camShakeForce.amount.y * shakeForceRotMul;
			
			shake.x += camShakeForce.amount.x * Mathf.Cos(progress * 8) * 0.04f * shakeForcePosMul; // Add second shake (Rounded effect)
			shake.y += camShakeForce.amount.y * Mathf.Cos(progress * 7) * 0.04f * shakeForcePosMul;
			
			if(camShakeForce.doRotate) // Add the rotation
				rotation += Mathf.Cos(progress * 9) * 0.3f * shakeForcePosMul;
			
		}
		
		// Scaled down so SmoothLimit works on small values, then scaled back, capping combined
		// shakes.
		shake /= 80;
		
		shake = Util.SmoothLimit(shake); // Limit how hard the shake can go
		
		shake *= 80;		
		
		// Update the position
		
		camPos = Util.LerpT(camPos, camTarget, 0.03f);
		
		Vector3 pos = camPos + shake * 0.1f;
		// World y is flipped relative to game coordinates; HitLine flips the same way.
		pos.y *= -1;
		pos.z = -10;
		
		transform.position = pos;
		transform.rotation = Quaternion.Euler(0, 0, rotation);
		
	}
	
	/// <summary>
	/// Sets the target for the camera to lerp to
	/// </summary>
	/// <param name="target">Target position</param>
	public void SetTarget(Vector2 target){
		
		// The first target snaps the camera so it does not glide in from the origin.
		if(!camPosSet){
			camPos = target;
			camPosSet = true;
		}
		
		camTarget = target;
		
	}
	
	/// <summary>
	/// Starts a camera shake
	/// </summary>
	/// <param name="amount">Amount of shake on the x and y axis</param>
	/// <param name="doRotate">If the shake should also rotate the camera to add to the shake effect</param>
	public static void DoCamShake(Vector2 amount, bool doRotate = true){

		// Requires a live CamControls instance.
		self.camShakeForces.Add(new CamShakeForce(amount, doRotate));

	}
	
	/// <summary>
	/// Starts a camera shake for only one axis in the specified direction
	/// </summary>
	/// <param name="dir">Move, 0-Right, 1-Up, 2-Left, 3-Down, other-None</param>
	/// <param name="amount">Amount of shake</param>
	/// <param name="doRotate">If the shake should also rotate the camera to add to the shake effect</param>
	public static void DoCamShakeDir(int dir, float amount = 6, bool doRotate = true){
			
			Vector2 shake = Vector2.zero;

			// Mask shake to the direction it should act in
			switch(dir){
			case 0: // Right
				shake.x = amount;
				break;
			case 1: // Up
				shake.y = amount;
				break;
			case 2: // Left
				shake.x = -amount;
				break;
			case 3: // Down
				shake.y = -amount;
				break;
			}

			DoCamShake(shake, doRotate);
	}
	
}

public class CamShakeForce {
	
	public float timer = 0;
	
	public Vector2 amount{ get; private set; }
	
	public bool doRotate{ get; private set; }
	
	public CamShakeForce(Vector2 amount, bool doRotate){
		
		this.amount = amount;
		this.doRotate = doRotate;
		
	}
}
