// Stand-in for the game's web servers: server list, sign-in, billing and play counter over HTTP.
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace StandInServers {
	// Reached as an http_proxy, so only the path of each request matters.
	public static class HttpStandIn {
		static HttpListener listener;
		static Thread thread;
		static int lastPlayId;
		static readonly List<string> requests = new List<string>();

		// A snapshot of the path and query of every request since Start.
		public static List<string> Requests {
			get { lock (requests) return new List<string>(requests); }
		}

		internal static void Start(int port) {
			lock (requests) requests.Clear();
			listener = new HttpListener();
			listener.Prefixes.Add("http://*:" + port + "/");
			listener.Start();
			var l = listener;
			thread = new Thread(() => Serve(l)) { IsBackground = true, Name = "http" };
			thread.Start();
		}

		internal static void Stop() {
			if (listener == null) {
				return;
			}
			// Unblocks GetContext; Mono aborts at exit while a thread still waits in it.
			listener.Stop();
			listener.Close();
			thread.Join(2000);
			listener = null;
			thread = null;
		}

		static void Serve(HttpListener l) {
			while (true) {
				HttpListenerContext context;
				try {
					context = l.GetContext();
				} catch (Exception) {
					return; // stopped
				}
				try {
					Answer(context);
				} catch (Exception e) {
					Console.WriteLine("http error: " + e.Message);
				}
			}
		}

		static void Answer(HttpListenerContext context) {
			var request = context.Request;
			Console.WriteLine("http " + request.HttpMethod + " " + request.Url.PathAndQuery);
			lock (requests) requests.Add(request.Url.PathAndQuery);
			string body = "", type = "text/plain";
			int status = 200;
			switch (request.Url.AbsolutePath) {
				case "/json/servers.2.json":
					body = ServersJson(StandIns.Current);
					type = "application/json";
					break;
				case "/login2.php":
				case "/requestPledge2.php":
					// Sign-in and billing always refuse: an empty answer grants nothing.
					break;
				case "/play.php":
					if (string.IsNullOrEmpty(request.QueryString["id"])) {
						body = Interlocked.Increment(ref lastPlayId).ToString();
					}
					break;
				default:
					status = 404;
					body = "not found";
					break;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			var response = context.Response;
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		// One local location with both game modes (the default one with a second lobby), and one team
		// server, all on this machine.
		public static string ServersJson(Settings s) {
			int port = StandIns.WebSocketPort;
			string lobby = "{\"port\":" + port + ",\"hash\":\"local\",\"ipv4\":\"127.0.0.1\",\"ipv6\":\"::1\"}";
			string second = "{\"port\":" + StandIns.SecondLobbyPort + ",\"hash\":\"second\",\"ipv4\":\"127.0.0.1\",\"ipv6\":\"::1\"}";
			string modes = "";
			foreach (string gm in new[] { "default", "teams" }) {
				modes += (modes == "" ? "" : ",") + "{\"gm\":\"" + gm + "\",\"versions\":[{\"ver\":1,\"lobbies\":[" + lobby + (gm == "default" ? "," + second : "") + "]}]}";
			}
			return "{\"locations\":[{\"loc\":\"local\",\"locId\":1,\"pingIpv4\":\"127.0.0.1\",\"pingIpv6\":\"::1\","
				+ "\"gamemodes\":[" + modes + "]}],"
				+ "\"requiredMobileVersion\":" + s.RequiredMobileVersion + ",\"mobileAdData\":{},"
				+ "\"teamServers\":[{\"ipv4\":\"127.0.0.1\",\"ipv6\":\"::1\",\"port\":" + port + ",\"letter\":\"a\",\"active\":true}]}";
		}
	}
}
