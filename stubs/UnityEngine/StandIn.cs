// Engine stand-in: the stand-in's own calls, not engine API. The host steps frames, registers scene
// builders, presses keys and touches, fires UI events and reads the clipboard through this class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public static class StandIn {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		internal static string sceneToLoad;
		static bool building;
		static Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		/// <summary>
		/// What the device's clipboard holds, and every URL handed to the device's browser.
		/// </summary>
		public static string clipboard = string.Empty;
		public static List<string> openedUrls = new List<string>();
		public static bool quitRequested;

		/// <summary>
		/// Scenes are not files here: the host registers code that builds each one.
		/// </summary>
		public static void RegisterScene(string name, Action build) {
			sceneBuilders[name] = build;
		}

		/// <summary>
		/// One frame: Start for new scripts, Update, coroutines, LateUpdate, then the frame's
		/// destroys and scene load.
		/// </summary>
		public static void Step(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			foreach (MonoBehaviour b in behaviours.ToList()) {
				if (!b.started && Live(b)) {
					b.started = true;
					Send(b, "Start");
				}
			}
			foreach (MonoBehaviour b in behaviours.ToList()) {
				if (b.started && Live(b)) {
					Send(b, "Update");
				}
			}
			foreach (Coroutine c in coroutines.ToList()) {
				c.Resume();
			}
			foreach (MonoBehaviour b in behaviours.ToList()) {
				if (b.started && Live(b)) {
					Send(b, "LateUpdate");
				}
			}
			EndFrame();
			Input.EndFrame();
		}

		/// <summary>
		/// Sends OnApplicationQuit to every live script, as the engine does when the app ends.
		/// </summary>
		public static void Quit() {
			foreach (MonoBehaviour b in behaviours.ToList()) {
				Send(b, "OnApplicationQuit");
			}
		}

		/// <summary>
		/// Destroys every object and clears the frame loop, the clock, input and the device's state,
		/// as a fresh start of the app.
		/// </summary>
		public static void Reset() {
			foreach (GameObject go in objects.ToList()) {
				DestroyNow(go);
			}
			behaviours.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			sceneToLoad = null;
			SceneManagement.SceneManager.activeScene = new SceneManagement.Scene();
			Time.time = 0;
			Input.EndFrame();
			clipboard = string.Empty;
			openedUrls.Clear();
			quitRequested = false;
		}

		/// <summary>
		/// Marks a built hierarchy as a prefab: it is out of the running scene, gets no messages and
		/// is only copied by Instantiate.
		/// </summary>
		public static void MakePrefab(GameObject go) {
			go.isPrefab = true;
			go.keptOnLoad = true;
			foreach (Transform child in go.transform) {
				MakePrefab(child.gameObject);
			}
		}

		/// <summary>
		/// Fires a UI event on an object's EventTrigger, as a touch on it would.
		/// </summary>
		public static void Fire(GameObject go, EventTriggerType type) {
			foreach (EventTrigger trigger in go.GetComponents<EventTrigger>()) {
				foreach (EventTrigger.Entry entry in trigger.triggers.ToList()) {
					if (entry.eventID == type) {
						entry.callback.Invoke(new BaseEventData());
					}
				}
			}
		}

		/// <summary>
		/// A press and release on a button, as a touch on it gives.
		/// </summary>
		public static void Click(GameObject go) {
			Fire(go, EventTriggerType.PointerDown);
			Fire(go, EventTriggerType.PointerUp);
		}

		internal static bool Live(MonoBehaviour b) {
			return !b.destroyed && b.awoken && b.enabled && !b.gameObject.isPrefab && b.gameObject.activeInHierarchy;
		}

		/// <summary>
		/// Calls a message by name, whatever its access; an exception is logged and the frame goes on,
		/// as in the engine.
		/// </summary>
		internal static void Send(MonoBehaviour b, string message) {
			MethodInfo method = Message(b.GetType(), message);
			if (method != null) {
				try {
					method.Invoke(b, null);
				} catch (TargetInvocationException e) {
					Debug.Log(e.InnerException);
				}
			}
		}

		/// <summary>
		/// The most derived method of that name with no parameters, looked up once a type.
		/// </summary>
		static MethodInfo Message(Type type, string message) {
			Dictionary<string, MethodInfo> found;
			if (!messages.TryGetValue(type, out found)) {
				found = messages[type] = new Dictionary<string, MethodInfo>();
			}
			MethodInfo method;
			if (!found.TryGetValue(message, out method)) {
				for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType) {
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				found[message] = method;
			}
			return method;
		}

		/// <summary>
		/// Wakes the scripts of an active hierarchy that never woke; a scene's objects wake only after
		/// the whole scene is built.
		/// </summary>
		internal static void Wake(GameObject go) {
			if (building || go.isPrefab || !go.activeInHierarchy) {
				return;
			}
			foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>()) {
				if (!b.awoken && !b.destroyed) {
					b.awoken = true;
					Send(b, "Awake");
				}
			}
			foreach (Transform child in go.transform) {
				Wake(child.gameObject);
			}
		}

		static void EndFrame() {
			DestroyQueued();
			if (sceneToLoad != null) {
				string name = sceneToLoad;
				sceneToLoad = null;
				foreach (GameObject go in objects.ToList()) {
					if ((object)go.transform.parent == null && !go.keptOnLoad) {
						DestroyNow(go);
					}
				}
				building = true;
				try {
					sceneBuilders[name]();
				} finally {
					building = false;
				}
				SceneManagement.SceneManager.activeScene = new SceneManagement.Scene(name);
				foreach (GameObject go in objects.ToList()) {
					if ((object)go.transform.parent == null) {
						Wake(go);
					}
				}
				// What destroys itself as it wakes is gone before its first frame.
				DestroyQueued();
			}
		}

		static void DestroyQueued() {
			List<Object> queue = destroyQueue;
			destroyQueue = new List<Object>();
			foreach (Object obj in queue) {
				DestroyNow(obj);
			}
		}

		static void DestroyNow(Object obj) {
			GameObject go = obj as GameObject;
			if ((object)go == null) {
				obj.destroyed = true;
				// A material or another asset belongs to no object.
				if (obj is Component) {
					((Component)obj).gameObject.components.Remove((Component)obj);
					behaviours.Remove(obj as MonoBehaviour);
				}
				return;
			}
			foreach (Transform child in go.transform) {
				DestroyNow(child.gameObject);
			}
			foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>()) {
				if (b.awoken) {
					Send(b, "OnDestroy");
				}
			}
			go.transform.parent = null;
			foreach (Component c in go.components) {
				c.destroyed = true;
			}
			go.destroyed = true;
			objects.Remove(go);
			behaviours.RemoveAll(b => b.gameObject == go);
		}

		/// <summary>
		/// Instantiate's work: copies the hierarchy and its components, re-pointing fields that refer
		/// inside the copy. Scripts keep only their serialized fields, as in the engine.
		/// </summary>
		internal static GameObject Copy(GameObject original) {
			var map = new Dictionary<Object, Object>();
			bool wasBuilding = building;
			building = true;
			GameObject copy = CopyHierarchy(original, map);
			foreach (var pair in map) {
				if (pair.Key is Component) {
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
				}
			}
			building = wasBuilding;
			copy.name = original.name + "(Clone)";
			Wake(copy);
			return copy;
		}

		static GameObject CopyHierarchy(GameObject original, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(original.name);
			copy.SetActive(original.activeSelf);
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (Component c in original.components.Skip(1)) {
				map[c] = copy.AddComponent(c.GetType());
			}
			foreach (Transform child in original.transform) {
				CopyHierarchy(child.gameObject, map).transform.parent = copy.transform;
			}
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			bool isEngine = from.GetType().Assembly == typeof(StandIn).Assembly;
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object value = f.GetValue(from);
					// Listeners added while running and the hierarchy itself are not copied.
					bool copied = isEngine ? !(value is System.Collections.IList) && f.Name != "_parent" : f.IsPublic || f.IsDefined(typeof(SerializeField), false);
					if (!copied || t == typeof(MonoBehaviour) || typeof(Delegate).IsAssignableFrom(f.FieldType)) {
						continue;
					}
					Object inner = value as Object;
					if ((object)inner != null && map.ContainsKey(inner)) {
						value = map[inner];
					}
					f.SetValue(to, value);
				}
			}
		}
	}
}
