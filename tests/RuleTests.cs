// The rules and error paths the jobs rest on, related cases grouped.
using System.Collections.Generic;
using System.Linq;
using StandInServers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using galvaro.servers;

[Collection("app")]
public class RuleTests {
	[Fact]
	public void PacketIntegersAreBigEndianOfOneToFourBytes() {
		// Big-endian: 0x1234 in two bytes is 0x12, 0x34; in one byte only the low 0x34 is kept; a
		// single 200 reads back as 200, not as a negative value.
		Assert.Equal(new byte[] { 0x12, 0x34 }, Util.IntToBytes(0x1234, 2));
		Assert.Equal(new byte[] { 0x34 }, Util.IntToBytes(0x1234, 1));
		Assert.Equal(0x12345678, Util.BytesToInt(Util.IntToBytes(0x12345678, 4)));
		Assert.Equal(200, Util.BytesToInt(new byte[] { 200 }));
	}

	[Fact]
	public void AChunkFillsRowByRowAndAShortOneIsIgnored() {
		App.Start();
		App.Join();
		// A 2 by 2 chunk at (90, 80) fills row by row: 1 at (90, 80), 2 at (91, 80), 3 at (90,
		// 81), 4 at (91, 81).
		App.Server("CHUNK_OF_BLOCKS 90 80 2 2 1:1 2:1 3:1 4:1");
		App.Until(() => BlockManager.GetBlock(91, 81, BlockManager.BlockFields.Game).id == 4, "the chunk");
		Assert.Equal(2, BlockManager.GetBlock(91, 80, BlockManager.BlockFields.Game).id);
		Assert.Equal(3, BlockManager.GetBlock(90, 81, BlockManager.BlockFields.Game).id);
		// Three ids for four cells: the chunk is dropped whole, the FILL_AREA after it still
		// applies, and (91, 80) keeps 2.
		App.Server("CHUNK_OF_BLOCKS 90 80 2 2 5:1 5:1 5:1");
		App.Server("FILL_AREA 90 80 90 80 0:1 6:1");
		App.Until(() => BlockManager.GetBlock(90, 80, BlockManager.BlockFields.Game).id == 6, "the fill after it");
		Assert.Equal(2, BlockManager.GetBlock(91, 80, BlockManager.BlockFields.Game).id);
	}

	[Fact]
	public void ATransitionRunsItsCallbacksInOrderHoldsWhilePausedAndRefusesASecond() {
		App.Start();
		var order = new List<string>();
		// The first callback runs once the screen is covered and pauses there; a second
		// DoTransition is refused while one runs.
		Assert.True(Transition.DoTransition(() => { order.Add("covered"); Transition.Pause(); }, () => order.Add("done")));
		Assert.False(Transition.DoTransition(() => order.Add("second")));
		// While paused the cover stays at full alpha and the end callback waits; Resume lets it
		// clear within 30 frames.
		App.Frames(60);
		Assert.Equal(new[] { "covered" }, order);
		Assert.Equal(1, Transition.self.cover.alpha);
		Transition.Resume();
		App.Frames(30);
		Assert.Equal(new[] { "covered", "done" }, order);
		Assert.Equal(0, Transition.self.cover.alpha);
		// A transition with text holds it on the covered screen: 30 frames in, the text shows and
		// the end callback has not run; 60 frames more and it has.
		Assert.True(Transition.DoTransition("GAME OVER", null, () => order.Add("after the text")));
		App.Frames(30);
		Assert.Contains("TransitionText: GAME OVER", App.Screen);
		Assert.Equal(2, order.Count);
		App.Frames(60);
		Assert.Equal("after the text", order.Last());
		App.Frames(30);
		// With the Transition object destroyed, DoTransition refuses and runs nothing.
		Object.Destroy(Transition.self.gameObject);
		App.Frames();
		Assert.False(Transition.DoTransition(() => order.Add("none")));
	}

	[Fact]
	public void TheWordFilterMasksListedWordsInAnyCase() {
		// Matching ignores case and finds listed words inside longer ones, each letter of the
		// match turning into a star.
		Assert.Equal("**** off, ****head", WordFilter.Filter("FuCk off, shithead"));
		Assert.Equal("hello", WordFilter.Filter("hello"));
	}

	[Fact]
	public void PacketsShorterThanTheirMinimumAreIgnored() {
		App.Start();
		App.Join();
		// Each packet is shorter than its kind needs, so it is skipped with no effect; MY_RANK
		// after them marks that they were read and passed over.
		GameServer.Broadcast(new byte[] { (byte)Socket.ReceiveAction.PLAYER_POS, 0, 10, 0, 10, 0, 5 });
		GameServer.Broadcast(new byte[] { (byte)Socket.ReceiveAction.MY_SCORE, 0, 0, 9 });
		GameServer.Broadcast(new byte[] { (byte)Socket.ReceiveAction.PLAYER_HIT_LINE, 0, 0, 1, 0, 10, 0 });
		App.Server("MY_RANK 3");
		App.Until(() => Object.FindObjectsOfType<Score>().Single().rank == 3, "the packet after them");
		Assert.DoesNotContain(Object.FindObjectsOfType<Player>(), p => p.id == 5);
		Assert.Equal(0, Object.FindObjectsOfType<Score>().Single().score);
		Assert.Empty(Object.FindObjectsOfType<HitLine>());
	}

