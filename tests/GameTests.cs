// Jobs in a running game: steering, honks, movement, other players, blocks, trails, score, the
// leaderboard, the minimap, ping, hits, deaths, lives, leaving and the camera.
using System.Collections.Generic;
using System.Linq;
using StandInServers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// All tests here share the app collection's App fixture and run one after another; each begins
/// with App.Start, which quits the last run and resets the game's statics, so no state carries
/// between tests.
/// </summary>
[Collection("app")]
public class GameTests {
	/// <summary>
	/// The live Player with the given id, or null; SingleOrDefault throws if two share the id, so a
	/// doubled spawn fails the test.
	/// </summary>
	static Player Other(int id) {
		return Object.FindObjectsOfType<Player>().SingleOrDefault(p => p.id == id);
	}

	/// <summary>
	/// The colours are read only once the scene's materials exist: Mono builds Colors as soon as a
	/// method that names it runs.
	/// </summary>
	static ColorGroup Skin(int blockId) {
		return Util.GetColorForBlockSkinId(blockId);
	}

	/// <summary>
	/// Goes through a method like Skin, so Colors is not reached until a test calls it after
	/// joining.
	/// </summary>
	static Material EmptyBlock() {
		return Colors.emptyBlock;
	}

	/// <summary>
	/// Counts every live transform with the given name, such as blocks, trail lines or dead parts.
	/// </summary>
	static int Count(string name) {
		return Object.FindObjectsOfType<Transform>().Count(t => t.name == name);
	}

	[Fact]
	public void KeysSendTheTurnQueueAReverseKeyAndPauseWithP() {
		App.Start();
		App.Join();
		App.Do("key down");
		App.Until(() => App.GameGot().Contains(Socket.SendAction.UPDATE_DIR), "the turn");
		// The newest UPDATE_DIR packet: byte 1 is the direction, 1 for down, and bytes 4 and 5
		// read big-endian must give 80.
		byte[] turn = App.LastGot(Socket.SendAction.UPDATE_DIR);
		Assert.Equal(1, turn[1]);
		Assert.Equal(80, Util.BytesToInt(new[] { turn[4], turn[5] }));
		App.Until(() => App.MyPlayer.dir == 1, "my player to turn");
		// Up right after down is the reverse turn: it stays alone in the send queue and is then
		// dropped instead of sent.
		App.Do("key up");
		Assert.Single(LocalPlayerMovement.sendDirQueue);
		App.Until(() => LocalPlayerMovement.sendDirQueue.Count == 0, "the reverse key to be dropped");
		App.Do("key p");
		// P sends direction 4; the check after it proves the dropped up turn, direction 3, never
		// reached the server.
		App.Until(() => App.LastGot(Socket.SendAction.UPDATE_DIR)[1] == 4, "the pause");
		Assert.DoesNotContain(GameServer.Received, p => p[0] == (byte)Socket.SendAction.UPDATE_DIR && p[1] == 3);
	}

	[Fact]
	public void ASwipeTurnsATapHonksAndATwoFingerTapPauses() {
		App.Start();
		App.Join();
		App.Do("swipe up");
		App.Until(() => App.GameGot().Contains(Socket.SendAction.UPDATE_DIR), "the swipe");
		// An upward swipe sends direction 3, the same value the dropped up key would have had.
		Assert.Equal(3, App.LastGot(Socket.SendAction.UPDATE_DIR)[1]);
		App.Do("tap");
		App.Until(() => App.GameGot().Contains(Socket.SendAction.HONK), "the honk");
		// A two-finger tap pauses with direction 4, like the P key.
		App.Do("tap2");
		App.Until(() => App.LastGot(Socket.SendAction.UPDATE_DIR)[1] == 4, "the pause");
	}

	[Fact]
	public void HoldingSpaceHonksForAsLongAsItWasHeldAndASecondHonkWaits() {
		App.Start();
		App.Join();
		App.Do("down space");
		// With the frames that Do steps, space is held for about half a second at 1/60 s a frame.
		App.Frames(29);
		App.Do("up space");
		// The honk shows on my player as a child named Honk on release, before the packet is
		// looked for.
		Assert.Contains(App.MyPlayer.transform.Cast<Transform>(), t => t.name == "Honk");
		App.Until(() => App.GameGot().Contains(Socket.SendAction.HONK), "the honk");
		// Byte 1 of the HONK packet carries the hold, which must land between 120 and 135 for this
		// half-second press.
		Assert.InRange(App.LastGot(Socket.SendAction.HONK)[1], 120, 135);
		// A second honk straight after the first is held back: ten frames later the server still
		// has only one HONK.
		App.Do("down space");
		App.Do("up space");
		App.Frames(10);
		Assert.Single(App.GameGot(), a => a == Socket.SendAction.HONK);
	}

