// The Unity player's part: loads "Login" first and runs the frame loop in real time, taking typed
// commands on standard input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game with its prefs file and the code-built scenes, and loads Login. A background
/// thread turns standard input into queued lines, and each pass hands those lines to Host only
/// while no earlier command is still playing. Each pass then steps one frame by the real time that
/// has passed.
/// </summary>
public static class Program {
	public static void Main() {
		PlayerPrefs.UseFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "prefs.json"));
		Scenes.Register();
		SceneManager.LoadScene("Login");
		Host.Step(0);
		Console.WriteLine("commands: " + Host.Help);

		var typed = new BlockingCollection<string>();
		new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) {
				typed.Add(line);
			}
			// End of input is queued as a typed quit, so the loop winds down when input closes.
			typed.Add("quit");
		}) { IsBackground = true }.Start();

		DateTime last = DateTime.Now;
		while (!StandIn.quitRequested) {
			string line;
			while (!Host.busy && typed.TryTake(out line)) {
				if (line.Trim() == "quit") {
					Application.Quit();
				} else if (line.Trim() != string.Empty && !Host.Command(line)) {
					Console.WriteLine("commands: " + Host.Help);
				}
			}
			DateTime now = DateTime.Now;
			Host.Step((float)(now - last).TotalSeconds);
			last = now;
			Thread.Sleep(16);
		}
		StandIn.Quit();
	}
}
