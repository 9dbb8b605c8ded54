using UnityEngine;
using UnityEngine.UI;

public class HeartUI : MonoBehaviour {

	RectTransform filledRect; // The filled rect transform which will be animated when the heart is lost
	Image filledImg; // The image component which holds the filled heart sprite

	AnimationCurve animatinoHeightCurve; // The curve in which the hearts will be displayed (X - Time, Y - The height of the heart on that point in time)

	bool isAnimating = false; // Is the filled heart currently being animated
	float animationTimer = 0; // How far into the animation
	
	
	/// <summary>
	/// Initializes the specified components
	/// </summary>
	/// <param name="filledTex">A sprite of a filled heart</param>
	/// <param name="emptyTex">A sprite of an empty heart</param>
	/// <param name="animatinoHeightCurve">An animation curve for how the filled heart will appear when its lost</param>
	public void Init(Sprite filledTex, Sprite emptyTex, AnimationCurve animatinoHeightCurve){
		
		this.animatinoHeightCurve = animatinoHeightCurve; // Init what we can
		
		Image bg = gameObject.AddComponent<Image>(); // Add background image
		bg.sprite = emptyTex;
		
		transform.localScale = Vector3.one;
		
		GameObject g = new GameObject("filled"); // Add filled heart image
		g.transform.parent = transform;
		
		// Add and get settings
		
		filledImg = g.AddComponent<Image>();
		filledImg.sprite = filledTex;
			
		filledRect = g.GetComponent<RectTransform>();
		filledRect.anchorMin = Vector2.zero;
		filledRect.anchorMax = Vector2.one;
		
		filledRect.anchoredPosition = Vector2.zero;
		filledRect.sizeDelta = Vector2.zero;
		
		g.transform.localScale = Vector3.one;
		
	}
	
	/// <summary>
	/// Sets the filled state of the heart. Setting to false will start an animation showing how the filled heart "leaves" the background heart
	/// </summary>
	/// <param name="filled">If the heart should be set to filled</param>
	/// <param name="immediate">If the heart should be changed to its final stage without an animation</param>
	public void Set(bool filled, bool immediate = false){
		
		// Immediate mode sets the end state: timer 0 is fully shown, 1 is gone.
		if(immediate){ // Set in an instant
			isAnimating = false;
			animationTimer = filled ? 0 : 1;
		}else{ // Animate the transition
			
			if(filled){
				isAnimating = false;
				animationTimer = 0;
			}else{
				// The timer keeps its value, so calling this again on an emptying heart does not
				// restart it.
				isAnimating = true;
			}
			
		}
		
		UpdateAnimation(); // Update animation position
	}
	
	void Update(){
		
		if(isAnimating){ // Add to animation progress
			
			// The loss animation lasts one second.
			animationTimer += Time.deltaTime;
			
			if(animationTimer > 1){ // End animation
				isAnimating = false;
				animationTimer = 1;
			}
			
			UpdateAnimation(); // Update animation position
			
		}
		
	}
	
	void UpdateAnimation(){ // Update animation position
		
		// At timer 1 the heart has drifted 20 units left and sits at the curve's end height times
		// 30.
		filledRect.anchoredPosition = new Vector2(Mathf.Pow(animationTimer, 2) * -20, animatinoHeightCurve.Evaluate(animationTimer) * 30); // Height is based on a animation curve
		// Fully transparent at timer 1.
		filledImg.color = new Color(1, 1, 1, 1 - animationTimer); // Alpha fades out linearly
		
	}
	
}