	[Fact]
	public void MyPlayerMovesSixBlocksASecondTheCameraFollowsAndTheServerCorrects() {
		App.Start();
		App.Join();
		float x = App.MyPlayer.pos.x;
		// Sixty frames of 1/60 s are one second of game time, so about six blocks means a gain of
		// 5 to 6.5 in x.
		App.Frames(60);
		Assert.InRange(App.MyPlayer.pos.x - x, 5, 6.5f);
		App.Frames(300);
		// After five more seconds the camera sits at most 4 units behind my player on x.
		Assert.InRange(CamControls.self.transform.position.x, App.MyPlayer.pos.x - 4, App.MyPlayer.pos.x);
		// A server position unlike the prediction is taken: the direction from the line becomes 1
		// and x snaps to about 40.
		App.Server("PLAYER_POS 40 50 0 1:1");
		App.Until(() => App.MyPlayer.dir == 1, "the correction");
		Assert.InRange(App.MyPlayer.pos.x, 39.9f, 40.1f);
	}

	[Fact]
	public void OtherPlayersAppearWithNameAndSkinMoveAndAreRemoved() {
		App.Start();
		App.Join();
		App.Server("PLAYER_SKIN 1 5:1");
		App.Server("PLAYER_NAME 1 alice");
		App.Server("PLAYER_POS 85 80 1 2:1");
		// The player exists with the position sent; its name shows as world text and its bright
		// colour is skin 5's.
		App.Until(() => Other(1) != null && Other(1).pos.x == 85, "the other player");
		Assert.Contains("nameFront (world): alice", App.Screen);
		Assert.Equal(Skin(5).brighter.color, Other(1).brightColor);
		// One block less in x moves it; REMOVE_PLAYER then destroys it, so Other finds nothing.
		App.Server("PLAYER_POS 84 80 1 2:1");
		App.Until(() => Other(1).pos.x < 85, "the other player to move");
		App.Server("REMOVE_PLAYER 1");
		App.Until(() => Other(1) == null, "the other player to go");
	}

	[Fact]
	public void BlocksTakeTheSentIdsAndGoOutsideTheViewport() {
		App.Start();
		App.Join();
		// At the start the block at (80, 80) wears skin 1's front material and (75, 75) holds the
		// empty-block material.
		Assert.Equal(Skin(1).brighter, Material(80, 80, 0));
		Assert.Equal(EmptyBlock(), Material(75, 75, 0));
		// After the fill the checked blocks take id 3: skin 3's brighter material on the front and
		// its darker one on the shadow.
		App.Server("FILL_AREA 77 76 76 77 0:1 3:1");
		App.Until(() => Material(76, 77, 0) == Skin(3).brighter, "the filled area");
		Assert.Equal(Skin(3).darker, Material(77, 76, 1));
		// Moving my player to (150, 150) puts every block outside the viewport, and none is left
		// as a live block object.
		App.Server("PLAYER_POS 150 150 0 0:1");
		App.Until(() => Count("block") == 0, "the blocks to be dropped");
	}

	/// <summary>
	/// The material of a block's front (part 0) or shadow (part 1).
	/// </summary>
	static Material Material(int x, int y, int part) {
		// Blocks sit at world y equal to minus the grid y, so grid (76, 77) is the block at (76,
		// -77); Single fails if none or several are there.
		Transform block = Object.FindObjectsOfType<Transform>().Single(t => t.name == "block" && t.position.x == x && t.position.y == -y);
		return block.GetChild(part).GetComponent<MeshRenderer>().material;
	}

	[Fact]
	public void TrailsAreDrawnFadeAndADesyncAsksForMine() {
		App.Start();
		App.Join();
		App.Server("PLAYER_SKIN 1 2:1");
		App.Server("SET_TRAIL 1 80 90 85 90 85 95");
		// Three trail corners from SET_TRAIL, and three trailLine objects drawn for them.
		App.Until(() => Other(1) != null && Other(1).trail.Length == 3, "the trail");
		Assert.Equal(3, Count("trailLine"));
		// Emptying the trail clears its corners at once, while the drawn lines fade out over later
		// frames before they go.
		App.Server("EMPTY_TRAIL_WITH_LAST_POS 1 85 97");
		App.Until(() => Other(1).trail.Length == 0, "the emptied trail");
		App.Until(() => Count("trailLine") == 0, "the trail to fade");
		// The REQUEST_MY_TRAIL count so far, so only a request caused by the jump below is
		// counted.
		int requests = App.GameGot().Count(a => a == Socket.SendAction.REQUEST_MY_TRAIL);
		App.Do("key down");
		App.Until(() => App.GameGot().Contains(Socket.SendAction.UPDATE_DIR), "the turn");
		// A server position far from where my turned player was predicted makes the client ask for
		// its own trail; the wait ends once the reply has cleared isRequestingMyTrail.
		App.Server("PLAYER_POS 60 60 0 0:1");
		App.Until(() => App.GameGot().Count(a => a == Socket.SendAction.REQUEST_MY_TRAIL) > requests && !Trail.isRequestingMyTrail, "the trail request and reply");
		Assert.True(App.MyPlayer.trail.Length >= 1);
	}

