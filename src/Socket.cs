/*
 * Keeps the game's single WebSocket connection to the game server. Library callbacks run off the
 * main thread, so they only add CONNECT, MESSAGE and DISCONNECT entries to the locked shared list.
 * Update drains that list on the main thread and dispatches each entry to OnOpen, OnClose or
 * OnMessage. OnOpen sends the handshake, ending with READY. OnMessage reads the first byte of each
 * binary message as a ReceiveAction and updates players, blocks, trails and the UI. A close before
 * any successful open counts as a failure and refetches the server list at most once; any later
 * close ends the game scene.
 */
using UnityEngine;
using System.Collections.Generic;
using WebSocketSharp;
using System.Linq;
using System;


public class Socket : MonoBehaviour {
	// defines the value of the first received byte
	public enum ReceiveAction {
		/// <summary>
		/// Each member's position is its byte value on the wire, counting from NONE as 0, so
		/// members must not be reordered and new ones go only at the end.
		/// </summary>
		NONE,
		UPDATE_BLOCKS,
		PLAYER_POS,
		FILL_AREA,
		SET_TRAIL,
		PLAYER_DIE, // 5
		CHUNK_OF_BLOCKS,
		REMOVE_PLAYER,
		PLAYER_NAME,
		MY_SCORE,
		MY_RANK, // 10
		LEADERBOARD,
		MAP_SIZE,
		YOU_DED,
		MINIMAP,
		PLAYER_SKIN, // 15
		EMPTY_TRAIL_WITH_LAST_POS,
		READY,
		PLAYER_HIT_LINE,
		REFRESH_AFTER_DIE,
		PLAYER_HONK, // 20
		PONG,
		UNDO_PLAYER_DIE,
		TEAM_LIFE_COUNT,
	}

	// defines the value of the first send byte
	public enum SendAction {
		/// <summary>
		/// As with ReceiveAction, the position of each member is the byte written first by Send, so
		/// the order must match what the server expects.
		/// </summary>
		NONE,
		UPDATE_DIR,
		SET_USERNAME,
		SKIN,
		READY,
		REQUEST_CLOSE,
		HONK,
		PING,
		REQUEST_MY_TRAIL,
		MY_TEAM_URL,
		SET_TEAM_USERNAME,
		VERSION,
    PATREON_CODE,
	}

	/// <summary>
	/// Shared between the socket thread and the main thread; every access must hold its lock.
	/// Update copies the batch and clears the list under the lock, so callbacks can keep appending
	/// while the batch is processed.
	/// </summary>
	public static List<SocketMessage> socketMessages = new List<SocketMessage>();
	/// <summary>
	/// Null before DoConnect and after Close; Send and IsAlive both check it.
	/// </summary>
	static private WebSocket ws;
	public static bool IsAlive { get {
		return ws != null && ws.ReadyState == WebSocketState.Open;
	} }


	public Score scoreText;
	public Leaderboard leaderBoardText;
	public Minimap minimap;
	public HeartsUI heartsUI;
	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened instance.
	/// </summary>
	public static Socket self { get; private set; }

	/// <summary>
	/// Read by Update to abandon a connection attempt that stays in Connecting for more than 5
	/// seconds.
	/// </summary>
	float connectingStartTime;
	/// <summary>
	/// Set only after OnOpen has sent READY; TestConnectionFailed uses it to tell a failed connect
	/// from a dropped game.
	/// </summary>
	bool connectionEstablishedOnce = false;

	void Awake() {
		self = this;
	}

	void Start () {
		LoginScreen.didComeFromGameScene = true;

		DoConnect();
	}


	public void DoConnect() {
		// With no ip, no socket is created and control goes straight to the failure path.
		string ip = Servers.GetServerIp();
		if (ip == null) {
			Debug.Log("no server ip found!");
			OnConnectionFailed();
			return;
		}
		Debug.Log("server ip is " + ip);

		ws = new WebSocket (ip);
		ws.Log.Output = (data, msg) => {
			Debug.Log(data.Message);
		};
		// These handlers run on the socket's thread, which is why they only enqueue and touch no
		// game state.
		ws.OnOpen += RealOnOpen;
		ws.OnMessage += RealOnMessage;
		ws.OnError += (sender, e) => {
			Debug.Log("ws error: " + e.Message);
		};
		ws.OnClose += RealOnClose;

		// ConnectAsync returns before the connection opens, and the timestamp starts the timeout
		// that Update checks.
		ws.ConnectAsync();
		connectingStartTime = Time.time;
	}


