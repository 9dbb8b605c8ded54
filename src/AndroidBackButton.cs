using UnityEngine;

public class AndroidBackButton : MonoBehaviour {

	public static bool askConfirmation = true;
	
	void Update(){
		if(Input.GetKeyDown(KeyCode.Escape)){
			// Go back to the login screen
			ShowDialogOrBackToLogin();
		}
	}
	
	public static void ShowDialogOrBackToLogin(){
		
		// When false, escape leaves immediately with no prompt.
		if(askConfirmation){ // Ask confirmation
			
			Dialog.ShowDialog("Are you sure you want to\nexit to the main menu?", new string[]{ "Yes", "No" }, delegate(int pressedButtonId) {
				// Dialog callback
				
				if(pressedButtonId == 0) // Pressed the yes button
					BackToLogin();
				
			});
			
		}else{ // Already confirmed
			BackToLogin();
		}
		
	}

	private static void BackToLogin(){

		// Set before the transition so code reacting to the socket closing treats it as a normal
		// exit.
		MyDeath.closedBecauseOfDeath = true;

		Transition.DoTransition(delegate (){
			// Do transition animation thing and go back to login when its fullscreen

			Transition.Pause();
		
			// Close socket
			if(Socket.self != null)
				Socket.self.Close();
		
			// Runs only once the transition covers the screen, so the scene change is hidden.
			GameEnd.OnGameEnd(); // Game end actions

		}, null);
	}
}