	[Fact]
	public void TheScoreCountsBlocksAndKillsAndTheRankOfAll() {
		App.Start();
		App.Join();
		// The score is 1200 blocks plus 3 kills at 500 each: 1200 + 1500 = 2700.
		App.Server("MY_SCORE 1200:4 3");
		App.Server("MY_RANK 2");
		// The leaderboard's first number, 5, is the total the rank is shown against.
		App.Server("LEADERBOARD 5 1200:4 3:1 bob");
		App.Until(() => App.Screen.Contains("Score: <size=16>2700</size>"), "the score");
		Assert.Contains("Kills: <size=14>3</size>\nBlocks captured: <size=14>1200</size>", App.Screen);
		Assert.Contains("Your rank: <size=14>2</size> of <size=14>5</size>", App.Screen);
	}

	[Fact]
	public void TheLeaderboardListsRanksNamesAndScoresThroughTheWordFilter() {
		App.Start();
		App.Join();
		// Two entries; the second name passes the word filter, so its first four letters show as
		// stars.
		App.Server("LEADERBOARD 2 500:4 5:1 alice 300:4 8:1 ShitHead");
		App.Until(() => App.Screen.Contains("No: #1\n#2"), "the leaderboard");
		Assert.Contains("Names: alice\n****Head", App.Screen);
		Assert.Contains("Scores: 500\n300", App.Screen);
	}

	[Fact]
	public void TheMinimapFillsItsCellsAndFollowsMyPlayer() {
		App.Start();
		App.Join();
		// After this MINIMAP line pixel (40, 142) becomes visible and (41, 143) has alpha 0.4,
		// while (42, 142) stays clear.
		App.Server("MINIMAP 1:1 0:1 1:1");
		Texture2D map = Minimap.self.img.sprite.texture;
		App.Until(() => map.GetPixel(40, 142).a > 0, "the minimap strip");
		Assert.Equal(0.4f, map.GetPixel(41, 143).a, 3);
		Assert.Equal(0, map.GetPixel(42, 142).a);
		// The marker's anchor is the position over 160 with y flipped: a player at (80, 40) would
		// sit at 0.5 and 0.75.
		Assert.Equal(App.MyPlayer.pos.x / 160, Minimap.self.player.anchorMin.x, 2);
		Assert.Equal(1 - App.MyPlayer.pos.y / 160, Minimap.self.player.anchorMin.y, 2);
	}

	[Fact]
	public void APingGoesOutEveryFiveSecondsAndThePongShowsMilliseconds() {
		App.Start();
		App.Join();
		// The first PING's reply shows the round trip as a whole number in the ping text.
		App.Until(() => App.GameGot().Contains(Socket.SendAction.PING) && AvgPing.self.pingText.text != string.Empty, "the pong");
		int shown;
		Assert.True(int.TryParse(AvgPing.self.pingText.text, out shown));
		// Just over five seconds of frames later a second PING has gone out.
		App.Frames(5 * 60 + 5);
		App.Until(() => App.GameGot().Count(a => a == Socket.SendAction.PING) == 2, "the second ping");
	}

	[Fact]
	public void AHitLineShowsPlusFiveHundredAndMyOwnHitShakesTheCamera() {
		App.Start();
		App.Join();
		App.Server("PLAYER_SKIN 1 2:1");
		App.Server("PLAYER_HIT_LINE 1 3:1 90 70");
		App.Until(() => Object.FindObjectsOfType<HitLine>().Any(), "the hit line");
		HitLine hit = Object.FindObjectsOfType<HitLine>().Single();
		Assert.Equal(new Vector3(90, -70, -4).ToString(), hit.transform.position.ToString());
		// The line takes the colour of player 1's skin 2, while its +500 text takes skin 3's, the
		// other skin in the packet.
		Assert.Equal(Skin(2).brighter.color, hit.mat.color);
		Assert.Equal(Skin(3).brighter.color.r, hit.GetComponentsInChildren<TextMesh>()[0].color.r);
		Assert.Contains("+500 (world): +500", App.Screen);
		// A hit line from player 0, my own id here, shakes the camera by rolling it about z.
		App.Server("PLAYER_HIT_LINE 0 1:1 90 70");
		App.Until(() => CamControls.self.transform.rotation.eulerAngles.z != 0, "the shake");
	}

