// Stand-in for the team server: a plain lobby that groups players and starts their game.
using System;
using System.Collections.Generic;
using System.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StandInServers {
	public static class TeamServer {
		// Client to server (first byte).
		public enum In { NONE, REQUEST_TEAM_ID, MY_USERNAME, START_GAME, PING_DATA, SEND_IPS, SET_TEAM_USERNAME }

		// Server to client (first byte).
		public enum Out { NONE, URL, BECOME_HOST, ADD_PLAYER, REMOVE_PLAYER, REQUEST_IPS, GAME_START, TEAM_IS_FULL, SET_TEAM_USERNAME }

		static readonly string[] inLayouts = { "", "s", "s", "", "*122", "1ls", "s" };
		static readonly string[] outLayouts = { "", "s", "", "1s", "1", "1", "1ls", "", "s" };

		class Team {
			public string Id;
			public string Name;
			public int NextMemberId;
			public readonly List<Session> Members = new List<Session>();
		}

		// One lock for all team state; packets are sent while holding it, so their order holds.
		static readonly object gate = new object();
		static readonly Dictionary<string, Team> teams = new Dictionary<string, Team>();
		static readonly Random random = new Random();
		static readonly List<byte[]> received = new List<byte[]>();

		// A snapshot of every packet received from team clients since Start.
		public static List<byte[]> Received {
			get { lock (received) return new List<byte[]>(received); }
		}

		internal static void Reset() {
			lock (received) received.Clear();
			lock (gate) teams.Clear();
		}

		static string NewTeamId() {
			string id;
			do {
				id = random.Next(100000, 1000000).ToString();
			} while (teams.ContainsKey(id));
			return id;
		}

		// /teamServer: one team member per connection.
		internal class Session : WebSocketBehavior {
			Team team;
			int memberId;
			string name; // null until MY_USERNAME
			int bestLocation; // from PING_DATA, 0 when none

			bool IsHost {
				get { return team != null && team.Members[0] == this; }
			}

			// Tells members apart in the log.
			string Whose() {
				return team == null ? "" : "  [team " + team.Id + " member " + memberId + "]";
			}

			void SendPacket(PacketWriter packet) {
				byte[] data = packet.ToArray();
				Console.WriteLine("team -> " + Packet.Describe(typeof(Out), outLayouts, data) + Whose());
				if (State == WebSocketState.Open) {
					Send(data);
				}
			}

			void ToMembers(PacketWriter packet, bool includingMe) {
				foreach (var m in team.Members.ToArray()) {
					if (includingMe || m != this) {
						m.SendPacket(packet);
					}
				}
			}

			protected override void OnOpen() {
				Console.WriteLine("team: connection from " + Context.UserEndPoint);
			}

			protected override void OnClose(CloseEventArgs e) {
				lock (gate) {
					Console.WriteLine("team: connection closed" + Whose());
					Leave();
				}
			}

			protected override void OnMessage(MessageEventArgs e) {
				byte[] d = e.RawData;
				lock (received) received.Add(d);
				lock (gate) {
					Console.WriteLine("team <- " + Packet.Describe(typeof(In), inLayouts, d) + Whose());
					if (d.Length == 0) {
						return;
					}
					switch ((In)d[0]) {
						case In.REQUEST_TEAM_ID:
							Join(Packet.ReadText(d, 1).Trim());
							break;
						case In.MY_USERNAME:
							name = Packet.ReadText(d, 1);
							if (team != null) {
								ToMembers(new PacketWriter(Out.ADD_PLAYER).U8(memberId).Text(name), true);
							}
							break;
						case In.SET_TEAM_USERNAME:
							// Only the host names the team; joiners send their old name too.
							if (IsHost) {
								team.Name = Packet.ReadText(d, 1);
								ToMembers(new PacketWriter(Out.SET_TEAM_USERNAME).Text(team.Name), false);
							}
							break;
						case In.PING_DATA:
							bestLocation = BestLocation(d);
							break;
						case In.START_GAME:
							if (IsHost) {
								SendPacket(new PacketWriter(Out.REQUEST_IPS).U8(bestLocation));
							}
							break;
						case In.SEND_IPS:
							if (IsHost) {
								ToMembers(new PacketWriter(Out.GAME_START).Bytes(d.Skip(1)), true);
							}
							break;
					}
				}
			}

			void Join(string id) {
				Leave();
				if (id == "") {
					id = NewTeamId();
				}
				Team t;
				if (!teams.TryGetValue(id, out t)) {
					t = new Team { Id = id };
					teams[id] = t;
				}
				if (t.Members.Count >= StandIns.Current.TeamSize) {
					SendPacket(new PacketWriter(Out.TEAM_IS_FULL));
					return;
				}
				team = t;
				memberId = t.NextMemberId++ & 0xff;
				t.Members.Add(this);
				SendPacket(new PacketWriter(Out.URL).Text(id));
				if (IsHost) {
					SendPacket(new PacketWriter(Out.BECOME_HOST));
				}
				foreach (var m in t.Members) {
					if (m != this && m.name != null) {
						SendPacket(new PacketWriter(Out.ADD_PLAYER).U8(m.memberId).Text(m.name));
					}
				}
				if (t.Name != null) {
					SendPacket(new PacketWriter(Out.SET_TEAM_USERNAME).Text(t.Name));
				}
				if (name != null) {
					ToMembers(new PacketWriter(Out.ADD_PLAYER).U8(memberId).Text(name), true);
				}
			}

			void Leave() {
				if (team == null) {
					return;
				}
				Team t = team;
				bool wasHost = IsHost;
				t.Members.Remove(this);
				team = null;
				foreach (var m in t.Members) {
					m.SendPacket(new PacketWriter(Out.REMOVE_PLAYER).U8(memberId));
				}
				if (t.Members.Count == 0) {
					teams.Remove(t.Id);
				} else if (wasHost) {
					t.Members[0].SendPacket(new PacketWriter(Out.BECOME_HOST));
				}
			}

			// Entries of location 1B, ping 2B, ping6 2B; a ping of 0 means not measured.
			static int BestLocation(byte[] d) {
				int best = 0;
				long bestPing = long.MaxValue;
				for (int p = 1; p + 5 <= d.Length; p += 5) {
					long ping = Math.Min(Measured(Packet.ReadInt(d, p + 1, 2)), Measured(Packet.ReadInt(d, p + 3, 2)));
					if (ping < bestPing) {
						bestPing = ping;
						best = d[p];
					}
				}
				return best;
			}

			static long Measured(int ping) {
				return ping > 0 ? ping : long.MaxValue - 1;
			}
		}
	}
}
