/*
 * Clears the block lists, then loads the Login scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameEnd : MonoBehaviour {

	public static void OnGameEnd(){

		BlockManager.ClearBlockLists();
		
		SceneManager.LoadScene("Login"); // Goto login screen
	}
	
}
