// Stand-in for the Unity player loop (the engine these machines lack): scenes, frames, messages, coroutines, time, input, prefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		static List<GameObject> objects = new List<GameObject>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static bool sceneActive;
		static double now;
		static int frameCount;
		internal static string nextScene;

		public static void Reset() {
			foreach(GameObject g in objects) Object.Destroy(g);
			objects.Clear();
			scenes.Clear();
			coroutines.Clear();
			doomed.Clear();
			sceneActive = false;
			nextScene = null;
			now = 0;
			Time.time = 0;
			Application.targetFrameRate = -1;
			QualitySettings.SetQualityLevel(0);
			PlayerPrefs.DeleteAll();
			Input.Clear();
			GUI.labels.Clear();
			Physics.Reset();
			PhotonNetwork.Reset();
		}

		public static void AddScene(string name, Action build) {
			scenes[name] = build;
		}

		internal static void Register(GameObject g) {
			if(sceneActive) objects.Add(g);
		}

		public static List<GameObject> Objects() {
			return objects.FindAll(g => !g.destroyed);
		}

		public static void Run(float seconds) {
			double end = now + seconds - 1e-6;
			while(now < end) Frame();
		}

		public static void Frame() {
			frameCount++;
			// Unity's deltaTime measures each real frame; this stub steps a fixed
			// 1/targetFrameRate, or 1/30 s when no rate is set.
			Time.deltaTime = Time.smoothDeltaTime = Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 30;
			now += Time.deltaTime;
			Time.time = (float)now;
			Input.NextFrame();

			foreach(MonoBehaviour b in Behaviours()) {
				if(!b.started && Live(b)) {
					b.started = true;
					// This loop sends OnEnable just before Start, on the first frame a behaviour
					// is live; Unity sends it when the behaviour becomes enabled.
					Call(b, "OnEnable");
					Call(b, "Start");
				}
			}
			foreach(MonoBehaviour b in Behaviours()) {
				if(b.started && Live(b)) Call(b, "Update");
			}
			foreach(Coroutine c in coroutines.ToArray()) {
				if(c.frame < frameCount && now >= c.wakeAt) Step(c);
			}
			coroutines.RemoveAll(c => c.stopped);
			foreach(var d in doomed.ToArray()) {
				if(now >= d.Value) {
					Object.Destroy(d.Key);
					doomed.Remove(d);
				}
			}
			Physics.Step();
			GUI.labels.Clear();
			foreach(MonoBehaviour b in Behaviours()) {
				if(b.started && Live(b)) Call(b, "OnGUI");
			}
			PhotonNetwork.Step();
			if(nextScene != null) LoadScene();
		}

		static void LoadScene() {
			string name = nextScene;
			nextScene = null;
			if(!scenes.ContainsKey(name)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			foreach(GameObject g in objects) Object.Destroy(g);
			objects.Clear();
			coroutines.Clear();
			doomed.Clear();
			sceneActive = true;
			scenes[name]();
		}

		static List<MonoBehaviour> Behaviours() {
			var list = new List<MonoBehaviour>();
			foreach(GameObject g in Objects()) list.AddRange(g.GetComponents<MonoBehaviour>());
			return list;
		}

		static bool Live(Behaviour b) {
			return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		internal static void DestroyLater(Object obj, float t) {
			doomed.Add(new KeyValuePair<Object, double>(obj, now + t));
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			var c = new Coroutine { owner = owner, routine = routine };
			Step(c);
			if(!c.stopped) coroutines.Add(c);
			return c;
		}

		// Deactivating an object stops its behaviours' coroutines at once.
		internal static void StopInactive() {
			foreach(Coroutine c in coroutines) {
				if(!c.owner.gameObject.activeInHierarchy) c.stopped = true;
			}
		}

		static void Step(Coroutine c) {
			if(c.stopped) return;
			if(c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) {
				c.stopped = true;
				return;
			}
			c.frame = frameCount;
			try {
				if(!c.routine.MoveNext()) c.stopped = true;
				else if(c.routine.Current is WaitForSeconds) c.wakeAt = now + ((WaitForSeconds)c.routine.Current).seconds - 1e-6;
				else c.wakeAt = 0;
			}
			catch(Exception e) {
				c.stopped = true;
				Print(e);
			}
		}

		// Unity's messages: any visibility, found by name and parameter count
		internal static MethodInfo Method(Type type, string name, int parameters) {
			string key = type.FullName + "." + name + "/" + parameters;
			MethodInfo found;
			if(methods.TryGetValue(key, out found)) return found;
			for(Type t = type; t != null && found == null; t = t.BaseType) {
				foreach(MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if(m.Name == name && m.GetParameters().Length == parameters) found = m;
				}
			}
			methods[key] = found;
			return found;
		}

		internal static object Call(Component target, string name, params object[] args) {
			MethodInfo m = Method(target.GetType(), name, args.Length);
			if(m == null) return null;
			try {
				return m.Invoke(target, args);
			}
			catch(TargetInvocationException e) {
				Print(e.InnerException);
				return null;
			}
		}

		public static void Send(GameObject g, string name, params object[] args) {
			foreach(MonoBehaviour b in g.GetComponents<MonoBehaviour>()) Call(b, name, args);
		}

		static void Print(Exception e) {
			Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}
	}

	public static class Time {
		public static float deltaTime = 1f / 30;
		public static float smoothDeltaTime = 1f / 30;
		public static float time;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input {
		static List<Touch> touches = new List<Touch>();
		static List<Touch> next = new List<Touch>();
		static Dictionary<int, Vector2> last = new Dictionary<int, Vector2>();

		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		public static void AddTouch(int fingerId, TouchPhase phase, Vector2 position) {
			Vector2 from;
			if(phase == TouchPhase.Began || !last.TryGetValue(fingerId, out from)) from = position;
			next.Add(new Touch { fingerId = fingerId, phase = phase, position = position, deltaPosition = position - from });
			last[fingerId] = position;
		}

		internal static void NextFrame() {
			touches = next;
			next = new List<Touch>();
		}

		internal static void Clear() {
			touches.Clear();
			next.Clear();
			last.Clear();
		}
	}

	public static class Screen {
		/// <summary>
		/// Always 1920 in this stub, whereas Unity reports the actual screen width.
		/// </summary>
		public static int width { get { return 1920; } }
	}

	public static class PlayerPrefs {
		static Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static bool HasKey(string key) { return prefs.ContainsKey(key); }
		public static void DeleteAll() { prefs.Clear(); }
		public static int GetInt(string key) { object v; return prefs.TryGetValue(key, out v) && v is int ? (int)v : 0; }
		public static float GetFloat(string key) { object v; return prefs.TryGetValue(key, out v) && v is float ? (float)v : 0; }
		public static string GetString(string key) { object v; return prefs.TryGetValue(key, out v) && v is string ? (string)v : ""; }
		public static void SetInt(string key, int value) { prefs[key] = value; }
		public static void SetFloat(string key, float value) { prefs[key] = value; }
		public static void SetString(string key, string value) { prefs[key] = value; }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine(message); }
	}

	public static class QualitySettings {
		static int level;

		public static void SetQualityLevel(int index) { level = index; }
		public static int GetQualityLevel() { return level; }
	}

	public static class Application {
		public static int targetFrameRate = -1;
	}

	public static class GUI {
		public static List<string> labels = new List<string>();

		/// <summary>
		/// Only records the text for `show`; Unity draws the label.
		/// </summary>
		public static void Label(Rect position, string text) { labels.Add(text); }
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		public static void LoadScene(string sceneName) { Engine.nextScene = sceneName; }
	}
}