	[Fact]
	public void APlayerDiesInPiecesFadesAndComesBackOnUndoOrAfterAnUncertainDeath() {
		App.Start();
		App.Join();
		App.Server("PLAYER_POS 85 85 1 2:1");
		App.Server("PLAYER_SKIN 1 2:1");
		App.Until(() => Other(1) != null && Other(1).skinBlock == 2, "the other player");
		App.Server("PLAYER_DIE 1");
		App.Until(() => Other(1).isDead, "the death");
		// The dead player breaks into at least seven deadpart pieces, and two seconds later the
		// dead material has faded to alpha 0.
		Assert.True(Count("deadpart") >= 7);
		App.Frames(120);
		Assert.Equal(0, Other(1).deadMat.color.a);
		// UNDO_PLAYER_DIE brings the player back and removes every piece.
		App.Server("UNDO_PLAYER_DIE 1");
		App.Until(() => !Other(1).isDead, "the undo");
		Assert.Equal(0, Count("deadpart"));
		// A trail at (150, 50), then a move to x 170 that the client itself takes as a death on
		// the wall; the death hides the trail, and with no PLAYER_DIE to confirm it the death is
		// undone and the trail returns with two corners.
		App.Server("SET_TRAIL 1 150 50");
		App.Server("PLAYER_POS 170 50 1 0:1");
		App.Until(() => Other(1).isDead, "the death on the wall");
		Assert.Equal(0, Other(1).trail.Length);
		App.Until(() => !Other(1).isDead, "the uncertain death to be undone");
		Assert.Equal(2, Other(1).trail.Length);
	}

	[Fact]
	public void MyDeathShowsGameOverClosesTheSocketAndCyclesTheStatsOnLogin() {
		App.Start();
		App.Join();
		// The packet's fields turn into the stat lines checked below, such as 65 seconds alive
		// into 1 minute 5 seconds.
		App.Server("YOU_DED 1200:4 3 2 65:4 10:4 1:1 alice");
		App.Until(() => App.Screen.Contains("TransitionText: GAME OVER"), "GAME OVER");
		App.Until(() => SceneManager.GetActiveScene().name == "Login", "the Login screen");
		Assert.False(Socket.IsAlive);
		var shown = new HashSet<string>();
		// Fourteen seconds of frames, long enough for the stat text to cycle through every line at
		// least once.
		for (int i = 0; i < 14 * 60; i++) {
			App.Frames();
			shown.Add(Object.FindObjectsOfType<LastGameStats>().Single().statText.text);
		}
		Assert.Superset(new HashSet<string> { "10 seconds on #1", "killed by alice", "3 players killed", "1 minute 5 seconds alive", "1200 blocks captured", "#2 highest rank" }, shown);
	}

	[Fact]
	public void TeamLivesShowAsHeartsTheLostOnesEmptying() {
		App.Start();
		App.Join();
		// Two lives left of three: three hearts, and once the emptying has played out over 70
		// frames the third heart's fill is clear.
		App.Server("TEAM_LIFE_COUNT 2:1 3:1");
		App.Until(() => Object.FindObjectsOfType<HeartUI>().Length == 3, "the hearts");
		App.Frames(70);
		var filled = Object.FindObjectsOfType<Image>().Where(i => i.name == "filled").Select(i => i.color.a);
		Assert.Equal(new[] { 1f, 1f, 0f }, filled.ToArray());
	}

	[Fact]
	public void EscapeAsksBeforeLeavingTheGame() {
		App.Start();
		App.Join();
		App.Do("key escape");
		// Escape opens the leave dialog; No closes it and keeps the Game scene, and the later Yes
		// leaves with no client left on the game server.
		Assert.Contains("Are you sure you want to\nexit to the main menu?", App.Screen);
		App.Do("press No");
		App.Frames(30);
		Assert.Equal("Game", SceneManager.GetActiveScene().name);
		Assert.Empty(Object.FindObjectsOfType<Dialog>());
		App.Leave();
		Assert.Equal(0, GameServer.ClientCount);
	}

	[Fact]
	public void TheCameraZoomsToTheScreenAndFollowsMyPlayer() {
		App.Start();
		// The size is set before joining, so the first zoom comes from 1280 by 720.
		App.Do("size 1280 720");
		App.Join();
		Camera camera = CamControls.self.GetComponent<Camera>();
		float normal = camera.orthographicSize;
		App.Do("size 4000 500");
		Assert.NotEqual(normal, camera.orthographicSize);
		// The view width is 2 × orthographicSize × aspect; at 4000 by 500 the aspect is 8, so a
		// width of 43 means a size near 2.69.
		Assert.Equal(43, 2 * camera.orthographicSize * 4000 / 500, 1);
		App.Frames(300);
		// Five seconds later the camera's y, negated as the blocks' is, is within one unit of my
		// player's.
		Assert.InRange(-CamControls.self.transform.position.y, App.MyPlayer.pos.y - 1, App.MyPlayer.pos.y + 1);
	}
}