	static void RealOnOpen(object sender, System.EventArgs e) {
		lock(Socket.socketMessages) {
			Socket.socketMessages.Add(new SocketMessage(SocketMessage.Types.CONNECT));
		}
	}
	static void RealOnMessage(object sender, MessageEventArgs e) {
		lock(Socket.socketMessages) {
			Socket.socketMessages.Add(new SocketMessage(SocketMessage.Types.MESSAGE, e.RawData));
		}
	}
	static void RealOnClose(object sender, System.EventArgs e) {
		lock(Socket.socketMessages) {
			Socket.socketMessages.Add(new SocketMessage(SocketMessage.Types.DISCONNECT));
		}
	}

	void OnApplicationQuit() {
		if(IsAlive) {
			Close();
			Debug.Log("websocket closed");
		}
	}

	void Update() {
		// For example, an attempt started at 10.0 that is still Connecting at 15.1 is closed.
		// Close calls OnClose directly, and because no open has happened yet, this leads to
		// OnConnectionFailed.
		if(ws != null && ws.ReadyState == WebSocketState.Connecting && Time.time - this.connectingStartTime > 5) {
			 //close the conenction and try again afeter some time
			Close();
		}
		List<SocketMessage> messagesToProcess;
		// Copying and then clearing under one lock means no entry is lost or handled twice, and
		// callbacks are blocked only for the copy.
		lock(Socket.socketMessages) {
			messagesToProcess = Socket.socketMessages.ToList();
			Socket.socketMessages.Clear();
		}
		// Entries are handled in arrival order, so a DISCONNECT is never processed before messages
		// that came in earlier.
		foreach(var m in messagesToProcess) {
			if(m.type == SocketMessage.Types.CONNECT) {
				OnOpen();
			}
			if(m.type == SocketMessage.Types.DISCONNECT) {
				OnClose();
			}
			if(m.type == SocketMessage.Types.MESSAGE) {
				OnMessage(m.message);
			}
		}
	}

	/// <summary>
	/// The order of sends is version, code, name, skin and team data, with READY last. Every piece
	/// of setup therefore reaches the server before READY.
	/// </summary>
	void OnOpen() {
		// show ads when ws opened
		Ads.Request();

		// send version
		Send (SendAction.VERSION, new SendDataItem(1, 1), new SendDataItem(40, 2));
		// The code is sent only when it is non-empty.
		if(Patreon.GalvaroCode != string.Empty){
			Send (SendAction.PATREON_CODE, new SendDataItem(Patreon.GalvaroCode));
		}
		// send username
		string name = PlayerPrefs.GetString ("name");
		// Names made only of whitespace are not sent, so the server receives no name.
		if (!string.IsNullOrEmpty (name) && name.Trim ().Length > 0) {
			Debug.Log ("send name " + name);
			Send (SendAction.SET_USERNAME, new SendDataItem(name));
		}

		//send skin
		Send (SendAction.SKIN, new SendDataItem(BlockSelect.skinColor,1), new SendDataItem(BlockSelect.skinPattern,1));

		//send myteam url
		if(GamemodeSelectButton.selectedGamemode == GamemodeSelectButton.GameMode.Teams) {
			// The share url, and the team name when this client hosts, are sent only in Teams
			// mode.
			Send (SendAction.MY_TEAM_URL, new SendDataItem(TeamsUI.shareUrl));
			if(TeamsUI.isHost) {
				Send(SendAction.SET_TEAM_USERNAME, new SendDataItem(TeamsUI.teamName));
			}
		}

		Debug.Log("client is ready");
		MyAnalytics.TrackGameStart();
		Send (SendAction.READY);
		connectionEstablishedOnce = true;
	}

