// Jobs that start on the Login screen: opening the app, the name, joining, the out-of-date app, the
// skin button, links into the app, Patreon, play tracking, dialogs and a lost connection.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using StandInServers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("app")]
public class LoginTests {
	[Fact]
	public void OpeningTheAppShowsTheBuildTheSavedNameAndPingsTheServers() {
		// A saved name comes back into the field on opening, and IPv6 pings are waited for as well
		// as IPv4 ones.
		App.Start(prefs: new Dictionary<string, object> { { "name", "alice" } });
		App.ServersReady();
		App.Until(() => Servers.locations[0].pingTries6 >= 4, "the IPv6 pings");
		Assert.Contains("Version: build 40", App.Screen);
		Assert.Contains("NameField [alice]", App.Screen);
		Assert.Contains("/json/servers.2.json", HttpStandIn.Requests);
	}

	[Fact]
	public void ATypedNameIsSavedAndABlankOneIsNotSent() {
		App.Start();
		// Typing saves the name to preferences at once, before any Join.
		App.Do("name carol");
		Assert.Equal("carol", PlayerPrefs.GetString("name"));
		// A name of spaces still joins, but no SET_USERNAME packet is sent.
		App.Join("   ");
		Assert.DoesNotContain(Socket.SendAction.SET_USERNAME, App.GameGot());
	}

	[Fact]
	public void JoinCoversTheScreenLoadsTheGameAndSendsTheHandshakeInOrder() {
		App.Start();
		App.ServersReady();
		App.Do("name bob");
		App.Do("press Join");
		App.Until(() => App.Screen.Contains("transition: covers the screen"), "the cover");
		App.Until(() => SceneManager.GetActiveScene().name == "Game", "the game scene");
		App.Until(() => Transition.self.cover.alpha == 0, "the server's READY to uncover the game");
		var handshake = new[] { Socket.SendAction.VERSION, Socket.SendAction.SET_USERNAME, Socket.SendAction.SKIN, Socket.SendAction.READY };
		// The first four packets must come in this order; SET_USERNAME holds the name in UTF-8
		// after its action byte, so bytes 1 to 3 spell bob.
		Assert.Equal(handshake, App.GameGot().Take(4).ToArray());
		Assert.Equal("bob", Encoding.UTF8.GetString(App.LastGot(Socket.SendAction.SET_USERNAME), 1, 3));
	}

	[Fact]
	public void AnOutOfDateAppAsksToUpdateAndStartsNoGame() {
		App.Start(new Settings { RequiredMobileVersion = 41 });
		App.ServersReady();
		App.Do("press Join");
		Assert.Contains("The galvaro.io app is out of date.", App.Screen);
		App.Do("press Yes");
		// Yes opens only the store page; a second later the app is still on Login with no game
		// connection.
		Assert.Equal("https://play.google.com/store/apps/details?id=com.Welmenia.galvaro", StandIn.openedUrls.Single());
		App.Frames(60);
		Assert.Equal("Login", SceneManager.GetActiveScene().name);
		Assert.Equal(0, GameServer.ClientCount);
	}

	[Fact]
	public void TheSkinButtonShowsTheChosenSkinAndOpensTheSkinScreen() {
		App.Start(prefs: new Dictionary<string, object> { { "skinColor", 4 } });
		// A saved skinColor of 4 shows as block id 5 in the Game field's cell (0, 0).
		Assert.Equal(5, BlockManager.GetBlock(0, 0, BlockManager.BlockFields.Game).id);
		App.Do("press SkinButton");
		App.Until(() => SceneManager.GetActiveScene().name == "BlockSelect" && Transition.self.cover.alpha == 0, "the skin screen");
	}

