// Jobs on the Login screen: opening the app, the name, joining and the out-of-date app.
using System.Collections.Generic;
using System.Linq;
using StandInServers;
using UnityEngine;
using Xunit;

[Collection("app")]
public class LoginTests {
	[Fact]
	public void OpeningTheAppShowsTheBuildTheSavedNameAndPingsTheServers() {
		App.Start(prefs: new Dictionary<string, string> { { "name", "alice" } });
		App.ServersReady();
		Assert.Contains("Version: build 40", App.Screen);
		Assert.Contains("NameField [alice]", App.Screen);
		Assert.Contains(HttpStandIn.Requests, r => r == "/json/servers.2.json");
		Assert.True(Servers.locations[0].pingTries6 >= 4);
	}
}
