// Engine stand-in: the app's saved key/value store; kept in a file when the host names one.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		static Dictionary<string, object> values = new Dictionary<string, object>();
		static string file;

		/// <summary>
		/// Stand-in's own: keeps the store in a file, loading what it holds; null keeps it in memory
		/// and empties it.
		/// </summary>
		public static void UseFile(string path) {
			file = path;
			values = path != null && File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
		}

		public static string GetString(string key) {
			object value;
			return values.TryGetValue(key, out value) && value is string ? (string)value : string.Empty;
		}

		public static void SetString(string key, string value) {
			Set(key, value);
		}

		public static int GetInt(string key) {
			object value;
			return values.TryGetValue(key, out value) && !(value is string) ? System.Convert.ToInt32(value) : 0;
		}

		public static void SetInt(string key, int value) {
			Set(key, value);
		}

		static void Set(string key, object value) {
			values[key] = value;
			if (file != null) {
				File.WriteAllText(file, JsonConvert.SerializeObject(values));
			}
		}
	}
}