	[Fact]
	public void MyPredictionIsKeptWhenTheServerAgreesAndRolledBackWhenItDoesNot() {
		App.Start();
		App.Join();
		// Waits out the trail request made at the start so the count below is stable.
		App.Until(() => !Trail.isRequestingMyTrail, "the first trail");
		int requests = App.GameGot().Count(a => a == Socket.SendAction.REQUEST_MY_TRAIL);
		// A position equal to my rounded prediction changes nothing and asks for no trail; MY_RANK
		// marks that the line was read.
		App.Server("PLAYER_POS " + Mathf.RoundToInt(App.MyPlayer.pos.x) + " 80 0 0:1");
		App.Server("MY_RANK 3");
		App.Until(() => Object.FindObjectsOfType<Score>().Single().rank == 3, "the position");
		Assert.Equal(requests, App.GameGot().Count(a => a == Socket.SendAction.REQUEST_MY_TRAIL));
		// A position that disagrees rolls my player back to (60, 70) and asks again for my trail.
		App.Server("PLAYER_POS 60 70 0 0:1");
		App.Until(() => App.GameGot().Count(a => a == Socket.SendAction.REQUEST_MY_TRAIL) > requests, "the rollback");
		Assert.InRange(App.MyPlayer.pos.x, 60, 62);
		Assert.Equal(70, App.MyPlayer.pos.y);
	}

	[Fact]
	public void AnEmptiedTrailDuringMyTrailRequestDropsTheCornersPushedMeanwhile() {
		App.Start();
		App.Join();
		App.Until(() => !Trail.isRequestingMyTrail, "the first trail");
		// Puts the trail request state in place by hand, with one corner pushed meanwhile.
		Trail.isRequestingMyTrail = true;
		Trail.trailPushesDuringRequest = new List<Vector2> { new Vector2(90, 80) };
		// My trail emptied during the request makes its reply out of date: the pushed corner is
		// dropped and the trail is the reply's two corners, ending at (80, 80).
		App.Server("EMPTY_TRAIL_WITH_LAST_POS 0 85 80");
		App.Server("SET_TRAIL 0 70 80 80 80");
		App.Until(() => App.MyPlayer.trail.Length == 2 && !Trail.skipTrailRequestResponse, "the out-of-date reply");
		Assert.Equal(new Vector2(80, 80), App.MyPlayer.trail.corners.Last());
		// With a fresh request state the next reply keeps the pushed corner, giving three corners,
		// and the request ends.
		Trail.trailPushesDuringRequest = new List<Vector2> { new Vector2(90, 80) };
		App.Server("SET_TRAIL 0 70 80 80 80");
		App.Until(() => App.MyPlayer.trail.Length == 3, "the reply with the pushed corner");
		Assert.False(Trail.isRequestingMyTrail);
	}

	[Fact]
	public void TheRankIsNeverAboveTheTotal() {
		App.Start();
		App.Join();
		// A leaderboard with total 5 while the rank is still 0 shows rank 5 of 5; a rank of 7 then
		// raises the total to 7.
		App.Server("LEADERBOARD 5");
		App.Until(() => App.Screen.Contains("Your rank: <size=14>5</size> of <size=14>5</size>"), "rank 0 shown as the total");
		App.Server("MY_RANK 7");
		App.Until(() => App.Screen.Contains("Your rank: <size=14>7</size> of <size=14>7</size>"), "a rank above the total raising it");
	}

	[Fact]
	public void TheKillerIsAPlayerTheWallOrYourselfAndUnknownKindsShowNone() {
		App.Start();
		var kinds = new Dictionary<byte, string> { { 2, "killed by the wall" }, { 3, "killed by yourself" }, { 0, null } };
		foreach (var kind in kinds) {
			// Eighteen stat bytes, all zero but byte 17, the killer kind: 2 gives the wall, 3
			// yourself, and 0 no killed-by line at all.
			byte[] stats = new byte[18];
			stats[17] = kind.Key;
			LastGameStats.ParseDeathStats(stats);
			LastGameStats shownStats = GamemodeSelectButton.self.gameOverStats;
			shownStats.SetActiveIfAvailable(true);
			// The shown text is cleared, and fourteen seconds of frames collect every line the
			// stats cycle through.
			shownStats.statText.text = string.Empty;
			var shown = new HashSet<string>();
			for (int i = 0; i < 14 * 60; i++) {
				App.Frames();
				shown.Add(shownStats.statText.text);
			}
			Assert.Equal(kind.Value, shown.SingleOrDefault(s => s.StartsWith("killed by")));
		}
	}

