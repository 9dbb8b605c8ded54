// Engine stand-in: hands JSON to Newtonsoft.Json; field initialisers stay for absent fields, and bad
// JSON throws ArgumentException, as in the engine.
using System;
using Newtonsoft.Json;

namespace UnityEngine {
	public static class JsonUtility {
		public static T FromJson<T>(string json) {
			try {
				return JsonConvert.DeserializeObject<T>(json);
			} catch (JsonException e) {
				throw new ArgumentException(e.Message, e);
			}
		}
	}
}