	void OnClose() {
		Debug.Log ("OnClose called");
		TestConnectionFailed ();
	}

	public void Close() {
		if (ws != null) {
			Debug.Log("closing websocket, detaching event handlers");
			// Detaching RealOnClose first means the pending asynchronous close cannot enqueue a
			// second DISCONNECT. OnClose is called here synchronously instead.
			ws.OnOpen -= RealOnOpen;
			ws.OnMessage -= RealOnMessage;
			ws.OnClose -= RealOnClose;
			ws.CloseAsync();
			OnClose();
			// After this line, IsAlive is false and Send returns false until DoConnect runs again.
			ws = null;
		}
	}

	void TestConnectionFailed() {
		if(connectionEstablishedOnce) {
			CloseScene();
		}else {
			OnConnectionFailed();
		}
	}
	void OnConnectionFailed() {
		// serversJsonRetries starts at 0. The first failure raises it to 1 and refetches the
		// server list; a second failure raises it to 2 and closes the scene.
		Debug.Log("Connection to server failed, retrying servers.json");
		Servers.doConnectAfterServersGet = true;
		serversJsonRetries++;
		if(serversJsonRetries > 1) {
			CloseScene();
			return;
		}
		// A false return from the fetch start also ends the scene immediately.
		if(!Servers.self.GetServersCoroutine()) {
			CloseScene();
		}
	}

	void CloseScene() {
		// If the transition can't start, the game end runs at once without it.
		bool success = Transition.DoTransition(()=>GameEnd.OnGameEnd());
		if(!success) {
			GameEnd.OnGameEnd();
		}
	}
	int serversJsonRetries;


	/// <summary>
	/// Builds one binary frame: the action byte, then the bytes of each item not marked skip, in
	/// argument order. Returns false and sends nothing unless the socket is open.
	/// </summary>
	public static bool Send (SendAction action, params SendDataItem[] data) {
		if(ws != null && ws.ReadyState == WebSocketState.Open) {
			List<byte> bytes = new List<byte>();
			bytes.Add((byte)action);
			foreach(var d in data) {
				if(!d.skip) {
					bytes.AddRange(d.ToBytes());
				}
			}
			ws.Send(bytes.ToArray());
			return true;
		}
		return false;
	}

