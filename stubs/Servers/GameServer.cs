// Stand-in for the game server: ping replies, a start handshake, echoes, and console packets.
using System;
using System.Collections.Generic;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StandInServers {
	public static class GameServer {
		// Client to server (first byte).
		public enum In {
			NONE, UPDATE_DIR, SET_USERNAME, SKIN, READY, REQUEST_CLOSE, HONK, PING,
			REQUEST_MY_TRAIL, MY_TEAM_URL, SET_TEAM_USERNAME, VERSION, PATREON_CODE,
		}

		// Server to client (first byte).
		public enum Out {
			NONE, UPDATE_BLOCKS, PLAYER_POS, FILL_AREA, SET_TRAIL, PLAYER_DIE, CHUNK_OF_BLOCKS,
			REMOVE_PLAYER, PLAYER_NAME, MY_SCORE, MY_RANK, LEADERBOARD, MAP_SIZE, YOU_DED, MINIMAP,
			PLAYER_SKIN, EMPTY_TRAIL_WITH_LAST_POS, READY, PLAYER_HIT_LINE, REFRESH_AFTER_DIE,
			PLAYER_HONK, PONG, UNDO_PLAYER_DIE, TEAM_LIFE_COUNT,
		}

		// Field layouts for the log, see Packet.Describe.
		static readonly string[] inLayouts = { "", "122", "s", "11", "", "", "1", "", "", "s", "s", "12", "s" };
		static readonly string[] outLayouts = {
			"", "", "22211", "222211", "2*22", "222", "2222", "2", "2s", "42", "2", "2*4p", "2",
			"422441s", "1", "21", "222", "", "21221", "", "21", "", "2", "11",
		};

		static readonly List<byte[]> received = new List<byte[]>();
		static readonly List<Session> sessions = new List<Session>();

		// A snapshot of every packet received from game clients since Start.
		public static List<byte[]> Received {
			get { lock (received) return new List<byte[]>(received); }
		}

		public static int ClientCount {
			get { lock (sessions) return sessions.Count; }
		}

		internal static void Reset() {
			lock (received) received.Clear();
			lock (sessions) sessions.Clear();
		}

		// Sends a packet to every connected game client.
		public static void Broadcast(byte[] packet) {
			Session[] all;
			lock (sessions) all = sessions.ToArray();
			if (all.Length == 0) {
				Console.WriteLine("game: no client connected, nothing sent");
			}
			foreach (var s in all) {
				s.SendPacket(packet);
			}
		}

		// Parses a console line (see Program.cs) and broadcasts it; returns the packet, or null.
		public static byte[] SendLine(string line) {
			string error;
			byte[] packet = Packet.ParseLine(typeof(Out), line, out error);
			if (packet == null) {
				Console.WriteLine("error: " + error);
			} else {
				Broadcast(packet);
			}
			return packet;
		}

		// /ping: every message is answered with one byte.
		internal class PingSession : WebSocketBehavior {
			protected override void OnOpen() {
				Console.WriteLine("ping: connection from " + Context.UserEndPoint);
			}
			protected override void OnMessage(MessageEventArgs e) {
				Send(new byte[1]);
			}
		}

		// /galvaro: one player, id 0, per connection.
		internal class Session : WebSocketBehavior {
			string name = "";
			int skin;
			bool started;
			readonly List<int[]> corners = new List<int[]>();

			protected override void OnOpen() {
				lock (sessions) sessions.Add(this);
				Console.WriteLine("game: connection from " + Context.UserEndPoint);
			}

			protected override void OnClose(CloseEventArgs e) {
				lock (sessions) sessions.Remove(this);
				Console.WriteLine("game: connection closed");
			}

			internal void SendPacket(byte[] packet) {
				Console.WriteLine("game -> " + Packet.Describe(typeof(Out), outLayouts, packet));
				if (State == WebSocketState.Open) {
					Send(packet);
				}
			}

			void Reply(PacketWriter packet) {
				SendPacket(packet.ToArray());
			}

			protected override void OnMessage(MessageEventArgs e) {
				byte[] d = e.RawData;
				lock (received) received.Add(d);
				Console.WriteLine("game <- " + Packet.Describe(typeof(In), inLayouts, d));
				if (d.Length == 0) {
					return;
				}
				switch ((In)d[0]) {
					case In.SET_USERNAME:
						name = Packet.ReadText(d, 1);
						break;
					case In.SKIN:
						if (d.Length > 1) {
							skin = d[1];
						}
						break;
					case In.READY:
						// Only the first READY starts the game; later ones are just logged.
						if (!started) {
							started = true;
							Handshake();
						}
						break;
					case In.PING:
						Reply(new PacketWriter(Out.PONG));
						break;
					case In.UPDATE_DIR:
						if (d.Length >= 6) {
							int x = Packet.ReadInt(d, 2, 2), y = Packet.ReadInt(d, 4, 2);
							corners.Add(new[] { x, y });
							Reply(new PacketWriter(Out.PLAYER_POS).U16(x).U16(y).U16(0).U8(d[1]));
						}
						break;
					case In.HONK:
						if (d.Length > 1) {
							Reply(new PacketWriter(Out.PLAYER_HONK).U16(0).U8(d[1]));
						}
						break;
					case In.REQUEST_MY_TRAIL:
						var trail = new PacketWriter(Out.SET_TRAIL).U16(0);
						foreach (int[] c in corners) {
							trail.U16(c[0]).U16(c[1]);
						}
						Reply(trail);
						break;
					case In.REQUEST_CLOSE:
						Context.WebSocket.CloseAsync();
						break;
				}
			}

			// What a game needs to start: map, own skin, name, position, blocks around it, READY.
			void Handshake() {
				int size = StandIns.Current.MapSize, centre = size / 2;
				int block = skin + 1; // block ids are skin ids + 1; 0 is grey
				Reply(new PacketWriter(Out.MAP_SIZE).U16(size));
				Reply(new PacketWriter(Out.PLAYER_SKIN).U16(0).U8(block));
				if (name != "") {
					Reply(new PacketWriter(Out.PLAYER_NAME).U16(0).Text(name));
				}
				Reply(new PacketWriter(Out.PLAYER_POS).U16(centre).U16(centre).U16(0).U8(0));
				// An 11x11 chunk around the centre, the middle 3x3 owned.
				int x0 = Math.Max(0, centre - 5), y0 = Math.Max(0, centre - 5);
				int w = Math.Min(11, size - x0), h = Math.Min(11, size - y0);
				var chunk = new PacketWriter(Out.CHUNK_OF_BLOCKS).U16(x0).U16(y0).U16(w).U16(h);
				for (int y = y0; y < y0 + h; y++) {
					for (int x = x0; x < x0 + w; x++) {
						chunk.U8(Math.Abs(x - centre) <= 1 && Math.Abs(y - centre) <= 1 ? block : 0);
					}
				}
				Reply(chunk);
				Reply(new PacketWriter(Out.READY));
			}
		}
	}
}
