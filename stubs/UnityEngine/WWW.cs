// Engine stand-in: a real HTTP GET through HttpClient, which honours the http_proxy variable.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW {
		static HttpClient client;
		Task task;

		public string text { get; private set; }
		public string error { get; private set; }

		public bool isDone {
			get { return task.IsCompleted; }
		}

		public WWW(string url) {
			text = string.Empty;
			if (client == null) {
				// A fixed ten-second timeout, which Unity's WWW lacks.
				client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
			}
			task = Fetch(url);
		}

		async Task Fetch(string url) {
			try {
				HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);
				if (response.IsSuccessStatusCode) {
					text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				} else {
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				error = e.Message;
			}
		}
	}
}
