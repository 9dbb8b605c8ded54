using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HeartsUI : MonoBehaviour {

	public Sprite filledTex; // Texture sprite for a filled heart
	public Sprite emptyTex; // Texture sprite for an empty heart
	public AnimationCurve animatinoHeightCurve; // The height of the heart when dies
	
	List<HeartUI> lives = new List<HeartUI>(); // The list of currently showing hearts

	/// <summary>
	/// Sets the count for the shown hearts
	/// </summary>
	/// <param name="current">Lives left</param>
	/// <param name="total">Lives total</param>
	public void SetCount(int current, int total){
				
		int pastCount = lives.Count;
		
		// This code adds hearts when needed
		for(int i = 0; i < total - pastCount; i++){
			
			GameObject g = new GameObject("heart");
			g.transform.parent = transform;
			
			HeartUI h = g.AddComponent<HeartUI>();
			h.Init(filledTex, emptyTex, animatinoHeightCurve);
			
			lives.Add(h);
			
			// New hearts start in their final state without animating.
			h.Set(current > pastCount + i, true); // Update filled / empty in instant mode
			
		}
		
		// This code removes unnessesary hearts
		for(int i = pastCount-1; i >= total; i--){
			
			HeartUI h = lives[i];
			
			lives.Remove(h);
			
			Destroy(h.gameObject);
			
		}
		
		// Update the remaining heart UIs with an animation if needed
		for(int i = 0; i < lives.Count; i++) {
			
			var h = lives[i];
			
			// Only hearts turning empty animate; filled ones reset at once.
			h.Set(current > i);
			
		}
		
	}
	
}