	[Fact]
	public void LinksPickALobbyJoinATeamFromAGameAndLogInWithPatreon() {
		App.Start();
		App.ServersReady();
		App.Do("open galvaro://second");
		App.Join();
		// Reads the game socket's private static field to see which port it connected to.
		var ws = (WebSocketSharp.WebSocket)typeof(Socket).GetField("ws", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.Equal(StandIns.SecondLobbyPort, ws.Url.Port);
		// A team link during a game first asks to leave; after Yes the team id reaches the team
		// server after its action byte.
		App.Do("open galvaro://team-a123456");
		Assert.Contains("Are you sure you want to\nexit to the main menu?", App.Screen);
		App.Do("press Yes");
		App.Until(() => TeamServer.Received.Any(p => p[0] == (byte)TeamServer.In.REQUEST_TEAM_ID), "the team request");
		Assert.Equal("123456", Encoding.UTF8.GetString(TeamServer.Received.First().Skip(1).ToArray()));
		// A patreoncode link sends its code to the login page.
		App.Do("open galvaro://patreoncode-XYZ");
		App.Until(() => HttpStandIn.Requests.Contains("/login2.php?code=XYZ"), "the Patreon login");
	}

	[Fact]
	public void PledgeDataIsAskedForAndTheRefusalUnlocksNothing() {
		// A saved device id makes the app ask for pledge data on opening; the answer leaves
		// Pledged at 0 and no PATREON_CODE goes into the game.
		App.Start(prefs: new Dictionary<string, object> { { "PatreonDeviceId", "device1" }, { "patreonLastGalvaroCode", "old" } });
		App.Until(() => HttpStandIn.Requests.Contains("/requestPledge2.php?deviceId=device1"), "the pledge request");
		App.Join();
		Assert.DoesNotContain(Socket.SendAction.PATREON_CODE, App.GameGot());
		Assert.Equal(0, Patreon.Pledged);
	}

	[Fact]
	public void EachGameIsTrackedOnceAndKeepsItsPlayId() {
		App.Start();
		App.Join();
		// The play id is saved once the first game is tracked; the second Join reports the same
		// id, with only two play requests in all.
		App.Until(() => PlayerPrefs.GetString("playId") != string.Empty, "the play id");
		string playId = PlayerPrefs.GetString("playId");
		App.Leave();
		App.Do("press Join");
		App.Until(() => HttpStandIn.Requests.Contains("/play.php?type=1&id=" + playId), "the second play");
		Assert.Equal(2, HttpStandIn.Requests.Count(r => r.StartsWith("/play.php")));
	}

	[Fact]
	public void ADialogShowsOneAtATimeAndReportsThePressedButton() {
		App.Start();
		int pressed = -1;
		bool secondRan = false;
		// The second dialog waits behind the first and is not shown; pressing C, the third button,
		// passes index 2, and the second callback has not run.
		Dialog.ShowDialog("first", new[] { "A", "B", "C" }, id => pressed = id);
		Dialog.ShowDialog("second", null, id => secondRan = true);
		App.Frames();
		Assert.Single(Object.FindObjectsOfType<Dialog>());
		Assert.DoesNotContain("second", App.Screen);
		App.Do("press C");
		Assert.Equal(2, pressed);
		Assert.False(secondRan);
	}

	[Fact]
	public void EscapeOnLoginQuits() {
		App.Start();
		App.Do("key escape");
		Assert.True(StandIn.quitRequested);
	}

	/// <summary>
	/// The first way back from a game shows no notice, as LoginScreen.firstStart means, so one game is
	/// left first.
	/// </summary>
	[Fact]
	public void AServerThatIsDownOrDropsSendsThePlayerBackToLogin() {
		App.Start();
		App.Join();
		App.Leave();
		// With the servers down Join fails, the notice shows and the cover clears; after a restart
		// Join works, and stopping the servers mid-game brings the lost-connection notice.
		StandIns.Stop();
		App.Do("press Join");
		App.Until(() => App.Screen.Contains("Notification: Couldn't connect to the server :/\n") && App.Screen.Contains("transition: clear"), "the failed connection");
		StandIns.Start(new Settings { HttpPort = App.HttpPort });
		App.Do("press Join");
		App.Until(() => LoginScreen.serverDidSendReady, "the game after a fresh servers list");
		StandIns.Stop();
		App.Until(() => App.Screen.Contains("Notification: The connection was lost :/"), "the lost connection");
	}
}
