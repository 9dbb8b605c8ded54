// Stand-in for the game's servers: one console program serving them all on this machine.
//
// Run: mono Servers.exe [--http-port N] [--required-version N] [--team-size N] [--map-size N]
//   --http-port         HTTP listener on http://*:N/, used by the client as http_proxy (8080)
//   --required-version  requiredMobileVersion in the server list (40; above 40 the client is outdated)
//   --team-size         members per team before TEAM_IS_FULL (4)
//   --map-size          MAP_SIZE sent to game clients (160)
// Variables SERVERS_HTTP_PORT, SERVERS_REQUIRED_VERSION, SERVERS_TEAM_SIZE and
// SERVERS_MAP_SIZE set the same; flags win. --help prints the usage.
// Websockets are always on 127.0.0.1 and ::1: port 7999 /ping, /galvaro, /teamServer (the lobby
// with hash "local"), and port 7998 /galvaro (the default mode's second lobby, hash "second").
//
// Console: each stdin line is a packet sent to every connected game client:
//   ACTION field...   ACTION is a server-to-client action name (e.g. PLAYER_POS), any case;
//   a field is N (2 bytes), N:1, N:2 or N:4 (big-endian), "text with spaces", or any other word as text.
//   e.g.  PLAYER_POS 10 20 1 0:1    PLAYER_NAME 1 "bob the builder"    LEADERBOARD 2 500:4 5:1 alice
// "quit" or Ctrl+C stops everything cleanly; SIGTERM ends the process at once; end of stdin does not stop it.
using System;
using System.Threading;

namespace StandInServers {
	static class Program {
		static readonly ManualResetEvent quit = new ManualResetEvent(false);

		static int Main(string[] args) {
			if (Array.IndexOf(args, "--help") >= 0 || Array.IndexOf(args, "-h") >= 0) {
				Console.WriteLine(Settings.Usage);
				return 0;
			}
			try {
				StandIns.Start(Settings.FromArgs(args));
			} catch (ArgumentException e) {
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Settings.Usage);
				return 2;
			} catch (Exception e) {
				Console.Error.WriteLine("cannot start: " + e.Message);
				return 1;
			}
			Console.CancelKeyPress += (sender, e) => {
				e.Cancel = true;
				quit.Set();
			};
			new Thread(ReadConsole) { IsBackground = true, Name = "console" }.Start();
			quit.WaitOne();
			Console.WriteLine("stopping");
			StandIns.Stop();
			return 0;
		}

		static void ReadConsole() {
			string line;
			while ((line = Console.ReadLine()) != null) {
				line = line.Trim();
				if (line == "quit") {
					quit.Set();
					return;
				}
				if (line != "") {
					GameServer.SendLine(line);
				}
			}
			// End of input (e.g. run in the background): keep serving until killed.
		}
	}
}
