/*
 * Passes its buttonId to the owning Dialog's DoCallback when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogButton : MyUIButton {

	public int buttonId;
	public Dialog parentScript;
	
	public override void OnClick() {
		
		parentScript.DoCallback(buttonId);
		
	}
	
}