	[Fact]
	public void TheLobbyIsTheHashedOneElseTheForcedLocationElseTheLowestPing() {
		App.Start();
		// Pings as (IPv4, IPv6): slow (0.2, 0.3), fast (0.4, 0.05); fast wins on its 0.05 IPv6
		// ping though its IPv4 ping is higher, and its address comes in IPv6 form.
		ServerLocation slow = Location(1, "h1", 0.2f, 0.3f);
		ServerLocation fast = Location(2, "h2", 0.4f, 0.05f);
		Servers.locations = new[] { slow, fast };
		Assert.Same(fast, Servers.GetServerInfo().serverLocation);
		Assert.Equal("ws://[::2]:7999/galvaro", Servers.GetServerIp());
		// Naming location 1 forces slow, and a last selected hash of h1 picks that lobby over the
		// pings.
		Assert.Same(slow, Servers.GetServerInfo(1).serverLocation);
		Servers.lastSelectedAnimal = "h1";
		Assert.Equal("h1", Servers.GetServerInfo().lobby.hash);
	}

	static ServerLocation Location(int id, string hash, float ping, float ping6) {
		var location = new ServerLocation { locId = id, avgPing = ping, avgPing6 = ping6 };
		// Marks four pings done on both families, the count ServersReady also waits for.
		typeof(ServerLocation).GetProperty("pingTries").SetValue(location, 4);
		typeof(ServerLocation).GetProperty("pingTries6").SetValue(location, 4);
		var lobby = new Lobby { hash = hash, port = 7999, ipv4 = "127.0.0." + id, ipv6 = "::" + id };
		location.gamemodes = new[] { new Gamemode { gm = "default", versions = new[] { new galvaro.servers.Version { ver = 1, lobbies = new[] { lobby } } } } };
		return location;
	}

	[Fact]
	public void TheTeamSocketTakesIPv6WhenIPv4FailsAndReportsWhenBothFail() {
		App.Start();
		App.ServersReady();
		// The test expects the IPv4 address to fail and the socket to reach the lobby over IPv6
		// ::1; Teams then goes back out.
		Servers.teamServers = new[] { new galvaro.servers.TeamServer { ipv4 = "127.0.0.2", ipv6 = "::1", port = 7999, letter = "a", active = true } };
		Servers.activeTeamServers = Servers.teamServers.ToList();
		App.Do("press Normal");
		App.Until(() => TeamsUI.isHost, "the lobby over IPv6");
		App.Do("press Teams");
		// With port 7998 both addresses fail: the notice shows and the button stays on Normal.
		Servers.teamServers[0].port = 7998;
		App.Do("press Normal");
		App.Until(() => App.Screen.Contains("Notification: Couldn't connect to the team server :/"), "both sockets to fail");
		Assert.Contains("GamemodeButtonLabel: Normal", App.Screen);
	}

	[Fact]
	public void AFullTeamAndALostTeamServerAreReported() {
		App.Start(new Settings { TeamSize = 1 });
		App.ServersReady();
		App.Do("press Normal");
		App.Until(() => TeamsUI.isHost, "the lobby");
		string full = TeamsUI.shareUrl;
		StandIns.Stop();
		App.Until(() => App.Screen.Contains("Notification: The connection to the team server was lost :/"), "the lost team server");
		StandIns.Start(new Settings { HttpPort = App.HttpPort, TeamSize = 1 });
		// After a restart another socket asks for the same team first and takes its one place, so
		// opening the link reports a full team.
		using (var ws = new WebSocketSharp.WebSocket("ws://127.0.0.1:7999/teamServer")) {
			ws.Connect();
			ws.Send(new byte[] { (byte)TeamSockets.SendAction.REQUEST_TEAM_ID }.Concat(System.Text.Encoding.UTF8.GetBytes(full.Substring(1))).ToArray());
			App.Do("open galvaro://team-" + full);
			App.Until(() => App.Screen.Contains("Notification: This team is full :("), "the full team");
		}
	}

	[Fact]
	public void AFailedConnectionRetriesOnceThroughAFreshServersList() {
		App.Start();
		App.ServersReady();
		// Every lobby of the first list points at port 7997, so the first connection fails; the
		// app then fetches the servers list a second time and joins.
		foreach (Lobby lobby in Servers.locations[0].gamemodes[0].versions[0].lobbies) {
			lobby.port = 7997;
		}
		System.Threading.Thread.Sleep(5000);
		App.Do("press Join");
		App.Until(() => App.GameGot().Contains(Socket.SendAction.READY), "the game after the retry");
		Assert.Equal(2, HttpStandIn.Requests.Count(r => r == "/json/servers.2.json"));
	}
}
