// Stand-in for the game's servers: settings, and starting and stopping every server at once.
using System;
using System.Collections.Generic;
using System.Net;
using WebSocketSharp.Server;

namespace StandInServers {
	public class Settings {
		public int HttpPort { get; set; } = 8080;
		public int RequiredMobileVersion { get; set; } = 40;
		public int TeamSize { get; set; } = 4;
		public int MapSize { get; set; } = 160;

		public const string Usage = "usage: Servers.exe [--http-port N] [--required-version N] [--team-size N] [--map-size N]\n"
			+ "(or the variables SERVERS_HTTP_PORT, SERVERS_REQUIRED_VERSION, SERVERS_TEAM_SIZE, SERVERS_MAP_SIZE)\n"
			+ "websockets: port 7999 /ping /galvaro /teamServer (lobby hash \"local\"), port 7998 /galvaro (lobby hash \"second\")";

		static readonly string[] flags = { "http-port", "required-version", "team-size", "map-size" };

		// Environment variables first, then flags over them; throws ArgumentException on mistakes.
		public static Settings FromArgs(string[] args) {
			var values = new Dictionary<string, string>();
			foreach (string flag in flags) {
				string env = Environment.GetEnvironmentVariable("SERVERS_" + flag.Replace('-', '_').ToUpperInvariant());
				if (!string.IsNullOrEmpty(env)) {
					values[flag] = env;
				}
			}
			for (int i = 0; i < args.Length; i++) {
				string flag = args[i].StartsWith("--") ? args[i].Substring(2) : "";
				if (Array.IndexOf(flags, flag) < 0 || i + 1 == args.Length) {
					throw new ArgumentException("unknown flag or missing value: " + args[i]);
				}
				values[flag] = args[++i];
			}
			var s = new Settings();
			foreach (var kv in values) {
				int n;
				if (!int.TryParse(kv.Value, out n) || n < 1 || n > 65535) {
					throw new ArgumentException("--" + kv.Key + " needs a number from 1 to 65535, not " + kv.Value);
				}
				switch (kv.Key) {
					case "http-port": s.HttpPort = n; break;
					case "required-version": s.RequiredMobileVersion = n; break;
					case "team-size": s.TeamSize = n; break;
					case "map-size": s.MapSize = n; break;
				}
			}
			return s;
		}
	}

	public static class StandIns {
		// The client pings on this port whatever the server list says, so it is fixed.
		public const int WebSocketPort = 7999;
		// The game server again, for the default mode's second lobby (hash "second").
		public const int SecondLobbyPort = 7998;

		public static Settings Current { get; private set; } = new Settings();

		static readonly object gate = new object();
		static readonly List<WebSocketServer> sockets = new List<WebSocketServer>();

		// Starts (or restarts) HTTP and the websockets on 127.0.0.1 and ::1; throws if a port is taken.
		public static void Start(Settings settings) {
			lock (gate) {
				Stop();
				Current = settings ?? new Settings();
				GameServer.Reset();
				TeamServer.Reset();
				HttpStandIn.Start(Current.HttpPort);
				Console.WriteLine("http on http://*:" + Current.HttpPort + "/ (use it as http_proxy)");
				foreach (int port in new[] { WebSocketPort, SecondLobbyPort }) {
					foreach (IPAddress address in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback }) {
						var server = new WebSocketServer(address, port);
						server.Log.Output = (data, file) => Console.WriteLine("ws " + data.Level + ": " + data.Message);
						server.AddWebSocketService<GameServer.Session>("/galvaro");
						if (port == WebSocketPort) {
							server.AddWebSocketService<GameServer.PingSession>("/ping");
							server.AddWebSocketService<TeamServer.Session>("/teamServer");
						}
						try {
							server.Start();
						} catch (Exception e) {
							if (address.Equals(IPAddress.Loopback)) {
								Stop();
								throw;
							}
							// IPv6 may be missing on a machine; clients then just fail to reach it.
							Console.WriteLine("websockets on [::1] unavailable: " + e.Message);
							continue;
						}
						sockets.Add(server);
						Console.WriteLine("websockets on " + address + " port " + port + (port == WebSocketPort ? ": /ping /galvaro /teamServer" : ": /galvaro"));
					}
				}
			}
		}

		// Stops everything; safe to call when nothing runs.
		public static void Stop() {
			lock (gate) {
				foreach (var server in sockets) {
					try {
						server.Stop();
					} catch (Exception e) {
						Console.WriteLine("websocket stop: " + e.Message);
					}
				}
				sockets.Clear();
				HttpStandIn.Stop();
			}
		}
	}
}
