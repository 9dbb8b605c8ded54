// Shared set-up of the tests: the stand-in servers, and a fresh start of the app as the host joins it
// (example/'s scenes and typed commands), with frames stepped through the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using StandInServers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<App> {
}

public class App : IDisposable {
	public const int HttpPort = 18080;

	static App() {
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + HttpPort);
		Scenes.Register();
	}

	public void Dispose() {
		Quit();
	}

	/// <summary>
	/// Quits the running app, restarts the servers and opens the app anew on Login, its state reset as
	/// a new launch; the saved preferences are given.
	/// </summary>
	public static void Start(Settings settings = null, Dictionary<string, object> prefs = null) {
		Quit();
		settings = settings ?? new Settings();
		settings.HttpPort = HttpPort;
		StandIns.Start(settings);
		Thread.Sleep(50);
		StandIn.Reset();
		ResetStatics();
		PlayerPrefs.UseFile(null);
		foreach (var pref in prefs ?? new Dictionary<string, object>()) {
			if (pref.Value is int) {
				PlayerPrefs.SetInt(pref.Key, (int)pref.Value);
			} else {
				PlayerPrefs.SetString(pref.Key, (string)pref.Value);
			}
		}
		SceneManager.LoadScene("Login");
		Host.Step(0);
	}

	static void Quit() {
		StandIn.Quit();
		StandIns.Stop();
	}

	/// <summary>
	/// The game's static state goes back to its first values; the colours stay, as they never change.
	/// </summary>
	static void ResetStatics() {
		foreach (Type type in typeof(Socket).Assembly.GetTypes().Where(t => t != typeof(Colors) && !t.ContainsGenericParameters)) {
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (!field.IsLiteral && !field.IsInitOnly) {
					field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				}
			}
			if (type.TypeInitializer != null) {
				type.TypeInitializer.Invoke(null, null);
			}
		}
	}

	public static void Frames(int count = 1) {
		for (int i = 0; i < count; i++) {
			Host.Step(1 / 60f);
		}
	}

	/// <summary>
	/// Steps frames, with real time passing for the sockets, until the condition holds.
	/// </summary>
	public static void Until(Func<bool> condition, string what, float seconds = 10) {
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition()) {
			Assert.True(DateTime.Now < end, "timed out waiting for " + what + "\n" + Host.ScreenText());
			Frames();
			Thread.Sleep(2);
		}
	}

	/// <summary>
	/// A typed command, played over its frames.
	/// </summary>
	public static void Do(string command) {
		Assert.True(Host.Command(command), command);
		do {
			Frames();
		} while (Host.busy);
	}

	public static string Screen {
		get { return Host.ScreenText(); }
	}

	/// <summary>
	/// The actions the game server received, in order.
	/// </summary>
	public static List<Socket.SendAction> GameGot() {
		return GameServer.Received.Select(p => (Socket.SendAction)p[0]).ToList();
	}

	public static byte[] LastGot(Socket.SendAction action) {
		return GameServer.Received.Last(p => p[0] == (byte)action);
	}

	public static void ServersReady() {
		Until(() => Servers.locations.Length > 0 && Servers.locations[0].pingTries >= 4, "the servers list and pings");
	}

	/// <summary>
	/// Joins a normal game and waits until the server's READY uncovers it.
	/// </summary>
	public static void Join(string name = "bob") {
		ServersReady();
		Do("name " + name);
		Do("press Join");
		Until(() => LocalPlayerMovement.self != null && LocalPlayerMovement.self.didSendSecondReady && Transition.self.cover.alpha == 0, "the game to start");
	}

	/// <summary>
	/// Leaves the game through Escape and the dialog's Yes, back on Login.
	/// </summary>
	public static void Leave() {
		Do("key escape");
		Do("press Yes");
		Until(() => SceneManager.GetActiveScene().name == "Login" && Transition.self.cover.alpha == 0, "the Login screen");
	}

	public static void Server(string line) {
		Assert.NotNull(GameServer.SendLine(line));
	}

	public static Player MyPlayer {
		get { return LocalPlayerMovement.myPlayer; }
	}
}