	void OnMessage(byte[] data) {
		if(data.Length > 0) {
			// The cast is not checked, so an unknown byte matches none of the branches below and
			// the message is ignored.
			ReceiveAction action = (ReceiveAction)data[0];

			// Layout: x at bytes 1-2, y at 3-4, player id at 5-6, direction at 7. Any eighth byte
			// or more makes the position also get added as a trail coordinate.
			if(action == ReceiveAction.PLAYER_POS && data.Length > 7) {
				int x = Util.BytesToInt(new byte[]{data[1], data[2]});
				int y = Util.BytesToInt(new byte[]{data[3], data[4]});
				int id = Util.BytesToInt(new byte[]{data[5], data[6]});
				Player p = PlayerManager.GetPlayer(id, PlayerManager.PlayerLists.Game);
				p.MoveRelativeToServerPosNextFrame();
				int dir = data[7];
				var position = new Vector2(x, y);

				var serverPos = position;

				// For example, thisServerAvgPing 0.2 with GLOBAL_SPEED 6 gives a lag of 0.6 units,
				// which is added along the reported direction.
				var sendLag = AvgPing.thisServerAvgPing / 2f * Config.GLOBAL_SPEED; //pingtime / 2 (to get lag of own packet) * 6 = players per second, how much he moved
				bool tooFarOff = true;
				// Only the own player is extrapolated and checked against local prediction. For
				// other players the direction is taken as is, tooFarOff stays true, and they are
				// snapped to the server position.
				if(p.isMyPlayer) {

					switch(dir) {
					case 0: //right
						serverPos = serverPos + Vector2.right * sendLag;
						break;
					case 1: //up
						serverPos = serverPos + Vector2.up * sendLag;
						break;
					case 2: //left
						serverPos = serverPos - Vector2.right * sendLag;
						break;
					case 3: //down
						serverPos = serverPos - Vector2.up * sendLag;
						break;
					}

					// The prediction is accepted when the direction matches the current or queued
					// one and the extrapolated position is within 1 unit on both axes.
					if((p.dir == dir || LocalPlayerMovement.myNextDir == dir) && Mathf.Abs(serverPos.x - p.pos.x) < 1 && Mathf.Abs(serverPos.y - p.pos.y) < 1) {
						tooFarOff = false;
					}

					// lastClientsideMoves works as a queue. Each update consumes its head, a head
					// matching the update confirms the prediction, and any mismatch discards the
					// whole queue.
					if(LocalPlayerMovement.lastClientsideMoves.Count > 0) {
						var lastClientsideMove = LocalPlayerMovement.lastClientsideMoves[0];
						LocalPlayerMovement.lastClientsideMoves.RemoveAt(0);
						if(lastClientsideMove.dir == dir && lastClientsideMove.pos == position) {
							tooFarOff = false;
						}else {
							LocalPlayerMovement.lastClientsideMoves = new List<ClientSideMove>();
						}
					}
					// On a misprediction the server's direction and position are adopted, the own
					// trail is requested again, and queued direction sends are dropped.
					if(tooFarOff) {
						LocalPlayerMovement.myNextDir  = dir;
						LocalPlayerMovement.ChangeMyDir(dir, position, false, false);
						Trail.StartRequestMyTrail();
						LocalPlayerMovement.sendDirQueue = new List<SendDirQueueItem>();
					}



					p.serverPos = serverPos;
					p.serverDir = dir;

					BlockManager.RemoveBlocksOutsideViewport(p.pos);
				}else {
					p.dir = dir;
				}

				// The player's position is overwritten only here, which for the own player means
				// only on a misprediction.
				if(tooFarOff) {
					p.pos = serverPos;
					if (data.Length > 8) {
						p.trail.AddCoord(position);
					}
				}
				p.SetDrawPos();
			}

			// Layout: two corners (x1, y1, x2, y2) as two-byte pairs at bytes 1-8, then single
			// bytes for the alert player id and the color.
			if(action == ReceiveAction.FILL_AREA && data.Length > 10) {
				int x1 = Util.BytesToInt(new byte[]{data[1], data[2]});
				int y1 = Util.BytesToInt(new byte[]{data[3], data[4]});
				int x2 = Util.BytesToInt(new byte[]{data[5], data[6]});
				int y2 = Util.BytesToInt(new byte[]{data[7], data[8]});
				int playerIdAlert = data[9];
				int color = data[10];
				BlockManager.FillArea(x1, y1, x2, y2, playerIdAlert, color, BlockManager.BlockFields.Game);
			}

			// Layout: a three-byte header holding the id at bytes 1-2, then 4 bytes per corner.
			// The modulo check admits only whole corners; for example, a length of 11 gives two
			// corners.
			if(action == ReceiveAction.SET_TRAIL && data.Length > 2 && (data.Length-3) % 4 == 0) {
				int id = Util.BytesToInt(new byte[]{data[1], data[2]});

				var p = PlayerManager.GetPlayer(id, PlayerManager.PlayerLists.Game);

				var newTrail = new List<Vector2>();
				var canResetTrailPos = true;

				for(int i = 3; i < data.Length; i += 4) {
					var trailVec = new Vector2(Util.BytesToInt(new byte[]{data[i], data[i+1]}), Util.BytesToInt(new byte[]{data[i+2], data[i+3]}));
					newTrail.Add(trailVec);
				}

				if(p.isMyPlayer) {

					// This flag is set when the trail was emptied while a request was pending.
					// Buffered local corners are then dropped instead of appended.
					if(Trail.skipTrailRequestResponse) {
						Trail.skipTrailRequestResponse = false;
						Trail.trailPushesDuringRequest = new List<Vector2>();
					}else {

						// In the response to the own request, corners pushed locally while waiting
						// are appended, and the trail position is kept rather than reset.
						if(Trail.isRequestingMyTrail) {
							Trail.isRequestingMyTrail = false;
							canResetTrailPos = false;
							foreach(var corner in Trail.trailPushesDuringRequest) {
								newTrail.Add(corner);
							}
							Trail.trailPushesDuringRequest = new List<Vector2>();
						}
						// The server reports corners while the local trail is empty, so the trail
						// is requested again.
						if(p.trail.Length <= 0 && newTrail.Count > 0) {
							Trail.StartRequestMyTrail();
						}
					}
				}

				p.trail.SetCorners(newTrail.ToArray(), canResetTrailPos);

			}

			// Layout: id at bytes 1-2, then the last position as x at 3-4 and y at 5-6.
			if(action == ReceiveAction.EMPTY_TRAIL_WITH_LAST_POS && data.Length > 6) {
				int id = Util.BytesToInt(new byte[]{data[1], data[2]});
				int posX = Util.BytesToInt(new byte[]{data[3], data[4]});
				int posY = Util.BytesToInt(new byte[]{data[5], data[6]});
				var p = PlayerManager.GetPlayer(id, PlayerManager.PlayerLists.Game);
				p.trail.Remove(new Vector2(posX, posY), true, false);
				if(p.isMyPlayer) {
					if(Trail.isRequestingMyTrail) {
						Trail.skipTrailRequestResponse = true;
					}
				}
			}

			// The position at bytes 3-6 is optional; without it, the player dies where it is.
			if(action == ReceiveAction.PLAYER_DIE && data.Length > 2) {
				int id = Util.BytesToInt(new byte[]{data[1], data[2]});
				var p = PlayerManager.GetPlayer(id, PlayerManager.PlayerLists.Game);
				if(data.Length > 6) {
					int posX = Util.BytesToInt(new byte[]{data[3], data[4]});
					int posY = Util.BytesToInt(new byte[]{data[5], data[6]});
					p.pos = new Vector2(posX, posY);
				}
				p.Die(true);

			}

			// The whole message, including the action byte, is passed on for parsing.
			if(action == ReceiveAction.CHUNK_OF_BLOCKS) {
				BlockManager.self.ParseReceivedChunk(data);
			}

			if(action == ReceiveAction.REMOVE_PLAYER && data.Length > 2) {
				int id = Util.BytesToInt(new byte[]{data[1], data[2]});
				PlayerManager.RemovePlayer(id);
			}

			if(action == ReceiveAction.PLAYER_NAME && data.Length > 3) {
				int id = Util.BytesToInt(new byte[]{data[1], data[2]});
				var p = PlayerManager.GetPlayer(id, PlayerManager.PlayerLists.Game);
				var name = string.Empty;
				try {
					// The name runs from byte 3 to the end. A decoding error is logged and leaves
					// the name empty; any other exception is rethrown.
					name = System.Text.Encoding.UTF8.GetString(data, 3, data.Length - 3 );
				}catch(Exception e) {
					if(e is ArgumentException || e is System.Text.DecoderFallbackException) {
						Debug.Log("error decoding player name " + e);
					}else {
						throw;
					}
				}
				name = WordFilter.Filter(name);
				p.SetName(name);
			}

			if(action == ReceiveAction.MY_SCORE && data.Length > 4) {
				// Blocks use bytes 1-4 and kills bytes 5-6 when present. For example, 120 blocks
				// and 3 kills give a score of 120 + 3*500 = 1620.
				int score = Util.BytesToInt(new byte[]{data[1], data[2], data[3], data[4]});
				int kills = 0;
				if(data.Length > 6) {
					kills = Util.BytesToInt(new byte[]{data[5], data[6]});
				}
				scoreText.blocks = score;
				scoreText.kills = kills;
				scoreText.score = (score + kills*500);
			}
			if(action == ReceiveAction.MY_RANK && data.Length > 2) {
				scoreText.rank = Util.BytesToInt(new byte[]{data[1], data[2]});
				scoreText.myRankSent = true;
			}

			if(action == ReceiveAction.LEADERBOARD && data.Length > 2) {
				scoreText.totalPlayers = Util.BytesToInt(new byte[]{data[1], data[2]});
				leaderBoardText.ParseData(data);
			}

			if(action == ReceiveAction.MAP_SIZE && data.Length > 2) {
				BlockManager.mapSize = Util.BytesToInt(new byte[]{data[1], data[2]});
			}

			// A death message may arrive without stats, but the death transition starts either
			// way.
			if(action == ReceiveAction.YOU_DED) {
				if(data.Length > 1) {
					LastGameStats.ParseDeathStats(data);
				}
				MyDeath.closedBecauseOfDeath = true;
				MyDeath.allowSkipDeathTransition = true;
				MyDeath.StartDeathTransitionTimeout();
			}

			if(action == ReceiveAction.MINIMAP) {
				minimap.ParseData(data);
			}

			if(action == ReceiveAction.PLAYER_SKIN && data.Length > 3) {
				int id = Util.BytesToInt(new byte[]{data[1], data[2]});
				var p = PlayerManager.GetPlayer(id, PlayerManager.PlayerLists.Game);
				p.SetSkin(data[3]);
			}

			if(action == ReceiveAction.READY) {
				Debug.Log("server is ready");
				Transition.Resume();
				LoginScreen.serverDidSendReady = true;
				// The server's READY is answered with a second READY, and the flag records that it
				// was sent.
				Send(SendAction.READY);
				LocalPlayerMovement.self.didSendSecondReady = true;
			}

			// Layout: player id at bytes 1-2, block skin id at 3, hit position at 4-7, and an
			// optional byte 8 that is 1 when the own player is behind.
			if(action == ReceiveAction.PLAYER_HIT_LINE && data.Length > 7) {
				int playerId = Util.BytesToInt(new byte[]{ data[1], data[2]});
				Player player = PlayerManager.GetPlayer(playerId, PlayerManager.PlayerLists.Game);

				byte bid = data[3];
				ColorGroup color = Util.GetColorForBlockSkinId(bid);

				int xPos = Util.BytesToInt(new byte[]{ data[4], data[5]});
				int yPos = Util.BytesToInt(new byte[]{ data[6], data[7]});
				var position = new Vector2(xPos, yPos);

				HitLine.Create(position, player.brightColor, color);

				bool isMyPlayerBehindHim = false;
				if(data.Length > 8) {
					isMyPlayerBehindHim = data[8] == 1;
				}

				// The camera shakes only for the own player and only when not marked as behind.
				if(player.isMyPlayer && !isMyPlayerBehindHim) {
					CamControls.DoCamShakeDir(player.dir, 10);
				}


			}

			if(action == ReceiveAction.PLAYER_HONK && data.Length > 3) {
				int playerId = Util.BytesToInt(new byte[]{data[1], data[2]});
				var player = PlayerManager.GetPlayer(playerId, PlayerManager.PlayerLists.Game);
				int honkType = data[3];
				player.DoHonk(honkType);
			}

			if(action == ReceiveAction.PONG) {
				AvgPing.Pong();
			}

			if(action == ReceiveAction.UNDO_PLAYER_DIE && data.Length > 2) {
				int id = Util.BytesToInt(new byte[]{data[1], data[2]});
				var p = PlayerManager.GetPlayer(id, PlayerManager.PlayerLists.Game);
				p.UndoDie();
			}

			if(action == ReceiveAction.TEAM_LIFE_COUNT && data.Length > 2) {
				// Both counts are single bytes, so each is between 0 and 255.
				int teamLives = data[1];
				int totalLives = data[2];
				heartsUI.SetCount(teamLives, totalLives);
			}
		}
	}






}



/// <summary>
/// Carries one queued socket event from the callback thread to Update; message is null unless type
/// is MESSAGE.
/// </summary>
public struct SocketMessage {
    public enum Types {
        CONNECT,
        DISCONNECT,
        MESSAGE,
    }
    public SocketMessage (Types type, byte[] message = null) {
        this.type = type;
        this.message = message;
    }
    public Types type {get; private set;}
    public byte[] message {get; private set;}
}
