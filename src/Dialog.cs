using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class Dialog : MonoBehaviour {

	private static bool isDialoging = false; // Is a dialog being shown already
	private System.Action<int> callback;     // Callback that should be called when a dialog button is pressed
	public Text message;                     // The dialog message to display
	public CanvasGroup alphaGroup;           // The whole canvasgroup for the dialog which will be used for fading
	public Transform buttonsParent;          // Parent of the dialog buttons
	public GameObject buttonTemplate;        // When showing a dialog this button will be copied for each button
	private float alphaTimer = 0;            // The current fade alpha
	private int alphaTimerDirection = 1;     // Is the dialog fading in/out

	/// <summary>
	/// Shows a dialog message via a callback
	/// Callback returns the button id that was pressed
	/// </summary>
	/// <param name="text">The message to be displayed</param>
	/// <param name="buttons">List of buttons as strings (The first one will be the "OK" button if set to null)</param>
	/// <param name="cb">Callback when a button is pressed which returns the button id</param>
	public static void ShowDialog(string text = "", string[] buttons = null, System.Action<int> cb = null){
		
		// Only one dialog may exist at a time; extra requests are dropped, not queued, and their
		// callbacks never run.
		if(isDialoging) // Is a dialog already showing?
			return;
		
		// Set before instantiating so a re-entrant call during setup is also rejected.
		isDialoging = true; // Change isDialoging status
		
		GameObject g = (GameObject)GameObject.Instantiate(Objects.self.dialogPrefab); // Instantiate a dialog
		Dialog d = g.GetComponent<Dialog>();
		
		d.callback = cb; // Set callback
		
		d.SetText(text); // Show the message
		
		// With no buttons given, a single "Ok" button gets id 0.
		if(buttons == null) // Set the default button
			buttons = new string[]{"Ok"};
		
		
		d.SetButtons(buttons);
		
	}
	
	/// <summary>
	/// Sets the text for the dialog
	/// </summary>
	public void SetText(string text){
		
		message.text = text;
		
	}
	
	/// <summary>
	/// Sets the buttons for the dialog
	/// </summary>
	/// <param name="buttons">List of buttons as strings</param>
	public void SetButtons(string[] buttons){
		
		int id = 0; // The button id
		
		foreach(string buttonText in buttons){

			GameObject g = null;
			
			// The template itself becomes button 0, so no spare copy remains; SetButtons must only
			// be called once per dialog.
			if(id == 0){
				
				g = buttonTemplate; // Use the first button as an actual button
				
			}else{
				
				g = (GameObject)Instantiate(buttonTemplate); // Add a new button for this
				// Clones keep the template's scale only after this reset, since reparenting can
				// change local scale.
				g.transform.parent = buttonsParent;
				g.transform.localScale = Vector3.one;
				
			}
			
			// Ids follow array order, so the callback receives the index into the buttons array.
			g.GetComponent<DialogButton>().buttonId = id;
			
			Text t = g.transform.GetChild(0).gameObject.GetComponent<Text>();
			
			t.text = buttonText;
			
			id++;
			
		}
		
	}
	
	/// <summary>
	/// Called when a dialog button is pressed with that button's id
	/// </summary>
	/// <param name="pressedButtonId">The button id</param>
	public void DoCallback(int pressedButtonId){
		
		// A press while the dialog fades out is ignored, so the callback runs only once.
		if(alphaTimerDirection == -1)
			return;
		
		// Cleared before the callback so the callback can open a new dialog immediately.
		isDialoging = false; // Dialog is no longer showing
		
		if(callback != null)
			callback(pressedButtonId); // Do the actual callback
		
		// The old dialog still fades out while any new one fades in.
		alphaTimerDirection = -1; // Fade the dialog back out
	}
	
	void Update(){
		
		if(alphaTimerDirection != 0){ // Fade dialog
			
			// Fades over about 0.2 seconds in either direction.
			alphaTimer += Time.deltaTime * 5f * alphaTimerDirection; // Update the fade value
			
			if(alphaTimerDirection == 1 && alphaTimer > 1){ // Fade in stop
				
				alphaTimer = 1;
				alphaTimerDirection = 0;
				
			}
			
			alphaGroup.alpha = alphaTimer; // Set the fade value
			
			// Destroyed only once alpha drops below zero, after one last transparent frame.
			if(alphaTimerDirection == -1 && alphaTimer < 0){ // Fade out destroy
				
				Destroy(gameObject);
				
			}
		}
		
	}
	
}
