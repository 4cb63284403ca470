// The start of the game, doing the engine's part: builds the prefabs and scenes (Scenes.cs), loads Menu and runs the
// loop on typed commands from standard input, one a line: `Type.Method args` (a button), `text OBJECT VALUE`,
// `touch FINGER PHASE X Y`, `wait SECONDS`, `remote NAME join|spawn|leave`, `rpc OWNER METHOD args`, `show`.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Program {
	const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

	// A command that cannot be carried out, and why.
	class Refusal : Exception {
		public Refusal(string why) : base(why) {}
	}

	public static void Main() {
		Start();
		for(string line; (line = Console.ReadLine()) != null;) {
			Command(line);
		}
	}

	public static void Start() {
		// Show prints floats and Args converts through Convert.ChangeType with the current
		// culture; the invariant culture keeps '.' as the decimal point on any machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Engine.Reset();
		// A fixed seed, so the same commands give the same random draws on every run.
		UnityEngine.Random.InitState(2019);
		Scenes.Setup();
		SceneManager.LoadScene("Menu");
		Engine.Frame(); // loads Menu
		Engine.Frame(); // starts it
	}

	// Carries out one typed command; what went wrong is printed in one line.
	public static void Command(string line) {
		line = line.Trim();
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if(words.Length == 0) {
			return;
		}
		try {
			Run(line, words);
		}
		catch(Exception e) {
			// Button reaches methods through MethodInfo.Invoke, which wraps whatever the method
			// threw, so the inner exception is the one printed.
			if(e is TargetInvocationException && e.InnerException != null) {
				e = e.InnerException;
			}
			// A Refusal prints only its reason, while any other exception also prints its type
			// name; only the first line of the message is shown, e.g. "touch: not a number: x".
			Console.WriteLine(words[0] + ": " + (e is Refusal ? "" : e.GetType().Name + ": ") + e.Message.Split('\n')[0]);
		}
	}

	static void Run(string line, string[] words) {
		switch(words[0]) {
			case "show":
				Show();
				return;
			case "wait":
				Need(words, 2, "wait SECONDS");
				Engine.Run(Number(words[1]));
				return;
			case "touch":
				Need(words, 5, "touch FINGER PHASE X Y");
				if(!Enum.TryParse(words[2], true, out TouchPhase phase)) {
					throw new Refusal("not a touch phase: " + words[2]);
				}
				// The finger id is cut to an int, so "1.9" is finger 1.
				Input.AddTouch((int)Number(words[1]), phase, new Vector2(Number(words[3]), Number(words[4])));
				break;
			case "text":
				Need(words, 2, "text OBJECT VALUE");
				// Substring(4) drops "text" but keeps the spacing of the rest, since object names
				// may hold spaces.
				TypeText(line.Substring(4).Trim());
				break;
			case "remote":
				Need(words, 3, "remote NAME join|spawn|leave");
				if(PhotonNetwork.room == null) {
					throw new Refusal("not in a room");
				}
				if(words[2] == "join") {
					if(PhotonNetwork.playerList.Any(p => p.NickName == words[1])) {
						throw new Refusal(words[1] + " is already in the room");
					}
					PhotonNetwork.RemoteJoin(words[1]);
				}
				else if(words[2] == "leave") {
					PhotonNetwork.RemoteLeave(Player(words[1]));
				}
				else if(words[2] == "spawn") {
					Spawn(Player(words[1]));
				}
				else {
					throw new Refusal("join, spawn or leave, not " + words[2]);
				}
				break;
			case "rpc":
				Need(words, 3, "rpc OWNER METHOD args");
				Rpc(Player(words[1]), words);
				break;
			default:
				Button(words);
				break;
		}
		// One frame after each command lets its effects take hold. Show only reads and wait runs
		// its own frames, so both return before this.
		Engine.Frame();
	}

	// `Type.Method args`: calls the public method of the scene's active component of that type.
	static void Button(string[] words) {
		int dot = words[0].IndexOf('.');
		if(dot < 1) {
			throw new Refusal("unknown command; commands: Type.Method args, text, touch, wait, remote, rpc, show");
		}
		string typeName = words[0].Substring(0, dot), methodName = words[0].Substring(dot + 1);
		// This is the first component type with that simple name across the loaded assemblies. If
		// two types share the name, assembly order decides which one is used.
		Type type = AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic).SelectMany(Types)
			.FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t)) ?? throw new Refusal("no component type " + typeName);
		// Only active objects count, and the first matching component in Objects() order is used.
		Component component = Engine.Objects().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Component>())
			.FirstOrDefault(type.IsInstanceOfType) ?? throw new Refusal("no active " + typeName + " in this scene");
		MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == methodName).ToArray();
		if(methods.Length == 0) {
			throw new Refusal(typeName + " has no public method " + methodName);
		}
		// Overloads are tried in reflection order, and the first whose parameters take the words
		// exactly is called. A word that fails to parse throws out of Args and ends the search;
		// only a wrong word count moves on to the next overload.
		foreach(MethodInfo method in methods) {
			object[] args = Args(method.GetParameters(), words, 1);
			if(args != null) {
				// Calling an iterator method only builds the IEnumerator; starting it as a
				// coroutine is what runs its body.
				if(method.Invoke(component, args) is IEnumerator routine && component is MonoBehaviour behaviour) {
					behaviour.StartCoroutine(routine);
				}
				return;
			}
		}
		throw new Refusal("wrong arguments for " + Signature(methods[0]));
	}

	// `text OBJECT VALUE`: the InputField's text or the Slider's value on the object of that name.
	static void TypeText(string rest) {
		// An object matches when its name is a whole-word prefix of the rest, e.g. "Chat Input
		// hello" against "Chat Input". Active objects come first, then longer names, so a shorter
		// name that is also a prefix loses.
		GameObject go = Engine.Objects()
			.Where(o => (o.GetComponent<InputField>() != null || o.GetComponent<Slider>() != null) && (rest + " ").StartsWith(o.name + " "))
			.OrderByDescending(o => o.activeInHierarchy).ThenByDescending(o => o.name.Length).FirstOrDefault() ?? throw new Refusal("no input field or slider named " + rest);
		string value = rest.Substring(go.name.Length).Trim();
		InputField field = go.GetComponent<InputField>();
		if(field != null) {
			field.text = value;
		}
		else {
			// By the filter above, an object without an InputField has a Slider, and its value
			// must parse as a number.
			go.GetComponent<Slider>().value = Number(value);
		}
	}

	// `remote NAME spawn`: the scene's player prefab owned by NAME, 5 m in front of the local player, on the ground, facing it.
	static void Spawn(PhotonPlayer owner) {
		GameObject manager = GameObject.FindGameObjectWithTag("Manager");
		GameManager game = manager != null ? manager.GetComponent<GameManager>() : null;
		LobbyManager lobby = manager != null ? manager.GetComponent<LobbyManager>() : null;
		GameObject prefab = game != null ? game.player : lobby != null ? lobby.player : null;
		GameObject local = game != null ? game.localPlayer : lobby != null ? lobby.localPlayer : null;
		if(prefab == null) {
			throw new Refusal("no player to spawn in this scene");
		}
		Vector3 at = local != null ? local.transform.position : Vector3.zero;
		Vector3 ahead = local != null ? local.transform.forward : Vector3.forward;
		// Flattened, so a player looking up or down still spawns 5 m away along the ground plane.
		ahead = new Vector3(ahead.x, 0, ahead.z).normalized;
		Vector3 position = at + ahead * 5;
		RaycastHit hit;
		// The ray runs from 1000 m straight down onto whatever lies below the spot, and the
		// spawn's centre goes half a CharacterController height above the hit. With no hit, the
		// local player's height is kept.
		if(Physics.Raycast(new Vector3(position.x, 1000, position.z), -Vector3.up, out hit)) {
			position.y = hit.point.y + prefab.GetComponent<CharacterController>().height / 2;
		}
		PhotonNetwork.RemoteInstantiate(owner, prefab.name, position, Quaternion.LookRotation(-ahead));
	}

	// `rpc OWNER METHOD args`: METHOD called on all clients through the view OWNER owns (scene views: the master)
	// whose object has that [PunRPC].
	static void Rpc(PhotonPlayer owner, string[] words) {
		// Objects are searched active ones first. A view with no owner counts as belonging to the
		// first entry of playerList. Every method of that name marked [PunRPC], on any behaviour
		// of the object, is a candidate.
		var found = (from go in Engine.Objects() orderby go.activeInHierarchy descending
			from view in go.GetComponents<PhotonView>() where (view.owner ?? PhotonNetwork.playerList[0]).NickName == owner.NickName
			from behaviour in go.GetComponents<MonoBehaviour>()
			from method in behaviour.GetType().GetMethods(all) where method.Name == words[2] && method.IsDefined(typeof(PunRPC), true)
			select (view, method)).ToList();
		if(found.Count == 0) {
			throw new Refusal(words[1] + " owns no view with an RPC " + words[2]);
		}
		foreach(var (view, method) in found) {
			// As in Button, the first candidate whose parameters take the words is sent, and a
			// word that fails to parse ends the search.
			object[] args = Args(method.GetParameters(), words, 3);
			if(args != null) {
				view.RPC(words[2], PhotonTargets.All, args);
				return;
			}
		}
		throw new Refusal("wrong arguments for " + Signature(found[0].method));
	}

	// `show`: the screen, each active UI element with its text or value, the map's markers, the GUI labels.
	static void Show() {
		GameObject manager = GameObject.FindGameObjectWithTag("Manager");
		MapManager map = manager != null ? manager.GetComponent<MapManager>() : null;
		// The two markers are shown only while the map is active. They are then left out of the
		// element list and printed below with their positions.
		RectTransform[] markers = map != null && map.map.gameObject.activeInHierarchy ? new[] { map.playerMarker, map.safeAreaMarker } : new RectTransform[0];
		foreach(GameObject go in Engine.Objects()) {
			if(!go.activeInHierarchy || !Visible(go.transform) || markers.Any(m => m.gameObject == go)) {
				continue;
			}
			Text text = go.GetComponent<Text>();
			InputField field = go.GetComponent<InputField>();
			Slider slider = go.GetComponent<Slider>();
			Image image = go.GetComponent<Image>();
			if(text != null) {
				Console.WriteLine(go.name + ": \"" + text.text + "\"");
			}
			else if(field != null) {
				Console.WriteLine(go.name + ": [" + field.text + "]");
			}
			else if(slider != null) {
				Console.WriteLine(go.name + " = " + slider.value);
			}
			else if(image != null && image.enabled && image.color.a > 0.01f) {
				Console.WriteLine("[" + go.name + "]");
			}
		}
		foreach(RectTransform marker in markers) {
			Vector2 p = marker.anchoredPosition;
			Console.WriteLine(marker.name + " at (" + p.x.ToString("F0") + ", " + p.y.ToString("F0") + ")" + (marker.GetComponent<Image>().enabled ? "" : " hidden"));
		}
		foreach(string label in GUI.labels) {
			Console.WriteLine("label: " + label);
		}
	}

	// Not faded out by a CanvasGroup on it or above it.
	static bool Visible(Transform t) {
		for(; t != null; t = t.parent) {
			CanvasGroup group = t.GetComponent<CanvasGroup>();
			if(group != null && group.alpha < 0.01f) {
				return false;
			}
		}
		return true;
	}

	// The words[from..] as the parameters' types (a Vector3 takes three numbers, a last string the rest), or null.
	static object[] Args(ParameterInfo[] parameters, string[] words, int from) {
		object[] args = new object[parameters.Length];
		int i = from;
		for(int k = 0; k < parameters.Length; k++) {
			Type type = parameters[k].ParameterType;
			// Words taken: three for a Vector3, all that remain (at least one) for a last string,
			// otherwise one. E.g. (string a, Vector3 p, string m) with "x 1 2 3 hi there" gives a
			// = "x", p = (1, 2, 3), m = "hi there".
			int n = type == typeof(Vector3) ? 3 : type == typeof(string) && k == parameters.Length - 1 ? Math.Max(1, words.Length - i) : 1;
			if(i + n > words.Length) {
				return null;
			}
			string s = words[i];
			args[k] = type == typeof(Vector3) ? new Vector3(Number(s), Number(words[i + 1]), Number(words[i + 2]))
				: type == typeof(string) ? string.Join(" ", words, i, n)
				: type == typeof(bool) ? bool.Parse(s)
				: type.IsEnum ? Enum.Parse(type, s, true)
				: Convert.ChangeType(Number(s), type);
			i += n;
		}
		// Words left over also mean no match, so a shorter overload never takes a longer command.
		return i == words.Length ? args : null;
	}

	static float Number(string s) {
		return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw new Refusal("not a number: " + s);
	}

	static void Need(string[] words, int count, string usage) {
		if(words.Length < count) {
			throw new Refusal("usage: " + usage);
		}
	}

	static PhotonPlayer Player(string name) {
		return PhotonNetwork.playerList.FirstOrDefault(p => p.NickName == name) ?? throw new Refusal("no player " + name + " in the room");
	}

	static string Signature(MethodInfo method) {
		return method.DeclaringType.Name + "." + method.Name + "(" + string.Join(", ", method.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name)) + ")";
	}

	static Type[] Types(Assembly assembly) {
		try {
			return assembly.GetTypes();
		}
		catch(ReflectionTypeLoadException e) {
			// An assembly whose types partly fail to load still yields the types that did load.
			return e.Types.Where(t => t != null).ToArray();
		}
	}
}
