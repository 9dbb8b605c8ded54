// Jobs of the Teams mode: the lobby, the team game and copying the team url, with a second member
// played by a plain websocket client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using StandInServers;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebSocketSharp;
using Xunit;

/// <summary>
/// Tests drive the app through the Teams lobby, with other team members played by a websocket
/// client that sends one action byte followed by UTF-8 text and stores every packet it receives.
/// Each test first calls OpenLobby, which waits until the app is host with a 7-character share url.
/// It then checks the screen text, the Start button state, what the member received and what the
/// game socket sent.
/// </summary>
[Collection("app")]
public class TeamTests {
	/// <summary>
	/// Another player in the team, on its own websocket.
	/// </summary>
	class Member : IDisposable {
		WebSocket ws = new WebSocket("ws://127.0.0.1:7999/teamServer");
		/// <summary>
		/// Filled on the websocket's own thread by OnMessage, so every read and write takes this
		/// lock.
		/// </summary>
		List<byte[]> got = new List<byte[]>();

		public Member(string teamId, string name) {
			ws.OnMessage += (sender, e) => {
				lock (got) {
					got.Add(e.RawData);
				}
			};
			ws.Connect();
			// Sent right after Connect, with the team id before the name.
			Send(TeamSockets.SendAction.REQUEST_TEAM_ID, teamId);
			Send(TeamSockets.SendAction.MY_USERNAME, name);
		}

		public void Send(TeamSockets.SendAction action, string text) {
			ws.Send(new[] { (byte)action }.Concat(Encoding.UTF8.GetBytes(text)).ToArray());
		}

		public string Got(TeamSockets.ReceiveAction action) {
			lock (got) {
				// Takes the newest packet whose first byte matches the action; if none has arrived
				// yet, Got returns null, so callers can poll it.
				byte[] packet = got.LastOrDefault(p => p[0] == (byte)action);
				return packet == null ? null : Encoding.UTF8.GetString(packet, 1, packet.Length - 1);
			}
		}

		public void Dispose() {
			ws.Close();
		}
	}

	static void OpenLobby() {
		App.Start();
		App.ServersReady();
		App.Do("name bob");
		App.Do("press Normal");
		App.Until(() => TeamsUI.isHost && TeamsUI.shareUrl.Length == 7, "the team lobby");
	}

	static string TeamId {
		// Drops the first character of the 7-character share url, leaving a 6-character team id.
		get { return TeamsUI.shareUrl.Substring(1); }
	}

	[Fact]
	public void TheTeamsLobbySharesAUrlListsThePlayersAndLetsTheHostStart() {
		OpenLobby();
		Assert.Contains("Url: blockgame.example/#team-a" + TeamId, App.Screen);
		Assert.Contains("ShareText: Share this url with your\nfriends to create a team.", App.Screen);
		var join = UnityEngine.Object.FindObjectsOfType<JoinButton>().Single();
		Assert.True(join.disabled);
		using (new Member(TeamId, "dave")) {
			App.Until(() => !join.disabled, "Start for two players");
		}
		// Leaving the using block closed the first member's socket, so Start must turn disabled
		// again.
		App.Until(() => join.disabled && App.Screen.Contains("ShareText: Share this url"), "the host alone again");
		using (var carol = new Member(TeamId, "carol")) {
			App.Until(() => !join.disabled, "Start for two players");
			Assert.Contains("player-0: bob", App.Screen);
			Assert.Contains("player-2: carol", App.Screen);
			Assert.Contains("ShareText: Click Start to start the game.", App.Screen);
			App.Do("team The Team");
			App.Until(() => carol.Got(TeamSockets.ReceiveAction.SET_TEAM_USERNAME) == "The Team", "the team name");
			App.Do("press Teams");
			App.Until(() => carol.Got(TeamSockets.ReceiveAction.REMOVE_PLAYER) != null, "the lobby to close");
			Assert.False(TeamSockets.connected);
		}
	}

	[Fact]
	public void StartTakesEveryMemberIntoTheChosenLobby() {
		OpenLobby();
		using (var carol = new Member(TeamId, "carol")) {
			App.Until(() => !UnityEngine.Object.FindObjectsOfType<JoinButton>().Single().disabled, "Start for two players");
			App.Do("team The Team");
			App.Do("press Start");
			App.Until(() => App.GameGot().Contains(Socket.SendAction.READY), "the team game");
			// Skips the action byte and reads 7 bytes: the letter "a" plus the 6-character team
			// id.
			Assert.Equal("a" + TeamId, Encoding.UTF8.GetString(App.LastGot(Socket.SendAction.MY_TEAM_URL), 1, 7));
			// Reads 8 bytes after the action byte, the length of "The Team".
			Assert.Equal("The Team", Encoding.UTF8.GetString(App.LastGot(Socket.SendAction.SET_TEAM_USERNAME), 1, 8));
			Assert.NotNull(carol.Got(TeamSockets.ReceiveAction.GAME_START));
			Assert.Equal("Game", SceneManager.GetActiveScene().name);
		}
	}

	[Fact]
	public void TheCopyButtonPutsTheTeamUrlOnTheClipboard() {
		OpenLobby();
		App.Do("press Copy");
		Assert.Equal("http://blockgame.example/#team-a" + TeamId, StandIn.clipboard);
	}
}
