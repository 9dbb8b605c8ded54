/*
 * Keeps the list of players and creates them on demand. GetPlayer returns the player with a given
 * id or builds, registers and returns a new one, linking id 0 to LocalPlayerMovement. RemovePlayer
 * destroys and unlists every entry with that id.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerManager : MonoBehaviour {
	
	static List<Player> players = new List<Player>();

	/// <summary>
	/// Replaces the static list, dropping references to players from an earlier instance without
	/// destroying them.
	/// </summary>
	void Awake () {
		players = new List<Player>();
	}

	public enum PlayerLists {
		Game,
	}
	public static Player GetPlayer (int id, PlayerLists fromList = PlayerLists.Game) {

		//get list
		List<Player> fPlayers;
		switch (fromList) {
			case PlayerLists.Game:
				fPlayers = players;
				break;
			default:
				return null;
		}

		//check if has player
		foreach (Player player in fPlayers) {
			if (player.id == id) {
				return player;
			}
		}

		//doesn't have player, so create it
		GameObject newPlayerGO = new GameObject("player");
		Player newPlayer = newPlayerGO.AddComponent<Player>();
		newPlayer.Create(id);
		fPlayers.Add(newPlayer);

		//set ref on localplayermovement
		if (newPlayer.isMyPlayer) {
			LocalPlayerMovement.myPlayer = newPlayer;
		}

		return newPlayer;
	}

	public static void RemovePlayer (int id) {
		//remove from all lists
		for (int i = players.Count-1; i >= 0; i--) {
			Player player = players[i];
			if (id == player.id) {
				player.Remove();
				players.RemoveAt(i);
			}
		}
	}

}
